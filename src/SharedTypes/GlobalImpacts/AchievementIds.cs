namespace SharedTypes.GlobalImpacts
{
    /// <summary>
    /// Типы достижений: номер сотни в id достижения (id / 100; например, 601 - первое достижение
    /// обучающего боя, его картинка itemmall/awards/award_601.png).
    /// </summary>
    public enum AchievementIds
    {
        Unknown = 0,

        NewCreatures = 1,
        NewCreaturesUpgrade = 2,
        LvlUp = 3,
        HonorChanged = 4,
        QuestDone = 5,
        ACHIEVEMENT_TUTORIAL_BATTLE = 6,
        NewLocation = 7,
        EventDone = 8,
    }
}
