using Common;

namespace Gui
{
    /// <summary>What a widget's tooltip shows: a text, or a text id with its arguments and context.</summary>
    public class ToolTipData
    {
        private string mText = string.Empty;
        private string mTextId = string.Empty;
        private object[] mArgs;

        /// <summary>The tool form that shows it, when not the form's default.</summary>
        public string Form;
        public ContextKeyResolver Context;

        public string Text
        {
            get { return mText; }
            set { mText = value ?? string.Empty; }
        }

        public string TextId
        {
            get { return mTextId; }
            set
            {
                mTextId = value ?? string.Empty;
                mArgs = null;
            }
        }

        /// <summary>Sets the text id (when the first argument is a string) and the arguments put into it.</summary>
        public void Format(params object[] theArgs)
        {
            if (theArgs.Length > 0 && theArgs[0] is string)
            {
                mTextId = (string)theArgs[0];
                mArgs = new object[theArgs.Length - 1];
                System.Array.Copy(theArgs, 1, mArgs, 0, mArgs.Length);
            }
            else
            {
                mArgs = theArgs;
            }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(mText) && string.IsNullOrEmpty(mTextId); }
        }

        /// <summary>The text to show: Text when set, else the text id formatted with its arguments.</summary>
        public string GetText()
        {
            if (!string.IsNullOrEmpty(mText))
            {
                return mText;
            }
            if (string.IsNullOrEmpty(mTextId))
            {
                return string.Empty;
            }
            return TextManager.Singleton.ParseAndFormat(mTextId, mArgs ?? new object[0]);
        }
    }
}
