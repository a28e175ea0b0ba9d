/*
 * Shows an action panel for one clan member in one of three layouts and turns the player's clicks
 * into confirmed clan requests to the server. Callers go through show, which activates the form,
 * stores the member and layout, then runs _init to fill the rename price, the name, plank
 * visibility and button permissions. OnUpdateData relabels the officer button from the member's
 * rank, and OnUpdateState keeps the close panel matched to the visible plank. Each click closes
 * this form first, then opens a yes/no dialog or the clan edit form. Server replies go to
 * _checkError and, on some paths, to social network statistics events.
 */
using Common;
using System;
using Clans;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Gui
{
	public class ClanSettingsForm : Form
	{
		public const string TypeName = "ClanSettingsForm";

		/// <summary>
		/// Longest hero name shown in full; _init cuts longer names to this many characters and
		/// appends an ellipsis.
		/// </summary>
		public const int iHeroNameLenght = 20;

		/// <summary>
		/// Chooses which plank _init makes visible and whose rectangle becomes the form's own; each
		/// mode shows exactly one plank.
		/// </summary>
		public enum FormMode
		{
			Big,
			Small,
			Owner
		}

		[BindWidget("plank")]
		protected AnchorWidget _plank;

		[BindWidget("plank_small")]
		protected AnchorWidget _plankSmall;

		[BindWidget("globalCloseBtn")]
		protected ButtonWidget _closeBtn;

		[BindWidget("name")]
		protected RichTextWidget _name;

		[BindWidget("name_small")]
		protected RichTextWidget _nameSmall;

		[BindWidget("makeLider")]
		protected ButtonWidget _makeLider;

		[BindWidget("makeOfficer")]
		protected ButtonWidget _makeOfficer;

		[BindWidget("turnOut")]
		protected ButtonWidget _turnOut;

		[BindWidget("turnOut_small")]
		protected ButtonWidget _turnOutSmall;

		[BindWidget("rename")]
		protected ButtonWidget _rename;

		[BindWidget("dismiss")]
		protected ButtonWidget _dismiss;

		[BindWidget("closePanel")]
		protected Widget _closePanel;

		[BindWidget("plank_owner")]
		protected AnchorWidget _plankOwner;

		[BindWidget("name_owner")]
		protected RichTextWidget _nameOwner;

		[BindWidget("turnOut_owner")]
		protected RichTextWidget _turnOutOwner;

		[BindWidget("rename_owner")]
		protected RichTextWidget _renameOwner;

		/// <summary>
		/// Set by show before _init runs, and read by _init, OnUpdateData and every click handler,
		/// so the form has to be opened through show.
		/// </summary>
		private FormMode _iFormMode;

		/// <summary>
		/// Member the panel acts on: its hero id goes with promote, demote and kick requests, and
		/// its rank picks labels, warning text and which request is sent.
		/// </summary>
		private Clans.ClanInfoManager.ClanMemberInfo _clanMember;

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ClanEditForm));

		public ClanSettingsForm()
		{
			// Reset runs only for an exact ClanSettingsForm instance, not while a derived type is
			// being constructed.
			if (GetType() == typeof(ClanSettingsForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public void close()
		{
			Manager.Singleton.DeactivateForm(GetTypeName());
		}

		/// <summary>
		/// If the manager does not hand back a ClanSettingsForm, null is returned and no state is
		/// set or initialised.
		/// </summary>
		public static ClanSettingsForm show(Clans.ClanInfoManager.ClanMemberInfo clanMember, FormMode iMode)
		{
			var form = Manager.Singleton.ActivateForm(TypeName) as ClanSettingsForm;
			if (form != null)
			{
				form._iFormMode = iMode;
				form._clanMember = clanMember;
				form._init();
			}

			return form;
		}

		protected void _init()
		{
			Logic.LogicSession session = GameCore.getSession();
			SharedTypes.ClanDescription desc = session.playerData.clanDescription;

			// The rename price comes from the shop lot for the clan rename item, looked up with
			// the player's level and last payment time. When no lot is found, both rename buttons
			// show the icon for false and a price of 0.
			uint coefficientItemId = GameCore.getSession().baseCoefficients.clan_renameItemId;
			var item =
				GameCore.getSession().playerData.itemsForCredits.getLotDataByItemId(coefficientItemId,
					session.playerData.description.level, session.playerData.description.payLastUnixTime);
			if (item != null)
			{
				_rename.Format(Logic.ShopHelper.getPriceIconId(item.credits), item.actualPrice);
				_renameOwner.Format(Logic.ShopHelper.getPriceIconId(item.credits), item.actualPrice);
			}
			else
			{
				_rename.Format(Logic.ShopHelper.getPriceIconId(false), 0);
				_renameOwner.Format(Logic.ShopHelper.getPriceIconId(false), 0);
			}


			var heroName = _clanMember.sHeroName;
			// Example: a 25-character name becomes its first 20 characters plus "...", 23 in all;
			// names of 20 or fewer are shown whole.
			if (heroName.Length > iHeroNameLenght)
			{
				heroName = heroName.Substring(0, iHeroNameLenght) + "...";
			}

			_name.Format(heroName);
			_nameSmall.Format(heroName);
			_nameOwner.Format(heroName);

			// The form takes the visible plank's rectangle so its bounds match the layout in use.
			switch (_iFormMode)
			{
				case FormMode.Big:
					Rect = _plank.Rect;
					_plank.Visible = true;
					_plankSmall.Visible = false;
					_plankOwner.Visible = false;
					break;
				case FormMode.Small:
					Rect = _plankSmall.Rect;
					_plank.Visible = false;
					_plankSmall.Visible = true;
					_plankOwner.Visible = false;
					break;
				case FormMode.Owner:
					Rect = _plankOwner.Rect;
					_plank.Visible = false;
					_plankSmall.Visible = false;
					_plankOwner.Visible = true;
					break;
			}

			// Without a clan description the buttons keep their earlier enabled state. Every
			// permission is checked for the local player's hero id, not the shown member's; both
			// leave buttons use LeaveClan and both rename buttons use RenameClan.
			if (desc != null)
			{
				_makeLider.Enabled = desc.checkPermission(SharedTypes.ClanDescription.ClanAction.IncreaseToALeader,
					session.playerData.description.heroId);
				_makeOfficer.Enabled = desc.checkPermission(SharedTypes.ClanDescription.ClanAction.IncreaseToAOfficer,
					session.playerData.description.heroId);
				_turnOut.Enabled = desc.checkPermission(SharedTypes.ClanDescription.ClanAction.KickClanMember,
					session.playerData.description.heroId);
				_turnOutOwner.Enabled = desc.checkPermission(SharedTypes.ClanDescription.ClanAction.LeaveClan,
					session.playerData.description.heroId);
				_turnOutSmall.Enabled = desc.checkPermission(SharedTypes.ClanDescription.ClanAction.LeaveClan,
					session.playerData.description.heroId);
				_rename.Enabled = desc.checkPermission(SharedTypes.ClanDescription.ClanAction.RenameClan,
					session.playerData.description.heroId);
				_renameOwner.Enabled = desc.checkPermission(SharedTypes.ClanDescription.ClanAction.RenameClan,
					session.playerData.description.heroId);
				_dismiss.Enabled = desc.checkPermission(SharedTypes.ClanDescription.ClanAction.DissolveClan,
					session.playerData.description.heroId);
			}
		}

		public override void OnUpdateData()
		{
			base.OnUpdateData();

			// Only officer and soldier ranks change the label; any other rank keeps the current
			// text.
			switch (_clanMember.iMemberType)
			{
				case SharedTypes.ClanDescription.ClanMember.MemberType.OFFICER:
					_makeOfficer.TextId = "CSFT_removeOfficer";
					break;
				case SharedTypes.ClanDescription.ClanMember.MemberType.SOLDIER:
					_makeOfficer.TextId = "CSFT_makeOfficer";
					break;
			}
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();

			// Checked in small, big, owner order; if no plank is visible the close panel keeps its
			// last rectangle.
			if (_plankSmall.Visible)
			{
				_closePanel.Rect = _plankSmall.Rect;
			}
			else if (_plank.Visible)
			{
				_closePanel.Rect = _plank.Rect;
			}
			else if (_plankOwner.Visible)
			{
				_closePanel.Rect = _plankOwner.Rect;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			Logic.LogicSession session = GameCore.getSession();

			SharedTypes.ClanDescription desc = session.playerData.clanDescription;
			// With no clan description no action can run, so any button event just closes the
			// form.
			if (desc == null)
			{
				close();
				return;
			}

			if (theEvent == ButtonEvent.Click)
			{
				// The settings form closes before the dialog opens; the dialog callbacks still
				// read this instance's _clanMember and the session captured above.
				close();

				if (theButton == _makeLider)
				{
					var frm = InfoMessageForm.show();
					frm.setTitle("CSFT_Warning");
					frm.setText("CSFT_makeLiderWarning", _clanMember.sHeroName);
					frm.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
						delegate(InfoMessageForm.InfoButton btn)
						{
							if (btn == InfoMessageForm.InfoButton.Yes)
							{
								// The reply only goes to _checkError; this branch neither
								// refreshes the form nor sends statistics.
								session.serverLocation.increaseToALeader(_clanMember.iHeroId, delegate(int result, int status)
								{
									_checkError(result, status);
								});
							}
						});
				}
				else if (theButton == _makeOfficer)
				{
					// Picked from the rank at click time: the O text unless the member is an
					// officer, who gets the S text because Yes will demote them.
					string warningTemplate = "CSFT_makeOfficerWarningO";
					if (_clanMember.iMemberType == SharedTypes.ClanDescription.ClanMember.MemberType.OFFICER)
					{
						warningTemplate = "CSFT_makeOfficerWarningS";
					}
				
					var frm = InfoMessageForm.show();
					frm.setTitle("CSFT_Warning");
					frm.setText(warningTemplate, _clanMember.sHeroName);
					frm.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
						delegate(InfoMessageForm.InfoButton btn)
						{
							if (btn == InfoMessageForm.InfoButton.Yes)
							{
								// The rank is read again when Yes is pressed, and any rank other
								// than officer or soldier sends nothing. After the reply
								// InvalidateData lets OnUpdateData relabel the officer button.
								switch (_clanMember.iMemberType)
								{
									case SharedTypes.ClanDescription.ClanMember.MemberType.OFFICER:
										session.serverLocation.decreaseToASolder(_clanMember.iHeroId, delegate(int result, int status)
										{
											_checkError(result, status);
											InvalidateData();
										});
										break;
									case SharedTypes.ClanDescription.ClanMember.MemberType.SOLDIER:
										session.serverLocation.increaseToAOfficer(_clanMember.iHeroId, delegate(int result, int status)
										{
											_checkError(result, status);
											InvalidateData();
										});
										break;
								}
							}
						});
				}
				else if (theButton == _turnOut)
				{
					var frm = InfoMessageForm.show();
					frm.setTitle("CSFT_Warning");
					frm.setText("CSFT_turnOutWarning", _clanMember.sHeroName);
					frm.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
						delegate(InfoMessageForm.InfoButton btn)
						{
							if (btn == InfoMessageForm.InfoButton.Yes)
							{
								session.serverLocation.kickClanMember(_clanMember.iHeroId, delegate(int result, int status)
								{
									_checkError(result, status);

									// Sent after every reply, whatever its result.
									SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
									if (socialNetwork != null)
									{
										socialNetwork.SendCustomEventStatisticsJS("MembersCountChange", "Clan");
									}
								});
							}
						});
				}
				else if (theButton == _rename || theButton == _renameOwner)
				{
					// ClanEditForm opens prefilled with the current name and chevron; its callback
					// queues a ClanEditTradeTask, and the RenameClan event is built in the task's
					// state callback, with the clan level derived from desc.points.
					ClanEditForm.show(desc.name, desc.chevron, delegate(string fullName, string smallName)
						{
							_log.Info("begin edit clan {0} <> {1}", fullName, smallName);

							Logic.ClanEditTradeTask.addTask(fullName, smallName, true, delegate(Logic.TradeTask.State state)
								{
									_log.Info("edit clan taskState={0}", state);

									SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
									// Doubled braces are literal braces, so this yields a
									// JSON-style object with clientId, clanLevel, clanCount and
									// clanId.
									string eventParams = string.Format("{{\"clientId\":{0},\"clanLevel\":{1},\"clanCount\":{2},\"clanId\":{3}}}",
										session.playerData.description.clientId,
										session.baseCoefficients.clanLevelTable.getLevelByPoints(desc.points),
										desc.members.Count,
										desc.clanId);

									if (socialNetwork != null)
									{
										socialNetwork.SendCustomEventStatisticsJS("RenameClan", "Clan", null, desc.chevron, null, null, eventParams);
									}
								});
						});
				}
				else if (theButton == _dismiss)
				{
					var frm = InfoMessageForm.show();
					frm.setTitle("CSFT_Warning");
					frm.setText("CSFT_dismissWarning", string.Format("[{0}]", desc.name));
					frm.init(
						InfoMessageForm.DialogMode.YesNo,
						InfoMessageForm.BackType.Princess,
						(btn) =>
						{
							if (btn == InfoMessageForm.InfoButton.Yes)
							{
								// Id, chevron, level and member count are captured before the
								// request, and the callback uses these locals rather than desc.
								ulong clanId = desc.clanId;
								string clanChevron = desc.chevron;
								uint clanLevel = session.baseCoefficients.clanLevelTable.getLevelByPoints(desc.points);
								int clanMembersCount = desc.members?.Count ?? 0;
								session.serverLocation.dissolveClan(
									(result, status) =>
									{
										_checkError(result, status);

										// Statistics go out only when the server result is 1.
										if (result == 1)
										{
											SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
											if (socialNetwork != null)
											{
												string eventParams = string.Format("{{\"clientId\":{0},\"clanLevel\":{1},\"clanCount\":{2},\"clanId\":{3}}}",
													session.playerData.description.clientId,
													clanLevel.ToString(),
													clanMembersCount,
													clanId);

												socialNetwork.SendCustomEventStatisticsJS("DissolveClan", "Clan", null, clanChevron, null, null, eventParams);
											}
										}
									});
							}
						});
				}
				else if (theButton == _turnOutSmall || theButton == _turnOutOwner)
				{
					var frm = InfoMessageForm.show();
					frm.setTitle("CSFT_Warning");
					frm.setText("CSFT_turnOutWarningSmall", string.Format("[{0}]", desc.name));
					frm.init(
						InfoMessageForm.DialogMode.YesNo,
						InfoMessageForm.BackType.Princess,
						(btn) =>
						{
							// desc was captured at click time and is tested again when the dialog
							// answers.
							if (btn == InfoMessageForm.InfoButton.Yes && desc != null)
							{
								var isLeader = desc.members.Count == 1; // in this case our leaving means clan should be dissolved

								ulong clanId = desc.clanId;
								string clanChevron = desc.chevron;
								uint clanLevel = session.baseCoefficients.clanLevelTable.getLevelByPoints(desc.points);
								int clanMembersCount = desc.members?.Count ?? 0;
								session.serverLocation.leaveClan(
									(result, status) =>
									{
										_checkError(result, status);

										if (result == 1)
										{
											SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
											if (socialNetwork != null)
											{
												string eventParams = string.Format("{{\"clientId\":{0},\"clanLevel\":{1},\"clanCount\":{2},\"clanId\":{3}}}",
													session.playerData.description.clientId,
													clanLevel.ToString(),
													clanMembersCount,
													clanId);

												socialNetwork.SendCustomEventStatisticsJS("MembersCountChange", "Clan", null, clanChevron, null, null, eventParams);
												
												// For a sole member, a DissolveClan event follows
												// MembersCountChange with the same parameters.
												if (isLeader)
												{
													socialNetwork.SendCustomEventStatisticsJS("DissolveClan", "Clan", null, clanChevron, null, null, eventParams);
												}
											}
										}
									});
							}
						});
				}
			}
		}

		/// <summary>
		/// Only status 0 is inspected: the result is cast to ClanActionErrorCode and any code other
		/// than Ok is logged as an error. Other statuses pass silently, and this method shows
		/// nothing to the player.
		/// </summary>
		protected void _checkError(int result, int status)
		{
			if (status == 0)
			{
				SharedTypes.ClanActionErrorCode resultCode = (SharedTypes.ClanActionErrorCode) result;
				switch (resultCode)
				{
					default:
						_log.Error("_checkError({0}, {1})", result, status);
						break;

					case SharedTypes.ClanActionErrorCode.Ok:
						break;
				}
			}
		}
	}
}
