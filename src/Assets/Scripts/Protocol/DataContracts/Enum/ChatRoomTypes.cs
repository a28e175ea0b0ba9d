namespace Protocol
{
    /// <summary>
    /// Backed by byte, so room type values must stay within 0..255.
    /// </summary>
    public enum ChatRoomTypes : byte
    {
      BATTLE_CHAT_ROOM = 0,    /// Чат комнаты битв
      CLAN_CHAT_ROOM   = 1,    /// Чат кланов
      PRIVATE_CHAT_ROOM = 2,    /// Чат приват. комнат
      GLOBAL_CHAT_ROOM = 3, 
    }
}
