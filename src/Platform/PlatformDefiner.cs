/// <summary>
/// Supplies fixed Resources folder prefixes per platform. getPlatformPrefix always returns
/// "PC_Web/", which ResourcesEx puts before a path for platform-dependent loads, and
/// getOpponentPlatformPrefixes returns "Tablets/" alone.
/// </summary>
public static class PlatformDefiner
{
	public const string PcWebFolderName          = "PC_Web";	
    public const string AndroidFolderName        = "Tablets";
    public const string IPadFolderName           = "Tablets";
    public const string DesktopFolderName        = "PC_Web";
    public const string WindowsPhoneFolderName   = "Tablets";
    public const string MetroTabletFolderName   = "Tablets";

	private const string _pcWebPlatformPrefix         = "PC_Web/";
    private const string _androidPlatformPrefix         = "Tablets/";
    private const string _iPadPlatformPrefix            = "Tablets/";
    private const string _desktopPlatformPrefix         = "PC_Web/";
    private const string _windowsPhonePlatformPrefix    = "Tablets/";
    private const string _metroTabletPlatformPrefix     = "Tablets/";

    public static string getPlatformPrefix()
    {
		return _pcWebPlatformPrefix;
    }

	public static string[]getOpponentPlatformPrefixes()
	{
		string[] prefixes = 
		{
			_androidPlatformPrefix, 
		};
		// A new array is built on each call, so one caller changing it does not affect another.
		return prefixes;	    	
	}
}
