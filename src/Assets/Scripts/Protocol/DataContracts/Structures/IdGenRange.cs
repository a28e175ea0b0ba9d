namespace Protocol
{
	/// <summary>
	/// Both bounds are uint, so a range cannot start below zero.
	/// </summary>
	public struct IdGenRange
	{
		public uint minIndex;// Минимальный индекс
		public uint maxIndex;// Максимальный индекс
	}
}
