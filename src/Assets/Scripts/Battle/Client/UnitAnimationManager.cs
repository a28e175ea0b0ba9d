/*
 * Starts named one-shot animations through the stack's UnitPlayer, which counts as busy for
 * DefaultAnimationTime, and records the last name it accepted.
 */
using Common.Logger;

namespace Battle
{
    // Chooses the animations of a stack; the reaction to the last ability used on it waits in interactionData
    // until its time comes (Arena.waitInteractionForSpeelUse).
    public class UnitAnimationManager
    {
        private static readonly Logger _log = Logger.get(typeof(UnitAnimationManager));

        public const float DefaultAnimationTime = 1.0f;

        public class InteractionData
        {
            public string   animationName;
            public float    duration;
            public uint     sourceStackId;
            public uint     abilityId;

            public InteractionData(string animationName, float duration, uint sourceStackId, uint abilityId)
            {
                this.animationName = animationName;
                this.duration = duration;
                this.sourceStackId = sourceStackId;
                this.abilityId = abilityId;
            }
        }

        private readonly UnitStack _stack;

        public InteractionData  interactionData     { get; set; }
        public string           currentAnimation    { get; private set; }

        public UnitAnimationManager(UnitStack stack)
        {
            _stack = stack;
        }

        /// <summary>
        /// Without force, a request is dropped while the player is still busy, so an earlier
        /// animation is not cut short; force overrides that. An empty name is logged and ignored.
        /// The name "rare" also flags the player so the rare idle counts as played. Each accepted
        /// call keeps the player busy for DefaultAnimationTime, e.g. 1 second from now, whatever
        /// the clip.
        /// </summary>
        public void playOnce(string animationName, bool force)
        {
            if (_stack.player.isBusy && !force)
            {
                return;
            }
            if (string.IsNullOrEmpty(animationName))
            {
                _log.Error("UnitAnimationManager.playOnce(): no animation name");
                return;
            }
            currentAnimation = animationName;
            if (animationName == "rare")
            {
                _stack.player.isPlayedRare = true;
            }
            _stack.player.play(DefaultAnimationTime);
        }
    }
}
