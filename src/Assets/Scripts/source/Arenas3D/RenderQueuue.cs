using UnityEngine;

/// <summary>
/// Render queue values of the arena's layers. The cells are drawn in the "unsorted alpha" layers, right after the
/// opaque geometry (2000) and before the units and obstacles, which Arena postpones to the queue 2011.
/// </summary>
public static class RenderQueuue
{
    /// <summary>The opaque geometry queue of Unity.</summary>
    public const int Geometry = 2000;

    /// <summary>How many unsorted alpha layers there are between the geometry and the postponed objects (2011).</summary>
    public const int UnsortedAlphaLayerCount = 10;

    /// <summary>The render queue of the unsorted alpha layer theLayer (0 the first; clamped to the layers there are).</summary>
    public static int GetUnsortedAlphaLayer(int theLayer)
    {
        return Geometry + 1 + Mathf.Clamp(theLayer, 0, UnsortedAlphaLayerCount - 1);
    }
}
