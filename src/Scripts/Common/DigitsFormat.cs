/*
 * Resolves keys shaped "#digits_format (name)(formatKey)(forms)" to a word form chosen by an
 * integer's digits, and hands other keys to the wrapped resolver, if any. The integer is looked up
 * by name through that resolver. With the fixed-argument constructor, it is that argument and the
 * name group is left out. _GetFormIndex matches the digits against the format text's patterns to
 * get a form number, and _GetForm uses it to pick from the comma-separated forms.
 */
using System;

namespace Common
{
	public class DigitsFormat
	{
		public const string TagName = "#digits_format ";
		protected ContextKeyResolver mContext = null;
		protected string mValue = string.Empty;

		public DigitsFormat(ContextKeyResolver theContext)
		{
			mContext = theContext;
			mValue = string.Empty;
		}


		public DigitsFormat(object theArg)
		{
			mContext = null;
			mValue = theArg.ToString();
		}

		public void OnContextParam(string theName,
		                           ref string theValue,
		                           ref bool theResult)
		{
			if (theResult)
				return;
			if (theName.StartsWith(TagName))
			{
				int iPtr = TagName.Length;
				string sValue = string.Empty;
				string sText = string.Empty;
				if (mValue == string.Empty)
				{
					iPtr = _Parse(theName, iPtr, ref sText);
					if (sText == string.Empty)
						return;
					bool bResult = false;
					if (mContext != null)
						mContext.Invoke(sText, ref sValue, ref bResult);
					if (!bResult)
						return;
				}
				else
				{
					sValue = mValue;
				}
				int iValue;
				// A value that is not an integer still counts as resolved, but to an empty string.
				if (!int.TryParse(sValue, out iValue))
				{
					theValue = string.Empty;
					theResult = true;
					return;
				}
				iPtr = _Parse(theName, iPtr, ref sText);
				if (sText == string.Empty)
					return;
				var sFormat = TextManager.Singleton.GetText(sText);
				int iIndex = _GetFormIndex(sFormat, sValue);
				if (iIndex < 0)
					return;
				_Parse(theName, iPtr, ref sText);
				if (sText == string.Empty)
					return;
				theValue = _GetForm(sText, iIndex);
				theResult = true;
			}
			else if (mContext != null)
			{
				mContext.Invoke(theName, ref theValue, ref theResult);
			}
		}

		protected int _Parse(string theText, int theIndex, ref string theValue)
		{
			int iOpen = theText.IndexOf('(', theIndex);
			if (iOpen >= 0)
			{
				// The ')' search starts at theIndex; with no '(' left, theValue keeps its earlier
				// content.
				int iClose = theText.IndexOf(')', theIndex);
				if (iClose >= 0)
					theValue = theText.Substring(iOpen + 1, iClose - iOpen - 1);
				return iClose + 1;
			}
			return theText.Length;
		}

		protected bool _Compare(string theFormatString, string theValue)
		{
			// Patterns are aligned to the value's end and 'x' matches any digit; a length mismatch
			// needs a leading 'x', e.g. "x1" matches "21" and "121", "11" rejects "211".
			int iOffset = theValue.Length - theFormatString.Length;
			if (iOffset != 0 && theFormatString[0] != 'x')
				return false;
			for (int i = theFormatString.Length - 1; i >= 0; --i)
			{
				if (theFormatString[i] != 'x')
				{
					if (i + iOffset < 0 || theValue[i + iOffset] != theFormatString[i])
						return false;
				}
			}
			return true;
		}

		protected int _GetFormIndex(string theFormatString, string theValue)
		{
			int iPtr = 0;
			while (iPtr < theFormatString.Length)
			{
				string sText = string.Empty;
				int iPtrNext = _Parse(theFormatString, iPtr, ref sText);
				if (sText == string.Empty)
					break;
				iPtr = iPtrNext;
				int iComma = sText.IndexOf(',', 0);
				if (iComma < 0)
					return -1;
				string sFormValue = sText.Substring(0, iComma);
				if (_Compare(sFormValue, theValue))
				{
					iPtr = sText.IndexOf('$', iComma);
					if (iPtr >= 0)
						return System.Convert.ToInt32(sText.Substring(iPtr + 1, sText.Length - iPtr - 1));
					return -1;
				}
			}
			// No group matched, so the number after the next '$' is the default, e.g. "(x1,$1)$2"
			// gives 2 for "25".
			iPtr = theFormatString.IndexOf('$', iPtr);
			if (iPtr >= 0)
				return System.Convert.ToInt32(theFormatString.Substring(iPtr + 1, theFormatString.Length - iPtr - 1));
			return -1;
		}

		protected string _GetForm(string theText, int theIndex)
		{
			int iComma = 0;
			for (; theIndex > 1; --theIndex)
			{
				// Each step skips the next comma and the character after it, so index 1 or less
				// gives the first form; for "one, two" index 2 gives "two".
				iComma = theText.IndexOf(',', iComma) + 2;
			}
			if (iComma >= 0)
			{
				int iColon = theText.IndexOf(',', iComma);
				if (iColon < 0)
					iColon = theText.Length;
				return theText.Substring(iComma, iColon - iComma);
			}
			return string.Empty;
		}
	}

}
