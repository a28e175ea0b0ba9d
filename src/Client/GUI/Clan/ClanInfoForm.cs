/*
 * Main clan window with three tab panels: clan info, the clan top list and the clan challenge. It
 * also has buttons to create a clan, change the message of the day and open help. Activation
 * stores the session and a static reference to the open form, and subscribes to hero updates. It
 * then sets the create-clan price and selects the info tab. Tab clicks change formType, and that
 * marks the data invalid. OnUpdateData then redraws the header and toggles the panels. It also
 * switches tabs to fit whether the player has a clan. The static onUpdateClanDescription lets
 * other code refresh the form only while it is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AI;
using Logic;
using Gui;
using ZENRAVIAClient.UnityClient;
using Common.Logger;
using SharedTypes;
using Clans;

namespace Gui
{
    public class ClanInfoForm : Gui.Form
    {
        public const string TypeName = "ClanInfoForm";
        private static readonly Logger _log = Logger.get(typeof(ClanInfoForm));
        private Logic.LogicSession _session;
        /// <summary>
        /// Set in OnActivate and cleared in OnDeactivate. It lets the static show and
        /// onUpdateClanDescription reach the open instance.
        /// </summary>
        private static ClanInfoForm _clanInfoForm = null;
        /// <summary>
        /// Yields null both when the form is inactive (no session) and when the player has no clan.
        /// Most of the display logic treats null as "no clan".
        /// </summary>
        private ClanDescription _clanDescription { get { return (_session == null) ? null : _session.playerData.clanDescription; } }

        public enum FormType { ClanInfo, ClanTop, ClanChallenge }
        

        [BindWidget("plank")]
        protected ImageWidget _plank;
        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;
             
        [BindWidget("topWidget")]
        protected ClanTopWidget _topWidget;
        [BindWidget("infoWidget")]
        protected ClanInfoWidget _infoWidget;
        [BindWidget("challengeWidget")]
        protected ClanChallengeWidget _challengeWidget;

        [BindWidget("clanRating")]
        protected RichTextWidget _rating;
        [BindWidget("participant")]
        protected RichTextWidget _participant;
        [BindWidget("message")]
        protected RichTextWidget _message;
        [BindWidget("btnChangeMessage")]
        protected ButtonWidget _btnChangeMessage;

        [BindWidget("helpBtn")]
        protected ButtonWidget _helpBtn;

        [BindWidget("createClan")]
        protected ButtonWidget _createClan;

        [BindWidget("infoPanel")]
        protected Widget _infoPanel;
        [BindWidget("topPanel")]
        protected Widget _topPanel;
        [BindWidget("challengePanel")]
        protected Widget _challengePanel;

         
        [BindWidget("tabs")]
        protected TabsWidget _tabs;
        [BindWidget("fromTitle")]
        protected RichTextWidget _fromTitle;
        [BindWidget("tabInfo")]
        protected TabWidget _tabInfo;
        [BindWidget("tabTop")]
        protected TabWidget _tabTop;
        [BindWidget("tabChallenge")]
        protected TabWidget _tabChallenge;



        
        
        
        
        
        
        private FormType _formType = FormType.ClanInfo;
        /// <summary>
        /// Setting the same value does nothing. A new value triggers InvalidateData, so
        /// OnUpdateData shows the matching panel.
        /// </summary>
        public FormType formType
        {
            get { return _formType; }
            set
            {
                if (_formType != value)
                {
                    _formType = value;
                    this.InvalidateData();
                }
            }
        }
        
        public ClanInfoForm()
        {
            if (GetType() == typeof (ClanInfoForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return ClanInfoForm.TypeName;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        /// <summary>
        /// Works as a toggle. If the form is already open, the call closes it and returns null.
        /// Otherwise it opens the form and can jump to the challenge tab, but only when that tab is
        /// enabled.
        /// </summary>
        public static ClanInfoForm show(bool onChallenge)
        {
            if (_clanInfoForm == null)
            {
                ClanInfoForm form = (ClanInfoForm)Manager.Singleton.ActivateForm(ClanInfoForm.TypeName, true);

                // The challenge tab is enabled only when the player has a clan and there is a last
                // challenge, as set in _fillClanInfo.
                if (onChallenge && form._tabChallenge.Enabled == true)
                {
                    form._tabs.activateTab(form._tabChallenge);
                }

                return form;
            }
            else
            {
                _clanInfoForm.close();
                return null;
            }
        }



        /// <summary>
        /// Tab button whose form_type attribute tells which panel it stands for. The tabs container
        /// drives it through the explicit ICustomTab members.
        /// </summary>
        public class TabWidget : FixedButtonExWidget, ICustomTab<TabWidget>
        {
            public const string TypeName = "ClanInfoForm.tab";

            [BindAttribute("form_type")]
            public FormType iFormType { get; private set; }

            public TabWidget()
            {
                if (GetType() == typeof(TabWidget))
                {
                    Reset();
                }
            }

            private event Action<TabWidget> _activated;
            event Action<TabWidget> Gui.ICustomTab<Gui.ClanInfoForm.TabWidget>.activated
            {
                add { _activated += value; }
                remove { _activated -= value; }
            }

            private bool _isActive = false;
            bool Gui.ICustomTab<Gui.ClanInfoForm.TabWidget>.isActive
            {
                get
                {
                    return _isActive;
                }
                set
                {
                    // Updates Pressed only when the flag really changes, so the button's pressed
                    // look follows the active tab.
                    if (_isActive != value)
                    {
                        _isActive = value;
                        Pressed = _isActive;
                    }
                }
            }

            public override string GetTypeName()
            {
                return TabWidget.TypeName;
            }

            /// <summary>
            /// Marks this tab active directly, without going through the container. As a result the
            /// tabActivated event is not raised.
            /// </summary>
            public void forceActivateTab()
            {
                ((ICustomTab<TabWidget>)this).isActive = true;
            }

            /// <summary>
            /// While the tab is active it always reports Pressed, whatever the base button state
            /// would be.
            /// </summary>
            protected override ButtonState GetState()
            {
                if (((ICustomTab<TabWidget>)this).isActive)
                {
                    var state = base.GetState();

                    if (state != ButtonState.Pressed)
                        return ButtonState.Pressed;
                }

                return base.GetState();
            }
        }

        public class TabsWidget : TabsWidget<TabWidget>
        {
            public const string TypeName = "ClanInfoForm.tabs";

            public TabsWidget()
            {
            }

            /// <summary>
            /// Every TabWidget child is registered with the container and gets a click handler, so
            /// clicking it activates it.
            /// </summary>
            public override void OnChildAdded(Widget child)
            {
                base.OnChildAdded(child);

                TabWidget tab = child as TabWidget;
                if (tab != null)
                {
                    addTab(tab);
                    tab.Listener += onButtonEvent;
                }
            }

            public override void OnAddedToParent()
            {
                base.OnAddedToParent();
                Invalidate();
            }

            public override string GetTypeName()
            {
                return TypeName;
            }

            public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
            {
                if (theEvent == ButtonEvent.Click)
                {
                    activateTab((TabWidget)theWidget);
                }
            }
        }

        /// <summary>
        /// The create-clan button shows the price of the create lot for the player's level and last
        /// payment time. With no lot found it shows the non-credits icon and 0.
        /// </summary>
        protected void _init()
        {
            SharedTypes.ItemForCredits2 itemForCredits = _session.playerData.itemsForCredits.getLotDataByItemId(_session.baseCoefficients.clan_createItemId, _session.playerData.description.level, _session.playerData.description.payLastUnixTime);
            if (itemForCredits != null)
            {
                _createClan.Format(new object[] { ShopHelper.getPriceIconId(itemForCredits.credits), itemForCredits.actualPrice });
            }
            else
            {
                _createClan.Format(new object[] { ShopHelper.getPriceIconId(false), 0 });
            }

            // Forces the info tab active on every activation. _fillClanInfo later moves to the top
            // tab if the player has no clan.
            _tabInfo.forceActivateTab();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            

            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _closeBtn)
                {
                    close();
                }
                else if (theButton == _helpBtn)
                {
                    HelpClanProgressForm.Show();
                } 
                else if (theButton == _createClan)
                {
                    // Opens the edit form in New mode. Its callback starts the create trade task
                    // with the chosen names.
                    ClanEditForm.show(
                        (string fullName, string smallName) =>
                        {
                            _log.Info("begin creating clan {0} <> {1}", fullName, smallName);

                            ClanEditTradeTask.addTask(fullName, smallName, false,
                               (TradeTask.State state) =>
                               {
                                   _log.Info("creating clan taskState={0}", state);

                                   SocialNetworkApi api = GameCore.getSocialNetworkApi();

                                   // The statistics event and the switch to the info tab happen
                                   // only for a completed task with a social network API present.
                                   // Other states are only logged.
                                   if ((api != null) && (state == TradeTask.State.Completed))
                                   {
                                       // Uses 0 as the clan id if the clan description is not yet
                                       // available.
                                       UInt64 clanId = (_session.playerData.clanDescription != null) ? _session.playerData.clanDescription.clanId : 0;
                                       // The doubled braces are literal JSON braces in
                                       // string.Format. The level and count are fixed at 1, and
                                       // clanName carries the short name.
                                       string JSON = string.Format("{{\"clientId\":{0},\"clanLevel\":{1},\"clanCount\":{2},\"clanId\":{3},\"clanName\":\"{4}\"}}",
                                                                        _session.playerData.description.clientId, 1, 1, clanId, smallName);
                                       api.SendCustomEventStatisticsJS("CreateClan", "Clan", null, null, null, null, JSON);

                                       _tabs.activateTab(_tabInfo);
                                   }
                               });
                        });
                }
                else if (theButton == _btnChangeMessage)
                {
                    ClanMessageForm.show();
                }
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // Any tab activation, including clicks, copies the tab's form_type into formType, and
            // that marks the data invalid.
            _tabs.tabActivated +=
                (TabWidget tab) => { 
                    formType = tab.iFormType; 
                };
              
            _clanInfoForm = this;            
            _session = GameCore.getSession();
            // Hero description updates mark the form data invalid so it is redrawn.
            _session.heroDescUpdated += new System.Action(_onUpdateHeroDescription);
            
            _init();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            
            _clanInfoForm = null;
            // Removing a new delegate for the same method and instance removes the handler added
            // in OnActivate, because delegates compare by target and method.
            _session.heroDescUpdated -= new System.Action(_onUpdateHeroDescription);
            _session = null;
        }

        private void _onUpdateHeroDescription()
        {
            InvalidateData();
        }

        /// <summary>
        /// Safe to call whether or not the form is open. Either way it forwards to
        /// ClanProgressForm.
        /// </summary>
        public static void onUpdateClanDescription()
        {
            if (_clanInfoForm != null)
            {
                _clanInfoForm.InvalidateData();

                if (GameCore.getSession().playerData.clanDescription != null)
                {
                    // When the player has a clan, the member data is refreshed too. The second
                    // InvalidateData runs after that refresh, and only if the form is still open
                    // by then.
                    ClanInfoManager.instance.updateData(false, 
                        (List<ClanInfoManager.ClanMemberInfo> result) =>
                        {
                            if (_clanInfoForm != null)
                            {
                                _clanInfoForm.InvalidateData();
                            }
                        });
                }
                
            }
            ClanProgressForm.onUpdateClanDescription();
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            // Fills the header first. For a player with no clan this may switch tabs, which
            // changes formType before the panels are toggled below.
            _fillClanInfo(_clanDescription == null);
            // The change-message button appears only for a player whose hero id has the
            // ChangeMsgOfTheDay permission in the clan.
            _btnChangeMessage.Visible = (_clanDescription != null && _clanDescription.checkPermission(ClanDescription.ClanAction.ChangeMsgOfTheDay, _session.playerData.description.heroId));
            // Exactly one of the three panels is visible, chosen by formType.
            _infoPanel.Visible = (formType == FormType.ClanInfo);
            _topPanel.Visible = (formType == FormType.ClanTop);
            _challengePanel.Visible = (formType == FormType.ClanChallenge);

            _infoWidget.OnUpdateData();
            _topWidget.OnUpdateData();
            _challengeWidget.OnUpdateData();
            _tabInfo.OnUpdateState();
            _tabTop.OnUpdateState();
            _tabChallenge.OnUpdateState();

            _setTabColor(_tabInfo);
            _setTabColor(_tabTop);
            _setTabColor(_tabChallenge);
        }

        /// <summary>
        /// Maps the tab's button state to a colour id: Active and Disable get their own colours,
        /// and every other state is treated as inactive.
        /// </summary>
        private void _setTabColor(TabWidget tab)
        {
            string colorId;

            switch (tab.state)
            {
                case ButtonState.Active:
                    colorId = "TabColorActive";
                    break;
                case ButtonState.Disable:
                    colorId = "TabColorDisabled";
                    break;
                default:
                    colorId = "TabColorInactive";
                    break;
            }

            tab.Format(new object[] { colorId });
        }

        private void _fillClanInfo(bool bSelectInfoTab)
        {
            // No clan: the create button is shown, the info and challenge tabs are disabled with
            // the no-path cursor, and the top tab is forced active.
            if (_clanDescription == null)
            {
                _createClan.Visible = true;
                _participant.Visible = false;
                _message.Visible = false;

                _rating.Format(new object[] { string.Empty });

                _fromTitle.Format(new object[] { "CIFT_TitleDefault" });
                _tabInfo.Enabled = false;
                _tabInfo.CursorName = "kg_nopath";
                _tabChallenge.Enabled = false;
                _tabChallenge.CursorName = "kg_nopath";


                if (_tabs.getActiveTab() != _tabTop)
                {
                    _tabs.activateTab(_tabTop);
                }
            }
            else
            {
                _createClan.Visible = false;
                _participant.Visible = true;
                _message.Visible = true;

                _rating.Format(new object[] { (int)_clanDescription.rating });
                // Shows the member count beside clan_maxMembersCount + 1.
                _participant.Format(new object[] { _clanDescription.members.Count, _session.baseCoefficients.clan_maxMembersCount + 1 });
                // The message of the day and the clan name pass through the foul-language filter
                // before display.
                _message.Format(new object[] { FoulFilter.Instance.fixString(_clanDescription.msgOfTheDay) });
                            
                _fromTitle.Format(new object[] { "CIFT_TitleNamed", FoulFilter.Instance.fixString(_clanDescription.name) });
                _tabInfo.Enabled = true;
                _tabInfo.CursorName = "kg_take";
                // The challenge tab is enabled only when a last challenge exists.
                _tabChallenge.Enabled = (ClanChallengeWidget.lastChallenge != null);
                _tabChallenge.CursorName = "kg_take";

                // With a clan, the form moves to the info tab only when the caller asks for it and
                // that tab is not already active.
                if ((bSelectInfoTab) && (_tabs.getActiveTab() != _tabInfo))
                {
                    _tabs.activateTab(_tabInfo);
                }
            }            
        }       
    }
}
