using Common.Logger;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// The mouse cursor. The cursor is named: "" is the system arrow, other names ("kg_take", "kg_nopath",
    /// "cancel", a widget's CursorName from Widget.GetCursor) are images that ResourceManager.GetCursorImage
    /// finds. GuiSystem tells the mouse position every frame (Update) and draws the cursor last (Draw), its hot
    /// spot on the mouse position; a cursor without an image leaves the system arrow.
    /// </summary>
    public class CursorManager
    {
        private static readonly Logger _Log = Logger.get(typeof(CursorManager));
        private static CursorManager mInstance;

        public const string DefaultCursor = "";

        protected string mCursorName = DefaultCursor;
        protected Graphics.Image mImage = null;
        protected Geom2d.Vector mHotSpot = Geom2d.Vector.Empty;
        protected Geom2d.Vector mPosition = Geom2d.Vector.Empty;
        protected bool mVisible = true;
        protected readonly System.Collections.Generic.HashSet<string> mMissing = new System.Collections.Generic.HashSet<string>();

        public static CursorManager Singleton
        {
            get
            {
                if (null == mInstance)
                    mInstance = new CursorManager();
                return mInstance;
            }
        }

        public string CursorName { get { return mCursorName; } }
        /// <summary>The mouse position in screen pixels, top-left origin.</summary>
        public Geom2d.Vector Position { get { return mPosition; } }
        public Geom2d.Vector HotSpot { get { return mHotSpot; } }
        /// <summary>The image of the current cursor, null for the system arrow.</summary>
        public Graphics.Image Image { get { return mImage; } }
        public bool Visible { get { return mVisible; } set { mVisible = value; } }

        /// <summary>Makes theName the current cursor (null or "" is the system arrow).</summary>
        public void SetCursor(string theName)
        {
            string aName = theName ?? DefaultCursor;
            if (aName == mCursorName)
                return;
            mCursorName = aName;
            mHotSpot = Geom2d.Vector.Empty;
            mImage = null;
            if (aName.Length > 0)
            {
                Graphics.Image aImage = ResourceManager.Singleton.GetCursorImage(aName, out mHotSpot);
                if (null != aImage && aImage.IsValid)
                    mImage = aImage;
                else if (mMissing.Add(aName))
                    _Log.Warn("No image for cursor {0}: the system arrow stays", aName);
            }
            Screen.showCursor = null == mImage;
        }

        public void Update(Geom2d.Vector theMousePosition)
        {
            mPosition = theMousePosition;
        }

        /// <summary>Draws the current cursor image at the mouse position (nothing for the system arrow).</summary>
        public void Draw()
        {
            if (!mVisible || null == mImage || !mImage.IsValid)
                return;
            Geom2d.Rect aFrame = mImage.GetFrameRect(0);
            Geom2d.Vector aTopLeft = mPosition - mHotSpot;
            GUI.DrawTexture(new UnityEngine.Rect(aTopLeft.x, aTopLeft.y, aFrame.Width, aFrame.Height), mImage.Texture);
        }
    }
}
