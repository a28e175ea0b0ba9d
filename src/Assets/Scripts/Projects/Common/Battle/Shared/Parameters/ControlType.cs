namespace RPG
{
	public enum ControlType
	{
		DistanceStackMove,
		AttackRange,
		Cooldown,
		Side,
		UseAbility,
		Agression,

		// теперь замораживание по нескольким и отдельным полям
		Root,
		Shock,
		Stun,

		/// <summary>
		/// MAX_VAL is 9, one past Stun; add new kinds before it.
		/// </summary>
		MAX_VAL
	}
}
