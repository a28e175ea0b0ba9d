/*
 * Holds a battle's full state: the round and time, one StackSnapshot per stack, each player's
 * runes and friend spells, and the current wave number. Player data is matched by the
 * playerObjectId inside each list entry, not by position in the list. getStack finds a stack by
 * its id.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // The whole state of a battle; the server sends it with each turn and when a battle is restored.
    public class WorldSnapshot : IDataStruct
    {
        /// <summary>
        /// One rune of a player, with its item id, rune id and whether it has been activated. Both
        /// ids default to uint.MaxValue.
        /// </summary>
        public class RuneInfo : IDataStruct
        {
            public uint itemId          = uint.MaxValue;
            public uint runeId          = uint.MaxValue;
            public bool alreadyActivate = false;

            public void serialize(ISaver saver)
            {
                saver.Add(ref itemId);
                saver.Add(ref runeId);
                saver.Add(ref alreadyActivate);
            }
        }

        public class PlayerRunesInfo : IDataStruct
        {
            public Protocol.ObjectId    playerObjectId  = Protocol.ObjectId.invalidId;
            public List<RuneInfo>       listRunes       = new List<RuneInfo>();

            public void serialize(ISaver saver)
            {
                saver.Add(ref playerObjectId.value);
                saver.Add(ref listRunes);
            }
        }

        public class PlayerFriendSpells : IDataStruct
        {
            public Protocol.ObjectId        playerObjectId  = Protocol.ObjectId.invalidId;
            public BattleLogic1.FriendSpells friendSpells   = new BattleLogic1.FriendSpells();

            public void serialize(ISaver saver)
            {
                saver.Add(ref playerObjectId.value);
                saver.Add(ref friendSpells);
            }
        }

        public int                          roundNumber     = 0;
        public float                        battleTime      = 0.0f;
        public List<StackSnapshot>          stacks          = new List<StackSnapshot>();
        public List<PlayerRunesInfo>        listRunes       = new List<PlayerRunesInfo>();
        public List<PlayerFriendSpells>     listFriendSpells = new List<PlayerFriendSpells>();
        public int                          currentWaveNum  = 0;

        /// <summary>
        /// A linear search that returns the first stack with the given id, or null when the list is
        /// null or holds no match. With stacks {3, 8}, getStack(8) returns the second entry and
        /// getStack(5) returns null.
        /// </summary>
        public StackSnapshot getStack(uint stackId)
        {
            return (stacks == null) ? null : stacks.Find(s => s.stackId == stackId);
        }

        /// <summary>
        /// Fields are written in declaration order. A reader must take the round, time, stacks,
        /// runes, friend spells and wave number in that order.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref roundNumber);
            saver.Add(ref battleTime);
            saver.Add(ref stacks);
            saver.Add(ref listRunes);
            saver.Add(ref listFriendSpells);
            saver.Add(ref currentWaveNum);
        }
    }
}
