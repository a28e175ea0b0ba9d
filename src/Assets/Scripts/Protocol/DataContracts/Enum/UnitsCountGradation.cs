namespace Protocol
{
	/// <summary>
	/// Values run 0 to 5 in declaration order; inserting a grade renumbers all later grades.
	/// </summary>
	public enum UnitsCountGradation : uint
	{
		UNKNOWN_COUNT_IN_STACK = 0,	// Неизвестное количество существ в стеке
		FEW_UNITS_IN_STACK,			// Количество существ в стеке "несколько"
		LITTLE_UNITS_IN_STACK,		// Количество существ в стеке "мало"
		GROUP_UNITS_IN_STACK,		// Количество существ в стеке "группа"
		MANY_UNITS_IN_STACK,		// Количество существ в стеке "много"
		HORDE_UNITS_IN_STACK		// Количество существ в стеке "толпа"
	}
}
