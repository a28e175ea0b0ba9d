/*
 * Stores localized strings: each TextData joins the TextFile passed to its constructor.
 * TextContainer maps keys to TextData, falling back to a static dictionary shared by every
 * instance. addValuesEx refills that shared dictionary with item names and descriptions, which any
 * container then finds through ContainsKey and the indexer.
 */
using System.Collections.Generic;

namespace Common
{
	public class TextFile
	{
		protected List<TextData> mTexts = new List<TextData>();

		public TextFile()
		{
		}

		public bool AddText(TextData theText)
		{
			if (theText.File != null)
				return false;
			mTexts.Add(theText);
			return true;
		}
	}

	public class TextData
	{
		protected TextFile mFile;
		protected string mText = string.Empty;

		public TextData(string theText, TextFile theFile)
		{
			mText = theText;
			// File is still null here, so AddText accepts this text and it joins exactly one file.
			if (theFile.AddText(this))
				mFile = theFile;
		}

		public override string ToString()
		{
			return mText;
		}
		public TextFile File
		{
			get { return mFile; }
		}
		public string Text
		{
			get { return mText; }
			set { mText = value; }
		}
	}

	public class TextContainer : Dictionary<string, TextData>
	{
        private static Dictionary<string, TextData> _expandedCollection = new Dictionary<string, TextData>();

		public TextContainer()
		{
		}

        /// <summary>
        /// These members hide rather than override the Dictionary ones, so code holding the object
        /// as a Dictionary skips the fallback.
        /// </summary>
        new public bool ContainsKey(string key)
        {
            return base.ContainsKey(key) || _expandedCollection.ContainsKey(key);
        }

        new public TextData this[string key]
        {
            get {
                if (base.ContainsKey(key))
                {
                    return base[key];
                }
                // Throws KeyNotFoundException when neither dictionary has the key.
                return _expandedCollection[key];
            }
            set { base[key] = value; }
        }

        public static void addValuesEx(SharedTypes.LocalizeCustomLotteryBox values)
        {
            _expandedCollection.Clear();
            if (values != null && values.items != null)
            {
                foreach (SharedTypes.LocalizeCustomLotteryBox.Item item in values.items)
                {
                    TextData data = new TextData(item.name, new TextFile());
                    string key = string.Format("item_system_{0}_name", item.id);
                    // Add throws if two items share an id, since their keys would repeat.
                    _expandedCollection.Add(key, data);

                    data = new TextData(item.description, new TextFile());
                    key = string.Format("item_system_{0}_description", item.id);
                    _expandedCollection.Add(key, data);
                }
            }
        }
	}

}
