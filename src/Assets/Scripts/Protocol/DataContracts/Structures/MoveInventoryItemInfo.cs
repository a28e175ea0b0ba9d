namespace Protocol
{
	public struct MoveInventoryItemInfo
	{
		public int		sourceContainer;	// Контейнер, откуда нужно куда-то перенести предмет
		public int		sourceSlot;			// Индекс слота в контейнере, откуда нужно перенести предмет

		public int		targetContainer;	// Контейнер, куда нужно переместить предмет
		public int		targetSlot;			// Индекс слота, куда переместить предмет

        /// <summary>
        /// Unsigned, so a negative amount cannot be expressed; a zero count is still representable.
        /// </summary>
        public uint     count;              // Количество предметов для перемещения
		public ulong    itemId;				// идентификатор предмета
	}
}
