/*
 * Runs the battle screen's interface for an Arena. It binds its widgets by name through
 * attributes, turns button, checkbox, key and ability-slot input into calls on the arena's
 * helpers, and mirrors battle state back into the interface: the turn timer, round or wave text,
 * per-unit bars, ability slots, auto-battle and each side's name, face, level, rating and bonus
 * panels. setArena must run before most members, because they read the arena without a null check.
 * OnActivate wires listeners, chat tabs, the hot-scroll panel and music, and OnDeactivate undoes
 * most of that wiring. OnNextTurn is the per-turn refresh, while OnUpdate counts the turn timer
 * down every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Battle;
using Common;
using Gui.Customs;
using static SocialNetworkApi;
using Gui.Tablets;
using Protocol;
using RPG;

namespace Gui
{

	/// <summary>
	/// Battle screen form. The ability slots and the event art are collected while widgets are
	/// bound, before activation.
	/// </summary>
	public class ArenaForm : Form
	{
		/// <summary>
		/// Returned by GetTypeName to identify this form type.
		/// </summary>
		public const string TypeName = "ArenaForm";

		/// <summary>
		/// Name of the tooltip form shown and hidden when the pointer moves over an ability widget.
		/// </summary>
		public const string ABILITY_TOOLTIP_FORM = "ToolTip2Form";
		/// <summary>
		/// Name prefix that marks a bound AbilityWidget as an ability slot. The match is
		/// case-sensitive, and OnAbilityEvent also uses it to find a slot by widget name.
		/// </summary>
		public const string ABILITY_SLOT_NAME = "slot";
		public const bool HOTSPELLS_VISIBLE_ON_DEFAULT = true;

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ArenaForm));

		/// <summary>
		/// Callback type for the optional mouse enter and leave hooks set through
		/// setMouseEnterDelegate and setMouseLeaveDelegate.
		/// </summary>
		public delegate void OnMouseEvent();

		// --------------- public properties ---------------

		[BindAttribute("fly_velocity_fast")]
		public Vector2 flyVelocityFast = new Vector2(0.0f, -5.0f);

		[BindAttributeAttribute("fly_velocity_slow")]
		public Vector2 flyVelocitySlow = new Vector2(0.0f, -1.0f);

		[BindAttribute("fly_text_unit_offset")]
		public Vector2 flyTextUnitOffset = new Vector2(0.0f, -1.0f);

		[BindAttribute("fly_text_unit_life_time")]
		public float flyTextUnitLifeTime = 1.0f;

		[BindWidget("collection_notifier")]
		public WorkshopNotifierWidget collectionNotifier { get; private set; }

		public Gui.Tablets.AttackButtonWidget AttackWidget { get { return _attackWidget; } }

		/// <summary>
		/// Passed into every unit bar and current-unit update, so changing it takes effect on the
		/// next UpdateUnitInfo.
		/// </summary>
		public bool healthBarsVisible { get; set; }

		/// <summary>
		/// Guards showRuby against a second run. _removeRuby clears it.
		/// </summary>
		public bool rubyIsShown { get; private set; }

		public HotScrollsWidget hotScrollPanel { get; private set; }

		/// <summary>
		/// Reads the checkbox directly, so it shows the optimistic state set before the server
		/// replies.
		/// </summary>
		public bool autoBattleIsEnabled { get { return _autoBattleCheckbox.Checked; } }

		/// <summary>
		/// Written by RotateViewStateChanged from the rotation joystick.
		/// </summary>
		public short RotationKeyState { get { return iRotationKeyState; } set { iRotationKeyState = value; } }

		public Arena arena { get { return _arena; } }

		public UnityEngine.Camera Camera { get { return mCamera; } set { mCamera = value; } }

		/// <summary>
		/// Slots in widget-binding order. Digit keys 1 to 4 index it from 0, while each widget's
		/// slotIndex is 1-based.
		/// </summary>
		protected List<AbilitySlotData> mAbilitySlots = new List<AbilitySlotData>();
		protected Arena _arena;
		/// <summary>
		/// Per-unit interface data keyed by unit stack id. AttachUnitData fills it, and ids missing
		/// from it are ignored by UpdateUnitInfo.
		/// </summary>
		protected Dictionary<uint, UnitData> mUnits = new Dictionary<uint, UnitData>();
		protected UnityEngine.Camera mCamera;
		/// <summary>
		/// Starts at uint.MaxValue so that the first OnNextTurn always counts as a change of mover.
		/// </summary>
		protected UInt32 mCurrUnitId = uint.MaxValue;
		protected BattleClientProtocol.StepData mStepData;
		/// <summary>
		/// Seconds left in the current turn. OnUpdate decrements it and UpdateStepTime displays it.
		/// </summary>
		protected float mStepTime;
		/// <summary>
		/// Full turn length from the server, used as the divisor for the progress bar.
		/// </summary>
		protected float commonStepTime;
		/// <summary>
		/// Last round shown. UpdateRoundInfo fires the round fly-text only when this value changes.
		/// </summary>
		protected int mCurrRound;
		protected int mUnitInfoLeftCount;
		protected int mUnitInfoRightCount;
		/// <summary>
		/// Seconds left in the 3-2-1 countdown. StartCountDown overwrites it and each posted tick
		/// decrements it.
		/// </summary>
		protected int mCountDownSeconds = 3;
		protected ArenaForm.OnMouseEvent mMouseEnterListener;
		protected ArenaForm.OnMouseEvent mMouseLeaveListener;

		// видимые виджеты на форме
		[BindWidget("left_player_name")]
		protected RichTextWidget mLeftPlayerName;

		[BindWidget("right_player_name")]
		protected RichTextWidget mRightPlayerName;

		[BindWidget("left_player_face")]
		protected ImageWidget mLeftPlayerFace;

		[BindWidget("right_player_face")]
		protected ImageWidget mRightPlayerFace;

		[BindWidget("left_player_level_gizmo")]
		private ImageWidget _leftPlayerLevelGizmo;
		[BindWidget("right_player_level_gizmo")]
		private ImageWidget _rightPlayerLevelGizmo;

		[BindWidget("left_mover")]
		private MovingWidget _leftMovingWidget;
		[BindWidget("right_mover")]
		private MovingWidget _rightMovingWidget;

		[BindWidget("left_mover_hint")]
		private HintAreaWidget _leftMovingHintWidget;
		[BindWidget("right_mover_hint")]
		private HintAreaWidget _rightMovingHintWidget;

		[BindWidget("left_player_level")]
		protected RichTextWidget _mLeftPlayerLevel;

		[BindWidget("right_player_level")]
		protected RichTextWidget _mRightPlayerLevel;

		[BindWidget("left_player_platform")]
		protected ImageWidget _mLeftPlayerPlatform;

		[BindWidget("right_player_platform")]
		protected ImageWidget _mRightPlayerPlatform;

		[BindWidget("left_bonus")]
		protected BonusInfoWidget _mLeftEquipPanel;

		[BindWidget("right_bonus")]
		protected BonusInfoWidget _mRightEquipPanel;

		[BindWidget("ArenaFormLog")]
		public ChatWidget chatWidget;

		[BindWidget("help_menu_item")]
		protected CheckboxWidget mHelpCheckbox;

		[BindWidget("setting")]
		private ButtonExWidget _btnSettings;

		[BindWidget("settingPanel")]
		private SettingsWidget _mSettingsWidget;

		[BindWidget("autobattle")]
		private CheckboxWidget _autoBattleCheckbox;

		[BindWidget("step_time_bar")]
		protected ProgressWidget mStepTimeProgress;

		[BindWidget("step_time_text")]
		protected RichTextWidget mStepTimeText;

		[BindWidget("menu_step_time_panel")]
		protected CheckboxWidget mMenuStepTime;

		[BindWidget("step_time_panel")]
		protected ImageWidget mStepTimePanel;

		[BindWidget("auto_battle_panel")]
		protected ImageWidget _autoBattleWidget;

		[BindWidget("round")]
		protected RichTextWidget mRoundText;

		[BindWidget("turn")]
		protected RichTextWidget mSideTurn;

		[BindWidget("curr_unit_info")]
		protected ArenaUnitInfoWidget mCurrUnitWidget;

		[BindWidget("run")]
		protected ButtonWidget _btnEscape;

		[BindWidget("shield")]
		protected ButtonWidget _btnShield;

		[BindWidget("skip")]
		protected ButtonWidget _btnSkip;

		[BindWidget("fly_info")]
		protected FlyTextEmitterWidget _flyInfoWidget;

		[BindWidget("fly_info_321go")]
		protected FlyTextEmitterWidget mFlyInfoWidget321Go;

		[BindWidget("joystick_rotation")]
		protected global::Gui.Tablets.JoystickAnalogWidget mRotationView;

		[BindWidget("FriendsPanel")]
		public FriendsWidget friendsPanel;

		[BindWidget("informer")]
		public MessageInformerWidget informer;

		[BindWidget("collection_notifier_anchor")]
		public AnchorWidget collectionNotifierAnchor;

		[BindWidget("BottomPanel")]
		protected AnchorWidget _bottomPanel;


		[BindWidget("FriendPanel")]
		protected AnchorWidget _friendPanel;

		[BindWidget("attack_widget")]
		protected global::Gui.Tablets.AttackButtonWidget _attackWidget;

		[BindWidget("FriendHSButton")]
		protected CheckboxCompositeWidget _btnFriendHS;

		[BindWidget("friendsCount")]
		protected RichTextWidget _friendsCount;

		[BindWidget("left_elo_rating_text")]
		protected RichTextWidget _leftEloRatingText;

		[BindWidget("right_elo_rating_text")]
		protected RichTextWidget _rightEloRatingText;

		[BindWidget("left_elo_rating_text_panel")]
		protected Widget _leftEloRatingPanel;

		[BindWidget("right_elo_rating_text_panel")]
		protected Widget _rightEloRatingPanel;

		/// <summary>
		/// Set by StartCountDown. This class does not clear it.
		/// </summary>
		protected bool mCountDownRun = false;
		/// <summary>
		/// While true, OnUpdate stops counting the timer down. OnNextTurn sets it every turn to
		/// whether the battle is a tutorial.
		/// </summary>
		protected bool _timeBarFreeze = false;
		protected float mSoundVolume = 0.0f;
		/// <summary>
		/// Set to true when an F-key or a digit key picks a scroll or an ability. This class never
		/// sets it back to false.
		/// </summary>
		public bool selectAbilityFromKeyboard = false;

		protected short iRotationKeyState = 0;
		/// <summary>
		/// Event art widgets hidden at bind time. OnActivate reveals the ones whose name contains
		/// the active event type.
		/// </summary>
		List<Widget> _specialArt = new List<Widget>();


		/// <summary>
		/// Reset runs only when the exact type is ArenaForm. A derived form's construction skips it
		/// here.
		/// </summary>
		public ArenaForm() : base()
		{
			if (this.GetType() == typeof(ArenaForm))
			{
				this.Reset();
			}
		}

		/// <summary>
		/// Must be called before OnActivate, the turn handlers and the ability methods, which
		/// dereference the arena.
		/// </summary>
		public void setArena(Arena arena)
		{
			_arena = arena;
		}

		public void initStepTimePanel()
		{
			// Tutorial battles always hide the panel. Otherwise it shows only when the saved
			// preference "step_time_panel" is 1, and it defaults to hidden.
			bool visibility = (!arena.bl.isTutorialBattle && PlayerPrefs.GetInt("step_time_panel", 0) == 1) ? true : false;
			mMenuStepTime.Checked = visibility;
			mStepTimePanel.Visible = visibility;
			_updateAutoBattleWidgetPos();
		}

		private void _updateAutoBattleWidgetPos()
		{
			// Centres the auto-battle widget horizontally on the step-time panel. For example, a
			// panel at X 100 and width 200 with a 60-wide widget gives X = 100 + 100 - 30 = 170.
			Geom2d.Vector v = new Geom2d.Vector();
			v.X = mStepTimePanel.Position.X + mStepTimePanel.Width / 2 - _autoBattleWidget.Width / 2;
			v.Y = mStepTimePanel.Position.Y;
			// When the step-time panel is visible, the auto-battle widget drops by its own height
			// so the two do not overlap.
			if (mStepTimePanel.Visible)
			{
				v.Y += _autoBattleWidget.Height;
			}
			// Position is assigned only when it differs from the current one.
			if (v != _autoBattleWidget.Position)
			{
				_autoBattleWidget.Position = v;
			}
		}

		public int getVisibleRoundNum()
		{
			return mCurrRound;
		}

		public float getRemainTurnTime()
		{
			return mStepTime;
		}

		public override string GetTypeName()
		{
			return ArenaForm.TypeName;
		}

		/// <summary>
		/// Copies only what the base form copies; this type adds no fields to the copy.
		/// </summary>
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);

			ArenaForm aForm = theWidget as ArenaForm;
			if (aForm != null)
			{
			}

			return this;
		}

		public override Widget Clone()
		{
			return (new ArenaForm()).Copy(this) as Widget;
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			// The timer counts down only while it is positive and not frozen. On the last frame it
			// can dip slightly below zero; for example, -0.01 truncates to 0 and shows "00:00",
			// after which counting stops.
			if (mStepTime > 0.0f && !_timeBarFreeze)
			{
				mStepTime -= theDelta;
				UpdateStepTime();
			}

			// Change camera scissor clip
			(mCamera.GetComponent(typeof(MovableCamera)) as MovableCamera).SetScissorSize(_friendPanel.WorldClippingRect.Height);
		}

		public override void OnTick()
		{
			base.OnTick();

			// For one social network id, re-shows the rating form once more than 3600 seconds have
			// passed since it was last shown.
			if (GameCore.socialNetworkID == SocialNetworkId.SocialNetworkAvocado && ZENRAVIA.Server.Times.TimeManager.getUnixTime() - AvocadoAppRatingForm.lastShowTime > 3600)
				AvocadoAppRatingForm.showFor(3);
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);

			// Names that contain both "event" and "art", in any letter case, are hidden and kept
			// for OnActivate. This test runs before the slot test, so such a widget never becomes
			// a slot.
			if (theChild.Name.ToLower().Contains("event") &&
				theChild.Name.ToLower().Contains("art"))
			{
				theChild.Visible = false;
				_specialArt.Add(theChild);
			}
			else if (theChild.Name.StartsWith(ABILITY_SLOT_NAME))
			{
				// Only AbilityWidget instances become slots. Other widgets with the prefix are
				// ignored.
				AbilityWidget ability = theChild as AbilityWidget;
				if (ability != null)
				{
					mAbilitySlots.Add(new AbilitySlotData(ability));
					ability.Listener += new AbilityListener(OnAbilityEvent);
					// slotIndex is the count after adding, so it is 1-based; the third bound slot
					// gets 3 but sits at mAbilitySlots[2].
					ability.slotIndex = mAbilitySlots.Count;
				}
			}
		}

		private void _checkByChild(CheckboxCompositeWidget compositeCheckBox)
		{
			if (compositeCheckBox == null)
				return;

			// Walks up from the checkbox to the nearest TranslocateWidget ancestor and checks the
			// box only if that panel is fully hidden. With no such ancestor, the checkbox is left
			// as it was.
			for (Widget w = compositeCheckBox; w != null; w = w.Parent)
			{
				TranslocateWidget tw = w as TranslocateWidget;

				if (tw != null)
				{
					compositeCheckBox.Checked = tw.State == TranslocateStates.Hided;
					break;
				}
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			// Counts one battle per activation of this form.
			ActivateAuraStrengtheningForm.iBattleCount++;

			mRoundText.Visible = false;
			mSideTurn.Visible = false;

			_friendsCount.Format(0);
			mStepTimeProgress.SetValue(mStepTime);
			// Scaled widths under 850 make the notifier anchor 25 taller and shift the notifier 25
			// to the right.
			if (Manager.Singleton.ScaledSize.width < 850)
			{
				collectionNotifierAnchor.Height += 25;
				collectionNotifier.X += 25;
			}

			_leftMovingHintWidget.Listener += new HintAreaListener(onHintAreaWidgetMouseEvent);
			_rightMovingHintWidget.Listener += new HintAreaListener(onHintAreaWidgetMouseEvent);

			_checkByChild(_btnFriendHS);

			informer.initMessages(GameCore.getSession()._informer);

			var networkClient = GameCore.getNetworkClient();

			if (chatWidget != null)
			{
				// Tab 4 is added whenever the chat widget exists, and it is also where
				// _writeChatMessage writes. Tab 1 is added only when battle chat is available.
				chatWidget.AddTabByIds("chat_tab_1", "chat_tab_tool_tip1", 4u);

				if (networkClient != null && networkClient.chatClient.IsBattleChatAvailable())
				{
					chatWidget.AddTabByIds("chat_tab_0", "chat_tab_tool_tip0", 1u);
				}
			}

			if (networkClient != null)
			{
				networkClient.chatClient.setChatCtrl(chatWidget);
			}

			if (chatWidget != null)
			{
				// Tab 4 is selected after all tabs are added, so the battle log is shown first.
				chatWidget.SelectTab(4u);
			}

			Logic.LogicSession mSession = GameCore.getSession();

			if (mSession != null && mSession.playerData != null && mSession.playerData.description != null)
			{
				// Clamps the row count to the range 1 to 3 to pick "hotScrollPanel1" to
				// "hotScrollPanel3". For example, 0 picks panel 1 and 5 picks panel 3. Without
				// session data, hotScrollPanel keeps its earlier value.
				int hotSpellsRows = Math.Min(Math.Max(1, mSession.playerData.description.hotSpellsRows), 3);
				hotScrollPanel = FindWidget("hotScrollPanel" + hotSpellsRows) as HotScrollsWidget;

				if (hotScrollPanel != null)
					hotScrollPanel.setArenaForm(this);
				else
					_log.Error("Can't get the hot scoll's panel");
			}

			// In the final tutorial part the bottom panel is forced hidden, and the toggle
			// checkbox is re-synced with it.
			if (TutorialManager.Singleton.Enabled(TutorialPart.FinalPart))
			{
				TranslocateWidget tw = _bottomPanel as TranslocateWidget;

				if (tw != null)
				{
					tw.forceHide();
					_checkByChild(_btnFriendHS);
				}
			}

			if (mSession != null && mSession.activeEventType != SharedTypes.EventType.None)
			{
				foreach (Widget w in _specialArt)
				{
					// Both names are compared in lower case, so an event type matches any art
					// widget whose name contains it.
					if (w.Name.ToLower().Contains(mSession.activeEventType.ToString().ToLower()))
						w.Visible = true;
				}
			}

			// Display-mode manager events are forwarded from here until OnDeactivate removes this
			// handler.
			Manager.Singleton.Listener += OnManagerEvent;
			string music = "battle_music" + SharedTypes.RandomStatic.Next(1, 3).ToString();

			Audio.MusicManager.Singleton.Play(music);

			if (mSession != null)
			{
				// Marks the player's inventory helper as held while the battle form is active.
				mSession.playerData.inventoryHelper.isHolded = true;
			}

			GameSettings.SubscribeOnOptionChange(onOptionChange);

			GameCore.SetDoneLoading();

			// Auto-battle starts unchecked, disabled and hidden. updateAutoBattleAccessibility
			// enables it once the battle has started.
			_autoBattleCheckbox.Checked = false;
			_autoBattleCheckbox.Enabled = false;
			_autoBattleWidget.Visible = false;
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			// Unwinds OnActivate: it removes the option subscription, detaches chat, removes the
			// manager handler, stops music and unhooks the hint areas. It also merges the movable
			// camera back.
			GameSettings.UnsubscribeOnOptionChange(onOptionChange);

			var networkClient = GameCore.getNetworkClient();

			networkClient.chatClient.setChatCtrl(null);

			Manager.Singleton.Listener -= OnManagerEvent;

			Audio.MusicManager.Singleton.Stop();

			if (_leftMovingHintWidget != null)
			{
				_leftMovingHintWidget.Listener -= onHintAreaWidgetMouseEvent;
			}

			if (_rightMovingHintWidget != null)
			{
				_rightMovingHintWidget.Listener -= onHintAreaWidgetMouseEvent;
			}

			MovableCamera movingCamera = mCamera.GetComponent(typeof(MovableCamera)) as MovableCamera;

			if (movingCamera != null)
			{
				movingCamera.MergeCamera();
			}
		}

		protected void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
		{
			DisplayModeChangeManager.OnManagerEvent(theManager, theEvent, theParam0, theParam1);
		}

		/// <summary>
		/// Обработчик событий от информационной плашки руби
		/// </summary>
		/// <param name="theWidget">Какой из виджетов слева и справа прислал</param>
		public void onHintAreaWidgetMouseEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
		{
			// Only clicks on the two ruby hint areas push the ruby info text; other hint events
			// are ignored.
			if (theWidget == _leftMovingHintWidget || theWidget == _rightMovingHintWidget)
			{
				if (theEvent == HintAreaEvent.MouseClick)
				{
					PushInfoText("AF_Ruby_Info");
				}
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			switch (theEvent)
			{
				case ButtonEvent.Click:
					{
						if (theButton == _btnEscape)
						{
							// The informer is frozen and the button disabled so the escape request
							// is sent once. The button is re-enabled only when
							// _updateEscapeBtnState runs again.
							informer.isFreeze = true;
							arena.arenaHelper.tryEscapeFromBattle();
							_btnEscape.Enabled = false;
						}
						else if (theButton == _btnShield)
						{
							_onShieldButtonClick();
						}
						else if (theButton == _btnSkip)
						{
							_onSkipButtonClick();
						}
						else if (theButton == _btnSettings)
						{
							// The settings panel toggles between shown and hidden on each click.
							if (_mSettingsWidget != null)
							{
								if (_mSettingsWidget.Visible)
									_mSettingsWidget.hide();
								else
									_mSettingsWidget.show();
							}
						}
					}
					break;
			}
		}

		private void OnFriendHSButtonClick()
		{
			if (_bottomPanel != null)
			{
				TranslocateWidget tw = _bottomPanel as TranslocateWidget;

				if (tw != null)
				{
					// The translocation is triggered first, so the state read below reflects the
					// new direction. Hided and Hiding check the box, Showed and Showing uncheck
					// it, and any other state leaves it as it was.
					tw.ActualTranslocate();

					if (_btnFriendHS != null)
					{
						switch (tw.State)
						{
							case TranslocateStates.Hided:
							case TranslocateStates.Hiding:
								_btnFriendHS.Checked = true;
								break;
							case TranslocateStates.Showed:
							case TranslocateStates.Showing:
								_btnFriendHS.Checked = false;
								break;
						}
					}
				}
			}
		}

		public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theButton, theEvent);

			// Only Changed events are handled; other checkbox events stop here.
			if (theEvent != CheckboxEvent.Changed)
			{
				return;
			}

			if (theButton == mMenuStepTime)
			{
				// In tutorial battles the step-time toggle is neither saved nor applied.
				if (!arena.bl.isTutorialBattle)
				{
					bool isVisible = theButton.Checked;
					PlayerPrefs.SetInt("step_time_panel", (isVisible) ? 1 : 0);
					PlayerPrefs.Save();
					mStepTimePanel.Visible = isVisible;
					_updateAutoBattleWidgetPos();
				}
			}
			else if (theButton == _btnFriendHS)
				OnFriendHSButtonClick();
			else if (theButton == _autoBattleCheckbox)
				_onAutoBattleClick(_autoBattleCheckbox.Checked);
		}

		/// <summary>
		/// Adds nothing beyond the base handling.
		/// </summary>
		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);

			if (theEvent != SliderEvent.Change)
			{
				return;
			}
		}

		/// <summary>
		/// Only the left mouse button closes open tool forms.
		/// </summary>
		public override bool NeedRemoveToolFormsOnMouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			return (theKey == KeyCode.Mouse0);
		}

		public override void MouseEnter()
		{
			base.MouseEnter();

			if (mMouseEnterListener != null)
			{
				mMouseEnterListener();
			}
		}

		public override void MouseLeave()
		{
			base.MouseLeave();

			if (mMouseLeaveListener != null)
			{
				mMouseLeaveListener();
			}
		}

		public override void KeyDown(KeyCode keyCode)
		{
			// Maps the battle hotkeys. F1 to F6 use hot scrolls, digits 1 to 4 pick ability slots,
			// Space shields, W skips, Enter focuses chat and A toggles auto-battle. Escape and L
			// are swallowed here, and every other key goes to the settings panel and then to
			// KeyPress.
			switch (keyCode)
			{
				case KeyCode.F1:
				case KeyCode.F2:
				case KeyCode.F3:
				case KeyCode.F4:
				case KeyCode.F5:
				case KeyCode.F6:
					{
						if (hotScrollPanel != null && hotScrollPanel.Visible)
						{
							// Unity's F1 to F6 key codes are consecutive, so F3 gives scroll index
							// 2. The key works only while the panel is visible.
							hotScrollPanel.onQuickScrollClick((int)(keyCode - KeyCode.F1));
							selectAbilityFromKeyboard = true;
						}
						break;
					}
				case KeyCode.Alpha1:
					{
						_trySelectAbilitySlot(0);
						break;
					}
				case KeyCode.Alpha2:
					{
						_trySelectAbilitySlot(1);
						break;
					}
				case KeyCode.Alpha3:
					{
						_trySelectAbilitySlot(2);
						break;
					}
				case KeyCode.Alpha4:
					{
						_trySelectAbilitySlot(3);
						break;
					}
				case KeyCode.Space:
					{
						_onShieldButtonClick();
						break;
					}
				case KeyCode.W:
					{
						_onSkipButtonClick();
						break;
					}
				case KeyCode.Escape:
				case KeyCode.L:
					{
						break;
					}
				case KeyCode.Return:
				case KeyCode.KeypadEnter:
					{
						chatWidget.SetFocus();
						break;
					}
				case KeyCode.A:
					{
						// Inverts the current check state. _onAutoBattleClick ignores the request
						// while the checkbox is disabled.
						_onAutoBattleClick(!_autoBattleCheckbox.Checked);
						break;
					}
				default:
					{
						if (_mSettingsWidget != null)
						{
							_mSettingsWidget.onFormKeyDown(keyCode);
						}
						KeyPress(keyCode);
						break;
					}
			}
		}

		/// <summary>
		/// An index past the slot count does nothing. A slot is picked only when its data state is
		/// Enable, its widget is visible and an ability is assigned.
		/// </summary>
		private void _trySelectAbilitySlot(int index)
		{
			if (mAbilitySlots != null)
			{
				AbilitySlotData currentSlot = null;
				if (index < mAbilitySlots.Count)
				{
					currentSlot = mAbilitySlots[index];
				}

				if (currentSlot != null && currentSlot.Data != null && currentSlot.Data.state == AbilityBtnState.Enable
					&& currentSlot.Widget != null && currentSlot.Widget.Visible && currentSlot.Ability != null)
				{
					SelectAbility(currentSlot);
					if (null != _arena)
					{
						_arena.arenaHelper.onMouseClickFromAbilitySlot(currentSlot);
						selectAbilityFromKeyboard = true;
					}
				}
			}
		}

		public void OnAbilityEvent(AbilityWidget theAbility, AbilityEvent theEvent, object theParam)
		{
			AbilitySlotData slotData = null;
			if (theAbility.Name.StartsWith(ABILITY_SLOT_NAME))
			{
				// Finds the slot by widget name. Names without the slot prefix leave slotData
				// null, so only the tooltip shows or hides for them.
				slotData = mAbilitySlots.Find(delegate(AbilitySlotData sd) { return sd.Widget.Name == theAbility.Name; });
			}

			switch (theEvent)
			{
				case AbilityEvent.Press:
					{
						if (theAbility.Name.StartsWith(ABILITY_SLOT_NAME) && slotData != null)
						{
							// The arena is told about the press, and the click sound plays, only
							// when an arena is set.
							SelectAbility(slotData);
							if (null != _arena)
							{
								_arena.arenaHelper.onMouseClickFromAbilitySlot(slotData);
								Audio.SoundManager.Singleton.PlaySound("button_click");
							}
						}
					}
					break;
				case AbilityEvent.MouseEnter:
					{
						// The tooltip shows for any ability widget. The arena hover callbacks fire
						// only for a known slot and a set arena.
						ToolTip.Show(theAbility, ABILITY_TOOLTIP_FORM, mToolTipDelay);
						if (slotData != null && null != _arena)
						{
							_arena.arenaHelper.onMouseEnterToAbilitySlot(slotData);
						}
					}
					break;
				case AbilityEvent.MouseLeave:
					{
						ToolTip.Hide(ABILITY_TOOLTIP_FORM);
						if (slotData != null && null != _arena)
						{
							_arena.arenaHelper.onMouseLeaveFromAbilitySlot(slotData);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Press button leave  battle
		/// </summary>
		public void OnLeaveButtonClick()
		{
			_arena.arenaHelper.tryEscapeFromBattle();
		}

		public void setHotSpellsVisible(bool value, bool opened)
		{
			// During the battle part of the tutorial the panel stays hidden whatever value is
			// passed.
			if (hotScrollPanel != null)
				hotScrollPanel.Visible = value && !TutorialManager.Singleton.Enabled(TutorialPart.Battle);
		}

		private void _formsListener(Form theForm, FormEvent theEvent, object theParam)
		{
		}

		private void SelectAbility(AbilitySlotData theSlotData)
		{
			// The processor's active ability is cleared first, and every slot is refreshed from
			// the processor, so only the chosen slot can end up active.
			_arena.abilityProcessor.resetActiveAbility();

			theSlotData.ResetState();
			foreach (AbilitySlotData slotData in mAbilitySlots)
			{
				slotData.SetState(_arena.abilityProcessor.getState(slotData.Ability));
			}

			AbilityBase ability = theSlotData.Ability;

			// When activation succeeds, the slot takes the processor's new state. When it fails,
			// the slot is reset, leaving nothing selected.
			if (_arena.abilityProcessor.tryActivate(ability))
				theSlotData.SetState(_arena.abilityProcessor.getState(ability));
			else
				theSlotData.ResetState();
		}

		/// <summary>
		/// Only marks slot 0 as Active visually; the ability processor is not told.
		/// </summary>
		public void selectFirstAbilityslot()
		{
			if (mAbilitySlots != null && mAbilitySlots.Count > 0)
				mAbilitySlots[0].SetState(AbilityBtnState.Active);
		}

		public void setMouseEnterDelegate(ArenaForm.OnMouseEvent deleg)
		{
			mMouseEnterListener = deleg;
		}

		public void setMouseLeaveDelegate(ArenaForm.OnMouseEvent deleg)
		{
			mMouseLeaveListener = deleg;
		}

		public void resetAbilitySlots()
		{
			if (mAbilitySlots == null)
			{
				return;
			}

			foreach (AbilitySlotData abilitySlotData in mAbilitySlots)
			{
				// Clears each slot before setAbilities refills them.
				abilitySlotData.Reset();
			}
		}

		public void updateStateAbilitySlots()
		{
			if (mAbilitySlots == null || _arena == null)
			{
				return;
			}

			// Re-applies each slot's cached data state. Slots with no data are left untouched.
			foreach (AbilitySlotData abilitySlotData in mAbilitySlots)
			{
				if (abilitySlotData != null && abilitySlotData.Data != null)
				{
					abilitySlotData.SetState(abilitySlotData.Data.state);
				}
			}
		}

		public void setAbilities(List<AbilityBase> theAbilities, AbilityBase tryActivateAbil)
		{
			// All slots are reset first, so slots beyond the ability list, or skipped ones, end up
			// empty.
			resetAbilitySlots();

			if (mAbilitySlots == null || theAbilities == null || _arena == null)
			{
				return;
			}

			int i = 0;
			int count = theAbilities.Count;
			if (i >= count)
			{
				return;
			}

			bool tryActActivAwailed = false;
			// A requested ability is auto-selected only when the processor reports its state as
			// Enable. Otherwise selection falls back to the first ability.
			if (tryActivateAbil != null)
			{
				var tryActDataActive = _arena.abilityProcessor.getData(tryActivateAbil.id);
				if (tryActDataActive != null)
				{
					tryActActivAwailed = AbilityBtnState.Enable == tryActDataActive.state;
				}
			}

			// Walks slots and abilities together. An ability with no processor data uses up a
			// slot, which stays empty. For example, with abilities A, B, C where B has no data,
			// slot 0 gets A, slot 1 stays empty and slot 2 gets C.
			foreach (AbilitySlotData slotData in mAbilitySlots)
			{
				Battle.AbilityProcessor.CurrData abilityData = _arena.abilityProcessor.getData(theAbilities[i].id);
				if (abilityData == null)
				{
					i++;
					if (i >= count)
					{
						break;
					}
					continue;
				}

				slotData.Data = abilityData;
				slotData.Ability = theAbilities[i];
				slotData.SetState(abilityData.state);

				if (tryActActivAwailed)
				{
					if (slotData.Ability.id == tryActivateAbil.id)
					{
						SelectAbility(slotData);
					}
				}
				else if (i == 0)
				{
					if (abilityData.state == Battle.AbilityBtnState.Enable)
					{
						SelectAbility(slotData);
					}
				}

				AbilityBase abil = theAbilities[i];
				if (abil != null)
				{
					// An empty icon path gets the invalid icon and no tooltip template.
					if (string.IsNullOrEmpty(abil.iconPath))
					{
						slotData.Widget.IconId = "textures/abilities/invalidicon";
					}
					else
					{
						slotData.Widget.IconId = abil.iconPath;
						// A missing cooldown record counts as 0 remaining steps, which selects the
						// normal tooltip template.
						int cdRemain = abilityData.cooldownData != null ? abilityData.cooldownData.remainStep : 0;
						setAbilityTooltip(slotData.Widget.ToolTip, abil, cdRemain);
					}
				}

				i++;
				// The loop stops once the abilities run out. Abilities beyond the number of slots
				// are never shown.
				if (i >= count)
				{
					break;
				}
			}
		}

		public static void setAbilityTooltip(ToolTipData toolTipData, AbilityBase ability, int cooldown_remain)
		{
			// Any remaining cooldown selects the cooldown template. Otherwise unlimited-shot
			// abilities get the normal template and the rest get the limited-shot one. Only text
			// ids are set here.
			if (cooldown_remain > 0)
			{
				toolTipData.TextId = UnitFullInfoForm.abilityCooldownTemplate;
			}
			else
				toolTipData.TextId = (ability.isUnlimitedShotCount) ? UnitFullInfoForm.abilityNormalTemplate : UnitFullInfoForm.abilityNormalLimitedShotTemplate;
		}

		#region Interface

		public void PushInfoText(string theTextId, params object[] theArgs)
		{
			// Does nothing when the fly-text widget is not bound.
			if (_flyInfoWidget != null)
			{
				_flyInfoWidget.PushText(theTextId, theArgs);
			}
		}

		public void PushInfoText321Go(string theTextId, params object[] theArgs)
		{
			if (mFlyInfoWidget321Go == null)
			{
				return;
			}

			mFlyInfoWidget321Go.PushText(theTextId, theArgs);
		}

		public void OnNewRound(int roundNum)
		{
			UpdateRoundInfo(roundNum);
		}

		public void setTimeStepTooltip(float time, bool isMystep, bool freezeTime)
		{
			if (mMenuStepTime == null)
			{
				return;
			}

			// Freeze takes precedence over whose turn it is. The other two cases format the time
			// as minutes and seconds.
			if (freezeTime)
			{
				mMenuStepTime.ToolTip.TextId = "ArenaTimeBarToolTipFreeze";
			}
			else if (isMystep)
			{
				mMenuStepTime.ToolTip.TextId = "ArenaTimeBarToolTipSelf";
				mMenuStepTime.ToolTip.Format(Battle.ArenaHelper.formatTimeMinSec(time));
			}
			else
			{
				mMenuStepTime.ToolTip.TextId = "ArenaTimeBarToolTipEnemy";
				mMenuStepTime.ToolTip.Format(Battle.ArenaHelper.formatTimeMinSec(time));
			}
		}

		public void OnNextTurn(BattleClientProtocol.TurnInfo turnInfo)
		{
			var roundSystem = _arena.bl.roundSystem;
			// Full turn length that the progress bar divides by.
			commonStepTime = turnInfo.commonTurnTime;

			float elapsedBattleTime = arena.bl.commonBattleTime - turnInfo.stratTurnServerTime;
			mStepTime = commonStepTime - elapsedBattleTime;

			// The timer is taken from the server's remaining turn time, and OnUpdate counts it
			// down from here.
			mStepTime = turnInfo.remainTurnTime;

			// Runs only when the moving stack changes. It is the player's turn when that stack can
			// step, belongs to the current player and has no separate controller.
			if (mCurrUnitId != roundSystem.currMover.stack.id)
			{
				bool myTurn = (roundSystem.currMover.stack.canStep &&
					roundSystem.currMover.stack.owner == _arena.currPlayer.objectId && ObjectId.invalidId == roundSystem.currMover.stack.controllerId);

				if (myTurn)
				{
					PushInfoText("ArenaYourTurn");
				}

				UpdateRoundInfo(mCurrRound);
				_updateSideTurnText(myTurn);
			}

			// Stored after the comparison, so the next turn compares against this mover.
			mCurrUnitId = roundSystem.currMover.stack.id;

			UpdateStepTime();
			UpdateAllUnitInfo();
			_updateButtonsBarState();

			// Tutorial battles freeze the timer on every turn.
			setTimeBarFreeze(_arena.bl.isTutorialBattle);

			// Layout is invalidated because turn text, button states and panel visibility may all
			// have changed.
			Manager.Singleton.InvalidateLayout();
		}

		public void AttachUnitData(UnitStack theUnit, Transform theObjectTransform)
		{
			UnitData unitData;
			// Existing UnitData is reused for a known id. Each call still replaces the stack and
			// creates bar and fly widgets again.
			if (!mUnits.TryGetValue(theUnit.id, out unitData))
			{
				unitData = new UnitData();
				mUnits.Add(theUnit.id, unitData);
			}

			unitData.UnitStack = theUnit;

			// Pawns get a pawn bar and other units a unit bar. Both kinds get a fly-text widget.
			if (theUnit.unitStackBase.isPawn)
				unitData.createPawnBarWidget(theObjectTransform, mCamera, this);
			else
				unitData.createUnitBarWidget(theObjectTransform, mCamera, this);
			unitData.createFlyWidget(theObjectTransform, mCamera, this);

			// Hooks the stack's update and animation callbacks to this form, so later stack
			// changes refresh its bar.
			theUnit.updateStackData = UnitUpdateInfoEvent;
			theUnit.stackAnimationListener = UnitAnimationEvent;

			UpdateUnitInfo(theUnit.id);
		}

		public void UpdateStepTime()
		{
			if (mStepTimeText != null)
			{
				// Truncates to whole seconds. For example, 75.6 gives 1 minute and 15 seconds,
				// shown as "01:15".
				int minutes = (int)mStepTime / 60;
				int seconds = (int)mStepTime % 60;
				mStepTimeText.Text = string.Format("{0:00}:{1:00}", minutes, seconds);
			}

			if (mStepTimeProgress != null)
			{
				// Progress is the remaining fraction; 75.6 left of 90 gives 0.84.
				mStepTimeProgress.Value = mStepTime / commonStepTime;
			}
		}

		public void UpdateRoundInfo(int theRound)
		{
			// The round fly-text and the reveal of the round label happen only on an actual change
			// of round.
			if (mCurrRound != theRound)
			{
				mCurrRound = theRound;
				PushInfoText("ArenaFlyRound", mCurrRound);
				mRoundText.Visible = true;
			}
			if (arena.isPveChallenge && arena.bl.isWaveMode)
			{
				// Wave numbers shown are 1-based and offset by the challenge's start wave; start 5
				// with current wave 0 shows 6.
				int waveNum = arena.pveChallengeStartWave + arena.bl.waveModeData.currentWaveNum + 1;
				mRoundText.TextId = "ArenaWave";
				mRoundText.Format(waveNum, mCurrRound);
			}
			else
			{
				mRoundText.TextId = "ArenaRound";
				mRoundText.Format(mCurrRound);
			}
		}

		public void UpdateWaveInfo()
		{
			// Same text logic as UpdateRoundInfo, but without fly-text or a round change.
			if (arena.isPveChallenge && arena.bl.isWaveMode)
			{
				int waveNum = arena.pveChallengeStartWave + arena.bl.waveModeData.currentWaveNum + 1;
				mRoundText.TextId = "ArenaWave";
				mRoundText.Format(waveNum, mCurrRound);
			}
			else
			{
				mRoundText.TextId = "ArenaRound";
				mRoundText.Format(mCurrRound);
			}
		}

		private string _getEscapeFromBattleTooltip(bool isTutorial, bool isLockEscape)
		{
			// The tutorial lock takes precedence over the escape lock.
			if (isTutorial)
			{
				return "AP_RunAway_Lock_Tutorial";
			}
			else if (isLockEscape)
			{
				return "AP_RunAway_Lock_Escape";
			}

			return "AP_RunAway";
		}

		private void _updateSideTurnText(bool isMyTurn)
		{
			if (mSideTurn != null)
			{
				mSideTurn.TextId = (isMyTurn) ? "ArenaYourTurnText" : "ArenaEnemyTurnText";
				mSideTurn.Visible = true;
			}
		}

		#endregion

		#region Unit parts

		public void UnitUpdateInfoEvent(UInt32 theUnitId)
		{
			UpdateUnitInfo(theUnitId);
		}

		public void UpdateUnitInfo(UInt32 theUnitId)
		{
			UnitData unitData;
			// Ids without attached UnitData are ignored.
			if (!mUnits.TryGetValue(theUnitId, out unitData))
			{
				return;
			}

			// Order is the 1-based queue position. A unit missing from the queue gets 0 (FindIndex
			// returns -1, then 1 is added), and an empty queue gives -1. For example, queue 7, 3,
			// 9 gives unit 3 order 2.
			int order = -1;
			if (_arena.bl.roundSystem.queueSteps.queueIds.Count > 0)
			{
				order = _arena.bl.roundSystem.queueSteps.queueIds.FindIndex(delegate(uint id) { return id == theUnitId; });
				order++;
			}

			// The first argument tells the bar whether the unit belongs to the current player.
			unitData.UpdateUnitInfo(_arena.currPlayer.objectId == unitData.UnitStack.ownerObjId, order, healthBarsVisible);

			// The current-unit panel is refreshed only for the stack now moving.
			if (theUnitId == mCurrUnitId && mCurrUnitWidget != null)
				mCurrUnitWidget.Update(unitData.UnitStack, healthBarsVisible);
		}

		public void UpdateAllUnitInfo()
		{
			if (_arena == null)
			{
				return;
			}

			// Refreshes every stack the arena knows. Stacks never attached are skipped inside
			// UpdateUnitInfo.
			var en = _arena.units.stackUnits.GetEnumerator();
			while (en.MoveNext())
			{
				var stack = en.Current;
				UpdateUnitInfo(stack.id);
			}
		}

		public void UnitAnimationEvent(UInt32 theUintId, bool theStart)
		{
			UnitData unitData;
			// Animation events for unattached units are dropped.
			if (mUnits.TryGetValue(theUintId, out unitData))
			{
				unitData.unitAnimationEvent(theStart);
			}
		}

		public void StartCountDown(int theTime)
		{
			mCountDownSeconds = theTime;

			PushInfoText321Go("ArenaCountDown", mCountDownSeconds);

			// Each tick is posted one second after the last. A start of 3 shows 3, 2, 1 and then
			// the Go text.
			CommandManager.Singleton.Post(OnCountDownEvent, this, null, 1.0f);
			mCountDownRun = true;
		}

		protected void OnCountDownEvent(object theSender, object theData)
		{
			mCountDownSeconds--;
			// Ticks stop re-posting once the count reaches zero or below, and Go is shown instead.
			if (mCountDownSeconds > 0)
			{
				PushInfoText321Go("ArenaCountDown", mCountDownSeconds);
				CommandManager.Singleton.Post(OnCountDownEvent, this, null, 1.0f);
			}
			else
			{
				PushInfoText321Go("ArenaCountDownGo");
			}
		}

		public void setTimeBarFreeze(bool bFreeze)
		{
			_timeBarFreeze = bFreeze;
		}

		public void setLeftPlayerName(string name, bool isPlayer)
		{
			// The last argument is inverted from isPlayer before it is passed on.
			Helper.setEllipsisWidgetText(mLeftPlayerName, name, !isPlayer, 1);
		}

		public string GetLeftPlayerName()
		{
			return mLeftPlayerName.Text;
		}

		public void setRightPlayerName(string name, bool isPlayer)
		{
			Helper.setEllipsisWidgetText(mRightPlayerName, name, !isPlayer, 1);
		}

		public string GetRightPlayerName()
		{
			return mRightPlayerName.Text;
		}

		public void setRightPlayerFace(Graphics.Image image)
		{
			mRightPlayerFace.Image = image;

			// Keeps the widget width and scales its height to the image's aspect ratio. Y moves so
			// the bottom edge stays in place: a 100x120 widget at Y 50 given a 200x300 image
			// becomes 150 tall at Y 20.
			float perAspect = (float)mRightPlayerFace.Width / (float)mRightPlayerFace.Image.Width;

			int newHeight = (int)(perAspect * mRightPlayerFace.Image.Height);

			mRightPlayerFace.Y += mRightPlayerFace.Height - newHeight;
			mRightPlayerFace.Height = newHeight;

			mRightPlayerFace.Invalidate();
		}

		public Graphics.Image GetRightPlayerFace()
		{
			return mRightPlayerFace.Image;
		}

		public void setLeftPlayerFace(Graphics.Image image)
		{
			mLeftPlayerFace.Image = image;

			float perAspect = (float)mLeftPlayerFace.Width / (float)mLeftPlayerFace.Image.Width;

			int newHeight = (int)(perAspect * mLeftPlayerFace.Image.Height);

			mLeftPlayerFace.Y += mLeftPlayerFace.Height - newHeight;
			mLeftPlayerFace.Height = newHeight;

			mLeftPlayerFace.Invalidate();
		}

		public Graphics.Image GetLeftPlayerFace()
		{
			return mLeftPlayerFace.Image;
		}

		public void setRightPlayerFace(string image)
		{
			// The string overload guards a missing widget and does not call Invalidate.
			if (mRightPlayerFace != null)
			{
				if (!string.IsNullOrEmpty(image))
				{
					mRightPlayerFace.ImageId = image;
				}
				else
				{
					mRightPlayerFace.ImageId = string.Empty;
				}

				float perAspect = (float)mRightPlayerFace.Width / (float)mRightPlayerFace.Image.Width;
				int newHeight = (int)(perAspect * mRightPlayerFace.Image.Height);
				mRightPlayerFace.Y += mRightPlayerFace.Height - newHeight;
				mRightPlayerFace.Height = newHeight;
			}
		}

		public void setLeftPlayerFace(string image)
		{
			if (!string.IsNullOrEmpty(image))
			{
				mLeftPlayerFace.ImageId = image;
			}
			else
			{
				// The left face falls back to a default avatar when no image id is given.
				mLeftPlayerFace.ImageId = "textures/faces_avatars/face_female";
			}

			float perAspect = (float)mLeftPlayerFace.Width / (float)mLeftPlayerFace.Image.Width;
			int newHeight = (int)(perAspect * mLeftPlayerFace.Image.Height);
			mLeftPlayerFace.Y += mLeftPlayerFace.Height - newHeight;
			mLeftPlayerFace.Height = newHeight;
		}

		public void setRightOpponentLevel(uint level)
		{
			_setOpponentLevel(_mRightPlayerLevel, level);
		}

		public void setLeftOpponentLevel(uint level)
		{
			_setOpponentLevel(_mLeftPlayerLevel, level);
		}

		private void _setOpponentLevel(RichTextWidget widget, uint level)
		{
			if (widget != null)
			{
				// uint.MaxValue means no level and hides the widget. Its text is still set.
				widget.Visible = !(level == uint.MaxValue);
				widget.Text = level.ToString();
			}
		}

		/// <summary>
		/// Marks the rating panel visible after filling the text.
		/// </summary>
		public void setRightOpponentElo(uint iEloRating)
		{
			_setOpponentElo(_rightEloRatingText, iEloRating);
			_rightEloRatingPanel.Visible = true;
		}

		public void setLeftOpponentElo(uint iEloRating)
		{
			_setOpponentElo(_leftEloRatingText, iEloRating);
			_leftEloRatingPanel.Visible = true;
		}

		private void _setOpponentElo(RichTextWidget widget, uint iEloRating)
		{
			if (widget != null)
			{
				widget.Visible = true;
				widget.Context = Gui.GarrisonArmyInfoForm.getContextRating(iEloRating);
				// Hint areas inside the rating text get the same rating context for their
				// tooltips.
				widget.ForEachChild(false, (w) => { HintAreaWidget haw = w as HintAreaWidget; if (haw != null) haw.ToolTip.Context = Gui.GarrisonArmyInfoForm.getContextRating(iEloRating); });
				widget.InvalidateText();
			}
		}

		#endregion

		/// <summary>
		/// Установить доступность кнопки запрета на авто-битвы
		/// </summary>
		internal void setEnabledAutoRejectCB(bool enabled)
		{
			// Does nothing when the settings panel is not bound.
			if (_mSettingsWidget != null)
			{
				if (enabled)
					_mSettingsWidget.unlockAutoRejectBtn();
				else
					_mSettingsWidget.lockAutoRejectBtn();
			}
		}

		public void setLeftPlayerPlatform(SharedTypes.DEVICE_TYPE deviceType, int deviceSubType)
		{
			_setPlayerPlatform(deviceType, deviceSubType, _mLeftPlayerPlatform);
		}

		public void setRightPlayerPlatform(SharedTypes.DEVICE_TYPE deviceType, int deviceSubType)
		{
			_setPlayerPlatform(deviceType, deviceSubType, _mRightPlayerPlatform);
		}

		private void _setPlayerPlatform(SharedTypes.DEVICE_TYPE deviceType, int deviceSubType, ImageWidget widget)
		{
			bool visible = true;
			string iconName = string.Empty;

			switch (deviceType)
			{
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_ANDROID:
					// Android sub-type 1 gets its own icon. The web player and any unlisted device
					// type hide the widget.
					iconName = (deviceSubType == 1) ? "kindle_ico" : "android_26x30";
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_IPAD:
					iconName = "apple_26x30";
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_MACOS_STANDALONE:
					iconName = "macosx_26x30";
					break;
				case SharedTypes.DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER:
				default:
					visible = false;
					break;
			}

			widget.Visible = visible;
			// The image id is set even when hidden; in that case the icon name is empty and only
			// the folder path remains.
			widget.ImageId = @"textures/interface/common/icons/" + iconName;
		}

		public void setLeftBonusData(SharedTypes.BattleHeroDescription hero)
		{
			// The level gizmo is shown only for heroes with a premium licence.
			bool isPremium = PremiumLicenseHelper.HavePremium(hero);
			_leftPlayerLevelGizmo.Visible = isPremium;

			// Equipment, licences and global buffs are all added to the same bonus panel.
			_setEquipBonus(_mLeftEquipPanel, hero.equipment);
			_setBuffsBonus(_mLeftEquipPanel, hero.licenses);
			_setBuffsBonus(_mLeftEquipPanel, hero.global_buffs);
		}

		public void addLeftRuneBonus(BattleLogic1.RuneAction runeData, bool withEffect)
		{
			_addRuneBonus(_mLeftEquipPanel, runeData, withEffect);
		}

		public void setRightBonusData(SharedTypes.BattleHeroDescription hero, List<BattleClientProtocol.ClientAPvpInfo.BuffInfo> aPvpBuffsList)
		{
			bool isPremium = PremiumLicenseHelper.HavePremium(hero);
			_rightPlayerLevelGizmo.Visible = isPremium;

			_setEquipBonus(_mRightEquipPanel, hero.equipment);
			_setBuffsBonus(_mRightEquipPanel, hero.licenses);
			_setBuffsBonus(_mRightEquipPanel, hero.global_buffs);

			// Only the right side takes async PvP structure buffs. Wall buffs add a shield row,
			// and any other structure type is logged and skipped.
			if (aPvpBuffsList != null)
			{
				aPvpBuffsList.ForEach((inf) =>
				{
					if (inf.structureType == SharedTypes.CastleStructureType.Wall)
					{
						_mRightEquipPanel.addRawData(BonusInfoWidget.RowType.Buff, @"textures/items/HeroItem_Shield_01", "APVP_Tower_DefenceBuff_tooltip");
					}
					else
					{
						_log.Error("ArenaForm.setRightBonusData(): unknown structure type='{0}'", inf.structureType);
					}
				}
				);
			}
		}

		public void addRightRuneBonus(BattleLogic1.RuneAction runeData, bool withEffect)
		{
			_addRuneBonus(_mRightEquipPanel, runeData, withEffect);
		}

		private void _setEquipBonus(BonusInfoWidget widget, SharedTypes.HeroEquipment equip)
		{
			Logic.LogicSession session = GameCore.getSession();

			if (session != null && equip != null && equip.items != null && equip.items.Count > 0)
			{
				foreach (var item in equip.items)
				{
					// Items with id uint.MaxValue are skipped, as are ids the item collection does
					// not resolve.
					if (item.itemId != uint.MaxValue)
					{
						var itemProto = session.itemsCollection.getItemDefaults(item.itemId);

						if (itemProto != null)
							widget.addEquip(itemProto);
					}
				}
			}
		}

		private void _setBuffsBonus(BonusInfoWidget widget, List<SharedTypes.GlobalImpacts.GlobalImpactDescription> list)
		{
			Logic.LogicSession session = GameCore.getSession();

			if (session != null && list != null && list.Count > 0)
			{
				foreach (var item in list)
				{
					var globalImpact = Shared.GlobalImpacts.GlobalImpactsCollection.the.getGlobalImpact(item.impactId);

					// A buff is listed only when it is flagged for the buffs bar and raises
					// leadership by a positive absolute or relative amount.
					if (globalImpact.showInBuffsBar &&
						(globalImpact.getLeadershipAbsModifer(item.impactId) > 0 || globalImpact.getLeadershipRelModifer(item.impactId) > 0))
					{
						widget.addBuff(item);
					}
				}
			}
		}

		private void _addRuneBonus(BonusInfoWidget widget, BattleLogic1.RuneAction runeData, bool withEffect)
		{
			if (runeData != null)
			{
				widget.addRune(runeData, withEffect);
			}
		}

		public void showRuby(bool right)
		{
			// A second call is logged and ignored until _removeRuby resets the flag.
			if (rubyIsShown)
			{
				_log.Error("ArenaForm.showRuby(): ruby already shown");
				return;
			}

			MovingWidget mover = null;

			if (right)
				mover = _rightMovingWidget;
			else
				mover = _leftMovingWidget;

			if (mover == null)
			{
				_log.Error("ArenaForm.showRuby(): can't find {0} moving widget.", (right ? "right" : "left"));
				return;
			}

			// Enables and shows every child of the chosen mover and starts any particle effects,
			// before the move begins.
			mover.ForEachChild(false, (w) =>
					{
						if (w != null)
						{
							w.Enabled = true;
							w.Visible = true;

							// Activate particle system
							if (w is ParticleEmitterWidget)
								((ParticleEmitterWidget)w).StartEffect();
						}
					}
				);

			// Slide distance and duration come from the mover's user attributes "delta_x_pos" and
			// "move_time".
			int deltaX = GetUserAttributeHelper.getAsInt(mover, "delta_x_pos");
			int moveTime = GetUserAttributeHelper.getAsInt(mover, "move_time");
			Geom2d.Vector beginPos = mover.Position;
			Geom2d.Vector endPos = new Geom2d.Vector(beginPos.X + deltaX, beginPos.Y);

			mover.move(beginPos, endPos, moveTime);

			rubyIsShown = true;
		}

		internal void _removeRuby()
		{
			// Resets both movers to X = -delta_x_pos, releases their particles and hides their
			// children, whichever side was shown.
			int deltaX = GetUserAttributeHelper.getAsInt(_rightMovingWidget, "delta_x_pos");
			_rightMovingWidget.Position = new Geom2d.Vector(-deltaX, _rightMovingWidget.Position.Y);
			_rightMovingWidget.ForEachChild(false, (w) =>
					{
						if (w != null)
						{
							// Дезактивируем частицы
							if (w is ParticleEmitterWidget)
								((ParticleEmitterWidget)w).ReleaseEffect();

							w.Enabled = false;
							w.Visible = false;
						}
					}
				);

			deltaX = GetUserAttributeHelper.getAsInt(_leftMovingWidget, "delta_x_pos");
			_leftMovingWidget.Position = new Geom2d.Vector(-deltaX, _leftMovingWidget.Position.Y);
			_leftMovingWidget.ForEachChild(false, (w) =>
					{
						if (w != null)
						{
							// Дезактивируем частицы
							if (w is ParticleEmitterWidget)
								((ParticleEmitterWidget)w).ReleaseEffect();

							w.Enabled = false;
							w.Visible = false;
						}
					}
				);

			rubyIsShown = false;
		}

		public void RotateViewStateChanged(global::Gui.Tablets.JoystickAnalogWidget theWidget, global::Gui.Tablets.JoystickAnalogEvents theEvent, object theParam)
		{
			// The parameter is unboxed straight to short, so it must arrive as a boxed short or
			// the cast throws.
			RotationKeyState = (short)theParam;
		}

		private void _updateAttackWidgetPosition()
		{
			// Если зажата среднаяя кнопка мыши и игра в свободном режиме
			if (Input.GetMouseButton(2) && !TutorialManager.Singleton.Started)
				_attackWidget.Visible = false;
		}

		public void InitFriendsWidget()
		{
			friendsPanel.Init(arena);
		}

		private void onOptionChange(GameSettings.Options option, object newValue)
		{
			// Each option change goes to statistics, to the settings panel if it is bound, and to
			// the display-mode manager.
			Common.Statistics.Statistics.OnGameSettingsEvent(option, newValue);
			if (_mSettingsWidget != null)
				_mSettingsWidget.onChangeSetting(option, newValue);
			DisplayModeChangeManager.onChangeSetting(option, newValue);
		}

		public bool SettingsShown()
		{
			return (_mSettingsWidget == null) ? false : _mSettingsWidget.Visible;
		}

		public void setBlockInput(bool block)
		{
			// Showing BlockerForm blocks input and closing it unblocks input.
			if (block)
			{
				BlockerForm.Show();
			}
			else
			{
				BlockerForm.Close();
			}
		}

		public void onFriendsSpellCount(uint spellCount)
		{
			_friendsCount.Format(spellCount);
		}

		public void onChangeOpponentAutoBattleState(bool newState)
		{
			_writeChatMessage((newState) ? "AutoBattle_OpponentOn" : "AutoBattle_OpponentOff");
		}

		public void changeCurrPlayerAutoBattleState(bool newState, bool hidden)
		{
			// The checkbox, its enabled state and the panel visibility are all updated. The chat
			// line is skipped when hidden is true.
			_autoBattleCheckbox.Checked = newState;
			updateAutoBattleAccessibility();
			_autoBattleWidget.Visible = newState;

			if (!hidden)
			{
				_writeChatMessage((newState) ? "AutoBattle_PlayerOn" : "AutoBattle_PlayerOff");
			}
		}

		public void updateAutoBattleAccessibility()
		{
			// Enabled only after the battle has started and only when it did not start as a
			// tutorial.
			_autoBattleCheckbox.Enabled = !arena.bl.bStartAsTutorial && arena.bl.started;
		}

		private void _writeChatMessage(string tag)
		{
			string text = TextManager.Singleton.GetText(tag);
			// Messages go to chat tab 4, the tab opened in OnActivate.
			chatWidget.AddItem(4u, text, true);
		}

		private void _onAutoBattleClick(bool newState)
		{
			// Requests are ignored while the checkbox is disabled, including while a previous
			// request is still pending.
			if (_autoBattleCheckbox.Enabled)
			{
				if (arena.bl.checkLicenseAutoBattle(arena.currPlayer.player))
				{
					// The new state is shown at once and the box is locked until the server
					// replies.
					_autoBattleCheckbox.Checked = newState;
					_autoBattleCheckbox.Enabled = false;
					arena.networkHelper.sendRequestChangeAutoBattle(newState, (bool currServerState, int status) =>
						{
							updateAutoBattleAccessibility();

							// On status 0 the requested state is applied, with the chat line
							// suppressed if the server reports a different state. Any other status
							// reverts to the opposite state silently.
							if (status == 0)
							{
								changeCurrPlayerAutoBattleState(newState, (currServerState != newState));
							}
							else
							{
								_log.Error("ArenaForm.onAutoBattleClick(): Error while call 'sendRequestChangeAutoBattle', status={0}", status);
								changeCurrPlayerAutoBattleState(!newState, true);
							}
						}
					);
				}
				else
				{
					// Without the licence the box is unchecked and a warning dialog task is queued
					// on the session.
					_autoBattleCheckbox.Checked = false;
					Logic.LogicSession session = GameCore.getSession();

					if (session != null)
					{
						Logic.InfoMessageTask task = new Logic.InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
						session.addTask(task);
						task.setTitle("MT_Warning");
						task.setText("AutoBattle_LicenseNotFound");
					}
				}
			}
		}

		private void _updateButtonsBarState()
		{
			// Ownership is checked once and shared by all three button updates.
			bool myUnit = turnIsMyUnit();
			_updateSkipBtnState(myUnit);
			_updateEscapeBtnState(myUnit);
			_updateShieldBtnState(myUnit);

			// Panels hidden for PvP are left alone. Otherwise the panel shows outside tutorials,
			// or when the tutorial allows the spell book at this round and turn.
			if (hotScrollPanel != null && !hotScrollPanel.hideBecausePvPBattle)
			{
				var roundSystem = arena.bl.roundSystem;
				hotScrollPanel.Visible = !arena.bl.isTutorialBattle || TutorialManager.Singleton.SpellBookEnabled(roundSystem.number, (int)roundSystem.playerTurnNum);
			}
		}

		public bool turnIsMyUnit()
		{
			var stack = arena.bl.roundSystem.currMover.stack;
			ObjectId ownerId = stack.owner;

			// A set controller id overrides the owner, so a unit controlled by the player counts
			// as theirs.
			if (ObjectId.invalidId != stack.controllerId)
			{
				ownerId = stack.controllerId;
			}

			// The mover's step must not have ended, and the selected unit must accept interaction.
			return (ownerId == arena.currPlayer.objectId) && !arena.bl.roundSystem.currMover.endStep && arena.selectedUnit.canInteraction;
		}

		private void _updateSkipBtnState(bool myUnit)
		{
			_btnSkip.Enabled = myUnit && _arena.bl.isCanPostponementTurn();
		}
		private void _onSkipButtonClick()
		{
			// is button enabled
			if (_btnSkip.Enabled && _arena.bl.isCanPostponementTurn())
			{
				_arena.bl.actionPostPonementTurn(_arena.bl.roundSystem.currMover.stack.id);
				_btnSkip.Enabled = false;
			}
		}

		public void updateEscapeBtnState()
		{
			_updateEscapeBtnState(turnIsMyUnit());
		}

		private void _updateEscapeBtnState(bool myUnit)
		{
			bool enabled = false;
			string tooltipTag = string.Empty;

			// When it is not the player's unit, the button is disabled and the tooltip id is
			// empty. Tutorial and locked or async PvP battles keep it disabled but give an
			// explanatory tooltip.
			if (myUnit)
			{
				if (arena.bl.isTutorialBattle)
				{
					tooltipTag = _getEscapeFromBattleTooltip(true, false);
				}
				else
				{
					if (arena.currPlayer.player.isLockedEscapeFromBattle || arena.bl.isAsyncPvp)
					{
						tooltipTag = _getEscapeFromBattleTooltip(false, true);
					}
					else
					{
						tooltipTag = _getEscapeFromBattleTooltip(false, false);
						enabled = arena.selectedUnit.canInteraction;
					}
				}
			}

			_btnEscape.Enabled = enabled;
			_btnEscape.ToolTip.TextId = tooltipTag;
		}
		private void _updateShieldBtnState(bool myUnit)
		{
			_btnShield.Enabled = myUnit && arena.selectedUnit.canInteraction;
		}
		private void _onShieldButtonClick()
		{
			// Requires an enabled button, an interactive selected unit and a living stack. The
			// button is then disabled so the defence action is sent once.
			if (_btnShield.Enabled && arena.selectedUnit.canInteraction && arena.selectedUnit.stack != null && !arena.selectedUnit.stack.isDead)
			{
				arena.bl.actionDefence(arena.selectedUnit.stack.unitStackBase);
				_btnShield.Enabled = false;
			}
		}
	}
}
