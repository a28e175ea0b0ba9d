/*
 * Holds shared constants for the networking layer: reserved remote method ids, invalid and local
 * ids, service names, callback status codes, and small enums for coordinator replies, built-in
 * methods, batching and kick reasons.
 */
namespace Network.Core
{
    public static class RMethodIds
    {
        public const byte REGULAR_METHOD_ID_MAX = 0xe1;
        /// <summary>
        /// This works out to 0xe2, one above REGULAR_METHOD_ID_MAX; COMMIT_CHANGES has the same
        /// value as REGULAR_METHOD_ID_MAX.
        /// </summary>
        public const byte APPLY_CHANGES = REGULAR_METHOD_ID_MAX + 1;
        public const byte COMMIT_CHANGES = 0xe1;
    }

    public static class Consts
    {
        public const int INVALID_CLIENT_ID = -1;
        /// <summary>
        /// 65535 is ushort.MaxValue, the one value reserved here to mean no client number.
        /// </summary>
        public const ushort INVALID_CLIENT_NO = 65535;

        public const int INVALID_NODE_ID = -1;

        public const string RELAY_SERVER_NAME = "RelaySrv";
        public const string LOGIN_SERVER_NAME = "LoginSrv";
        public const string RELAY_COORD_SERVER_NAME = "RelayCoordinatorSrv";
        public const string CHAT_SERVER_DEFAULT = "system";

        /// <summary>
        /// At -2, the local node id stays distinct from INVALID_NODE_ID, which is -1.
        /// </summary>
        public const int LOCAL_NODE_ID = -2;

        public const double RESPONSE_WAITER_TIMEOUT = 600.0;

        public const int S_CALLBACK = 0;
        public const int E_CALLBACK_TIMEOUT = -1;
        public const int E_CALLBACK_BREAKCONN = -2;

        public enum CoordinatorCodes
        {
            RESPONSE_SUCCEEDED_BEGIN = 0,
            RESPONSE_OK              = 0,
            NODE_REQUESTED_ALREADY   = 1,
            /// <summary>
            /// Between RESPONSE_SUCCEEDED_BEGIN (0) and RESPONSE_SUCCEEDED_END (2) sit RESPONSE_OK,
            /// which shares 0 with BEGIN, and NODE_REQUESTED_ALREADY (1); RESPONSE_FAIL (3) lies
            /// outside that range.
            /// </summary>
            RESPONSE_SUCCEEDED_END   = 2,
            RESPONSE_FAIL            = 3
        }

		public const int TUTORIAL_VERSION_NUMBER = 3; // current version
    }

    public enum MethodIds : short
    {
        GET_RINTERFACE,
        CREATE_ROBJ,
        LINK,
        UNLINK,
    }

    public enum Batching : int
    {
        BATCH_ENABLED,
        NO_BATCH,
    }

    public enum ServerKick
    {
        /// <summary>
        /// Only the unknown reason is negative; the named reasons count up from 0 to 2.
        /// </summary>
        SERVER_UNKNOWN_REASON = -1,
        SERVER_PLAYER_BANNED = 0,
        SERVER_NO_FREE_LOCATION_SRV,
        SERVER_CONNECTED_FROM_OTHER_PLACE
    };
}
