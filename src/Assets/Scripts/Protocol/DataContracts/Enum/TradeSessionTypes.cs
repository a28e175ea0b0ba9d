namespace Protocol
{
	/// <summary>
	/// Byte-backed; FRACTION_SHOP is 1 and FREE_SHOP 2 by implicit numbering.
	/// </summary>
	public enum TradeSessionTypes : byte
	{
		LOCATION_NODE_SHOP = 0,		// Магазин, привязанный к определенному узлу локации
		FRACTION_SHOP,				// Магазин с фракционными предметами
		FREE_SHOP					// Свободный магазин
	}
}
