/*
 * Runs the game's scripted tutorials: Load parses an XML resource into one TutorialDescription per
 * TutorialPart, each holding an ordered list of TutorialData steps. Load must run before any other
 * member reads mTutorialDescriptions. Show picks a starting step and _ShowToolTip first checks the
 * step's Condition, which can skip or reject it, and then displays it according to its Type.
 * ShowNext and _ShowNext move the step index forward. _Finish marks a part done, resets, and then
 * starts the part's NextPart or a queued request. Only one part runs at a time, tracked by
 * mTutorialPart and mCurrentToolTip. A request made while a part is running is parked in the mNext
 * fields. Steps can also defer statistics until later quest, dialog or crafting events, through
 * handlers that unsubscribe themselves.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using Geom2d;
using Logic;
using Battle1;
using Battle;
using Units;
using Common.Statistics;


namespace Gui

{
	/// <summary>
	/// Holds one running part and step, plus at most one queued request. A later Show call
	/// overwrites an earlier queued one.
	/// </summary>
	public class TutorialManager
	{
		/// <summary>
		/// Created when the type initializes. Its description table stays null until Load is
		/// called.
		/// </summary>
		public static readonly TutorialManager Singleton = new TutorialManager();

		/// <summary>
		/// End marks "no part running". Started tests exactly this. End never becomes a dictionary
		/// key, because _ReadTutorialDescription only matches parts before End, so lookups with End
		/// always miss.
		/// </summary>
		protected TutorialPart mTutorialPart = TutorialPart.End;
		/// <summary>
		/// Index into the running part's TutorialDataList. It is -1 while idle.
		/// </summary>
		protected int mCurrentToolTip = -1;		
		protected Dictionary<TutorialPart,TutorialDescription> mTutorialDescriptions;
		protected Arena mArena;
		protected Cell mCell;
		protected TutorialToolTipForm mTutorialToolTipForm;
		protected TutorialDescriptionForm mTutorialDescriptionForm;
		/// <summary>
		/// These four fields hold a request that arrived while another part or step was shown.
		/// _ShowNextPart consumes them and _ResetNext clears them.
		/// </summary>
		protected TutorialPart mNextPart = TutorialPart.End;
		protected int mNextToolTip = -1;
		protected Arena mNextArena;
		protected Cell mNextCell;
		/// <summary>
		/// Screen rectangle recorded at the last display. OnUpdateState compares it with the
		/// current one to lay the step out again after a resize.
		/// </summary>
		protected Rect mScreenRect = Rect.Empty;
		/// <summary>
		/// Cinematic camera and target activated by a CameraAnimation step. The next such step
		/// deactivates them before doing anything else.
		/// </summary>
		protected UnityEngine.Transform currentCamera;
		protected UnityEngine.Transform currentTarget;
		/// <summary>
		/// Arena camera and free-move target hidden while a cinematic camera is active. They are
		/// reactivated by a CameraAnimation step whose Form is empty or "MainCamera".
		/// </summary>
		protected UnityEngine.Transform mainCamera;
		protected UnityEngine.Transform mainTarget;
		/// <summary>
		/// Pending statistics created by LogicAnchor steps. Each list is drained by its matching
		/// event handler, which unsubscribes itself once the list is empty.
		/// </summary>
		protected List<TutorialQuestStatistics> requiredQuestParams = new List<TutorialQuestStatistics>();
		protected List<TutorialDialogStatistics> requiredDialogParams = new List<TutorialDialogStatistics>();
		protected List<TutorialCraftedItemStatistics> requiredCraftedItemParams = new List<TutorialCraftedItemStatistics>();

		public TutorialManager()
		{
			CanAskSkip = true;
		}

		/// <summary>
		/// If the running part does not follow the global switch, the value only toggles that
		/// part's Disabled flag, and disabling also resets it. Otherwise, disabling opens a yes/no
		/// dialog answered in _onDisabledCallback. Enabling clears the session flag for AllParts at
		/// once.
		/// </summary>
		public void SetGlobalDisabled(bool value)
		{
			TutorialDescription description = null;
			if (mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
			{
				if (!description.CheckGlobalDisable)
				{
					description.Disabled = value;
					if (description.Disabled)
					{
						Reset();
					}
					return;
				}
			}
			if (value)
			{
				InfoMessageTask messageTask = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
				                                                  _onDisabledCallback);
				GameCore.getSession().addTask(messageTask);
				messageTask.setTitle("TUT_Disable_Title");
				messageTask.setText("TUT_Disable_Text");
			}
			else
			{
				GameCore.getSession().setTutorialDisabled(TutorialPart.AllParts, false);
			}
		}

		/// <summary>
		/// Without a session the tutorial counts as disabled, so parts with CheckGlobalDisable will
		/// not start.
		/// </summary>
		public bool GetGlobalDisabled()
		{
			LogicSession session = GameCore.getSession();
			return session != null ? session.getTutorialDisabled(TutorialPart.AllParts) : true;
		}
		
		/// <summary>
		/// Reports the statistics of the step currently shown. _ShowNext calls this before
		/// advancing, so the step being left is the one reported. The index is checked only against
		/// the upper bound.
		/// </summary>
		public void SendStatistics()
		{
			if (mTutorialDescriptions != null)
			{
				TutorialDescription description = null;
				if (mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
				{
					if (mCurrentToolTip < description.TutorialDataList.Count)
					{
						TutorialData data = description.TutorialDataList[mCurrentToolTip];
						if (data != null)
						{
							TutorialStatisticsData statisticsData = data.StatisticsData;
							SendStatistics(statisticsData);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends only when an event name is present and the social API exists. The last argument is
		/// the player's level as text, or null when there is no session.
		/// </summary>
		public void SendStatistics(TutorialStatisticsData data)
		{
			if (data != null && 
			    !String.IsNullOrEmpty(data.EventName))
			{
				SocialNetworkApi api = GameCore.getSocialNetworkApi();
				if (api != null)
				{
					LogicSession session = GameCore.getSession();
					api.SendCustomEventStatisticsJS(data.EventName, data.Subtype1, data.Subtype2, data.Subtype3, null, 
					                                session != null ? session.playerData.description.level.ToString() : null);
				}
			}
		}

		/// <summary>
		/// On Button1, any arena freeze request is aborted and the session flag for AllParts is
		/// set. A friends-widget refresh is queued, and both the current and the queued state are
		/// cleared. Any other button resumes the tutorial through ShowNext.
		/// </summary>
		void _onDisabledCallback(InfoMessageForm.InfoButton button)
		{
			if (button == InfoMessageForm.InfoButton.Button1)
			{
				if (Arena != null)
				{
					Arena.networkHelper.sendAbortFreezStepTimeRequest();
					Arena = null;
				}
				LogicSession session = GameCore.getSession();
				if (session != null)
				{
					session.setTutorialDisabled(TutorialPart.AllParts, true);
					session.addTask(new UpdateCallbackTask(session.updateFriendsWidget));
				}
				Reset();
				_ResetNext();
			}
			else
			{
				ShowNext();	
			}
		}
		
		public Arena Arena
		{
			get { return mArena; }
			set { mArena = value; }
		}

		/// <summary>
		/// Forwards to the held form references. Only the arena, map and heal tooltip branches keep
		/// a reference; the other branches set both to null, so this setter changes nothing after
		/// them.
		/// </summary>
		public bool MouseTransparent
		{
			set
			{
				if (mTutorialToolTipForm != null)
				{
					mTutorialToolTipForm.MouseTransparent = value;
				}
				if (mTutorialDescriptionForm != null)
				{
					mTutorialDescriptionForm.MouseTransparent = value;
				}
			}
		}

		public bool CanAskSkip { get; set; }

		public bool Started
		{
			get { return mTutorialPart != TutorialPart.End; }
		}

		/// <summary>
		/// In these overloads, -1 for round or step means "not given", String.Empty means no unit,
		/// and null means no arena or cell.
		/// </summary>
		public bool Show(TutorialPart thePart)
		{
			return Show(thePart, -1, -1, String.Empty, false, null, null);
		}

		public bool Show(TutorialPart thePart, Arena theArena, Cell theCell)
		{
			return Show(thePart, -1, -1, String.Empty, false, theArena, theCell);
		}

		public bool Show(TutorialPart thePart, int theRound, Arena theArena)
		{
			return Show(thePart, theRound, -1, String.Empty, false, theArena, null);
		}

		public bool Show(TutorialPart thePart, int theRound, int theStep, string theUnit, bool theAfterMove, Arena theArena)
		{
			return Show(thePart, theRound, theStep, theUnit, theAfterMove, theArena, null);
		}
		
		/// <summary>
		/// Every entry goes through this method. If the part is disabled, it moves on to NextPart
		/// recursively, so a chain of disabled parts is walked until an enabled part or End is
		/// reached. A round that matches no step returns true: nothing is shown, but this is not a
		/// failure.
		/// </summary>
		public bool Show(TutorialPart thePart, int theRound, int theStep, string theUnit, bool theAfterMove, Arena theArena, Cell theCell)
		{
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(thePart, out description))
			{
				return false;
			}
			if (description.CheckGlobalDisable && GetGlobalDisabled())
			{
				return false;
			}
			if (description.Disabled)
			{
				if (description.NextPart != TutorialPart.End)
				{
					return Show(description.NextPart);
				}
				return false;
			}
			if (description.TutorialDataList.Count == 0)
			{
				return false;
			}
			
			// When no round is given, the part always starts at its first step.
			int aCurrentToolTip = 0;
			if (theRound != -1)
			{
				// If a step or unit is given, a step matches when it has the same round, the same
				// step number or the same unit, and the same AfterMove flag. Example: round 2,
				// step 3, no unit and no AfterMove also matches a step in round 2 whose Unit is
				// empty, because "" equals "". FindIndex returns the first such step.
				if (theStep != -1 || theUnit != String.Empty)
				{
					aCurrentToolTip = description.TutorialDataList.FindIndex(d => d.Round == theRound && 
                                                                             (d.Step == theStep || d.Unit == theUnit) && d.AfterMove == theAfterMove);
				}
				else
				{
					// With neither step nor unit given, only steps whose Step is -1 and whose Unit
					// is empty match the round.
					aCurrentToolTip = description.TutorialDataList.FindIndex(d => d.Round == theRound && d.Step == theStep &&
					                                                              d.Unit == theUnit && d.AfterMove == theAfterMove);
				}
				if (aCurrentToolTip == -1)
				{
					return true;
				}
			}
			
			// While any part is running, the request is queued instead of shown. It is queued only
			// when it differs from what is already on screen. The result is still true.
			if (Started)
			{
				if (mCurrentToolTip != aCurrentToolTip || mTutorialPart != thePart)
				{
					mNextToolTip = aCurrentToolTip;
					mNextPart = thePart;
					mNextArena = theArena;
					mNextCell = theCell;
				}
				return true;
			}
			
			return _ShowToolTip(thePart, aCurrentToolTip, theArena, theCell, true, false);
		}

		/// <summary>
		/// Advances only when the named part is the one running. Unlike ShowNext(), it does not
		/// stop on a paused step.
		/// </summary>
		public bool ShowNext(TutorialPart thePart)
		{
			if (thePart == mTutorialPart)
			{
				return _ShowNext(false);
			}
			return false;
		}

		public void Finish(TutorialPart thePart)
		{
			if (thePart == mTutorialPart)
			{
				_Finish();
			}
		}
		
		/// <summary>
		/// Finishes the part only while a step before the last one is shown. On the last step the
		/// part is left as it is. The result is true whenever the part matches, even if it is no
		/// longer started. The only exception is a part blocked by the global switch, which is
		/// reset and returns false.
		/// </summary>
		public bool FinishIfNotLast(TutorialPart thePart)
		{
			if (thePart == mTutorialPart)
			{
				if (Started)
				{
					TutorialDescription description = null;
					if (mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
					{
						if (description.CheckGlobalDisable && GetGlobalDisabled())
						{
							Reset();
							return false;
						}
						if (description.Disabled)
						{
							Reset();
							return true;
						}
						if (mCurrentToolTip < (description.TutorialDataList.Count - 1))
						{
							_Finish();
						}
					}
					else
					{
						Reset();
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears the in-memory Disabled flag only. The session flags and the running state are
		/// left untouched.
		/// </summary>
		public void SetEnabled(TutorialPart thePart)
		{
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(thePart, out description))
			{
				return;
			}
			
			if (description.Disabled)
			{
				description.Disabled = false;
			}
		}
		
		/// <summary>
		/// Sets the in-memory Disabled flag. A part already running keeps showing until a later
		/// call checks the flag.
		/// </summary>
		public void SetFinished(TutorialPart thePart)
		{
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(thePart, out description))
			{
				return;
			}
			
			if (!description.Disabled)
			{
				description.Disabled = true;
			}
		}
		
		public bool Reset(TutorialPart thePart)
		{
			if (thePart == mTutorialPart)
			{
				Reset();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Advances the running part but stays on a step marked Pause. _ShowNext returns true in
		/// that case.
		/// </summary>
		public bool ShowNext()
		{
			return _ShowNext(true);
		}

		/// <summary>
		/// False for unknown parts and for parts blocked by the global switch.
		/// </summary>
		public bool Enabled(TutorialPart thePart)
		{
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(thePart, out description))
			{
				return false;
			}
			if (description.CheckGlobalDisable && GetGlobalDisabled())
			{
				return false;
			}
			return !description.Disabled;
		}

		/// <summary>
		/// Example: with the tutorial on and Battle enabled, the middle term makes the result false
		/// unless Quest is disabled. If Quest is disabled, round 1 turn 1 gives false, but round 2
		/// turn 1 or round 1 turn 2 gives true. If the tutorial is globally off, the result is
		/// always true.
		/// </summary>
		public bool SpellBookEnabled(int roundNum, int turnNum)
		{
			return GetGlobalDisabled() || !Enabled(TutorialPart.Battle) || (!Enabled(TutorialPart.Quest) && (roundNum > 1 || turnNum > 1));
		}

		/// <summary>
		/// Only param0 and param1 are loaded, so any index of 2 or more returns String.Empty.
		/// </summary>
		public string GetParam(TutorialPart thePart, int theNum)
		{
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(thePart, out description))
			{
				return String.Empty;
			}
			if (description.Params.Count <= theNum)
			{
				return String.Empty;
			}
			return description.Params[theNum];
		}

		/// <summary>
		/// Walks the enum in declaration order from AllParts up to, but not including, End. Only
		/// session flags are set; the in-memory Disabled flags are not changed.
		/// </summary>
		public void EnableAll()
		{
			for (TutorialPart i = TutorialPart.AllParts; i != TutorialPart.End; ++i)
			{
				GameCore.getSession().setTutorialDisabled(i, false);
			}
		}

		public void DisableAll()
		{
			for (TutorialPart i = TutorialPart.AllParts; i != TutorialPart.End; ++i)
			{
				GameCore.getSession().setTutorialDisabled(i, true);
			}
		}

		/// <summary>
		/// While nothing is running, any cell is allowed. During a step, only that step's
		/// PossibleCellID is accepted. ArenaToolTip and Heal steps can overwrite that value at
		/// display time. A part that is stale or disabled is reset here.
		/// </summary>
		public bool PossibleCell(int theCellID)
		{
			if (!Started)
			{
				return true;
			}
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
			{
				Reset();
				return true;
			}
			if (description.CheckGlobalDisable && GetGlobalDisabled())
			{
				Reset();
				return false;
			}
			if (description.Disabled)
			{
				Reset();
				return true;
			}

			return theCellID == description.TutorialDataList[mCurrentToolTip].PossibleCellID ;
		}

		/// <summary>
		/// Returns the widget the current step points at, or String.Empty when nothing valid is
		/// running.
		/// </summary>
		public string GetCurrentWidgetName()
		{
			if (!Started)
			{
				return String.Empty;
			}
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
			{
				return String.Empty;
			}
			if (description.CheckGlobalDisable && GetGlobalDisabled())
			{
				return String.Empty;
			}
			if (description.Disabled)
			{
				return String.Empty;
			}
			return description.TutorialDataList[mCurrentToolTip].Widget;
		}

		/// <summary>
		/// Returns the current step's Pause flag, or false whenever no valid, enabled part is
		/// running.
		/// </summary>
		public bool IsPaused()
		{
			bool isPaused = false;
			if (!Started)
			{
				return isPaused;
			}
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
			{
				return isPaused;
			}
			if (description.CheckGlobalDisable && GetGlobalDisabled())
			{
				return isPaused;
			}
			if (description.Disabled)
			{
				return isPaused;
			}
			isPaused = description.TutorialDataList[mCurrentToolTip].Pause;
			return isPaused;
		}

		/// <summary>
		/// The table is replaced before the resource is read, so a missing resource leaves it empty
		/// and later Show calls return false. The result is true once parsing finishes, even if no
		/// tutorial element was recognized.
		/// </summary>
		public bool Load(string theName)
		{
			mTutorialDescriptions = new Dictionary<TutorialPart, TutorialDescription>();
			UnityEngine.TextAsset aText = ResourcesEx.LoadResources<UnityEngine.TextAsset>(theName);
			if (aText == null)
			{
				return false;
			}
			using (StringReader aReader = new StringReader(aText.text))
			{
				XDocument aDoc = XDocument.Load(aReader);
				foreach (XElement aTutorials in aDoc.Elements("tutorials"))
				{
					_ReadTutorialsDescription(aTutorials);
				}
			}
			return true;
		}

		/// <summary>
		/// Lays the current step out again only when the scaled screen rectangle has changed. The
		/// redisplay path keeps listeners in place and lets animation and blocking steps just
		/// restore their blocker.
		/// </summary>
		public void OnUpdateState()
		{
			if (!Started)
			{
				return;
			}
			if (mScreenRect != Manager.Singleton.ScaledRect)
			{
				UpdateCurrentToolTip(false);
			}
		}

		/// <summary>
		/// Shows the current step again with theUpdateToolTip set. That flag stops camera,
		/// princess, unit and wait steps from restarting their animations.
		/// </summary>
		public void UpdateCurrentToolTip(bool theUpdateDelegates)
		{
			_ShowToolTip(mTutorialPart, mCurrentToolTip, Arena, mCell, theUpdateDelegates, true);
		}
		
		/// <summary>
		/// Example: with three steps and index 1, a call with theStopOnPause true returns
		/// immediately if step 1 is a Pause step. Otherwise the index becomes 2 and step 2 is
		/// shown. The next call raises it to 3 and finishes the part.
		/// </summary>
		protected bool _ShowNext(bool theStopOnPause)
		{
			SendStatistics();
			if (!Started)
			{
				return false;
			}
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
			{
				Reset();
				return false;
			}
			if (description.CheckGlobalDisable && GetGlobalDisabled())
			{
				Reset();
				return false;
			}
			if (description.Disabled)
			{
				Reset();
				return false;
			}
			// An index already past the end means the part has run out, so it is finished instead
			// of advanced.
			if (description.TutorialDataList.Count <= mCurrentToolTip)
			{
				_Finish();
				return false;
			}

			// The blocker closes before the pause check, so even a paused step loses its blocker
			// here.
			TutorialBlockerForm.Close();

			TutorialData data = description.TutorialDataList[mCurrentToolTip];
			if (theStopOnPause && data.Pause)
			{
				return true;
			}

			mCurrentToolTip++;
			if (description.TutorialDataList.Count <= mCurrentToolTip)
			{
				_Finish();
				return false;
			}
			
			TutorialData nextData = description.TutorialDataList[mCurrentToolTip];
			// A following step with a Round set is reached only through Show with that round, so
			// the part stops here. A request queued meanwhile is started instead.
			if (nextData.Round != -1)
			{
				Reset();
				if (mNextPart != TutorialPart.End)
				{
					_ShowNextPart();
				}
				return false;
			}

			// No cell is passed, so arena steps find their cell from PossibleUnit or
			// PossibleCellID.
			if (_ShowToolTip(nextData, null, true, false))
			{
				return true;
			}
			Reset();
			return false;
		}
		
		/// <summary>
		/// The part, index, arena and cell are stored before display, and map dragging is turned
		/// off. If display fails, Reset clears this state again and turns dragging back on.
		/// </summary>
		protected bool _ShowToolTip(TutorialPart thePart, int aCurrentToolTip, Arena theArena, Cell theCell, bool theUpdateDelegates, bool theUpdateToolTip)
		{
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(thePart, out description))
			{
				return false;
			}
			if (description.CheckGlobalDisable && GetGlobalDisabled())
			{
				return false;
			}
			if (description.Disabled)
			{
				return false;
			}
			
			mCurrentToolTip = aCurrentToolTip;

			if (Location.instance != null)
			{
				Location.instance.CanDragMap = false;
			}
			mTutorialPart = thePart;
			Arena = theArena;
			mCell = theCell;
			
			TutorialData data = description.TutorialDataList[mCurrentToolTip];
			if (_ShowToolTip(data, theCell, theUpdateDelegates, theUpdateToolTip))
			{
				return true;
			}
			Reset();
			return false;
		}
		
		/// <summary>
		/// Works in two stages. First the Condition may skip the step, by advancing and returning
		/// true, or reject it by returning false; the caller then resets the part. After that, the
		/// Type decides how the step is shown. Recording the screen rectangle first lets
		/// OnUpdateState detect later resizes.
		/// </summary>
		protected bool _ShowToolTip(TutorialData theData, Cell theCell, bool theUpdateDelegates, bool theUpdateToolTip)
		{
			mScreenRect = Manager.Singleton.ScaledRect;

			switch (theData.Condition)
			{
			case TutorialData.TutorialCondition.Heal:
				// Without an arena camera the condition passes. With one, the step is rejected if
				// the named ability widget is frozen, or if no living player stack is below its
				// maximum health.
				if (Arena != null && Arena.arenaForm.Camera != null)
				{
					Form aForm = Manager.Singleton.FindForm(theData.Form);
					if (aForm != null)
					{
						aForm.UpdateState();
						AbilityWidget aAbilityWidget = aForm.FindWidget(theData.Widget) as AbilityWidget;
						if (aAbilityWidget != null)
						{
							if (aAbilityWidget.Frozen || aAbilityWidget.WeakFrozen)
							{
								return false;
							}
						}
					}
					bool isFound = false;
					Arena.bl.stackContainer.enumStacks(
						(UnitStackBase us) => (!us.isDead && us.isPlayer && (us.unitBase.maxHealth > us.currHealth)),
						(UnitStackBase us) => { isFound = true; }, true);

					if (!isFound)
					{
						return false;
					}
				}
				break;
				
			case TutorialData.TutorialCondition.Setings:
				// Skips the step when the screen is already full-screen or the arena settings are
				// already shown.
				if (UnityEngine.Screen.fullScreen || (Arena != null && Arena.arenaForm.SettingsShown()))
				{
					_ShowNext(false);
					return true;
				}
				break;
				
			case TutorialData.TutorialCondition.Attack:
				// Rejects the step unless PossibleCellID names an existing cell holding a living
				// stack. An empty cell gives a null stack and is rejected too.
				CellBase aAttackedCell = Arena.bl.arenaBoardBase.getCellById((uint)theData.PossibleCellID);
				if (aAttackedCell != null)
				{
					UnitStackBase aStackBase = Arena.bl.stackContainer.getStackById(aAttackedCell.stackId);
					if (aStackBase == null || aStackBase.isDead)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
				break;
				
			case TutorialData.TutorialCondition.NonActive:
				// The step is skipped unless the widget, or its sub-widget when one is found, is a
				// ButtonWidget that is not pressed. A missing form or widget therefore also skips
				// it.
				Form aNonActiveForm = Manager.Singleton.FindForm(theData.Form);
				Widget aNonActiveWidget = null;
				if (aNonActiveForm != null)
				{
					aNonActiveForm.Update(0.0f);
					aNonActiveForm.UpdateState();
					aNonActiveWidget = aNonActiveForm.FindWidget(theData.Widget);
					if (aNonActiveWidget != null && theData.SubWidget != String.Empty)
					{
						Widget aSubWidget = aNonActiveWidget.FindWidget(theData.SubWidget);
						if (aSubWidget != null)
						{
							aNonActiveWidget = aSubWidget;
						}
					}
				}
				ButtonWidget aNonActiveWidget_Hack = aNonActiveWidget as ButtonWidget;
				if (aNonActiveWidget_Hack == null || aNonActiveWidget_Hack.Pressed)
				{
					_ShowNext(false);
					return true;
				}
				break;
				
			case TutorialData.TutorialCondition.WorldVisible:
				// Skips the step when the target widget cannot be found or is not visible in the
				// world.
				Form aWorldVisibleForm = Manager.Singleton.FindForm(theData.Form);
				Widget aWorldVisibleWidget = null;
				if (aWorldVisibleForm != null)
				{
					aWorldVisibleForm.Update(0.0f);
					aWorldVisibleForm.UpdateState();
					aWorldVisibleWidget = aWorldVisibleForm.FindWidget(theData.Widget);
					if (aWorldVisibleWidget != null && theData.SubWidget != String.Empty)
					{
						Widget aSubWidget = aWorldVisibleWidget.FindWidget(theData.SubWidget);
						if (aSubWidget != null)
						{
							aWorldVisibleWidget = aSubWidget;
						}
					}
				}
				if (aWorldVisibleWidget == null || !aWorldVisibleWidget.WorldVisible)
				{
					_ShowNext(false);
					return true;
				}
				break;
				
			case TutorialData.TutorialCondition.Spell:
				// Rejects the step while the current player cannot use spells.
				if (!Arena.currPlayer.player.hotSpells.canUseSpells())
				{
					return false;
				}
				break;
				
			case TutorialData.TutorialCondition.FullScreen:
				// Skips the step when the screen is already full-screen, or when its widget is
				// missing or hidden.
				if (UnityEngine.Screen.fullScreen)
				{
					_ShowNext(false);
					return true;
				}
				Form aFullScreenForm = Manager.Singleton.FindForm(theData.Form);
				Widget aFullScreenWidget = null;
				if (aFullScreenForm != null)
				{
					aFullScreenForm.Update(0.0f);
					aFullScreenForm.UpdateState();
					aFullScreenWidget = aFullScreenForm.FindWidget(theData.Widget);
					if (aFullScreenWidget != null && theData.SubWidget != String.Empty)
					{
						Widget aSubWidget = aFullScreenWidget.FindWidget(theData.SubWidget);
						if (aSubWidget != null)
						{
							aFullScreenWidget = aSubWidget;
						}
					}
				}
				if (aFullScreenWidget == null || !aFullScreenWidget.WorldVisible)
				{
					_ShowNext(false);
					return true;
				}
				break;
			}
			
			switch (theData.Type)
			{
			case TutorialData.TutorialType.MessageBox:
				// The rectangle starts as the whole screen and is cut to the band beside the
				// widget, or beside the whole form when the widget is missing. Example: for a
				// 768-high screen and a widget at Y 200, height 50, with Pt11.Y 250: top gives
				// height 200, center gives Y 200 and height 50, and bottom gives Y 250 and height
				// 518.
				Rect aRect = mScreenRect;
				Form aForm = Manager.Singleton.FindForm(theData.Form);
				if (aForm != null)
				{
					aForm.UpdateState();
					Widget aWidget = aForm.FindWidget(theData.Widget);
					Rect aWidgetRect;
					if (aWidget != null)
					{
						aWidgetRect = aWidget.WorldRect;
					}
					else
					{
						aWidgetRect = aForm.WorldRect;
					}
					switch (theData.VertAlign)
					{
					case Graphics.VertAlign.top:
						aRect.Height = aWidgetRect.Y;
						break;
					case Graphics.VertAlign.center:
						aRect.Y = aWidgetRect.Y;
						aRect.Height = aWidgetRect.Height;
						break;
					case Graphics.VertAlign.bottom:
						aRect.Y = aWidgetRect.Pt11.Y;
						aRect.Height = aRect.Height-aWidgetRect.Pt11.Y;
						break;
					}
					switch (theData.HorzAlign)
					{
					case Graphics.HorzAlign.left:
						aRect.Width = aWidgetRect.X;
						break;
					case Graphics.HorzAlign.center:
						aRect.X = aWidgetRect.X;
						aRect.Width = aWidgetRect.Width;
						break;
					case Graphics.HorzAlign.right:
						aRect.X = aWidgetRect.Pt11.X;
						aRect.Width = aRect.Width-aWidgetRect.Pt11.X;
						break;
					}
				}
				TutorialDescriptionForm.Show(theData.Title, theData.Text, theData.Button, aRect, false, true);
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				return true;
				
			case TutorialData.TutorialType.ToolTip:
				// A ToolTip step needs its form and widget. A missing form or widget rejects the
				// step, so the part resets.
				Form aForm2 = Manager.Singleton.FindForm(theData.Form);
				if (aForm2 == null)
				{
					return false;
				}
				aForm2.UpdateState();
				Widget aWidget2 = aForm2.FindWidget(theData.Widget);

                // if current widget is joint widget, we should move to this enemies position
                var aJointWidget = aWidget2 as JointWidget;
                // For a JointWidget the adventure camera first pans to its world object. The
                // widget is then refreshed so its WorldRect follows the new view before the
                // tooltip is placed.
                if (aJointWidget != null)
                {
                    AdventureCameraMove movetoobjmove = Location.instance.adventureCameraMove;
                    if (null != movetoobjmove)
                    {
                        movetoobjmove.moveTo(aJointWidget.ObjectTransform.position);
                    }
                    aJointWidget.Update(0.0f);
                    aJointWidget.UpdateState();
                }

				if (aWidget2 == null)
				{
					return false;
				}
				if (theData.SubWidget != String.Empty)
				{
					Widget aSubWidget = aWidget2.FindWidget(theData.SubWidget);
					if (aSubWidget != null)
					{
						aWidget2 = aSubWidget;
					}
				}
				TutorialToolTipForm aToolTip = TutorialToolTipForm.Show(theData.Title, theData.Text, aWidget2.WorldRect, theData.HorzAlign == Graphics.HorzAlign.center);
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				// Listeners are not attached for drag steps or on a redisplay. Removing a listener
				// before adding it prevents duplicate subscriptions when the same step is shown
				// again. Only the first widget kind that matches is wired.
				if (theData.MouseClick != "drag" && theUpdateDelegates)
				{
					ButtonWidget aButtonWidget = aWidget2 as ButtonWidget;
					if (aButtonWidget != null)
					{
						aButtonWidget.Listener -= aToolTip.ButtonListener;
						aButtonWidget.Listener += aToolTip.ButtonListener;
						return true;
					}
					CheckboxWidget aCheckboxWidget = aWidget2 as CheckboxWidget;
					if (aCheckboxWidget != null)
					{
						aCheckboxWidget.Listener -= aToolTip.CheckboxListener;
						aCheckboxWidget.Listener += aToolTip.CheckboxListener;
						return true;
					}
					AbilityWidget aAbilityWidget = aWidget2 as AbilityWidget;
					if (aAbilityWidget != null)
					{
						aAbilityWidget.Listener -= aToolTip.AbilityListener;
						aAbilityWidget.Listener += aToolTip.AbilityListener;
						return true;
					}
					SpellbookQuickScrollWidget aSpellbookQuickScrollWidget = aWidget2 as SpellbookQuickScrollWidget;
					if (aSpellbookQuickScrollWidget != null)
					{
						aSpellbookQuickScrollWidget.Listener -= aToolTip.QuickScrollListener;
						aSpellbookQuickScrollWidget.Listener += aToolTip.QuickScrollListener;
						return true;
					}
				}
				return true;
				
			case TutorialData.TutorialType.ArenaToolTip:
				// Cells are chosen in this order: the passed cell, then the first defender stack
				// whose unit shortcut equals PossibleUnit, then PossibleCellID. The unit path
				// writes the found cell id back into PossibleCellID so that PossibleCell will
				// accept it.
				if (Arena != null && Arena.arenaForm.Camera != null)
				{
					Cell aCell = theCell;
					if (aCell == null)
					{
						if (theData.PossibleUnit != String.Empty)
						{
							foreach (UnitStack aUnitStack in Arena.units.stackUnits)
							{
								if (aUnitStack.cell && aUnitStack.realSide == SideType.DEFENDER && aUnitStack.unitStackBase.unitBase.unitDescription.shortcut == theData.PossibleUnit)
								{
									aCell = aUnitStack.cell;
									break;
								}
							}
							if (aCell == null)
							{
								return false;
							}
							theData.PossibleCellID = (int)aCell.id;
						}
						else
						{
							CellBase aCellBase = Arena.bl.arenaBoardBase.getCellById((uint)theData.PossibleCellID);
							if (aCellBase == null)
							{
								return false;
							}
							aCell = aCellBase.cellClient;
						}
					}
					mTutorialToolTipForm = TutorialToolTipForm.Show(theData.Title, theData.Text, Arena.arenaForm.Camera, aCell.cellBase.clientPos, true);
					mTutorialDescriptionForm = null;
					return true;
				}
				return false;

			case TutorialData.TutorialType.MapDescription:
				// Form holds the numeric id of a map node. The camera pans to that node, and the
				// tooltip spans the bounds of the node's collider as seen by the adventure camera.
				if (Location.instance)
				{
					NodeBehaviour aNode = Location.instance.getNodeGameObject(Convert.ToUInt32(theData.Form));
					if (aNode == null)
					{
						return false;
					}

					AdventureCameraMove movetoobjmove = Location.instance.adventureCameraMove;
					if (null != movetoobjmove)
					{
						movetoobjmove.moveTo(aNode.transform.position);
					}

					mTutorialToolTipForm = 
						TutorialToolTipForm.Show(theData.Title,
						                         theData.Text,
						                         Location.instance.adventureCamera.GetComponent<UnityEngine.Camera>(),
						                         aNode.gameObject.collider.bounds.min,
						                         aNode.gameObject.collider.bounds.max,
						                         false);
					mTutorialDescriptionForm = null;
					return true;
				}
				return false;

			case TutorialData.TutorialType.Heal:
				// Points at a damaged living player stack. Unity screen Y counts up from the
				// bottom, so it is flipped and then scaled. Example: screen height 768, point y
				// 168 and scale 1 give Y 600. Without an arena camera the tooltip uses
				// Vector.Empty.
				Geom2d.Vector aPos = Geom2d.Vector.Empty;
				if (Arena != null && Arena.arenaForm.Camera != null)
				{
					Cell aCell = null;
					Arena.bl.stackContainer.enumStacks(
						(UnitStackBase us) => (!us.isDead && us.isPlayer && (us.unitBase.maxHealth > us.currHealth)),
						(UnitStackBase us) => { aCell = us.cell.cellClient; }, false);
					if (aCell == null)
					{
						return false;
					}
					theData.PossibleCellID = (int)aCell.id;
					UnityEngine.Vector2 aHealCell = Arena.arenaForm.Camera.WorldToScreenPoint(aCell.cellBase.clientPos);
					aPos.X = (int)(aHealCell.x*Manager.Singleton.ScaleFactor);
					aPos.Y = (int)((UnityEngine.Screen.height-aHealCell.y)*Manager.Singleton.ScaleFactor);
				}
				mTutorialToolTipForm = TutorialToolTipForm.Show(theData.Title, theData.Text, new Rect(aPos, aPos), true);
				mTutorialDescriptionForm = null;
				return true;
				
			case TutorialData.TutorialType.PrincessBox:
				TutorialBigForm.Show(theData.Title, theData.Text, null, false, false, _onTutorialBigForm);
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				return true;
				
			case TutorialData.TutorialType.CameraAnimation:
				// On a redisplay, only the blocker is restored so the cinematic does not start
				// again.
				if (theUpdateToolTip)
				{
					TutorialBlockerForm.Show();
					return true;
				}
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				if (Arena != null)
				{
					if (currentCamera != null)
					{
						currentCamera.gameObject.active = false;
						currentCamera = null;
					}
					if (currentTarget != null)
					{
						currentTarget.gameObject.active = false;
						currentTarget = null;
					}
					// A named rig other than "MainCamera" swaps to that rig's child camera and
					// target, found by Widget and SubWidget. The arena camera and free-move target
					// are hidden first. A cinematic that is neither started nor completed then
					// runs behind the blocker.
					if (!String.IsNullOrEmpty(theData.Form) && theData.Form != "MainCamera")
					{
						UnityEngine.GameObject aCameraGameObject = UnityEngine.GameObject.Find(theData.Form);
						if (aCameraGameObject != null)
						{
							currentCamera = aCameraGameObject.transform.FindChild(theData.Widget);
							currentTarget = aCameraGameObject.transform.FindChild(theData.SubWidget);
							if (currentCamera != null && currentTarget != null)
							{
                                if (Arena.arenaCamera != null)
								{
                                    mainCamera = Arena.arenaCamera.transform;
									mainCamera.gameObject.active = false;
									UnityEngine.GameObject aTarget = UnityEngine.GameObject.Find(CameraFreeMove.CameraTargetName);
									if (aTarget != null)
									{
										mainTarget = aTarget.transform;
										mainTarget.gameObject.active = false;
									}
								}
								currentTarget.gameObject.active = true;
								currentCamera.gameObject.active = true;
								CameraCinematics aCameraCinematics = currentCamera.GetComponent<CameraCinematics>();
								if (aCameraCinematics != null && !aCameraCinematics.isStarted && !aCameraCinematics.isCompleted)
								{
									TutorialBlockerForm.Show();
									aCameraCinematics.init();
									aCameraCinematics.start();
									currentCamera.gameObject.transform.LookAt(currentTarget.gameObject.transform);
									return true;
								}
							}
						}
					}
					else
					{
						// Otherwise the main camera and target are restored. A fresh arena
						// cinematic is started for "MainCamera". For an empty Form it is skipped
						// after unit bars are unlocked and commands ended.
						if (mainTarget != null)
						{
							mainTarget.gameObject.active = true;
							mainTarget = null;
						}
						if (mainCamera != null)
						{
							mainCamera.gameObject.active = true;
							mainCamera = null;
						}
                        var cameraCinematics = Arena.arenaCamera.GetComponent<CameraCinematics>();
						if (!cameraCinematics.isStarted && !cameraCinematics.isCompleted)
						{
							TutorialBlockerForm.Show();
							if (theData.Form == "MainCamera")
							{
								cameraCinematics.start();
							}
							else
							{
								Arena.setLockUnitBars(false);
								Arena.commandManager.ended();
								cameraCinematics.skip();
							}
							return true;
						}
					}
					// Reached when no cinematic was started. The step then ends at once by
					// unlocking unit bars, ending commands and advancing. Without an arena the
					// step just stays shown.
					Arena.setLockUnitBars(false);
					Arena.commandManager.ended();
					ShowNext();
				}
				return true;
				
			case TutorialData.TutorialType.PrincessAnimation:
				if (theUpdateToolTip)
				{
					TutorialBlockerForm.Show();
					return true;
				}
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				UnityEngine.GameObject aGameObject = UnityEngine.GameObject.Find(theData.Form);
				if (aGameObject != null)
				{
					// Plays the princess playlist found under the named object behind the blocker.
					// If it is missing, the step advances at once.
					PlayListPrincess aPlayListPrincess = aGameObject.transform.GetComponentInChildren<PlayListPrincess>();
					if (aPlayListPrincess != null)
					{
						TutorialBlockerForm.Show();
						aPlayListPrincess.StartTutorial();
						return true;
					}
				}
				ShowNext();
				return true;
				
			case TutorialData.TutorialType.NewUnitAnimation:
				if (theUpdateToolTip)
				{
					TutorialBlockerForm.Show();
					return true;
				}
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				
				// Form names an effect prefab, which is shown with Battle's param0. If the prefab
				// is missing, the step is skipped.
				UnityEngine.Object anObject = AbilityUsingHelper.getEffectPrefab(theData.Form, false);
				if (null == anObject)
				{
					ShowNext();
				}
				else
				{
					TutorialBlockerForm.Show();
					Arena.smoothShow(anObject, GetParam(TutorialPart.Battle, 0));
				}
				return true;
				
			case TutorialData.TutorialType.PauseIfNotExist:
				if (theUpdateToolTip)
				{
					TutorialBlockerForm.Show();
					return true;
				}
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				// If the widget already exists the step is passed. Otherwise the blocker waits for
				// a widget with that name.
				Form aFormNotExist = Manager.Singleton.FindForm(theData.Form);
				if (aFormNotExist != null)
				{
					aFormNotExist.UpdateState();
					Widget aWidgetExist = aFormNotExist.FindWidget(theData.Widget);
					if (aWidgetExist != null)
					{
						ShowNext();
						return true;
					}
				}
				TutorialBlockerForm.Show();
				TutorialBlockerForm.WaitForWidgetName = theData.Widget;
				return true;
				
			case TutorialData.TutorialType.LogicAnchor:
				// On both display paths mCurrentToolTip points at theData, so data is this step.
				// Step 0 or more files quest statistics; otherwise a Widget files dialog
				// statistics; otherwise a CraftedItemId of 0 or more files crafting statistics.
				// The step's StatisticsData is then cleared, so the SendStatistics call when
				// leaving the step sends nothing, and showing the part again files nothing more.
				if (mTutorialDescriptions != null)
				{
					TutorialDescription description = null;
					if (mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
					{
						if (mCurrentToolTip < description.TutorialDataList.Count)
						{
							TutorialData data = description.TutorialDataList[mCurrentToolTip];
							if (data != null && data.StatisticsData != null)
							{
								if (theData.Step >= 0)
								{
									TutorialQuestStatistics questStatistic = new TutorialQuestStatistics()
									{
										questID = (uint)theData.Step,
										questState = ActorDialogForm.ChatFormState.QuestBegin,
										statisticsData = data.StatisticsData
									};
									// The quest state is parsed from MouseClick. A value that does
									// not parse keeps QuestBegin.
									if (!string.IsNullOrEmpty(theData.MouseClick))
									{
										try
										{
											questStatistic.questState = (ActorDialogForm.ChatFormState)Enum.Parse(typeof(ActorDialogForm.ChatFormState), theData.MouseClick);
										}
										catch
										{
											//questState is not correct in xml
										}
									}
									requiredQuestParams.Add(questStatistic);
									data.StatisticsData = null;
									// The handler field is set at the same moment the event is
									// subscribed, so each event is subscribed at most once while
									// entries are pending.
									if (questEventHandler == null)
									{
										questEventHandler = _onQuestEvent_SelfRemovable;
										Statistics.QuestEvent += questEventHandler;
									}
								}
								else if (!string.IsNullOrEmpty(theData.Widget))
								{
									TutorialDialogStatistics dialogStatistics = new TutorialDialogStatistics()
									{
										dialogName = theData.Widget,
										statisticsData = data.StatisticsData
									};
									if (!string.IsNullOrEmpty(theData.SubWidget))
									{
										dialogStatistics.dialogSubtype = theData.SubWidget;
									}
									if (!string.IsNullOrEmpty(theData.MouseClick))
									{
										dialogStatistics.buttonName = theData.MouseClick;
									}
									requiredDialogParams.Add(dialogStatistics);
									data.StatisticsData = null;
									if (dialogEventHandler == null)
									{
										dialogEventHandler = _onDialogEvent_SelfRemovable;
										Statistics.DialogEvent += dialogEventHandler;
									}
								}
								else if (theData.CraftedItemId >= 0)
								{
									TutorialCraftedItemStatistics craftStatistic = new TutorialCraftedItemStatistics()
									{
										itemId = (uint)theData.CraftedItemId,
										statisticsData = data.StatisticsData
									};
									requiredCraftedItemParams.Add(craftStatistic);
									data.StatisticsData = null;
									if (craftedItemEventHandler == null)
									{
										craftedItemEventHandler = _onCraftedItemEvent_SelfRemovable;
										Statistics.ItemCraftedEvent += craftedItemEventHandler;
									}
								}
							}
						}
					}
				}
				ShowNext();
				return true;
				
			// Holds the tutorial behind the blocker until the widget named in Widget appears.
			case TutorialData.TutorialType.Pause:
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				TutorialBlockerForm.Show();
				TutorialBlockerForm.WaitForWidgetName = theData.Widget;
				return true;
				
			// Works like ToolTip but draws an arrow. It forces a full update first so the widget
			// rectangle is current.
			case TutorialData.TutorialType.Arrow:
				Form aArrowForm = Manager.Singleton.FindForm(theData.Form);
				if (aArrowForm == null)
				{
					return false;
				}
				aArrowForm.Update(0.0f);
				aArrowForm.UpdateState(Widget.UpdateOptions.Force);
				Widget aArrowWidget = aArrowForm.FindWidget(theData.Widget);
				if (aArrowWidget == null)
				{
					return false;
				}
				if (theData.SubWidget != String.Empty)
				{
					Widget aSubWidget = aArrowWidget.FindWidget(theData.SubWidget);
					if (aSubWidget != null)
					{
						aArrowWidget = aSubWidget;
					}
				}
				TutorialArrowForm anArrow = TutorialArrowForm.Show(aArrowWidget.WorldRect, theData.HorzAlign == Graphics.HorzAlign.center);
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				if (theData.MouseClick != "drag" && theUpdateDelegates)
				{
					ButtonWidget aButtonWidget = aArrowWidget as ButtonWidget;
					if (aButtonWidget != null)
					{
						aButtonWidget.Listener -= anArrow.ButtonListener;
						aButtonWidget.Listener += anArrow.ButtonListener;
						return true;
					}
					CheckboxWidget aCheckboxWidget = aArrowWidget as CheckboxWidget;
					if (aCheckboxWidget != null)
					{
						aCheckboxWidget.Listener -= anArrow.CheckboxListener;
						aCheckboxWidget.Listener += anArrow.CheckboxListener;
						return true;
					}
					AbilityWidget aAbilityWidget = aArrowWidget as AbilityWidget;
					if (aAbilityWidget != null)
					{
						aAbilityWidget.Listener -= anArrow.AbilityListener;
						aAbilityWidget.Listener += anArrow.AbilityListener;
						return true;
					}
					SpellbookQuickScrollWidget aSpellbookQuickScrollWidget = aArrowWidget as SpellbookQuickScrollWidget;
					if (aSpellbookQuickScrollWidget != null)
					{
						aSpellbookQuickScrollWidget.Listener -= anArrow.QuickScrollListener;
						aSpellbookQuickScrollWidget.Listener += anArrow.QuickScrollListener;
						return true;
					}
				}
				return true;
				
			// Blocks input with no widget to wait for.
			case TutorialData.TutorialType.Block:
				mTutorialToolTipForm = null;
				mTutorialDescriptionForm = null;
				TutorialBlockerForm.Show();
				TutorialBlockerForm.WaitForWidgetName = String.Empty;
				return true;
				
			// Unhandled types are passed over silently.
			default:
				ShowNext();
				return true;
			}
		}

		/// <summary>
		/// Sends and removes the first pending entry for this quest id. The subscription is dropped
		/// once nothing is left.
		/// </summary>
		private void _onQuestEvent_SelfRemovable(uint questID, ActorDialogForm.ChatFormState answer)
		{
			if (requiredQuestParams.Count > 0)
			{
				var controllListItem = requiredQuestParams.Find(x => x.questID == questID);
				if (controllListItem != null)
				{
					SendStatistics(controllListItem.statisticsData);
					requiredQuestParams.Remove(controllListItem);
				}
				if (requiredQuestParams.Count == 0)
				{
					Statistics.QuestEvent -= questEventHandler;
					questEventHandler = null;
				}
			}
		}

		/// <summary>
		/// The dialog name must always match. Subtype and button are compared only when the pending
		/// entry has them. Example: an entry with name "X" and no button matches "X" whatever
		/// button was used.
		/// </summary>
		private void _onDialogEvent_SelfRemovable(string dialogName, string dialogSubtype, string buttonName)
		{
			if (requiredDialogParams.Count > 0)
			{
				var controllListItem = requiredDialogParams.Find(x =>
				{
					bool result = x.dialogName == dialogName;
					if (result && !string.IsNullOrEmpty(x.dialogSubtype))
					{
						result = result && x.dialogSubtype == dialogSubtype;
					}
					if (result && !string.IsNullOrEmpty(x.buttonName))
					{
						result = result && x.buttonName == buttonName;
					}
					return result;
				});
				if (controllListItem != null)
				{
					SendStatistics(controllListItem.statisticsData);
					requiredDialogParams.Remove(controllListItem);
				}
				if (requiredDialogParams.Count == 0)
				{
					Statistics.DialogEvent -= dialogEventHandler;
					dialogEventHandler = null;
				}
			}
		}

		/// <summary>
		/// An entry with item id 0 matches any crafted item.
		/// </summary>
		private void _onCraftedItemEvent_SelfRemovable(uint itemId)
		{
			if (requiredCraftedItemParams.Count > 0)
			{
				var controllListItem = requiredCraftedItemParams.Find(x => x.itemId == itemId || x.itemId == 0);
				if (controllListItem != null)
				{
					SendStatistics(controllListItem.statisticsData);
					requiredCraftedItemParams.Remove(controllListItem);
				}
				if (requiredCraftedItemParams.Count == 0)
				{
					Statistics.ItemCraftedEvent -= craftedItemEventHandler;
					craftedItemEventHandler = null;
				}
			}
		}

		/// <summary>
		/// Reacts only when FULL_SCREEN is switched off. It then sends a fixed event once and
		/// unsubscribes.
		/// </summary>
		private void _onSettingsFullscreenOff_SelfRemovable(GameSettings.Options option, object value)
		{
			if (option == GameSettings.Options.FULL_SCREEN)
			{
				if (!(bool)value)
				{
					SendStatistics(new TutorialStatisticsData("c4.FullScreenModeOff,TutorialNew,FirstFight"));
					Statistics.GameSettingsEvent -= gameSettingsEventHandler;
					gameSettingsEventHandler = null;
				}
			}
		}

		public void SetFullscreenListener()
		{
			gameSettingsEventHandler = _onSettingsFullscreenOff_SelfRemovable;
			Statistics.GameSettingsEvent += gameSettingsEventHandler;
		}

		/// <summary>
		/// These fields keep the exact delegates so they can be removed again. Null means the event
		/// is not subscribed.
		/// </summary>
		protected Statistics.QuestEventHandler questEventHandler;
		protected Statistics.DialogEventHandler dialogEventHandler;
		protected Statistics.ItemCraftedEventHandler craftedItemEventHandler;
		protected Statistics.GameSettingsEventHandler gameSettingsEventHandler;
		
		/// <summary>
		/// Closing the big form always advances, whatever pApply is.
		/// </summary>
		private void _onTutorialBigForm(Boolean pApply) 
		{
			ShowNext();
		}
		
		/// <summary>
		/// Clears only the running state and the blocker. The queued request, the camera swaps and
		/// the pending statistics survive, and the session flags are not touched.
		/// </summary>
		public void Reset()
		{
			if (Started)
			{
				DragManager.Singleton.Stop();
			}
			if (Location.instance != null)
			{
				Location.instance.CanDragMap = true;
			}
			TutorialBlockerForm.Close();
			mTutorialToolTipForm = null;
			mTutorialPart = TutorialPart.End;
			mCurrentToolTip = -1;
			mCell = null;
			Arena = null;
		}

		/// <summary>
		/// The queued values are copied and cleared before display. Any request queued while the
		/// new part is being shown then survives instead of being wiped.
		/// </summary>
		public void _ShowNextPart()
		{
			TutorialPart aNextPart = mNextPart;
			int aNextToolTip = mNextToolTip;
			Arena aNextArena = mNextArena;
			Cell aNextCell = mNextCell;
			_ResetNext();
			_ShowToolTip(aNextPart, aNextToolTip, aNextArena, aNextCell, true, false);
		}

		public void _ResetNext()
		{
			mNextToolTip = -1;
			mNextPart = TutorialPart.End;
			mNextArena = null;
			mNextCell = null;
		}

		/// <summary>
		/// A Battle part aborts its arena freeze request. The session refreshes its GUI state, and
		/// for Quest_Army_Close it also refreshes actor states. If the part is unknown, which
		/// includes End when nothing is running, the method stops after that.
		/// </summary>
		public void _Finish()
		{
			if (Arena != null && mTutorialPart == TutorialPart.Battle)
			{
				Arena.networkHelper.sendAbortFreezStepTimeRequest();
				Arena = null;
			}
			LogicSession aSession = GameCore.getSession();
			if (aSession != null)
			{
				if (mTutorialPart == TutorialPart.Quest_Army_Close) // refresh in AdventureForm
				{
					aSession.addTask(new UpdateCallbackTask(aSession.updateActorStates));
				}
				aSession.updateGuiState();
			}
			TutorialDescription description = null;
			if (!mTutorialDescriptions.TryGetValue(mTutorialPart, out description))
			{
				return;
			}
			// The part is marked done before Reset, so Show cannot restart it. NextPart takes
			// priority over a queued request, which then stays queued.
			description.Disabled = true;
			Reset();
			if (description.NextPart != TutorialPart.End)
			{
				Show(description.NextPart);
			}
			else if (mNextPart != TutorialPart.End)
			{
				_ShowNextPart();
			}
			// The GUI state is refreshed once more when the final part is no longer enabled.
			if (aSession != null && !Enabled(TutorialPart.FinalPart))
			{
				aSession.updateGuiState();
			}
		}

		/// <summary>
		/// Accepts only a "tutorials" element and reads each "tutorial" child. The result is false
		/// only for a wrong element name.
		/// </summary>
		protected bool _ReadTutorialsDescription(XElement theTutorials)
		{
			if (theTutorials.Name != "tutorials")
			{
				return false;
			}
			foreach (XElement aXTutorial in theTutorials.Elements("tutorial"))
			{
				_ReadTutorialDescription(aXTutorial);
			}
			return true;
		}

		/// <summary>
		/// Builds one part from its id, its optional next part, param0, param1 and the independent
		/// flag.
		/// </summary>
		protected bool _ReadTutorialDescription(XElement theTutorial)
		{
			if (theTutorial.Name != "tutorial")
			{
				return false;
			}
			
			String aTutorialName = theTutorial.Attribute("id").Value;
			XAttribute aAttribute = theTutorial.Attribute("next");
			String aTutorialNextName = aAttribute == null ? String.Empty : aAttribute.Value;
			
			List<String> aParams = new List<String>();
			aAttribute = theTutorial.Attribute("param0");
			aParams.Add(aAttribute == null ? String.Empty : aAttribute.Value);
			aAttribute = theTutorial.Attribute("param1");
			aParams.Add(aAttribute == null ? String.Empty : aAttribute.Value);

			aAttribute = theTutorial.Attribute("independent");
			String anIndependentStr = aAttribute == null ? String.Empty : aAttribute.Value;
			// The flag is inverted: "true" gives false and "false" gives true. A missing attribute
			// also gives true.
			Boolean anIndependent = anIndependentStr != String.Empty ? !Convert.ToBoolean(anIndependentStr) : true;

			TutorialPart aTutorialPart = TutorialPart.End;
			TutorialPart aTutorialNextPart = TutorialPart.End;
			// Names are matched against the enum names from Start up to, but not including, End.
			// An unknown id drops the tutorial, and an unknown next name leaves NextPart as End.
			for (TutorialPart aPart = TutorialPart.Start; aPart != TutorialPart.End; ++aPart)
			{
				if (aTutorialName == aPart.ToString())
				{
					aTutorialPart = aPart;
				}
				if (aTutorialNextName == aPart.ToString())
				{
					aTutorialNextPart = aPart;
				}
			}
			if (aTutorialPart == TutorialPart.End)
			{
				return false;
			}
			
			TutorialDescription aTutorialDescription = new TutorialDescription(aTutorialPart, aTutorialNextPart, aParams, anIndependent);
			foreach (XElement aXTooltip in theTutorial.Elements("tooltip"))
			{
				_ReadTutorialData(aTutorialDescription, aXTooltip);
			}
			
			// The steps are parsed before this check, but on a duplicate id the first definition
			// is kept and the later one is dropped.
			if (mTutorialDescriptions.ContainsKey(aTutorialPart))
			{
				return false;
			}
			mTutorialDescriptions.Add(aTutorialPart, aTutorialDescription);
			return true;
		}

		protected void _ReadTutorialData(TutorialDescription theTutorialDescription, XElement theTooltip)
		{
			if (theTooltip.Name != "tooltip")
			{
				return;
			}
			
			// The platform list is split on '|', and the tooltip is kept only if "PC" is listed.
			// Example: "A|PC" is kept and "A" is dropped. Tooltips without the attribute are
			// always kept.
			XAttribute aPlatformAttribute = theTooltip.Attribute("platform");
			if (aPlatformAttribute != null)
			{
				Boolean isPlatform = false;	
				string[] aPlatforms = aPlatformAttribute.Value.Split('|');
				foreach (string aPlatform in aPlatforms)
				{
					switch (aPlatform)
					{
					case "PC":
						isPlatform = true;
						break;
					}
				}
				if (!isPlatform)
				{
					return;
				}
			}
			TutorialData aTutorialData = new TutorialData();
			// The element's attributes are copied onto the TutorialData fields by name.
			Common.XmlAttributes.ReadAttributes(theTooltip, aTutorialData);
			
			theTutorialDescription.TutorialDataList.Add(aTutorialData);
		}

		/// <summary>
		/// Adds one "row" element as a table row of the given step. Any other element name returns
		/// false.
		/// </summary>
		protected bool _ReadTableData(TutorialData theTutorialData, XElement theReader)
		{
			if (theReader.Name != "row")
			{
				return false;
			}
			
			TutorialTableRowData aTutorialTableRowData = new TutorialTableRowData();
			Common.XmlAttributes.ReadAttributes(theReader, aTutorialTableRowData);
			
			theTutorialData.TutorialTable.Add(aTutorialTableRowData);
			
			return true;
		}

        /// <summary>
        /// Invokes the callback synchronously with true and asks nothing.
        /// </summary>
        public void AskSkip(Action<bool> callback)
        {
            callback(true);
        }
        
        /// <summary>
        /// Invokes the callback at once, synchronously.
        /// </summary>
        public void AddAskSkipCallback(Action callback)
        {
            callback();
        }
    }
}
