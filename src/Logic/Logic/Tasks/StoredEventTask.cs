using Protocol;

namespace Logic
{
    /// <summary>
    /// An event that the server stored for the player (LocationClient.onPopStoredEvents: purchases, gifts,
    /// licenses, friends...): once no scene is loading, the session's StoredEventProcessor handles it and the
    /// session tells its listeners.
    /// </summary>
    class StoredEventTask : CommonTask
    {
        private readonly PlayerRuntimeEventsData _event;

        public StoredEventTask(PlayerRuntimeEventsData storedEvent)
        {
            _event = storedEvent;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            GameCore.getSession().processStoredEvent(_event);
            return true;
        }
    }
}
