using UnityEngine;

/// <summary>
/// The loading progress of bundles (BundleLoader._assetsLoader). With no asset bundles shipped, a bundle is a level
/// (BundleLoader.GetLevelBundles), and it answers from what the engine has loaded: 1 once the level is the loaded
/// one, 0 before.
/// </summary>
public class AssetsLoader
{
    public float GetBundleLoadProgress(string bundleName)
    {
        return (!string.IsNullOrEmpty(bundleName) && Application.loadedLevelName == bundleName) ? 1f : 0f;
    }
}
