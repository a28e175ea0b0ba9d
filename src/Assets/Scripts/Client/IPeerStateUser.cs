/*
 * Receives Photon peer debug messages and status codes, plus disconnects that carry a reason, an
 * int code and a text string.
 */
using ExitGames.Client.Photon;
using Network.Core;

namespace Network.Client
{
    public interface IPeerStateUser
    {
        void DebugReturn( DebugLevel level, string message );
        void PeerStatusCallback(StatusCode statusCode);

        void onReasonedDisconnect(CloseReason reason, int code, string data);
    }

    public delegate void onAcknowlede();
}
