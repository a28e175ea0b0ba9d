/*
 * Forwards battle calls from a client-side proxy object to a remote entity through rCall,
 * inherited from REntityBase. Every instance method first checks isDestroyed; if the object is
 * alive, it packs the arguments into a dictionary keyed by argument position and sends it under
 * that method's fixed id. Structs go through StructSerializer, lists through ListSerializer,
 * unsigned ints are cast to int, and ObjectId is sent as its value cast to long. commit keeps one
 * ManagedWriter for the life of the object and sends its bytes through _commitChanges.
 * processResponse has no case for any id, so every response that reaches it is handled by its
 * default branch.
 */
using System;
using Network.Core.Batch;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace ZENRAVIAClient.UnityClient
{
	public sealed class RIBattleClient : REntityBase
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(RIBattleClient));
		/// <summary>
		/// Returned by the md5 override; being a const, it can be read from the type without an
		/// instance.
		/// </summary>
		public const string MD5 = "1a2e99ad1b03ea26646384f6e6c6cf21";
		/// <summary>
		/// Returned by the typeId override, so the type and its instances report the same number.
		/// </summary>
		public const int _typeId = 90405915;
		/// <summary>
		/// Null until the first commit, which creates it; later commits Clear and reuse the same
		/// instance.
		/// </summary>
		private ManagedWriter _tinyWriter;
		

		public override string md5 {get{return MD5;}}
		public override int typeId {get{return _typeId;}}
		/// <summary>
		/// Hands network and pars to the base constructor unchanged and adds no state of its own.
		/// </summary>
		public RIBattleClient(Network.Core.NetworkBase network, int[] pars)
			:base(network, pars)
		{
		}
		~RIBattleClient()
		{
			_destroy();
		}
		/// <summary>
		/// Reports success without reading network or data; differs from the private
		/// _applyChanges(byte[]) further down only by its parameter list.
		/// </summary>
		bool _applyChanges(Network.Core.NetworkBase network, byte[] data)
		{
			bool isSucceded = true;
			return isSucceded;
		}
		/// <summary>
		/// The first call creates the writer and later calls clear it, so each commit starts from
		/// an empty writer. Its bytes are then sent by _commitChanges under id 225.
		/// </summary>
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
		public void skipTurn(uint stackId)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	// Each dictionary is created with exactly the number of arguments it will hold, and each key
	// is that argument's position. The value is boxed as an object.
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	// The uint is cast to int, which wraps in an unchecked context: a stackId of 4000000000 is
	// sent as -294967296.
	_r.Add(0, (int)stackId);
	// The public methods use ids 0 to 27 in the order they are declared; changing an id changes
	// which remote method runs.
	rCall(0, _r);
		}
		public void startBattleMode(BattleClientProtocol.DeltaWorld delta, float ping)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(2);
	// The struct argument is sent as the byte array that StructSerializer produces, not as the
	// object itself.
	_r.Add(0, StructSerializer.toArray(ref delta));
	// ping is boxed as a float under key 1, after the serialized delta under key 0.
	_r.Add(1, ping);
	rCall(1, _r);
		}
		public void deadForRPvpPenalty(System.Collections.Generic.List<uint> ids)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	// The list is sent as the array that ListSerializer.toArray returns, under key 0.
	_r.Add(0, ListSerializer.toArray(ids));
	rCall(2, _r);
		}
		public void nextStep(BattleClientProtocol.DeltaWorld delta)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref delta));
	rCall(3, _r);
		}
		public void synchroStartBattleTime(float time, float ping)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(2);
	_r.Add(0, time);
	_r.Add(1, ping);
	rCall(4, _r);
		}
		public void actionNotmovedAttack(BattleClientProtocol.ActionNotmovedAttack action)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref action));
	rCall(5, _r);
		}
		public void battleFinish(SharedTypes.BattleResult battleResult)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref battleResult));
	rCall(6, _r);
		}
		public void actionUseSpell(BattleClientProtocol.ActionUseSpell action)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref action));
	rCall(7, _r);
		}
		public void actionMovedAttack(BattleClientProtocol.ActionMovedAttack action)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref action));
	rCall(8, _r);
		}
		public void battleNotStarted()
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	// Calls without arguments pass the shared RMethodParams.DictionaryEmpty instead of allocating
	// a new dictionary.
	rCall(9, RMethodParams.DictionaryEmpty);
		}
		public void setHotSpellCount(uint itemId, uint count)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(2);
	// Both uints are cast to int in the same way as stackId, so values above int.MaxValue arrive
	// negative.
	_r.Add(0, (int)itemId);
	_r.Add(1, (int)count);
	rCall(10, _r);
		}
		public void resetTutorialMode(BattleClientProtocol.TurnInfo turnInfo)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref turnInfo));
	rCall(11, _r);
		}
		public void pingRequest()
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	rCall(12, RMethodParams.DictionaryEmpty);
		}
		public void setAutoBattleState(Protocol.ObjectId player, bool state)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(2);
	// Only player.value is sent, cast to long, not the ObjectId itself.
	_r.Add(0, (long)player.value);
	_r.Add(1, state);
	rCall(13, _r);
		}
		public void notifyPostponementStep(uint unitId)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, (int)unitId);
	rCall(14, _r);
		}
		public void onEndTurnTime()
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	rCall(15, RMethodParams.DictionaryEmpty);
		}
		public void actionUseFriendSpell(BattleClientProtocol.ActionUseFriendSpell action)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref action));
	rCall(16, _r);
		}
		public void setNewPredictionMode(bool newValue)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, newValue);
	rCall(17, _r);
		}
		public void setUnitNewRpgParams(BattleClientProtocol.DeltaUnitRpgParams data)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref data));
	rCall(18, _r);
		}
		public void actionMove(BattleClientProtocol.ActionMove actionMove)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref actionMove));
	rCall(19, _r);
		}
		public void onEndAnimation()
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	rCall(20, RMethodParams.DictionaryEmpty);
		}
		public void recoveryBattle(BattleClientProtocol.DeltaWorld delta, float ping, float commonBtlTime)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	// Three entries: the serialized delta under key 0, ping under key 1 and commonBtlTime under
	// key 2.
	var _r = new System.Collections.Generic.Dictionary<byte, object>(3);
	_r.Add(0, StructSerializer.toArray(ref delta));
	_r.Add(1, ping);
	_r.Add(2, commonBtlTime);
	rCall(21, _r);
		}
		public void newRound(int roundNum)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	// roundNum is already an int, so it is boxed without any cast.
	_r.Add(0, roundNum);
	rCall(22, _r);
		}
		public void setSpellCooldown(BattleClientProtocol.CooldownsData spellCooldown)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref spellCooldown));
	rCall(23, _r);
		}
		public void setWorldSnapshot(BattleClientProtocol.WorldSnapshot worldSnapshot)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref worldSnapshot));
	rCall(24, _r);
		}
		public void changedParams(BattleClientProtocol.ChangedStackParams prms)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, StructSerializer.toArray(ref prms));
	rCall(25, _r);
		}
		public void requestAutoBattlePing()
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	rCall(26, RMethodParams.DictionaryEmpty);
		}
		public void setScrollsUsageInfo(System.Collections.Generic.List<SharedTypes.SpellbookDescription.ScrollUsageInfo> list)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, ListSerializer.toArray(list));
	rCall(27, _r);
		}
		void _applyChanges(byte[] data)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	// The bytes are sent as given under key 0, with no serializer applied.
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, data);
	// Sent under id 226, outside the 0 to 27 range used by the public calls.
	rCall(226, _r);
		}
		void _commitChanges(byte[] data)
		{	if (isDestroyed) {
		_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	var _r = new System.Collections.Generic.Dictionary<byte, object>(1);
	_r.Add(0, data);
	// Id 225 carries the writer bytes from commit.
	rCall(225, _r);
		}
		public override void processResponse(Network.Core.Node responsedNode, short methodId, object retValue, object callback)
		{
	// A destroyed object drops the response with only a debug-level log, unlike the outgoing
	// calls, which log an error.
	if (isDestroyed) {
		if(_log.IsDebugEnabled)
			_log.Debug("Object '" + ToString() + "' has been destroyed already");
		return;
	}
	// With only a default branch, every methodId is logged as bad and the responding node is
	// passed to network.onBadRCallProcessResponse.
	switch (methodId)
	{
		default:
			_log.ErrorA("Bad methodId={0} in processResponce", methodId);
			network.onBadRCallProcessResponse(responsedNode);
			break;
	}
		}
		/// <summary>
		/// Static factory with the same parameters as the constructor, returning the new proxy
		/// typed as REntityBase.
		/// </summary>
		static public REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars)
		{
			RIBattleClient obj = new RIBattleClient(network, pars);
			return obj;
		}
	}
}
