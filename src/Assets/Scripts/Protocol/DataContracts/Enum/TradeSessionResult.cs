namespace Protocol
{
	public enum TradeSessionResult : byte
	{
		/// <summary>
		/// RES_OK is 1, so a zero byte matches no named result; later codes count up to 11.
		/// </summary>
		RES_OK = 1,
		RES_INSUFFICIENT_FUNDS,				// Недостаточно денег
		RES_INSUFFICIENT_QUANTITY,          // Недостаточно товаров на продажу в конкретном магазине
		RES_CANT_BUY_PREMIUM_ITEM,			// Нельзя купить черный итем
        RES_UNSPECIFIED_ERROR,
        RES_LEVEL_ERROR,
        RES_CALLBACK_TIMEOUT,               // В таймаут попал
		RES_ERROR_PROCESS_TRADE_CONTEXT,	// Произошла ошибка в процедуре обработки торгового контекста
		RES_TRADE_SESSION_NOT_EXIST,		// Торговая сессия не найдена
		RES_INSUFFICIENT_CRYSTALS,			// Недостаточно кристалов
		RES_INVALID_PRICELIST				// Переданный прайслист недействителен
	}
}
