using UnityEngine;

/// <summary>
/// The settings of one arena scene, kept on an object of the scene (Arena finds it on start and hands it to
/// ArenaUnits): the material of the cells' bones for this arena and the scale of the unit models on it.
/// </summary>
public class ArenaSettings : MonoBehaviour
{
    /// <summary>The cell material of this arena (replaces Cell.cellBonesMaterial when set).</summary>
    public Material cellBone;

    /// <summary>The scale of the unit models on this arena.</summary>
    public float unitScale = 1.0f;
}
