/*
 * One-letter answer codes for a PvP battle request message box, including an empty defender army.
 */
namespace Protocol
{
    public static class MsgBoxPvPBattleRequestAnswer
    {
        public const string YES         = "Y";
        public const string NO          = "N";
        public const string DEFENDER_AMRY_IS_EMPTY = "E";
    }
}
