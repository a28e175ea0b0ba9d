namespace Network.Core.Operations
{
    public enum OperationCode : byte
    {
        RCALL, // remote call
        RCALL_RESPONSE, // response to the remote call executed
        NODE_ACKNOWLEDGE, // node acknolegde
        ADD_CLIENT_FROM_RELAY, // client added event
        REMOVE_CLIENT_FROM_RELAY, // client removed event
        BATCH_RCALL, // batch remote call request
        REQUEST_CLIENT_FROM_RELAY, // request client info from relay node
        NODE_CONNECTED_BY_NETWORK,
        NODE_DISCONNECTED_BY_NETWORK,
        KICK_CLIENT,

        /// <summary>
        /// Always the last member, so it equals the number of operation codes, 10.
        /// </summary>
        COUNT
    }

    /// <summary>
    /// Keys start at 61. The four event data keys all share the value 69, so the operation code
    /// decides how that key is read. Renumbering any key breaks the exchange with the other side.
    /// </summary>
    public enum ParametersCode : byte
    {
        // RCALL REQUEST                        // client
        RCALL_METHOD = 61, // byte
        INVOCATION_ID = 62, // ushort
        RCALL_ENTITY = 63, // int[]
        RCALL_NUMBER = 64, // short
        RCALL_DATA = 65, // Dictionary
        RCALL_NODE_ID = 66, // short

        REPEAT_CMD_NUMBER_ID = 67, // short
        RCALL_TARGET_NODE_ID = 68, // short

        // RCALL EVENT                          // server
        RCALL_EVENT_DATA = 69, // int[], byte[], KeyValue pairs

        // RCALL RESPONSE EVENT                 // server
        RCALL_RESPONSE_EVENT_DATA = 69, // int[], byte[], Dictionary 

        // ADD CLIENT EVENT                     // server
        ADD_CLIENT_EVENT_DATA = 69, // int[]

        // REMOVE CLIENT EVENT                  // server
        REMOVE_CLIENT_EVENT_DATA = 69, // int[]

        // client request result                // relay node or computing node
        NODE_ID = 70,
        NODE_SERVICE_NAME = 71,
        CLIENT_ID = 72,
        CLIENT_REQUEST_RESULT = 73, // byte
        CLIENT_NODES = 74, // Hashtable
        /// <summary>
        /// Carries a CloseReason value narrowed to a byte.
        /// </summary>
        CLOSE_REASON = 75, // byte as CloseReason
        CLOSE_REASON_CODE = 76, // int
        CLOSE_REASON_DATA = 77, // string

        CLIENT_EIDS = 78
    }
}
