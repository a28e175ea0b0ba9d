/*
 * Loads an XML layout text asset into a tree of nodes, each holding an element's name, its
 * attributes and the children it keeps. XmlStorage reads the text, either from a resource path or
 * from a given asset, and builds the root Node, whose constructor builds its children recursively.
 * While building, a non-internal node checks its attribute names against a widget and drops
 * children whose PLATFORM or RESOLUTION rules exclude them. The root uses the caller's widget; the
 * other nodes use a temporary one from the factory and release it afterwards. Child ATTRIBUTE
 * elements are not kept as children; instead they rewrite the value of a same-named attribute on
 * their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Text;
using UnityEngine;

namespace Gui
{
class XmlStorage
{
    /// <summary>
    /// Root of the parsed tree; it stays null when no text asset was loaded, and ToString then
    /// reports "(null)".
    /// </summary>
    private Node head;

    /// <summary>
    /// Source label handed to every node for its log messages: the resource path, or the asset's
    /// name when loading from a TextAsset.
    /// </summary>
    private string sPath;

    public XmlStorage()
    {
        sPath = string.Empty;
    }

    public XmlStorage(Widget theWidget, string theFilePath)
    {
        // Set before loading because LoadByData passes it down to every Node for its error
        // messages.
        sPath = theFilePath;
        LoadByPath(theWidget, theFilePath);
    }

    public XmlStorage(Widget theWidget, TextAsset theText)
    {
        sPath = theText.name;
        LoadByData(theWidget, theText);
    }

    public Node Head()
    {
        return head;
    }

    public override string ToString()
    {
        return ((head != null) ? head.ToString() : "(null)");
    }

    //
    // Load XmlStorage by path
    //
    void LoadByPath(Widget theWidget, string theFilePath)
    {
        TextAsset ta = ResourcesEx.LoadResources<TextAsset>(theFilePath);
        // If the lookup yields null, LoadByData leaves head unset.
        LoadByData(theWidget, ta);
    }

    void LoadByData(Widget theWidget, TextAsset theText)
    {
        if (theText != null)
        {
            using (StringReader sr = new StringReader(theText.text))
            {
                XDocument doc = XDocument.Load(sr);

                // An XDocument has at most one root element, so this loop assigns head once. A
                // root excluded by PLATFORM/RESOLUTION, or named ATTRIBUTE, is still kept as head;
                // only an error is logged.
                foreach (var node in doc.Elements())
                {
                    head = new Node(null, node, theWidget, sPath);
                    if (head.NeedToIgnore() || head.IsInternal())
                    {
                        Debug.LogError("Attempt to ignore TOP node element detected in [" + sPath + "]. This is not supported yet.\n");
                    }
                }
            }
        }
    }

    public class Node
    {

        #region Node types
        /// <summary>
        /// One parsed XML attribute. nParamId is the widget's attribute index (int.MaxValue when
        /// the widget reports HaveAttribute), or -1 for underscore-prefixed and internal entries.
        /// bInternal marks PLATFORM/RESOLUTION and the attributes of widgetless nodes.
        /// </summary>
        private struct Attribute
        {
            public bool bInternal;
            public string sParamName;
            public int nParamId; 
            public string sParamValue;
            public Attribute(string sParamName, int nParamId, string sParamValue)
            {
                this.bInternal = false;
                this.sParamName = sParamName;
                this.nParamId = nParamId;
                this.sParamValue = sParamValue;
            }
            public Attribute(string sInternalParamName, string sParamValue)
            {
                this.bInternal = true;
                this.sParamName = sInternalParamName;
                this.nParamId = -1;
                this.sParamValue = sParamValue;
            }
        }
        #endregion

        #region Platform enum
        /// <summary>
        /// Bit mask of target platforms. The composite members are unions of the ten single bits,
        /// e.g. IOS = IPAD|IPHONE = 32|64 = 96, and ANY = (1&lt;&lt;10)-1 = 1023 sets all ten.
        /// </summary>
        [Flags]
        private enum Platform
        {
            WEB_APPLE       = 1 << 0,
            WEB_WIN         = 1 << 1,
            DESKTOP_WIN     = 1 << 2,
            DESKTOP_APPLE   = 1 << 3,
            ANDROID         = 1 << 4,
            IPAD            = 1 << 5,
            IPHONE          = 1 << 6,
            METRO_TABLET    = 1 << 7,
            METRO_DESKTOP   = 1 << 8,
            WP8             = 1 << 9,

            IOS = IPAD | IPHONE,

            APPLE = WEB_APPLE | DESKTOP_APPLE | IOS,
            
            WIN = WEB_WIN | DESKTOP_WIN,

            PC = WIN | WEB_APPLE | DESKTOP_APPLE | METRO_DESKTOP,

            MOBILE = IOS | ANDROID | METRO_TABLET | WP8,

            WEB = WEB_WIN | WEB_APPLE,
            ANY = (1 << 10) - 1,
        }
        #endregion

        #region Constants
        private const string INTERNAL_ATTRIBUTE_PLATFORM = "PLATFORM";
        private const string INTERNAL_ATTRIBUTE_RESOLUTION = "RESOLUTION";
        #endregion

        #region Fields
        /// <summary>
        /// Only used to warn when a node carries PLATFORM more than once.
        /// </summary>
        private bool bPlatformSpecified;

        /// <summary>
        /// True for ATTRIBUTE elements, which get no widget and are never added to a parent's
        /// children.
        /// </summary>
        private bool bInternal;

        private string sWidgetName;
        
        /// <summary>
        /// Both arrays stay null when empty; AttributesNumber and ChildrenNumber map that to zero.
        /// </summary>
        private Attribute[] vAttributesList;
        private Node[] vChildrenList;

        private Node parent;

        /// <summary>
        /// These defaults keep a node that sets no PLATFORM or RESOLUTION; see NeedToIgnore.
        /// </summary>
        private Platform platform = Platform.ANY;
        private Resolution resolution = Resolution.RES_ANY;
        #endregion

        #region Construct
        public Node(Node parentNode, XElement aElement, Widget aWidget, string sPath)
        {
            parent = parentNode;
            sWidgetName = aElement.Name.LocalName;

            if (sWidgetName == "ATTRIBUTE")
            {
                bInternal = true;
            }

            // If this node is not internal then we should
            // create widget.
            bool bDeleteWidgetWhenDone = false;
            // Internal nodes never get a widget: a passed one is dropped with an error. With a
            // null widget, ReadAttribute keeps non-underscore attributes as internal without
            // checking them.
            if (bInternal)
            {
                if (aWidget != null)
                {
                    Debug.LogError("You tried to initialize widget instance [" + aWidget + "] using internal node[" + sWidgetName + "] in " + sPath);
                }
                aWidget = null;
            }
            else
            {
                // Children are always constructed with a null widget, so each non-internal child
                // makes its own factory widget to check names against and releases it before its
                // constructor ends. If the factory returns null, the error is logged and
                // attributes go unchecked as internal.
                if (aWidget == null)
                {
                    aWidget = Factory.Singleton.CreateWidget(sWidgetName);
                    bDeleteWidgetWhenDone = true;
                    if (aWidget == null)
                    {
                        Debug.LogError("Widget must not be null!");
                    }
                }
            }

            // Init all attributes.
            LinkedList<Attribute> tmpAttributes = new LinkedList<Attribute>();
            foreach (var attrs in aElement.Attributes())
            {
                Attribute att = new Attribute();
                if (ReadAttribute(attrs, aWidget, ref att, sPath))
                {
                    ProcessNewAttribute(att, tmpAttributes, sPath);
                }
            }

            // The attribute array must exist before children are built, because ATTRIBUTE children
            // write into parent.vAttributesList from their own constructors.
            if (tmpAttributes.Count > 0)
            {
                vAttributesList = new Attribute[tmpAttributes.Count];
                tmpAttributes.CopyTo(vAttributesList, 0);
            }

            // Create Children nodes.
            LinkedList<Node> vTempChildListAccumulator = new LinkedList<Node>();
            // Children are built in document order, so when several ATTRIBUTE children target the
            // same parent attribute, the last one not ignored wins.
            foreach (var children in aElement.Elements())
            {
                var node = new Node(this, children, null, sPath);
                
                // Children excluded by platform or resolution, and ATTRIBUTE nodes, are dropped
                // here, after their constructors have already run.
                if (!node.NeedToIgnore() && !node.IsInternal())
                {
                    vTempChildListAccumulator.AddLast(node);
                }
            }

            if (vTempChildListAccumulator.Count > 0)
            {
                vChildrenList = new Node[vTempChildListAccumulator.Count];
                vTempChildListAccumulator.CopyTo(vChildrenList, 0);
            }

            if (bDeleteWidgetWhenDone && aWidget != null)
            {
                aWidget.Release();
            }

            // Attribute processing
            if (bInternal && !NeedToIgnore())
            {
                if (sWidgetName == "ATTRIBUTE")
                {
                    int nameAttr = TryToFindAttribute("name");
                    int valueAttr = TryToFindAttribute("value");

                    if (nameAttr < 0)
                    {
                        Debug.LogError("\"name\" attribute is not specified for \"ATTRIBUTE\" node in " + sPath);
                    }
                    if (valueAttr < 0)
                    {
                        Debug.LogError("\"value\" attribute is not specified for \"ATTRIBUTE\" node in " + sPath);
                    }
                    if ((nameAttr >= 0) && (valueAttr >= 0))
                    {
                        // Example: <W text="a"><ATTRIBUTE name="text" value="b"
                        // PLATFORM="MOBILE"/></W> leaves text as "a", because the ATTRIBUTE node
                        // is ignored on DESKTOP_WIN; with PLATFORM="PC" the parent's text becomes
                        // "b". A parent's underscore attribute is stored without its underscore,
                        // so name must omit it.
                        if (parent != null)
                        {
                            // Only attributes the parent already has can be overridden; a name not
                            // found, or a parent with no attributes, just logs a warning.
                            int parentsValueAttr = parent.TryToFindAttribute(AttributeValue(nameAttr));
                            if (parentsValueAttr >= 0)
                            {
                                parent.vAttributesList[parentsValueAttr].sParamValue = AttributeValue(valueAttr);
                            }
                            else
                            {
                                Debug.LogWarning("\"ATTRIBUTE\" element can't find parent's attribute [" + AttributeValue(nameAttr) + "] in " + sPath);
                            }
                        }
                        else
                        {
                            Debug.LogError("\"ATTRIBUTE\" can not be root element in " + sPath);
                        }
                    }
                }
            }
        }
        #endregion 

        #region Attributes, names...
        public string WidgetName()
        {
            return sWidgetName;
        }

        public int AttributesNumber()
        {
            return ((vAttributesList != null) ? vAttributesList.Length : 0);
        }

        /// <summary>
        /// True when the attribute is bound to a widget attribute index (nParamId &gt;= 0), false
        /// for underscore-prefixed and internal entries. nId ranges over 0..AttributesNumber()-1.
        /// </summary>
        public bool IsUserAttributeID(int nId)
        {
            return vAttributesList[nId].nParamId >= 0;
        }

        public string AttributeName(int nId)
        {
            return vAttributesList[nId].sParamName;
        }

        public int AttributeID(int nId)
        {
            return vAttributesList[nId].nParamId;
        }

        public string AttributeValue(int nId)
        {
            return vAttributesList[nId].sParamValue;
        }

        public int ChildrenNumber()
        {
            return ((vChildrenList != null) ? vChildrenList.Length : 0);
        }

        /// <summary>
        /// nId ranges over 0..ChildrenNumber()-1; the list holds only kept children.
        /// </summary>
        public Node GetChild(int nId)
        {
            return vChildrenList[nId];
        }
        #endregion

        #region Node ctor utils.
        private bool ReadAttribute(XAttribute theAttribute, Widget theWidget, ref Attribute resAttribute, string sPath)
        {
            string name = theAttribute.Name.LocalName;
            string value = theAttribute.Value;
            
            // Example: "_tag" becomes a non-internal entry named "tag" with id -1, which skips
            // widget checking.
            if (name.Length > 0 && name[0] == '_')
            {
                resAttribute = new Attribute(name.Substring(1), -1, value);
                return true;
            }
            else
            {
                if (name == INTERNAL_ATTRIBUTE_PLATFORM || name == INTERNAL_ATTRIBUTE_RESOLUTION)
                {
                    resAttribute = new Attribute(name, value);
                    return true;
                }
                else
                {
                    if (theWidget != null)
                    {
                        // int.MaxValue is used for a name the widget reports through
                        // HaveAttribute. Otherwise the index from GetAttributeIndex is used, and a
                        // negative index rejects the attribute.
                        int id = theWidget.HaveAttribute(name) ? int.MaxValue : theWidget.GetAttributeIndex(name);
                        if (id >= 0)
                        {
                            resAttribute = new Attribute(name, id, value);
                            return true;
                        }
                        else
                        {
                            Debug.LogError(string.Format("{0}. Unsupported attribute \"{1}\".", sPath, theAttribute.Name));
                            return false;
                        }
                    }
                    else
                    {
                        // With no widget, the attribute is kept as internal, so an ATTRIBUTE
                        // node's name and value reach the accumulator unchecked.
                        resAttribute = new Attribute(name, value);
                        return true;
                    }
                }
            }
        }

        private void ProcessNewAttribute(Attribute attribute, LinkedList<Attribute> vAccumulator, string sPath)
        {
            if (attribute.bInternal)
            {
                if (attribute.sParamName == INTERNAL_ATTRIBUTE_PLATFORM)
                {
                    if (bPlatformSpecified)
                    {
                        Debug.LogWarning("PLATFORM redefinition at " + sPath);
                    }
                    bPlatformSpecified = true;
                    // The mask restarts at zero, so a repeated PLATFORM replaces the earlier one.
                    // Tokens must match exactly, so spaces around '|' make them unknown, and
                    // unknown tokens add nothing. Example: "IOS|WIN" gives 32|64|2|4 = 102; a
                    // value with only unknown tokens leaves 0, which NeedToIgnore always excludes.
                    platform = 0;
                    foreach (string s in attribute.sParamValue.Split(new char[] { '|' }))
                    {
                        switch (s)
                        {
                            case "WEB_APPLE": platform |= Platform.WEB_APPLE; break;
                            case "WEB_WIN": platform |= Platform.WEB_WIN; break;
                            case "DESKTOP_WIN": platform |= Platform.DESKTOP_WIN; break;
                            case "DESKTOP_APPLE": platform |= Platform.DESKTOP_APPLE; break;
                            case "ANDROID": platform |= Platform.ANDROID; break;
                            case "IOS": platform |= Platform.IOS; break;
                            case "IPAD": platform |= Platform.IPAD; break;
                            case "IPHONE": platform |= Platform.IPHONE; break;

                            case "PC": platform |= Platform.PC; break;
                            case "MOBILE": platform |= Platform.MOBILE; break;
                            case "WEB": platform |= Platform.WEB; break;

                            case "WIN": platform |= Platform.WIN; break;
                            case "APPLE": platform |= Platform.APPLE; break;

                            case "WP8": platform |= Platform.WP8; break;
                            case "METRO_TABLET": platform |= Platform.METRO_TABLET; break;
                            case "METRO_DESKTOP": platform |= Platform.METRO_DESKTOP; break;
                            default:
                                {
                                    Debug.LogError("Incorrect PLATFORM usage at " + sPath);
                                    break;
                                }
                        }
                    }
                }
                else if (attribute.sParamName == INTERNAL_ATTRIBUTE_RESOLUTION)
                {
                    // PLATFORM and RESOLUTION are kept in fields, not in the attribute list; any
                    // other internal attribute is listed below.
                    resolution = Enums.ToResolution(attribute.sParamValue);
                }
                else
                {
                    vAccumulator.AddLast(attribute);
                }
            }
            else
            {
                vAccumulator.AddLast(attribute);
            }
        }

        /// <summary>
        /// Linear search that returns the first entry with that name, or -1 when there is none or
        /// the list is null; with duplicate names only the first is found.
        /// </summary>
        private int TryToFindAttribute(string sAttrName)
        {
            if (vAttributesList != null)
            {
                int len = vAttributesList.Length;
                for (int i = 0; i < len; i++)
                {
                    if (vAttributesList[i].sParamName == sAttrName)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        #endregion

        #region Misc
        public bool NeedToIgnore()
        {
            bool bRes = false;

            // The current platform is fixed at DESKTOP_WIN (4); a node is ignored when its mask
            // lacks that bit. For example MOBILE = 96|16|128|512 = 752, and 752 & 4 = 0.
            Platform thePlatform = Platform.DESKTOP_WIN;
            bRes |= (thePlatform & platform) == 0;

            if (resolution != Resolution.RES_ANY)
            {
                // A node with an explicit resolution is also ignored when its resolution enum
                // value is below the one Manager reports as best.
                Resolution theResolution = Manager.Singleton.FindBestResolution();
                bRes |= resolution < theResolution;
            }

            return bRes;
        }

        public bool IsInternal()
        {
            return bInternal;
        }
        #endregion

        #region To String

        public override string ToString()
        {
            StringBuilder sResult = new StringBuilder();
            ToString(0, sResult);
            return sResult.ToString();
        }

        private void ToString(int nExtent, StringBuilder sStream)
        {
            // Indents two more spaces per depth level. Each node prints its name, platform mask
            // and attributes, then a newline, then its children.
            sStream.Append(new string(' ', nExtent));
            sStream.Append(sWidgetName);
            sStream.Append("[" + platform + "]");
            sStream.Append(" : ");

            if (vAttributesList != null)
            {
                for (int i = 0; i < vAttributesList.Length; i++)
                {
                    sStream.Append(vAttributesList[i].sParamName + "=\"" + vAttributesList[i].sParamValue + "\"; ");
                }
            }
            sStream.Append("\n");
            if (vChildrenList != null)
            {
                for (int i = 0; i < vChildrenList.Length; i++)
                {
                    vChildrenList[i].ToString(nExtent + 2, sStream);
                }
            }
        }
        #endregion

    };

};
}
