/*
 * Defines the remote calls a battle client accepts. These cover round and step updates, world
 * deltas and snapshots, unit actions, spell, scroll and cooldown state, autobattle, ping requests
 * and the battle result. Attributes mark the interface and each method for remote calling. The
 * file also lists the error codes for a battle that fails to start, ending in NoError.
 */
using System.Collections.Generic;
using Network.Core;
using Protocol;
using SharedTypes;


namespace ZENRAVIAClient.UnityClient
{
	[RemoteClass]
	[LCallsProfiler(false)]
	public interface IBattleClient {
		[RemoteMethod]
		void newRound(int roundNum);
		
		#region battle Results
		
		[RemoteMethod]
		void battleFinish(BattleResult battleResult);
		
		#endregion
		
		[RemoteMethod]
		void changedParams(BattleClientProtocol.ChangedStackParams prms);

		[RemoteMethod]
		void setHotSpellCount(uint itemId, uint count);

		[RemoteMethod]
		void battleNotStarted();
		
		[RemoteMethod]
		void notifyPostponementStep(uint unitId);
		
		[RemoteMethod]
		void setUnitNewRpgParams(BattleClientProtocol.DeltaUnitRpgParams data);

		[RemoteMethod]
		void setScrollsUsageInfo(List<SpellbookDescription.ScrollUsageInfo> list);

		[RemoteMethod]
		void setSpellCooldown(BattleClientProtocol.CooldownsData spellCooldown);
		
		/// <summary>
		/// Receives the starting world as a delta together with a ping value, whereas nextStep
		/// carries a delta alone.
		/// </summary>
		[RemoteMethod]
		void startBattleMode(BattleClientProtocol.DeltaWorld delta, float ping);

		/// <summary>
		/// Takes the same delta and ping as startBattleMode, plus a third float, commonBtlTime.
		/// </summary>
		[RemoteMethod]
		void recoveryBattle(BattleClientProtocol.DeltaWorld delta, float ping, float commonBtlTime);

		[RemoteMethod]
		void pingRequest();

		/// <summary>
		/// Carries a full WorldSnapshot rather than a DeltaWorld.
		/// </summary>
		[RemoteMethod]
		void setWorldSnapshot(BattleClientProtocol.WorldSnapshot worldSnapshot);
		
		[RemoteMethod]
		void actionMove(BattleClientProtocol.ActionMove actionMove);

		[RemoteMethod]
		void nextStep(BattleClientProtocol.DeltaWorld delta);

		[RemoteMethod]
		void synchroStartBattleTime(float time, float ping);

		[RemoteMethod]
		void actionMovedAttack(BattleClientProtocol.ActionMovedAttack action);

		[RemoteMethod]
		void actionNotmovedAttack(BattleClientProtocol.ActionNotmovedAttack action);

		[RemoteMethod]
		void actionUseSpell(BattleClientProtocol.ActionUseSpell action);

		[RemoteMethod]
		void actionUseFriendSpell(BattleClientProtocol.ActionUseFriendSpell action);

		[RemoteMethod]
		void onEndTurnTime();

		[RemoteMethod]
		void resetTutorialMode(BattleClientProtocol.TurnInfo turnInfo);

		[RemoteMethod]
		void setNewPredictionMode(bool newValue);

		[RemoteMethod]
		void onEndAnimation();
		
		[RemoteMethod]
		void skipTurn(uint stackId);

		[RemoteMethod]
		void setAutoBattleState(ObjectId player, bool state);

		[RemoteMethod]
		void deadForRPvpPenalty(List<uint> ids);

	    [RemoteMethod]
	    void requestAutoBattlePing();
	}
	
	/// <summary>
	/// Codes 0x00 to 0x1F are set explicitly. NoError has no initializer, so it takes the next
	/// value, 0x20, and shifts up if a code is added before it.
	/// </summary>
	public enum BattleStartErrorCodes
	{
		/// <summary>
		/// InternalServerError is 0, so a default-initialized code reads as a server error, not as
		/// NoError.
		/// </summary>
		InternalServerError				= 0x00,
		PlayerIsOffline					= 0x01,
		PlayerIsInBattle				= 0x02,
		PlayerIsWalking					= 0x03,
		OpponentIsOffline				= 0x04,
		OpponentIsInBattle				= 0x05,
		OpponentIsWalking				= 0x06,
		OpponentCantJoinBattle			= 0x07,
		OpponentDeclinedBattle			= 0x08,
		ImCanceledMyBattleRequest		= 0x09,
		OpponentCanceledHisBattleRequest= 0x0a,
		CantCreateBattleInstance        = 0x0b,
		BattleCanNotBeRestored			= 0x0c,
		CantStartBattleWithMyself		= 0x0d,
		CantStartBattleWithEmptyPlayerArmy	= 0x0e,
		CantStartBattleWithEmptyEnemyArmy	= 0x0f,
		CantFindArmyById				= 0x10,
		CantInitBattleArenaOnServerSide	= 0x11,
		BattleInitTimeoutOnServerSide	= 0x12,
		CantAddBattleOnBattleServer		= 0x13,
		ClientsTimeoutOnBattleCreation	= 0x14,
		OneOrMorePlayerHasDisconnected	= 0x15,
		ArenaNameUndefined				= 0x16,
		InternalBattleInstanceErrorCode	= 0x17,
		TimeoutDisconnectTutorialBattle = 0x18,
		CantStartPatrolMode				= 0x19,
		PlayerLeftPvPPool				= 0x1A,
		BattleStartAborted				= 0x1B,
		DungeonArmyInfoNotFound			= 0x1C,
		DungeonArmyNotEnoughFriends		= 0x1D,
		ActiveArmyCooldown				= 0x1E,
		CantFindPveChallengeByArmyTemplateId = 0x1F,
		
		NoError,
	}
}
