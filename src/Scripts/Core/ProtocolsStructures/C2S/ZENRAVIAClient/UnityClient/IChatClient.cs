/*
 * Declares the remote calls a chat client accepts. Chat and megaphone messages are marked for
 * batching, while the chat room settings calls are not.
 */
using ZENRAVIA.Server.ChatServer;
using Network.Core;

namespace ZENRAVIAClient.UnityClient
{
	[LCallsProfiler(false)]
	[RemoteClass]
	public interface IChatClient
	{
		/// <summary>
		/// The message body arrives as raw bytes, alongside a type byte and a chat id.
		/// </summary>
		[RemoteMethod(Batching.BATCH_ENABLED)]
		void onChatMsg(byte type, long chatId, byte[] msgData);

		[RemoteMethod(Batching.BATCH_ENABLED)]
		void onMegaphoneMsg(int gmLevel, string nick, string chevron, string msg);
		
		[RemoteMethod(Batching.BATCH_ENABLED)]
		void onMegaphoneEvent(SharedTypes.MegaphoneEvent eventData);

		#region chat settings

		[RemoteMethod]
		void setChatRoom(byte type, long chatRoomId, RIChatRoomForClient chatRoom);

		[RemoteMethod]
		void setPrivateChatRoomParams(PrivateChatParams par);
		#endregion
	}
}
