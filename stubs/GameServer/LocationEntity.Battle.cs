// Stand-in for the game's servers: the battle part of the location object: the start of a battle with an army of
// the hero's node (sendMessage NODE_INTERACTION StartBattle "armySessionId:isDungeon:usePowerRune" -> onStartBattle
// with the battle's RBattleInstance, or onStartBattleFailed), the reset of a beaten army's cooldown (a purchase:
// getResetNodeArmyCooldownTradeContext) and the treatment of the creatures of the last battle (restoreCreatureRequest).
using System;
using System.Collections.Generic;
using System.Globalization;
using AI;
using Battle1;
using Logic;
using Protocol;
using SharedTypes;
using ZENRAVIA.Server.Battle;
using ZENRAVIAClient.UnityClient;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        partial void _callBattle(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            switch (methodId)
            {
                case 33:
                    result = _resetCooldownTradeContext(u32(pars, 1), u32(pars, 2));
                    done = true;
                    break;
                case 26:
                    result = encode(_treat(_struct<ArmyStoreDescription>(pars, 1)));
                    done = true;
                    break;
            }
        }

        partial void _messageBattle(MESSAGES message, ulong objectTo, string strData, int data, ref bool done)
        {
            if (message != MESSAGES.NODE_INTERACTION || data != (int)RAILocation.InteractionMode.StartBattle)
            {
                return;
            }
            done = true;
            string args = string.Format("{0}, {1}, \"{2}\", {3}", message, objectTo, strData, (RAILocation.InteractionMode)data);
            string[] f = (strData ?? string.Empty).Split(':');
            uint sessionId;
            if (!uint.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out sessionId))
            {
                sessionId = uint.MaxValue;
            }
            BattleStartErrorCodes code = BattleStartErrorCodes.NoError;
            uint nodeId = 0, armyId = uint.MaxValue;
            BattleEntity battle = null;
            lock (players.sync)
            {
                player.updateMove(DateTime.UtcNow);
                nodeId = player.nodeId;
                NodeDescription node = _map.nodes.getNodeInfo(nodeId);
                bool dungeon = f.Length > 1 && f[1] == "1";
                List<NodeArmyInfo> armies = node == null ? null : dungeon ? node.dungeonArmyInfo?.ConvertAll<NodeArmyInfo>(a => a) : node.armyInfo;
                NodeArmyInfo info = armies == null ? null : armies.Find(a => player.nodeArmy(nodeId, a.armyId).sessionId == sessionId);
                armyId = info != null ? info.armyId : uint.MaxValue;
                if (player.isMoving)
                {
                    code = BattleStartErrorCodes.PlayerIsWalking;
                }
                else if (player.battle != null)
                {
                    code = BattleStartErrorCodes.PlayerIsInBattle;
                }
                else if (info == null || world.armyTemplates.getArmy(armyId) == null)
                {
                    code = BattleStartErrorCodes.CantFindArmyById;
                }
                else if (dungeon && !player.dungeon(nodeId, armyId, world.dungeonLimit(armyId)).canStartBattle())
                {
                    code = BattleStartErrorCodes.DungeonArmyNotEnoughFriends;
                }
                else if (player.nodeArmy(nodeId, armyId).cooldownEnd > DateTime.UtcNow)
                {
                    code = BattleStartErrorCodes.ActiveArmyCooldown;
                }
                else if (player.army.TrueForAll(s => s.count == 0))
                {
                    code = BattleStartErrorCodes.CantStartBattleWithEmptyPlayerArmy;
                }
                else
                {
                    BattleClientProtocol.InitBattleData init = BattleEntity.initData(world,
                        BattleEntity.heroSide(world, players, player, SideType.LEFT),
                        BattleEntity.mobSide(world, armyId, ObjectId.getObjectIdByMobUid(nodeId), SideType.RIGHT), null);
                    battle = new BattleEntity(connection, init, player.clientId + (int)player.nodeArmySessions);
                    PlayerState p = player;
                    uint armyNode = nodeId, army = armyId;
                    battle.onFinish = r => _armyBeaten(p, armyNode, army, r, dungeon);
                }
            }
            if (battle == null)
            {
                log("sendMessage", args, "=> onStartBattleFailed(" + code + ")");
                client.onStartBattleFailed((int)code);
                return;
            }
            RBattleInstance proxy = connection.publishBattle(battle);
            log("sendMessage", args, "=> onStartBattle(battle " + battle.battleId + " against army " + armyId + " of node " + nodeId + ")");
            client.onStartBattle(proxy, false);
        }

        /// <summary>A node army that the hero beat stands again after its cooldown, as a new appearance; the win counts for the quests.</summary>
        private void _armyBeaten(PlayerState p, uint nodeId, uint armyId, BattleResult r, bool dungeon)
        {
            pveWave(p, armyId, r);
            if (r.heroBattleEndType != BattleEndType.WinHero)
            {
                return;
            }
            lock (players.sync)
            {
                NodeArmyState state = p.nodeArmy(nodeId, armyId);
                state.cooldownEnd = DateTime.UtcNow.AddSeconds(world.armyCooldownSeconds);
                state.sessionId = ++p.nodeArmySessions;
                r.armyCooldownTime = DateTime.SpecifyKind(state.cooldownEnd, DateTimeKind.Unspecified).ToBinary();
            }
            onBattleWon(nodeId, armyId);
            if (dungeon)
            {
                connection.dungeonBeaten(p, nodeId, armyId);
            }
        }

        /// <summary>
        /// getResetNodeArmyCooldownTradeContext(globalNodeId, armyId): a purchase of the mall's cooldown reset item
        /// (rpg_params armyResetCooldownItemId) that makes a beaten army of the hero's node stand at once ("" if none waits).
        /// </summary>
        private string _resetCooldownTradeContext(uint globalNodeId, uint armyId)
        {
            uint nodeId = _map.toLocalNodeId(globalNodeId);
            TradeOffer offer = null;
            PlayerState p = player;
            lock (players.sync)
            {
                NodeDescription node = _map.nodes.getNodeInfo(nodeId);
                bool waits = node != null && node.armyInfo != null && node.armyInfo.Exists(a => a.armyId == armyId)
                    && p.nodeArmy(nodeId, armyId).cooldownEnd > DateTime.UtcNow;
                offer = waits ? mallOffer((uint)world.coefficients.armyResetCooldownItemId, int.MinValue) : null;
            }
            string context = string.Empty;
            if (offer != null)
            {
                offer.what = "cooldown reset of army " + armyId + " of node " + nodeId;
                offer.apply = count => p.nodeArmy(nodeId, armyId).cooldownEnd = DateTime.MinValue;
                offer.notify = connection.sendNodeArmies;
                context = openTrade(offer);
            }
            log("getResetNodeArmyCooldownTradeContext", globalNodeId + ", " + armyId, offer != null
                ? "=> \"" + context + "\" (" + offer.price + " " + offer.currency + ")" : "=> \"\": no beaten army " + armyId + " waits on node " + nodeId);
            return context;
        }

        /// <summary>
        /// restoreCreatureRequest: creatures in treatment after the last battle come back to the army, for
        /// resurrect_cost * dieCostResurrectCoeff gold each; the answer names those restored (count 0: none).
        /// </summary>
        private ArmyStoreDescription _treat(ArmyStoreDescription wanted)
        {
            ArmyStoreDescription done = new ArmyStoreDescription(wanted.creature_id, 0);
            string why;
            lock (players.sync)
            {
                DataStructs.ArmyUnit unit = DataStructs.ArmyUnit.getDescByCreatureId(wanted.creature_id);
                long cost = unit == null ? 0 : (long)unit.resurrectCost * world.coefficients.dieCostResurrectCoeff * wanted.count;
                if (wanted.count == 0 || player.inTreatment.getCreatureCountByCreatureId(wanted.creature_id) < wanted.count)
                {
                    why = "refused: the hero has not " + wanted.count + " of creature " + wanted.creature_id + " in treatment";
                }
                else if (player.gold < cost)
                {
                    why = "refused: the treatment costs " + cost + " gold, the hero has " + player.gold;
                }
                else
                {
                    player.pay(MoneyType.Money, cost);
                    player.inTreatment.change(wanted.creature_id, -(long)wanted.count);
                    player.changeArmy(wanted.creature_id, wanted.count);
                    done.count = wanted.count;
                    why = "treated for " + cost + " gold";
                }
            }
            log("restoreCreatureRequest", wanted.creature_id + "x" + wanted.count, "=> " + done.count + ": " + why);
            if (done.count > 0)
            {
                connection.sendHeroDescription();
            }
            return done;
        }
    }
}
