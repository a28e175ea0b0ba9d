using Common.Logger;

namespace Gui
{
    /// <summary>
    /// An atlas declared to the ResourceManager: the element list (XML) and the texture share the resource
    /// path Path ("textures/interface/atlases/main" is main.xml and main.png in that folder). The element
    /// list is read on first use; the texture is loaded when an image is asked for and unloaded by Upload.
    /// </summary>
    public class AtlasResource
    {
        private static readonly Logger _Log = Logger.get(typeof(AtlasResource));

        protected readonly string mId;
        protected readonly string mPath;
        protected readonly Graphics.Atlas mAtlas = new Graphics.Atlas();
        protected bool mDescribed = false;
        protected bool mFailed = false;

        public AtlasResource(string theId, string thePath)
        {
            mPath = thePath ?? string.Empty;
            mId = string.IsNullOrEmpty(theId) ? mPath : theId;
        }

        public string Id { get { return mId; } }
        public string Path { get { return mPath; } }
        public Graphics.Atlas Atlas { get { return mAtlas; } }
        /// <summary>The element list has been read.</summary>
        public bool IsDescribed { get { return mDescribed; } }
        /// <summary>The texture is in memory.</summary>
        public bool IsLoaded { get { return mAtlas.IsValid; } }

        /// <summary>Reads the element list once.</summary>
        public bool Describe()
        {
            if (mDescribed) return true;
            if (mFailed) return false;
            int aSlash = mPath.LastIndexOf('/');
            string aFolder = aSlash < 0 ? string.Empty : mPath.Substring(0, aSlash);
            string aName = aSlash < 0 ? mPath : mPath.Substring(aSlash + 1);
            mAtlas.Reset();
            if (!mAtlas.Load(mPath, aFolder, aName))
            {
                mFailed = true;
                return false;
            }
            mDescribed = true;
            return true;
        }

        public bool ContainImage(string theId)
        {
            return Describe() && mAtlas.ContainImage(theId);
        }

        /// <summary>The image theId of this atlas (its texture loaded if needed), null when it has none.</summary>
        public Graphics.Image GetImage(string theId)
        {
            if (!ContainImage(theId)) return null;
            if (!mAtlas.IsValid && !mAtlas.LoadTexture())
            {
                _Log.Warn("Atlas {0}: can't load the texture of {1}", mPath, theId);
                return null;
            }
            return mAtlas.GetImage(theId);
        }

        /// <summary>Unloads the texture; the element list stays, and the texture loads again on the next GetImage.</summary>
        public void Upload()
        {
            mAtlas.Release();
        }

        public override string ToString()
        {
            return string.Format("atlas {0} ({1})", mId, mPath);
        }
    }
}
