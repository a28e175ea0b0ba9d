/*
 * Hosts the clan member list and the clan aura controls. On each data update it hides the shared
 * setup panel and asks ClanInfoManager for the member list. It rebuilds the rows with alternating
 * stripes, then adds blank filler rows up to the panel height. It also sets the aura button from
 * the viewer's permission, the clan level data and any running aura. Rows call onSelectItem when
 * clicked; it deselects the other rows and positions the setup panel, whose button mode depends on
 * whether the viewer is the leader and whether the row is their own. Activating the aura checks
 * permission and calls the server, which on success reports a statistics event.
 */
using System;
using Clans;
using Common;
using Common.Logger;
using ZENRAVIA.Server.Times;
using Loot;
using UnityEngine;
using Object = UnityEngine.Object;
using SharedTypes;
using SharedTypes.GlobalImpacts;
using AI;
using Logic;
using System.Linq;
using Shared.GlobalImpacts;

namespace Gui
{
    public sealed class ClanInfoWidget : CustomWidget
    {
        public const string TypeName = "ClanInfoWidget";

        #region Variables
        private static readonly Logger _log = Logger.get( typeof( ClanInfoWidget ) );

        /// <summary>
        /// Static, so any code can raise it. The next OnUpdateData of an instance clears it and
        /// makes that pass request a non-quick load.
        /// </summary>
        public static bool bMembersChanged = false;

        /// <summary>
        /// Guards OnAddedToParent so listeners are attached only once, even if the widget is added
        /// again.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// False for the first fill and after bMembersChanged, true afterwards. It is passed to
        /// ClanInfoManager.updateData.
        /// </summary>
        private bool _bQuickLoad = false;

        [BindWidget("panel")]
        private readonly PanelWidget _panel = null;

        [BindWidget("setupPanel")]
        private readonly Widget _setupPanel = null;

        [BindWidget("setup")]
        private readonly ButtonWidget _setup = null;

        [BindWidget("activateAura")]
        private readonly ButtonWidget _activateAura = null;

        [BindWidget("btnAddLevel")]
        private readonly ButtonWidget _btnAddLevel = null;

        [BindWidget("progress")]
        private readonly ClanAnimatedProgressWidget _progress = null;

        private LogicSession _session = null;

        /// <summary>
        /// Null until a session is captured in OnAddedToParent, or when the player has no clan.
        /// </summary>
        private ClanDescription _clanDescription { get { return _session == null ? null : _session.playerData.clanDescription; } }


        #endregion

        #region Widget's members

