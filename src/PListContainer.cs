/*
 * Loads a property-list XML file, replaces the text of the value that follows a named key in
 * top-level dict elements, and writes the document back out. CreateFromFile and SaveToFile append
 * ".plist" to the name they are given, while the constructor uses its path as is.
 */
using System.IO;
using System.Xml;

public class PListContainer
{
	private XmlDocument	xmlDoc;

	public PListContainer(string plistFileName)
	{
		xmlDoc = new XmlDocument();
		// A null resolver stops Load from fetching external resources such as the document type
		// definition named in the file.
		xmlDoc.XmlResolver = null;
		xmlDoc.Load(plistFileName);
	}

	//
	// STATIC
	//

	public static void WriteStringToPlistFile(string plistFileName, string parameterName, string newValue)
	{
	}

	public static PListContainer CreateFromFile(string fileName)
	{
		fileName = fileName+".plist";
		// Returns null when the file is missing, so callers must check the result before using it.
		if (!File.Exists(fileName))
		{
			UnityEngine.Debug.LogError("Failed to load '"+fileName+"': file not found!\n");
			return(null);
		}
		PListContainer plistContent = new PListContainer(fileName);
		return(plistContent);
	}

	public void SetStringToKey( PlistKeyString key, string value)
	{
		string keyName = PListNode.getKeyName(key);
		UnityEngine.Debug.Log("SetStringToKey: key:<"+keyName+"> val:<"+value+">\n");
		for (int i=0;i<xmlDoc.DocumentElement.ChildNodes.Count;i++)
		{
			XmlNode node = xmlDoc.DocumentElement.ChildNodes[i];
			if (node.Name != "dict")
				continue;

			for(int c=0, s=node.ChildNodes.Count; c<s;c++)
			{
				XmlNode childNode = node.ChildNodes[c];
				if (childNode.Name != "key")
					continue;
				if (childNode.InnerText != keyName)
					continue;
				// The value is taken to be the node right after the key, as in plist layout, and
				// only the first matching key is changed.
				childNode = node.ChildNodes[c+1];
				childNode.InnerText = value;
				return;
			}
		}

	}

	public void SaveToFile(string fileName)
	{
		XmlDocumentType doc = xmlDoc.DocumentType;

		// Recreates the document type with no internal subset and puts it back ahead of the root
		// element. This requires the loaded file to have a DOCTYPE, since doc is used without a
		// null check.
		XmlDocumentType xmlDocType = xmlDoc.CreateDocumentType(doc.Name, doc.PublicId, doc.SystemId, null);
		
		xmlDoc.RemoveChild(xmlDoc.DocumentType);
		xmlDoc.InsertBefore( xmlDocType, xmlDoc.DocumentElement);

		xmlDoc.Save(fileName+".plist");
	}
}
