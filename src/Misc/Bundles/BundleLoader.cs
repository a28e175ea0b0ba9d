using System.Collections.Generic;

/// <summary>
/// What the loading screen needs to know about the level being loaded (LoadingForm.StartShow/StartProgress): its
/// kind, and the bundles that hold it with their progress (_assetsLoader). Asset bundles are not shipped with this
/// build: a level's data is its own scene, so a level is its one bundle, named after it, and its progress is that of
/// the scene (AssetsLoader). The kind comes from the session's location descriptions: a location's or an arena's
/// client name; any other level (the boot scene) is the startup.
/// </summary>
public class BundleLoader
{
    public enum LevelType
    {
        LevelTypeStartup,
        LevelTypeLocation,
        LevelTypeArena,
    }

    /// <summary>
    /// One bundle of a level
    /// </summary>
    public class BundleInfo
    {
        public string mName;

        public BundleInfo(string name)
        {
            mName = name;
        }
    }

    public AssetsLoader _assetsLoader = new AssetsLoader();

    public LevelType GetLevelType(string levelName)
    {
        Logic.LogicSession session = GameCore.getSession();
        if (session != null && session.locationDescriptions != null && !string.IsNullOrEmpty(levelName))
        {
            if (session.locationDescriptions.getInfoName(levelName, false, false) != null)
            {
                return LevelType.LevelTypeLocation;
            }
            if (session.locationDescriptions.getInfoName(levelName, true, false) != null)
            {
                return LevelType.LevelTypeArena;
            }
        }
        return LevelType.LevelTypeStartup;
    }

    /// <summary>
    /// The bundles of a level: the level itself (the first tutorial's levels are no different)
    /// </summary>
    public List<BundleInfo> GetLevelBundles(string levelName, bool isFirstTutorial)
    {
        List<BundleInfo> bundles = new List<BundleInfo>();
        if (!string.IsNullOrEmpty(levelName))
        {
            bundles.Add(new BundleInfo(levelName));
        }
        return bundles;
    }
}
