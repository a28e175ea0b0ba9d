// Stand-in for the game's servers: the clans that the server keeps (SharedTypes.ClanDescription: names, leader,
// members with their ranks and points, message of the day, points, aura, progress in the clan challenge), the clans
// of the server's own heroes and the clan challenge of the week (clans.xml beside the program), and the invitations
// into clans. Everything here is guarded by players.sync.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using SharedTypes;

namespace GameServer
{
    /// <summary>An invitation into a clan that a hero got, and when.</summary>
    public sealed class ClanInvite
    {
        public InviteClanData data;
        public DateTime time;
    }

    public sealed class Clans
    {
        /// <summary>The clans.</summary>
        public readonly List<ClanDescription> all = new List<ClanDescription>();
        /// <summary>The clan challenge of the week (ClanPvPChallenge), null when clans.xml names none.</summary>
        public ClanPvPChallenge challenge;
        /// <summary>The legions and titles of the elo ratings (&lt;ratings legions= titles=&gt;).</summary>
        public readonly RatingsManagerData ratings = new RatingsManagerData();

        private readonly World _world;
        private readonly XmlDocument _data = new XmlDocument();
        private bool _heroesMade;
        private ulong _nextClanId = 1;

        public Clans(World world, string path)
        {
            _world = world;
            _data.Load(path);
            _readChallenge(_data.DocumentElement.SelectSingleNode("challenge") as XmlElement);
            XmlElement r = _data.DocumentElement.SelectSingleNode("ratings") as XmlElement;
            ratings.legionRatingNeed = new List<string>((r != null ? r.GetAttribute("legions") : "0").Split(' ')).ConvertAll(v => double.Parse(v, CultureInfo.InvariantCulture));
            ratings.titleWinCounts = new List<string>((r != null ? r.GetAttribute("titles") : "0").Split(' ')).ConvertAll(v => uint.Parse(v, CultureInfo.InvariantCulture));
        }

        /// <summary>clans.xml, beside the program.</summary>
        public static string file
        {
            get { return Path.Combine(AppContext.BaseDirectory, "clans.xml"); }
        }

        public ClanDescription byId(ulong clanId)
        {
            return all.Find(c => c.clanId == clanId);
        }

        /// <summary>The clan of the hero, null when he has none.</summary>
        public ClanDescription ofHero(ulong heroId)
        {
            return all.Find(c => c.containsHero(heroId));
        }

        /// <summary>A clan (other than except) that has this full name or this short name, ignoring the case.</summary>
        public ClanDescription withName(string fullName, string shortName, ClanDescription except)
        {
            return all.Find(c => c != except
                && (!string.IsNullOrEmpty(fullName) && string.Equals(c.name, fullName, StringComparison.OrdinalIgnoreCase)
                    || !string.IsNullOrEmpty(shortName) && string.Equals(c.chevron, shortName, StringComparison.OrdinalIgnoreCase)));
        }

        public uint levelOf(ClanDescription clan)
        {
            return _world.coefficients.clanLevelTable.getLevelByPoints(clan.points);
        }

        /// <summary>Clan members at most: the leader and clan_maxMembersCount others.</summary>
        public int maxMembers
        {
            get { return _world.coefficients.clan_maxMembersCount + 1; }
        }

        /// <summary>A new clan led by the hero, with the clan's default rating and a fresh challenge progress.</summary>
        public ClanDescription create(PlayerState leader, string fullName, string shortName)
        {
            ClanDescription clan = new ClanDescription(_nextClanId++, new SimpleClanDescription(fullName, shortName),
                leader.heroId, leader.clientId, _world.coefficients.clan_defaultRating);
            clan.members = new List<ClanDescription.ClanMember>();
            clan.lastActivityTime = GameConnection.unixTime();
            clan.challengeProgress = ClanDescription.ChallengeProgress.create(challenge);
            all.Add(clan);
            addMember(clan, leader, ClanDescription.ClanMember.MemberType.OFFICER);
            return clan;
        }

