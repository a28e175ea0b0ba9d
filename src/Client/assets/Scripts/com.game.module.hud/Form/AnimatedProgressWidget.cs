/*
 * Smoothly moves a progress bar's value toward a target at a set rate, with an optional particle
 * emitter shown while it rises and another fired when a rise completes. The target lives in
 * mNextValue, where -1 marks that no value has arrived yet. The first SetValue jumps straight to
 * its value, and later calls only change the target that OnUpdate chases frame by frame.
 * ShowEndEffect can suppress the end emitter, and UpdateIndicator keeps the rising emitter
 * centered on the bar's indicator.
 */
using UnityEngine;

namespace Gui
{
    public class AnimatedProgressWidget : ProgressWidget
    {
        public new const string TypeName = "animatedProgress";

        [BindAttribute("velocity")]
        public float AnimationVelocity
        {
            set
            {
                if (mAnimationVelocity != value)
                {
                    mAnimationVelocity = value;
                    Invalidate();
                }
            }
            get { return mAnimationVelocity; }
        }

        /// <summary>
        /// ShowEndEffect is not a bound attribute and Copy does not carry it; Reset sets it to
        /// true.
        /// </summary>
        public bool ShowEndEffect
        {
            set
            {
                mShowEndEffect = value;
            }
            get { return mShowEndEffect; }
        }

        [BindAttribute("animationEffect")]
        public string AnimationEffectName
        {
            set
            {
                if (mAnimationEffectName != value)
                {
                    mAnimationEffectName = value;
                    Invalidate();
                }
            }
            get { return mAnimationEffectName; }
        }
        
        [BindAttribute("effect")]
        public string EffectName
        {
            set
            {
                if (mEffectName != value)
                {
                    mEffectName = value;
                    Invalidate();
                }
            }
            get { return mEffectName; }
        }

        public AnimatedProgressWidget()
        {
            //NOTE: fckin attributes are set in constructor!!! :(
            if(GetType() == typeof(AnimatedProgressWidget))
                Reset();
        }

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            AnimatedProgressWidget aProgress = theWidget as AnimatedProgressWidget;
            if(aProgress != null) {
                mAnimationVelocity = aProgress.AnimationVelocity;
                mAnimationEffectName = aProgress.mAnimationEffectName;
                mEffectName = aProgress.mEffectName;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mAnimationVelocity = 0.1f;
            // Clearing the target to -1 makes the next SetValue apply at once.
            mNextValue = -1f;
            mShowEndEffect = true;
            mAnimationEffectName = string.Empty;
            mEffectName = string.Empty;
            mAnimationEffect = null;
            mEffect = null;
        }

        public override Widget Clone()
        {
            return new AnimatedProgressWidget().Copy(this);
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
			// The emitters are resolved here by name from the parent. SetValue and OnUpdate look
			// them up again if the cached one is missing or its Name no longer matches.
			mAnimationEffect = Parent.FindWidget(mAnimationEffectName) as ParticleEmitterWidget;
			mEffect = Parent.FindWidget(mEffectName) as ParticleEmitterWidget;
            Invalidate();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (mNextValue != -1f && mNextValue != mValue)
            {
                float lDelta = mNextValue - mValue;
				// Per-frame step is elapsed seconds times velocity. With velocity 0.25 and 0.1 s
				// frames, a move from 0 to 1 takes 40 frames, i.e. 4 seconds.
				float lValue = theDelta * mAnimationVelocity;
                // Once the step covers the rest of the distance, the value is set exactly to the
                // target so it never overshoots, and the emitters are switched.
                if (lValue >= Mathf.Abs(lDelta))
                {
                    mValue = mNextValue;
                    if (mAnimationEffect != null)
                        mAnimationEffect.StopEffect();
                    // The end emitter fires only after an increase and only if ShowEndEffect is
                    // on; a drop just stops the rising emitter.
                    if (mShowEndEffect && lDelta > 0f)
                    {
                        if (mEffect == null ? mEffectName.Length != 0 : mEffectName != mEffect.Name)
                            mEffect = Parent.FindWidget(mEffectName) as ParticleEmitterWidget;
                        if (mEffect != null)
                            mEffect.StartEffectEx();
                    }
                }
                else
                    mValue += Mathf.Sign(lDelta) * lValue;

                Invalidate();
            }
        }

        public override void SetValue(float theValue)
        {
            if (mNextValue == theValue)
                return;
			
            if (mNextValue == -1f)
            {
                // force set value only once while no value is set
                base.SetValue(theValue);
                // The target is read back from mValue so it matches what the base actually stored,
                // leaving nothing to animate.
                mNextValue = mValue;
            }
            else
            {
                // Clamped to 0..1: -0.2 becomes 0 and 1.3 becomes 1.
                mNextValue = Mathf.Clamp(theValue, 0f, 1f);
                if (mNextValue > mValue)
                {
                    // The rising emitter starts only when the new target is above the current
                    // value.
                    if (mAnimationEffect == null ? mAnimationEffectName.Length != 0 : mAnimationEffectName != mAnimationEffect.Name)
                        mAnimationEffect = Parent.FindWidget(mAnimationEffectName) as ParticleEmitterWidget;
                    if (mAnimationEffect != null)
                        mAnimationEffect.StartEffectEx();
                }
            }
        }

        public void ResetValue(float theValue)
        {
            // Sets the value immediately and aligns the target with it, which ends any animation
            // without starting or stopping emitters.
            base.SetValue(theValue);
            mNextValue = mValue;
        }

        public override void UpdateIndicator()
        {
            base.UpdateIndicator();
            if (mAnimationEffect != null)
            {
                mAnimationEffect.X = Position.X + mIndicatorPosition.X - (mAnimationEffect.Width >> 1);
                mAnimationEffect.Y = Position.Y + mIndicatorPosition.Y - (mAnimationEffect.Height >> 1);
            }
        }

        public bool isAnimated()
        {
            return (mNextValue != -1f) && !(mNextValue == mValue);
        }

        protected float mAnimationVelocity = 0.1f;
        protected float mNextValue = -1f;
        protected bool mShowEndEffect = true;
        protected string mAnimationEffectName = string.Empty;
        protected string mEffectName = string.Empty;

        private ParticleEmitterWidget mAnimationEffect = null;
        private ParticleEmitterWidget mEffect = null;
    }

}
