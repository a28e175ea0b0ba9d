/*
 * Client-side proxy for one remote entity: each public method packs its arguments into a
 * byte-keyed dictionary and passes it, with a fixed numeric method id, to the base class's rCall
 * (no reply) or rCallWithRet (reply plus a typed callback). Replies come back through
 * processResponse, which switches on the same id, checks the runtime type of the raw value,
 * converts or deserializes it, and invokes the caller's callback with status 0. Every method first
 * checks isDestroyed; if it is set, the method logs and returns without sending, so no callback
 * ever fires for that call. commit sends the bytes of a fresh or cleared writer as call 225, and
 * remoteEntityFactoryFunc builds instances from a network and an int array.
 */
namespace AI
{
    /// <summary>
    /// Sealed, so no subclass can override processResponse. The md5 and typeId overrides hand the
    /// two constants below to REntityBase, and the switch in processResponse is the only place here
    /// where reply ids are matched.
    /// </summary>
    public sealed class RAILocation : Network.Core.RClasses.REntityBase
    {
		/// <summary>
		/// Returned unchanged by the md5 override. It is a 32-character lowercase hex string, the
		/// length of an MD5 digest.
		/// </summary>
		public const string MD5 = "d28e973b212678b06635b8b50025ecc9";
		/// <summary>
		/// Returned unchanged by the typeId override. It is the same for every instance.
		/// </summary>
		public const int _typeId = 571049280;

		/// <summary>What a node interaction message (sendMessage) asks of the server.</summary>
		public enum InteractionMode { NodeShopBuy, StartBattle }


		/// <summary>
		/// Stays null until the first commit on a live object creates it. Later commits reuse it
		/// and call Clear instead of allocating a new writer.
		/// </summary>
		private Network.Core.BinSaver.ManagedWriter _tinyWriter;

		/// <summary>
		/// Passes network and pars straight to REntityBase and adds no state of its own.
		/// remoteEntityFactoryFunc is the only caller shown.
		/// </summary>
		public RAILocation(Network.Core.NetworkBase network, int[] pars) : base(network, pars)
		{
		}

		/// <summary>
		/// One static logger is shared by all instances. ErrorA reports calls on destroyed objects
		/// and bad replies. Debug calls sit behind IsDebugEnabled, so their format arguments,
		/// including ObjToLogText.Get(retValue), are not evaluated when debug logging is off.
		/// </summary>
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(RAILocation));

		/// <summary>
		/// Exposes the MD5 constant to the base class. The value does not vary per instance.
		/// </summary>
		public override string md5
		{
			get { return MD5; }
		}

		/// <summary>
		/// Exposes the _typeId constant to the base class. Like md5, it is the same for every
		/// instance.
		/// </summary>
		public override int typeId
		{
			get { return _typeId; }
		}

		/// <summary>
		/// Calls _destroy when the garbage collector finalizes the object. Finalizers run on the
		/// finalizer thread at a time the runtime chooses, so this does not give prompt teardown.
		/// </summary>
		~RAILocation()
		{
			_destroy();
		}

		private bool _applyChanges(Network.Core.NetworkBase network, byte[] data)
		{
			bool executeResult = true;
			return executeResult;
		}

		/// <summary>
		/// Sends the contents of _tinyWriter to the server as remote call 225 through
		/// _commitChanges, with no reply. Nothing is written to the writer between creating or
		/// clearing it and calling GetByteData, so each call sends what the writer yields in its
		/// fresh or cleared state.
		/// </summary>
		public void commit()
		{
			// A destroyed object logs an error and sends nothing. The writer is not created or
			// cleared in that case.
			if (isDestroyed)
			{
				_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
				return;
			}

			// The first call allocates the writer and later calls reuse it. Clear runs before
			// every reuse, so bytes left from an earlier commit are not sent again.
			if (_tinyWriter == null) _tinyWriter = new Network.Core.BinSaver.ManagedWriter();
			else _tinyWriter.Clear();

			// The array from GetByteData becomes the single key-0 parameter of call 225.
			_commitChanges(_tinyWriter.GetByteData());
		}
	/// <summary>
	/// Remote call 0 with a reply. armyTemplate goes under key 1 and friendsCount under key 2, both
	/// as Int32. Case 0 of processResponse decodes the reply as a string and passes it to callback.
	/// </summary>
	public void getDungeonTradeContext(global::System.UInt32 armyTemplate, global::System.Int32 friendsCount, getDungeonTradeContextCallbackFunc callback)
	{
		// On a destroyed object the method logs through ErrorA and returns before building
		// parameters. callback is then never invoked, so a caller waiting on it gets no answer.
		// Every request method below uses this same guard.
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		// The capacity is one more than the highest key used (keys 1 and 2 here, so 3). The same
		// sizing holds in every method below, including __debugPing and _commitChanges, which use
		// key 0 and capacity 1.
		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		// The unsigned value is cast to Int32 without a range check. In the default unchecked
		// context the bit pattern is kept, so armyTemplate 3000000000 is sent as -1294967296.
		parameters.Add(1, (global::System.Int32)armyTemplate);
		parameters.Add(2, (global::System.Int32)friendsCount);

		// The id 0 here must match case 0 in processResponse, which casts the stored callback back
		// to getDungeonTradeContextCallbackFunc. Changing one number without the other sends
		// replies to the wrong decoder.
		rCallWithRet(0, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 1 with a reply. defender goes under key 1 as Int64 and fromPool under key 2.
	/// Case 1 of processResponse accepts only a boxed Boolean as the reply.
	/// </summary>
	public void startApvpBattleRequest(global::System.UInt64 defender, global::System.Boolean fromPool, startApvpBattleRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		// ulong values above Int64.MaxValue keep their bits but become negative. For example,
		// 9223372036854775813 is sent as -9223372036854775803. Values up to Int64.MaxValue are
		// sent unchanged.
		parameters.Add(1, (global::System.Int64)defender);
		parameters.Add(2, (global::System.Boolean)fromPool);

		rCallWithRet(1, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 2 with no reply. Only destVertex is sent, under key 1 as Int32. No callback
	/// exists, and id 2 has no case in processResponse, so the result is not reported through this
	/// object.
	/// </summary>
	public void tryToMoveToVertex(global::System.UInt32 destVertex)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)destVertex);

		rCall(2, parameters);
	}

	/// <summary>
	/// Remote call 3 with no reply. Four values go under keys 1 to 4: messageId, objectTo.value as
	/// Int64, strData and data. strData is stored as given, so a null string becomes a null
	/// dictionary value.
	/// </summary>
	public void sendMessage(global::System.Int32 messageId, Protocol.ObjectId objectTo, global::System.String strData, global::System.Int32 data)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(5);
		parameters.Add(1, (global::System.Int32)messageId);
		// Only the value member of objectTo is read. It is cast to Int64 before sending.
		parameters.Add(2, (global::System.Int64)objectTo.value);
		parameters.Add(3, (global::System.String)strData);
		parameters.Add(4, (global::System.Int32)data);

		rCall(3, parameters);
	}

