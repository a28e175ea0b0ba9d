namespace SharedTypes
{
    public enum CastleStructureType
    {
        /// <summary>
        /// Unknown is -1, so Mine is 0 and a default-initialised value reads as Mine.
        /// </summary>
        Unknown = -1,

        // порядок значений строго по возрастанию! не добавлять новых значений в середину типа
        Mine,           // Золотая шахта (золото)
        Sanctuary,      // Святилище     (voyd)
        Factory,        // Фабрика       (snow friend)

        Wall,           // Стена         (хиты для башен)
        Tower_Right,    // Уревая башня с правой дамагующей пушкой
        Tower_Left,     // Уревая башня с левой дамагующей пушкой

        /// <summary>
        /// COUNT is 6, the number of real structure types.
        /// </summary>
        COUNT
    }
}
