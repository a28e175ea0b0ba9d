/*
 * Carries a scroll cast by a caster on a target stack. serialize writes the caster's raw id, then
 * the target, then the scroll id, and the reading side must follow that order.
 */
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // The hero casts a spell scroll of its hot spells panel on a stack.
    public class ActionUseSpell : IDataStruct
    {
        public Protocol.ObjectId    casterId        = Protocol.ObjectId.invalidId;
        public uint                 targetId        = 0;
        public uint                 itemScrollId    = uint.MaxValue;

        public ActionUseSpell()
        {
        }

        public ActionUseSpell(Protocol.ObjectId casterId, uint targetId, uint itemScrollId)
        {
            this.casterId = casterId;
            this.targetId = targetId;
            this.itemScrollId = itemScrollId;
        }

        public void serialize(ISaver saver)
        {
            // An instance built by the default constructor writes itemScrollId as uint.MaxValue
            // unless the field is set.
            saver.Add(ref casterId.value);
            saver.Add(ref targetId);
            saver.Add(ref itemScrollId);
        }
    }
}
