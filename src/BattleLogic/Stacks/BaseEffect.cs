using RPG;

namespace Battle1
{
    // An ability (buff, debuff, dot, hot, control...) that affects a stack for some rounds.
    public class BaseEffect
    {
        public AbilityBase  ability         { get; private set; }
        public uint         sourceStackId   { get; private set; }

        // Rounds left; a negative value means the effect lasts until the end of the battle.
        public int          remain          { get; set; }

        public BaseEffect(AbilityBase ability, uint sourceStackId, int remain)
        {
            this.ability = ability;
            this.sourceStackId = sourceStackId;
            this.remain = remain;
        }

        public bool isPermanent
        {
            get { return remain < 0; }
        }

        public bool isExpired
        {
            get { return remain == 0; }
        }

        // Called at the end of each round; returns true while the effect lasts.
        public bool onEndRound()
        {
            if (remain > 0)
            {
                --remain;
            }
            return !isExpired;
        }
    }
}
