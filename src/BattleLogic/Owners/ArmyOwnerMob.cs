/*
 * Wraps a protocol mob description as a battle participant: the constructor copies the id, side,
 * display data and tutorial fields once, and the getters return the stored copies. Nothing here
 * changes after construction.
 */
using BattleClientProtocol;

namespace BattleLogic1
{
    public class ArmyOwnerMob : ArmyOwnerBase
    {
        private readonly string _name;
        private readonly string _avatar;
        private readonly uint _level;

        public uint armyTemplateId          { get; private set; }
        public bool is2stTutorialFriend     { get; private set; }
        public int  sexFor2stTutorialBattle { get; private set; }

        /// <summary>
        /// data must not be null, because its objectId and side are read for the base constructor
        /// before this body runs.
        /// </summary>
        public ArmyOwnerMob(BattleLogic bl, Mob data)
            : base(bl, data.objectId, data.side)
        {
            armyTemplateId = data.armyTemplateId;
            is2stTutorialFriend = data.is2stTutorialFriend;
            sexFor2stTutorialBattle = data.sexFor2stTutorialBattle;
            _name = data.name;
            _avatar = data.avatar;
            _level = data.level;
        }

        public override bool isMob { get { return true; } }

        public override uint getLevel()
        {
            return _level;
        }

        // A text id, except for the friend of the second tutorial battle, whose name is a real name.
        public override string getName()
        {
            return _name;
        }

        public override string getAvatar()
        {
            return _avatar;
        }
    }
}
