namespace SharedTypes
{
    /// <summary>Why the location server refused to move the hero on the location graph (ILocationClient.moveOnGraphError).</summary>
    public enum ClientMoveOnGraphRequestError
    {
        None = 0,
        /// <summary>The destination node is not on the location.</summary>
        NodeNotFound,
        /// <summary>No path from the hero's node to the destination.</summary>
        PathNotFound,
        /// <summary>The destination (or a node on the path) is locked for the hero.</summary>
        NodeLocked,
        /// <summary>The hero is moving already.</summary>
        AlreadyMoving,
        /// <summary>The hero is in a battle or waits for one.</summary>
        InBattle,
        /// <summary>The hero is at the destination already.</summary>
        SameNode,
        InternalError,
    }
}
