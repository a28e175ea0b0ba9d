/*
 * Holds one battle participant's id, side, hero description, army, hot spells, active runes,
 * friend spells and escape lock, and writes them through serialize. Every reference field starts
 * as an empty object rather than null.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using SharedTypes;
using Battle1;

namespace BattleClientProtocol
{
    // A hero taking part in a battle, as the server sends it in InitBattleData.
    public class Player : IDataStruct
    {
        public Protocol.ObjectId        objectId        = Protocol.ObjectId.invalidId;
        public BattleHeroDescription    battleHeroDesc  = new BattleHeroDescription();
        public List<StackInitInfo>      army            = new List<StackInitInfo>();
        public HotSpells                hotSpells       = new HotSpells();
        public RunesData.Panels         activeRunes     = new RunesData.Panels();
        public BattleLogic1.FriendSpells friendSpells   = new BattleLogic1.FriendSpells();
        public bool                     isLockedEscapeFromBattle = false;
        /// <summary>
        /// The side is kept as an int so the saver can write it. The side property casts it to and
        /// from SideType, and it stays SideType.MAX_VAL until a side is assigned.
        /// </summary>
        private int                     _side           = (int)SideType.MAX_VAL;

        public SideType side
        {
            get { return (SideType)_side; }
            set { _side = (int)value; }
        }

        public Player()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref objectId.value);
            // The write order differs from the field order: the side goes second, right after the
            // id, and a reader must follow this order.
            saver.Add(ref _side);
            saver.Add(ref battleHeroDesc);
            saver.Add(ref army);
            saver.Add(ref hotSpells);
            saver.Add(ref activeRunes);
            saver.Add(ref friendSpells);
            saver.Add(ref isLockedEscapeFromBattle);
        }
    }
}