        public ClanDescription.ClanMember addMember(ClanDescription clan, PlayerState hero, ClanDescription.ClanMember.MemberType type)
        {
            ClanDescription.ClanMember member = new ClanDescription.ClanMember();
            member.heroId = hero.heroId;
            member.clientId = hero.clientId;
            member.memberType = type;
            clan.members.Add(member);
            return member;
        }

        /// <summary>Adds points to the clan, and to what the member gave when he is one.</summary>
        public void addPoints(ClanDescription clan, ulong heroId, long points)
        {
            clan.points += points;
            ClanDescription.ClanMember member = clan.findMember(heroId);
            if (member != null)
            {
                member.points += points;
            }
        }

        /// <summary>The server's own heroes of clans.xml (made once, when the players are there): its clans' members.</summary>
        public void makeHeroes(Players players)
        {
            if (_heroesMade)
            {
                return;
            }
            _heroesMade = true;
            foreach (XmlElement h in _data.DocumentElement.SelectNodes("hero"))
            {
                players.npc(h.GetAttribute("name"), _uint(h, "level", 1));
            }
            foreach (XmlElement e in _data.DocumentElement.SelectNodes("clan"))
            {
                ClanDescription clan = null;
                foreach (XmlElement h in e.SelectNodes("hero"))
                {
                    PlayerState hero = players.npc(h.GetAttribute("name"), _uint(h, "level", 1));
                    if (clan == null)
                    {
                        clan = create(hero, e.GetAttribute("name"), e.GetAttribute("chevron"));
                        clan.rating = _uint(e, "rating", (uint)clan.rating);
                        clan.msgOfTheDay = e.GetAttribute("motd");
                    }
                    else
                    {
                        addMember(clan, hero, h.GetAttribute("rank") == "officer"
                            ? ClanDescription.ClanMember.MemberType.OFFICER : ClanDescription.ClanMember.MemberType.SOLDIER);
                    }
                    addPoints(clan, hero.heroId, _uint(h, "points", 0));
                    foreach (XmlElement w in h.SelectNodes("wins"))
                    {
                        addWins(clan, hero, _index(w.GetAttribute("subchallenge")), (ushort)_uint(w, "count", 0));
                    }
                }
            }
        }

        /// <summary>Wins of a member in a part of the challenge; the part is finished at its number of wins, and the next opens.</summary>
        public void addWins(ClanDescription clan, PlayerState hero, ClanPvPChallenge.Subchallenge.IndexNumber index, ushort count)
        {
            ClanPvPChallenge.Subchallenge part;
            ClanDescription.ChallengeProgress.Subchallenge progress = clan.challengeProgress != null ? clan.challengeProgress.getSubchallenge(index) : null;
            if (progress == null || !challenge.getChallengeByIndex(index, out part))
            {
                return;
            }
            if (progress.playerWins == null)
            {
                progress.playerWins = new List<ClanDescription.ChallengeProgress.Subchallenge.Wins>();
            }
            ClanDescription.ChallengeProgress.Subchallenge.Wins wins = progress.getHeroWins(hero.heroId);
            if (wins == null)
            {
                wins = new ClanDescription.ChallengeProgress.Subchallenge.Wins();
                wins.heroId = hero.heroId;
                wins.clientId = hero.clientId;
                progress.playerWins.Add(wins);
            }
            wins.count += count;
            wins.timeLastWin = GameConnection.unixTime();
            progress.sortPlayersWin();
            if (progress.countAllWins() >= part.win)
            {
                progress.state = ClanDescription.ChallengeProgress.Subchallenge.State.Finished;
                clan.challengeProgress.activateNextSubchallenge(index, challenge.subchallenges);
            }
        }

        /// <summary>The clan's progress as the clan top shows it: the last part with wins, null when none.</summary>
        public SubchallengeProgress progressOf(ClanDescription clan)
        {
            ClanDescription.ChallengeProgress progress = clan.challengeProgress;
            ClanDescription.ChallengeProgress.Subchallenge last = progress != null ? progress.getLastSubchallengeWithWins() : null;
            ClanPvPChallenge.Subchallenge part;
            if (last == null || !challenge.getChallengeByIndex(last.index, out part))
            {
                return null;
            }
            SubchallengeProgress top = new SubchallengeProgress();
            top.indexNumber = (byte)last.index;
            top.currWins = last.countAllWins();
            top.commonWins = part.win;
            top.completeAll = progress.isFinishedAllSubchallenge();
            return top;
        }

