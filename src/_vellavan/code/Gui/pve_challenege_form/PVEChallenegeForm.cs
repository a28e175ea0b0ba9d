/*
 * Shows the PvE challenge for the army currently selected in ArmyInfoForm. On activation it finds
 * that army's challenge in the session, fills the three award slots and the title with the level
 * range, and builds the rating table. Table data starts from the friends cache. Friend ids go to
 * the server in batches, and each reply reaches FriendsCallback, which asks for the next batch
 * until every friend has been requested. The player's own record, friends in the level range and
 * the ladder top are then merged. The start button forwards a click to ArmyInfoForm and closes
 * this form.
 */
using System;
using System.Collections.Generic;
using Common;
using Geom2d;
using AI;
using ZENRAVIA.Server.Times;
using Loot;
using Protocol;
using SharedTypes;
using UnityEngine;
using System.Linq;
using Logic;

namespace Gui
{
    public class PVEChallenegeForm : Form
    {
        #region xml code

        public new const string TypeName = "PVEChallenegeForm";

        [BindWidget("pve_rating_table")]
        private PVERatingTableWidget _ratingTable;
        
        [BindWidget("title")]
        private RichTextWidget _title;

        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeFormBtn;

        [BindWidget("startBtn")]
        private ButtonWidget _btnStartBattle;
        [BindWidget("bronzeAward")] 
        private readonly ClanChallengeAwardWidget _bronzeAward;
        [BindWidget("silverAward")]
        private readonly ClanChallengeAwardWidget _silverAward;
        [BindWidget("goldAward")]
        private readonly ClanChallengeAwardWidget _goldAward;
        #endregion xml code

        /// <summary>
        /// Holds the cached friend map. _updateRatingTable sets it to null so the next fill reads
        /// the friends cache again.
        /// </summary>
        private Dictionary<ObjectId, SimpleHeroDescription> _friends;
        /// <summary>
        /// Collects server records across all friend batches. It is null until the first callback
        /// arrives.
        /// </summary>
        private List<PveChallengeLadderRecord> _friendsRecords;

        /// <summary>
        /// The session is read once, when the form is constructed.
        /// </summary>
        private LogicSession _session = GameCore.getSession();

        const int FRIEND_LIMIT = 30;
        
        /// <summary>
        /// The start index of the next friend batch, which is set back to 0 once it passes the
        /// friend count.
        /// </summary>
        private int _friendIndex = 0;

        private PveChallenge _challenge = null;

        public PVEChallenegeForm()
        {
            if (GetType() == typeof(PVEChallenegeForm))
                Reset();
        }

        static PVEChallenegeForm _form = null;
        public static PVEChallenegeForm Form
        {
            get { return _form; }
            private set { _form = value; }
        }
        /// <summary>
        /// Show toggles the form. When the form is already open, this call closes it and returns
        /// null.
        /// </summary>
        internal static PVEChallenegeForm Show()
        {
            if(_form == null) 
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as PVEChallenegeForm;
            }
            else
            {
                Close();
                return null;
            }
            return _form;
        }

        public override void OnDeactivate()
        {
            _form = null;
            base.OnDeactivate();
        }

        public override string GetTypeName() { return TypeName; }

		public override void OnActivate()
		{
			base.OnActivate();
			_init();
        }

        private void _init()
        {
            if (_session == null)
                return;
            updateData(true);
        }

        /// <summary>
        /// ArmyInfoForm.Form is dereferenced without a check, so that form must be open when this
        /// runs.
        /// </summary>
        public void updateData(bool bFirst)
        {
            _challenge =
                _session.pveChallenges.FirstOrDefault(c => c.armyId == ArmyInfoForm.Form.getArmyId());

            _updateAwards();
            _fillInfo(bFirst);
        }
        
        private void _updateAwards()
		{
			if (_challenge == null)
			{
				_setAward(_bronzeAward, null);
				_setAward(_silverAward, null);
				_setAward(_goldAward, null);
			}
			else
			{
				_setAward(_bronzeAward, _challenge.bronzeAward);
				_setAward(_silverAward, _challenge.silverAward);
				_setAward(_goldAward, _challenge.goldAward);
			}
		}

