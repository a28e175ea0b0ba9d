/*
 * Shows a raid target's info form: the enemy hero's army, name, level and rating, the expected
 * loot, and the player's own rating. It also offers buttons to resurrect or feed the player's
 * army, swap the opponent for a paid one, invite friends for double experience, and start the
 * battle. Show holds a single static instance and hands it the enemy through _setEnemy, which
 * requests a data refresh that OnUpdateData fills in. OnActivate subscribes to session and
 * runebook events and OnDeactivate unsubscribes, so the two must stay paired. Resurrection locks
 * the main buttons until a server callback or a hero description update unlocks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic;

namespace Gui
{

    public sealed class GarrisonArmyInfoForm : Form
    {
        public const string TypeName = "GarrisonArmyInfoForm";
        /// <summary>
        /// The one open instance, set by Show and cleared in OnDeactivate, so Show can tell whether
        /// the form is already open.
        /// </summary>
        private static GarrisonArmyInfoForm _form = null;
        /// <summary>
        /// Longest enemy display name, chevron included, before it is cut and given an ellipsis.
        /// </summary>
        const int _nameLength = 20;
        /// <summary>
        /// Item id of the villagers spent to feed the army; used both to count the inventory and to
        /// buy more.
        /// </summary>
        const uint _villagersItemId = 1000115u;

        [BindWidgetAttribute("globalCloseBtn")]
        private ButtonWidget _btnClose;

        [BindWidgetAttribute("info_button")]
        private ButtonWidget _infoButton;

        [BindWidgetAttribute("repick_button")]
        private ButtonExWidget _repickButton;

        [BindWidgetAttribute("btnStartBattle")]
        public ButtonWidget startBattleButton { get; private set; }

        [BindWidgetAttribute("btnArmyManager")]
        private ButtonWidget _btnArmyManager;

        [BindWidgetAttribute("btnResurrectArmy")]
        private ButtonWidget _btnResurrectArmy;

        [BindWidgetAttribute("btnFeedArmy")]
        private ButtonWidget _btnFeedsArmy;

        [BindWidgetAttribute("wgtPlayerRating")]
        private RichTextWidget _wgtPlayerRating;

        [BindWidgetAttribute("wgtPlayerRatingTooltip")]
        private HintAreaWidget _wgtPlayerRatingTooltip;

        [BindWidgetAttribute("txtRecoveryPrice")]
        private RichTextWidget _txtRecoveryPrice;

        [BindWidgetAttribute("txtEmenyName")]
        private RichTextWidget _txtEmenyName;
        
        [BindWidgetAttribute("txtEmenyLevelValue")]
        private RichTextWidget _txtEmenyLevelValue;

        [BindWidgetAttribute("txtEnemyRating")]
        private RichTextWidget _txtEmenyRating;

        [BindWidgetAttribute("txtEnemyRatingTooltip")]
        private HintAreaWidget _txtEnemyRatingTooltip;

        [BindWidgetAttribute("btnBook")]
        private ButtonWidget   _btnBook;
        
        [BindWidgetAttribute("wgtEnemyArmyInfo")]
        private Widget         _wgtEnemy;

        [BindWidgetAttribute("imgEnemyAvatar")]
        private ImageWidget _imgEnemyAvatar;

        [BindWidgetAttribute("res_count")]
        private RichTextWidget _resLoot;

        [BindWidgetAttribute("exp_count")]
        private RichTextWidget _expLoot;

        [BindWidgetAttribute("inviteBtn")]
        private ButtonWidget        _inviteButton;

        [BindWidgetAttribute("inviteBand")]
        private ImageWidget         _inviteBand;

        [BindWidgetAttribute("doubledExp")]
        private RichTextWidget      _doubledExp;

        [BindWidgetAttribute("doubledExpBand")]
        private ImageWidget         _doubledExpBand;

        [BindWidgetAttribute("waitFriends")]
        private AnimationWidget     _waitFriends;

        private SharedTypes.BattleHeroDescription _enemy;

        private LogicSession _session = GameCore.getSession();
        /// <summary>
        /// Built in OnActivate; its callback runs _tryRessurectArmy again, so the money minishop
        /// can retry the resurrection after a purchase.
        /// </summary>
        private ResurectArmyAction _ressurectAction;
        /// <summary>
        /// Last cost computed by _updateRessurectCost; _tryRessurectArmy compares it with the
        /// hero's money.
        /// </summary>
        private uint _ressurectMoneyCost;
        /// <summary>
        /// Whether resurrection currently costs anything; _unlockUI restores the resurrect button
        /// from it instead of simply enabling it.
        /// </summary>
        private bool _isRessurectAviable;

        /// <summary>
        /// Quick rune widgets gathered in OnBindWidget and re-initialised whenever the runebook
        /// panel updates.
        /// </summary>
        private List<QuickRuneItemWidget> _quickRuneCollection = new List<QuickRuneItemWidget>();

        public static GarrisonArmyInfoForm Form
        {
            get { return _form;}
            private set {_form = value;}
        }

        public GarrisonArmyInfoForm()
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        private void _setEnemy(SharedTypes.BattleHeroDescription enemy)
        {
            _enemy = enemy;
            // The avatar loads asynchronously, and its callback also dismisses any waiting form,
            // such as the one shown after a repick.
            GameCore.getSocialNetworkApi().LoadAvatar(_enemy.avatar, _enemy.sex, delegate(object param, Graphics.Image result) 
            {
                WaitingForm.Deactivate();
                
                _imgEnemyAvatar.Image = result; 
            }, true, null);
            // The rest of the enemy data is drawn in OnUpdateData.
            InvalidateData();
        }
        
        /// <summary>
        /// Invoked when form become active (after animation and state swtich)
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            _ressurectAction = new ResurectArmyAction(delegate(ResurectArmyAction q)
                    {
                        _tryRessurectArmy();
                    });            

            // Every handler added here is removed in OnDeactivate; leaving one out would keep the
            // form attached to the session after it closes.
            _session.heroDescUpdated += onUpdateHeroDescription;
            _session.storedEventRecieved += _OnStoredEvent;

            RunebookManager.instance.onUpdatePanelListener += onUpdatePanelListener;
        }

        /// <summary>
        /// Invoked when this form is deactivated (after going to hide state and before hiding animation playing)
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            _session.heroDescUpdated -= onUpdateHeroDescription;
            _session.storedEventRecieved -= _OnStoredEvent;

            RunebookManager.instance.onUpdatePanelListener -= onUpdatePanelListener;
            
            // Clearing the static reference lets the next Show create and activate a fresh form.
            _form = null;
        }
        
        /// <summary>
        /// Invoked from Manager when child, described in xml as child gets created
        /// </summary>
        /// <param name="theChild">Newly created child</param>
        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);

            // Only quick rune children are tracked here; other bound widgets are left to the base
            // class.
            QuickRuneItemWidget ri = theChild as QuickRuneItemWidget;
            if (ri != null)
            {
                ri.Init();
                _quickRuneCollection.Add(ri);
            }
        }
        
        /// <summary>
        /// Builds a text resolver for the rating tooltips that fills the rating keys from the given
        /// elo rating and the session's legion thresholds. Unknown keys leave result untouched.
        /// </summary>
        public static Common.ContextKeyResolver getContextRating(double eloRating)
        {
            Common.ContextKeyResolver context = delegate (string key, ref string value, ref bool result)
            {
                // The next threshold is the first entry of legionRatingNeed, in list order, that
                // is above the rating. With thresholds 1000, 1500, 2000 and a rating of 1200 it
                // gives "1500". A rating at or above every entry leaves "0".
                if (key == "hero.rating.next")
                {              
                    value = "0";
                    result = true;
                    SharedTypes.RatingsManagerData manager = GameCore.getSession().ratingsManagerData;
                    foreach (int need in manager.legionRatingNeed)
                    if (eloRating < need)
                    {
                        value = need.ToString();
                        break;
                    }
                }
                else if (key == "hero.rating.tooltip")
                {
                    SharedTypes.RatingsManagerData m = GameCore.getSession().ratingsManagerData;
                    // Picks the tooltip text key. If the rating is above the last threshold the l2
                    // text is used, otherwise l1. The list must not be empty, because its last
                    // element is read.
                    value = m.legionRatingNeed[m.legionRatingNeed.Count - 1] < eloRating ? "elo_rating.tooltip.l2" : "elo_rating.tooltip.l1";
                    result = true;
                    // Nested resolver that fills hero.rating.next inside the chosen tooltip text,
                    // with the same first-threshold rule as above.
                    Common.ContextKeyResolver ckr = delegate(string key1, ref string value1, ref bool result1)
                    {
                        if (key1 == "hero.rating.next")
                        {              
                            value1 = "0";
                            result1 = true;
                            foreach (int need in m.legionRatingNeed)
                            if (eloRating < need)
                            {
                                value1 = need.ToString();
                                break;
                            }
                        }
                    };
                
                    value = Common.TextManager.Singleton.ParseAndFormat(value, ckr);
                }
                else if (key == "hero.rating.legion")
                {
                    result = true;
                    SharedTypes.RatingsManagerData m = GameCore.getSession().ratingsManagerData;
                    value = Common.TextManager.Singleton.ParseAndFormat(string.Format("AS_PvP_Legion_{0}", m.getLegion(eloRating)));
                }
                else if(key == "hero.elo_rating")
                {
                    value = eloRating.ToString();
                    result = true;
                }
                else if(key == "hero.legion_index")
                {
                    value = GameCore.getSession().ratingsManagerData.getLegion(eloRating).ToString();
                    result = true;
                }
            };
        
            return context;
        }

        /// <summary>
        /// Redraws everything that depends on the enemy and the player. It runs after _setEnemy has
        /// set _enemy, which it reads without a null check.
        /// </summary>
        public override void OnUpdateData()
        {
            _fillEnemy(_enemy.garrisonArmyDescription);

            _updateDoubleExpGizmo();
            _updateRessurectCost();
            _updateFeedCost();

            _txtEmenyLevelValue.Format(_enemy.level);
            // Example: chevron "ABC" and name "LongPlayerName12345" give
            // "[ABC]LongPlayerName12345", 24 characters. That exceeds 20, so the first 20 are kept
            // and "..." is added.
            string name = ( string.IsNullOrEmpty(_enemy.clanChevron) ? string.Empty : "[" + _enemy.clanChevron + "]") + _enemy.name ;
            if(name.Length > _nameLength)
            {
                name = string.Format("{0}...", name.Substring(0, _nameLength));
            }
            _txtEmenyName.Format(name);
            _txtEmenyRating.Format(_session.ratingsManagerData.getLegion(_enemy.pvpHeroInfo.eloRating),
                                   _enemy.pvpHeroInfo.iEloRating);
            // Shows the minimum resource reward for the player's level against the enemy's level.
            _resLoot.Format(SharedTypes.BattleReward.FactoryResource.getResources_tmp(
                                             _session.playerData.description.level,
                                             _enemy.level).minCount.ToString());

            // The winner's experience depends on the enemy army's leadership and on whether the
            // player's garrison stacks are all one race.
            double enemyPower = _enemy.garrisonArmyDescription.getArmyMonsterLeadership();
            bool isSameRace = SharedTypes.ArmyDescription.isTheSameRace(_session.playerData.description.garrisonArmyDescription.stacks);
            _expLoot.Format(SharedTypes.BattleReward.Experience.forWinner(new SharedTypes.BattleHeroDescription(_session.playerData.description),
                                                              _enemy, enemyPower, true, isSameRace ).ToString());

            
            float playerRating = (float)_session.playerData.description.pvpHeroInfo.eloRating;
            int playerLegion = _session.ratingsManagerData.getLegion(playerRating);

            _wgtPlayerRating.Format(playerLegion, _session.playerData.description.pvpHeroInfo.iEloRating);

            // shops
            SharedTypes.ItemForCredits2 item = _session.playerData.itemsForCredits.getLotDataByItemId(_session.baseCoefficients.rePickApvpOpponentItemId, 
                _session.playerData.description.level,
                _session.playerData.description.payLastUnixTime);
            // The repick lot depends on the player's level and last payment time. With no lot the
            // button is disabled, but it still gets a context and its text is refreshed.
            _repickButton.Context = new Common.PremiumShopItemContext(item, playerLegion);
            _repickButton.Enabled = (item != null);
            _repickButton.InvalidateText();

            // tooltips
            _wgtPlayerRatingTooltip.ToolTip.Context += getContextRating(playerRating);
            _txtEnemyRatingTooltip.ToolTip.Context += getContextRating(_enemy.pvpHeroInfo.eloRating);
        }

        public override void OnButtonEvent(ButtonWidget button, ButtonEvent buttonEvent, System.Object eventParam)
        {
            base.OnButtonEvent(button, buttonEvent, eventParam);
            
            if (buttonEvent == ButtonEvent.Click)
            {
                if (button == _btnClose)
                {
                    close();
                }
                else if (button == _btnArmyManager)
                {
                    ArmyManagerForm.Show(ArmyManagerForm.ArmyType.Army);
                }
                else if (button == _btnResurrectArmy)
                {
                    _onResurrectArmy();
                }
                else if (button == _btnBook)
                {
                    SpellbookForm.Show(SpellbookForm.BookTabs.Runebook);
                }
                else if (button == _infoButton)
                {
                    HelpRaidForm.Show();
                }
                else if (button == _repickButton)
                {
                    // Swaps the opponent through a paid trade task keyed by the player's current
                    // legion. On completion a waiting form appears, which the opponent-loading
                    // callbacks later dismiss.
                    LogicSession session = GameCore.getSession();

                    RepickOpponentTradeTask task = new RepickOpponentTradeTask();
                    task.featureKey = session.ratingsManagerData.getLegion(
                        session.playerData.description.pvpHeroInfo.eloRating);
                    task.shopItem = session.playerData.itemsForCredits.getLotDataByItemId(session.baseCoefficients.rePickApvpOpponentItemId, 
                                                 session.playerData.description.level,
                                                 session.playerData.description.payLastUnixTime);
                    task.itemDesc = session.itemsConstructor.getBaseItemDesc(session.baseCoefficients.rePickApvpOpponentItemId);
                    task.stateChanged += (TradeTask.State newState) =>
                        {
                            if(newState == TradeTask.State.Completed)
                            {
                                WaitingForm.Activate(Common.TextManager.Singleton.GetText("raid.updating_label"));
                            }
                            
                        };
                    session.addTask(task);
                }
                else if (button == startBattleButton)
                {
                    // Starts the raid on the shown enemy, then discards the cached opponent.
                    Castle.CastleHelper.raidEnemyCastle(_enemy.heroId, true);
                    GameCore.getSession().aPvpCache.Discard();
                }
                else if(button == _inviteButton)
                {
                    InviteFriendForm.inviteFriends();
                }
                else if(button == _btnFeedsArmy)
                {
                    //если достаточно
                    ulong need = (ulong)_calculateFeedCost();
                    // Compares the villagers needed by _calculateFeedCost with those in the
                    // inventory. With enough, every non-null active stack is fed with a count of 1
                    // each. Otherwise the purchase of villagers starts.
                    ulong have = _session.playerData.inventoryHelper.countItems(_villagersItemId);
                
                    if (need <= have)
                    {
                        SharedTypes.HeroDescription heroDesc = _session.playerData.description;
                        _session.armyManager.onFeedCreatures(heroDesc.activeArmyDescription.stacks.
                                                  Where(e => e != null).
                                                  Select(e => new SharedTypes.ArmyStoreDescription(e.creature_id, 1)).
                                                  ToList());
                    }
                    else
                    {
                        _tryBuyItem();
                    }
                }
            }
        }

        /// <summary>
        /// Buys villagers through the premium shop. WorkshopForm.IsLocked serves as a shared lock:
        /// a locked shop skips the purchase, and the lock is held from task creation until the task
        /// completes, is canceled or fails. If the item description or shop lot is missing, nothing
        /// is locked.
        /// </summary>
        private void _tryBuyItem()
        {
            if (WorkshopForm.IsLocked)
                return;
            if (_session == null)
                return;
            Loot.ItemDesc desc = _session.itemsCollection.getItemDefaults(_villagersItemId);
            SharedTypes.ItemForCredits2 item = ShopHelper.getPremiumShopItem(_villagersItemId);
            if (desc == null || item == null)
                return;
                
            WorkshopForm.IsLocked = true;
            SimpleItemMallTradeTask task = new SimpleItemMallTradeTask();
            _session.addTask(task);
            task.itemDesc = desc;
            task.shopItem = item;
            task.stateChanged += (TradeTask.State newState) =>
                {
                    switch (newState)
                    {
                        case TradeTask.State.Completed:
                        case TradeTask.State.Canceled:
                        case TradeTask.State.Failed:
                            WorkshopForm.IsLocked = false;
                            break;
                    }
                };
        }

        /// <summary>
        /// Handles server-pushed events. An opponent reset loads a new enemy, and a game invite
        /// refreshes the double-experience widgets. Other message types are ignored.
        /// </summary>
        void _OnStoredEvent(Protocol.PlayerRuntimeEventsData storedEvent)
        {
            switch (storedEvent.msgType)
            {
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESET_APVP_OPPONENT:
                    _updateOpponent();
                    break;
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_TO_GAME:
                    _updateDoubleExpGizmo();
                    break;
            }            
        }

        /// <summary>
        /// gets opponent, and also handles UI blocker and message in case of failure
        /// </summary>
        /// <param name="onGetOpponent">callback in case of success, opponent won't be null</param>
        public static void GetOpponent(Action<SharedTypes.BattleHeroDescription> onGetOpponent)
        {
            // The waiting form is dismissed on both the success and the failure path, so the UI
            // never stays blocked. On failure the caller's callback is not invoked, and an OK-only
            // message is queued instead.
            WaitingForm.Activate(Common.TextManager.Singleton.GetText("raid.updating_label"));
            GameCore.getSession().aPvpCache.GetOpponent(delegate(SharedTypes.BattleHeroDescription opponent)
            {
                if(opponent != null)
                {
                    WaitingForm.Deactivate();
                    onGetOpponent(opponent);
                }
                else 
                {
                    WaitingForm.Deactivate();
                    var inform = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    inform.setTitle("Raid.FailedToFindOpponentMessage.Title");
                    inform.setText("Raid.FailedToFindOpponentMessage.Text");
                    GameCore.getSession().addTask(inform);
                }
            });
        }

        /// <summary>
        /// Fetches a new opponent and passes it to _setEnemy, which redraws the form.
        /// </summary>
        void _updateOpponent()
        {
            GetOpponent(delegate(SharedTypes.BattleHeroDescription opponent)
                {
                    _setEnemy(opponent);
                });
        }

        /// <summary>
        /// The invite button appears only when the social network supports double experience and no
        /// tutorial is running. Of the two bands, the invite band shows with no doubled rewards
        /// left and the doubled-experience band with some. The remaining count is hidden while
        /// friends are awaited, and the waiting animation is shown in its place.
        /// </summary>
        void _updateDoubleExpGizmo()
        {
            _inviteButton.Visible = (GameCore.getSocialNetworkApi().IsSupportedExpX2() && 
                !TutorialManager.Singleton.Started);

            _inviteBand.Visible = (_inviteButton.Visible && _session.playerData.description.doubledRewardCount == 0);

            _doubledExpBand.Visible = (_inviteButton.Visible && _session.playerData.description.doubledRewardCount > 0);
            _doubledExp.Visible = (_doubledExpBand.Visible && _session.waitForFriends == false);

            _doubledExp.Format(_session.playerData.description.doubledRewardCount);

            // friends animation
            _waitFriends.Visible = _session.waitForFriends;
            if (_waitFriends.Visible)
            {
                _waitFriends.Start();
            }
            else
            {
                _waitFriends.Stop();
            }
        }

        /// <summary>
        /// Closes this form
        /// </summary>
        public void close()
        {
            Manager.Singleton.DeactivateForm(this);
        }

        private void _onResurrectArmy()
        {
            _tryRessurectArmy();
        }

        /// <summary>
        /// Behaves as a toggle. With no open form it activates one and hands it the enemy. With a
        /// form already tracked it closes that form and ignores the new enemy.
        /// </summary>
        public static GarrisonArmyInfoForm Show(SharedTypes.BattleHeroDescription enemy)
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as GarrisonArmyInfoForm;
                if(_form != null)
                {
                    _form._setEnemy(enemy);
                }
            }
            else
            {
                _form.close();
            }

            return _form;
        }

        /// <summary>
        /// Disables the buttons that could start conflicting actions while a resurrection request
        /// is in flight.
        /// </summary>
        private void _lockUI()
        {
            _btnClose.Enabled = false;
            _btnArmyManager.Enabled = false;
            startBattleButton.Enabled = false;
            _btnResurrectArmy.Enabled = false;
        }

        private void _unlockUI()
        {
            _btnClose.Enabled = true;
            _btnArmyManager.Enabled = true;
            startBattleButton.Enabled = true;
            _btnResurrectArmy.Enabled = _isRessurectAviable;
        }
        
        /// <summary>
        /// Runs when the session reports a changed hero description, for example after resurrection
        /// or feeding. It unlocks the UI, recomputes both costs and requests a full redraw.
        /// </summary>
        public void onUpdateHeroDescription()
        {
            _unlockUI();
            _updateRessurectCost();
            _updateFeedCost();
            InvalidateData();
        }

        private void onUpdatePanelListener(RunebookManager manager)
        {
            foreach (QuickRuneItemWidget rune in _quickRuneCollection)
            {
                rune.Init();
            }
        }

        /// <summary>
        /// Rebuilds the enemy army widget from scratch each time. Stack details are shown only with
        /// the army-inspector license and outside the tutorial. With no session nothing is
        /// replaced.
        /// </summary>
        private void _fillEnemy(SharedTypes.ArmyDescription desc)
        {
            ArmyEnemyInfoWidget w = null;
            if (_session != null)
            {
                w = new ArmyEnemyInfoWidget();
                w.setShowStacks(_session.playerData.checkLicense(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseArmyInspector) && !TutorialManager.Singleton.Started);
                w.setNpcData(desc, 5);
                _wgtEnemy.RemoveAllChilds();
                _wgtEnemy.AddChild<ArmyEnemyInfoWidget>(w);
            }
        }

        /// <summary>
        /// Only the low byte of result is checked. For any value other than 1 the buttons are
        /// unlocked here. For 1 they stay locked until onUpdateHeroDescription runs.
        /// </summary>
        private void OnRessurectCallback(int result, int status)
        {
            if ((byte)result != 1)
            {
                _unlockUI();
            }
        }

        /// <summary>
        /// Recomputes the cost first, so nothing happens when there is nothing to resurrect. If
        /// money is short, the minishop opens with _ressurectAction to retry afterwards. Otherwise
        /// the UI is locked and the server request is sent.
        /// </summary>
        private void _tryRessurectArmy()
        {
            if (_updateRessurectCost())
            {
                SharedTypes.HeroDescription hero = _session.playerData.description;

                if (hero.money < _ressurectMoneyCost)
                {
                    GameMoneyMinishopForm.show(_ressurectAction);
                }
                else
                {
                    _lockUI();
                    _session.serverLocation.resurrectCreaturesFitCurrentLeadership(OnRessurectCallback);
                }
            }
        }

        /// <summary>
        /// Computes the resurrection cost for the current leadership. It stores the cost and
        /// availability, updates the button and its tooltip, and returns whether the cost is above
        /// zero. The price text is shown only then.
        /// </summary>
        private bool _updateRessurectCost()
        {
            List<SharedTypes.ArmyStoreDescription> fitOutdated;
            SharedTypes.ResurrectHelper.calculateFitCurrentLeadershipCost(_session.playerData.description, out fitOutdated, out _ressurectMoneyCost);
            _txtRecoveryPrice.Format(_ressurectMoneyCost);

            bool show = false;
            if (_ressurectMoneyCost > 0)
            {
                _btnResurrectArmy.Enabled = _isRessurectAviable = true;
                _btnResurrectArmy.ToolTip.Format("AIF_ResurrectToolTipText");
                show = true;
            }
            else
            {
                _btnResurrectArmy.Enabled = _isRessurectAviable = false;
                _btnResurrectArmy.ToolTip.Format("AIF_ResurrectEmptyToolTipText");
            }

            _txtRecoveryPrice.Visible = show;
            return show;
        }

        /// <summary>
        /// Enables the feed button and puts the villager cost in its tooltip when the cost is
        /// positive, and disables it otherwise. It returns whether feeding is needed.
        /// </summary>
        private bool _updateFeedCost()
        {
            long feedCost = _calculateFeedCost();
            bool show = false;
            if (feedCost > 0)
            {
                _btnFeedsArmy.Enabled = true;
                _btnFeedsArmy.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("AIF_FeedToolTip", feedCost);
                show = true;
            }
            else
            {
                _btnFeedsArmy.Enabled = false;
                _btnFeedsArmy.ToolTip.TextId = "AIF_FeedEmptyToolTipText";
            }
            return show;
        }

        /// <summary>
        /// Sums the feeding cost over the active army. Null stacks and creatures with no unit
        /// description are skipped, as are stacks whose moral already reaches the tier maximum.
        /// Each remaining stack adds its tier's feed cost once. Example: three stacks where one is
        /// below maximum at a tier costing 3 give 3.
        /// </summary>
        private long _calculateFeedCost()
        {
            SharedTypes.HeroDescription hero = _session.playerData.description;
            //считаем все, что требо похавать
            long requiredVillagers = 0;
            foreach (var army in hero.activeArmyDescription.stacks)
            {
                if (army == null)
                    continue;
                DataStructs.ArmyUnit chk = DataStructs.ArmyUnit.getDescByCreatureId(army.creature_id);
                if (chk == null)
                    continue;

                uint moral = _session.playerData.description.listMoralCreatures.getCreatureMoral(army.creature_id, hero.impacts.maxMoralAbsModifier);
                float required = Logic.BaseCoefficients.getMaxCreatureMoralByTier(chk.tier, (float)hero.impacts.maxMoralAbsModifier);
                if (moral >= required)
                    continue;
                requiredVillagers += Logic.BaseCoefficients.getFeedCreatureMoralCostByTier(chk.tier);
            }

            return requiredVillagers;
        }

    }
}
