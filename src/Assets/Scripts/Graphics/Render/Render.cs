using Common.Logger;

namespace Graphics
{
    /// <summary>
    /// The frame of GUI drawing. GuiSystem.OnGUI brackets Manager.Draw with Begin and End; between them the
    /// widgets place their BatchedRender geometries (Widget.Draw / OnDraw), and after End the batched
    /// geometries are refreshed and drawn.
    /// </summary>
    public class Render
    {
        private static readonly Logger _Log = Logger.get(typeof(Render));
        private static Render mInstance;

        protected bool mInFrame = false;
        protected int mFrame = 0;

        public static Render Singleton
        {
            get
            {
                if (null == mInstance)
                    mInstance = new Render();
                return mInstance;
            }
        }

        /// <summary>True between Begin and End.</summary>
        public bool InFrame { get { return mInFrame; } }
        /// <summary>The number of frames begun.</summary>
        public int Frame { get { return mFrame; } }

        public void Begin()
        {
            if (mInFrame)
                _Log.Warn("Render.Begin: frame {0} was not ended", mFrame);
            mInFrame = true;
            ++mFrame;
        }

        public void End()
        {
            if (!mInFrame)
                _Log.Warn("Render.End without Begin");
            mInFrame = false;
        }
    }
}
