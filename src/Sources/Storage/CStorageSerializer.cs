/*
 * Converts between XML text and CStorageFolder trees. Loading parses the whole text with
 * XDocument, builds the result in a separate folder and only then moves its items into the target,
 * so a parse or data error returns false with the target untouched. Each child element's local
 * name picks an eStags tag through tagToElementName. Names come from the name attribute and values
 * from the value attribute or the element text. Writing goes the other way, with a "storage" root
 * and every value in the value attribute.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Common.Logger;

namespace Storage
{
    /// <summary>
    /// Чтение и запись дерева CStorageFolder в XML.
    /// Формат: корневой элемент (любое имя), внутри - элементы по тегам eStags:
    /// &lt;folder name="..."&gt;...&lt;/folder&gt;, &lt;str&gt;, &lt;int&gt;, &lt;uint&gt;, &lt;float&gt;, &lt;double&gt;,
    /// &lt;int64&gt;, &lt;uint64&gt; (значение - атрибут value или текст элемента) и &lt;bin&gt; (base64).
    /// Атрибут name необязателен (элементы списков безымянны).
    /// </summary>
    public static class CStorageSerializer
    {
        private static readonly Logger _log = Logger.get(typeof(CStorageSerializer));

        public const string ATTR_NAME = "name";
        public const string ATTR_VALUE = "value";

        /// <summary>
        /// Загружает XML-файл в папку folder.
        /// asSubFolder: содержимое файла кладётся в новую вложенную папку с именем файла (без расширения);
        /// merge: одноимённые папки сливаются с уже имеющимися, одноимённые значения заменяются.
        /// </summary>
        public static bool loadFromFile(string fileName, CStorageFolder folder, bool asSubFolder, bool merge)
        {
            if (!File.Exists(fileName))
            {
                _log.Error("CStorageSerializer.loadFromFile(): file '{0}' not found", fileName);
                return false;
            }
            // The file name without its extension is used: "units.xml" gives "units", which names
            // the subfolder when asSubFolder is set.
            return loadFromXml(File.ReadAllText(fileName), Path.GetFileNameWithoutExtension(fileName), folder, asSubFolder, merge);
        }

        /// <summary>Разбирает XML-текст в папку folder (sourceName - имя вложенной папки при asSubFolder и для сообщений).</summary>
        public static bool loadFromXml(string xml, string sourceName, CStorageFolder folder, bool asSubFolder, bool merge)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }
            XDocument doc;
            try
            {
                // Only XmlException is caught here.
                doc = XDocument.Parse(xml);
            }
            catch (XmlException e)
            {
                _log.Error("CStorageSerializer: '{0}' is not valid XML: {1}", sourceName, e.Message);
                return false;
            }

            // Items go into this folder first, so a failure partway through, such as a bad int in
            // the fifth element, adds nothing to the target.
            CStorageFolder loaded = new CStorageFolder(sourceName);
            try
            {
                // Base64 and number parse errors (FormatException, OverflowException), and unknown
                // elements, end up here and turn into false.
                _readChildren(doc.Root, loaded);
            }
            catch (Exception e)
            {
                _log.Error("CStorageSerializer: bad data in '{0}': {1}", sourceName, e.Message);
                return false;
            }

            if (asSubFolder)
            {
                // The unnamed wrapper holds the loaded folder as its only child. The steps below
                // then add a single subfolder named sourceName instead of spreading the file's
                // items into the target.
                CStorageFolder wrapper = new CStorageFolder();
                wrapper.AddItem(loaded);
                loaded = wrapper;
            }
            if (merge)
            {
                // Merge with replace: same-named folders combine recursively and same-named values
                // are replaced. For example, if the target has folder "units" with int "hp"=10 and
                // units.xml, loaded as a subfolder, holds an int "hp" with value 20, hp becomes
                // 20.
                folder.Merge(loaded, true);
            }
            else
            {
                // The ToArray snapshot is needed because AddItem removes each item from loaded.
                // Items keep their order and go after the existing ones, even when names repeat.
                foreach (CStorageItem item in loaded.Items.ToArray())
                {
                    folder.AddItem(item);
                }
            }
            return true;
        }

        public static bool saveToFile(string fileName, CStorageFolder folder)
        {
            try
            {
                // Only IOException is caught; other exceptions from the write reach the caller.
                File.WriteAllText(fileName, toXml(folder));
                return true;
            }
            catch (IOException e)
            {
                _log.Error("CStorageSerializer.saveToFile(): can't write '{0}': {1}", fileName, e.Message);
                return false;
            }
        }

        public static string toXml(CStorageFolder folder)
        {
            // The root is named "storage", but loading ignores the root's name, so any root name
            // is accepted.
            XElement root = new XElement("storage");
            _writeChildren(folder, root);
            return new XDocument(root).ToString();
        }

        public static string tagToElementName(eStags tag)
        {
            switch (tag)
            {
                case eStags.eSTAG_FOLDER: return "folder";
                case eStags.eSTAG_FILE: return "bin";
                case eStags.eSTAG_STR: return "str";
                case eStags.eSTAG_INT: return "int";
                case eStags.eSTAG_UINT: return "uint";
                case eStags.eSTAG_FLOAT: return "float";
                case eStags.eSTAG_DOUBLE: return "double";
                case eStags.eSTAG_INT64: return "int64";
                case eStags.eSTAG_UINT64: return "uint64";
                default: return null;
            }
        }

        public static eStags elementNameToTag(string name)
        {
            // Tries each tag from eSTAG_FILE up to eSTAG_MAX and compares element names. A name
            // that matches none, including a different case such as "Int", gives eSTAG_UNKNOWN.
            for (eStags tag = eStags.eSTAG_FILE; tag < eStags.eSTAG_MAX; ++tag)
            {
                if (tagToElementName(tag) == name)
                {
                    return tag;
                }
            }
            return eStags.eSTAG_UNKNOWN;
        }

        private static void _readChildren(XElement element, CStorageFolder folder)
        {
            foreach (XElement child in element.Elements())
            {
                // A missing name attribute gives an empty name, as for list elements.
                string name = (string)child.Attribute(ATTR_NAME) ?? string.Empty;
                eStags tag = elementNameToTag(child.Name.LocalName);
                switch (tag)
                {
                    case eStags.eSTAG_FOLDER:
                        // Each subfolder is added first and then filled, so nesting is rebuilt
                        // depth-first in document order.
                        _readChildren(child, folder.AddFolder(name));
                        break;
                    case eStags.eSTAG_FILE:
                        // Base64 comes from the value attribute or the text, and invalid base64
                        // throws FormatException, which loadFromXml reports.
                        folder.AddItem(new CStorageBinary(name, Convert.FromBase64String(_text(child))));
                        break;
                    case eStags.eSTAG_UNKNOWN:
                        // An unknown element stops the whole load rather than being skipped.
                        throw new FormatException(string.Format("unknown element <{0}> in '{1}'", child.Name.LocalName, folder.Name));
                    default:
                        folder.AddItem(new CStorageItem(name, tag, _parseValue(tag, _text(child))));
                        break;
                }
            }
        }

        private static string _text(XElement element)
        {
            XAttribute attr = element.Attribute(ATTR_VALUE);
            // The value attribute wins over the text: an int element with value="1" and text 2
            // reads 1.
            return attr != null ? attr.Value : element.Value;
        }

        private static object _parseValue(eStags tag, string text)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            // Numbers are trimmed, but strings are kept as written, so " a " keeps its spaces.
            string s = text.Trim();
            switch (tag)
            {
                case eStags.eSTAG_STR: return text;
                // Default integer parsing allows a sign and surrounding whitespace but no hex, so
                // "0x10" fails here even though asInt64 accepts it.
                case eStags.eSTAG_INT: return int.Parse(s, ci);
                case eStags.eSTAG_UINT: return uint.Parse(s, ci);
                case eStags.eSTAG_FLOAT: return float.Parse(s, NumberStyles.Float, ci);
                case eStags.eSTAG_DOUBLE: return double.Parse(s, NumberStyles.Float, ci);
                case eStags.eSTAG_INT64: return long.Parse(s, ci);
                case eStags.eSTAG_UINT64: return ulong.Parse(s, ci);
                default: throw new FormatException("no value for tag " + tag);
            }
        }

        private static void _writeChildren(CStorageFolder folder, XElement element)
        {
            foreach (CStorageItem item in folder.Items)
            {
                // The element name comes from the tag, so bools stored by AddItem(bool) are
                // written as int elements.
                XElement child = new XElement(tagToElementName(item.Tag));
                // Empty names are left out, and reading turns a missing name back into an empty
                // one, so unnamed list items keep the same form when saved and loaded.
                if (!string.IsNullOrEmpty(item.Name))
                {
                    child.SetAttributeValue(ATTR_NAME, item.Name);
                }
                CStorageFolder sub = item as CStorageFolder;
                if (sub != null)
                {
                    _writeChildren(sub, child);
                }
                else
                {
                    // Values are written with asString, which uses the invariant culture for
                    // numbers and base64 for binary items, matching what the reader parses.
                    child.SetAttributeValue(ATTR_VALUE, item.asString());
                }
                element.Add(child);
            }
        }
    }
}
