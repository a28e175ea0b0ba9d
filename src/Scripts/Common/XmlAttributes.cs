/*
 * Copies attributes between an XElement and an IAttributes object. Reading passes every attribute
 * on, and writing adds only non-default attributes with a present, non-empty value. Both methods
 * return true in every case.
 */
using System;
using System.Xml.Linq;

namespace Common
{
	public static class XmlAttributes
	{
		public static bool ReadAttributes(XElement theElement, IAttributes theAttributes)
		{
			foreach (XAttribute attr in theElement.Attributes())
			{
				// LocalName drops any namespace, so prefixed attributes arrive under their bare
				// name.
				theAttributes.SetAttribute(attr.Name.LocalName, attr.Value);
			}
			return true;
		}

		public static bool WriteAttributes(XElement theElement, IAttributes theAttributes)
		{
			for (int i = 0, imax = theAttributes.GetAttrubuteCount(); i < imax; i++)
			{
				// Пропускаем дефолтные аттрибуты
				if (theAttributes.IsDefaultAttribute(i)) continue;
				// Получаем пустое значение того же что и установленное
				string sValue = String.Empty;
				// Наличие атрибута(не пустое значение)
				if (!theAttributes.GetAttribute(i, ref sValue) || sValue.Length == 0) continue;
				// Добавляем атрибут
				theElement.Add(new XAttribute(theAttributes.GetAttributeName(i), sValue));
			}
			return true;
		}
	}
}