		/// <summary>
		/// Only the first award description is used. When there is none, the slot receives the id
		/// 0xffffffff with a count of 0.
		/// </summary>
		private void _setAward(ClanChallengeAwardWidget itemSlot, IEnumerable<ClanPvPChallenge.Subchallenge.AwardDescription> award)
		{
			var a = award == null ? null : award.FirstOrDefault();
			if (a == null)
			{
				itemSlot.setBaseItemId(0xffffffff, 0);
			}
			else
			{
				itemSlot.setBaseItemId(a.itemId, a.count);
			}
		}
        
		private void _fillInfo(bool bFirst)
		{
			if (_challenge != null)
			{
				_title.Format(_challenge.minPlayerLevel, _challenge.maxPlayerLevel);
			}
            update(bFirst);
        }
        
        internal static void Close()
       {
            Manager.Singleton.DeactivateForm(_form);
        }

        /// <summary>
        /// The rating table is rebuilt only on the first call with a player description. The start
        /// button is enabled only when a session exists, no battle start is pending and the army is
        /// not empty.
        /// </summary>
        private void update(bool bFirst)
        {
            HeroDescription data = null;
            if (_session != null && _session.playerData != null && _session.playerData.description != null)
                data = _session.playerData.description;
            if (data != null && bFirst)
                _updateRatingTable();

            _btnStartBattle.Enabled = _session != null && !_session.waitingForStartBattle && !_session.isEmptyArmy();
        }
        
        private void _updateRatingTable()
        {
            // Returns early only when both the session and ArmyInfoForm.Form are missing.
            if (_session == null && ArmyInfoForm.Form == null)
            {
                return;
            }
            
            _friendsRecords = null;
			_friends = null;
            _fillFriendStats();
        }

        /// <summary>
        /// The range is inclusive: for 10 to 20, levels 10 and 20 pass and 21 fails. With no
        /// challenge, every friend fails.
        /// </summary>
        private bool _availableForLevel(uint lvl)
        {
            if (_challenge == null)
                return false;
            return lvl >= _challenge.minPlayerLevel && lvl <= _challenge.maxPlayerLevel;
        }

        private Dictionary<ObjectId, SimpleHeroDescription> _getFakeFriends()
        {
            ulong fakeId = 7056730;
            var result = new Dictionary<ObjectId, SimpleHeroDescription>();
            for (ulong i = 0; i < 20; i++)
            {
                result[new ObjectId(fakeId + i)] = new SimpleHeroDescription();
            }

            return result;
        }

        /// <summary>
        /// With 70 friends the batches are 0 to 29, 30 to 59 and 60 to 69. After the third reply
        /// the index is 90, which is at least 70, so the table is filled. With no friends the table
        /// is filled at once from the ladder. In the request branch, nothing is requested or filled
        /// while ArmyInfoForm.Form is null.
        /// </summary>
        private void _fillFriendStats()
        {
            if (_friends == null)
                _friends = GameCore.getFriendsBarCache().getAllFriends();

            if (_friends == null || _friends.Count < 1)
            {
                _fillRatingTable(_getLadder());
                return;
            }

            if (_friendIndex >= _friends.Count)
            {
                _friendIndex = 0;

                if (_session == null && ArmyInfoForm.Form == null)
                {
                    return;
                }
                _fillRatingTable(_getLadder());
            }
            else
            {
                if (_friends.Count > 0 && _friendIndex < _friends.Count && ArmyInfoForm.Form != null)
                {
                    // The batch size is FRIEND_LIMIT or whatever remains, whichever is smaller.
                    int count = (_friendIndex + FRIEND_LIMIT < _friends.Count)
                        ? FRIEND_LIMIT
                        : _friends.Count - _friendIndex;

                    // The key list is rebuilt from the same dictionary instance on each batch, so
                    // successive ranges cover successive ids.
                    GameCore.getSession().serverLocation.getPveLadderRecordsByCharacterIds(
                        ArmyInfoForm.Form.getArmyId(),
                        
                        _friends.Select(pair => pair.Key.value).ToList().GetRange(
                            _friendIndex, 
                            count),
                        
                        new RAILocation.getPveLadderRecordsByCharacterIdsCallbackFunc(FriendsCallback)
                    );

                    // The index advances by the full limit even after a shorter final batch.
                    // Reaching or passing the count triggers the final fill.
                    _friendIndex += FRIEND_LIMIT;
                }
            }
        }

