using UnityEngine;

/// <summary>
/// Tells whether the arena shows the full information about units (the popup tooltip UnitInfoTooltipForm,
/// the extra bars over units): it does while the player holds the right mouse button;
/// otherwise the small tooltips are shown.
/// </summary>
public static class ArenaShowTooltipCheker
{
    public static bool CheckShowPopup()
    {
        return Input.GetKey(KeyCode.Mouse1);
    }
}
