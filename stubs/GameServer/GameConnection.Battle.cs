// Stand-in for the game's servers: the battle part of a game connection: the armies that stand on the nodes of the
// map (onSetNodeArmies, each with its appearance id and cooldown), sent when the client enters its location; a battle
// given to the client (RBattleInstance); its end: the hero's result (losses to the graveyard and to treatment,
// experience and levels by the exp table, gold, loot) and the way back to the map.
using System;
using System.Collections.Generic;
using System.Linq;
using Logic;
using SharedTypes;
using ZENRAVIA.Server.Battle;

namespace GameServer
{
    public sealed partial class GameConnection
    {
        partial void _enterBattle()
        {
            lock (_server.players.sync)
            {
                // a battle of a connection that closed is dropped (the stand-in restores no battle)
                if (player.battle != null && player.battle.owner != this)
                {
                    log("battle {0} of an earlier connection dropped", player.battle.battleId);
                    player.battle = null;
                }
            }
            sendNodeArmies();
        }

        /// <summary>onSetNodeArmies: every army of the nodes of the hero's map (data/locations: node armies).</summary>
        public void sendNodeArmies()
        {
            List<NodeArmyDescription> armies = new List<NodeArmyDescription>(), dungeons = new List<NodeArmyDescription>();
            List<string> text = new List<string>();
            LocationMap map;
            lock (_server.players.sync)
            {
                map = world.getMap(player.locationId) ?? world.startLocation;
                foreach (NodeDescription node in map.nodes.Nodes.Values)
                {
                    List<NodeArmyInfo> all = new List<NodeArmyInfo>(node.armyInfo ?? new List<NodeArmyInfo>());
                    all.AddRange(node.dungeonArmyInfo ?? new List<NodeDungeonArmyInfo>());
                    foreach (NodeArmyInfo info in all)
                    {
                        if (info is NodeDungeonArmyInfo)
                        {
                            player.dungeon(node.uid, info.armyId, world.dungeonLimit(info.armyId));
                        }
                        NodeArmyDescription d = nodeArmyDescription(map, node.uid, info.armyId);
                        if (d != null)
                        {
                            (info is NodeDungeonArmyInfo ? dungeons : armies).Add(d);
                            text.Add(node.uid + ":" + info.armyId + "#" + d.army.armySessionId
                                + (d.cooldownTime != 0 ? " cooldown" : string.Empty));
                        }
                    }
                }
            }
            log("-> onSetNodeArmies({0}, [{1}], {2} dungeon)", map.locationId, string.Join(", ", text), dungeons.Count);
            client.onSetNodeArmies((uint)map.locationId, armies, dungeons);
        }

        /// <summary>The army of a node as the hero sees it (under the players' lock); null for an unknown template.</summary>
        public NodeArmyDescription nodeArmyDescription(LocationMap map, uint nodeId, uint armyId)
        {
            NodeArmyState state = player.nodeArmy(nodeId, armyId);
            ArmyDescription army = world.armyOfTemplate(armyId, state.sessionId);
            if (army == null)
            {
                return null;
            }
            NodeArmyDescription d = new NodeArmyDescription();
            d.nodeId = nodeId;
            d.army = army;
            d.cooldownPeriod = world.armyCooldownSeconds;
            d.pveChallengeId = world.pveChallengeOfArmy(armyId)?._id ?? 0;
            if (state.cooldownEnd > DateTime.UtcNow)
            {
                d.cooldownTime = DateTime.SpecifyKind(state.cooldownEnd, DateTimeKind.Unspecified).ToBinary();
            }
            return d;
        }

        /// <summary>Registers a battle of this connection and gives its proxy (for onStartBattle).</summary>
        public RBattleInstance publishBattle(BattleEntity battle)
        {
            lock (_server.players.sync)
            {
                player.battle = battle;
                player.inTreatment.reserve.Clear();
            }
            return _publish<RBattleInstance>(battle);
        }

