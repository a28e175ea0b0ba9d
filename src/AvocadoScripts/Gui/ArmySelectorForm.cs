/*
 * Shows the player's PvP standing (wins, losses, rating, legion and title images), the five active
 * army slots and a rating table, and controls a start-battle button. A single instance lives in
 * the static _form field: Show toggles it, OnDeactivate clears it, and the static updateGuiState
 * reaches it. On activation the form subscribes to two session events, then _init feeds
 * _updateData, which runs update and then updateGUIState. update fills the stats and slots and, on
 * the first pass, requests the rating table from the server. OnUpdate re-runs updateGUIState every
 * half second, so the button's countdown and enabled state follow the remaining wait.
 */
using System;
using System.Collections.Generic;
using ZENRAVIAClient.UnityClient;
using Protocol;
using Logic;
using Common;
using AI;
using SharedTypes;
using Goto;
using Shared.GlobalImpacts;

namespace Gui
{
    public class ArmySelectorForm : Form
    {
        public const string TypeName = "ArmySelectorForm";
        /// <summary>
        /// Seconds between start-button refreshes in OnUpdate; 0.5 redraws the mm:ss countdown
        /// twice a second.
        /// </summary>
        const float _deltaUpdateStartButtonstate = 0.5f; // in sec 
        #region Stub
        [BindWidget("myWinsCountText")]
        private RichTextWidget _myWinsCountText;
        [BindWidget("myLosesCountText")]
        private RichTextWidget _myLosesCountText;
        [BindWidget("myRatingText")]
        private RichTextWidget _myRatingText;
        [BindWidget("myRatingTooltip")]
        private HintAreaWidget _myRatingTooltip;
        [BindWidget("myLegionImage")]
        private ImageWidget _myLegionImage;
        [BindWidget("myTitleImage")]
        private ImageWidget _myTitleImage;
        [BindWidget("myArmyPanel")]
        private PanelWidget _myArmyPanel;
        [BindWidget("fillMyArmyButton")]
        private ButtonWidget _fillMyArmyButton;
        [BindWidget("hintPvPTitleTooltip")]
        private HintAreaWidget _hintPvPTitleTooltip;
        [BindWidget("hintLegionTooltip")]
        private HintAreaWidget _hintLegionTooltip;
        [BindWidget("rating_table")]
        private RatingTableWidget _ratingTable;
        [BindWidget("title")]
        private RichTextWidget _title;
        [BindWidget("startBtn")]
        private ButtonWidget _startButton;
        /// <summary>
        /// Hands out the start button through its IBlinker interface, which ButtonWidget must
        /// implement for this return to compile.
        /// </summary>
        public IBlinker startBlinker
        {
            get { return _startButton; }
        }
        #endregion 

        /// <summary>
        /// True while the hero's level is below the server's minimum PvP level. It is set in _init
        /// and checked first in updateGUIState, so the level tooltip takes precedence over the
        /// other button states.
        /// </summary>
        private bool bLockPvP;
        private int _minPVPlevel;

        private double _searchTimer;
        /// <summary>
        /// Starts at float.Epsilon, so the first OnUpdate with a positive delta drops it below
        /// Epsilon and refreshes the button at once. After that it counts down from
        /// _deltaUpdateStartButtonstate.
        /// </summary>
        private float _updateStartButtonRemainTime = float.Epsilon;
        /// <summary>
        /// Captured once at construction. The static members, update and _updateData query
        /// GameCore.getSession again instead.
        /// </summary>
        private readonly LogicSession _session = GameCore.getSession();
        /// <summary>
        /// A remaining wait of one second or less counts as finished, so the button unlocks without
        /// showing a final 00:01.
        /// </summary>
        private readonly TimeSpan _smallestTimeForCompareAccessRatingPvpBattle = new TimeSpan(0, 0, 1); // 1 sec

        public ArmySelectorForm()
        {
            // To avoid from child forms...
            if (this.GetType() == typeof(ArmySelectorForm))
                this.Reset();
        }

        /// <summary>
        /// The single live instance: set by a successful Show and cleared in OnDeactivate.
        /// </summary>
        static private ArmySelectorForm _form = null;
        static public ArmySelectorForm Form { get { return _form; } private set { _form = value; } }

