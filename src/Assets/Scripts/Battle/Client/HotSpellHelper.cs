using RPG;

/// <summary>
/// The scroll chosen on the arena's panel of hot spells (HotScrollsWidget): choosing a scroll activates its ability in
/// the arena's AbilityProcessor and marks the scroll on the panel; the arena then casts it on the target the player
/// clicks (Arena: bl.actionUseSpell(victim, activeScroll.itemScrollId)). Choosing it again, or any other ability being
/// made active, deselects it.
/// </summary>
public class HotSpellHelper
{
	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(HotSpellHelper));

	/// <summary>The chosen scroll: the ability it casts and the scroll's item id.</summary>
	public class ActiveScroll
	{
		public readonly AbilityBase ability;
		public readonly uint itemScrollId;

		public ActiveScroll(AbilityBase ability, uint itemScrollId)
		{
			this.ability = ability;
			this.itemScrollId = itemScrollId;
		}
	}

	private readonly Arena _arena;
	private ActiveScroll _activeScroll;

	public HotSpellHelper(Arena arena)
	{
		_arena = arena;
	}

	/// <summary>
	/// The chosen scroll, or null. A scroll whose ability is no longer the active one (the arena activated another
	/// ability, or reset it after the cast) is deselected.
	/// </summary>
	public ActiveScroll activeScroll
	{
		get
		{
			if (_activeScroll != null && _arena.abilityProcessor != null && _arena.abilityProcessor.activeAbility != _activeScroll.ability)
			{
				_clear();
			}
			return _activeScroll;
		}
	}

	/// <summary>
	/// Chooses the scroll: activates its ability and marks it on the panel. When the ability cannot be activated now,
	/// nothing is chosen.
	/// </summary>
	public void setActiveScroll(AbilityBase ability, uint itemScrollId)
	{
		if (ability == null || _arena.abilityProcessor == null)
		{
			return;
		}

		tryDeselectActiveScroll();

		if (!_arena.abilityProcessor.tryActivate(ability))
		{
			_log.Debug("setActiveScroll: ability {0} of the scroll {1} cannot be activated", ability.id, itemScrollId);
			return;
		}

		_activeScroll = new ActiveScroll(ability, itemScrollId);
		Gui.HotScrollsWidget panel = _panel();
		if (panel != null)
		{
			panel.deselect();
			panel.select(itemScrollId);
		}
	}

	/// <summary>
	/// Deselects the chosen scroll, if any, and resets the active ability.
	/// </summary>
	public void tryDeselectActiveScroll()
	{
		if (_activeScroll == null)
		{
			return;
		}
		bool abilityActive = _arena.abilityProcessor != null && _arena.abilityProcessor.activeAbility == _activeScroll.ability;
		_clear();
		if (abilityActive)
		{
			_arena.abilityProcessor.resetActiveAbility();
		}
	}

	private void _clear()
	{
		_activeScroll = null;
		Gui.HotScrollsWidget panel = _panel();
		if (panel != null)
		{
			panel.deselect();
		}
	}

	private Gui.HotScrollsWidget _panel()
	{
		return _arena.arenaForm == null ? null : _arena.arenaForm.hotScrollPanel;
	}
}
