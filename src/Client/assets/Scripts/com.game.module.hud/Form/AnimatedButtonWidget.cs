/*
 * Makes a button's text blink by swapping its color between an active and a non-active color at a
 * fixed interval while Animated is on. OnUpdate adds up elapsed time and derives a 0/1 frame from
 * it, toggling the color whenever the frame flips, but only in the Normal button state. Turning
 * Animated off zeroes the timer.
 */
using UnityEngine;
using Geom2d;

namespace Gui
{
    public class AnimatedButtonWidget : ButtonWidget
    {
        public new const string TypeName = "animated_button";

        [BindAttribute("animation_interval")]
        public float AnimationInterval
        {
            set { mAnimationInterval = value; }
            get { return mAnimationInterval; }
        }

        [BindAttribute("active_color")]
        public Color ActiveColor
        {
            set
            {
                mActiveColor = value;
                TextColor = mActiveColor;
            }
            get { return mActiveColor; }
        }

        [BindAttribute("non_active_color")]
        public Color NonActiveColor
        {
            set { mNonActiveColor = value; }
            get { return mNonActiveColor; }
        }

        public bool Animated
        {
            set
            {
                mAnimated = value;
                // Zeroing the timer makes the next run count its frames from zero again.
                if(!mAnimated)
                    mTime = 0f;
            }
            get { return mAnimated; }
        }

        public AnimatedButtonWidget()
        {
            //NOTE: fckin attributes are set in constructor!!! :(
            if(GetType() == typeof(AnimatedButtonWidget))
                Reset();
        }

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            // Only the bound settings are copied; the animation flag, timer and frame stay as
            // Reset left them.
            AnimatedButtonWidget aButton = theWidget as AnimatedButtonWidget;
            if(aButton != null) {
                mAnimationInterval = aButton.mAnimationInterval;
                mActiveColor = aButton.mActiveColor;
                mNonActiveColor = aButton.mNonActiveColor;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
            // When the constructor calls this, it replaces the 0.7 field initializer with one
            // second.
            mAnimationInterval = 1f;
            mAnimated = false;
            mAnimatedFrame = 0;
            mTime = 0f;
            TextColor = mActiveColor;
        }

        public override Widget Clone()
        {
            return new AnimatedButtonWidget().Copy(this);
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (Animated)
            {
                mTime += theDelta;
                if (mState == ButtonState.Normal) //do not animate down event
                {
                    // The frame is the whole number of elapsed intervals modulo 2. With a 1 s
                    // interval, mTime 2.3 gives 2 % 2 = 0 and 3.1 gives 1, so the color flips once
                    // per interval.
                    uint lFrame = ((uint)(mTime / mAnimationInterval)) % 2;
                    if (mAnimatedFrame != lFrame)
                    {
                        // If TextColor matches neither color, it is set to the non-active one.
                        TextColor = (TextColor == mNonActiveColor) ?
                            mActiveColor : mNonActiveColor;
                        mAnimatedFrame = lFrame;
                        Invalidate();
                    }
                }
            }


        }

        protected bool mAnimated;
        protected float mTime;
        protected float mAnimationInterval = 0.7f; // seconds
        protected uint mAnimatedFrame;
        protected Color mActiveColor;
        protected Color mNonActiveColor;
    }

}
