using Battle;
using Battle1;
using Gui;
using RPG;

/// <summary>
/// The mouse cursor over the arena (Arena.cursor): "busy" while the unit can't be commanded, "boots" over a cell
/// it can walk to, "kg_nopath" where it can't go, and over a target the cursor of the active ability
/// (melee attack from a side, shot, heal, spell...). The name becomes the arena form's cursor, so that the GUI
/// keeps it while the mouse is over the arena, and is shown at once when the arena is under the mouse.
/// </summary>
public class CustomCursor
{
    public const string CursorNoPath = "kg_nopath";
    public const string CursorMove = "boots";
    public const string CursorBusy = "busy";
    public const string CursorShoot = "kg_shoot";
    public const string CursorHeal = "kg_heal";
    public const string CursorSpell = "kg_magic";
    public const string CursorBuff = "kg_buff";
    public const string CursorAttack = "kg_attack";
    /// <summary>Prefix of the melee attack cursors by the side the unit strikes from ("kg_attack_right_up"...).</summary>
    public const string CursorAttackDirPrefix = "kg_attack_";

    private readonly Arena _arena;

    public CustomCursor(Arena theArena)
    {
        _arena = theArena;
        current = string.Empty;
    }

    /// <summary>The name of the arena's cursor now.</summary>
    public string current { get; private set; }

    public void setCursor(string theName)
    {
        current = theName ?? string.Empty;
        if (_arena.arenaForm != null)
        {
            _arena.arenaForm.CursorName = current;
        }
        if (_arena.isTransparentForMouse(Manager.Singleton.OverWidget))
        {
            CursorManager.Singleton.SetCursor(current);
        }
    }

    /// <summary>The cursor over a target of theAbility (a spell of the hot panel when theIsSpell).</summary>
    public void setCursorOverTarget(AbilityBase theAbility, SelectedUnit theSelected, UnitStack theTarget, bool theIsSpell)
    {
        if (theAbility == null || theTarget == null)
        {
            setCursor(CursorNoPath);
            return;
        }
        if (theIsSpell)
        {
            setCursor(CursorSpell);
            return;
        }
        setCursor(_getAbilityCursor(theAbility));
    }

    /// <summary>The cursor of a melee attack made from the side theDir of the target.</summary>
    public void setAttackCursor(Neighbors theDir, UnitStack theAttacker, UnitStack theTarget, AbilityBase theAbility)
    {
        if (theDir >= Neighbors.MAX_VAL || theTarget == null)
        {
            setCursor(CursorNoPath);
            return;
        }
        setCursor(CursorAttackDirPrefix + theDir.ToString().ToLowerInvariant());
    }

    private static string _getAbilityCursor(AbilityBase theAbility)
    {
        switch (theAbility.classAbility)
        {
            case ClassAbility.Damage:
            case ClassAbility.Dot:
            case ClassAbility.Vampiric:
                return theAbility.movedAttack ? CursorAttack : CursorShoot;
            case ClassAbility.Healing:
            case ClassAbility.Hot:
                return CursorHeal;
            case ClassAbility.Buff:
            case ClassAbility.Absorb:
            case ClassAbility.ControlRemove:
            case ClassAbility.Defence:
                return CursorBuff;
            default:
                return CursorSpell;
        }
    }
}
