using Storage;

namespace RPG
{
    // The answer of a stack hit in melee: it strikes back, with a chance, once a round or at every hit.
    public class CounterattackAbility : AbilityBase
    {
        public bool oncePerRound    { get; private set; }
        public uint chanceActivate  { get; private set; }   // percent

        public CounterattackAbility()
        {
            oncePerRound = true;
            chanceActivate = 100;
        }

        // Reads the counterattack's own items of its ability description.
        public void deserializeCounterattack(CStorageFolder from)
        {
            Deserialize(from);
            oncePerRound = from.GetItemAsBool("once_per_round", true);
            chanceActivate = System.Math.Min(100u, from.GetItemAsUInt("chance", 100));
        }

        // Whether a counterattack happens: rollPercent is a random value in [0, 100).
        public bool tryActivate(bool alreadyUsedInRound, int rollPercent)
        {
            if (oncePerRound && alreadyUsedInRound)
            {
                return false;
            }
            return rollPercent < chanceActivate;
        }
    }
}
