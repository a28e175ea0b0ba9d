using System.Collections.Generic;
using Network.Core.BinSaver;
using Battle1;

namespace BattleClientProtocol
{
    // A monster army (an army template of the static data) taking part in a battle.
    public class Mob : IDataStruct
    {
        public Protocol.ObjectId    objectId        = Protocol.ObjectId.invalidId;
        public uint                 armyTemplateId  = uint.MaxValue;
        public string               name            = string.Empty;
        public string               avatar          = string.Empty;
        public uint                 level           = 0;
        public List<StackInitInfo>  army            = new List<StackInitInfo>();

        // The second tutorial battle is fought against a mob that looks like a friend of the player.
        public bool                 is2stTutorialFriend = false;
        public int                  sexFor2stTutorialBattle = 0;
        private int                 _side           = (int)SideType.MAX_VAL;

        public SideType side
        {
            get { return (SideType)_side; }
            set { _side = (int)value; }
        }

        public Mob()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref objectId.value);
            saver.Add(ref _side);
            saver.Add(ref armyTemplateId);
            saver.Add(ref name);
            saver.Add(ref avatar);
            saver.Add(ref level);
            saver.Add(ref army);
            saver.Add(ref is2stTutorialFriend);
            saver.Add(ref sexFor2stTutorialBattle);
        }
    }
}
