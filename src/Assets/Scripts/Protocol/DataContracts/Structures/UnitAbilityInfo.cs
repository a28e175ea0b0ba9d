namespace Protocol
{
	/// <summary>
	/// mAbilityId is uint, the same type as Consts.INVALID_ABILITY_ID, uint.MaxValue.
	/// </summary>
	public struct UnitAbilityInfo
	{
		public uint mUnitIndex;			// Индекс юнита в Биторе
		public uint mAbilitySlot;		// Индекс слота с умением у юнита
		public uint mAbilityId;			// ID способности
	}
}
