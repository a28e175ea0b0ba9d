/*
 * Holds a clan's stored record and its nested member, challenge-progress and permission types. The
 * data types carry MongoDB BSON attributes and serialize methods for the binary saver.
 * ClanDescription answers role questions (leader, officer, soldier, membership) by checking
 * leaderHeroId first and the members list second. ClanPermission turns the role found that way
 * into a bitmask and tests a ClanAction flag against it. ChallengeProgress is built from a
 * ClanPvPChallenge by create, and its subchallenges move from Locked to Available through
 * activateNextSubchallenge. Win records for each hero collect in a Subchallenge's playerWins list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using SharedTypes;

namespace SharedTypes
{
    /// <summary>
    /// BsonIgnoreExtraElements lets a stored document carry fields this class does not declare
    /// without failing deserialization. The Order value on each element fixes the element order
    /// when the class is written.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ClanDescription : IDataStruct
    {
        [BsonId]// избавит от ObjectId('4f3b453a9386da6971a63243')
        public ObjectId _id { get; set; }

        private ulong _clanId;
        [BsonElement("clanId", Order = 1)]
        public ulong clanId { get { return _clanId; } set { _clanId = value; } }

        private string _name;
        [BsonElement("name", Order = 2)]
        public string name { get { return _name; } set { _name = value; } }

        private string _chevron;
        [BsonElement("chevron", Order = 3)]
        public string chevron { get { return _chevron; } set { _chevron = value; } }

        /// <summary>
        /// The leader is identified by this field alone. isLeader, containsHero and ClanPermission
        /// check it before members, so a leader counts as part of the clan even when absent from
        /// members.
        /// </summary>
        private ulong _leaderHeroId;
        [BsonElement("leaderHeroId", Order = 4)]
        public ulong leaderHeroId { get { return _leaderHeroId; } set { _leaderHeroId = value; } }

        private int _leaderClientId;
        [BsonElement("leaderClientId", Order = 5)]
        public int leaderClientId { get { return _leaderClientId; } set { _leaderClientId = value; } }

        /// <summary>
        /// May be null, because neither constructor sets it. Every lookup method in this class
        /// checks for null before searching it.
        /// </summary>
        private List<ClanMember> _members;
        [BsonElement("members", Order = 6)]
        public List<ClanMember> members { get { return _members; } set { _members = value; } }

        private double _rating;
        [BsonElement("rating", Order = 7)]
        public double rating { get { return _rating; } set { _rating = value; } }

        private int _matchesCount;
        [BsonElement("matchesCount", Order = 8)]
        public int matchesCount { get { return _matchesCount; } set { _matchesCount = value; } }

        /// <summary>
        /// Starts true, and the parameterized constructor sets it to true again.
        /// </summary>
        private bool _alive = true;
        [BsonElement("alive", Order = 9)]
        public bool alive { get { return _alive; } set { _alive = value; } }

        private string _msgOfTheDay = String.Empty;
        [BsonElement("msgOfTheDay", Order = 10)]
        public string msgOfTheDay { get { return _msgOfTheDay; } set { _msgOfTheDay = value; } }

        private int _lastActivityTime;
        [BsonElement("lastActivityTime", Order = 11)]
        public int lastActivityTime { get { return _lastActivityTime; } set { _lastActivityTime = value; } }

        private long _points;
        [BsonElement("points", Order = 12)]
        public long points { get { return _points; } set { _points = value; } }

        /// <summary>
        /// A public field rather than a property. It may be null, and is passed as-is to
        /// ClanLicenseActivateData.auraIsActivated.
        /// </summary>
        [BsonElement("auraData", Order = 13)]
        public ClanLicenseActivateData auraData;

        /// <summary>
        /// Null after the parameterized constructor. getWinsCountForSubchallenge returns 0 while it
        /// is null.
        /// </summary>
        [BsonElement("challengeProgress", Order = 14)]
        public ChallengeProgress challengeProgress;

        private long _leaderPoints;
        [BsonElement("leaderPoints", Order = 15)]
        public long leaderPoints { get { return _leaderPoints; } set { _leaderPoints = value; } }
        public ClanDescription()
        {
        }
        /// <summary>
        /// Copies only name and chevron from the SimpleClanDescription. members, auraData, points
        /// and matchesCount keep their defaults (null or zero), so a new clan holds its leader only
        /// in leaderHeroId.
        /// </summary>
        public ClanDescription(ulong clanId, SimpleClanDescription clan, ulong leaderHeroId, int leaderClientId, double eloRating)
        {
            this.clanId = clanId;
            this.name = clan.name;
            this.chevron = clan.chevron;
            this.leaderHeroId = leaderHeroId;
            this.leaderClientId = leaderClientId;
            this.alive = true;
            this.msgOfTheDay = String.Empty;
            this.rating = eloRating;
            this.challengeProgress = null;
            this.leaderPoints = 0;
        }
        /// <summary>
        /// The saver gets the fields in the order of these Add calls, and _id is not passed to it.
        /// auraData, challengeProgress and leaderPoints come after points.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _clanId);
            saver.Add(ref _name);
            saver.Add(ref _chevron);
            saver.Add(ref _leaderHeroId);
            saver.Add(ref _leaderClientId);
            saver.Add(ref _members);
            saver.Add(ref _rating);
            saver.Add(ref _matchesCount);
            saver.Add(ref _alive);
            saver.Add(ref _msgOfTheDay);
            saver.Add(ref _lastActivityTime);
            saver.Add(ref _points);

            saver.Add(ref auraData);
            saver.Add(ref challengeProgress);
            saver.Add(ref _leaderPoints);
        }
        /// <summary>
        /// Looks only in members. A leader who is not also listed there as OFFICER gets false;
        /// isLeaderOrOfficer covers both cases.
        /// </summary>
        public bool isOfficer(ulong heroId)
        {
            return checkMemberType(heroId, ClanMember.MemberType.OFFICER);
        }
        /// <summary>
        /// NO_HERO never counts as leader, even when _leaderHeroId itself holds NO_HERO.
        /// </summary>
        public bool isLeader(ulong heroId)
        {
            return heroId != NetworkServiceConst.NO_HERO && heroId == this._leaderHeroId;
        }
        public bool isSolder(ulong heroId)
        {
            return checkMemberType(heroId, ClanMember.MemberType.SOLDIER);
        }
        /// <summary>
        /// Состоит ли <paramref name="heroId"/> в <see cref="ClanMember.MemberType.OFFICER"/> или является лидером
        /// </summary>
        /// <param name="heroId"></param>
        /// <returns></returns>
        public bool isLeaderOrOfficer(ulong heroId)
        {
            return isLeader(heroId) || isOfficer(heroId);
        }
        public bool auraIsActivated(int currTime)
        {
            return ClanLicenseActivateData.auraIsActivated(this.auraData, currTime);
        }
        /// <summary>
        /// Является ли <paramref name="heroId"/> ли указанным типом
        /// </summary>
        public bool checkMemberType(ulong heroId, ClanMember.MemberType type)
        {
            bool retval = false;
            // Returns false when members is null or heroId is NO_HERO. Null entries in the list
            // are skipped rather than dereferenced, and Find stops at the first entry matching
            // both hero and type.
            if (null != members && heroId != NetworkServiceConst.NO_HERO)
            {
                retval = (null != members.Find(delegate(ClanMember m)
                {
                    return ((null != m) && (heroId == m.heroId) && (type == m.memberType));
                }));
            }
            return retval;
        }
        /// <summary>
        /// Является ли <paramref name="heroId"/> ли указанным типом
        /// </summary>
        public bool checkMemberTypeOr(ulong heroId, ClanMember.MemberType type1, ClanMember.MemberType type2)
        {
            bool retval = false;
            if (null != members && heroId != NetworkServiceConst.NO_HERO)
            {
                // Works like checkMemberType but accepts either type. For example, passing OFFICER
                // and SOLDIER asks whether the hero is any listed member.
                retval = (null != members.Find(delegate(ClanMember m)
                {
                    return ((null != m) && (heroId == m.heroId) && (type1 == m.memberType || type2 == m.memberType));
                }));
            }
            return retval;
        }

        public bool containsHero(ulong heroId)
        {
            bool retval = false;
            // The leader check comes first, so a leader missing from members still counts. members
            // is searched only when it is non-null and non-empty.
            if (heroId != NetworkServiceConst.NO_HERO)
            {
                if (heroId == this.leaderHeroId)
                {
                    retval = true;
                }
                else if (null != this.members && this.members.Count > 0)
                {
                    retval = (null != this.members.Find(delegate(ClanMember m) { return heroId == m.heroId; }));
                }

            }
            return retval;
        }

        /// <summary>
        /// Найти essence героя по его id
        /// </summary>
        public ClanMember findMember(ulong heroId)
        {
            ClanMember member = null;
            if (heroId != NetworkServiceConst.NO_HERO)
            {
                if (null != this.members && this.members.Count > 0)
                {
                    // Returns the first member with this heroId. It returns null for NO_HERO, for
                    // a null or empty list, or when nothing matches.
                    member = this.members.Find(m => heroId == m.heroId);
                }
            }
            return member;
        }

        /// <summary>
        /// Проверка может ли <paramref name="heroId"/> выполнить <paramref name="actionType"/>.
        /// </summary>
        public bool checkPermission(ClanAction actionType, ulong heroId)
        {
            // Delegates with this clan as the description. The result is false for NO_HERO or for
            // a hero with no role in this clan.
            return ClanPermission.checkPermission(heroId, this, actionType);
        }
        /// <summary>
        /// Подсчитыать и вернуть количество выйгранных боёв для подзадания <paramref name="indexNumber"/> если задание найдено
        /// </summary>
        public int getWinsCountForSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
        {
            // Counts the entries in playerWins, one per hero, not the sum of their counts. Heroes
            // with counts 3 and 1 give 2, while countAllWins on the same subchallenge gives 4.
            // Returns 0 when there is no progress, no such subchallenge or no win list.
            int res = 0;
            if (null != this.challengeProgress)
            {
                ChallengeProgress.Subchallenge subch = this.challengeProgress.getSubchallenge(indexNumber);
                if (null != subch && null != subch.playerWins)
                {
                    res = subch.playerWins.Count;
                }
            }
            return res;
        }
        public static bool membersCountIsChanged(ClanDescription oldDesc, ClanDescription newDesc) // true если список участников изменен
        {
            // A null description or a null members list counts as 0. Only sizes are compared, so
            // replacing one member with another in a list of 5 returns false, and null versus an
            // empty list also returns false.
            int oldcount = (oldDesc != null && oldDesc.members != null) ? oldDesc.members.Count : 0;
            int newcount = (newDesc != null && newDesc.members != null) ? newDesc.members.Count : 0;
            return oldcount != newcount;
        }

        /// <summary>
        /// One clan member entry. The member type is kept in a byte backing field, which is what
        /// serialize passes to the saver.
        /// </summary>
        [BsonIgnoreExtraElements]
        public class ClanMember : IDataStruct
        {
            public enum MemberType : byte
            {
                /// <summary>
                /// Рядовой состав
                /// </summary>
                SOLDIER = 0,
                /// <summary>
                /// Офицер
                /// </summary>
                OFFICER = 1
            }
            private ulong _heroId;
            [BsonElement("heroId", Order = 1)]
            public ulong heroId { get { return _heroId; } set { _heroId = value; } }
            private int _clientId;
            [BsonElement("clientId", Order = 2)]
            public int clientId { get { return _clientId; } set { _clientId = value; } }
            private byte _memberType;
            [BsonElement("memberType", Order = 3)]
            public MemberType memberType { get { return (MemberType)_memberType; } set { _memberType = (byte)value; } }
            private long _points;
            [BsonElement("points", Order = 4)]
            public long points { get { return _points; } set { _points = value; } }
            public ClanMember()
            {
            }
            public void serialize(ISaver saver)
            {
                saver.Add(ref _heroId);
                saver.Add(ref _clientId);
                saver.Add(ref _memberType);
                saver.Add(ref _points);
            }
        }

        /// <summary>
        /// Tracks a clan's progress through one ClanPvPChallenge. id holds that challenge's _id,
        /// and subchallenges holds one entry for each non-null subchallenge it had, looked up by
        /// index.
        /// </summary>
        public class ChallengeProgress : IDataStruct
        {
            public uint id = NetworkServiceConst.NO_ID;
            public List<Subchallenge> subchallenges;
            public ChallengeProgress()
            {
            }
            public void serialize(ISaver saver)
            {
                saver.Add(ref id);
                saver.Add(ref subchallenges);
            }

            public bool isAvailableSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
            {
                return subchallengeStateIsEqual(Subchallenge.State.Available, indexNumber);
            }
            /// <summary>
            /// Unlike the one-argument overload, this hands back the found subchallenge (or null)
            /// whatever its state. Callers can then update it without a second search.
            /// </summary>
            public bool isAvailableSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber, out Subchallenge subchallenge)
            {
                bool retval = false;
                subchallenge = getSubchallenge(indexNumber);
                if (subchallenge != null)
                {
                    retval = (Subchallenge.State.Available == subchallenge.state);
                }
                return retval;
            }
            public bool isLockedSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
            {
                return subchallengeStateIsEqual(Subchallenge.State.Locked, indexNumber);
            }
            public bool isFinishedChallendge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
            {
                return subchallengeStateIsEqual(Subchallenge.State.Finished, indexNumber);
            }
            /// <summary>
            /// Равен ли статус подзадания <paramref name="indexNumber"/> статусу <paramref name="state"/>
            /// </summary>
            public bool subchallengeStateIsEqual(Subchallenge.State state, ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
            {
                // An index with no subchallenge gives false for every state, including Locked,
                // even though getSubchallengeState leaves Locked in its out parameter.
                bool retval = false;
                Subchallenge.State currState;
                if (getSubchallengeState(indexNumber, out currState))
                {
                    retval = (currState == state);
                }
                return retval;
            }
            /// <summary>
            /// Ищет и возвращет задачу спомощью index
            /// </summary>
            /// <param name="indexNumber"> index</param>
            /// <returns>возвращет задачу</returns>
            public ChallengeProgress.Subchallenge getSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
            {
                // Returns the first entry whose index matches, or null when the list is null or
                // nothing matches.
                return subchallenges == null ? null : subchallenges.Find(c => indexNumber == c.index);
            }
            /// <summary>
            /// Ищет задание и отдает статус задания
            /// </summary>
            /// <param name="indexNumber"> Index номер задания</param>
            /// <param name="state"></param>
            /// <returns>true - если задание найдено</returns>
            public bool getSubchallengeState(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber, out Subchallenge.State state)
            {
                // Locked is only the value left when the subchallenge is not found, so check the
                // return value to tell that case apart.
                state = Subchallenge.State.Locked;
                bool found = false;
                var profChlng = getSubchallenge(indexNumber);
                if (profChlng != null)
                {
                    state = profChlng.state;
                    found = true;
                }
                return found;
            }
            /// <summary>
            /// Returns null for a null challenge. Otherwise each non-null subchallenge becomes an
            /// entry with playerWins null: Available when canStartAfter is the zero value, Locked
            /// otherwise. Null subchallenges are dropped, so the list can be shorter than the
            /// source.
            /// </summary>
            public static ChallengeProgress create(ClanPvPChallenge clanChalenge)
            {
                ChallengeProgress retval = null;
                if (clanChalenge != null)
                {
                    retval = new ChallengeProgress();
                    retval.id = clanChalenge._id;

                    var subchallenges = clanChalenge.subchallenges;
                    var count = (subchallenges == null) ? 0 : subchallenges.Count;
                    retval.subchallenges = new List<Subchallenge>(count);
                    for (var i = 0; i < count; ++i)
                    {
                        ClanPvPChallenge.Subchallenge subch = subchallenges[i];
                        if (subch != null)
                        {
                            var profCh = new Subchallenge();
                            profCh.index = subch.currIndex;
                            if ((byte)subch.canStartAfter == 0)
                            {
                                profCh.state = Subchallenge.State.Available;
                            }
                            else
                            {
                                profCh.state = Subchallenge.State.Locked;
                            }
                            retval.subchallenges.Add(profCh);
                        }
                    }
                }
                return retval;
            }

            /// <summary>
            /// Метод для последнего пройденного подзадания с успешно пройдеными боями
            /// </summary>
            /// <returns></returns>
            public Subchallenge getLastSubchallengeWithWins()
            {
                // Keeps subchallenges with at least one win, sorts them by index and takes the
                // last, which is the highest index that has wins. Returns null if the list is null
                // or none has wins. If only the lowest and highest indexes have wins, the highest
                // is returned.
                return (subchallenges == null) ? null : subchallenges.Where((subchallenge) => subchallenge.countAllWins() > 0 ).OrderBy((subchallenge) => subchallenge.index).LastOrDefault();
            }

            /// <summary>
            /// Перебираем и если находим в subchallengeList задания, которые нужно сделать закрытые делаем их открытыми
            /// </summary>
            /// <param name="finisedIndexNumber">завершенное задание</param>
            /// <param name="subchallengeList">все задания данного куда</param>
            public void activateNextSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber finisedIndexNumber, List<ClanPvPChallenge.Subchallenge> subchallengeList)
            {
                // Every definition in subchallengeList whose canStartAfter equals the finished
                // index is made Available here, provided this progress has a matching entry.
                // Definitions with no entry are skipped, and the finished subchallenge's own state
                // is not changed.
                if (subchallengeList != null)
                {
                    foreach (var subchallenge in subchallengeList)
                    {
                        if (finisedIndexNumber == subchallenge.canStartAfter)
                        {
                            var subchChal = getSubchallenge(subchallenge.currIndex);
                            if (subchChal != null)
                            {
                                subchChal.state = Subchallenge.State.Available;
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Проверяем все ли задания на куде уже сделаны
            /// </summary>
            /// <returns></returns>
            public bool isFinishedAllSubchallenge()
            {
                // Returns false for a null or empty list and true only when every entry is
                // Finished. The loop stops at the first entry that is not Finished.
                bool isResult = false;
                if (subchallenges != null)
                {
                    foreach (var subchallenge in subchallenges)
                    {
                        if (subchallenge.state == Subchallenge.State.Finished)
                            isResult = true;
                        else
                        {
                            isResult = false;
                            break;
                        }
                    }
                }
                return isResult;
            }

            /// <summary>
            /// Progress of one subchallenge. index and state are stored as bytes, and those bytes
            /// are what serialize passes to the saver. Per-hero win records sit in playerWins,
            /// which may be null.
            /// </summary>
            public class Subchallenge : IDataStruct
            {
                public enum State : byte
                {
                    Locked = 0,
                    Available,
                    Finished
                }
                private byte _index;
                /// <summary>
                /// Меняем - byte в нормальный формат - ClanPvPChallenge.Subchallenge.IndexNumber
                /// </summary>
                public ClanPvPChallenge.Subchallenge.IndexNumber index
                {
                    get
                    {
                        return (ClanPvPChallenge.Subchallenge.IndexNumber)_index;
                    }
                    set
                    {
                        _index = (byte)value;
                    }
                }
                private byte _state;
                /// <summary>
                ///  Меняем - byte в нормальный формат - State
                /// </summary>
                public State state
                {
                    get
                    {
                        return (State)_state;
                    }
                    set
                    {
                        _state = (byte)value;
                    }
                }
                /// <summary>
                /// Все НЕ нечайные побиды на этом куде, вернет количество выйгранных боёв
                /// </summary>
                /// <returns> количество выйгранных боёв</returns>
                public ushort countAllWins()
                {
                    // Sums count over all Wins entries, keeping the running total in a ushort. A
                    // null list gives 0, and counts 3 and 1 give 4.
                    return playerWins == null ? (ushort)0 : playerWins.Aggregate((ushort)0, (sum, player) => (ushort)(sum + player.count));
                }

                /// <summary>
                /// Какое количестов последовательных побед одержал данный герой
                /// </summary>
                /// <param name="heroId">Hero id</param>
                /// <returns>колисество</returns>
                public Wins getHeroWins(ulong heroId)
                {
                    Wins heroWins = null;
                    if (playerWins != null)
                    {
                        // Returns the first record for heroId, or null when playerWins is null or
                        // holds no record for that hero.
                        heroWins = playerWins.Find(w => heroId == w.heroId);
                    }
                    return heroWins;
                }

                public List<Wins> playerWins;

                /// <summary>
                /// Сортировка playerWins наибольшее количество побед + если количество побед равное - timeLastWin от большего к меньшему + если не первое и timeLastWin равное - от большего к меньшему heroId
                /// </summary>
                public void sortPlayersWin()
                {
                    if (playerWins != null && playerWins.Count > 1)
                    {
                        // The comparer compares count, then timeLastWin, then heroId, all
                        // ascending, and negates the result, so the list ends up descending on
                        // each key. For example, (hero 7, 5 wins, t=100), (hero 9, 5 wins, t=200)
                        // and (hero 3, 8 wins) sort to hero 3, hero 9, hero 7. Lists with 0 or 1
                        // entries are left alone.
                        playerWins.Sort(
                            (p1,p2) => 
                            {
                                var retVal = p1.count.CompareTo(p2.count);
                                if (retVal == 0)
                                {
                                    retVal = p1.timeLastWin.CompareTo(p2.timeLastWin);
                                    if (retVal == 0)
                                    {
                                        retVal = p1.heroId.CompareTo(p2.heroId);
                                    }
                                }

                                return retVal * -1;                                
                            }
                            );
                    }
                }

                public Subchallenge()
                {
                }
                /// <summary>
                /// Passes the raw byte fields rather than the enum properties.
                /// </summary>
                public void serialize(ISaver saver)
                {
                    saver.Add(ref _index);
                    saver.Add(ref _state);
                    saver.Add(ref playerWins);
                }

                /// <summary>
                /// One hero's record inside playerWins. sortPlayersWin orders these records by
                /// count, then timeLastWin, then heroId.
                /// </summary>
                public class Wins : IDataStruct
                {
                    public ulong heroId = NetworkServiceConst.NO_HERO; //чтоб не забыть ид героя
                    public ushort count; //последовательно выигранных боёв
                    public int clientId = NetworkServiceConst.NO_CLIENT_ID; //на будущее если нужно будет по id клиента доставать из БД всю шелуху
                    public int timeLastWin; //на будущее, если вдруг нужна будет сортировка по дате последней победы
                    public Wins() { }
                    public void serialize(ISaver saver)
                    {
                        saver.Add(ref heroId);
                        saver.Add(ref count);
                        saver.Add(ref clientId);
                    }
                }
            }
        }
        /// <summary>
        /// Права действий пользователя в зависимости от его должности в клане
        /// </summary>
        private static class ClanPermission
        {
            /// <summary>
            /// Each role's allowed actions are one int mask over the ClanAction flags. These masks
            /// go into _permissionData in ClanMamberType order.
            /// </summary>
            private const int ClanPermissionLeader = 16383; // Лидеру клана разрешено всё
            private const int ClanPermissionOfficer = 15390;
            private const int ClanPermissionSoldier = 13332;

            /// <summary>
            /// Used as an index into _permissionData, so its order must match the array: Leader,
            /// Officer, Soldier. MaxVal is only the placeholder left when no role is found. It is
            /// never used as an index, because _checkPermission runs only after a role was found.
            /// </summary>
            private enum ClanMamberType
            {
                Leader = 0,
                Officer,
                Soldier,

                MaxVal,
            }

            private static int[] _permissionData;

            static ClanPermission()
            {
                _permissionData = new[]
                {
                    ClanPermissionLeader,
                    ClanPermissionOfficer,
                    ClanPermissionSoldier,
                };
            }

            public static bool checkPermission(ulong heroId, ClanDescription clanDesc, ClanAction actionType)
            {
                bool retval = false;
                ClanMamberType type;
                // NO_HERO, a null clan or a hero with no role in the clan all give false without
                // any mask being read.
                if (heroId != NetworkServiceConst.NO_HERO && null != clanDesc && _getClanMamberType(heroId, clanDesc, out type))
                    retval = _checkPermission(actionType, type);
                return retval;
            }

            private static bool _checkPermission(ClanAction actionType, ClanMamberType type)
            {
                int mask = _permissionData[(int)type];
                // The action is allowed when any of its bits is set in the role's mask.
                // ClanAction.Unknown is 0, so it is denied for every role.
                return 0 != (mask & (int)actionType);
            }

            private static bool _getClanMamberType(ulong heroId, ClanDescription clanDesc, out ClanMamberType type)
            {
                type = ClanMamberType.MaxVal;
                bool retval = false;
                // The leader is checked before members, so a leader who is also listed in members
                // still gets the leader mask.
                if (clanDesc.isLeader(heroId))
                {
                    retval = true;
                    type = ClanMamberType.Leader;
                }
                else if (clanDesc.members != null && clanDesc.members.Count > 0)
                {
                    ClanDescription.ClanMember member = clanDesc.findMember(heroId);
                    if (member != null)
                    {
                        // A member whose stored type is neither OFFICER nor SOLDIER gets no role,
                        // so every permission check for them fails.
                        if (member.memberType == ClanDescription.ClanMember.MemberType.OFFICER)
                        {
                            retval = true;
                            type = ClanMamberType.Officer;
                        }
                        else if (member.memberType == ClanDescription.ClanMember.MemberType.SOLDIER)
                        {
                            retval = true;
                            type = ClanMamberType.Soldier;
                        }
                    }
                }
                return retval;
            }
        }

        /// <summary>
        /// Each action is a distinct single bit, so one int mask can hold a role's permissions. A
        /// new action needs an unused bit so that it does not overlap an existing one.
        /// </summary>
        public enum ClanAction
        {
            Unknown = 0x0000, // 0
            RenameClan = 0x0001, // 1
            InviteInClan = 0x0002, // 2
            GetTopClans = 0x0004, // 4
            ChangeMsgOfTheDay = 0x0008, // 8
            LeaveClan = 0x0010, // 16
            DissolveClan = 0x0020, // 32
            KickClanMember = 0x0040, // 64
            IncreaseToALeader = 0x0080, // 128
            IncreaseToAOfficer = 0x0100, // 256
            DecreaseToASolder = 0x0200, // 512
            GetClanInfo = 0x0400,//1024
            ActivateClanAura = 0x0800,//2048
            DonateItems = 0x1000,//4096
            BuyClanPoints = 0x2000,//8192
        }
    }
}
