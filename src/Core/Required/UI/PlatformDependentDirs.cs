/*
 * Builds directory names by prefixing "Win", giving "WinApplication" and "WinAssetBundles"; no
 * branch depends on the running platform.
 */
using UnityEngine;

namespace Common
{
  public static class PlatformDependentDirs
  {
    const string AppDirBase = "Application";
    const string BundlesDirBase = "AssetBundles";

    const string prefWin = "Win";

    public static string AppDir
    {
      get
      {
          return prefWin + AppDirBase;
      }
    }

    public static string BundlesDir
    {
      get
      {
          return prefWin + BundlesDirBase;
      }
    }
  }
}