        /// <summary>
        /// &lt;challenge days=&gt; with &lt;subchallenge index= after= win= elo= max_elo= min_level= max_level=
        /// min_clan_level= max_clan_level=&gt;, its &lt;description language=&gt;, &lt;necessary|available unit= min_stack=
        /// min_leadership= min_upgrade=/&gt; and &lt;award type=bronze|silver|gold item= count=/&gt;: it began at the
        /// start of the day, it lasts the days.
        /// </summary>
        private void _readChallenge(XmlElement e)
        {
            if (e == null)
            {
                return;
            }
            challenge = new ClanPvPChallenge();
            challenge._id = _uint(e, "id", 1);
            DateTime today = DateTime.UtcNow.Date;
            challenge.startTime = (int)(today - PlayerState.UnixEpoch).TotalSeconds;
            challenge.endTime = challenge.startTime + (int)_uint(e, "days", 7) * 24 * 3600;
            foreach (XmlElement s in e.SelectNodes("subchallenge"))
            {
                ClanPvPChallenge.Subchallenge part = new ClanPvPChallenge.Subchallenge();
                part.currIndex = _index(s.GetAttribute("index"));
                part.canStartAfter = _index(s.GetAttribute("after"));
                part.win = (ushort)_uint(s, "win", 1);
                part.eloRating = _uint(s, "elo", 0);
                part.maxEloRating = _uint(s, "max_elo", 0);
                part.minPlayerLevel = _uint(s, "min_level", 0);
                part.maxPlayerLevel = _uint(s, "max_level", 0);
                part.minClanLevel = _uint(s, "min_clan_level", 0);
                part.maxClanLevel = _uint(s, "max_clan_level", 0);
                foreach (XmlElement d in s.SelectNodes("description"))
                {
                    part.descriptions.Add(new ClanPvPChallenge.Subchallenge.Description { language = d.GetAttribute("language"), description = d.InnerText.Trim() });
                }
                foreach (XmlElement u in s.SelectNodes("necessary|available"))
                {
                    ClanPvPChallenge.Subchallenge.UnitDescription unit = new ClanPvPChallenge.Subchallenge.UnitDescription();
                    unit.unitId = _uint(u, "unit", uint.MaxValue);
                    unit.minStack = (int)_uint(u, "min_stack", 0);
                    unit.minLeadershipPercent = _uint(u, "min_leadership", 0);
                    unit.minUpgradeLevel = (byte)_uint(u, "min_upgrade", 0);
                    (u.Name == "necessary" ? part.necessaryUnits : part.availableUnits).Add(unit);
                }
                foreach (XmlElement a in s.SelectNodes("award"))
                {
                    ClanPvPChallenge.Subchallenge.AwardDescription award = new ClanPvPChallenge.Subchallenge.AwardDescription { itemId = _uint(a, "item", uint.MaxValue), count = _uint(a, "count", 1) };
                    string type = a.GetAttribute("type");
                    (type == "gold" ? part.goldAward : type == "silver" ? part.silverAward : part.bronzeAward).Add(award);
                }
                challenge.subchallenges.Add(part);
            }
        }

        private static ClanPvPChallenge.Subchallenge.IndexNumber _index(string name)
        {
            ClanPvPChallenge.Subchallenge.IndexNumber index;
            return Enum.TryParse(name, true, out index) ? index : ClanPvPChallenge.Subchallenge.IndexNumber.Unknown;
        }

        private static uint _uint(XmlElement e, string name, uint otherwise)
        {
            string v = e.GetAttribute(name);
            return string.IsNullOrEmpty(v) ? otherwise : uint.Parse(v, CultureInfo.InvariantCulture);
        }
    }
}