        public ClanInfoWidget()
        {
            Reset();
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            if (_isInitialized)
                return;

            _session = GameCore.getSession();

            // Scrolling the list hides the setup panel, because the panel is positioned only once,
            // at selection time.
            _panel.panelListener = (widget, theEvent, param) =>
            {
                if( theEvent == PanelEvent.Scroll )
                    _setupPanel.Visible = false;
            };

            _activateAura.Listener += _activateAuraListener;

            _btnAddLevel.Listener += (widget, theEvent, param) =>
            {
                if( theEvent == ButtonEvent.Click) {
                    ClanProgressForm.show();
                }
            };

            _isInitialized = true;
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Rechecks the ActivateClanAura permission at click time. With it, the server is asked to
        /// activate the aura. When the callback reports status 0 and result Ok, the statistics
        /// event is sent; any other result with status 0 is logged as an error, and a nonzero
        /// status is only logged at debug level. Without the permission, a warning dialog task is
        /// queued on the session.
        /// </summary>
        private void _activateAuraListener( ButtonWidget theWidget,
            ButtonEvent theEvent, object theParam )
        {
            if( theEvent != ButtonEvent.Click)
                return;

            if (_clanDescription.checkPermission(ClanDescription.ClanAction.ActivateClanAura, _session.playerData.description.heroId))
            {
                _session.serverLocation.activateClanAura((int result, int status) =>
                {
                    _log.Debug("aura  activation result ({0}, {1})", result, status);
                    if (status == 0)
                    {
                        ClanActionErrorCode code = (ClanActionErrorCode)result;
                        switch (code)
                        {
                            case ClanActionErrorCode.Ok:
                                _notifyStatisticActivateClanAura();
                                break;

                            default:
                                _log.Error("error: {0}", code);
                                break;
                        }
                    }
                });
            }
            else
            {
                InfoMessageTask infoMess = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                infoMess.setTitle("CSFT_Warning");
                infoMess.setText("CIFT_ClanAuraAccessDeny");
                _session.addTask(infoMess);
            }
        }

        /// <summary>
        /// Visits the panel's children, each of which is cast to ClanInfoItemWidget. Every row but
        /// the clicked one is deselected. For the clicked row, which always has a member because
        /// filler rows cannot be selected, the setup panel's visibility, position and button are
        /// set.
        /// </summary>
        internal void onSelectItem(ClanInfoItemWidget clanInfoItemWidget)
        {
            _panel.ForEachChild(false, widget =>
            {
                ClanInfoItemWidget item = (ClanInfoItemWidget)widget;

                if (item != clanInfoItemWidget)
                    item.Selected = false;
                else
                {
                    UInt64 iDLeaderHero = _clanDescription.leaderHeroId;
                    UInt64 iDProfileHero = _session.playerData.description.heroId;
                    UInt64 iDItemHero = item.clanMember.iHeroId;

                    // Example: leader L viewing member M gives visible and Big; L viewing L gives
                    // visible and Owner; a non-leader viewing their own row gives visible and
                    // Small; a non-leader viewing someone else gives hidden.
                    bool visible = iDLeaderHero == iDProfileHero && iDItemHero != iDProfileHero;
                    visible =  visible || iDItemHero == iDProfileHero;

                    ClanSettingsForm.FormMode mode = ClanSettingsForm.FormMode.Small;
                    if (iDLeaderHero == iDProfileHero && iDLeaderHero != iDItemHero)
                        mode = ClanSettingsForm.FormMode.Big;
                    else if (iDLeaderHero == iDProfileHero && iDLeaderHero == iDItemHero)
                        mode = ClanSettingsForm.FormMode.Owner;

                    _setupPanel.Visible = visible;
                    // Converts the row's anchor into this widget's coordinates by adding the row
                    // position, the list panel position and the panel Origin.
                    _setupPanel.Position = item.setupPanelItem.Position + item.Position + _panel.Position + _panel.Origin;
                    // Assigned, not added, so only the latest selection's member and mode are
                    // used. OnUpdateData clears it again.
                    _setup.Listener = (theWidget, theEvent, theParam) =>
                    {
                        if (theEvent == ButtonEvent.Click)
                            ClanSettingsForm.show(item.clanMember, mode);
                    };
                }
            });
        }

        /// <summary>
        /// Order matters. The flag is consumed before the fill so that pass uses a full load, and
        /// _bQuickLoad becomes true only after the fill has been requested. The setup panel and its
        /// listener are reset because the rows are rebuilt.
        /// </summary>
        public override void OnUpdateData()
        {
            base.OnUpdateData();

            if (bMembersChanged)
            {
                bMembersChanged = false;
                _bQuickLoad = false;
            }

            _setupPanel.Visible = false;
            _setup.Listener = null;

            if (_clanDescription != null)
                _fillClanInfo();

            _bQuickLoad = true;
        }

        /// <summary>
        /// Called only when _clanDescription is non-null.
        /// </summary>
        private void _fillClanInfo()
        {
            // Member rows are placed top to bottom at count times the row height, with odd indexes
            // striped. Fillers are then added while one more row still fits the panel height.
            // Example: panel height 300, row height 40 and 3 members give fillers at indexes 3 to
            // 6, because 8 × 40 = 320 exceeds 300, so there are 7 rows in all.
            ClanInfoManager.instance.updateData(_bQuickLoad, (result) =>
            {
                _panel.RemoveAllChilds();
                int count = 0;
                foreach (ClanInfoManager.ClanMemberInfo memberInfo in result)
                {
                    var itemWidget = _panel.AddChild(new ClanInfoItemWidget(memberInfo){ odd = (count & 1) == 1} );
                    itemWidget.Position = new Geom2d.Vector(0, count * itemWidget.Height);

                    ++count;
                }

                for (ClanInfoItemWidget emptyItem = new ClanInfoItemWidget(); _panel.Height >= (count + 1) * emptyItem.Height; ++count, emptyItem = new ClanInfoItemWidget())
                {
                    _panel.AddChild(emptyItem);
                    emptyItem.Position = new Geom2d.Vector(0, count * emptyItem.Height);
                    emptyItem.odd      = (count & 1) == 1;
                }
			});

            _btnAddLevel.Enabled = true;
            _progress.Enabled = true;

            // The button starts enabled only with the permission, and the later branches only
            // disable it further.
            _activateAura.Enabled = _clanDescription.checkPermission(ClanDescription.ClanAction.ActivateClanAura, _session.playerData.description.heroId);
            _activateAura.ToolTip.TextId = _activateAura.Enabled ? "CIFT_ActivateAuraTTOk" : "CIFT_ClanAuraAccessDeny";

            // The level is derived from the clan's points, and data describes that level's aura
            // offer.
            UInt32 level = _session.baseCoefficients.clanLevelTable.getLevelByPoints(_clanDescription.points);
            var data = _session.baseCoefficients.clanLevelTable.getDataByLevel(level);
            var nextData = _session.baseCoefficients.clanLevelTable.getDataByLevel(level + 1);
            var clanAura = _clanDescription.auraData;

            // An aura whose finish time is already before the server time is treated as no aura.
            if (clanAura != null)
            {
                DateTime finishTime = TimeManager.getDateTimeFromUnixTime(clanAura.timeFinishAura);
                if (finishTime < _session.serverTime)
                    clanAura = null;
            }

            // With no running aura, the button offers activation and shows the license's
            // leadership bonus as a percent plus the level's cost. percent stays 0 if the item,
            // the impact definition or the global impact is missing. Example: a modifier of 0.25
            // shows 25.
            if (clanAura == null && data != null)
            {
                int percent = 0;
                ItemDesc ild = _session.itemsConstructor.getBaseItemDesc(data.licenseItemId);
                if (ild != null)
                {
                    if (ild.type != ItemDecl.ItemTypes.License)
                        _log.Error("It is't license: {0}", data.licenseItemId);
                    GlobalImpactDescription gid = _session.globalImpacts.createImpact(ild.value);
                    if (gid != null)
                    {
                        GlobalImpactBase gb = _session.globalImpacts.getGlobalImpact(ild.value);
                        if (gb != null)
                            percent = (int)(gb.getLeadershipRelModifer(gid.impactId) * 100);
                    }
                    else
                        _log.Error("Can't find definition of global impact id={0}", ild.value);
                }

                _activateAura.TextId = "CIFT_btn_activate_aura";
                _activateAura.Format(percent, data.cost);

                // For permitted users, the button is also disabled when the clan's points are
                // below the cost.
                if (_activateAura.Enabled)
                {
                    _activateAura.Enabled = _clanDescription.points >= data.cost;
                    _activateAura.ToolTip.TextId = _activateAura.Enabled ? "CIFT_ActivateAuraTTOk" : "CIFT_ActivateAuraTTNoPoints";
                }
            }
            else if (clanAura != null)
            {
                // A running aura shows its remaining time in the largest nonzero unit. Example: 1
                // day 5 hours shows 1 with the day text, 3 hours 20 minutes shows 3 with the hour
                // text, and 45 minutes shows 45 with the minute text. The percent is derived from
                // the aura's own license, as in the branch above.
                DateTime finishTime = TimeManager.getDateTimeFromUnixTime(clanAura.timeFinishAura);

                var remainTime = finishTime - _session.serverTime;

                string timeText = string.Empty;
                int timeValue = 0;

                if (remainTime.Days > 0)
                {
                    timeText = "CIFT_btn_activate_aura_time1";
                    timeValue = remainTime.Days;
                }
                else if (remainTime.Hours > 0)
                {
                    timeText = "CIFT_btn_activate_aura_time2";
                    timeValue = remainTime.Hours;
                }
                else
                {
                    timeText = "CIFT_btn_activate_aura_time3";
                    timeValue = remainTime.Minutes;
                }

                int percent = 0;
                ItemDesc ild = _session.itemsConstructor.getBaseItemDesc(clanAura.licenseItemId);
                if (ild != null)
                {
                    if (ild.type != ItemDecl.ItemTypes.License)
                        _log.Error("It isn't license: {0}", clanAura.licenseItemId);
                    GlobalImpactDescription gid = _session.globalImpacts.createImpact(ild.value);
                    if (gid != null)
                    {
                        GlobalImpactBase gb = _session.globalImpacts.getGlobalImpact(ild.value);
                        if (gb != null)
                            percent = (int)(gb.getLeadershipRelModifer(gid.impactId) * 100);
                    }
                    else
                        _log.Error("Can't find definition of global impact id={0}", ild.value);
                }

                _activateAura.TextId = "CIFT_btn_activate_aura_activated";
                _activateAura.Format(percent, timeText, timeValue);

                // A running aura cannot be activated again, so the button is disabled and its
                // tooltip cleared.
                if (_activateAura.Enabled)
                {
                    _activateAura.Enabled = false;
                    _activateAura.ToolTip.TextId = string.Empty;
                }
            }

            // When the current level's license item has no default entry, the form is closed and
            // the fill stops.
            ItemDesc item = _session.itemsCollection.dictItemDefaults.ContainsKey(data.licenseItemId) ? _session.itemsCollection.dictItemDefaults[data.licenseItemId] : null;
            if (item == null)
            {
                ((ClanInfoForm)form).close();
                _log.Error("don't have item data!");
                return;
            }
        }

        /// <summary>
        /// Sends the activation to the social network API when one is available. The JSON payload
        /// holds the client id, the clan level derived from points, the member count (0 when the
        /// list is null), the clan id and the chevron. The doubled braces in the format string
        /// produce the literal braces of the JSON object.
        /// </summary>
        private void _notifyStatisticActivateClanAura()
        {
            SocialNetworkApi socialApi = GameCore.getSocialNetworkApi();

            if (socialApi == null)
                return;

            ClanDescription clan = _clanDescription;

            int members = (clan.members == null ? 0 : clan.members.Count);
            uint level = _session.baseCoefficients.clanLevelTable.getLevelByPoints(clan.points);

            string strEvent = string.Format("{{\"clientId\":{0},\"clanLevel\":{1},\"clanCount\":{2},\"clanId\":{3},\"clanName\":\"{4}\"}}",
                _session.playerData.description.clientId, level, members, clan.clanId, clan.chevron);
            socialApi.SendCustomEventStatisticsJS("Aura_activated", "Clan", "ActiveClan", "Aura_activated", "1", level.ToString(), strEvent);
        }
        #endregion
    }
}
