/*
 * Keeps the hero's clan roster for the clan window. It joins roles and points from the session's
 * clan description with names, levels and ratings fetched through the neighbour manager.
 * updateData either answers at once (no clan, or a quick load that matches the last successful
 * fetch) or queues the callback and starts one server request, which later callers only join. The
 * response rebuilds the list from the clan description current at that moment, then _finish passes
 * the shared _members list itself to every queued callback. Later updates therefore change lists
 * that callers still hold.
 */
using System;
using System.Collections.Generic;
using Logic;
using SharedTypes;

namespace Clans
{
    /// <summary>
    /// Состав клана героя для окна клана: члены клана из описания клана (роль, вклад очками) вместе с тем,
    /// что сервер знает о героях (имя, уровень, рейтинг). Список запрашивается у сервера соседей и хранится;
    /// быстрая загрузка отдаёт сохранённый список, если клан и его состав не менялись.
    /// </summary>
    public class ClanInfoManager
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ClanInfoManager));

        /// <summary>Член клана, как его показывает окно клана.</summary>
        public class ClanMemberInfo
        {
            public ulong iHeroId;
            public int iClientId;
            public string sHeroName = string.Empty;
            public uint iLevel;
            public ClanDescription.ClanMember.MemberType iMemberType;
            /// <summary>Очки, вложенные в клан.</summary>
            public long iPoints;
            /// <summary>Рейтинг героя (эло).</summary>
            public int iRating;
            /// <summary>Доля вклада героя в очки клана, %.</summary>
            public double fWeekRating;
        }

        private static ClanInfoManager _instance;

        public static ClanInfoManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ClanInfoManager();
                }
                return _instance;
            }
        }

        private readonly List<ClanMemberInfo> _members = new List<ClanMemberInfo>();
        private readonly List<Action<List<ClanMemberInfo>>> _waiting = new List<Action<List<ClanMemberInfo>>>();
        private ulong _clanId;
        /// <summary>
        /// Holds the clan id followed by the member hero ids in list order, as built by _makeKey.
        /// </summary>
        private string _membersKey = string.Empty;
        /// <summary>
        /// Set only after a request that succeeded, so after a failed fetch the next quick load
        /// asks the server again.
        /// </summary>
        private bool _loaded;
        private bool _requesting;
        /// <summary>Сессия, в которой задан вопрос серверу: ответ на вопрос прежней сессии (после перезапуска) не придёт.</summary>
        private LogicSession _requestSession;

        private ClanInfoManager()
        {
        }

        /// <summary>Последний полученный состав клана.</summary>
        public List<ClanMemberInfo> members
        {
            get { return _members; }
        }

        /// <summary>
        /// Отдаёт состав клана героя (callback получает список, пустой - клана нет). quickLoad - взять
        /// сохранённый список, если он есть и клан не менялся; иначе спросить сервер.
        /// </summary>
        public void updateData(bool quickLoad, Action<List<ClanMemberInfo>> callback)
        {
            LogicSession session = GameCore.getSession();
            ClanDescription clan = session != null ? session.playerData.clanDescription : null;
            // With no session, no clan or no members, the roster is emptied and the callback gets
            // the empty list at once. _loaded is cleared, so a later quick load will fetch.
            if (clan == null || clan.members == null || clan.members.Count == 0)
            {
                _members.Clear();
                _loaded = false;
                if (callback != null)
                {
                    callback(_members);
                }
                return;
            }

            string key = _makeKey(clan);
            // Example: after a fetch for clan 7 with heroes 11 and 12, a quick load is served from
            // memory only while the key is still "7;11;12". A hero joining or leaving, or the list
            // being reordered, forces a request. Roles and points are not part of the key, so
            // _fillFromClan still refreshes them.
            if (quickLoad && _loaded && _clanId == clan.clanId && _membersKey == key)
            {
                _fillFromClan(clan);
                if (callback != null)
                {
                    callback(_members);
                }
                return;
            }

            // The flag and the queue are reset here, which drops callbacks queued under the old
            // session.
            if (_requestSession != session)
            {
                _requesting = false;
                _waiting.Clear();
            }
            if (callback != null)
            {
                _waiting.Add(callback);
            }
            // A request is already running, so this callback only waits for it.
            if (_requesting)
            {
                return;
            }

            if (session.neighbourManager == null)
            {
                _log.Error("No neighbour manager to ask about the clan members");
                // The old entries are cleared first, so this roster has only clan-side data: empty
                // names and zero level and rating. _loaded is left unchanged.
                _members.Clear();
                _fillFromClan(clan);
                _finish();
                return;
            }

            _requesting = true;
            _requestSession = session;
            List<ulong> heroIds = new List<ulong>();
            foreach (ClanDescription.ClanMember member in clan.members)
            {
                heroIds.Add(member.heroId);
            }
            session.neighbourManager.getInfoByHeroId(heroIds, delegate(List<Protocol.SimpleHeroDescription> result, int status)
            {
                _requesting = false;
                // A nonzero status is treated like a response with no hero data.
                if (status != 0)
                {
                    _log.Error("getInfoByHeroId for clan members failed, status {0}", status);
                    result = null;
                }

                // Reads the clan from the session current at response time, so members who changed
                // during the request are taken into account.
                ClanDescription current = GameCore.getSession().playerData.clanDescription;
                if (current == null)
                {
                    _members.Clear();
                    _finish();
                    return;
                }

                _members.Clear();
                _fillFromClan(current);
                if (result != null)
                {
                    foreach (Protocol.SimpleHeroDescription desc in result)
                    {
                        // Returned heroes who are no longer in the clan are skipped. Members
                        // missing from the result keep their previous name, level and rating. The
                        // elo rating is rounded, so 1234.6 becomes 1235.
                        ClanMemberInfo info = _members.Find(m => m.iHeroId == desc.heroId.value);
                        if (info != null)
                        {
                            info.sHeroName = desc.name;
                            info.iLevel = desc.level;
                            info.iRating = (int)Math.Round(desc.eloRating);
                        }
                    }
                }
                _clanId = current.clanId;
                _membersKey = _makeKey(current);
                // A failed request still fills the roster, but it leaves the next quick load
                // asking the server again.
                _loaded = result != null;
                _finish();
            });
        }

        /// <summary>Сбрасывает сохранённый состав (клан сменился, герой вышел из клана).</summary>
        public void clear()
        {
            // Leaves _clanId and the queue as they are. Emptying the key and clearing _loaded is
            // enough to make the next quick load ask the server.
            _members.Clear();
            _loaded = false;
            _membersKey = string.Empty;
        }

        /// <summary>Роли и очки из описания клана; имена и рейтинги остаются от прошлого запроса.</summary>
        private void _fillFromClan(ClanDescription clan)
        {
            // Example: members with 30 and 70 points get shares of 30 and 70. A total of zero
            // gives every member 0.
            long totalPoints = 0;
            foreach (ClanDescription.ClanMember member in clan.members)
            {
                totalPoints += member.points;
            }

            // The copy lets members with a matching hero id keep their old objects, and with them
            // the name, level and rating from the last fetch.
            List<ClanMemberInfo> old = new List<ClanMemberInfo>(_members);
            _members.Clear();
            foreach (ClanDescription.ClanMember member in clan.members)
            {
                ClanMemberInfo info = old.Find(m => m.iHeroId == member.heroId) ?? new ClanMemberInfo { iHeroId = member.heroId };
                info.iClientId = member.clientId;
                info.iMemberType = member.memberType;
                info.iPoints = member.points;
                info.fWeekRating = totalPoints != 0 ? member.points * 100.0 / totalPoints : 0.0;
                _members.Add(info);
            }
            // Sorted by points, highest first. List.Sort is not stable, so members with equal
            // points can come in any order.
            _members.Sort((a, b) => b.iPoints.CompareTo(a.iPoints));
        }

        private static string _makeKey(ClanDescription clan)
        {
            System.Text.StringBuilder key = new System.Text.StringBuilder();
            key.Append(clan.clanId);
            foreach (ClanDescription.ClanMember member in clan.members)
            {
                key.Append(';').Append(member.heroId);
            }
            return key.ToString();
        }

        private void _finish()
        {
            // The queue is copied and cleared before the calls. A callback that calls updateData
            // again then waits for the next request and is not run in this loop.
            List<Action<List<ClanMemberInfo>>> waiting = new List<Action<List<ClanMemberInfo>>>(_waiting);
            _waiting.Clear();
            foreach (Action<List<ClanMemberInfo>> callback in waiting)
            {
                callback(_members);
            }
        }
    }
}
