/*
 * Plays a frame-grid image as an animation by advancing a fractional frame counter by elapsed time
 * times frames per second. OnUpdate moves mFFrame, wraps it when looping, and copies its whole
 * part into the inherited mFrame, invalidating only when that index changes. Without looping, it
 * stops on the last frame. OnUpdateSequence draws the frame chosen from mFFrame. The fps, is_play
 * and loop settings are also exposed as named string attributes with indices 4 to 6.
 */
using System;
using Graphics;
using System.Globalization;

namespace Gui
{
    public class AnimationWidget : ImageWidget
    {
        new public const string TypeName = "animation";

        /// <summary>
        /// Fractional playback position in frames; OnUpdate truncates it into mFrame.
        /// </summary>
        protected float mFFrame;
        protected float mFps;
        protected bool mIsPlay;
        protected bool mLoop = true;

        public AnimationWidget()
            : base()
        {
            if (GetType() == typeof(AnimationWidget))
            {
                Reset();
            }
        }

        public float Fps
        {
            get { return mFps; }
            set { mFps = value; }
        }
        public bool IsPlay
        {
            get { return mIsPlay; }
            // Setting true always goes through Start, which rewinds to frame 0 even if the
            // animation is already playing. Setting false only stops playback and keeps the
            // current frame.
            set
            {
                if (value)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        public bool Loop
        {
            get { return mLoop; }
            set { mLoop = value; }
        }

        /// <summary>
        /// Normalized position across the grid. With 4 columns and 2 rows (8 frames), an mFFrame of
        /// 3.5 reads as 3.5/7 = 0.5. The setter raises negative values to 0 and scales back the
        /// same way.
        /// </summary>
        public float Value
        {
            get
            {
                if (mImage.IsValid)
                {
                    return mFFrame / (mImage.Rows * mImage.Cols - 1);
                }
                else
                {
                    return 0.0f;
                }
            }
            set
            {
                float val = value;
                if (val < 0.0f) val = 0.0f;

                mFFrame = val * (mImage.Rows * mImage.Cols - 1);
                Invalidate();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            AnimationWidget widget = theWidget as AnimationWidget;
            if (widget != null)
            {
                mFps = widget.Fps;
                mFFrame = widget.ImageFrame;
                mIsPlay = widget.IsPlay;
                mLoop = widget.Loop;
            }
            return this;
        }
        public override void Reset()
        {
            base.Reset();
            mFps = 0.0f;
            mFFrame = 0.0f;
            mIsPlay = false;
            mLoop = true;
        }

        public override Widget Clone()
        {
            return new AnimationWidget().Copy(this);
        }
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (mIsPlay)
            {
                // Example: fps 10 and delta 0.05 advance 0.5 frames. When looping over 8 frames, a
                // position of 9.3 wraps to 1.3.
                mFFrame += theDelta * mFps;
                float frameCount = mImage.Cols * mImage.Rows;
                if (mLoop && frameCount > 0 && mFFrame >= frameCount)
                {
                    mFFrame %= frameCount;
                }

                if (mFrame != (uint)mFFrame)
                {
                    // Without looping, once mFrame is at or past the last frame index, the next
                    // change pins both counters to the last frame and stops playback.
                    if (mLoop || mFrame < mImage.Cols * mImage.Rows - 1)
                    {
                        mFrame = (uint)mFFrame;
                    }
                    else
                    {
                        mFrame = mImage.Cols * mImage.Rows - 1;
                        mFFrame = mFrame;
                        Stop();
                    }
                    Invalidate();
                }
            }
        }
        public override void OnUpdateSequence()
        {
            if (mImage.IsValid)
            {
                // Picks the frame rect from the truncated mFFrame rather than from mFrame.
                Sequencer.PushImage(mSequence, WorldRect, mImage, mImage.GetFrameRect((uint)mFFrame));
            }
        }

        /// <summary>
        /// Attribute indices: fps uses begin (4), is_play is 5 and loop is 6. end (7) is also the
        /// reported attribute count.
        /// </summary>
        enum AnimationWidgetAttributes
        {
            begin = 4,
            is_play,
            loop,
            end
        };
        protected static readonly string[] mAttrNames = { "fps", "is_play", "loop" };
        /// <summary>
        /// Names are matched exactly; any name not in mAttrNames falls through to the base lookup.
        /// </summary>
        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; ++i)
            {
                if (mAttrNames[i] == theName)
                {
                    return i + (int)AnimationWidgetAttributes.begin;
                }
            }
            return base.GetAttributeIndex(theName);
        }
        public override string GetAttributeName(int theIndex)
        {
            if (
                theIndex >= (int)AnimationWidgetAttributes.begin &&
                theIndex < (int)AnimationWidgetAttributes.end
                )
            {
                return mAttrNames[theIndex - (int)AnimationWidgetAttributes.begin];
            }
            return base.GetAttributeName(theIndex);
        }
        public override int GetAttrubuteCount()
        {
            return (int)AnimationWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            AnimationWidgetAttributes idx = (AnimationWidgetAttributes)theIndex;
            switch (idx)
            {
                case AnimationWidgetAttributes.begin:
                    // Parsed with the invariant culture, so a period is always the decimal
                    // separator.
                    mFps = Convert.ToSingle(theValue, CultureInfo.InvariantCulture);
                    return true;
                case AnimationWidgetAttributes.is_play:
                    // Any nonzero integer means true. This sets the flag directly without Start,
                    // so the frame position is not rewound. Text that is not an unsigned integer
                    // makes Convert throw.
                    mIsPlay = Convert.ToUInt32(theValue) == 0 ? false : true;
                    return true;
                case AnimationWidgetAttributes.loop:
                    mLoop = Convert.ToUInt32(theValue) == 0 ? false : true;
                    return true;
            }

            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            AnimationWidgetAttributes idx = (AnimationWidgetAttributes)theIndex;
            switch (idx)
            {
                case AnimationWidgetAttributes.begin:
                    theValue = mFps.ToString(CultureInfo.InvariantCulture);
                    return true;
                case AnimationWidgetAttributes.is_play:
                    // Booleans are written as "1" or "0", the form SetAttribute reads back.
                    theValue = mIsPlay == true ? "1" : "0";
                    return true;
                case AnimationWidgetAttributes.loop:
                    theValue = mLoop == true ? "1" : "0";
                    return true;
            }

            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            bool rslt = true;
            AnimationWidgetAttributes idx = (AnimationWidgetAttributes)_index;
            switch (idx)
            {
                case AnimationWidgetAttributes.begin:
                    return mFps == 0.0f;
                case AnimationWidgetAttributes.is_play:
                    return mIsPlay == false;
                case AnimationWidgetAttributes.loop:
                    // The loop default is true, matching Reset; rslt just holds that true.
                    return mLoop == rslt;
            }

            return base.IsDefaultAttribute(_index);
        }
        /// <summary>
        /// Rewinds both counters before playing, so each start begins at frame 0.
        /// </summary>
        public void Start()
        {
            mFFrame = 0.0f;
            mFrame = 0;
            mIsPlay = true;
        }

        public void Stop()
        {
            mIsPlay = false;
        }
    }
}
