using System;
using Common;
using Protocol;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// A request to the chat service to open a private chat with a player: remembers who asked and with whom,
    /// and hands the server's answer (a PChatErrors code) back to the location client.
    /// </summary>
    public class PrivateChatRequest
    {
        private readonly LocationClient _owner;

        public PrivateChatRequest(LocationClient owner, int clientId)
        {
            _owner = owner;
            this.clientId = clientId;
        }

        /// <summary>The player to chat with.</summary>
        public int clientId { get; private set; }

        /// <summary>The answer of RIChatService.requestChatWithPlayer.</summary>
        public void onRequestResult(byte result, int status)
        {
            if (status != 0 && result == (byte)PChatErrors.PCE_SUCCESS)
            {
                result = (byte)PChatErrors.PCE_SERVER_FAILURE;
            }
            _owner.onRequestResult(this, result);
        }

        /// <summary>The text of an error code (texts PCHAT_ERROR_...).</summary>
        public static string errorCodeToString(byte errorCode)
        {
            string textId;
            switch ((PChatErrors)errorCode)
            {
                case PChatErrors.PCE_SUCCESS:
                    textId = "PCHAT_ERROR_SUCCESS";
                    break;
                case PChatErrors.PCE_CANT_CREATE_ROOM:
                    textId = "PCHAT_ERROR_CANT_CREATE_ROOM";
                    break;
                case PChatErrors.PCE_CANT_CONNECT_TO_PLAYER:
                    textId = "PCHAT_ERROR_CANT_CONNECT_TO_PLAYER";
                    break;
                case PChatErrors.PCE_SERVER_FAILURE:
                    textId = "PCHAT_ERROR_SERVER_FAILURE";
                    break;
                default:
                    textId = "PCHAT_ERROR_INTERNAL_ERROR";
                    break;
            }
            return TextManager.Singleton.GetText(textId);
        }
    }
}
