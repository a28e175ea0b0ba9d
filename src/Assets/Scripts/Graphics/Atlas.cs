/*
 * Loads a texture atlas description from an XML text resource into a table of named
 * sub-rectangles, then hands out Image values that pair the atlas texture with one element's
 * rectangle and row and column counts. Load parses the XML, applies the root element's attributes
 * to the Atlas and adds one AtlasElement per matching child, keyed by its path. Load only records
 * the texture folder and name, so LoadTexture must be called afterwards before IsValid turns true
 * or GetImage returns images with a texture. Both classes expose their settings through an indexed
 * attribute interface, which is how the XML reader fills them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Graphics
{
    public class Atlas : Common.IAttributes
    {
        /// <summary>
        /// When true, LoadTexture also loads a second texture, named by mNameAChannel, from the
        /// same folder; the default is false.
        /// </summary>
        protected bool mSeparateAChannel = false;
        protected Texture mTexture = null;
        protected Texture mTextureAChannel = null;
        protected string mFolder = string.Empty;
        protected string mName = string.Empty;
        protected string mNameAChannel = string.Empty;
        /// <summary>
        /// Keyed by each element's path attribute; filled by ReadElement and emptied only by Reset.
        /// </summary>
        protected Dictionary<string, AtlasElement> mElements = new Dictionary<string, AtlasElement>();

        public const string TypeName = "elements";

        public Atlas()
        {
            // Reset is virtual, so it runs here only for an exact Atlas; a derived class is left
            // to reset itself once its own fields are initialised.
            if (GetType() == typeof(Atlas)) Reset();
        }

        /// <summary>
        /// Index 0 holds a placeholder name; SetAttribute accepts and ignores it, and
        /// IsDefaultAttribute always reports it as default.
        /// </summary>
        static protected readonly string[] mAttrNames = { "reserved", "separate_alpha", "alpha_image" };

        /// <summary>
        /// True only after LoadTexture has found the main texture; Load alone leaves it false.
        /// </summary>
        public bool IsValid { get { return null != mTexture; } }
        public Dictionary<string, AtlasElement> Elements { get { return mElements; } }

        public virtual void Reset()
        {
            // Textures are unloaded before the element table is cleared, leaving the atlas as it
            // was after construction.
            Release();
            mElements.Clear();
        }

        public virtual void Release()
        {
            // Both fields are nulled after unloading, so a second Release or Reset does nothing.
            if (null != mTexture)
            {
                Resources.UnloadAsset(mTexture);
                mTexture = null;
            }
            if (null != mTextureAChannel)
            {
                Resources.UnloadAsset(mTextureAChannel);
                mTextureAChannel = null;
            }
        }

        public virtual string GetTypeName()
        {
            return TypeName;
        }

        public override string GetAttributeName(int theIndex)
        {
            // Indices 0 to 2 belong to this class; any other index is resolved by the base
            // implementation.
            if (theIndex >= 0 && theIndex < 3)
                return mAttrNames[theIndex];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; ++i)
            {
                if (mAttrNames[i] == theName)
                    return i;
            }
            return base.GetAttributeIndex(theName);
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((AtlasAttributes)theIndex)
            {
                case AtlasAttributes.begin:
                    return true;
                case AtlasAttributes.separate_alpha:
                    bool aTmp;
                    // bool.TryParse accepts true or false in any letter case; on other text the
                    // flag keeps its value and false is returned.
                    if (bool.TryParse(theValue, out aTmp))
                    {
                        mSeparateAChannel = aTmp;
                        return true;
                    }
                    return false;
                case AtlasAttributes.alpha_image:
                    mNameAChannel = theValue;
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((AtlasAttributes)theIndex)
            {
                case AtlasAttributes.begin:
                    return true;
                case AtlasAttributes.separate_alpha:
                    // Lower-cased so the written value matches the XML form and parses back
                    // through SetAttribute.
                    theValue = mSeparateAChannel.ToString().ToLower();
                    return true;
                case AtlasAttributes.alpha_image:
                    theValue = mNameAChannel;
                    return true;
            }
            // Indices outside this class's three return false without consulting the base.
            return false;
        }

        public override bool IsDefaultAttribute(int theIndex)
        {
            switch ((AtlasAttributes)theIndex)
            {
                case AtlasAttributes.begin:
                    return true;
                case AtlasAttributes.separate_alpha:
                    // Defaults mirror the field initialisers: a false flag and an empty alpha
                    // image name.
                    return !mSeparateAChannel;
                case AtlasAttributes.alpha_image:
                    return string.IsNullOrEmpty(mNameAChannel);
            }
            return false;
        }

        public override int GetAttrubuteCount()
        {
            return 3;
        }

        public Image GetImage(string theId)
        {
            AtlasElement aElement = null;
            // An unknown id gives null rather than throwing.
            if (!mElements.TryGetValue(theId, out aElement)) return null;
            // The Image holds the texture references current at this call; it is built even if
            // LoadTexture has not run, in which case both textures are null.
            return new Image { Texture = mTexture, TextureAChannel = mTextureAChannel, Rect = aElement.Rect, Rows = aElement.Rows, Cols = aElement.Cols };
        }

        public bool ContainImage(string theId)
        {
            return mElements.ContainsKey(theId);
        }

        public bool LoadTexture()
        {
            // Folder and name are set only by a successful Load, so calling this first returns
            // false.
            if (string.IsNullOrEmpty(mFolder) || string.IsNullOrEmpty(mName)) return false;
            // The resource path is folder/name; for example, folder "ui" and name "main" give
            // "ui/main".
            mTexture = ResourcesEx.LoadResources<Texture>(string.Format("{0}/{1}", mFolder, mName), false);
            // The alpha texture is tried only when the main one loaded, the separate flag is set
            // and an alpha name was given; a missing alpha texture does not change the result.
            if (null != mTexture && mSeparateAChannel && !string.IsNullOrEmpty(mNameAChannel))
                mTextureAChannel = ResourcesEx.LoadResources<Texture>(string.Format("{0}/{1}", mFolder, mNameAChannel), false);
            return null != mTexture;
        }

        public bool Load(string theXmlPath, string thePngFolder, string theName)
        {
            TextAsset aXmlAsset = ResourcesEx.LoadResources<TextAsset>(theXmlPath);
            if (null == aXmlAsset)
            {
                Debug.LogError(string.Format("Can't load atlas path: {0}", theXmlPath));
                return false;
            }
            XDocument xml = null;
            // XDocument.Load throws on malformed XML, and the exception is not caught here.
            using (StringReader aStringReader = new StringReader(aXmlAsset.text))
                xml = XDocument.Load(aStringReader);
            // A document has one root element; only a root named elements is read, and any other
            // root leaves the table untouched while Load still returns true.
            foreach (XElement aElement in xml.Elements())
                ReadAtlas(aElement);
            // Existing elements are not cleared first, so loading a second file into the same
            // atlas merges both tables.
            mFolder = thePngFolder;
            mName = theName;
            return true;
        }

        private bool ReadAtlas(XElement atlas)
        {
            if (atlas.Name != TypeName) return false;
            // Root attributes such as separate_alpha and alpha_image are applied to this atlas
            // before its children are read.
            Common.XmlAttributes.ReadAttributes(atlas, this);
            foreach (XElement aElement in atlas.Elements())
                ReadElement(aElement);
            return true;
        }

        private bool ReadElement(XElement element)
        {
            // Child elements with any other name are skipped silently.
            if (element.Name != AtlasElement.TypeName) return false;
            AtlasElement aElement = new AtlasElement();
            Common.XmlAttributes.ReadAttributes(element, aElement);
            // Dictionary.Add throws ArgumentException when an element's path is already in the
            // table, whether it comes from the same file or an earlier Load.
            mElements.Add(aElement.Path, aElement);
            return true;
        }
    }

    public class AtlasElement : Common.IAttributes
    {
        protected string mPath = string.Empty;
        protected Geom2d.Rect mRect = Geom2d.Rect.Empty;
        /// <summary>
        /// Rows and columns default to 1 and are copied unchanged into each Image built from this
        /// element.
        /// </summary>
        protected uint mRows = 1;
        protected uint mCols = 1;
        public AtlasElement()
        {
            // As in Atlas, the virtual Reset runs only for an exact AtlasElement.
            if (this.GetType() == typeof(AtlasElement)) Reset();
        }

        public AtlasElement(AtlasElement theItem)
        {
            // Copy is virtual too, so the source is copied only when the new object is an exact
            // AtlasElement.
            if (GetType() == typeof(AtlasElement)) Copy(theItem);
        }

        static protected readonly string[] mAttrNames = { "path", "rect", "rows", "cols" };
        public string Path { get { return mPath; } }
        public Geom2d.Rect Rect { get { return mRect; } }
        public uint Rows { get { return mRows; } }
        public uint Cols { get { return mCols; } }

        public virtual void Reset()
        {
            mPath = string.Empty;
            mRect = Geom2d.Rect.Empty;
            mRows = 1;
            mCols = 1;
        }

        public virtual AtlasElement Copy(AtlasElement theItem)
        {
            // A null source resets this element to its defaults instead of throwing.
            if (null == theItem)
            {
                Reset();
                return this;
            }
            mPath = theItem.Path;
            mRect = theItem.Rect;
            mRows = theItem.Rows;
            mCols = theItem.Cols;
            return this;
        }

        public virtual AtlasElement Clone()
        {
            // The copy constructor runs on a new plain AtlasElement, so Clone always returns that
            // base type, even when called on a derived instance.
            return new AtlasElement(this);
        }

        public const string TypeName = "element";

        public virtual string GetTypeName()
        {
            return TypeName;
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= 0 && theIndex < 4)
                return mAttrNames[theIndex];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; ++i)
            {
                if (mAttrNames[i] == theName)
                    return i;
            }
            return base.GetAttributeIndex(theName);
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((AtlasElementAttributes)theIndex)
            {
                case AtlasElementAttributes.begin:
                    // Index 0 is the path attribute, which Atlas uses as the element's dictionary
                    // key.
                    mPath = theValue;
                    return true;
                case AtlasElementAttributes.rect:
                    mRect = Common.Convert.ToRect(theValue);
                    return true;
                case AtlasElementAttributes.rows:
                    // Convert.ToUInt32 throws FormatException on non-numeric text and
                    // OverflowException on values such as -1; a null value gives 0.
                    mRows = System.Convert.ToUInt32(theValue);
                    return true;
                case AtlasElementAttributes.cols:
                    mCols = System.Convert.ToUInt32(theValue);
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((AtlasElementAttributes)theIndex)
            {
                case AtlasElementAttributes.begin:
                    theValue = mPath;
                    return true;
                case AtlasElementAttributes.rect:
                    theValue = mRect.ToString();
                    return true;
                case AtlasElementAttributes.rows:
                    theValue = mRows.ToString();
                    return true;
                case AtlasElementAttributes.cols:
                    theValue = mCols.ToString();
                    return true;
            }
            return false;
        }

        public override bool IsDefaultAttribute(int theIndex)
        {
            switch ((AtlasElementAttributes)theIndex)
            {
                case AtlasElementAttributes.begin:
                    // Each default matches Reset, so attributes that were never set report as
                    // defaults.
                    return mPath == string.Empty;
                case AtlasElementAttributes.rect:
                    return mRect == Geom2d.Rect.Empty;
                case AtlasElementAttributes.rows:
                    return mRows == 1;
                case AtlasElementAttributes.cols:
                    return mCols == 1;
            }
            return false;
        }

        public override int GetAttrubuteCount()
        {
            return 4;
        }
    }
}
