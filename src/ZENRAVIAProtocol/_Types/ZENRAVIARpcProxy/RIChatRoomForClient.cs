/*
 * Proxies a chat room that lives on the remote side, which the client reaches only through rCall.
 * commit sends a change buffer under method id 225, and _applyChanges(byte[]) sends data under
 * 226, each as parameter 0. Once the object is destroyed, the send methods log an error and send
 * nothing. Any response arriving for a method id is reported as bad.
 */
using System;
using Network.Core.Batch;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace ZENRAVIA.Server.ChatServer
{
	public sealed class RIChatRoomForClient : REntityBase
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(RIChatRoomForClient));
		/// <summary>
		/// MD5 and _typeId identify this interface and must match the values the remote side uses
		/// for the same type.
		/// </summary>
		public const string MD5 = "a98a9040fabf160d80d3e2640ff67623";
		public const int _typeId = 1083214505;
		/// <summary>
		/// Created on the first commit and cleared on later ones, so one buffer is reused across
		/// commits.
		/// </summary>
		private ManagedWriter _tinyWriter;
		

		public override string md5 {get{return MD5;}}
		public override int typeId {get{return _typeId;}}
		public RIChatRoomForClient(Network.Core.NetworkBase network, int[] pars)
			:base(network, pars)
		{
		}
		/// <summary>
		/// The finalizer calls _destroy, so the remote link is released even when no one destroys
		/// the object explicitly.
		/// </summary>
		~RIChatRoomForClient()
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
		void _applyChanges(byte[] data)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, data);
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
		/// <summary>
		/// No method of this proxy expects a reply, so every response reaches the default branch.
		/// </summary>
		public override void processResponse(Network.Core.Node responsedNode, short methodId, object retValue, object callback)
		{
	if (isDestroyed) {
		// After destruction, a late response is dropped and logged only at debug level, not
		// reported as an error.
		if(_log.IsDebugEnabled)
			_log.Debug("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	switch (methodId)
	{
		default:
			_log.ErrorA("Bad methodId={0} in processResponce", methodId);
			network.onBadRCallProcessResponse(responsedNode);
			break;
	}
		}
		/// <summary>
		/// Builds a proxy from the network and the entity's int parameters, in the shape a
		/// remote-entity factory callback takes.
		/// </summary>
		static public REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars)
		{
			RIChatRoomForClient obj = new RIChatRoomForClient(network, pars);
			return obj;
		}
	}
}
