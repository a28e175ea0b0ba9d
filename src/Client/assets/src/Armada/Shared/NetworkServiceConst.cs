namespace SharedTypes
{
    /// <summary>
    /// "None" values of the ids that shared data types keep
    /// </summary>
    public static class NetworkServiceConst
    {
        /// <summary>
        /// No hero: the value of an unset hero id field (ObjectId value)
        /// </summary>
        public const ulong NO_HERO = 0UL;

        /// <summary>
        /// No item / record id: uint.MaxValue, as the Protocol.Consts INVALID_*_ID values
        /// </summary>
        public const uint NO_ID = uint.MaxValue;

        /// <summary>
        /// No client: as Network.Core.Consts.INVALID_CLIENT_ID
        /// </summary>
        public const int NO_CLIENT_ID = Network.Core.Consts.INVALID_CLIENT_ID;
    }
}
