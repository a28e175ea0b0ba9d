// Stand-in for the game's servers: the state of each player (hero, army, node, walk, mail), kept in memory while
// the server runs.
using System;
using System.Collections.Generic;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        public string name;
        /// <summary>The social network id the web calls give (form field uid, or the checksnid snid).</summary>
        public string socNetworkId = string.Empty;
        public string avatar = string.Empty;
        public byte sex;
        /// <summary>The client's language (ExtraConnectionParams.lng), the hero's defaultLanguage.</summary>
        public string language = string.Empty;
        public int clientId;
        public ulong heroId;
        /// <summary>Not a player: a hero of the server (the courier who sends the welcome gift).</summary>
        public bool isNpc;

        public uint level = 1;
        public uint exp;
        public long gold = World.START_GOLD;
        public long crystals = World.START_CRYSTALS;
        public List<StackDescription> army = new List<StackDescription>();
        public List<PlayerGiftInfo> gifts = new List<PlayerGiftInfo>();
        public List<ulong> friends = new List<ulong>();
        public bool autoRejectFriendshipRequests;

        public int locationId;
        /// <summary>The node uid (in its location) where the hero stands, or that he left while walking.</summary>
        public uint nodeId;
        /// <summary>The walk in progress: destination (uint.MaxValue: none), start time and length in seconds.</summary>
        public uint destNodeId = uint.MaxValue;
        public DateTime moveStart;
        public double moveSeconds;
        /// <summary>Counts the walks, so that the arrival of a walk that was replaced does nothing.</summary>
        public int moveNumber;

        /// <summary>The first entering shows the welcome message and sends the welcome mail.</summary>
        public bool welcomed;
        /// <summary>The game connection of the player, null when offline.</summary>
        public GameConnection connection;

        public bool isOnline
        {
            get { return isNpc || connection != null; }
        }

        public bool isMoving
        {
            get { return destNodeId != uint.MaxValue; }
        }

        /// <summary>Ends the walk when its time has passed (the hero is at the destination then).</summary>
        public void updateMove(DateTime now)
        {
            if (isMoving && (now - moveStart).TotalSeconds >= moveSeconds)
            {
                nodeId = destNodeId;
                destNodeId = uint.MaxValue;
            }
        }

        public HeroDescription toHeroDescription(World world)
        {
            LocationMap map = world.getMap(locationId) ?? world.startLocation;
            HeroDescription d = new HeroDescription();
            d.level = level;
            d.Exp = exp;
            d.totalExp = exp;
            d.leadership = world.leadershipOfLevel(level);
            d.sex = sex;
            d.avatar = avatar;
            d.name = name;
            d.firstname = name;
            d.lastname = string.Empty;
            d.title = string.Empty;
            d.money = gold;
            d.gold = gold;
            d.crystal = crystals;
            d.freeCrystal = 0;
            d.heroId = heroId;
            d.clientId = clientId;
            d.isOnline = true;
            d.locationId = map.locationId;
            d.currentNodeId = nodeId;
            d.destNodeId = destNodeId;
            if (isMoving)
            {
                d.startTime = (moveStart - UnixEpoch).TotalSeconds;
                d.endTime = d.startTime + moveSeconds;
            }
            d.socNetworkId = socNetworkId;
            d.defaultLanguage = language ?? string.Empty;
            d.friendsCount = (uint)friends.Count;
            d.autoRejectFrienshipRequests = autoRejectFriendshipRequests;
            d.gifts = new List<PlayerGiftInfo>(gifts);
            d.activeArmyDescription = new ArmyDescription();
            d.activeArmyDescription.armyId = 0;
            foreach (StackDescription s in army)
            {
                d.activeArmyDescription.stacks.Add(new StackDescription(s.creature_id, s.count));
            }
            d.installTime = (int)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
            d.inventory = _inventoryCopy();
            _describeArmy(d, world);
            _describeShop(d, world);
            _describeOffer(d, world);
            _describeBattle(d, world);
            _describePvp(d, world);
            _describeSocial(d, world);
            _describeClan(d, world);
            _describeQuest(d, world);
            _describeTutorial(d, world);
            return d;
        }

        /// <summary>A new hero's state in each part of the game (PlayerState.<Part>.cs), from the game data.</summary>
        public void seed(World world)
        {
            _seedArmy(world);
            _seedShop(world);
            _seedOffer(world);
            _seedBattle(world);
            _seedPvp(world);
            _seedSocial(world);
            _seedClan(world);
            _seedQuest(world);
            _seedTutorial(world);
        }

        partial void _seedArmy(World world);
        partial void _seedShop(World world);
        partial void _seedOffer(World world);
        partial void _seedBattle(World world);
        partial void _seedPvp(World world);
        partial void _seedSocial(World world);
        partial void _seedClan(World world);
        partial void _seedQuest(World world);
        partial void _seedTutorial(World world);

        // What each part of the game keeps of the hero in his description (PlayerState.<Part>.cs).
        partial void _describeArmy(HeroDescription d, World world);
        partial void _describeShop(HeroDescription d, World world);
        partial void _describeOffer(HeroDescription d, World world);
        partial void _describeBattle(HeroDescription d, World world);
        partial void _describePvp(HeroDescription d, World world);
        partial void _describeSocial(HeroDescription d, World world);
        partial void _describeClan(HeroDescription d, World world);
        partial void _describeQuest(HeroDescription d, World world);
        partial void _describeTutorial(HeroDescription d, World world);

        public SimpleHeroDescription toSimpleHeroDescription(World world)
        {
            SimpleHeroDescription d = new SimpleHeroDescription();
            d.heroId = new ObjectId(heroId);
            d.clientId = clientId;
            d.socNetworkId = socNetworkId;
            d.name = name;
            d.level = level;
            d.sex = sex;
            d.avatar = avatar;
            d.isOnline = isOnline;
            LocationMap map = world.getMap(locationId) ?? world.startLocation;
            d.nodeId = map.toGlobalNodeId(nodeId);
            d.armyWeight = world.leadershipOf(army);
            ClanDescription clan = world.clans.ofHero(heroId);
            d.clanChevron = clan != null ? clan.chevron : string.Empty;
            return d;
        }

        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override string ToString()
        {
            return string.Format("{0}#{1}", name, clientId);
        }
    }

    /// <summary>Every player the server knows, by name, client id, hero id and social network id.</summary>
    public sealed class Players
    {
        /// <summary>Client ids of the players start here (the server's own node id is below).</summary>
        public const int FIRST_CLIENT_ID = 1001;
        public const string COURIER_NAME = "Royal Courier";
        /// <summary>Client ids of the server's own heroes (clan members) start here.</summary>
        public const int FIRST_NPC_ID = 100001;

        private readonly object _lock = new object();
        private readonly World _world;
        private readonly List<PlayerState> _all = new List<PlayerState>();
        private int _nextClientId = FIRST_CLIENT_ID;
        private int _nextNpcId = FIRST_NPC_ID;

        public Players(World world)
        {
            _world = world;
            PlayerState courier = _create(COURIER_NAME, "courier");
            courier.isNpc = true;
            courier.level = (uint)Math.Max(1, world.maxLevel);
        }

        public object sync
        {
            get { return _lock; }
        }

        public PlayerState courier
        {
            get { return byName(COURIER_NAME); }
        }

        private PlayerState _create(string name, string snId)
        {
            PlayerState p = new PlayerState();
            p.name = name;
            p.socNetworkId = snId ?? string.Empty;
            p.clientId = _nextClientId++;
            p.heroId = (ulong)p.clientId;
            p.locationId = _world.startLocation.locationId;
            p.nodeId = _world.startLocation.firstNodeId;
            p.army = _world.startArmy(_world.leadershipOfLevel(p.level));
            p.seed(_world);
            _all.Add(p);
            return p;
        }

        /// <summary>A hero of the server (not a player) of this name and level, made the first time.</summary>
        public PlayerState npc(string name, uint level)
        {
            lock (_lock)
            {
                PlayerState p = byName(name);
                if (p == null)
                {
                    // apart from the players' ids, which the platform's users are named by
                    int next = _nextClientId;
                    _nextClientId = _nextNpcId++;
                    p = _create(name, string.Empty);
                    _nextClientId = next;
                }
                p.isNpc = true;
                p.level = level;
                p.army = _world.startArmy(_world.leadershipOfLevel(level));
                return p;
            }
        }

        /// <summary>The player of this name; a new one (new client id) the first time.</summary>
        public PlayerState getOrCreate(string name, string snId, out bool created)
        {
            lock (_lock)
            {
                PlayerState p = byName(name);
                created = p == null;
                if (p == null)
                {
                    p = _create(name, snId);
                }
                else if (!string.IsNullOrEmpty(snId))
                {
                    p.socNetworkId = snId;
                }
                return p;
            }
        }

        public List<PlayerState> findAll(Predicate<PlayerState> match)
        {
            lock (_lock)
            {
                return _all.FindAll(match);
            }
        }

        public PlayerState byName(string name)
        {
            lock (_lock)
            {
                return _all.Find(p => p.name == name);
            }
        }

        public PlayerState byClientId(int clientId)
        {
            lock (_lock)
            {
                return _all.Find(p => p.clientId == clientId);
            }
        }

        public PlayerState byHeroId(ulong heroId)
        {
            lock (_lock)
            {
                return _all.Find(p => p.heroId == heroId);
            }
        }

        public PlayerState bySocNetworkId(string snId)
        {
            lock (_lock)
            {
                return string.IsNullOrEmpty(snId) ? null : _all.Find(p => p.socNetworkId == snId);
            }
        }

        /// <summary>A player that connected with a client id this server did not give (it restarted): known from now on.</summary>
        public PlayerState adopt(int clientId)
        {
            lock (_lock)
            {
                PlayerState p = byClientId(clientId);
                if (p != null)
                {
                    return p;
                }
                int next = _nextClientId;
                _nextClientId = clientId;
                p = _create("player" + clientId, string.Empty);
                _nextClientId = Math.Max(next, clientId + 1);
                return p;
            }
        }
    }
}
