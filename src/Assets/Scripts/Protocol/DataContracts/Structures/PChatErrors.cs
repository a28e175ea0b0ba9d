namespace Protocol
{
    public enum PChatErrors
    {
        /// <summary>
        /// PCE_SUCCESS is 0, so a default-initialised value reads as success.
        /// </summary>
        PCE_SUCCESS,                // Все хорошо
        PCE_INTERNAL_ERROR,         // ошибка возникшая во время выполнения

        PCE_CANT_CREATE_ROOM,       // По неизвестным причинам
        PCE_CANT_CONNECT_TO_PLAYER, // Невозможно подключиться к игроку (не в сети)
        PCE_SERVER_FAILURE,
    }
}
