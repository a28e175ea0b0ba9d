/*
 * Shows one subchallenge card of the clan PvP challenge: the minimum rating, a localized
 * description, three award slots, an action button and a status line. Setting subchallenge
 * requests a data update. OnUpdateData first looks up the clan's progress for this subchallenge,
 * then derives a display state from that progress and from whether the last challenge has ended;
 * the button and the status text follow that state. While the start button is visible, OnUpdate
 * enables it only once the rating cooldown has run out. A start click checks the entry conditions
 * and either starts the battle or shows a message explaining why it cannot.
 */
using System.Collections.Generic;
using System.Linq;
using Clans;
using SharedTypes;
using Common;
using Logic;

namespace Gui
{
    public sealed class ClanSubchallengeWidget : CustomWidget
    {
		public const string TypeName = "ClanSubchallengeWidget";

        #region Variables
        private ClanPvPChallenge.Subchallenge _subchallenge;

        /// <summary>
        /// The clan's progress on this subchallenge. It is null when there is no subchallenge, no
        /// clan or no progress, or when the progress belongs to a challenge other than
        /// lastChallenge.
        /// </summary>
        private ClanDescription.ChallengeProgress.Subchallenge _progress;

        /// <summary>
        /// Language used to pick the description, read when the widget is attached.
        /// </summary>
        private string _playerLanguage;

        [BindWidget("minPlayerRating")]
        private readonly RichTextWidget _minPlayerRating = null;

        [BindWidget("description")]
        private readonly RichTextWidget _description = null;

        [BindWidget("bronzeAward")]
        private readonly ClanChallengeAwardWidget _bronzeAward = null;

        [BindWidget("silverAward")]
        private readonly ClanChallengeAwardWidget _silverAward = null;

        [BindWidget("goldAward")]
        private readonly ClanChallengeAwardWidget _goldAward = null;

        [BindWidget("btnStartChallenge")]
        private readonly ButtonExWidget _btnStartChallenge = null;

        [BindWidget("btnShowResult")]
        private readonly ButtonExWidget _btnShowResult = null;

        [BindWidget("btnDisabled")]
        private readonly ButtonExWidget _btnDisabled = null;

        [BindWidget("status")]
        private readonly RichTextWidget _status = null;
        #endregion

		#region Properties
        public ClanPvPChallenge.Subchallenge subchallenge
        {
            get { return _subchallenge; }
            set
            {
                _subchallenge = value;
                InvalidateData();
            }
        }

        enum State
        {
            Locked,
            Available,
            ShowResults,
            DidNotParticipate
        }

        /// <summary>
        /// Recomputed on every read. No progress means Locked. A server Locked becomes
        /// DidNotParticipate once the challenge has ended. Available becomes ShowResults after the
        /// end if countAllWins is nonzero, DidNotParticipate if it is zero, and stays Available
        /// while the challenge runs. Finished is always ShowResults, and any other value falls back
        /// to Locked.
        /// </summary>
        private State _currentState
        {
            get
            {
                State currentState = State.Locked;
                if (_progress == null)
                    return currentState;

                switch (_progress.state)
                {
                    case ClanDescription.ChallengeProgress.Subchallenge.State.Locked:
                        currentState = ClanChallengeWidget.challengeEnded(ClanChallengeWidget.lastChallenge) ? State.DidNotParticipate : State.Locked;
                        break;

                    case ClanDescription.ChallengeProgress.Subchallenge.State.Available:
                        if (ClanChallengeWidget.challengeEnded(ClanChallengeWidget.lastChallenge))
                            currentState = _progress.countAllWins() == 0 ? State.DidNotParticipate : State.ShowResults;
                        else
                            currentState = State.Available;
                        break;

                    case ClanDescription.ChallengeProgress.Subchallenge.State.Finished:
                        currentState = State.ShowResults;
                        break;

                    default:
                        break;
                }

                return currentState;
            }
        }
		#endregion
        #region Widget's members

        public ClanSubchallengeWidget()
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            // Captures the player's language for the description lookup and hooks up the two
            // action buttons.
            _playerLanguage = GameCore.getSession().playerData.description.defaultLanguage;

            _btnStartChallenge.Listener += _btnStartChallengeClick;
            _btnShowResult.Listener += _btnShowResultClick;
        }

