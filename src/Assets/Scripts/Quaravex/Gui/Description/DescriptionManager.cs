/*
 * Loads description XML from a resource into two tables keyed by alias, one for forms and one for
 * widgets, reached through one shared instance. Load parses the text and passes every child of the
 * body root to both the form reader and the widget reader; each reader ignores elements with the
 * other name. ReadDescription fills a description's attributes, adds its item children and sorts
 * them with DescriptionItem.Compare, the order that GetFileName depends on. The Get methods return
 * null for an unknown alias.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;
using System.Xml.Linq;
using System.IO;

namespace Gui
{
    public class DescriptionManager
    {
        public static readonly DescriptionManager Singleton = new DescriptionManager();

        protected Dictionary<string, Description> mWidgetDescriptions = new Dictionary<string, Description>();
        protected Dictionary<string, Description> mFormDescriptions = new Dictionary<string, Description>();

        protected DescriptionManager(){}

        public bool Load(string theFileName)
        {
            TextAsset asset = ResourcesEx.LoadResources<TextAsset>(theFileName);
            // A missing resource returns false before any parsing. Malformed XML makes
            // XDocument.Load throw instead.
            if (asset == null) return false;

            using (StringReader sr = new StringReader(asset.text))
            {
                XDocument theDoc = XDocument.Load(sr);
                // Elements on a document yields only the root, so the root must be named body.
                // Otherwise nothing is read, yet true is still returned.
                foreach (var aNode in theDoc.Elements("body"))
                {
                    ReadBody(aNode);
                }
            }
            return true;
        }

        private bool ReadBody(XElement theBody)
        {
            if (theBody.Name != "body") return false;

            foreach (var aNode in theBody.Elements())
            {
                ReadFormDescription(aNode);
                ReadWidgetDescription(aNode);
            }
            return true;
        }

        private bool ReadFormDescription(XElement theElement)
        {
            if (theElement.Name != "form") return false;

            var formDesc = new Description();
            if (ReadDescription(theElement, formDesc))
            {
                // Dictionary.Add throws on a repeated alias, so a second form with the same alias,
                // or a second Load of the same file, ends the load with an exception. A form with
                // no alias attribute is stored under the empty string.
                mFormDescriptions.Add(formDesc.Alias, formDesc);
            }
            return true;
        }

        private bool ReadWidgetDescription(XElement theElement)
        {
            if (theElement.Name != "widget") return false;

            var widgetDesc = new Description();
            if (ReadDescription(theElement, widgetDesc))
            {
                // The same duplicate-alias rule applies to widgets.
                mWidgetDescriptions.Add(widgetDesc.Alias, widgetDesc);
            }
            return true;
        }

        public bool ReadDescription(XElement theElement, Description theDescription)
        {
            XmlAttributes.ReadAttributes(theElement, theDescription);

            foreach (var aNode in theElement.Elements("item"))
            {
                ReadDescriptionItem(aNode, theDescription);
            }
            // Sorting happens after all items are added.
            theDescription.Items.Sort(DescriptionItem.Compare);
            return true;
        }

        public bool ReadDescriptionItem(XElement theDescItem, Description theDescription)
        {
            if (theDescItem.Name != "item") return false;

            var item = new DescriptionItem();
            XmlAttributes.ReadAttributes(theDescItem, item);
            theDescription.AddItem(item);
            return true;
        }

        public Description GetFormDescription(string theAlias)
        {
            Description result = null;
            mFormDescriptions.TryGetValue(theAlias, out result);
            return result;
        }

        public Description GetWidgetDescription(string theAlias)
        {
            Description result = null;
            mWidgetDescriptions.TryGetValue(theAlias, out result);
            return result;
        }

        /// <summary>
        /// Scans every form description for an item with this file name, ignoring case, and returns
        /// that description's type name. With no match it returns the file name itself. If several
        /// forms list the file, dictionary enumeration order decides which one wins.
        /// </summary>
        public string GetFormTypeName(string theFileName)
        {
            foreach (var descr in mFormDescriptions.Values)
            {
                var item = descr.FindByFileName(theFileName);
                if (item != null)
                {
                    return descr.TypeName;
                }
            }
            return theFileName;
        }
    }
}
