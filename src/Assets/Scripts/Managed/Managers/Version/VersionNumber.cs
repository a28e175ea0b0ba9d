/// <summary>
/// The version of this client: major.minor.build and the source revision. The loading screen shows it (with the
/// revision) and remembers the version that it last loaded; the web callbacks get the protocol version
/// (major.minor: builds that differ only in build and revision talk to the same servers) and the whole version as
/// one number.
/// </summary>
public static class VersionNumber
{
    public const int MAJOR = 1;
    public const int MINOR = 0;
    public const int BUILD = 0;
    public const int REVISION = 0;

    /// <summary>"major.minor.build"</summary>
    public static string getVersionString()
    {
        return string.Format("{0}.{1}.{2}", MAJOR, MINOR, BUILD);
    }

    /// <summary>"major.minor.build.revision"</summary>
    public static string getVersionStringWithRev()
    {
        return string.Format("{0}.{1}", getVersionString(), REVISION);
    }

    /// <summary>"major.minor"</summary>
    public static string getProtocolVersionString()
    {
        return string.Format("{0}.{1}", MAJOR, MINOR);
    }

    /// <summary>The version as one number, major * 10000 + minor * 100 + build</summary>
    public static int getVersionInt()
    {
        return MAJOR * 10000 + MINOR * 100 + BUILD;
    }
}
