/*
 * Frees memory on scene entry. Awake unloads static location resources, audio clips and instanced
 * materials, passes a filter to the atlas manager, then forces a garbage collection. Start counts
 * scene switches.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

public class VoidSceneScript : MonoBehaviour
{
    private static List<MethodInfo> vListOfUnloadingMethods;
    private static int nSceneSwitchCount = 0;

    void Awake()
    {
        // Awake runs before Start, so cleanup happens before the switch is counted.
        InvokeUnloadingCallbacks();
    }

    void Start()
    {
        ++nSceneSwitchCount;
    }

    private void InvokeUnloadingCallbacks()
    {
        Location._UnloadStaticResources();
        var objs = Resources.FindObjectsOfTypeAll(typeof(AudioClip));
        if (objs != null && objs.Length > 0)
        {
            int count = 0;
            foreach (var asset in objs)
            {
                if (!asset.name.StartsWith("if_"))
                {
                    Resources.UnloadAsset(asset);
                    ++count;
                }
            }
            Debug.LogWarning(string.Format("Unload {0} audio clips.", count));
        }

        objs = Resources.FindObjectsOfTypeAll(typeof(Material));
        if (objs != null && objs.Length > 0)
        {
            int count = 0;
            foreach (Material mat in objs)
            {
                // Unity names per-renderer material copies with an "(Instance)" suffix; only those
                // copies are destroyed, and shared material assets are left.
                if (null != mat && !String.IsNullOrEmpty(mat.name) && mat.name.EndsWith("(Instance)", StringComparison.OrdinalIgnoreCase))
                {
                    Material.Destroy(mat);
                    ++count;
                }
            }

            Debug.LogWarning(string.Format("Unload {0} materials.", count));
        }

        Gui.ResourceManager.Singleton.UploadAtlases(delegate(Gui.AtlasResource atlass)
        {
            return !atlass.Path.Contains("interface_loading");
        });

        // Runs last so the collection sees the references released above.
        GC.Collect();
    }
}
