/*
 * Reads the index once into entry tables, and each getter uses them to decide where an id is
 * loaded from. Loaded images, fonts and sounds are cached by id. Ids whose texture or clip failed
 * to load go into a missing set, so they are not loaded again and are warned about only once.
 * Images are handed out as clones of the cached original. Sounds are handed out as the cached
 * objects and can be dropped again with UploadSound. Atlas textures are loaded by AtlasResource
 * and unloaded through UploadAtlases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Common.Logger;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// The GUI's images, fonts, sounds and cursors by id.
    ///
    /// An id is a resource path ("textures/interface/buttons/ok" loads the texture at that path through
    /// ResourcesEx). The optional index IndexPath (a Resources XML text) declares what a bare path can't say:
    ///   &lt;resources&gt;
    ///     &lt;image id="..." path="..." rows="1" cols="1"/&gt;
    ///     &lt;atlas id="..." path="textures/interface/atlases/main"/&gt;   (main.xml: &lt;elements&gt;&lt;element path rect rows cols/&gt;)
    ///     &lt;font id="..." size="14"/&gt;
    ///     &lt;cursor id="kg_take" path="..." hotspot="x,y"/&gt;
    ///     &lt;sound id="..." path="..." volume="1" auto_upload="false"/&gt;
    ///   &lt;/resources&gt;
    /// An image id is looked up among the declared images, then in the declared atlases (element paths), then
    /// loaded as a texture path. "Upload" means unloading from memory (UploadSound, UploadAtlases).
    /// </summary>
    public class ResourceManager
    {
        private static readonly Logger _Log = Logger.get(typeof(ResourceManager));
        private static ResourceManager mInstance;

        /// <summary>
        /// The Singleton getter reads this on first access. A missing asset leaves every table
        /// empty, so every id falls back to being its own path.
        /// </summary>
        public const string IndexPath = "gui/resources";
        /// <summary>Where a cursor's image is when the index doesn't declare the cursor: CursorFolder + name (RPG_Consts.CURSOR_PATH).</summary>
        public const string CursorFolder = RPG.RPG_Consts.CURSOR_PATH + "/";
        public const string DefaultFontId = "default";

        /// <summary>
        /// Rows and Cols default to 1, which is also what ToUInt gives for a missing, zero or
        /// unparsable attribute. LoadImage copies them onto each image it creates from the entry.
        /// </summary>
        protected class ImageEntry
        {
            public string Path;
            public uint Rows = 1;
            public uint Cols = 1;
        }

        /// <summary>
        /// These defaults also serve undeclared ids, for which GetSound builds an entry with only
        /// Path set.
        /// </summary>
        protected class SoundEntry
        {
            public string Path;
            public float Volume = 1.0f;
            public bool AutoUpload = false;
        }

        /// <summary>
        /// HotSpot is subtracted from the mouse position by CursorManager.Draw, so hotspot "8,8"
        /// draws the image 8 pixels left of and above the pointer.
        /// </summary>
        protected class CursorEntry
        {
            public string Path;
            public Geom2d.Vector HotSpot = Geom2d.Vector.Empty;
        }

        /// <summary>
        /// Declared entries keyed by id. ReadEntry writes through the indexer, so a later entry
        /// with the same id replaces the earlier one.
        /// </summary>
        protected readonly Dictionary<string, ImageEntry> mImageEntries = new Dictionary<string, ImageEntry>();
        protected readonly Dictionary<string, SoundEntry> mSoundEntries = new Dictionary<string, SoundEntry>();
        protected readonly Dictionary<string, CursorEntry> mCursorEntries = new Dictionary<string, CursorEntry>();
        protected readonly Dictionary<string, int> mFontSizes = new Dictionary<string, int>();
        /// <summary>
        /// Atlases keep index order and duplicates are all kept. GetImage asks them in this order,
        /// so the first atlas that contains an element path provides it.
        /// </summary>
        protected readonly List<AtlasResource> mAtlases = new List<AtlasResource>();

        /// <summary>
        /// mImages holds the originals that GetImage clones. mFonts and mSounds hold the very
        /// objects that are returned.
        /// </summary>
        protected readonly Dictionary<string, Graphics.Image> mImages = new Dictionary<string, Graphics.Image>();
        protected readonly Dictionary<string, Graphics.Font> mFonts = new Dictionary<string, Graphics.Font>();
        protected readonly Dictionary<string, Audio.Sound> mSounds = new Dictionary<string, Audio.Sound>();
        /// <summary>
        /// Ids whose texture or clip could not be loaded. One set holds both image and sound ids,
        /// and nothing here removes them.
        /// </summary>
        protected readonly HashSet<string> mMissing = new HashSet<string>();

        public static ResourceManager Singleton
        {
            get
            {
                // LoadIndex runs only when the instance is first created. Calling it again later
                // adds to the tables: entries are overwritten and atlases are appended.
                if (null == mInstance)
                {
                    mInstance = new ResourceManager();
                    mInstance.LoadIndex(IndexPath);
                }
                return mInstance;
            }
        }

        public List<AtlasResource> Atlases { get { return mAtlases; } }

        /// <summary>Reads a resource index (see the class comment); false when there is none.</summary>
        public bool LoadIndex(string thePath)
        {
            TextAsset aAsset = ResourcesEx.LoadResources<TextAsset>(thePath, false);
            if (null == aAsset)
                return false;
            XDocument aXml;
            // Only parsing is guarded. An asset that parses is read entry by entry without further
            // checks.
            try
            {
                using (StringReader aReader = new StringReader(aAsset.text))
                    aXml = XDocument.Load(aReader);
            }
            catch (Exception e)
            {
                _Log.Error("Can't read the resource index {0}: {1}", thePath, e.Message);
                return false;
            }
            // Each child of the root is one entry, and its element name picks the kind.
            foreach (XElement aElement in aXml.Root.Elements())
                ReadEntry(aElement);
            return true;
        }

        protected void ReadEntry(XElement theElement)
        {
            string aId = Attr(theElement, "id");
            string aPath = Attr(theElement, "path");
            // Id and path stand in for each other: <image path="a/b"/> gets id "a/b", and <image
            // id="ok"/> loads from path "ok".
            if (string.IsNullOrEmpty(aId)) aId = aPath;
            if (string.IsNullOrEmpty(aPath)) aPath = aId;
            // Only a font may lack both; it then becomes the default font below. Every other kind
            // without both is skipped.
            if (string.IsNullOrEmpty(aId) && theElement.Name.LocalName != "font")
            {
                _Log.Warn("Resource index: {0} without id nor path", theElement.Name.LocalName);
                return;
            }
            switch (theElement.Name.LocalName)
            {
                case "image":
                    // rows="0" or rows="x" both give 1, because ToUInt treats zero like an
                    // unparsable value.
                    mImageEntries[aId] = new ImageEntry { Path = aPath, Rows = ToUInt(Attr(theElement, "rows"), 1), Cols = ToUInt(Attr(theElement, "cols"), 1) };
                    break;
                case "atlas":
                    mAtlases.Add(new AtlasResource(aId, aPath));
                    break;
                case "font":
                    // An explicit size wins. Otherwise the size comes from
                    // Graphics.Font.SizeFromId applied to the id, and an id-less font is stored
                    // under DefaultFontId.
                    mFontSizes[string.IsNullOrEmpty(aId) ? DefaultFontId : aId] = (int)ToUInt(Attr(theElement, "size"), (uint)Graphics.Font.SizeFromId(aId));
                    break;
                case "cursor":
                    // hotspot="12,4" or "12 4" gives (12,4). Anything else gives Empty with a
                    // warning.
                    mCursorEntries[aId] = new CursorEntry { Path = aPath, HotSpot = ToVector(Attr(theElement, "hotspot")) };
                    break;
                case "sound":
                    // Only the exact lowercase text "true" turns auto upload on; "True" or "1"
                    // leave it off.
                    mSoundEntries[aId] = new SoundEntry { Path = aPath, Volume = ToFloat(Attr(theElement, "volume"), 1.0f), AutoUpload = Attr(theElement, "auto_upload") == "true" };
                    break;
                default:
                    _Log.Warn("Resource index: unknown resource type {0} ({1})", theElement.Name.LocalName, aId);
                    break;
            }
        }

        /// <summary>A copy of the image theId (null when there is no such image).</summary>
        public Graphics.Image GetImage(string theId)
        {
            // Null and empty ids are neither cached nor recorded as missing.
            if (string.IsNullOrEmpty(theId))
                return null;
            Graphics.Image aImage;
            if (!mImages.TryGetValue(theId, out aImage))
            {
                // Atlases are searched only for ids not declared as images, so a declared image
                // shadows an atlas element with the same path.
                if (!mImageEntries.ContainsKey(theId))
                {
                    foreach (AtlasResource aAtlas in mAtlases)
                    {
                        // An atlas hit returns that atlas's image as is: it is not cached in
                        // mImages or cloned. If its texture fails to load, null is returned
                        // without trying the next atlas or a texture path.
                        if (aAtlas.ContainImage(theId))
                            return aAtlas.GetImage(theId);
                    }
                }
                // Declared images, and undeclared ids that no atlas contains, are loaded as
                // textures here.
                aImage = LoadImage(theId);
                if (null == aImage)
                    return null;
                mImages.Add(theId, aImage);
            }
            // The cached original is never handed out, so setting Rows or Cols on a returned image
            // leaves later copies unchanged.
            return aImage.Clone();
        }

        protected Graphics.Image LoadImage(string theId)
        {
            // A known failure returns at once, without another load attempt or log line.
            if (mMissing.Contains(theId))
                return null;
            ImageEntry aEntry;
            if (!mImageEntries.TryGetValue(theId, out aEntry))
                aEntry = new ImageEntry { Path = theId };
            Texture2D aTexture = ResourcesEx.LoadResources<Texture2D>(aEntry.Path, false);
            if (null == aTexture)
            {
                _Log.Warn("No image {0}", theId);
                mMissing.Add(theId);
                return null;
            }
            Graphics.Image aImage = new Graphics.Image(aTexture);
            aImage.Rows = aEntry.Rows;
            aImage.Cols = aEntry.Cols;
            return aImage;
        }

        /// <summary>The font theId; an empty id is the default font. Its size comes from the index or the id (Graphics.Font).</summary>
        public Graphics.Font GetFont(string theId)
        {
            // An empty id and the explicit id "default" share one cache slot.
            string aId = string.IsNullOrEmpty(theId) ? DefaultFontId : theId;
            Graphics.Font aFont;
            if (!mFonts.TryGetValue(aId, out aFont))
            {
                int aSize;
                // Fonts stay cached for the life of the manager. Without an index size, the
                // one-argument Font constructor decides the size from the id.
                aFont = mFontSizes.TryGetValue(aId, out aSize) ? new Graphics.Font(aId, aSize) : new Graphics.Font(aId);
                mFonts.Add(aId, aFont);
            }
            return aFont;
        }

        /// <summary>The sound theId (an audio clip at the declared path or at theId), null when there is none.</summary>
        public Audio.Sound GetSound(string theId)
        {
            if (string.IsNullOrEmpty(theId))
                return null;
            Audio.Sound aSound;
            // The cache is checked before the missing set, so a loaded sound is returned even if
            // the same id failed as an image.
            if (mSounds.TryGetValue(theId, out aSound))
                return aSound;
            if (mMissing.Contains(theId))
                return null;
            SoundEntry aEntry;
            if (!mSoundEntries.TryGetValue(theId, out aEntry))
                aEntry = new SoundEntry { Path = theId };
            AudioClip aClip = ResourcesEx.LoadResources<AudioClip>(aEntry.Path, false);
            if (null == aClip)
            {
                _Log.Warn("No sound {0}", theId);
                mMissing.Add(theId);
                return null;
            }
            aSound = new Audio.Sound(aClip);
            // Volume and AutoUpload are copied once from the entry when the sound is first loaded.
            aSound.Volume = aEntry.Volume;
            aSound.AutoUpload = aEntry.AutoUpload;
            mSounds.Add(theId, aSound);
            return aSound;
        }

        /// <summary>Unloads the sound theId from memory; the next GetSound loads it again.</summary>
        public void UploadSound(string theId)
        {
            Audio.Sound aSound;
            if (string.IsNullOrEmpty(theId) || !mSounds.TryGetValue(theId, out aSound))
                return;
            // Removing the cache entry makes the next GetSound load the clip again through
            // ResourcesEx. The missing set is not touched.
            mSounds.Remove(theId);
            if (null != aSound.AudioClip)
                Resources.UnloadAsset(aSound.AudioClip);
        }

        /// <summary>Unloads the textures of the atlases that thePredicate selects.</summary>
        public int UploadAtlases(Predicate<AtlasResource> thePredicate)
        {
            // Only atlases whose texture is loaded are counted, and a null predicate selects all
            // of them. For example, with three atlases of which two are loaded and a null
            // predicate, the result is 2. Their element lists stay read.
            int aCount = 0;
            foreach (AtlasResource aAtlas in mAtlases)
            {
                if (aAtlas.IsLoaded && (null == thePredicate || thePredicate(aAtlas)))
                {
                    aAtlas.Upload();
                    ++aCount;
                }
            }
            return aCount;
        }

        /// <summary>The image of cursor theName and its hot spot (the declared cursor, else CursorFolder + theName).</summary>
        public Graphics.Image GetCursorImage(string theName, out Geom2d.Vector theHotSpot)
        {
            // The hot spot is reset first, so every return path, including null, leaves Empty
            // unless the cursor is declared.
            theHotSpot = Geom2d.Vector.Empty;
            if (string.IsNullOrEmpty(theName))
                return null;
            CursorEntry aEntry;
            if (mCursorEntries.TryGetValue(theName, out aEntry))
            {
                theHotSpot = aEntry.HotSpot;
                // A declared cursor path goes through GetImage, so it may name a declared image,
                // an atlas element or a texture path.
                return GetImage(aEntry.Path);
            }
            // Cursor "kg_take" becomes CursorFolder + "kg_take", with the hot spot left at Empty.
            return GetImage(CursorFolder + theName);
        }

        private static string Attr(XElement theElement, string theName)
        {
            XAttribute aAttr = theElement.Attribute(theName);
            // A missing attribute gives null, which ToUInt and ToFloat treat as unparsable and
            // replace with their default.
            return null == aAttr ? null : aAttr.Value;
        }

        private static uint ToUInt(string theValue, uint theDefault)
        {
            uint aValue;
            // NumberStyles.Integer allows surrounding spaces and a sign. "-1" fails for uint and
            // "0" is rejected by the check, so both give theDefault.
            return uint.TryParse(theValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out aValue) && aValue > 0 ? aValue : theDefault;
        }

        private static float ToFloat(string theValue, float theDefault)
        {
            float aValue;
            // The invariant culture makes "0.5" parse in any locale. Unlike ToUInt, zero and
            // negative values pass through.
            return float.TryParse(theValue, NumberStyles.Float, CultureInfo.InvariantCulture, out aValue) ? aValue : theDefault;
        }

        private static Geom2d.Vector ToVector(string theValue)
        {
            if (string.IsNullOrEmpty(theValue)) return Geom2d.Vector.Empty;
            // Commas and spaces both separate and empty pieces are dropped, so "3, 7" gives (3,7).
            // Input such as "3" or "1,2,3" falls through to the warning.
            string[] aParts = theValue.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int aX, aY;
            if (aParts.Length == 2 && int.TryParse(aParts[0], out aX) && int.TryParse(aParts[1], out aY))
                return new Geom2d.Vector(aX, aY);
            _Log.Warn("Resource index: bad hotspot '{0}'", theValue);
            return Geom2d.Vector.Empty;
        }
    }
}
