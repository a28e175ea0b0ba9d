using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Common
{
	/// <summary>
	/// The texts of the game in the current language, by text id.
	///
	/// The texts of a language are the Resources text asset ResourcePath + language (by default
	/// "localization/en"), one text a line: "ID = text". Empty lines and lines that begin with "#" or "//"
	/// are skipped; "\n" in a text is a line break (so is the markup "&lt;br&gt;").
	///
	/// ParseAndFormat expands, in this order:
	///  - the text id itself (a string that is not a text id is taken as the text);
	///  - "[ID]": the text of another text id (an unknown id is left as written);
	///  - "{0}", "{1:N0}"...: the arguments, as string.Format does ("{{" and "}}" give braces; a brace that
	///    does not hold an argument number, such as "{hero_name}", is left as written);
	///    references and arguments are expanded in turn until nothing changes, so that an argument can name a
	///    text ("[{0}]") and that text take the following arguments ("{1}");
	///  - "%name%": a context parameter, asked of the resolver (DigitsFormat, the widget's context, the form);
	///    "%%" gives "%"; a parameter that no resolver knows is left as written.
	/// The display markup ("&lt;br&gt;", "&lt;color=..&gt;", "&lt;image=..&gt;") is left for Gui.FormattedText.
	/// </summary>
	public class TextManager
	{
		private static readonly Logger.Logger _Log = Logger.Logger.get(typeof(TextManager));

		/// The language loaded when a text is asked for before any Load.
		private const string DefaultLanguage = "en";

		/// How deep text references and context parameters are expanded (a text that refers to itself stops here).
		private const int MaxDepth = 8;

		private static TextManager _singleton;

		protected Dictionary<string, string> mTexts = new Dictionary<string, string>();
		protected string mResourcePath = "localization/";
		protected string mLanguage = string.Empty;

		public static TextManager Singleton
		{
			get
			{
				if (_singleton == null)
				{
					_singleton = new TextManager();
				}
				return _singleton;
			}
		}

		/// Folder (with its trailing "/") of the per-language text assets under Resources.
		public string ResourcePath
		{
			get { return mResourcePath; }
			set { mResourcePath = value ?? string.Empty; }
		}

		/// The text of the id; the id itself when there is no such text.
		public string this[string theId]
		{
			get { return GetText(theId); }
		}

		//-----------------------------------------------------------------------
		/// Loads the texts of the language, in place of the texts loaded before.
		public bool Load(string theLanguage)
		{
			string path = mResourcePath + theLanguage;
			TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
			if (asset == null)
			{
				_Log.Error("Texts of the language '{0}' are not found (resource '{1}')", theLanguage, path);
				return false;
			}

			mTexts.Clear();
			_Parse(asset.text, path);
			mLanguage = theLanguage;
			_Log.Info("{0} texts loaded for the language '{1}'", mTexts.Count, theLanguage);
			return true;
		}

		//-----------------------------------------------------------------------
		/// Whether the id names a text.
		public bool IsText(string theId)
		{
			if (string.IsNullOrEmpty(theId))
			{
				return false;
			}
			_EnsureLoaded();
			return mTexts.ContainsKey(theId);
		}

		//-----------------------------------------------------------------------
		/// The text of the id, as written in the texts; the id itself when there is no such text.
		public string GetText(string theId)
		{
			if (string.IsNullOrEmpty(theId))
			{
				return string.Empty;
			}
			_EnsureLoaded();
			string text;
			if (mTexts.TryGetValue(theId, out text))
			{
				return text;
			}
			return theId;
		}

		//-----------------------------------------------------------------------
		/// The text of the id (or the string itself) with its references and arguments expanded.
		public string ParseAndFormat(string theId, params object[] theArgs)
		{
			return ParseAndFormat(theId, null, theArgs);
		}

		//-----------------------------------------------------------------------
		/// The text of the id (or the string itself) with its references, arguments and context parameters expanded.
		public string ParseAndFormat(string theId, ContextKeyResolver theContext, params object[] theArgs)
		{
			if (string.IsNullOrEmpty(theId))
			{
				return string.Empty;
			}
			string text = IsText(theId) ? GetText(theId) : theId;
			// references and arguments in turn, until nothing changes: an argument may name a text ("[{0}]" with a
			// text id as argument), and that text may use the following arguments ("{1}")
			for (int round = 0; round < MaxDepth; ++round)
			{
				string expanded = _ExpandReferences(text, 0);
				if (theArgs != null && theArgs.Length > 0)
				{
					expanded = _FormatArgs(expanded, theArgs);
				}
				if (expanded == text)
				{
					break;
				}
				text = expanded;
			}
			return _ExpandContext(text, theContext, 0);
		}

		//=======================================================================
		private void _EnsureLoaded()
		{
			if (mLanguage.Length == 0)
			{
				// nothing loaded yet: load the default language, once (a failed load is not retried)
				mLanguage = DefaultLanguage;
				Load(DefaultLanguage);
			}
		}

		//-----------------------------------------------------------------------
		private void _Parse(string theContent, string thePath)
		{
			string[] lines = theContent.Split('\n');
			for (int i = 0; i < lines.Length; ++i)
			{
				string line = lines[i].TrimEnd('\r');
				string trimmed = line.TrimStart();
				if (trimmed.Length == 0 || trimmed.StartsWith("#") || trimmed.StartsWith("//"))
				{
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq <= 0)
				{
					_Log.Warn("{0}:{1}: not a text line (ID = text): {2}", thePath, i + 1, line);
					continue;
				}
				string id = line.Substring(0, eq).Trim();
				string text = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
				if (mTexts.ContainsKey(id))
				{
					_Log.Warn("{0}:{1}: the text '{2}' is defined again", thePath, i + 1, id);
				}
				mTexts[id] = text;
			}
		}

		//-----------------------------------------------------------------------
		/// "[ID]" -> the text of ID (expanded in turn).
		private string _ExpandReferences(string theText, int theDepth)
		{
			if (theDepth >= MaxDepth || theText.IndexOf('[') < 0)
			{
				return theText;
			}
			StringBuilder result = new StringBuilder(theText.Length);
			int pos = 0;
			while (pos < theText.Length)
			{
				int open = theText.IndexOf('[', pos);
				if (open < 0)
				{
					break;
				}
				int close = theText.IndexOf(']', open + 1);
				if (close < 0)
				{
					break;
				}
				string id = theText.Substring(open + 1, close - open - 1);
				result.Append(theText, pos, open - pos);
				if (id.Length > 0 && id.IndexOf('[') < 0 && mTexts.ContainsKey(id))
				{
					result.Append(_ExpandReferences(mTexts[id], theDepth + 1));
					pos = close + 1;
				}
				else
				{
					result.Append('[');
					pos = open + 1;
				}
			}
			result.Append(theText, pos, theText.Length - pos);
			return result.ToString();
		}

		//-----------------------------------------------------------------------
		/// "{n[,align][:format]}" -> the argument n, "{{" / "}}" -> brace; other braces are left as written.
		private static string _FormatArgs(string theText, object[] theArgs)
		{
			StringBuilder result = new StringBuilder(theText.Length + 16);
			int pos = 0;
			while (pos < theText.Length)
			{
				char c = theText[pos];
				if ((c == '{' || c == '}') && pos + 1 < theText.Length && theText[pos + 1] == c)
				{
					result.Append(c);
					pos += 2;
					continue;
				}
				if (c == '{')
				{
					int close = theText.IndexOf('}', pos + 1);
					string item = close > pos ? theText.Substring(pos + 1, close - pos - 1) : string.Empty;
					string formatted;
					if (_FormatItem(item, theArgs, out formatted))
					{
						result.Append(formatted);
						pos = close + 1;
						continue;
					}
				}
				result.Append(c);
				++pos;
			}
			return result.ToString();
		}

		//-----------------------------------------------------------------------
		private static bool _FormatItem(string theItem, object[] theArgs, out string theResult)
		{
			theResult = null;
			int digits = 0;
			while (digits < theItem.Length && char.IsDigit(theItem[digits]))
			{
				++digits;
			}
			if (digits == 0 || (digits < theItem.Length && theItem[digits] != ',' && theItem[digits] != ':'))
			{
				return false;
			}
			int index = int.Parse(theItem.Substring(0, digits), CultureInfo.InvariantCulture);
			if (index >= theArgs.Length)
			{
				return false;
			}
			try
			{
				theResult = string.Format(CultureInfo.InvariantCulture, "{0" + theItem.Substring(digits) + "}", theArgs[index]);
				return true;
			}
			catch (FormatException e)
			{
				_Log.Warn("Bad format item {{{0}}}: {1}", theItem, e.Message);
				return false;
			}
		}

		//-----------------------------------------------------------------------
		/// "%name%" -> the value that the resolver gives; "%%" -> "%".
		private string _ExpandContext(string theText, ContextKeyResolver theContext, int theDepth)
		{
			if (theText.IndexOf('%') < 0)
			{
				return theText;
			}
			StringBuilder result = new StringBuilder(theText.Length + 16);
			int pos = 0;
			while (pos < theText.Length)
			{
				char c = theText[pos];
				if (c != '%')
				{
					result.Append(c);
					++pos;
					continue;
				}
				if (pos + 1 < theText.Length && theText[pos + 1] == '%')
				{
					result.Append('%');
					pos += 2;
					continue;
				}
				int close = theText.IndexOf('%', pos + 1);
				int lineEnd = theText.IndexOf('\n', pos + 1);
				if (close < 0 || (lineEnd >= 0 && lineEnd < close) || !_IsParamStart(theText[pos + 1]))
				{
					result.Append(c);
					++pos;
					continue;
				}
				string name = theText.Substring(pos + 1, close - pos - 1);
				string value = string.Empty;
				bool resolved = false;
				if (theContext != null)
				{
					theContext(name, ref value, ref resolved);
				}
				if (resolved)
				{
					value = value ?? string.Empty;
					// a value (often a text of its own) may hold references and parameters
					if (theDepth + 1 < MaxDepth)
					{
						value = _ExpandContext(_ExpandReferences(value, theDepth + 1), theContext, theDepth + 1);
					}
					result.Append(value);
					pos = close + 1;
				}
				else
				{
					// unknown parameter (or a lone percent sign): keep the opening "%" and go on after it
					result.Append(c);
					++pos;
				}
			}
			return result.ToString();
		}

		//-----------------------------------------------------------------------
		private static bool _IsParamStart(char c)
		{
			return char.IsLetter(c) || c == '_' || c == '#';
		}
	}
}
