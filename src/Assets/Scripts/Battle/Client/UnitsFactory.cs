using UnityEngine;

using Battle;
using Battle1;
using BattleLogic1;
using Units;

/// <summary>
/// Creates the scene model of a battle stack (Arena creates one per stack of the battle and per new wave):
/// the creature's prefab (prefabs/units/&lt;unit shortcut&gt;) on the stack's cell, turned to the stack's
/// direction and scaled for the arena, with a UnitOutlineHelper, wrapped in a UnitStack.
/// </summary>
public class UnitsFactory
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitsFactory));

    /// <summary>The resource folder of the creatures' prefabs.</summary>
    public const string UnitsPrefabPath = "prefabs/units/";

    private readonly Arena _arena;

    public UnitsFactory(Arena theArena)
    {
        _arena = theArena;
    }

    /// <summary>The model of theStackBase's stack, or null when the stack has no cell or description.</summary>
    public UnitStack create(UnitStackBase theStackBase)
    {
        if (theStackBase == null || theStackBase.unitBase == null || theStackBase.unitBase.unitDescription == null)
        {
            _log.Error("UnitsFactory.create(): no stack or no unit description");
            return null;
        }
        if (theStackBase.cell == null)
        {
            _log.Error("UnitsFactory.create(): the stack {0} stands on no cell", theStackBase.id);
            return null;
        }

        string shortcut = theStackBase.unitBase.unitDescription.shortcut;
        Vector3 position = theStackBase.cell.clientPos;
        Quaternion rotation = Geometry.dir2rotation(_getDirection(theStackBase));

        GameObject model = null;
        Object prefab = ResourcesEx.Load<Object>(UnitsPrefabPath + shortcut);
        if (prefab != null)
        {
            model = Object.Instantiate(prefab, position, rotation) as GameObject;
        }
        if (model == null)
        {
            // no model for this creature: the stack still gets its object on the arena
            _log.Warn("UnitsFactory.create(): no prefab '{0}' for the stack {1}", UnitsPrefabPath + shortcut, theStackBase.id);
            model = new GameObject(shortcut);
            model.transform.position = position;
            model.transform.rotation = rotation;
        }
        model.name = string.Format("unit_{0}_{1}", theStackBase.id, shortcut);

        float scale = (_arena.units != null) ? _arena.units.unitScale : 1.0f;
        if (scale != 1.0f)
        {
            model.transform.localScale = model.transform.localScale * scale;
        }

        UnitOutlineHelper outline = model.GetComponent<UnitOutlineHelper>();
        if (outline == null)
        {
            outline = model.AddComponent<UnitOutlineHelper>();
        }

        UnitStack stack = new UnitStack(_arena, model);
        outline.setStack(stack);
        return stack;
    }

    /// <summary>The stack's direction, or the one facing the other side when it has none yet.</summary>
    private static Neighbors _getDirection(UnitStackBase theStackBase)
    {
        if (theStackBase.direction < Neighbors.MAX_VAL)
        {
            return theStackBase.direction;
        }
        return theStackBase.startSide == SideType.RIGHT ? Neighbors.LEFT : Neighbors.RIGHT;
    }
}
