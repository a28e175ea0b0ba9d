namespace SharedTypes
{
    public enum BattleEndType
    {
        /// <summary>
        /// Error is 0, so an unset BattleEndType reads as Error, not a result.
        /// </summary>
        Error,                            // Какая-то ошибка сервера мешает нормальному завершению боя
        EscapeHero,                       // Побег Героя с поля боя
        WinHero,                          // Победа за Героя
        LooseHero,                        // Поражение за Героя     

        NotActiveHero                     // Герой не активен во время смены раунда
    }
}
