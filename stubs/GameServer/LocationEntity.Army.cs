// Stand-in for the game's servers: the army part of the location object (AI.RAILocation): creature upgrades,
// resurrection, spells and runes, and the army cheats of test_ExecuteCheatCommand.
using System;
using System.Collections.Generic;
using System.Globalization;
using DataStructs;
using DataStructs.UpgradeUnit;
using Logic;
using SharedTypes;
using Units;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        partial void _callArmy(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            switch (methodId)
            {
                case 4:
                    result = encode(_setRunes(_struct<RunesData.Panels>(pars, 1), u32(pars, 2)));
                    done = true;
                    break;
                case 34:
                    result = _givePowerRune();
                    done = true;
                    break;
                case 55:
                    result = _powerRuneTradeContext();
                    done = true;
                    break;
                case 5:
                    _setHotSpell(i32(pars, 1), u32(pars, 2));
                    done = true;
                    break;
                case 30:
                    done = _armyCheat(text(pars, 1));
                    break;
                case 40:
                    _upgradeSpell(u32(pars, 1));
                    done = true;
                    break;
                case 37:
                    result = encode(_upgradeCreature(u32(pars, 1)));
                    done = true;
                    break;
                case 70:
                    result = (int)_resurrectFitLeadership();
                    done = true;
                    break;
                case 67:
                    done = _openBooster(u32(pars, 1));
                    break;
                case 66:
                    result = _upgradeTradeContext(u32(pars, 1));
                    done = true;
                    break;
            }
        }

        /// <summary>setScrollOnHotSpellsPanel: a scroll of the hero's spellbook in a quick slot (HeroDescription.setHotSpell's rule).</summary>
        private void _setHotSpell(int position, uint scrollItemId)
        {
            string outcome;
            lock (players.sync)
            {
                HeroDescription hero = player.toHeroDescription(world);
                if (scrollItemId != uint.MaxValue && hero.spellbook.findScroll(scrollItemId) == null)
                {
                    outcome = "refused: the spellbook has no scroll " + scrollItemId;
                }
                else if (position < 0 || !hero.setHotSpell(scrollItemId, (uint)position))
                {
                    outcome = "refused: the hero has " + hero.hotSpellsSlots + " slots";
                }
                else
                {
                    player.hotSpells = new List<uint>(hero.hotSpells.scrolls);
                    outcome = "slots [" + string.Join(",", player.hotSpells) + "]";
                }
            }
            log("setScrollOnHotSpellsPanel", position + ", " + scrollItemId, "=> " + outcome);
        }

        /// <summary>
        /// upgradeSpellRequest: the next upgrade of a spell of the hero's scrolls when UpgradeSpellDataList.isCanNextUpgrade
        /// allows it (the level's gold and hero level); the price is taken. Answered with upgradeSpellAnswer (1: done).
        /// </summary>
        private void _upgradeSpell(uint abilityId)
        {
            string outcome;
            uint level;
            bool ok = false;
            lock (players.sync)
            {
                HeroDescription hero = player.toHeroDescription(world);
                UpgradeSpellDataList.Data next = new UpgradeSpellDataList.Data();
                level = player.spellUpgrades.getCurrUpgradeLevel(abilityId);
                if (!hero.spellbook.scrolls.Exists(s => world.scrollSpell(s.itemId) == abilityId))
                {
                    outcome = "refused: no scroll of the spellbook casts spell " + abilityId;
                }
                else if (!UpgradeSpellDataList.isCanNextUpgrade(hero, abilityId, true, next))
                {
                    outcome = "refused: no upgrade of spell " + abilityId + " after level " + level + " for " + hero.money + " gold at level " + hero.level;
                }
                else
                {
                    player.gold -= next.updateAvailable.cost;
                    level = next.updateAvailableLevel;
                    UpgradeSpellData data = UpgradeSpellData.findUpgradeByAbilityId(player.spellUpgrades.listUpgrade, abilityId);
                    if (data == null)
                    {
                        player.spellUpgrades.listUpgrade.Add(new UpgradeSpellData { abilityId = abilityId, level = level });
                    }
                    else
                    {
                        data.level = level;
                    }
                    ok = true;
                    outcome = "level " + level + " for " + next.updateAvailable.cost + " gold";
                }
            }
            log("upgradeSpellRequest", abilityId.ToString(), "=> " + outcome);
            client.upgradeSpellAnswer(ok ? 1 : 0, abilityId, level);
            connection.sendHeroDescription();
        }

        /// <summary>
        /// resurrectCreaturesFitCurrentLeadership: the graveyard's creatures of the army's stacks, as many as fit the
        /// stacks (ResurrectHelper.calculateFitCurrentLeadershipCost), go back into them for their resurrect cost in gold.
        /// </summary>
        private Protocol.ResurrectCreaturesFitCurrentLeadership _resurrectFitLeadership()
        {
            Protocol.ResurrectCreaturesFitCurrentLeadership result;
            string outcome;
            lock (players.sync)
            {
                HeroDescription hero = player.toHeroDescription(world);
                hero.impacts.calcImpacts(hero);
                List<ArmyStoreDescription> creatures;
                uint cost;
                if (!ResurrectHelper.calculateFitCurrentLeadershipCost(hero, out creatures, out cost))
                {
                    result = Protocol.ResurrectCreaturesFitCurrentLeadership.RES_UNSPECIFIED_ERROR;
                    outcome = "nothing of the army's creatures to resurrect";
                }
                else if (cost > player.gold)
                {
                    result = Protocol.ResurrectCreaturesFitCurrentLeadership.RES_INSUFFICIENT_FUNDS;
                    outcome = "it costs " + cost + " gold, the hero has " + player.gold;
                }
                else
                {
                    player.gold -= cost;
                    foreach (ArmyStoreDescription c in creatures)
                    {
                        player.graveyard.change(c.creature_id, -(long)c.count);
                        player.army.Find(s => s.creature_id == c.creature_id).count += c.count;
                    }
                    player.graveyard.reserve.RemoveAll(c => c.count == 0);
                    result = Protocol.ResurrectCreaturesFitCurrentLeadership.RES_OK;
                    outcome = creatures.Count + " stacks filled for " + cost + " gold";
                }
            }
            log("resurrectCreaturesFitCurrentLeadership", string.Empty, "=> " + result + ": " + outcome);
            connection.sendHeroDescription();
            return result;
        }

        /// <summary>
        /// useInventoryItem of a booster item: the item leaves the bag and three of its creatures (drawn at random,
        /// without repeating while there are others) join the hero (PlayerState.giveCreatures); the client shows them (MESSAGE_TYPE_BOOSTER_OPENED
        /// with BoosterOpenedResult). False for the other items.
        /// </summary>
        private bool _openBooster(uint itemId)
        {
            List<StackDescription> candidates;
            if (!world.boosters.TryGetValue(itemId, out candidates))
            {
                return false;
            }
            BoosterOpenedResult opened = null;
            lock (players.sync)
            {
                if (candidates.Count > 0 && player.takeItem(itemId, 1))
                {
                    List<StackDescription> left = new List<StackDescription>(candidates);
                    StackDescription[] drawn = new StackDescription[3];
                    for (int i = 0; i < drawn.Length; ++i)
                    {
                        if (left.Count == 0)
                        {
                            left.AddRange(candidates);
                        }
                        drawn[i] = left[_chance.Next(left.Count)];
                        left.Remove(drawn[i]);
                        player.giveCreatures(drawn[i].creature_id, drawn[i].count);
                    }
                    opened = new BoosterOpenedResult();
                    opened.boosterItemId = itemId;
                    opened.creature1 = drawn[0].creature_id;
                    opened.count1 = (int)drawn[0].count;
                    opened.creature2 = drawn[1].creature_id;
                    opened.count2 = (int)drawn[1].count;
                    opened.creature3 = drawn[2].creature_id;
                    opened.count3 = (int)drawn[2].count;
                    opened.activatedFromInventary = true;
                    opened.fullBoosterRest = player.inventory.countItems(itemId);
                }
            }
            if (opened == null)
            {
                log("useInventoryItem", itemId.ToString(), "=> refused: the bag has no booster " + itemId);
                return true;
            }
            log("useInventoryItem", itemId.ToString(), string.Format("=> booster opened: {0}x{1}, {2}x{3}, {4}x{5} given, {6} more",
                opened.creature1, opened.count1, opened.creature2, opened.count2, opened.creature3, opened.count3, opened.fullBoosterRest));
            connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BOOSTER_OPENED, opened, false);
            connection.sendHeroDescription();
            return true;
        }

        /// <summary>
        /// changeActiveRuneRequest: the runes in the slots (PlayerState.setRunes); the answer is the request id, with
        /// the high bit when taken (the client rolls the slots back without it).
        /// </summary>
        private uint _setRunes(RunesData.Panels panels, uint requestId)
        {
            string refusal;
            lock (players.sync)
            {
                refusal = player.setRunes(world, panels);
            }
            log("changeActiveRuneRequest", _runesText(panels) + ", " + requestId, refusal == null ? "=> taken" : "=> refused: " + refusal);
            connection.sendHeroDescription();
            return refusal == null ? 0x80000000u | requestId : requestId;
        }

        private static string _runesText(RunesData.Panels panels)
        {
            List<string> parts = new List<string>();
            foreach (RunesData.Item r in panels.attackPanel)
            {
                parts.Add("attack " + r.id + "x" + r.count);
            }
            foreach (RunesData.Item r in panels.castlePanel)
            {
                parts.Add("castle " + r.id + "x" + r.count);
            }
            return "[" + string.Join(",", parts) + "]";
        }

        /// <summary>givePowerRuneFirstTime: the first power rune (power_rune of rpg_params) is free, once; true when given.</summary>
        private bool _givePowerRune()
        {
            bool given;
            lock (players.sync)
            {
                given = !player.powerRuneGiven && world.coefficients.powerRune_itemId != 0;
                if (given)
                {
                    player.powerRuneGiven = true;
                    player.powerRune = world.coefficients.powerRune_itemId;
                }
            }
            log("givePowerRuneFirstTime", string.Empty, given ? "=> true: the power rune is active" : "=> false: given before");
            if (given)
            {
                connection.sendHeroDescription();
            }
            return given;
        }

        /// <summary>getBuyPowerRuneTradeContext: the power rune bought in the mall becomes the active one for the next battle.</summary>
        private string _powerRuneTradeContext()
        {
            uint itemId = world.coefficients.powerRune_itemId;
            TradeOffer offer = mallOffer(itemId, int.MinValue);
            PlayerState p = player;
            string context = string.Empty;
            if (offer != null)
            {
                offer.what = "the power rune " + itemId + " made active";
                offer.apply = count => p.powerRune = itemId;
                context = openTrade(offer);
            }
            log("getBuyPowerRuneTradeContext", string.Empty, offer != null ? "=> \"" + context + "\" (" + offer.price + " " + offer.currency + ")"
                : "=> \"\": the mall doesn't sell it");
            return context;
        }

        private static readonly Random _chance = new Random();

        /// <summary>
        /// upgradeCreatureRequest: the captain's training of a creature type the hero has, by the upgrade table of
        /// rpg_params (UpgradeUnitManager.verifyEnoughUpgRes, as the client checks it): the gold and the books of
        /// tactics it uses are taken, and it succeeds with the chance that the books give.
        /// </summary>
        private UpgradeCreatureResult _upgradeCreature(uint creatureId)
        {
            string outcome;
            UpgradeCreatureResult result;
            lock (players.sync)
            {
                ArmyUnit unit = ArmyUnit.getDescByCreatureId(creatureId);
                uint level = player.creatureUpgrades.getCreatureUpgradeLevel(creatureId);
                result = new UpgradeCreatureResult(creatureId, level, false);
                ulong haveBooks, needBooks, haveMoney, needMoney;
                int chance;
                if (unit == null || !player.hasCreatureType(creatureId))
                {
                    outcome = "refused: the hero has no creature " + creatureId;
                }
                else if (!UpgradeUnitManager.verifyEnoughUpgRes(creatureId, (int)level, unit.tier, player.toHeroDescription(world),
                    out haveBooks, out needBooks, out chance, out haveMoney, out needMoney))
                {
                    outcome = "refused: level " + (level + 1) + " needs " + needMoney + " gold (the hero has " + haveMoney + ") and "
                        + needBooks + " books of tactics (he has " + haveBooks + ")";
                }
                else
                {
                    player.gold -= (long)needMoney;
                    player.takeItem(world.coefficients.tacticBookItemId, Math.Min(haveBooks, needBooks));
                    result.isOk = _chance.Next(100) < chance;
                    if (result.isOk)
                    {
                        player.creatureUpgrades.setCreatureUpgradeLevel(creatureId, level + 1);
                        result.newUpgradeLevel = (int)level + 1;
                    }
                    outcome = (result.isOk ? "level " + (level + 1) : "failed") + " (chance " + chance + "%), " + needMoney + " gold and "
                        + Math.Min(haveBooks, needBooks) + " books taken";
                }
            }
            log("upgradeCreatureRequest", creatureId.ToString(), "=> " + outcome);
            connection.sendHeroDescription();
            return result;
        }

        /// <summary>
        /// getUnitUpgradeTradeContext: the general's training, the next upgrade level bought as the feature of that
        /// level of the tier's upgrade item (upgradeCreatureItemId_TierN) in the mall; "" when there is none to buy.
        /// </summary>
        private string _upgradeTradeContext(uint creatureId)
        {
            ArmyUnit unit = ArmyUnit.getDescByCreatureId(creatureId);
            PlayerState p = player;
            uint level;
            bool can;
            lock (players.sync)
            {
                level = p.creatureUpgrades.getCreatureUpgradeLevel(creatureId);
                can = unit != null && p.hasCreatureType(creatureId) && UpgradeUnitManager.isFoundNextUpgrade((int)level, creatureId);
            }
            BaseCoefficients c = world.coefficients;
            TradeOffer offer = can ? mallOffer(unit.tier == UnitTir.T1 ? c.upgradeCreatureItemId_Tier1 : unit.tier == UnitTir.T2
                ? c.upgradeCreatureItemId_Tier2 : c.upgradeCreatureItemId_Tier3, (int)level + 1) : null;
            string context = string.Empty;
            if (offer != null)
            {
                offer.what = "creature " + creatureId + " upgraded to level " + (level + 1);
                offer.apply = count =>
                {
                    if (p.creatureUpgrades.getCreatureUpgradeLevel(creatureId) == level)
                    {
                        p.creatureUpgrades.setCreatureUpgradeLevel(creatureId, level + 1);
                    }
                };
                context = openTrade(offer);
            }
            log("getUnitUpgradeTradeContext", creatureId.ToString(), offer != null ? "=> \"" + context + "\" (level " + (level + 1)
                + " for " + offer.price + " " + offer.currency + ")" : "=> \"\": no upgrade to buy");
            return context;
        }

        /// <summary>
        /// "creature UID N": N more creatures in the reserve; "kill UID N": N creatures of the army (or else the reserve)
        /// fall, into the graveyard, as in a lost battle. False for the other cheats.
        /// </summary>
        private bool _armyCheat(string command)
        {
            string[] w = (command ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            uint uid, count;
            if (w.Length != 3 || (w[0] != "creature" && w[0] != "kill")
                || !uint.TryParse(w[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out uid)
                || !uint.TryParse(w[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out count))
            {
                return false;
            }
            string outcome;
            lock (players.sync)
            {
                if (ArmyUnit.getDescByCreatureId(uid) == null)
                {
                    outcome = "no creature " + uid;
                }
                else if (w[0] == "creature")
                {
                    player.reserve.change(uid, count);
                    outcome = count + " of creature " + uid + " put in the reserve";
                }
                else
                {
                    uint fallen = player.kill(uid, count);
                    outcome = fallen + " of creature " + uid + " fell into the graveyard";
                }
            }
            log("test_ExecuteCheatCommand", "\"" + command + "\"", "=> " + outcome);
            connection.sendHeroDescription();
            return true;
        }
    }
}
