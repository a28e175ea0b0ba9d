/*
 * Lets the player upgrade one army creature through two instructor widgets: a premium path that
 * buys an item through a trade task, and a normal path that sends a server request after a
 * resource check and an optional chance warning. Four static wait flags together form
 * waitCompleteUpgradeOperation, which disables the buttons and drops clicks. The flags are set
 * when a request is sent and cleared when the answer arrives, when the hero description shows the
 * new level, and when the result display ends. A success waits for the hero description before the
 * crown animation. A failure shows its result for timeShowUpgradeResult seconds, counted down in
 * OnUpdate. Afterwards the creature description is rebuilt and init redraws the form. Callers use
 * show, then init.
 */
using AI;
using DataStructs.UpgradeUnit;
using Logic;
using Goto;

namespace Gui
{
    public class UpgradeCreatureForm : Gui.Form
    {
        #region Public

        public const string TypeName = "UpgradeCreatureForm";

        /// <summary>
        /// Seconds that a failed result stays on screen before _onFinishShowUpgradeResult runs.
        /// </summary>
        public const float timeShowUpgradeResult = 2.0f;

        #region Singleton

        /// <summary>
        /// Assigned by show and cleared in OnDeactivate; isShown tests it for null.
        /// </summary>
        public static UpgradeCreatureForm theForm
        {
            get;
            private set;
        }

        public static bool isShown { get { return (null != theForm); } }

        #endregion

        #region Overrides

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // The heroDescUpdated subscription is paired with the unsubscribe in OnDeactivate.
            GameCore.getSession().heroDescUpdated += onUpdateHeroDescription;
            GotoManager.instance.onShowUpgradeCreatureForm(this);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            GameCore.getSession().heroDescUpdated -= onUpdateHeroDescription;
            theForm = null;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        // Every click, including close, is ignored while any wait flag is set.
                        if (waitCompleteUpgradeOperation)
                            return;

