/// <summary>
/// Набор битовых флагов (uint). В глобальном пространстве имён: им пользуются Storage/Logic (NodeActivityFlags,
/// задачи LogicTask), SharedTypes (EntityFlags) и Gui.
/// </summary>
public class CFlags
{
    private uint _flags;

    public CFlags()
    {
    }

    public CFlags(uint flags)
    {
        _flags = flags;
    }

    public uint Flags
    {
        get { return _flags; }
    }

    public static uint sSetBit(int bit)
    {
        return 1U << bit;
    }

    public void Set(uint flags)
    {
        _flags = flags;
    }

    /// <summary>Ставит (value == true) или снимает флаги.</summary>
    public void Init(uint flags, bool value)
    {
        if (value)
        {
            _flags |= flags;
        }
        else
        {
            _flags &= ~flags;
        }
    }

    public void Clear()
    {
        _flags = 0;
    }

    /// <summary>Установлен ли хотя бы один из флагов.</summary>
    public bool Is(uint flags)
    {
        return (_flags & flags) != 0;
    }

    public bool IsAll(uint flags)
    {
        return (_flags & flags) == flags;
    }
}
