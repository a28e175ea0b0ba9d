// Stand-in for the game's servers: what the quests part keeps of each player: the quests taken and done, the
// conversation open with an actor, the experience and the level it gives, the nodes unlocked with their key, the
// victories toward the valor medals and the medals earned.
using System;
using System.Collections.Generic;
using Logic;
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        public readonly List<ActiveQuestDescription> quests = new List<ActiveQuestDescription>();
        public readonly List<ArchiveQuest> questHistory = new List<ArchiveQuest>();

        /// <summary>The conversation open with an actor (0: none) and the quest it is about.</summary>
        public int chatId;
        /// <summary>Numbers the conversations and the valor medal rewards (from 1).</summary>
        public int sessionNumber;
        public uint chatQuest = uint.MaxValue;

        /// <summary>The nodes (global ids) that the hero opened by buying their key.</summary>
        public readonly HashSet<uint> unlockedNodes = new HashSet<uint>();

        /// <summary>Victories on the nodes that have a valor medal (global ids), and the medals earned.</summary>
        public readonly Dictionary<uint, uint> valorVictories = new Dictionary<uint, uint>();
        public readonly HashSet<uint> valorMedals = new HashSet<uint>();
        /// <summary>The valor medal reward that waits for the hero's choice: its session (0: none) and its node.</summary>
        public int valorSession;
        public uint valorRewardNode;

        public ActiveQuestDescription activeQuest(uint uid)
        {
            return quests.Find(q => q.UID == uid);
        }

        public bool hasDone(uint uid)
        {
            return questHistory.Exists(q => q.UID == uid && q.completed);
        }

        /// <summary>The actor's quests that the hero may take: neither taken nor done (in the order of the data).</summary>
        public List<QuestRules> offers(World world, uint actorUid)
        {
            return world.quests.FindAll(q => q.quest.ActorUID == actorUid && activeQuest(q.uid) == null && !hasDone(q.uid));
        }

        /// <summary>
        /// Sets the experience: the level becomes the one that the experience table gives (up to the last level; it
        /// never goes down). The level-up data when the level rose, else null.
        /// </summary>
        public LevelUpData setExp(uint value, World world)
        {
            uint old = level;
            exp = value;
            uint reached = (uint)Math.Max(1, Math.Min(world.expTable.getLvlByExp(exp), Math.Max(1, world.maxLevel)));
            if (reached <= old)
            {
                return null;
            }
            level = reached;
            int leadership = (int)world.leadershipOfLevel(level) - (int)world.leadershipOfLevel(old);
            return new LevelUpData((int)level, (int)(level - old), leadership, 0, 0);
        }

        /// <summary>Why the node is closed to the hero (NodeActivityFlags bits, 0: open): a level above his, or a lock
        /// that enough friends or its key opens.</summary>
        public uint nodeLockFlags(NodeDescription node, uint globalNodeId)
        {
            ActivityInfo info = node != null ? node.activityInfo : null;
            if (info == null)
            {
                return 0;
            }
            uint flags = info.minLevel > level ? NodeActivityFlags.LOCK_BY_CONDITION : 0;
            bool opened = unlockedNodes.Contains(globalNodeId) || (info.friendsCount > 0 && Math.Max(friends.Count, friendsPlaying) >= info.friendsCount);
            if (!opened)
            {
                flags |= info.flags & ~NodeActivityFlags.LOCK_BY_CONDITION;
            }
            return flags;
        }
    }
}