	/// <summary>
	/// Remote call 4 with a reply. newPanelsState is serialized to an array under key 1, and
	/// requestId goes under key 2 as Int32. Case 4 turns an Int32 reply back into a UInt32.
	/// </summary>
	public void changeActiveRuneRequest(SharedTypes.RunesData.Panels newPanelsState, global::System.UInt32 requestId, changeActiveRuneRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		// newPanelsState is a by-value parameter, so passing it by ref to StructSerializer.toArray
		// cannot reassign the caller's variable. The serialized array is what goes into the
		// dictionary.
		parameters.Add(1, Network.Core.RClasses.StructSerializer.toArray(ref newPanelsState));
		parameters.Add(2, (global::System.Int32)requestId);

		rCallWithRet(4, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 5 with no reply. position goes under key 1. scrollItemId goes under key 2, cast
	/// from UInt32 to Int32 with the same bit-preserving wrap as other unsigned ids.
	/// </summary>
	public void setScrollOnHotSpellsPanel(global::System.Int32 position, global::System.UInt32 scrollItemId)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int32)position);
		parameters.Add(2, (global::System.Int32)scrollItemId);

		rCall(5, parameters);
	}

	/// <summary>
	/// Remote call 6 with a reply. The players list is flattened by ListSerializer.toArray under
	/// key 1, and extLinkId goes under key 2. Case 6 hands callback a UInt32 rebuilt from an Int32
	/// reply.
	/// </summary>
	public void setDungeonSendedRequestsPlayers(global::System.Collections.Generic.List<global::System.String> players, global::System.String extLinkId, setDungeonSendedRequestsPlayersCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, Network.Core.RClasses.ListSerializer.toArray(players));
		parameters.Add(2, (global::System.String)extLinkId);

		rCallWithRet(6, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 7 with a reply. playerFrom goes under key 1 as Int64 and time under key 2 as
	/// Int32. Case 7 accepts a boxed Boolean. acceptGiftFromPlayer sends the same two keys under id
	/// 65 without a reply.
	/// </summary>
	public void acceptDungeonRequest(global::System.UInt64 playerFrom, global::System.UInt32 time, acceptDungeonRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int64)playerFrom);
		parameters.Add(2, (global::System.Int32)time);

		rCallWithRet(7, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 8 with a reply and no arguments. Case 8 deserializes a byte-array reply into
	/// PvpTopHeroes.
	/// </summary>
	public void getPvpTop(getPvpTopCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		// With no arguments, the static RMethodParams.DictionaryEmpty is passed instead of a new
		// dictionary. It is shared by every no-argument call in this class, so adding to it would
		// change what all of them send.
		rCallWithRet(8, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 9 with a reply. slotId goes under key 1 and itemId under key 2, both UInt32 cast
	/// to Int32. Case 9 expects a boxed Boolean.
	/// </summary>
	public void wearInventoryItem(global::System.UInt32 slotId, global::System.UInt32 itemId, wearInventoryItemCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int32)slotId);
		parameters.Add(2, (global::System.Int32)itemId);

		rCallWithRet(9, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 10 with a reply. friendId goes under key 1 as Int32. Case 10 reinterprets an
	/// Int32 reply as UInt32, so a reply of -1 reaches callback as 4294967295.
	/// </summary>
	public void rejectFriendRequest(global::System.UInt32 friendId, rejectFriendRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)friendId);

		rCallWithRet(10, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 11 with no arguments and no reply. It sends the shared empty dictionary and
	/// returns at once.
	/// </summary>
	public void clientCancelsPvPBattleRequest()
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCall(11, Network.Core.RClasses.RMethodParams.DictionaryEmpty);
	}

	/// <summary>
	/// Remote call 12 with a reply. Keys 1 to 4 carry collectionTemplateId, isEventCollection,
	/// clientEventVersion (UInt32 cast to Int32) and platform. Case 12 deserializes the reply into
	/// CreateCollectionItem.
	/// </summary>
	public void createCollectionItemRequest(global::System.Int32 collectionTemplateId, global::System.Boolean isEventCollection, global::System.UInt32 clientEventVersion, global::System.Int32 platform, createCollectionItemRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(5);
		parameters.Add(1, (global::System.Int32)collectionTemplateId);
		parameters.Add(2, (global::System.Boolean)isEventCollection);
		parameters.Add(3, (global::System.Int32)clientEventVersion);
		parameters.Add(4, (global::System.Int32)platform);

		rCallWithRet(12, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 13 with a reply. creatureId goes under key 1 as Int32. Case 13 passes a string
	/// reply through, and a null reply counts as bad data.
	/// </summary>
	public void getUnitResurrectionTradeContext(global::System.UInt32 creatureId, getUnitResurrectionTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)creatureId);

		rCallWithRet(13, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 14 with no reply. The Int32 list newTemplates is flattened by
	/// ListSerializer.toArray into a single key-1 value.
	/// </summary>
	public void setFirstCollectedItems(global::System.Collections.Generic.List<global::System.Int32> newTemplates)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, Network.Core.RClasses.ListSerializer.toArray(newTemplates));

		rCall(14, parameters);
	}

	/// <summary>
	/// Remote call 15 with a reply. targetHeroId goes under key 1 as Int64. Case 15 passes an Int32
	/// reply to callback without reinterpreting it.
	/// </summary>
	public void increaseToALeader(global::System.UInt64 targetHeroId, increaseToALeaderCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int64)targetHeroId);

		rCallWithRet(15, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 16 with a reply. armyId goes under key 1 as Int32, and the UInt64 list heroIds
	/// is flattened under key 2. Case 16 rebuilds a list of PveChallengeLadderRecord from a byte
	/// array.
	/// </summary>
	public void getPveLadderRecordsByCharacterIds(global::System.UInt32 armyId, global::System.Collections.Generic.List<global::System.UInt64> heroIds, getPveLadderRecordsByCharacterIdsCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int32)armyId);
		parameters.Add(2, Network.Core.RClasses.ListSerializer.toArray(heroIds));

		rCallWithRet(16, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 17 with a reply and no arguments. Case 17 deserializes the reply into
	/// ClanHeroNames.
	/// </summary>
	public void getClanHeroNames(getClanHeroNamesCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(17, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 18 with a reply. clanId goes under key 1 and inviterHeroId under key 2, both
	/// ulong cast to Int64. Case 18 passes an Int32 result through unchanged.
	/// </summary>
	public void inviteClanAnswer(global::System.UInt64 clanId, global::System.UInt64 inviterHeroId, inviteClanAnswerCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int64)clanId);
		parameters.Add(2, (global::System.Int64)inviterHeroId);

		rCallWithRet(18, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 19 with a reply. newMessage goes under key 1 as given, null included. Case 19
	/// expects a boxed Int32.
	/// </summary>
	public void changeMsgOfTheDay(global::System.String newMessage, changeMsgOfTheDayCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.String)newMessage);

		rCallWithRet(19, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 20 with a reply. Here friendId is a UInt64 sent as Int64, while
	/// rejectFriendRequest and sendFriendRequest send a UInt32 friendId as Int32. Case 20 returns a
	/// UInt32 rebuilt from an Int32.
	/// </summary>
	public void removeInGameFriend(global::System.UInt64 friendId, removeInGameFriendCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int64)friendId);

		rCallWithRet(20, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 21 with a reply and no arguments. Case 21 deserializes the reply into
	/// BattleHeroDescription.
	/// </summary>
	public void getApvpOpponent(getApvpOpponentCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(21, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 22 with a reply. fullName goes under key 1 and shortName under key 2. Case 22
	/// yields a ClanTradeContext, the same reply type as calls 29 and 58.
	/// </summary>
	public void getCreateClanTradeContext(global::System.String fullName, global::System.String shortName, getCreateClanTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.String)fullName);
		parameters.Add(2, (global::System.String)shortName);

		rCallWithRet(22, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 23 with no reply. targetPlayerId is already an Int32, so the cast under key 1
	/// leaves it unchanged.
	/// </summary>
	public void sendGiftToPlayer(global::System.Int32 targetPlayerId)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)targetPlayerId);

		rCall(23, parameters);
	}

	/// <summary>
	/// Remote call 24 with a reply. eventType goes under key 1. Case 24 passes a non-null string
	/// reply to callback.
	/// </summary>
	public void getSimpleExternalLink(global::System.Int32 eventType, getSimpleExternalLinkCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)eventType);

		rCallWithRet(24, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 25 with no arguments and no reply. It uses the shared empty dictionary.
	/// </summary>
	public void clearOTOState()
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCall(25, Network.Core.RClasses.RMethodParams.DictionaryEmpty);
	}

	/// <summary>
	/// Remote call 26 with a reply. data is serialized under key 1, and case 26 deserializes the
	/// reply into the same ArmyStoreDescription type. The by-ref serialization cannot reassign the
	/// caller's variable, because data is a by-value parameter.
	/// </summary>
	public void restoreCreatureRequest(SharedTypes.ArmyStoreDescription data, restoreCreatureRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, Network.Core.RClasses.StructSerializer.toArray(ref data));

		rCallWithRet(26, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 27 with a reply and no arguments. Case 27 passes an Int32 result through
	/// unchanged.
	/// </summary>
	public void dissolveClan(dissolveClanCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(27, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 28 with a reply. friendId goes under key 1 as Int32. Case 28 returns a UInt32
	/// rebuilt from an Int32, so values at or above 2147483648 survive the round trip: 3000000000
	/// is sent as -1294967296 and comes back as 3000000000 if echoed.
	/// </summary>
	public void sendFriendRequest(global::System.UInt32 friendId, sendFriendRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)friendId);

		rCallWithRet(28, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 29 with a reply. itemsCount goes under key 1. Case 29 deserializes a
	/// ClanTradeContext, the same decoding as cases 22 and 58.
	/// </summary>
	public void getBuyClanPointsTradeContext(global::System.Int32 itemsCount, getBuyClanPointsTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)itemsCount);

		rCallWithRet(29, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 30 with no reply. command goes under key 1 as given.
	/// </summary>
	public void test_ExecuteCheatCommand(global::System.String command)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.String)command);

		rCall(30, parameters);
	}

	/// <summary>
	/// Remote call 31 with no reply. Only heroId.value is sent, as Int64 under key 1, the same
	/// encoding sendMessage uses for objectTo.
	/// </summary>
	public void tryStartBattleWithPlayer(Protocol.ObjectId heroId)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int64)heroId.value);

		rCall(31, parameters);
	}

	/// <summary>
	/// Remote call 32 with a reply. targetHeroId goes under key 1 as Int64. Case 32 passes an Int32
	/// result through unchanged, like the other clan rank calls 15 and 53.
	/// </summary>
	public void decreaseToASolder(global::System.UInt64 targetHeroId, decreaseToASolderCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int64)targetHeroId);

		rCallWithRet(32, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 33 with a reply. globalNodeId goes under key 1 and armyTemplateId under key 2,
	/// both cast to Int32. Case 33 expects a non-null string.
	/// </summary>
	public void getResetNodeArmyCooldownTradeContext(global::System.UInt32 globalNodeId, global::System.UInt32 armyTemplateId, getResetNodeArmyCooldownTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int32)globalNodeId);
		parameters.Add(2, (global::System.Int32)armyTemplateId);

		rCallWithRet(33, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 34 with a reply and no arguments. Case 34 accepts only a boxed Boolean.
	/// </summary>
	public void givePowerRuneFirstTime(givePowerRuneFirstTimeCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(34, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 35 with a reply and no arguments. Case 35 hands back a boxed Int32 as is.
	/// </summary>
	public void activateClanAura(activateClanAuraCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(35, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 36 with no reply. Keys 1 to 4 carry name1st, name2st, avatarUrl and sex. The
	/// three strings are stored as given, including null.
	/// </summary>
	public void setTutorialFriendData(global::System.String name1st, global::System.String name2st, global::System.String avatarUrl, global::System.Int32 sex)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(5);
		parameters.Add(1, (global::System.String)name1st);
		parameters.Add(2, (global::System.String)name2st);
		parameters.Add(3, (global::System.String)avatarUrl);
		parameters.Add(4, (global::System.Int32)sex);

		rCall(36, parameters);
	}

	/// <summary>
	/// Remote call 37 with a reply. creatureId goes under key 1 as Int32. Case 37 deserializes the
	/// reply into UpgradeCreatureResult.
	/// </summary>
	public void upgradeCreatureRequest(global::System.UInt32 creatureId, upgradeCreatureRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)creatureId);

		rCallWithRet(37, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 38 with a reply and no arguments. Case 38 expects a boxed Boolean.
	/// </summary>
	public void acceptAllDungeonRequests(acceptAllDungeonRequestsCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(38, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 39 with no reply. itemId goes under key 1 and count under key 2, both cast from
	/// UInt32. A count of 4294967295 is sent as -1.
	/// </summary>
	public void sellEquipmentItem(global::System.UInt32 itemId, global::System.UInt32 count)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int32)itemId);
		parameters.Add(2, (global::System.Int32)count);

		rCall(39, parameters);
	}

	/// <summary>
	/// Remote call 40 with no reply. abilityId goes under key 1 as Int32.
	/// </summary>
	public void upgradeSpellRequest(global::System.UInt32 abilityId)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)abilityId);

		rCall(40, parameters);
	}

	/// <summary>
	/// Remote call 41 with a reply. Three keys carry itemId, tradeType and count, so the capacity
	/// is 4. Case 41 passes a non-null string reply to callback.
	/// </summary>
	public void getItemMallTradeContext(global::System.UInt32 itemId, global::System.Int32 tradeType, global::System.Int32 count, getItemMallTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(4);
		parameters.Add(1, (global::System.Int32)itemId);
		parameters.Add(2, (global::System.Int32)tradeType);
		parameters.Add(3, (global::System.Int32)count);

		rCallWithRet(41, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 42 with a reply and no arguments. Case 42 rebuilds a List of UInt64 from a byte
	/// array with ListDeserializer.fromArray_UInt64.
	/// </summary>
	public void getInGameFriends(getInGameFriendsCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(42, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 43 with a reply. globalNodeId goes under key 1 as Int32. Case 43 expects a
	/// string.
	/// </summary>
	public void getUnlockNodeKeyTradeContext(global::System.UInt32 globalNodeId, getUnlockNodeKeyTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)globalNodeId);

		rCallWithRet(43, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 44 with a reply and no arguments. Case 44 deserializes the reply into ClanTop.
	/// </summary>
	public void getClanTop(getClanTopCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(44, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 45 with a reply. This is the only request method here that uses key 0 instead of
	/// starting at 1, which is why the capacity is 1. Case 45 decodes the reply into the same
	/// PingStructDebug type that was sent.
	/// </summary>
	public void __debugPing(SharedTypes.PingStructDebug pingInfo, __debugPingCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(1);
		parameters.Add(0, Network.Core.RClasses.StructSerializer.toArray(ref pingInfo));

		rCallWithRet(45, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 46 with a reply. donateItems is flattened under key 1 by ListSerializer.toArray
	/// with an explicit DonateItemData type argument. Case 46 returns an Int32 unchanged.
	/// </summary>
	public void donateItems(global::System.Collections.Generic.List<SharedTypes.DonateItemData> donateItems, donateItemsCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, Network.Core.RClasses.ListSerializer.toArray<SharedTypes.DonateItemData>(donateItems));

		rCallWithRet(46, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 47 with a reply. targetHeroId goes under key 1 as Int64. Case 47 expects a boxed
	/// Int32.
	/// </summary>
	public void inviteClanRequest(global::System.UInt64 targetHeroId, inviteClanRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int64)targetHeroId);

		rCallWithRet(47, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 48 with a reply and no arguments. Case 48 accepts only a boxed Byte, so an Int32
	/// reply, even one as small as 5, takes the error path.
	/// </summary>
	public void patrolCloseRequest(patrolCloseRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(48, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 49 with a reply and no arguments. Case 49 reinterprets an Int32 reply as UInt32.
	/// </summary>
	public void acceptAllFriendRequest(acceptAllFriendRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(49, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 50 with no arguments and no reply.
	/// </summary>
	public void sendSubscriptionCompleted()
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCall(50, Network.Core.RClasses.RMethodParams.DictionaryEmpty);
	}

	/// <summary>
	/// Remote call 51 with a reply. length goes under key 1 as a Byte, so it is boxed as Byte
	/// rather than widened to Int32. Case 51 likewise expects a boxed Byte back.
	/// </summary>
	public void patrolStartRequest(global::System.Byte length, patrolStartRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Byte)length);

		rCallWithRet(51, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 52 with a reply and no arguments. Case 52 decodes the reply like case 49: an
	/// Int32 becomes a UInt32.
	/// </summary>
	public void rejectAllFriendRequest(rejectAllFriendRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(52, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 53 with a reply. targetHeroId goes under key 1 as Int64. Case 53 passes an Int32
	/// result through unchanged.
	/// </summary>
	public void increaseToAOfficer(global::System.UInt64 targetHeroId, increaseToAOfficerCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int64)targetHeroId);

		rCallWithRet(53, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 54 with no arguments and no reply.
	/// </summary>
	public void leavePvPPool()
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCall(54, Network.Core.RClasses.RMethodParams.DictionaryEmpty);
	}

	/// <summary>
	/// Remote call 55 with a reply and no arguments. Case 55 expects a non-null string.
	/// </summary>
	public void getBuyPowerRuneTradeContext(getBuyPowerRuneTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(55, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 56 with a reply and no arguments. Case 56 passes an Int32 result through
	/// unchanged.
	/// </summary>
	public void leaveClan(leaveClanCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(56, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 57 with no reply. data is serialized by StructSerializer.toArray under key 1.
	/// </summary>
	public void updateSteamDlcPlayerData(SharedTypes.SteamDlcPlayerData data)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, Network.Core.RClasses.StructSerializer.toArray(ref data));

		rCall(57, parameters);
	}

	/// <summary>
	/// Remote call 58 with a reply. It has the same argument layout as call 22: fullName under key
	/// 1 and shortName under key 2. Case 58 deserializes a ClanTradeContext.
	/// </summary>
	public void getRenameClanTradeContext(global::System.String fullName, global::System.String shortName, getRenameClanTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.String)fullName);
		parameters.Add(2, (global::System.String)shortName);

		rCallWithRet(58, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 59 with a reply and no arguments. Case 59 deserializes the reply into
	/// RePickApvpOpponentContext.
	/// </summary>
	public void getRePickApvpOpponentTradeContext(getRePickApvpOpponentTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(59, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 60 with a reply and no arguments. Case 60 deserializes the reply into ClanInfo.
	/// </summary>
	public void getClanInfo(getClanInfoCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(60, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 61 with a reply. armyTemplate goes under key 1 as Int32. Case 61 passes a
	/// non-null string reply to callback.
	/// </summary>
	public void getDungeonRequestLinkId(global::System.UInt32 armyTemplate, getDungeonRequestLinkIdCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)armyTemplate);

		rCallWithRet(61, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 62 with a reply. itemId (cast from UInt32) goes under key 1 and
	/// collectionTemplateId under key 2. Case 62 expects a string.
	/// </summary>
	public void askCollectionComponentRequest(global::System.UInt32 itemId, global::System.Int32 collectionTemplateId, askCollectionComponentRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int32)itemId);
		parameters.Add(2, (global::System.Int32)collectionTemplateId);

		rCallWithRet(62, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 63 with no reply. Keys 1 to 4 carry clientId, nickName, set and length.
	/// </summary>
	public void changeGag(global::System.Int32 clientId, global::System.String nickName, global::System.Boolean set, global::System.Int32 length)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(5);
		parameters.Add(1, (global::System.Int32)clientId);
		parameters.Add(2, (global::System.String)nickName);
		// set is added without a cast. It is still a bool, so it is boxed as Boolean like the
		// explicitly cast Boolean values elsewhere.
		parameters.Add(3, set);
		parameters.Add(4, (global::System.Int32)length);

		rCall(63, parameters);
	}

	/// <summary>
	/// Remote call 64 with a reply. challengeId goes under key 1 as Int32. Case 64 deserializes
	/// TryJoinPvPPoolResult.
	/// </summary>
	public void tryJoinPvPPool(global::System.UInt32 challengeId, byte subchallengeIndex, tryJoinPvPPoolCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int32)challengeId);
		// subchallengeIndex is added without a cast, so it travels as a boxed Byte, not an Int32.
		parameters.Add(2, subchallengeIndex);

		rCallWithRet(64, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 65 with no reply. It uses the same keys and conversions as acceptDungeonRequest:
	/// playerFrom as Int64 under key 1 and time as Int32 under key 2.
	/// </summary>
	public void acceptGiftFromPlayer(global::System.UInt64 playerFrom, global::System.UInt32 time)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(3);
		parameters.Add(1, (global::System.Int64)playerFrom);
		parameters.Add(2, (global::System.Int32)time);

		rCall(65, parameters);
	}

	/// <summary>
	/// Remote call 66 with a reply. creatureId goes under key 1 as Int32. Case 66 expects a string.
	/// </summary>
	public void getUnitUpgradeTradeContext(global::System.UInt32 creatureId, getUnitUpgradeTradeContextCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)creatureId);

		rCallWithRet(66, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 67 with no reply. itemId goes under key 1 as Int32.
	/// </summary>
	public void useInventoryItem(global::System.UInt32 itemId)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)itemId);

		rCall(67, parameters);
	}

	/// <summary>
	/// Remote call 68 with a reply. friendId goes under key 1 as Int32. Case 68 turns an Int32
	/// reply into a UInt32.
	/// </summary>
	public void acceptFriendRequest(global::System.UInt32 friendId, acceptFriendRequestCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)friendId);

		rCallWithRet(68, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 69 with a reply. giftID goes under key 1 as Int32. Case 69 passes a non-null
	/// string to callback.
	/// </summary>
	public void getShareRewardLinkId(global::System.UInt32 giftID, getShareRewardLinkIdCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int32)giftID);

		rCallWithRet(69, parameters, this, callback);
	}

	/// <summary>
	/// Remote call 70 with a reply and no arguments. Case 70 passes an Int32 result through
	/// unchanged.
	/// </summary>
	public void resurrectCreaturesFitCurrentLeadership(resurrectCreaturesFitCurrentLeadershipCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		rCallWithRet(70, Network.Core.RClasses.RMethodParams.DictionaryEmpty, this, callback);
	}

	/// <summary>
	/// Remote call 71 with a reply, the highest id among the public calls. memberHeroId goes under
	/// key 1 as Int64. Case 71 expects a boxed Int32.
	/// </summary>
	public void kickClanMember(global::System.UInt64 memberHeroId, kickClanMemberCallbackFunc callback)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(2);
		parameters.Add(1, (global::System.Int64)memberHeroId);

		rCallWithRet(71, parameters, this, callback);
	}

	private void _applyChanges(byte[] data)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(1);
		parameters.Add(0, data);

		rCall(226, parameters);
	}

	/// <summary>
	/// Wraps data as the single key-0 parameter of remote call 225, sent without a reply. commit is
	/// its only caller here. The destroyed check repeats the one in commit, so the guard still
	/// holds if this method is called some other way.
	/// </summary>
	private void _commitChanges(byte[] data)
	{
		if (isDestroyed)
		{
			_log.ErrorA("Object '" + ToString() + "' has been destroyed already");
			return;
		}

		global::System.Collections.Generic.Dictionary<byte, object> parameters = new global::System.Collections.Generic.Dictionary<byte, object>(1);
		parameters.Add(0, data);

		rCall(225, parameters);
	}

		/// <summary>
		/// Decodes a reply by methodId. Each case casts callback to the delegate type its request
		/// method took and respects cancellation through IMayCancelCallback. It then checks the
		/// runtime type of retValue, converts or deserializes it, and invokes the callback with
		/// status 0. A type mismatch or an unknown id is logged and reported to
		/// network.onBadRCallProcessResponse with the node that sent the reply.
		/// </summary>
		public override void processResponse(Network.Core.Node responsedNode, short methodId, object retValue, object callback)
		{
			// Unlike the request methods, a destroyed object logs here only at debug level. The
			// callback is dropped without being invoked, and the network layer is not told.
			if (isDestroyed)
			{
				if (_log.IsDebugEnabled) _log.Debug("Object '" + ToString() + "' has been destroyed already");
				return;
			}

			// Each case number must equal the id its method passes to rCallWithRet. Ids used only
			// with rCall (2, 3, 5, 11, 14, 23 and the others) have no case and would fall to
			// default.
			switch (methodId)
			{
					// Reply to getDungeonTradeContext (id 0). This case shows the sequence every
					// case repeats: typed cast of the callback, cancellation check, type check of
					// retValue, then either invoke or report a bad reply. retValue must be a
					// non-null string.
					case 0:
					{
						// This is a direct cast, so a callback of a different delegate type throws
						// InvalidCastException instead of reaching the error branch below.
						getDungeonTradeContextCallbackFunc callbackTyped = (getDungeonTradeContextCallbackFunc)callback;

							// Target is the object the delegate's method is bound to. For a static
							// method it is null, so the as-cast yields null and the callback
							// always runs.
							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							// When the target reports isCancelCallback, the reply is dropped after
							// a debug log. retValue is not type-checked, and
							// onBadRCallProcessResponse is not called.
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								// resultCastSuccess starts true. It is cleared when retValue is
								// not the expected boxed type; for struct and list replies the
								// deserializer's out parameter sets it instead.
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								// A null retValue fails this test, so a null reply takes the error
								// path even though the delegate could accept a null string.
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									// Status is 0 in every invocation in this switch. No other
									// status value appears in the shown code.
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									// The error branch logs, reports responsedNode to the network
									// layer and returns without invoking the callback, so the
									// caller's delegate never learns of the failure.
									_log.ErrorA("Calling AILocation.getDungeonTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to startApvpBattleRequest (id 1). retValue must be a boxed Boolean.
					// Any other runtime type, including an Int32 0 or 1, takes the error path.
					case 1:
					{
						startApvpBattleRequestCallbackFunc callbackTyped = (startApvpBattleRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Boolean resultTyped = false;
								if (retValue != null && retValue is global::System.Boolean)
									resultTyped = (global::System.Boolean)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.startApvpBattleRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to changeActiveRuneRequest (id 4). The value must be a boxed Int32 and
					// is reinterpreted as UInt32, so -1 becomes 4294967295. A boxed UInt32 would
					// fail the is-Int32 test.
					case 4:
					{
						changeActiveRuneRequestCallbackFunc callbackTyped = (changeActiveRuneRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.UInt32 resultTyped = 0;
								// Unboxing must name the exact boxed type, so the code first
								// unboxes as Int32 and only then converts to UInt32. A single cast
								// straight to UInt32 would throw InvalidCastException on a boxed
								// Int32.
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.UInt32)(global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.changeActiveRuneRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to setDungeonSendedRequestsPlayers (id 6). It is decoded as in case 4:
					// an Int32 comes in and the bit-identical UInt32 goes out.
					case 6:
					{
						setDungeonSendedRequestsPlayersCallbackFunc callbackTyped = (setDungeonSendedRequestsPlayersCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.UInt32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.UInt32)(global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.setDungeonSendedRequestsPlayers. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to acceptDungeonRequest (id 7). Only a boxed Boolean passes, and the
					// default false is never delivered on failure because that branch returns
					// first.
					case 7:
					{
						acceptDungeonRequestCallbackFunc callbackTyped = (acceptDungeonRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Boolean resultTyped = false;
								if (retValue != null && retValue is global::System.Boolean)
									resultTyped = (global::System.Boolean)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.acceptDungeonRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getPvpTop (id 8). retValue must be a byte array.
					// StructDeserializer.fromArray then reports success through its out parameter,
					// so a correctly typed but undecodable array still reaches the error path.
					case 8:
					{
						getPvpTopCallbackFunc callbackTyped = (getPvpTopCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								// resultTyped stays at its default if deserialization fails. That
								// default is never passed on, because the failure branch returns
								// before any invoke.
								SharedTypes.PvpTopHeroes resultTyped = default(global::SharedTypes.PvpTopHeroes);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.PvpTopHeroes>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getPvpTop. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to wearInventoryItem (id 9). It is decoded like case 1 and accepts
					// only a boxed Boolean.
					case 9:
					{
						wearInventoryItemCallbackFunc callbackTyped = (wearInventoryItemCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Boolean resultTyped = false;
								if (retValue != null && retValue is global::System.Boolean)
									resultTyped = (global::System.Boolean)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.wearInventoryItem. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to rejectFriendRequest (id 10). An Int32 is reinterpreted as UInt32;
					// for example, -2 reaches callback as 4294967294.
					case 10:
					{
						rejectFriendRequestCallbackFunc callbackTyped = (rejectFriendRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.UInt32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.UInt32)(global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.rejectFriendRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to createCollectionItemRequest (id 12). A byte array is deserialized
					// into CreateCollectionItem, with network passed so the deserializer can use
					// it.
					case 12:
					{
						createCollectionItemRequestCallbackFunc callbackTyped = (createCollectionItemRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.CreateCollectionItem resultTyped = default(global::SharedTypes.CreateCollectionItem);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.CreateCollectionItem>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.createCollectionItemRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getUnitResurrectionTradeContext (id 13). Only a non-null string
					// passes.
					case 13:
					{
						getUnitResurrectionTradeContextCallbackFunc callbackTyped = (getUnitResurrectionTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getUnitResurrectionTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to increaseToALeader (id 15). Unlike case 4, the boxed Int32 reaches
					// callback unchanged, so negative values stay negative.
					case 15:
					{
						increaseToALeaderCallbackFunc callbackTyped = (increaseToALeaderCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.increaseToALeader. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getPveLadderRecordsByCharacterIds (id 16). A byte array is rebuilt
					// into a List of PveChallengeLadderRecord by
					// ListDeserializer.fromArray_IDataStruct, whose out parameter decides success.
					case 16:
					{
						getPveLadderRecordsByCharacterIdsCallbackFunc callbackTyped = (getPveLadderRecordsByCharacterIdsCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Collections.Generic.List<SharedTypes.PveChallengeLadderRecord> resultTyped = null;
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.ListDeserializer.fromArray_IDataStruct<global::SharedTypes.PveChallengeLadderRecord>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getPveLadderRecordsByCharacterIds. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getClanHeroNames (id 17). A byte array is deserialized into
					// ClanHeroNames.
					case 17:
					{
						getClanHeroNamesCallbackFunc callbackTyped = (getClanHeroNamesCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.ClanHeroNames resultTyped = default(global::SharedTypes.ClanHeroNames);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.ClanHeroNames>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getClanHeroNames. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to inviteClanAnswer (id 18). A boxed Int32 is passed through
					// unchanged.
					case 18:
					{
						inviteClanAnswerCallbackFunc callbackTyped = (inviteClanAnswerCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.inviteClanAnswer. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to changeMsgOfTheDay (id 19). A boxed Int32 is passed through
					// unchanged.
					case 19:
					{
						changeMsgOfTheDayCallbackFunc callbackTyped = (changeMsgOfTheDayCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.changeMsgOfTheDay. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to removeInGameFriend (id 20). The request sent a 64-bit id, but the
					// reply is an Int32 reinterpreted as UInt32.
					case 20:
					{
						removeInGameFriendCallbackFunc callbackTyped = (removeInGameFriendCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.UInt32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.UInt32)(global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.removeInGameFriend. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getApvpOpponent (id 21). A byte array is deserialized into
					// BattleHeroDescription.
					case 21:
					{
						getApvpOpponentCallbackFunc callbackTyped = (getApvpOpponentCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.BattleHeroDescription resultTyped = default(global::SharedTypes.BattleHeroDescription);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.BattleHeroDescription>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getApvpOpponent. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getCreateClanTradeContext (id 22). A byte array is deserialized
					// into ClanTradeContext; cases 29 and 58 decode the same type.
					case 22:
					{
						getCreateClanTradeContextCallbackFunc callbackTyped = (getCreateClanTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.ClanTradeContext resultTyped = default(global::SharedTypes.ClanTradeContext);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.ClanTradeContext>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getCreateClanTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getSimpleExternalLink (id 24). Only a non-null string passes.
					case 24:
					{
						getSimpleExternalLinkCallbackFunc callbackTyped = (getSimpleExternalLinkCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getSimpleExternalLink. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to restoreCreatureRequest (id 26). A byte array is deserialized into
					// ArmyStoreDescription, the type the request sent.
					case 26:
					{
						restoreCreatureRequestCallbackFunc callbackTyped = (restoreCreatureRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.ArmyStoreDescription resultTyped = default(global::SharedTypes.ArmyStoreDescription);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.ArmyStoreDescription>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.restoreCreatureRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to dissolveClan (id 27). A boxed Int32 is passed through unchanged.
					case 27:
					{
						dissolveClanCallbackFunc callbackTyped = (dissolveClanCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.dissolveClan. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to sendFriendRequest (id 28). An Int32 is reinterpreted as UInt32.
					case 28:
					{
						sendFriendRequestCallbackFunc callbackTyped = (sendFriendRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.UInt32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.UInt32)(global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.sendFriendRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getBuyClanPointsTradeContext (id 29). It is decoded exactly as case
					// 22, into ClanTradeContext.
					case 29:
					{
						getBuyClanPointsTradeContextCallbackFunc callbackTyped = (getBuyClanPointsTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.ClanTradeContext resultTyped = default(global::SharedTypes.ClanTradeContext);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.ClanTradeContext>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getBuyClanPointsTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to decreaseToASolder (id 32). A boxed Int32 is passed through
					// unchanged.
					case 32:
					{
						decreaseToASolderCallbackFunc callbackTyped = (decreaseToASolderCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.decreaseToASolder. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getResetNodeArmyCooldownTradeContext (id 33). Only a non-null
					// string passes.
					case 33:
					{
						getResetNodeArmyCooldownTradeContextCallbackFunc callbackTyped = (getResetNodeArmyCooldownTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getResetNodeArmyCooldownTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to givePowerRuneFirstTime (id 34). Only a boxed Boolean passes.
					case 34:
					{
						givePowerRuneFirstTimeCallbackFunc callbackTyped = (givePowerRuneFirstTimeCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Boolean resultTyped = false;
								if (retValue != null && retValue is global::System.Boolean)
									resultTyped = (global::System.Boolean)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.givePowerRuneFirstTime. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to activateClanAura (id 35). A boxed Int32 is passed through
					// unchanged.
					case 35:
					{
						activateClanAuraCallbackFunc callbackTyped = (activateClanAuraCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.activateClanAura. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to upgradeCreatureRequest (id 37). A byte array is deserialized into
					// UpgradeCreatureResult.
					case 37:
					{
						upgradeCreatureRequestCallbackFunc callbackTyped = (upgradeCreatureRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.UpgradeCreatureResult resultTyped = default(global::SharedTypes.UpgradeCreatureResult);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.UpgradeCreatureResult>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.upgradeCreatureRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to acceptAllDungeonRequests (id 38). Only a boxed Boolean passes.
					case 38:
					{
						acceptAllDungeonRequestsCallbackFunc callbackTyped = (acceptAllDungeonRequestsCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Boolean resultTyped = false;
								if (retValue != null && retValue is global::System.Boolean)
									resultTyped = (global::System.Boolean)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.acceptAllDungeonRequests. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getItemMallTradeContext (id 41). Only a non-null string passes.
					case 41:
					{
						getItemMallTradeContextCallbackFunc callbackTyped = (getItemMallTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getItemMallTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getInGameFriends (id 42). A byte array becomes a List of UInt64
					// through ListDeserializer.fromArray_UInt64, whose out parameter decides
					// success.
					case 42:
					{
						getInGameFriendsCallbackFunc callbackTyped = (getInGameFriendsCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Collections.Generic.List<global::System.UInt64> resultTyped = null;
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.ListDeserializer.fromArray_UInt64(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getInGameFriends. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getUnlockNodeKeyTradeContext (id 43). Only a non-null string
					// passes.
					case 43:
					{
						getUnlockNodeKeyTradeContextCallbackFunc callbackTyped = (getUnlockNodeKeyTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getUnlockNodeKeyTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getClanTop (id 44). A byte array is deserialized into ClanTop.
					case 44:
					{
						getClanTopCallbackFunc callbackTyped = (getClanTopCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.ClanTop resultTyped = default(global::SharedTypes.ClanTop);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.ClanTop>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getClanTop. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to __debugPing (id 45). A byte array is deserialized back into
					// PingStructDebug, the type the request sent under key 0.
					case 45:
					{
						__debugPingCallbackFunc callbackTyped = (__debugPingCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.PingStructDebug resultTyped = default(global::SharedTypes.PingStructDebug);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.PingStructDebug>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.__debugPing. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to donateItems (id 46). A boxed Int32 is passed through unchanged.
					case 46:
					{
						donateItemsCallbackFunc callbackTyped = (donateItemsCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.donateItems. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to inviteClanRequest (id 47). A boxed Int32 is passed through
					// unchanged.
					case 47:
					{
						inviteClanRequestCallbackFunc callbackTyped = (inviteClanRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.inviteClanRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to patrolCloseRequest (id 48). Only a boxed Byte passes, so a reply
					// boxed as Int32 with the same numeric value fails.
					case 48:
					{
						patrolCloseRequestCallbackFunc callbackTyped = (patrolCloseRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Byte resultTyped = 0;
								if (retValue != null && retValue is global::System.Byte)
									resultTyped = (global::System.Byte)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.patrolCloseRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to acceptAllFriendRequest (id 49). An Int32 is reinterpreted as
					// UInt32.
					case 49:
					{
						acceptAllFriendRequestCallbackFunc callbackTyped = (acceptAllFriendRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.UInt32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.UInt32)(global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.acceptAllFriendRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to patrolStartRequest (id 51). Only a boxed Byte passes, matching the
					// Byte the request sent under key 1.
					case 51:
					{
						patrolStartRequestCallbackFunc callbackTyped = (patrolStartRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Byte resultTyped = 0;
								if (retValue != null && retValue is global::System.Byte)
									resultTyped = (global::System.Byte)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.patrolStartRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to rejectAllFriendRequest (id 52). An Int32 is reinterpreted as
					// UInt32, as in case 49.
					case 52:
					{
						rejectAllFriendRequestCallbackFunc callbackTyped = (rejectAllFriendRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.UInt32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.UInt32)(global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.rejectAllFriendRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to increaseToAOfficer (id 53). A boxed Int32 is passed through
					// unchanged.
					case 53:
					{
						increaseToAOfficerCallbackFunc callbackTyped = (increaseToAOfficerCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.increaseToAOfficer. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getBuyPowerRuneTradeContext (id 55). Only a non-null string passes.
					case 55:
					{
						getBuyPowerRuneTradeContextCallbackFunc callbackTyped = (getBuyPowerRuneTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getBuyPowerRuneTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to leaveClan (id 56). A boxed Int32 is passed through unchanged.
					case 56:
					{
						leaveClanCallbackFunc callbackTyped = (leaveClanCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.leaveClan. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getRenameClanTradeContext (id 58). It deserializes ClanTradeContext
					// like cases 22 and 29.
					case 58:
					{
						getRenameClanTradeContextCallbackFunc callbackTyped = (getRenameClanTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.ClanTradeContext resultTyped = default(global::SharedTypes.ClanTradeContext);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.ClanTradeContext>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getRenameClanTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getRePickApvpOpponentTradeContext (id 59). A byte array is
					// deserialized into RePickApvpOpponentContext.
					case 59:
					{
						getRePickApvpOpponentTradeContextCallbackFunc callbackTyped = (getRePickApvpOpponentTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.RePickApvpOpponentContext resultTyped = default(global::SharedTypes.RePickApvpOpponentContext);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.RePickApvpOpponentContext>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getRePickApvpOpponentTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getClanInfo (id 60). A byte array is deserialized into ClanInfo.
					case 60:
					{
						getClanInfoCallbackFunc callbackTyped = (getClanInfoCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.ClanInfo resultTyped = default(global::SharedTypes.ClanInfo);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.ClanInfo>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getClanInfo. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getDungeonRequestLinkId (id 61). Only a non-null string passes.
					case 61:
					{
						getDungeonRequestLinkIdCallbackFunc callbackTyped = (getDungeonRequestLinkIdCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getDungeonRequestLinkId. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to askCollectionComponentRequest (id 62). Only a non-null string
					// passes.
					case 62:
					{
						askCollectionComponentRequestCallbackFunc callbackTyped = (askCollectionComponentRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.askCollectionComponentRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to tryJoinPvPPool (id 64). A byte array is deserialized into
					// TryJoinPvPPoolResult.
					case 64:
					{
						tryJoinPvPPoolCallbackFunc callbackTyped = (tryJoinPvPPoolCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								SharedTypes.TryJoinPvPPoolResult resultTyped = default(global::SharedTypes.TryJoinPvPPoolResult);
								if (retValue != null && retValue is global::System.Byte[])
									resultTyped = Network.Core.RClasses.StructDeserializer.fromArray<global::SharedTypes.TryJoinPvPPoolResult>(network, (global::System.Byte[])retValue, out resultCastSuccess);
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.tryJoinPvPPool. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getUnitUpgradeTradeContext (id 66). Only a non-null string passes.
					case 66:
					{
						getUnitUpgradeTradeContextCallbackFunc callbackTyped = (getUnitUpgradeTradeContextCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getUnitUpgradeTradeContext. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to acceptFriendRequest (id 68). An Int32 is reinterpreted as UInt32.
					case 68:
					{
						acceptFriendRequestCallbackFunc callbackTyped = (acceptFriendRequestCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.UInt32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.UInt32)(global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.acceptFriendRequest. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to getShareRewardLinkId (id 69). Only a non-null string passes.
					case 69:
					{
						getShareRewardLinkIdCallbackFunc callbackTyped = (getShareRewardLinkIdCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.String resultTyped = null;
								if (retValue != null && retValue is global::System.String)
									resultTyped = (global::System.String)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.getShareRewardLinkId. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to resurrectCreaturesFitCurrentLeadership (id 70). A boxed Int32 is
					// passed through unchanged.
					case 70:
					{
						resurrectCreaturesFitCurrentLeadershipCallbackFunc callbackTyped = (resurrectCreaturesFitCurrentLeadershipCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.resurrectCreaturesFitCurrentLeadership. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reply to kickClanMember (id 71), the last case. A boxed Int32 is passed
					// through unchanged.
					case 71:
					{
						kickClanMemberCallbackFunc callbackTyped = (kickClanMemberCallbackFunc)callback;

							Network.Core.IMayCancelCallback callbackWithCancel = callbackTyped.Target as Network.Core.IMayCancelCallback;
							if (callbackWithCancel != null && callbackWithCancel.isCancelCallback)
							{
								if (_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackTyped.Target, callbackTyped.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue)); 
							}
							else
							{
								bool resultCastSuccess = true;
								global::System.Int32 resultTyped = 0;
								if (retValue != null && retValue is global::System.Int32)
									resultTyped = (global::System.Int32)retValue;
								else
									resultCastSuccess = false;

								if (resultCastSuccess)
								{
									if (_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackTyped.GetType().FullName, resultTyped);
									callbackTyped.Invoke(resultTyped, 0);
								}
								else
								{
									_log.ErrorA("Calling AILocation.kickClanMember. Unexpected type of data in processResponce"); 
									network.onBadRCallProcessResponse(responsedNode);
									return;
								}
							}
						
					}
					break; 
					// Reached by any id without a case, including every id that is only sent
					// through rCall. The callback argument is ignored, and the reply is reported
					// as bad.
					default:
						_log.ErrorA("Bad methodId={0} in processResponce", methodId); 
						network.onBadRCallProcessResponse(responsedNode);
						break;
				
			}
		}

		/// <summary>
		/// Builds an entity from the same network and pars the constructor takes and returns it
		/// typed as REntityBase. It does nothing beyond calling the constructor, so the new
		/// instance starts with a null _tinyWriter.
		/// </summary>
		public static Network.Core.RClasses.REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars)
		{
			RAILocation newEntity = new RAILocation(network, pars);
			return newEntity;
		}
		/// <summary>
		/// Every callback delegate below takes the decoded result first and an int status second;
		/// processResponse passes 0 as the status in all cases. This one receives the
		/// PingStructDebug deserialized in case 45.
		/// </summary>
		public delegate void __debugPingCallbackFunc(SharedTypes.PingStructDebug result, int status);
	public delegate void acceptAllDungeonRequestsCallbackFunc(global::System.Boolean result, int status);
	/// <summary>
	/// Receives the Int32 reply of call 49 reinterpreted as UInt32.
	/// </summary>
	public delegate void acceptAllFriendRequestCallbackFunc(global::System.UInt32 result, int status);
	public delegate void acceptDungeonRequestCallbackFunc(global::System.Boolean result, int status);
	public delegate void acceptFriendRequestCallbackFunc(global::System.UInt32 result, int status);
	public delegate void activateClanAuraCallbackFunc(global::System.Int32 result, int status);
	public delegate void askCollectionComponentRequestCallbackFunc(global::System.String result, int status);
	/// <summary>
	/// Receives the Int32 reply of call 4 reinterpreted as UInt32, so the server's -1 arrives as
	/// 4294967295.
	/// </summary>
	public delegate void changeActiveRuneRequestCallbackFunc(global::System.UInt32 result, int status);
	public delegate void changeMsgOfTheDayCallbackFunc(global::System.Int32 result, int status);
	public delegate void createCollectionItemRequestCallbackFunc(SharedTypes.CreateCollectionItem result, int status);
	public delegate void decreaseToASolderCallbackFunc(global::System.Int32 result, int status);
	public delegate void dissolveClanCallbackFunc(global::System.Int32 result, int status);
	public delegate void donateItemsCallbackFunc(global::System.Int32 result, int status);
	public delegate void getApvpOpponentCallbackFunc(SharedTypes.BattleHeroDescription result, int status);
	public delegate void getBuyClanPointsTradeContextCallbackFunc(SharedTypes.ClanTradeContext result, int status);
	public delegate void getBuyPowerRuneTradeContextCallbackFunc(global::System.String result, int status);
	public delegate void getClanHeroNamesCallbackFunc(SharedTypes.ClanHeroNames result, int status);
	public delegate void getClanInfoCallbackFunc(SharedTypes.ClanInfo result, int status);
	public delegate void getClanTopCallbackFunc(SharedTypes.ClanTop result, int status);
	public delegate void getCreateClanTradeContextCallbackFunc(SharedTypes.ClanTradeContext result, int status);
	public delegate void getDungeonRequestLinkIdCallbackFunc(global::System.String result, int status);
	public delegate void getDungeonTradeContextCallbackFunc(global::System.String result, int status);
	/// <summary>
	/// Receives the List of UInt64 built by ListDeserializer.fromArray_UInt64 in case 42. It is
	/// never invoked with null, because a failed decode returns before the invoke.
	/// </summary>
	public delegate void getInGameFriendsCallbackFunc(global::System.Collections.Generic.List<global::System.UInt64> result, int status);
	public delegate void getItemMallTradeContextCallbackFunc(global::System.String result, int status);
	/// <summary>
	/// Receives the list built by ListDeserializer.fromArray_IDataStruct in case 16, and is only
	/// invoked when that call reported success.
	/// </summary>
	public delegate void getPveLadderRecordsByCharacterIdsCallbackFunc(global::System.Collections.Generic.List<SharedTypes.PveChallengeLadderRecord> result, int status);
	public delegate void getPvpTopCallbackFunc(SharedTypes.PvpTopHeroes result, int status);
	public delegate void getRePickApvpOpponentTradeContextCallbackFunc(SharedTypes.RePickApvpOpponentContext result, int status);
	public delegate void getRenameClanTradeContextCallbackFunc(SharedTypes.ClanTradeContext result, int status);
	public delegate void getResetNodeArmyCooldownTradeContextCallbackFunc(global::System.String result, int status);
	public delegate void getShareRewardLinkIdCallbackFunc(global::System.String result, int status);
	public delegate void getSimpleExternalLinkCallbackFunc(global::System.String result, int status);
	public delegate void getUnitResurrectionTradeContextCallbackFunc(global::System.String result, int status);
	public delegate void getUnitUpgradeTradeContextCallbackFunc(global::System.String result, int status);
	public delegate void getUnlockNodeKeyTradeContextCallbackFunc(global::System.String result, int status);
	public delegate void givePowerRuneFirstTimeCallbackFunc(global::System.Boolean result, int status);
	public delegate void increaseToALeaderCallbackFunc(global::System.Int32 result, int status);
	public delegate void increaseToAOfficerCallbackFunc(global::System.Int32 result, int status);
	public delegate void inviteClanAnswerCallbackFunc(global::System.Int32 result, int status);
	public delegate void inviteClanRequestCallbackFunc(global::System.Int32 result, int status);
	public delegate void kickClanMemberCallbackFunc(global::System.Int32 result, int status);
	public delegate void leaveClanCallbackFunc(global::System.Int32 result, int status);
	/// <summary>
	/// Receives a Byte. Case 48 rejects any reply not boxed exactly as Byte.
	/// </summary>
	public delegate void patrolCloseRequestCallbackFunc(global::System.Byte result, int status);
	/// <summary>
	/// Receives a Byte, decoded in case 51 under the same exact-type rule as case 48.
	/// </summary>
	public delegate void patrolStartRequestCallbackFunc(global::System.Byte result, int status);
	public delegate void rejectAllFriendRequestCallbackFunc(global::System.UInt32 result, int status);
	public delegate void rejectFriendRequestCallbackFunc(global::System.UInt32 result, int status);
	public delegate void removeInGameFriendCallbackFunc(global::System.UInt32 result, int status);
	public delegate void restoreCreatureRequestCallbackFunc(SharedTypes.ArmyStoreDescription result, int status);
	public delegate void resurrectCreaturesFitCurrentLeadershipCallbackFunc(global::System.Int32 result, int status);
	public delegate void sendFriendRequestCallbackFunc(global::System.UInt32 result, int status);
	public delegate void setDungeonSendedRequestsPlayersCallbackFunc(global::System.UInt32 result, int status);
	public delegate void startApvpBattleRequestCallbackFunc(global::System.Boolean result, int status);
	/// <summary>
	/// Receives the TryJoinPvPPoolResult deserialized from a byte array in case 64.
	/// </summary>
	public delegate void tryJoinPvPPoolCallbackFunc(SharedTypes.TryJoinPvPPoolResult result, int status);
	public delegate void upgradeCreatureRequestCallbackFunc(SharedTypes.UpgradeCreatureResult result, int status);
	public delegate void wearInventoryItemCallbackFunc(global::System.Boolean result, int status);
	}
}
