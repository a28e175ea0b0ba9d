/*
 * Numbers the relay-to-client operation codes and the keys for their request and event parameters.
 */
namespace Network.Relay.Operations
{
    public enum RelayToClientOps : byte
    {
        /// <summary>
        /// BEGIN aliases RCALL at 10, and LAST is 15, one past CLIENT_ACKNOWLEDGE, so COUNT of 5
        /// equals LAST minus BEGIN.
        /// </summary>
        BEGIN = 10,
        RCALL = 10,
        RCALL_RESPONSE = 11,
        REQUEST_NODE_BY_ID = 12,
        REQUEST_NODE_BY_NAME = 13,
        CLIENT_ACKNOWLEDGE = 14,
        LAST = 15,
        COUNT = 5
    }

    public enum RelaytoClientParameters : byte
    {
        NODE_ID = 61,
        INVOCATION_ID = 62,
        NODE_NAME = 63,
        CLIENT_ID = 64,
        RELAY_SECRET_KEY = 65,
        PROTOCOL_VERSION = 66,
        RELAY_ADDRESS = 67,
        RELAY_NAME = 68
    }

    /// <summary>
    /// Unlike the two byte-based enums above, these event parameter keys use int as their base
    /// type.
    /// </summary>
    public enum RelayToClientEventParams : int
    {
        DATA = 61,
        REASON_CODE = 62,
        REASON_DATA = 63,
        NUMBER = 64
    }
}
