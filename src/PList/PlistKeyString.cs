/// <summary>
/// The keys of the application's Info.plist that the build writes (PListContainer.SetStringToKey): each member's
/// name is the key as it is written in the file (PListNode.getKeyName takes the member's name by its index, so the
/// members keep the default values 0, 1, 2...).
/// </summary>
public enum PlistKeyString
{
	CFBundleIdentifier,
	CFBundleName,
	CFBundleDisplayName,
	CFBundleExecutable,
	CFBundleVersion,
	CFBundleShortVersionString,
	CFBundleGetInfoString,
	NSHumanReadableCopyright,
}
