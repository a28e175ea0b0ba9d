/// <summary>
/// Maps between plist names and enums. getKeyName uses a PlistKeyString's integer value as an index
/// into the enum's names. getNodeType turns an element name into a PlistNodeType, or _UNKNOWN if it
/// is not recognized.
/// </summary>
public class PListNode
{
	public static string getKeyName(PlistKeyString key)
	{
		return(System.Enum.GetNames(typeof(PlistKeyString))[(int)key]);
	}

	public static PlistNodeType getNodeType(string typeName)
	{
		switch(typeName)
		{
			case "string":		return(PlistNodeType.STRING);
			case "array":		return(PlistNodeType.ARRAY);
			case "dict":		return(PlistNodeType.DICTIONARY);
			case "true":		return(PlistNodeType.BOOLEAN);
			case "false":		return(PlistNodeType.BOOLEAN);
		}
		UnityEngine.Debug.LogError("FInd _UNKNOWN node type!\n");
		return(PlistNodeType._UNKNOWN);
	}
}
