using UnityEngine;

namespace Battle
{
    // Plays the animations of a stack's model: knows whether one is playing (busy), whether the idle "rare"
    // animation already played, and keeps the model hidden for a delay (a stack entering with an effect).
    public class UnitPlayer
    {
        private readonly UnitStack _stack;
        private float _busyUntil = -1.0f;
        private float _visibleFrom = -1.0f;

        public GameObject   gameObject  { get; private set; }
        public bool         isPlayedRare { get; set; }

        public UnitPlayer(UnitStack stack, GameObject model)
        {
            _stack = stack;
            gameObject = model;
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        // The transform the unit's bars follow (the model's root).
        public Transform rootDummyTransform
        {
            get { return gameObject.transform; }
        }

        // Height of a creature's head over its cell, in model units (effects and tooltips aim at it).
        public const float HeadHeight = 2.0f;

        // The head of the model, relative to the model's position.
        public Vector3 effectHeadPoint
        {
            get { return new Vector3(0.0f, HeadHeight * gameObject.transform.localScale.y, 0.0f); }
        }

        public bool isBusy
        {
            get { return Time.time < _busyUntil; }
        }

        public bool isVisible
        {
            get { return Time.time >= _visibleFrom; }
        }

        public void play(float duration)
        {
            _busyUntil = Time.time + duration;
            _stack.notifyAnimation(true);
        }

        public void stop()
        {
            _busyUntil = -1.0f;
            _stack.notifyAnimation(false);
        }

        public void setDelayBeforeVisible(float delay)
        {
            _visibleFrom = Time.time + delay;
        }

        // Plays the reaction of a stack to an ability used on it (hit, heal, buff...).
        public void interaction(UnitAnimationManager.InteractionData data)
        {
            if (data == null)
            {
                return;
            }
            play(data.duration);
            _stack.notifyDataChanged();
        }
    }
}