        /// <summary>
        /// Toggles the form. With no live instance it activates one and returns it, or null if the
        /// activated form is not an ArmySelectorForm. Otherwise it closes the existing form and
        /// returns null.
        /// </summary>
        internal static ArmySelectorForm Show()
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as ArmySelectorForm;
                return _form;
            }
            Close();
            return null;
        }
        public override String GetTypeName() { return TypeName; }
        /// <summary>
        /// Both session handlers subscribed here are removed in OnDeactivate. Both hint tooltips
        /// resolve their placeholders through OnContextParam.
        /// </summary>
        public override void OnActivate()
        { 
            base.OnActivate();
            // The button stays disabled until updateGUIState has checked the level, army and
            // cooldown, so a click cannot get through before the first evaluation.
            _startButton.Enabled = false;
            _session.startBattleFailed += onStartBattleFailed;
            _session.heroDescUpdated += _onUpdateHeroDescription;
            _hintPvPTitleTooltip.ToolTip.Context = OnContextParam;
            _hintLegionTooltip.ToolTip.Context = OnContextParam;
            _init();
            GotoManager.instance.onShowDuelStartForm(this);
        }

        /// <summary>
        /// Without a session this returns early, leaving bLockPvP false and no data filled.
        /// Example: minPvPLevel 10 with hero level 8 sets bLockPvP, so the button stays disabled
        /// with the level tooltip.
        /// </summary>
        protected void _init()
        {
            if (_session == null)
                return;
            _minPVPlevel = _session.baseCoefficients.minPvPLevel;
            bLockPvP = (_minPVPlevel > _session.playerData.description.level);
            _updateData(true);
        }

        /// <summary>
        /// bFirst is true only from _init, so the server request for the rating table happens once
        /// per activation; hero updates refresh only the stats and slots. Every refresh clears
        /// tryRejoinToPvPPool, as Close does.
        /// </summary>
        private void _updateData(bool bFirst)
        {
            LogicSession session = GameCore.getSession();
            if (session != null) session.tryRejoinToPvPPool = false;
            _fillInfo(bFirst);
            updateGUIState();
        }

        void _fillInfo(bool bFirst)
        {
            _title.TextId = "AS_PVP_Title";
            update(bFirst);
        }

        // For avoiding from pressing Start Button quickly we need 
        // change it state asynchronously
        public void updateGUIState()
        {
            if (_session == null) return;
            // Each pass first disables the button and re-enables it only in the unlocked branch.
            // The states are checked in priority order: level lock, then empty army, then the
            // rated-PvP cooldown.
            _startButton.Enabled = false;
            if (bLockPvP)
            {
                _startButton.ToolTip.TextId = "AS_StartBattleLittleLevel";
                _startButton.ToolTip.Format(_minPVPlevel);
            }
            else if (_session.isEmptyArmy())
            {
                _startButton.ToolTip.TextId = "AS_StartBattleNoArmyTip";
            }
            else
            {
                // Example: 95 seconds remaining gives the button text 01:35 and the locked
                // tooltip. 0.8 seconds falls under the one-second threshold and enables the
                // button.
                TimeSpan timeRemainToAccessRaitingAsyncPVP = Helper.getTimeRemainToAccessRaitingAsyncPvp(_session, false);
                if (timeRemainToAccessRaitingAsyncPVP <= _smallestTimeForCompareAccessRatingPvpBattle) // if no timer remains, means that timer finished and can access application for PVP battle
                {
                    _startButton.ToolTip.TextId = "AS_StartBattlePVPTip";
                    _startButton.Enabled = true;
                    _startButton.TextId = "AS_StartBattleButton";
                }
                else
                {
                    _startButton.ToolTip.TextId = "AS_StartBattlePVPTip_Locked";
                    _startButton.ToolTip.Format(TimeFormat.round(timeRemainToAccessRaitingAsyncPVP));
                    _startButton.TextId = "AS_WaitForBattleButton";
                    // Only the Minutes and Seconds components of the TimeSpan are formatted; hours
                    // and days are not part of the text.
                    _startButton.Format(timeRemainToAccessRaitingAsyncPVP.Minutes.ToString("D2")      //"mm:ss"
                                      + ":" + timeRemainToAccessRaitingAsyncPVP.Seconds.ToString("D2"));
                }
            }
        }


        /// <summary>
        /// Counts _updateStartButtonRemainTime down by theDelta. Once it falls below Epsilon, the
        /// timer resets to half a second and the button is refreshed, so a long frame still
        /// triggers only one refresh.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            _searchTimer += theDelta;
            _updateStartButtonRemainTime -= theDelta;


            if (_updateStartButtonRemainTime < float.Epsilon)
            {
                _updateStartButtonRemainTime = _deltaUpdateStartButtonstate;
                updateGUIState();
            }
        }

        /// <summary>
        /// Base handling runs first. Every click then ends in updateGUIState, including clicks that
        /// match no branch, except when the license minishop opens and the method returns early.
        /// </summary>
        public override void OnButtonEvent (ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtn2")
                {
                    Close();
                }
                else if (theButton == _startButton)
                {
                    GotoManager.instance.onClickStartDuel();
                    _tryStartBattle();
                }
                else if (theButton.Name == "licBtn")
                {
                    // Without the army-inspector license the minishop opens and the method
                    // returns. With the license, nothing happens here beyond the GUI refresh.
                    bool pLicIsAvailable = _session.playerData.checkLicense(GlobalImpactsIds.GlobalLicenseArmyInspector);
                    if (!pLicIsAvailable)
                    {
                        LicenseMinishopForm.show(GlobalImpactsIds.GlobalLicenseArmyInspector);
                        return;
                    }
                }
                else if(_fillMyArmyButton == theButton)
                {
                    // Uses the location form's army-manager handler when a location with a form
                    // exists; otherwise it opens ArmyManagerForm directly on the army tab.
                    if (Location.instance != null && Location.instance.form != null)
                    {
                        Location.instance.form.onArmyManagerButtonClick();
                    }
                    else
                    {
                        ArmyManagerForm.Show(ArmyManagerForm.ArmyType.Army);
                    }
                }

                updateGUIState();
            }
        }   

        /// <summary>
        /// Resets _searchTimer and sends the start request with uint.MaxValue and an Unknown
        /// subchallenge index. A failure comes back through startBattleFailed to
        /// onStartBattleFailed.
        /// </summary>
        void _tryStartBattle()
        {
            if (_session == null)  return;
            _searchTimer = 0;
            
            _session.sendStartBattleWithPlayer(uint.MaxValue, ClanPvPChallenge.Subchallenge.IndexNumber.Unknown);
        }

        string _delabelizate(string tag, params object[] list)
        {
            return TextManager.Singleton.ParseAndFormat(tag, list);
        }

        /// <summary>
        /// Static, so other code can close the form. It clears tryRejoinToPvPPool, then passes the
        /// current _form to the manager for deactivation.
        /// </summary>
        internal static void Close()
        {
            LogicSession session = GameCore.getSession();
            if (session != null) session.tryRejoinToPvPPool = false;
            Manager.Singleton.DeactivateForm(_form);
        }

        /// <summary>
        /// Clearing the static instance makes the next Show activate a fresh form. The handlers
        /// added in OnActivate are unsubscribed here.
        /// </summary>
        public override void OnDeactivate()
        {
            _form = null;
            _session.startBattleFailed -= onStartBattleFailed;
            _session.heroDescUpdated -= _onUpdateHeroDescription;
            base.OnDeactivate();
        }

        /// <summary>
        /// Hero updates refresh with bFirst false, so the rating table is not requested again.
        /// </summary>
        void _onUpdateHeroDescription()
        {
            _updateData(false);
        }

        // This form is in a single example form, so I write simpler code to find his form...
        internal static void updateGuiState()
        {
            // Does nothing when no instance is live.
            if(_form!= null)
                _form.updateGUIState();
        }

         /// <summary>
         /// After a failed start the button is re-evaluated at once instead of waiting for the next
         /// half-second tick.
         /// </summary>
         public void onStartBattleFailed(BattleStartErrorCodes errorCode)
        {
            updateGUIState();
        }

        /// <summary>
        /// Stats, images and tooltips are filled only when the hero has pvpHeroInfo; the army slots
        /// are rebuilt either way.
        /// </summary>
        public void update(bool bFirst)
        {
            LogicSession session = GameCore.getSession();
            HeroDescription myInfo = null;
            if( session != null &&
                session.playerData != null &&
                session.playerData.description != null )
                myInfo = session.playerData.description;

            if(myInfo != null && myInfo.pvpHeroInfo != null)
            {
                // Legion comes from the Elo rating and title from rated wins. Both are indexes,
                // used below for the image frame, the texture name and the tooltip choice.
                int legion = session.ratingsManagerData.getLegion(myInfo.pvpHeroInfo.eloRating);
                int title = session.ratingsManagerData.getTitle(myInfo.pvpHeroInfo.winsRPvp);

                Common.HeroContext context = new Common.HeroContext(myInfo); //чтобы подсказка правильно обрабатывала аргументы

                _myWinsCountText.Format(myInfo.pvpHeroInfo.winsRPvp);
                _myLosesCountText.Format(myInfo.pvpHeroInfo.losesRPvp);                

                _myRatingText.Context = context;
                _myRatingText.InvalidateText();
                _myRatingTooltip.ToolTip.Context = context;

                _myLegionImage.ImageFrame = (uint)legion;
                // Example: title 2 loads textures/interface/army_selector/tit_2.
                _myTitleImage.ImageId = "textures/interface/army_selector/tit_" + title;

                // The top tooltip is chosen when no higher threshold exists. Example: title 4 with
                // five entries in titleWinCounts gives the top-title text. Legions follow the same
                // rule with legionRatingNeed.
                if (title + 1 >= session.ratingsManagerData.titleWinCounts.Count)
                    _hintPvPTitleTooltip.ToolTip.TextId = "AS_PvPTitleTopTooltip";
                else
                    _hintPvPTitleTooltip.ToolTip.TextId = "AS_PvPTitleTooltip";

                if (legion + 1 >= session.ratingsManagerData.legionRatingNeed.Count)
                    _hintLegionTooltip.ToolTip.TextId = "AS_WinsLeftUntilTopLegionTooltip";
                else
                    _hintLegionTooltip.ToolTip.TextId = "AS_WinsLeftUntilNextLegionPredictionTooltip";

                if (bFirst)
                    _updateRatingTable();
            }
            _updateArmySlots();
        }

        /// <summary>
        /// Resolves tooltip placeholders by name. theResult is set true only for the names handled
        /// here; it stays untouched for unknown names or when any link of the session chain is
        /// null.
        /// </summary>
        public static void OnContextParam( string theName, ref string theValue, ref bool theResult )
        {
            LogicSession session = GameCore.getSession();
            if (session != null &&
                session.playerData != null &&
                session.playerData.description != null &&
                session.playerData.description.pvpHeroInfo != null)
            {
                SharedTypes.PvpHeroInfo pvpHeroInfo = session.playerData.description.pvpHeroInfo;

                switch (theName)
                {
                    case "my_title":
                        // The text key is built from the title index, e.g. AS_PvP_Title_3.
                        theValue = TextManager.Singleton.GetText("AS_PvP_Title_"+session.ratingsManagerData.getTitle(pvpHeroInfo.winsRPvp));
                        theResult = true;
                        break;
                    case "my_legion":
                        theValue = TextManager.Singleton.GetText("AS_PvP_Legion_" + session.ratingsManagerData.getLegion(pvpHeroInfo.eloRating));
                        theResult = true;
                        break;
                    case "my_legion_money_bonus":
                        int legion = session.ratingsManagerData.getLegion(pvpHeroInfo.eloRating);
                        float moneyBonusCoeff = session.baseCoefficients.getLegionBonusGoldCoeff(legion);
                        // Example: a coefficient of 0.15 is multiplied to 15 and shown as "15%".
                        theValue = string.Format("{0}%", System.Convert.ToInt32(moneyBonusCoeff * 100));
                        theResult = true;
                        break;

                    case "wins_left_until_next_title":
                        uint nextWinCount = _getWinsCountUntilNextTitle(session.ratingsManagerData.getTitle(pvpHeroInfo.winsRPvp));
                        // Example: a next threshold of 50 with 42 wins gives 8. When wins already
                        // reach the threshold, the value falls back to "1".
                        if (nextWinCount > pvpHeroInfo.winsRPvp)
                            theValue = (nextWinCount - pvpHeroInfo.winsRPvp).ToString();
                        else
                            theValue = "1";
                        theResult = true;
                        break;
                    case "wins_until_next_title":
                        uint nextTitleWinCount = _getWinsCountUntilNextTitle(session.ratingsManagerData.getTitle(pvpHeroInfo.winsRPvp));
                        theValue = nextTitleWinCount.ToString();
                        theResult = true;
                        break;
                    case "wins_until_max_title":
                        List<uint> m = session.ratingsManagerData.titleWinCounts;
                        // Reads the last entry of titleWinCounts, which is the threshold of the
                        // final title.
                        theValue = m[m.Count - 1].ToString();
                        theResult = true;
                        break;
                    case "eloRatingNextLegion":
                        double eloForNextLegion = session.ratingsManagerData.getEloForNextLegion(pvpHeroInfo.eloRating);
                        // Convert.ToUInt32 rounds the double to the nearest integer, e.g. 1499.6
                        // becomes 1500.
                        theValue = System.Convert.ToUInt32(eloForNextLegion).ToString();
                        theResult = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the panel from scratch on each call with five UnitInfoWidgets placed 61 units
        /// apart horizontally. An empty slot is passed as creature uint.MaxValue with count 0.
        /// </summary>
        private void _updateArmySlots()
        {
            HeroDescription myInfo = null;
            LogicSession session = GameCore.getSession();
            if (session != null && session.playerData != null && session.playerData.description != null)
                myInfo = session.playerData.description;

            if (myInfo == null || _myArmyPanel == null)
                return;

            _myArmyPanel.RemoveAllChilds();

            for(int i = 0; i < 5; i++)
            {
                StackDescription slot = myInfo.activeArmyDescription.stacks[i];

                UnitInfoWidget akniWidget = new UnitInfoWidget(UnitInfoWidget.SizeType.Medium);
                akniWidget.Position = new Geom2d.Vector(i * 61, 0);
                akniWidget.initStoreItem(
                    slot != null ? slot.creature_id : uint.MaxValue,
                    (int)(slot != null ? slot.count : 0),
                    true, true, true, true);
                _myArmyPanel.AddChild(akniWidget);
            }
        }

        /// <summary>
        /// Requests the PvP top asynchronously and ignores the status argument. The callback
        /// removes entries with a NaN rating from both lists before filling the table.
        /// </summary>
        private void _updateRatingTable()
        {
            LogicSession session = GameCore.getSession();
            if (session == null)
                return;
            session.serverLocation.getPvpTop(
                (PvpTopHeroes result, int status) =>
                {
                    result.topHeroes.RemoveAll(entry => Double.IsNaN(entry.rating));
                    result.ratingTopValues.RemoveAll(entry => Double.IsNaN(entry.rating));
                    _fillRatingTable(result);
                }
            );
        }

        /// <summary>
        /// Builds the entries in a fixed order: the player, then friends other than the player,
        /// then top heroes who are neither the player nor a friend, so no hero appears twice.
        /// mainGroupSize takes the filtered top-list count and groups takes the rating tiers. After
        /// a forced refresh the table scrolls to the player.
        /// </summary>
        private void _fillRatingTable(PvpTopHeroes pvpTop100)
        {
            if (pvpTop100 == null)
                return;

            LogicSession session = GameCore.getSession();
            if (session == null)
                return;

            HeroDescription myInfo = session.playerData.description;

            var friends = GameCore.getFriendsBarCache().getAllFriends();

            _ratingTable.mainGroupSize = (uint)pvpTop100.topHeroes.Count;
            _ratingTable.groups = pvpTop100.ratingTopValues;
            _ratingTable.entries = new List<PvpTopHeroEntry>();
            _ratingTable.entries.Add(new PvpTopHeroEntry(myInfo.heroId, myInfo.name, myInfo.clanChevron, myInfo.pvpHeroInfo.eloRating));
            foreach (var friend in friends.Values)
            {
                if (friend.heroId != myInfo.heroId)
                    _ratingTable.entries.Add(new PvpTopHeroEntry(friend.heroId.value, friend.name, friend.clanChevron, friend.eloRating));
            }
            foreach (var topHero in pvpTop100.topHeroes)
            {
                if (topHero.heroId != myInfo.heroId && !friends.ContainsKey(new ObjectId(topHero.heroId)))
                    _ratingTable.entries.Add(topHero);
            }
            _ratingTable.UpdateData(UpdateOptions.Force);
            _ratingTable.UpdateState(UpdateOptions.Force);
            _ratingTable.ScrollToPlayer(myInfo.heroId);
        }

		/// <summary>
		/// Returns the win threshold of the title after currentTitle, or uint.MaxValue when the
		/// list is null or has no next entry. Example: thresholds [0,10,30] with title 1 give 30,
		/// and title 2 gives uint.MaxValue.
		/// </summary>
		private static uint _getWinsCountUntilNextTitle(int currentTitle)
		{
		    uint nextWins = uint.MaxValue;
			List<uint> titleWinCounts = GameCore.getSession().ratingsManagerData.titleWinCounts;
		    if (titleWinCounts != null && (currentTitle + 1) < titleWinCounts.Count)
		        nextWins = titleWinCounts[currentTitle + 1];
		    return nextWins;
		}
	}
}
