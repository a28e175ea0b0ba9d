/*
 * Loads Unity assets either from registered AssetBundles or from the Resources folder, trying
 * bundles first and then falling back to plain and platform-prefixed Resources paths. Instances
 * hold the bundles added through AddAssetBundle, keyed by lower-cased path. The static side holds
 * a name-to-bundle catalog read once from the "data/bundles_content" text asset. Each static entry
 * point reaches the bundles through the instance returned by GameCore.getResourcesEx() and skips
 * them when that is null. TryToLoad finds bundles through the catalog, Load matches them by path
 * prefix, and LoadAll matches a bundle by its whole path.
 */
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Storage;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ResourcesEx
{
    /// <summary>
    /// AddAssetBundle lower-cases each key, and every lookup into this map lower-cases its key too.
    /// </summary>
    private Dictionary<string, AssetBundle> _assetBundles;

    public ResourcesEx()
    {
        _assetBundles = new Dictionary<string, AssetBundle>();
    }

    /// <summary>
    /// Filled by LoadResourcesList. Maps an asset name to its type and bundle name, and keeps the
    /// resolved AssetBundle in the entry once _LoadFromBundles first finds it.
    /// </summary>
    private static Dictionary<string, ResourceTypeAndBundle> vResourcesByName = new Dictionary<string, ResourceTypeAndBundle>();
    /// <summary>
    /// Lists, for each bundle name in the catalog, the assets it holds with their types.
    /// </summary>
    private static Dictionary<string, List<ResourceTypeAndName>> vResourcesByBundle = new Dictionary<string, List<ResourceTypeAndName>>();
    /// <summary>
    /// Set on the first call to LoadResourcesList, so the catalog is read at most once per run,
    /// even when the asset was missing.
    /// </summary>
    private static bool bInitialized = false;
    public void AddAssetBundle(string path, AssetBundle assetBundle)
    {
        Debug.Log("Adding Resources Asset with path: " + path);
        // Dictionary.Add throws if the same path, in any letter case, is registered twice.
        _assetBundles.Add(path.ToLower(), assetBundle);
    }

    private static Dictionary<string, int> asf;

    public enum ResourceType
    {
		ANY,
		TEXTURE,
		TEXT,
		AUDIO,
		ANIMATION,
		GAME_OBJECT,
    };
    private enum ResLoadType
    {
        /// <summary>
        /// Bit flags combined into a byte by LoadAllResources and LoadAll&lt;T&gt;, and tested by
        /// the private LoadAll.
        /// </summary>
        RLT_FROM_PLATFORM_DEPENDENT_PATH = 0x01,
        RLT_FROM_PLATFORM_INDEPENDENT_PATH = 0x02,
        RLT_ALLOW_LOAD_FROM_BUNDLES = 0x04,
    }

    /// <summary>
    /// Returns false only when the path contains the lower-case text "prefabs". That makes _exLoad
    /// skip Resources.Load and go straight to the bundles.
    /// </summary>
    public static bool isNotLoadFromBundle(string path, System.Type type)
	{
		if (path.Contains("prefabs"))
		{
			Debug.LogWarning("\nResource loadiing from bundle: " + path);
			return false;
		}
		
		return true;
	}


	private UnityEngine.Object _exLoad(string path, System.Type type, out bool bLoaded)
	{
		UnityEngine.Object obj = null;

		if (isNotLoadFromBundle(path, type))
		{
			obj = Resources.Load(path, type);
		}

		if (obj != null)
		{
			bLoaded = true;
			return obj;
		}
		bLoaded = false;

		//
		// split the path into pieces
		//
		string[] parts = path.ToLower().Split('/');
		int numParts = parts.Length;

		//
		// walk backwards through the progression of concatenated paths to see
		// if any of these exist in our mapping of assets
		//
		for (int depth = numParts; depth > 0; depth--)
		{
			string dir = string.Join("/", parts, 0, depth);
			if (_assetBundles.ContainsKey(dir))
			{
				AssetBundle assetBundle = _assetBundles[dir];
				// Only a bundle that reports Contains for the path ends the search; a registered
				// prefix without the asset lets the loop try the next shorter prefix. Example: for
				// "Textures/UI/Icon" the keys tried are "textures/ui/icon", then "textures/ui",
				// then "textures".
				if (assetBundle != null && assetBundle.Contains(path))
				{
					obj = assetBundle.Load(path, type);
					// A bundle that holds the path but loads null still returns here with bLoaded
					// false, so Load then falls back to Resources.
					bLoaded = obj != null;
					return obj;
				}
			}
		}

		return null;
    }

    /// <summary>
    /// Logs an error, without throwing, at the first character of path that is among the characters
    /// of allowedSymbols, their upper-case forms, or a backslash.
    /// </summary>
    private static void CheckResourceName(string path)
    {
		string allowedSymbols = "СѓС…РµСЂР°РєРѕСЃ";
		string allowedSymbolsCaps = allowedSymbols.ToUpper();
        string allowedStr = allowedSymbols + allowedSymbolsCaps + @"\";
        int badPos = path.IndexOfAny(allowedStr.ToCharArray());
        if (badPos != -1)
        {
			Debug.LogError("Resource name " + path + " contains non latin symbol (or back slash) at position " + badPos + " (" + path.Substring(0, badPos+1) + ")");
        }
    }

	public static T TryToLoadResources<T>(string path) where T : UnityEngine.Object
	{
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        T ret = null;
        System.Type tType = typeof(T);
        ResourceType rType = ResourceType.ANY;
        // Texture and Texture2D both map to TEXTURE. Any type not listed here, such as Sprite,
        // stays ANY and is loaded as Object.
        if (tType == typeof(Object))
            rType = ResourceType.ANY;
        else if(tType == typeof(Texture2D) || tType == typeof(Texture))
            rType = ResourceType.TEXTURE;
        else if(tType == typeof(TextAsset))
            rType = ResourceType.TEXT;
        else if(tType == typeof(AudioClip))
            rType = ResourceType.AUDIO;
        else if(tType == typeof(AnimationClip))
            rType = ResourceType.ANIMATION;
        else if(tType == typeof(GameObject))
            rType = ResourceType.GAME_OBJECT;
		// The result is cast with as, so an asset found under the path but of another type comes
		// back as null.
		ret = TryToLoad(path, rType, true) as T;
		return ret;
	}


	public static T LoadResources<T>(string path) where T : UnityEngine.Object
	{
		return LoadResources<T>(path, true);
	}


    public static T LoadResources<T>(string path, bool bShowWarning) where T : UnityEngine.Object
    {
        // An empty path returns null before any warning can be logged.
        if (string.IsNullOrEmpty(path)) 
        {
            return null;
        }
        T obj = TryToLoadResources<T>(path);
        if (obj == null && bShowWarning)
        {
            Debug.LogWarning("Can't find [" + path + "] of type " + typeof(T).ToString());
        }
        return obj;
    }

    public static T[] LoadAllResources<T>(string path) where T : Object
    {
        return LoadAllResources<T>(path, true);
    }

    public static T[] LoadAllResources<T>(string path, bool bAllowLoadFromBundles) where T : Object
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        Object[] objs = null;
        byte resType = 0;
        // With bundles allowed, resType is 0x07; without them, 0x03.
        resType |= (byte)ResLoadType.RLT_FROM_PLATFORM_DEPENDENT_PATH;
        resType |= (byte)ResLoadType.RLT_FROM_PLATFORM_INDEPENDENT_PATH;
        if (bAllowLoadFromBundles)
            resType |= (byte)ResLoadType.RLT_ALLOW_LOAD_FROM_BUNDLES;
        objs = LoadAll(path, typeof(T), resType);
        // When no bundle matched, LoadAll returns an array, empty if nothing was found, with
        // platform-prefixed assets before the unprefixed ones.
        int nCount = objs.Length;
        T[] tad = new T[nCount];
        for (int i = 0; i < nCount; i++)
        {
            // Elements that are not T become null entries rather than being removed, so the length
            // matches objs.
            tad[i] = objs[i] as T;
        }
        return tad;
    }


    public static T Load<T>(string path) where T : UnityEngine.Object
    {
        // Passes false, so the Resources fallback in Load uses the unprefixed path only.
        T obj = Load(path, typeof(T), false) as T;
        return obj;
    }


    public static T[] LoadAll<T>(string path) where T : UnityEngine.Object
    {
        // Only the unprefixed Resources path is searched; bundles are not consulted because the
        // bundle flag is absent.
        UnityEngine.Object[] objs = LoadAll(path, typeof(T), (byte)ResLoadType.RLT_FROM_PLATFORM_INDEPENDENT_PATH);
        if (objs == null) 
        {
            Debug.Log("Can't load [" + path + "] of type " + typeof(T).ToString());
            return null;
        }

        T[] tObjs = new T[objs.Length];
        for (int i = 0; i < objs.Length; i++) 
        {
            tObjs[i] = objs[i] as T;
        }
        return tObjs;
    }

    /// <summary>
    /// Tries _exLoad on the shared instance first. bFind stays false when there is no instance or
    /// nothing loaded, and only then is _loadRes used.
    /// </summary>
    private static UnityEngine.Object Load(string path, System.Type type, bool bPlatformDependent)
    {
        bool bFind = false;
        UnityEngine.Object obj = null;
        ResourcesEx resources = GameCore.getResourcesEx();

        if (resources != null)
        {
            obj = resources._exLoad(path, type, out bFind);
        }
        if (!bFind)
        {
            obj = _loadRes(path, type, bPlatformDependent);
        }

        return obj;
    }

    private static UnityEngine.Object[] LoadAll(string path, System.Type type, byte resType)
    {
        bool bFind = false;
        UnityEngine.Object[] objarr = null;
        ResourcesEx resources = GameCore.getResourcesEx();
        bool bLoadFromBundles = (resType & (byte)ResLoadType.RLT_ALLOW_LOAD_FROM_BUNDLES) != 0;
        if (resources != null && bLoadFromBundles)
        {
            objarr = resources._LoadAllFromBundles(path, type, out bFind);
        }
        // A bundle found by whole path is used alone, even if it yields no objects, and the
        // Resources folder is then not searched.
        if (!bFind)
        {
            UnityEngine.Object[] objsPlatform = null;
            UnityEngine.Object[] objsCommon = null;
            if ((resType & (byte)ResLoadType.RLT_FROM_PLATFORM_DEPENDENT_PATH) != 0)
            {
                objsPlatform = _loadAllRes(path, type, true);
            }
            if ((resType & (byte)ResLoadType.RLT_FROM_PLATFORM_INDEPENDENT_PATH) != 0)
            {
                objsCommon = _loadAllRes(path, type, false);
            }
            // Starts from an empty array and appends the platform results, then the common ones.
            // For 2 prefixed and 3 plain objects the result has 5, with the prefixed two first.
            objarr = new UnityEngine.Object[0];
            if (objsPlatform != null)
            {
                int nOffset = objarr.Length;
                System.Array.Resize(ref objarr, objarr.Length + objsPlatform.Length);
                objsPlatform.CopyTo(objarr, nOffset);
            }
            if (objsCommon != null)
            {
                int nOffset = objarr.Length;
                System.Array.Resize(ref objarr, objarr.Length + objsCommon.Length);
                objsCommon.CopyTo(objarr, nOffset);
            }
        }

        return objarr;
    }

    private static UnityEngine.Object _loadRes(string path, bool platformDependent)
    {
        // Example: "textures/x" becomes "PC_Web/textures/x", using the prefix
        // PlatformDefiner.getPlatformPrefix returns.
        path = platformDependent ? PlatformDefiner.getPlatformPrefix() + path : path;
        return Resources.Load(path);
    }

    private static UnityEngine.Object _loadRes(string path, System.Type type, bool platformDependent)
    {
        path = platformDependent ? PlatformDefiner.getPlatformPrefix() + path : path;
        return Resources.Load(path, type);
    }

    private static UnityEngine.Object[] _loadAllRes(string path, bool platformDependent)
    {
        path = platformDependent ? PlatformDefiner.getPlatformPrefix() + path : path;
        return Resources.LoadAll(path);
    }

    private static UnityEngine.Object[] _loadAllRes(string path, System.Type type, bool platformDependent)
    {
        path = platformDependent ? PlatformDefiner.getPlatformPrefix() + path : path;
        return Resources.LoadAll(path, type);
    }

    private struct ResourceTypeAndName
    {
        public ResourceType rType;
        public string sName;
    }

    /// <summary>
    /// A class rather than a struct, so storing the bundle in an entry taken from vResourcesByName
    /// updates the entry held in the dictionary.
    /// </summary>
    private class ResourceTypeAndBundle
    {
        public ResourceType rType;
        public string sBundleName;
        public AssetBundle bundle;
    }

    /// <summary>
    /// Maps TEXTURE to Texture2D, so a Texture request through TryToLoad loads a Texture2D. An
    /// unrecognised value is logged and treated as Object.
    /// </summary>
    private static System.Type ToResourceType(ResourceType rt)
    {
		switch (rt)
		{
		case ResourceType.ANY:
			return typeof(Object);
		case ResourceType.TEXTURE:
			return typeof(Texture2D);
        case ResourceType.TEXT:
            return typeof(TextAsset);
        case ResourceType.AUDIO:
			return typeof(AudioClip);
		case ResourceType.ANIMATION:
			return typeof(AnimationClip);
		case ResourceType.GAME_OBJECT:
			return typeof(GameObject);
		}
		Debug.LogError("Unknown Asset Type: " + rt);
		return typeof(Object);
    }

    public static void LoadResourcesList()
    {
		// bInitialized is set before any loading, so a failed or partial read is not retried.
		if (bInitialized)
			return;
		bInitialized = true;

        Stopwatch sw = new Stopwatch();
        sw.Start();
        TextAsset bundle_content_bytes = Resources.Load("data/bundles_content", typeof(TextAsset)) as TextAsset;
        if (bundle_content_bytes != null)
        {
            CStorageFolder csf = new CStorageFolder();

            // Each top-level child of the parsed XML is a bundle folder. Its name is the bundle
            // name, and its items map asset names to Unity type names.
            ResourceLoader.LoadFromXML(csf, bundle_content_bytes, false, false);
            Debug.Log("Loading resources list...");
            for (int i = 0, icount = csf.Count; i < icount; i ++)
            {
                CStorageFolder bundle_catalog = csf.GetItem(i) as CStorageFolder;
                string bundle_name = bundle_catalog.Name;
                List<ResourceTypeAndName> rAndNForBundle;
                // A bundle name that appears twice appends to the same list.
                if (!vResourcesByBundle.TryGetValue(bundle_name, out rAndNForBundle))
                {
                    rAndNForBundle = new List<ResourceTypeAndName>();
                    vResourcesByBundle[bundle_name] = rAndNForBundle;
                }
                for (int j = 0, jcount = bundle_catalog.Count; j < jcount; j ++)
                {
                    CStorageItem resource_ref = bundle_catalog.GetItem(j);
                    string resource_name = resource_ref.Name;
                    string type = resource_ref.asString();
                    ResourceType rType = ResourceType.ANY;
                    switch (type) 
					{
                        case "UnityEngine.Texture2D":
                            rType = ResourceType.TEXTURE;
							break;
                        case "UnityEngine.TextAsset":
                            rType = ResourceType.TEXT;
							break;
                        case "UnityEngine.AudioClip":
                            rType = ResourceType.AUDIO;
							break;
                        case "UnityEngine.AnimationClip":
                            rType = ResourceType.ANIMATION;
							break;
                        case "UnityEngine.GameObject":
                            rType = ResourceType.GAME_OBJECT;
							break;
						// An unrecognised type name is logged, and the asset is still recorded as
						// ANY.
						default:
							Debug.LogError("Incorrect type : " + type);
							break;
                    }
                    ResourceTypeAndBundle rAndBundle = new ResourceTypeAndBundle();
                    rAndBundle.rType = rType;
                    rAndBundle.sBundleName = bundle_name;
                    // A name that appears in two bundles keeps the last one read. Names are stored
                    // as written, while TryToLoad looks up a lower-cased path, so only lower-case
                    // catalog names can be matched.
                    vResourcesByName[resource_name] = rAndBundle;

                    ResourceTypeAndName rAndN;
                    rAndN.rType = rType;
                    rAndN.sName = resource_name;
                    rAndNForBundle.Add(rAndN);
                }
            }
        }
        // Logged even when the asset was missing and nothing was read.
        Debug.Log("... it took " + sw.ElapsedMilliseconds + " ms");
    }

    public static Object TryToLoad(string sPath, ResourceType resourceType, bool bLookAtPlatformDependentPath)
    {
        LoadResourcesList();
        // Because of this, Resources.Load also receives the lower-cased path.
        sPath = sPath.ToLower();
        Object obj = null;
        ResourcesEx re = GameCore.getResourcesEx();

        // Try to load from bundle
        if (re != null)
        {
            obj = re._LoadFromBundles(sPath, resourceType);
        }

        // If can't load from bundle, try to load from resource folder
        if (obj == null)
        {
            System.Type tType = ToResourceType(resourceType);
            obj = _loadRes(sPath, tType, false);
            // The platform-prefixed path is tried only after the plain path fails, so a plain
            // asset shadows a platform one.
            if (obj == null && bLookAtPlatformDependentPath)
                obj = _loadRes(sPath, tType, true);
        }

        return obj;
    }

    /// <summary>
    /// Needs a catalog entry for the exact lower-cased path and a matching type, where ANY matches
    /// any type. The bundle is resolved by name from _assetBundles on first use and then kept in
    /// the shared static entry, so later calls on any instance reuse it.
    /// </summary>
    public Object _LoadFromBundles(string sPath, ResourceType resourceType)
    {
        ResourceTypeAndBundle rAndBundle;
        if (vResourcesByName.TryGetValue(sPath, out rAndBundle))
        {
            if (resourceType == ResourceType.ANY || rAndBundle.rType == resourceType)
            {
                if (rAndBundle.bundle == null)
                {
                    if (_assetBundles.ContainsKey(rAndBundle.sBundleName.ToLower()))
                    {
                        AssetBundle assetBundle = _assetBundles[rAndBundle.sBundleName.ToLower()];
                        rAndBundle.bundle = assetBundle;
                    }
                }
                if (rAndBundle.bundle != null)
                {
                    // Loads with the requested type, so an ANY request loads as Object even though
                    // the catalog records the asset's own type.
                    return rAndBundle.bundle.Load(sPath, ToResourceType(resourceType));
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Matches a bundle only when the whole lower-cased path equals its registered key, then loads
    /// every asset of the type from it. bLoaded is true even when that yields nothing.
    /// </summary>
    public Object[] _LoadAllFromBundles(string sPath, System.Type type, out bool bLoaded)
    {
        bLoaded = false;            
        if (_assetBundles.ContainsKey(sPath.ToLower()))
        {
            AssetBundle assetBundle = _assetBundles[sPath.ToLower()];
            if (assetBundle != null)
            {
                bLoaded = true;
                return assetBundle.LoadAll(type);
            }
        }
        return null;
    }
}
