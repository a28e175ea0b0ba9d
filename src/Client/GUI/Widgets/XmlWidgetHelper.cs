/*
 * Reads a named custom attribute from a widget as a string, Size, int, uint, bool or float. On
 * failure it logs an error and returns a default instead of throwing. The number readers go
 * through getAsStr, so a missing attribute logs twice: once as missing, then when the empty string
 * fails to convert.
 */
using System;

using Common.Logger;
using Geom2d;

namespace Gui
{
    public static class GetUserAttributeHelper
    {
        private static readonly Logger _log = Logger.@get(typeof(GetUserAttributeHelper));

        /// <summary>
        /// Returns an empty string and logs when the attribute cannot be read.
        /// </summary>
        public static string getAsStr(Widget widget, string attrName)
        {
            string result = string.Empty;
            if (!widget.GetAttribute(attrName, ref result))
            {
                result = string.Empty;
                _log.Error("GetUserAttributeHelper.getAsStr(): Can't get user attribute '{0}'", attrName);
            }
            return result;
        }

        /// <summary>
        /// A missing attribute gives a 0×0 size.
        /// </summary>
        public static Size getAsSize(Widget widget, string attrName)
        {
            string tmp = string.Empty;
            Size result = new Size(0, 0);
            if (widget.GetAttribute(attrName, ref tmp))
            {
                result = Size.Parse(tmp);
            }
            else
            {
                _log.Error("GetUserAttributeHelper.getAsSize(): Can't get user attribute '{0}'", attrName);
            }
            return result;
        }

        public static Int32 getAsInt(Widget widget, string attrName)
        {
            Int32 result = 0;
            try
            {
                // Convert.ToInt32 throws on an empty string, so a missing attribute ends in the
                // catch branch and returns 0.
                result = Convert.ToInt32(getAsStr(widget, attrName));
            }
            catch (System.Exception ex)
            {
                _log.Error("GetUserAttributeHelper.getAsInt(): {0}", ex.Message);
                result = 0;
            }
            return result;
        }

        public static UInt32 getAsUInt(Widget widget, string attrName)
        {
            UInt32 result = 0;
            try
            {
                result = Convert.ToUInt32(getAsStr(widget, attrName));
            }
            catch (System.Exception ex)
            {
                _log.Error("GetUserAttributeHelper.getAsUInt(): {0}", ex.Message);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Any non-zero integer counts as true: "1" or "5" give true, while "0", "true" or a
        /// missing attribute give false.
        /// </summary>
        public static Boolean getAsBoolean(Widget widget, string attrName)
        {
            return 0 != getAsInt(widget, attrName);
        }

        public static float getAsSingle(Widget widget, string attrName)
        {
            // The failure default is float.Epsilon, not 0.
            float result = float.Epsilon;
            try
            {
                // XmlConvert reads a culture-independent format, so "1.5" parses while "1,5"
                // fails.
                result = System.Xml.XmlConvert.ToSingle(getAsStr(widget, attrName));
            }
            catch (System.Exception ex)
            {
                _log.Error("GetUserAttributeHelper.getAsSingle(): {0}", ex.Message);
                result = float.Epsilon;
            }
            return result;
        }
    }
}
