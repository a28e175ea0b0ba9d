/*
 * Plain holders for friendship messages: an incoming request kept with its
 * FriendshipManager.RequestState, and wrappers for accepted, removed and rejected friendship
 * notices. Each constructor only stores its arguments in public fields.
 */
using SharedTypes;


namespace Logic
{
    public class IncomingFriendshipRequestInfo
    {
        /// <summary>
        /// Keeps the request data and its state together as given; neither is checked.
        /// </summary>
        public IncomingFriendshipRequestInfo(FriendshipRequestInfo info, FriendshipManager.RequestState requestState)
        {
            this.info = info;
            this.requestState = requestState;
        }

        public FriendshipRequestInfo info;
        public FriendshipManager.RequestState requestState;
    }

    public class AcceptedFriendshipRequest
    {
        public AcceptedFriendshipRequest(HeroFriendshipAccepted info)
        {
            this.info = info;
        }

        public HeroFriendshipAccepted info;
    }

    public class RemoveFriendshipRequest
    {
        public RemoveFriendshipRequest(HeroFriendshipRemoved info)
        {
            this.info = info;
        }

        public HeroFriendshipRemoved info;
    }

    public class RejectedFriendshipRequest
    {
        public RejectedFriendshipRequest(HeroFriendshipRejected info)
        {
            this.info = info;
        }

        public HeroFriendshipRejected info;
    }
}
