/*
 * Carries one friend-spell cast as four fields that serialize writes in a fixed order. The default
 * constructor leaves both ids at ObjectId.invalidId, targetId at 0 and spellId at uint.MaxValue.
 */
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // The hero casts the spell of a friend (heroId) on a stack.
    public class ActionUseFriendSpell : IDataStruct
    {
        public Protocol.ObjectId    casterId    = Protocol.ObjectId.invalidId;
        public Protocol.ObjectId    heroId      = Protocol.ObjectId.invalidId;
        public uint                 targetId    = 0;
        public uint                 spellId     = uint.MaxValue;

        public ActionUseFriendSpell()
        {
        }

        public ActionUseFriendSpell(Protocol.ObjectId casterId, Protocol.ObjectId heroId, uint targetId, uint spellId)
        {
            this.casterId = casterId;
            this.heroId = heroId;
            this.targetId = targetId;
            this.spellId = spellId;
        }

        public void serialize(ISaver saver)
        {
            // Each ObjectId is written through its value field. A reader must take casterId,
            // heroId, targetId and spellId in this same order.
            saver.Add(ref casterId.value);
            saver.Add(ref heroId.value);
            saver.Add(ref targetId);
            saver.Add(ref spellId);
        }
    }
}
