/// <summary>
/// The kinds of value node of an Apple property list (.plist XML), by the element name that PListNode.getNodeType
/// reads ("string", "array", "dict", "true"/"false"); _UNKNOWN for any other element.
/// </summary>
public enum PlistNodeType
{
	_UNKNOWN,
	STRING,
	ARRAY,
	DICTIONARY,
	BOOLEAN,
}
