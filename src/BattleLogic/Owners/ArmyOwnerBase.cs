using System.Collections.Generic;
using Battle1;
using Protocol;
using Units;

namespace BattleLogic1
{
    // A side's participant of a battle: a hero (player), a monster army (mob) or the owner of the pawns.
    public abstract class ArmyOwnerBase
    {
        public ObjectId     objectId    { get; protected set; }
        public SideType     startSide   { get; protected set; }
        public BattleLogic  bl          { get; private set; }

        protected ArmyOwnerBase(BattleLogic bl, ObjectId objectId, SideType startSide)
        {
            this.bl = bl;
            this.objectId = objectId;
            this.startSide = startSide;
        }

        public virtual bool isPlayer { get { return false; } }
        public virtual bool isMob    { get { return false; } }
        public virtual bool isPawn   { get { return false; } }

        public abstract uint getLevel();
        public abstract string getName();
        public abstract string getAvatar();

        // The stacks of this owner on the arena (dead ones too).
        public List<UnitStackBase> getStacks()
        {
            List<UnitStackBase> res = new List<UnitStackBase>();
            if (bl != null && bl.stackContainer != null)
            {
                bl.stackContainer.enumStacks(us => us.owner == objectId, res.Add, false);
            }
            return res;
        }

        public bool hasAliveStacks()
        {
            return getStacks().Exists(us => !us.isDead);
        }
    }
}