                        if (theButton == _closeButtonWidget)
                            hide();
                        else if (theButton == instructorLeftWidget.button)
                            _onClickBtnBeginLearn(instructorLeftWidget);
                        else if (theButton == instructorRightWidget.button)
                            _onClickBtnBeginLearn(instructorRightWidget);
                    }
                break;
            }
        }

        /// <summary>
        /// Counts down the failure display. At 2.0 s and about 0.016 s per frame, it ends after
        /// roughly 125 frames.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (_waitShowUpgradeResultFail)
            {
                _remainTimeShowUpgradeResult -= theDelta;
                if (_remainTimeShowUpgradeResult <= float.Epsilon)
                {
                    _waitShowUpgradeResultFail = false;
                    _onFinishShowUpgradeResult();
                }
            }

            // Watches for changes in the combined wait state and refreshes the buttons. The info
            // effect starts only when waiting begins.
            if (_prevWaitState != waitCompleteUpgradeOperation)
            {
                _prevWaitState = waitCompleteUpgradeOperation;
                updateButtonsState();
                if (_prevWaitState)
                    _infoWidget.playEffect();
            }
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            // The instructor names are set from fixed text keys each time the state updates.
            if (_instructorNameLeftWidget != null)
                _instructorNameLeftWidget.Format("UCInstrContent_NameCaptain");

            if (_instructorNameRightWidget != null)
                _instructorNameRightWidget.Format("UCInstrContent_NameGeneral");

            updateButtonsState();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Must run after show and before any click, because the click and answer handlers
        /// dereference _creatureDesc. Both instructors are hidden when no next upgrade level
        /// exists.
        /// </summary>
        public void init(DataStructs.ArmyUnit creatureDesc)
        {
            _creatureDesc = creatureDesc;

            _infoWidget.setData(creatureDesc);
            instructorLeftWidget.setData(creatureDesc);
            instructorRightWidget.setData(creatureDesc);

            if (!DataStructs.UpgradeUnit.UpgradeUnitManager.isFoundNextUpgrade((int)_creatureDesc.upgradeLevel, _creatureDesc.uid))
            {
                instructorLeftWidget.Visible = false;
                instructorRightWidget.Visible = false;
            }

            Invalidate();
            UpdateState();
            updateButtonsState();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Does nothing until the widgets are bound and init has set a creature. While waiting,
        /// close and both instructor buttons are disabled; otherwise the instructor buttons follow
        /// isFoundNextUpgrade.
        /// </summary>
        private void updateButtonsState()
        {
            if (_closeButtonWidget == null || instructorLeftWidget == null || instructorRightWidget == null || _creatureDesc == null)
                return;

            if (waitCompleteUpgradeOperation)
            {
                _closeButtonWidget.Enabled = false;
                instructorLeftWidget.button.Enabled = false;
                instructorRightWidget.button.Enabled = false;
            }
            else
            {
                _closeButtonWidget.Enabled = true;
                bool enabled = DataStructs.UpgradeUnit.UpgradeUnitManager.isFoundNextUpgrade((int)_creatureDesc.upgradeLevel, _creatureDesc.uid);
                instructorLeftWidget.button.Enabled = enabled;
                instructorRightWidget.button.Enabled = enabled;
            }
        }

        #endregion

        #endregion

        #region Widgets

        [BindWidget("globalCloseBtn")]
        private Gui.ButtonWidget _closeButtonWidget;

        [BindWidget("name_instructor_left")]
        protected RichTextWidget _instructorNameLeftWidget;

        [BindWidget("info")]
        private UpgradeCreatureInfoWidget _infoWidget;

        [BindWidget("name_instructor_right")]
        protected RichTextWidget _instructorNameRightWidget;

        [BindWidget("instructor_left")]
        public UpgradeCreatureInstructorWidget instructorLeftWidget { get; private set; }

        [BindWidget("instructor_right")]
        public UpgradeCreatureInstructorWidget instructorRightWidget { get; private set; }

        #endregion

        #region Members

        private DataStructs.ArmyUnit _creatureDesc;
        private bool _prevWaitState;
        /// <summary>
        /// Remaining failure display time in seconds, reloaded from timeShowUpgradeResult on each
        /// failure.
        /// </summary>
        private float _remainTimeShowUpgradeResult = float.Epsilon;

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UpgradeCreatureForm));

        /// <summary>
        /// The flags are static, so a pending operation is still visible to a newly shown instance.
        /// </summary>
        private static bool _waitCompleteUpdateRequest = false;
        private static bool _waitUpdateHeroDescription = false;
        private static bool _waitShowUpgradeResultFail = false;
        private static bool _waitShowUpgradeResultSuccess = false;

        public static UpgradeCreatureForm show()
        {
            // Any open instance is deactivated first, so only one is tracked in theForm.
            hide();
            theForm = Gui.Manager.Singleton.ActivateForm(TypeName) as UpgradeCreatureForm;
            return theForm;
        }

        public static void hide()
        {
            if (isShown)
                Gui.Manager.Singleton.DeactivateForm(theForm);
        }

        #endregion

        #region Properties

        public static bool waitCompleteUpgradeOperation
        {
            get { return (_waitCompleteUpdateRequest || _waitUpdateHeroDescription || _waitShowUpgradeResultFail || _waitShowUpgradeResultSuccess); }
        }

        #endregion

        #region Processing events

        /// <summary>
        /// Finishes a pending success only when the stored level is exactly one above the shown
        /// one; for example, shown 2, with a new level of 3. Any other value keeps waiting.
        /// </summary>
        public void onUpdateHeroDescription()
        {
            SharedTypes.HeroDescription hdesc = GameCore.getSession().playerData.description;
            if (_waitUpdateHeroDescription && hdesc != null && _creatureDesc != null)
            {
                uint newLevel = hdesc.listUpgradeCreatures.getCreatureUpgradeLevel(_creatureDesc.uid);
                if (_creatureDesc.upgradeLevel + 1u == newLevel)
                {
                    _waitUpdateHeroDescription = false;
                    _processUpgradeVisual(true);
                }
            }

            // While the tactic book minishop is open, every description update forces the left
            // instructor widget to refresh.
            if (TacticBookMinishopForm.isShown())
                instructorLeftWidget.UpdateState(Widget.UpdateOptions.Force);
        }

        /// <summary>
        /// A success starts the crown scroll, whose callback clears its flag and finishes. A
        /// failure arms the OnUpdate timer instead. Each path plays its own sound.
        /// </summary>
        private void _processUpgradeVisual(bool isSuccess)
        {
            _infoWidget.stopEffect(true);
            _infoWidget.showUpgradeResult(isSuccess);

            string soundName = string.Empty;
            if (isSuccess)
            {
                soundName = "sounds/interface/if_upgrade_creature_success";
                _waitShowUpgradeResultSuccess = true;
                _infoWidget.startScrollCrowns(() =>
                    {
                        _waitShowUpgradeResultSuccess = false;
                        _onFinishShowUpgradeResult();
                    });
            }
            else
            {
                soundName = "sounds/interface/if_upgrade_creature_fail";
                _waitShowUpgradeResultFail = true;
                _remainTimeShowUpgradeResult = timeShowUpgradeResult;
            }
            Audio.SoundManager.Singleton.PlaySound(soundName);
        }

        private void _onFinishShowUpgradeResult()
        {
            _infoWidget.hideUpgradeResult();

            SharedTypes.HeroDescription hdesc = GameCore.getSession().playerData.description;
            // Rebuilds the creature description from the hero's upgrade list and equipment, so
            // upgradeLevel shows the outcome before init redraws.
            _creatureDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getInstanceDescription(_creatureDesc.uid, hdesc.listUpgradeCreatures, hdesc.equipment);

            init(_creatureDesc);
        }

        /// <summary>
        /// Rechecks that a next level exists, then takes the premium or the normal path based on
        /// the clicked widget.
        /// </summary>
        private void _onClickBtnBeginLearn(UpgradeCreatureInstructorWidget widget)
        {
            bool isFoundNextUpgrade = DataStructs.UpgradeUnit.UpgradeUnitManager.isFoundNextUpgrade((int)_creatureDesc.upgradeLevel, _creatureDesc.uid);
            if (isFoundNextUpgrade)
            {
                if (widget.isPremium)
                    _tryPremiumUpgrade();
                else
                    _tryNormalUpgrade();
            }
        }

        /// <summary>
        /// Finds the item for the creature's tier and its lot data, then starts a trade task. The
        /// wait flag is set before the task so clicks are blocked at once.
        /// </summary>
        private void _tryPremiumUpgrade()
        {
            LogicSession session = GameCore.getSession();
            uint itemId = BaseCoefficients.getUpgradeCreatureItemIdByTier(_creatureDesc.tier);
            SharedTypes.ItemForCredits2 lotData = session.playerData.itemsForCredits.getLotDataByItemId(itemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
            Loot.ItemDesc itemDesc = session.itemsConstructor.getBaseItemDesc(itemId);

            _waitCompleteUpdateRequest = true;
            CreatureUpgradeTradeTask.addTask(itemDesc, lotData, _creatureDesc.uid, _creatureDesc.upgradeLevel + 1u, (TradeTask.State newState) =>
                {
                    SharedTypes.UpgradeCreatureResult upgradeResult = null;
                    // Completed becomes a success at level + 1, and Canceled or Failed a failure
                    // at the current level. Any other state leaves upgradeResult null, so the flag
                    // stays set and the task is expected to report again.
                    switch (newState)
                    {
                        case TradeTask.State.Completed:
                            upgradeResult = new SharedTypes.UpgradeCreatureResult(_creatureDesc.uid, _creatureDesc.upgradeLevel + 1u, true);
                            break;
                        case TradeTask.State.Canceled:
                        case TradeTask.State.Failed:
                            upgradeResult = new SharedTypes.UpgradeCreatureResult(_creatureDesc.uid, _creatureDesc.upgradeLevel, false);
                            break;
                    }

                    if (upgradeResult != null)
                    {
                        _waitCompleteUpdateRequest = false;
                        _handlerUpdateOperationAnswer(upgradeResult);
                    }
                });
        }

        /// <summary>
        /// When resources are enough and chance is below 100, for example 60, a Yes/No dialog shows
        /// the money, books and 60 first; at 100 the request goes straight out. When resources are
        /// short, missing books open the book minishop before missing money opens the money
        /// minishop.
        /// </summary>
        private void _tryNormalUpgrade()
        {
            uint creatureId = _creatureDesc.uid;
            SharedTypes.HeroDescription hdesc = GameCore.getSession().playerData.description;

            ulong haveBooks = 0;
            ulong needBooks = 0;
            ulong haveMoney = 0;
            ulong needMoney = 0;
            int chance = 0;

            if (DataStructs.UpgradeUnit.UpgradeUnitManager.verifyEnoughUpgRes(creatureId, (int)_creatureDesc.upgradeLevel, _creatureDesc.tier, hdesc, out haveBooks, out needBooks, out chance, out haveMoney, out needMoney))
            {
                if (chance < 100)
                {
                    InfoMessageTask confirmTask = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, (InfoMessageForm.InfoButton btn) =>
                        {
                            if (btn == InfoMessageForm.InfoButton.Yes)
                                _startNormalUpgrade(creatureId);
                        });
                    GameCore.getSession().addTask(confirmTask);
                    confirmTask.setTitle("MT_Warning");
                    confirmTask.setText("UCMSG_UpgradeConfirm", needMoney, needBooks, chance);
                }
                else
                {
                    _startNormalUpgrade(creatureId);
                }
            }
            else if (haveBooks < needBooks)
            {
                TacticBookMinishopForm.show();
            }
            else if (haveMoney < needMoney)
            {
                GameMoneyMinishopForm.show();
            }
        }

        private void _startNormalUpgrade(uint creatureId)
        {
            _waitCompleteUpdateRequest = true;
            // The flag is set before the request, and _upgradeCreatureAnswerCallback clears it.
            GameCore.getSession().serverLocation.upgradeCreatureRequest(creatureId, _upgradeCreatureAnswerCallback);
        }

        private void _upgradeCreatureAnswerCallback(SharedTypes.UpgradeCreatureResult result, int status)
        {
            // The flag is cleared first, so the form is unlocked even when the answer is rejected
            // below.
            _waitCompleteUpdateRequest = false;

            // A non-zero status or a null result is logged and closes the form.
            if (status != 0)
            {
                _log.Error("UpgradeCrearureForm._upgradeCreatureAnswerCallback(): Problem while call 'upgradeCreatureRequest'");
                hide();
                return;
            }

            if (result == null)
            {
                _log.Error("UpgradeCrearureForm._upgradeCreatureAnswerCallback(): Call 'upgradeCreatureRequest' return null result");
                hide();
                return;
            }

            _handlerUpdateOperationAnswer(result);
        }

        /// <summary>
        /// An answer for another creature closes the form, and a failure goes straight to the
        /// visual. A success plays at once if the hero description already holds the new level;
        /// otherwise the flag waits for onUpdateHeroDescription. Navigation and statistics are
        /// reported only for success.
        /// </summary>
        private void _handlerUpdateOperationAnswer(SharedTypes.UpgradeCreatureResult data)
        {
            if (data.creatureId != _creatureDesc.uid)
            {
                _log.Error("UpgradeCrearureForm._handlerUpdateOperationAnswer(): Get unknown upgrade result");
                hide();
                return;
            }

            if (!data.isOk)
            {
                _processUpgradeVisual(false);
                return;
            }

            SharedTypes.HeroDescription hdesc = GameCore.getSession().playerData.description;
            uint currentLevel = hdesc.listUpgradeCreatures.getCreatureUpgradeLevel(data.creatureId);
            if (currentLevel == data.newUpgradeLevel)
                _processUpgradeVisual(true);
            else
                _waitUpdateHeroDescription = true;

            GotoManager.instance.onUpgradeCreature(data.creatureId);
            _sendStatistics(data.creatureId, _creatureDesc.tier, data.newUpgradeLevel);
        }

        /// <summary>
        /// Sends two statistics events under a name such as "Upgrade_Tier_" followed by the tier:
        /// the gold price of the level and the tactic book count from getUpgradeCost. Nothing is
        /// sent if the upgrade or level description is missing.
        /// </summary>
        private static void _sendStatistics(uint creatureId, Units.UnitTir tier, int level)
        {
            DataStructs.UpgradeUnit.UpgradeUnitDescription upgradeDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getUpgrDescByCreatureId(creatureId);
            if (upgradeDesc == null)
                return;

            DataStructs.UpgradeUnit.UpgradeDescOneLevel levelDesc = upgradeDesc.getUpgradeDescByLevel(level);
            if (levelDesc == null)
                return;

            string eventName = string.Format("Upgrade_Tier_{0}", tier);
            SocialNetworkApi api = GameCore.getSocialNetworkApi();
            api.SendCustomEventStatisticsJS(eventName, "GoldBuyPrice", "Creature", null, levelDesc.cost.ToString());
            api.SendCustomEventStatisticsJS(eventName, "GoldBuyCount", "Book_of_Tactics", null, DataStructs.UpgradeUnit.UpgradeUnitManager.getUpgradeCost(level, tier).ToString());
        }

        #endregion
    }
}