        /// <summary>
        /// On click, gathers the last challenge, this card's index (Unknown without a subchallenge)
        /// and the clan level derived from clan points, then asks ClanChallengeHelper whether the
        /// player may start. If allowed, it sends a start request with the challenge id
        /// (uint.MaxValue when there is none) and the index. Otherwise the failure reason is mapped
        /// to a message key plus arguments such as the unit's localized name or the required
        /// leadership, and shown in a challenge message form.
        /// </summary>
        private void _btnStartChallengeClick(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                uint unitId;
                TryJoinPvPPoolResult.JoinPoolResult result;
                var lastChallenge = ClanChallengeWidget.lastChallenge;
                var badge = subchallenge == null ? ClanPvPChallenge.Subchallenge.IndexNumber.Unknown : subchallenge.currIndex;
                uint clanLevel = 0;

                if (GameCore.getSession() != null)
                    clanLevel = GameCore.getSession().baseCoefficients.clanLevelTable.getLevelByPoints(GameCore.getSession().playerData.clanDescription.points);

                uint leadership;

                if (ClanChallengeHelper.checkConditionStartSubchallenge(lastChallenge, badge, GameCore.getSession().playerData.description, clanLevel, out result, out unitId, out leadership))
                {
                    GameCore.getSession().sendStartBattleWithPlayer(lastChallenge == null ? uint.MaxValue : lastChallenge._id, badge);
                }
                else
                {
                    // The unit name is looked up through a text key built from the unit id
                    // returned by the check.
                    var unitName = TextManager.Singleton.GetText(string.Format("army_unit_{0}_name", unitId.ToString()));
                    object[] mess = null;

                    switch (result)
                    {
                        case TryJoinPvPPoolResult.JoinPoolResult.RatingLessAllowable:
                            mess = new object[] { "CCMF_RatingLessAllowable" };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.FoundNotAvailableUnits:
                            mess = new object[] { "CCMF_FoundNotAvailableUnits", unitName };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.NotFoundNecessaryUnits:
                            mess = new object[] { "CCMF_NotFoundNecessaryUnits", unitName };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.InsufficientLeadershipPercent:
                            mess = new object[] { "CCMF_InsufficientLeadershipPercent", unitName, leadership };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.RatingAboveAllowable:
                            mess = new object[] { "CCMF_RatingAboveAllowable" };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.ClanLevelLessAllowable:
                            mess = new object[] { "CCMF_ClanLevelLessAllowable" };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.ClanLevelAboveAllowable:
                            mess = new object[] { "CCMF_ClanLevelAboveAllowable" };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelLessAllowable:
                            mess = new object[] { "CCMF_PlayerLevelLessAllowable" };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelAboveAllowable:
                            mess = new object[] { "CCMF_PlayerLevelAboveAllowable" };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.InsufficientStack:
                            mess = new object[] { "CCMF_InsufficientStack", unitName, leadership };
                            break;
                        case TryJoinPvPPoolResult.JoinPoolResult.InsufficientUnitLevel:
                            // The required upgrade level is searched for first among the necessary
                            // units, then among the available ones, and shows "N/A" when neither
                            // list has the unit.
                            var unit = subchallenge.necessaryUnits == null ? null : subchallenge.necessaryUnits.FirstOrDefault(x => x.unitId == unitId);
                            if (unit == null)
                                unit = subchallenge.availableUnits == null ? null : subchallenge.availableUnits.FirstOrDefault(x => x.unitId == unitId);
                            mess = new object[] { "CCMF_InsufficientUnitLevel", unitName, unit == null ? "N/A" : unit.minUpgradeLevel.ToString() };
                            break;

                        default:
                            UnityEngine.Debug.LogWarning("POOL RESULT::: " + result);
                            break;
                    }

                    // mess is null only in the default case, which logs a warning and shows no
                    // dialog.
                    if (mess != null)
                    {
                        ClanChallengeMessageForm msgBox = ClanChallengeMessageForm.show();
                        msgBox.setMessage(mess);
                    }
                }
            }
        }

        private void _btnShowResultClick(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
                ClanSubchallengeResultsForm.show(_progress == null ? null : _progress.playerWins);
        }

        /// <summary>
        /// Runs on every update while the start button is visible. With one second or more of
        /// rating cooldown left, the button is disabled and its tooltip shows the rounded remaining
        /// time. Otherwise the button is enabled, and the tooltip is cleared only if it still has
        /// text, so it is not reformatted each frame.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_btnStartChallenge.Visible)
            {
                var remainTimeRaiting = Helper.getTimeRemainToAccessRaitingAsyncPvp(GameCore.getSession(), false);

                if (remainTimeRaiting.TotalSeconds >= 1)
                {
                    _btnStartChallenge.Enabled = false;
                    _btnStartChallenge.ToolTip.TextId = "AS_StartBattlePVPTip_Locked";
					_btnStartChallenge.ToolTip.Format(Common.TimeFormat.round( remainTimeRaiting ));
                }
                else
                {
                    _btnStartChallenge.Enabled = true;
                    if( !string.IsNullOrEmpty( _btnStartChallenge.ToolTip.TextId ) )
                    {
                        _btnStartChallenge.ToolTip.TextId = string.Empty;
                        _btnStartChallenge.ToolTip.Format();
                    }
                }
            }
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            // Progress is refreshed first because the button and status both read _currentState,
            // which depends on it.
            _refreshProgress();

            if (subchallenge == null)
            {
                _minPlayerRating.Format("N/A");
            }
            else
            {
                // The rating uses the bad color when the player's Elo is below the subchallenge's
                // minimum and the good color otherwise, and it follows the legion icon for that
                // minimum. Without a session the label is left unchanged.
                string ratingColor = TextManager.Singleton.ParseAndFormat("CCW_RatingGoodColor");

                LogicSession session = GameCore.getSession();
                if (session != null)
                {
                    if (session.playerData.description.pvpHeroInfo.eloRating < subchallenge.eloRating)
                        ratingColor = TextManager.Singleton.ParseAndFormat("CCW_RatingBadColor");

                    _minPlayerRating.Format(TextManager.Singleton.ParseAndFormat("CCW_RatingIcon", session.ratingsManagerData.getLegion(subchallenge.eloRating)),
                        ratingColor + subchallenge.eloRating.ToString());
                }
            }
            _updateDescription();
            _updateAwards();
            _updateButton();
            _updateStatus();
        }

        private void _refreshProgress()
        {
            if (subchallenge == null)
                _progress = null;
            else
            {
                ClanDescription clan = GameCore.getSession().playerData.clanDescription;
                ClanDescription.ChallengeProgress challenge = clan == null ? null : clan.challengeProgress;
                // Progress counts only when it belongs to ClanChallengeWidget.lastChallenge;
                // otherwise the card behaves as Locked.
                _progress = challenge == null || challenge.id != ClanChallengeWidget.lastChallenge._id ? null : challenge.getSubchallenge(subchallenge.currIndex);
            }
        }

        private void _updateDescription()
        {
            // Picks the description whose language matches the player's, or "N/A" when none
            // matches or there is no subchallenge.
            var description = subchallenge == null || subchallenge.descriptions == null ? null : subchallenge.descriptions.Find(desc => desc.language == _playerLanguage);
            _description.Format(description == null ? "N/A" : description.description);
        }

        private void _updateAwards()
        {
            if (subchallenge == null)
            {
                _setAward(_bronzeAward, null);
                _setAward(_silverAward, null);
                _setAward(_goldAward, null);
            }
            else
            {
                _setAward(_bronzeAward, subchallenge.bronzeAward);
                _setAward(_silverAward, subchallenge.silverAward);
                _setAward(_goldAward, subchallenge.goldAward);
            }
        }

        /// <summary>
        /// Only the first award entry is shown. With no entry, the slot gets uint.MaxValue and a
        /// count of 0.
        /// </summary>
        private void _setAward(ClanChallengeAwardWidget itemSlot, IEnumerable<ClanPvPChallenge.Subchallenge.AwardDescription> award)
        {
            var planedAward = award == null ? null : award.FirstOrDefault();

            if (planedAward == null)
            {
                itemSlot.setBaseItemId(uint.MaxValue, 0);
            }
            else
            {
                itemSlot.setBaseItemId(planedAward.itemId, planedAward.count);
            }
        }

        private void _updateButton()
        {
            // All three buttons are hidden first so that exactly one is visible for each state.
            // Locked and DidNotParticipate share the disabled button with different text.
            _btnStartChallenge.Visible = false;
            _btnShowResult.Visible = false;
            _btnDisabled.Visible = false;

            switch (_currentState)
            {
                case State.Available:
                    _btnStartChallenge.Visible = true;
                    break;

                case State.ShowResults:
                    _btnShowResult.Visible = true;
                    break;

                case State.Locked:
                    _btnDisabled.Text = TextManager.Singleton.ParseAndFormat("CCW_Unavailable");
                    _btnDisabled.Visible = true;
                    break;

                case State.DidNotParticipate:
                    _btnDisabled.Text = TextManager.Singleton.ParseAndFormat("CCW_DidNotParticipate");
                    _btnDisabled.Visible = true;
                    break;
            }
        }

        private void _updateStatus()
        {
            switch (_currentState)
            {
                case State.Available:
                    // Shows the wins so far against the subchallenge's win target.
                    _status.Format("CCW_StatusWins", _progress == null ? (ushort)0 : _progress.countAllWins(), subchallenge.win);
                    break;

                case State.ShowResults:
                    _status.Format("CCW_StatusDone");
                    break;

                // Both waiting states show the same text.
                case State.Locked:
                case State.DidNotParticipate:
                    _status.Format("CCW_StatusWait");
                    break;
            }
        }
		#endregion
	}
}