        /// <summary>
        /// Returns null when there is no challenge or no ladder is stored under the challenge id.
        /// </summary>
        private PveChallengeLadder _getLadder()
        {
            PveChallengeLadder pveTop100 = null;
            if (_challenge != null && _session.pveLadders != null)
                _session.pveLadders.TryGetValue(_challenge._id, out pveTop100);
            return pveTop100;
        }

        /// <summary>
        /// A null ladder becomes an empty one, so mainGroupSize is 0 and only the player and
        /// friends appear.
        /// </summary>
        private void _fillRatingTable(PveChallengeLadder pveTop100)
        {
            if (pveTop100 == null)
                pveTop100 = new PveChallengeLadder();
            
            var session = GameCore.getSession();

            if (session == null)
                return;

            var heroDescription = session.playerData.description;

            PveChallengeStat stats = null;
            
            if (ArmyInfoForm.Form != null)
            {
                stats = heroDescription.listPveChallengesStat.findData(ArmyInfoForm.Form.getArmyId());
            }

            if (stats == null)
            {
                stats = new PveChallengeStat();
            }

            _ratingTable.mainGroupSize = (uint) pveTop100.top.Count;
            // The player's own record always comes first. It is built from the player's own stats,
            // or from empty stats when none are found.
            _ratingTable.entries = new List<PveChallengeLadderRecord>
            {
                new PveChallengeLadderRecord()
                {
                    heroId = heroDescription.heroId,
                    heroLevel = heroDescription.level,
                    heroName = heroDescription.name,
                    maxWavesDefeated = (int) stats.maxWinWave,
                    numWavesDefeated = (int) stats.numWinWaves,
                    time = stats.lastWinTime
                }
            };

            if (_friends != null)
			{
                foreach (var friend in _friends.Values.Where(f => _availableForLevel((uint)f.level)))
                {
                    if (friend.heroId != heroDescription.heroId)
                    {
                        // A friend with no fetched record gets an empty record, so its wave counts
                        // and time come from a new PveChallengeLadderRecord.
                        var record = _friendsRecords.Find(r => r.heroId == friend.heroId.value) ?? new PveChallengeLadderRecord();
                        
                        _ratingTable.entries.Add(new PveChallengeLadderRecord()
                            {
                                heroId = friend.heroId.value,
                                heroLevel = friend.level,
                                heroName = friend.name,
                                maxWavesDefeated = record.maxWavesDefeated,
                                numWavesDefeated = record.numWavesDefeated,
                                time = record.time,
                            }
                        );
                    }
                }
            }

            foreach (var data in pveTop100.top)
            {
                if (data.heroId != heroDescription.heroId)
                {
					// Friends and the player are skipped here because they were already added
					// above, so no hero appears twice.
					if (_friends == null || !_friends.ContainsKey(new ObjectId(data.heroId)))
						_ratingTable.entries.Add(data);
                }
            }

            // PVERatingTableWidget.OnUpdateData sorts this list again by its own rule, and that
            // rule decides the displayed order.
            _ratingTable.entries = _ratingTable.entries
                .OrderBy(e => e.maxWavesDefeated)
                .ThenBy(e => e.numWavesDefeated)
                .ThenByDescending(e => e.time)
                .ToList();
            _ratingTable.UpdateData(Widget.UpdateOptions.Force);
            _ratingTable.UpdateState(Widget.UpdateOptions.Force);
            // Scrolling runs after the forced update, so the player's row already exists.
            _ratingTable.ScrollToPlayer(heroDescription.heroId);
		}

		private void FriendsCallback(List<PveChallengeLadderRecord> result, int status)
		{
			if (_friendsRecords == null)
				_friendsRecords = new List<PveChallengeLadderRecord>();
			// Appends the batch and calls _fillFriendStats again, which either requests the next
			// batch or fills the table.
			_friendsRecords.AddRange(result);
			_fillFriendStats();
		}

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton,theEvent,theParam);

			if(theEvent == ButtonEvent.Click)
			{
                if (theButton == _closeFormBtn)
                {
                    Close();
                }
                else if(theButton == _btnStartBattle)
                {
                    // Without ArmyInfoForm the start button does nothing. Otherwise the click is
                    // passed to that form's start button and this form closes.
                    if (ArmyInfoForm.Form != null)
                    {
						ArmyInfoForm.Form.OnButtonEvent(ArmyInfoForm.Form.getStartBattleButton(), ButtonEvent.Click, null);
						Close();
					}
                }
				
            }
        }
    }
}
