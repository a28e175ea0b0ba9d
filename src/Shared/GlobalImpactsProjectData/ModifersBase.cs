namespace Shared.GlobalImpacts
{
    /// <summary>
    /// Параметры одного уровня глобального воздействия (GlobalBuffs/&lt;класс&gt;: папка levels/&lt;уровень&gt;).
    /// Общие для всех воздействий поля читает GlobalBuffBase._modifersInitFunc, свои - наследники (Modifers).
    /// </summary>
    public class ModifersBase
    {
        public const string DURATION = "duration";

        /// <summary>Уровень (младшие 16 бит uid воздействия).</summary>
        public uint level;

        /// <summary>Длительность действия, секунды (0 - без ограничения по времени).</summary>
        public int duration;

        public ModifersBase()
        {
        }
    }
}
