/*
 * Forwards chat calls from a client-side proxy object to a remote entity, using the same pattern
 * as the battle proxy: a destroyed check, a dictionary keyed by argument position, and rCall with
 * a fixed id. onMegaphoneMsg, onChatMsg and onMegaphoneEvent each also have a static overload that
 * builds the same dictionary and passes it to a BatchSender under the same id as the instance
 * version. The static overloads have no instance, so they skip the destroyed check. commit and
 * processResponse work as in the battle proxy, and ids 225 and 226 carry raw bytes.
 */
using System;
using Network.Core.Batch;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace ZENRAVIAClient.UnityClient
{
	public sealed class RIChatClient : REntityBase
	{
		/// <summary>
		/// Like the battle proxy, the logger, MD5 and _typeId are set per type.
		/// </summary>
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(RIChatClient));
		public const string MD5 = "51da77370624dbe169ca30a9adbfaf7a";
		public const int _typeId = 569965892;
		/// <summary>
		/// Created by the first commit and cleared and reused on later commits.
		/// </summary>
		private ManagedWriter _tinyWriter;
		

		public override string md5 {get{return MD5;}}
		public override int typeId {get{return _typeId;}}
		public RIChatClient(Network.Core.NetworkBase network, int[] pars)
			:base(network, pars)
		{
		}
		~RIChatClient()
		{
			_destroy();
		}
		bool _applyChanges(Network.Core.NetworkBase network, byte[] data)
		{
			bool isSucceded = true;
			return isSucceded;
		}
		public void commit()
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	if (_tinyWriter == null)
		_tinyWriter = new ManagedWriter();
	else
		_tinyWriter.Clear();
	_commitChanges(_tinyWriter.GetByteData());
		}
		/// <summary>
		/// Sends three arguments under id 0: type as a byte, chatRoomId as a long, and chatRoom
		/// converted with RObjSerializer.
		/// </summary>
		public void setChatRoom(byte type, long chatRoomId, ZENRAVIA.Server.ChatServer.RIChatRoomForClient chatRoom)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(3);
	_r.Add(0, type);
	_r.Add(1, chatRoomId);
	// chatRoom is an entity reference, so it goes through RObjSerializer rather than
	// StructSerializer.
	_r.Add(2, RObjSerializer.toArray(chatRoom));
	rCall(0, _r);
		}
		/// <summary>
		/// Static variant: it sends through the given BatchSender instead of this object's rCall,
		/// so it needs no instance and performs no destroyed check.
		/// </summary>
		static public void onMegaphoneMsg(BatchSender bs, int gmLevel, string nick, string chevron, string msg)
		{
			var _r = new System.Collections.Generic.Dictionary<byte, object>(4);
			_r.Add(0, gmLevel);
			_r.Add(1, nick);
			_r.Add(2, chevron);
			_r.Add(3, msg);
			// Id 1 matches the instance onMegaphoneMsg, so both paths send the same keys and
			// values under the same id.
			bs.sendData(1, _r);
		}
		public void onMegaphoneMsg(int gmLevel, string nick, string chevron, string msg)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(4);
	_r.Add(0, gmLevel);
	_r.Add(1, nick);
	_r.Add(2, chevron);
	_r.Add(3, msg);
	rCall(1, _r);
		}
		/// <summary>
		/// Static twin of onChatMsg, sending under id 2. msgData is added to the dictionary as the
		/// array itself, not serialized.
		/// </summary>
		static public void onChatMsg(BatchSender bs, byte type, long chatId, byte[] msgData)
		{
			var _r = new System.Collections.Generic.Dictionary<byte, object>(3);
			_r.Add(0, type);
			_r.Add(1, chatId);
			_r.Add(2, msgData);
			bs.sendData(2, _r);
		}
		public void onChatMsg(byte type, long chatId, byte[] msgData)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(3);
	_r.Add(0, type);
	_r.Add(1, chatId);
	_r.Add(2, msgData);
	rCall(2, _r);
		}
		/// <summary>
		/// Static twin of onMegaphoneEvent; the struct is serialized with StructSerializer before
		/// it is sent under id 3.
		/// </summary>
		static public void onMegaphoneEvent(BatchSender bs, SharedTypes.MegaphoneEvent eventData)
		{
			var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
			_r.Add(0, StructSerializer.toArray(ref eventData));
			bs.sendData(3, _r);
		}
		public void onMegaphoneEvent(SharedTypes.MegaphoneEvent eventData)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref eventData));
	rCall(3, _r);
		}
		/// <summary>
		/// Sends PrivateChatParams as serialized bytes under id 4, the last of the public call ids.
		/// </summary>
		public void setPrivateChatRoomParams(PrivateChatParams par)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref par));
	rCall(4, _r);
		}
		void _applyChanges(byte[] data)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, data);
	// Same id 226 as in the battle proxy, with the data added to the dictionary unchanged.
	rCall(226, _r);
		}
		void _commitChanges(byte[] data)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, data);
	rCall(225, _r);
		}
		public override void processResponse(Network.Core.Node responsedNode, short methodId, object retValue, object callback)
		{
	// After destruction, responses are dropped with only a debug-level log.
	if (isDestroyed) {
		if(_log.IsDebugEnabled)
			_log.Debug("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	// No case matches, so every response is logged as bad and reported to network.
	switch (methodId)
	{
		default:
			_log.ErrorA("Bad methodId={0} in processResponce", methodId);
			network.onBadRCallProcessResponse(responsedNode);
			break;
	}
		}
		/// <summary>
		/// Builds an RIChatClient from the network and parameter array and returns it typed as
		/// REntityBase.
		/// </summary>
		static public REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars)
		{
			RIChatClient obj = new RIChatClient(network, pars);
			return obj;
		}
	}
}