        /// <summary>
        /// The end of a battle: the hero's state takes the result (and the result the hero's share of it), send tells
        /// the client, then the hero's new description and the way back to the map (enterToLocation).
        /// </summary>
        public void endBattle(BattleEntity battle, BattleResult result, Action send)
        {
            LevelUpData levelUp = null;
            lock (_server.players.sync)
            {
                player.battle = null;
                if (result != null)
                {
                    levelUp = _takeResult(battle, result);
                }
            }
            if (result != null && battle.onFinish != null)
            {
                battle.onFinish(result);
            }
            send();
            _location.sendLevelUp(levelUp);
            sendHeroDescription();
            log("-> enterToLocation({0}, {1}): back from the battle", _rLocation.entityId, player.locationId);
            client.enterToLocation(_rLocation, player.locationId);
            sendNodeArmies();
        }

        /// <summary>
        /// The hero's losses (a share of the killed by dieChance of their tier, at most dieMaxCountLeadershipPercent of
        /// the army's leadership, is in treatment: lost unless bought back now; the others go to the graveyard) and,
        /// after a win, experience and gold for the killed enemies (BattleReward) and one entry of the enemy army's loot.
        /// </summary>
        private LevelUpData _takeResult(BattleEntity battle, BattleResult r)
        {
            PlayerState p = player;
            BaseCoefficients bc = world.coefficients;
            r.playerLvlBeforeBattle = p.level;
            BattleResult.ArmyState mine, enemy = r.armiesState.Find(s => s.ownerId.value != p.heroId);
            r.getArmyState(battle.heroId, out mine);
            double lostLeadership = 0, maxLost = world.leadershipOf(p.army) * bc.dieMaxCountLeadershipPercent / 100.0;
            foreach (BattleResult.ArmyState.CreatureDesc c in mine.creatures)
            {
                uint leadership = StackDescription.getCreatureLeadershipCost(c.creatureId);
                uint lost = Math.Min(c.deadCountForServer, (uint)Math.Ceiling(c.deadCountForServer * bc.getDieChance(c.tier) / 100.0));
                lost = Math.Min(lost, (uint)Math.Max(0, (maxLost - lostLeadership) / Math.Max(1u, leadership)));
                lostLeadership += lost * leadership;
                c.lostCount = lost;
                p.changeArmy(c.creatureId, -(long)c.deadCountForServer);
                if (c.deadCountForServer > lost)
                {
                    p.graveyard.change(c.creatureId, c.deadCountForServer - lost);
                }
                if (lost > 0)
                {
                    p.inTreatment.change(c.creatureId, lost);
                }
            }
            if (r.heroBattleEndType != BattleEndType.WinHero || enemy == null)
            {
                return null;
            }
            double killed = BattleEntity.killedLeadership(enemy);
            BattleHeroDescription loser = new BattleHeroDescription();
            loser.level = enemy.level;
            r.addExp = (int)BattleReward.Experience.forWinner(battle.bl.armyOwnerContainer.getPlayer(battle.heroId).battleHeroDesc, loser, killed, battle.init.battleMode != Battle1.BattleMode.Pve, false);
            r.goldReward.baseGold = BattleReward.Gold.forKilled(killed);
            LevelUpData levelUp = p.setExp(p.exp + (uint)r.addExp, world);
            p.gold += r.goldReward.total;
            BattleClientProtocol.Mob mob = battle.init.mobs.Find(m => m.objectId.value == enemy.ownerId.value);
            LootTableSimple loot;
            if (mob != null && world.armyLoot.TryGetValue(mob.armyTemplateId, out loot) && loot.chances.Count > 0)
            {
                int roll = new Random((int)battle.battleId).Next(loot.chances.Sum(c => c.chance));
                LootTableItemsSimple drop = loot.chances.First(c => (roll -= c.chance) < 0);
                r.addItems = new List<InventoryItemDescription>();
                foreach (LootTableRecSimple item in drop.items)
                {
                    p.giveItem(item.id, (ulong)item.maxCount);
                    r.addItems.Add(new InventoryItemDescription(item.id, (ulong)item.maxCount));
                }
            }
            return levelUp;
        }
    }
}
