/*
 * Turns a protocol Player into a hero participant. A missing hero description, hot spell set or
 * friend spell set is replaced by an empty object, so the level, name and avatar getters can read
 * battleHeroDesc without a check. Runes are handled by a RunesInBattle object that is given this
 * owner.
 */
using BattleClientProtocol;
using SharedTypes;

namespace BattleLogic1
{
    public class ArmyOwnerPlayer : ArmyOwnerBase
    {
        public BattleHeroDescription    battleHeroDesc  { get; private set; }
        public HotSpells                hotSpells       { get; private set; }
        public FriendSpells             friendSpells    { get; set; }
        public RunesInBattle            runesInBattle   { get; private set; }
        public bool                     isLockedEscapeFromBattle { get; private set; }

        public ArmyOwnerPlayer(BattleLogic bl, Player data)
            : base(bl, data.objectId, data.side)
        {
            battleHeroDesc = data.battleHeroDesc ?? new BattleHeroDescription();
            hotSpells = data.hotSpells ?? new HotSpells();
            friendSpells = data.friendSpells ?? new FriendSpells();
            isLockedEscapeFromBattle = data.isLockedEscapeFromBattle;

            // The rune holder is created even when the player sent no active runes, so
            // runesInBattle is never null; init runs only when there is a list to read.
            runesInBattle = new RunesInBattle(this);
            if (data.activeRunes != null)
            {
                runesInBattle.init(data.activeRunes);
            }
        }

        public override bool isPlayer { get { return true; } }

        // A bot that plays for a hero (asynchronous pvp, tutorials).
        public bool isFakePlayer
        {
            get { return objectId.isFakePlayer; }
        }

        public override uint getLevel()
        {
            return battleHeroDesc.level;
        }

        public override string getName()
        {
            return battleHeroDesc.name;
        }

        public override string getAvatar()
        {
            return battleHeroDesc.avatar;
        }
    }
}
