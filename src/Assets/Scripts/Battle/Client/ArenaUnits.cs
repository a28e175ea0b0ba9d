using System.Collections.Generic;

using Battle;

/// <summary>
/// The units shown on the arena (Arena.units): the scene models of the battle's stacks by stack id,
/// and the settings of the arena scene they are placed with.
/// </summary>
public class ArenaUnits
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ArenaUnits));

    private readonly List<UnitStack> _stackUnits = new List<UnitStack>();
    private readonly Dictionary<uint, UnitStack> _stacksById = new Dictionary<uint, UnitStack>();

    /// <summary>The settings of the arena scene (null when the scene has none).</summary>
    public ArenaSettings unitSettings { get; private set; }

    /// <summary>The units in the order they were added.</summary>
    public List<UnitStack> stackUnits
    {
        get { return _stackUnits; }
    }

    public int Count
    {
        get { return _stackUnits.Count; }
    }

    public void setUnitSettings(ArenaSettings theSettings)
    {
        unitSettings = theSettings;
    }

    /// <summary>The scale of the unit models on this arena.</summary>
    public float unitScale
    {
        get { return unitSettings != null ? unitSettings.unitScale : 1.0f; }
    }

    public void addUnitStack(UnitStack theStack)
    {
        if (theStack == null)
        {
            return;
        }
        UnitStack old;
        if (_stacksById.TryGetValue(theStack.id, out old))
        {
            _log.Error("ArenaUnits.addUnitStack(): the unit {0} is on the arena already, replaced", theStack.id);
            _stackUnits.Remove(old);
        }
        _stacksById[theStack.id] = theStack;
        _stackUnits.Add(theStack);
    }

    public UnitStack getUnitStackById(uint theId)
    {
        UnitStack stack;
        return _stacksById.TryGetValue(theId, out stack) ? stack : null;
    }
}
