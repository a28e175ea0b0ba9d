/*
 * Sorts a player's active rune items into three lists of RuneAction, one per activation time
 * (before battle, after a kill, after battle), and forwards battle events to them. init picks the
 * rune panel by battle kind and may then append the PvE power rune. It must run before the on*
 * handlers, which do nothing while a list is null. Before-battle runes add stat bonuses to one
 * Buffs accumulator, and that accumulator is then applied to each living stack the player owns.
 * synchro overwrites activation flags from a world snapshot and clears all lists when the snapshot
 * has no runes for this player.
 */
using System;
using System.Collections.Generic;
using RPG;
using BattleLogic1;
using Common.Logger;
using Units;
using SharedTypes;
using Protocol;
using Loot;
using Runes;

namespace BattleLogic1
{
    public class RunesInBattle
    {
        /// <summary>
        /// Sums bonuses per parameter, so several runes that buff the same parameter reach a stack
        /// through one combined incParamBaseVal call. Example: add(Attack, 5, 10) then add(Attack,
        /// 3, 0) leaves a single Attack entry holding 8 and 10.
        /// </summary>
        public class Buffs
        {
            public class PrmAffected
            {
                public RpgParams rpgParams;
                public int absValSum;
                public int relValSum;

                public PrmAffected(RpgParams rpgParams, int absVal, int relVal)
                {
                    this.rpgParams = rpgParams;
                    this.absValSum = absVal;
                    this.relValSum = relVal;
                }
            }

            private List<PrmAffected> _list;

            public Buffs()
            {
                _list = new List<PrmAffected>(13);
            }

            public void add(RpgParams rpgParams, int absVal, int relVal)
            {
                // Linear search by parameter keeps at most one entry per RpgParams value, which is
                // what makes the summing work.
                var got = _list.Find((d)=>{return rpgParams == d.rpgParams;});

                if (got == null)
                    _list.Add(new PrmAffected(rpgParams, absVal, relVal));
                else
                {
                    got.absValSum += absVal;
                    got.relValSum += relVal;
                }
            }

            /// <summary>
            /// For MaxHealth, current health is set to the value incParamBaseVal returns, so
            /// changing the stat alone does not change current health.
            /// </summary>
            public void apply(UnitStackBase us)
            {
                _list.ForEach((d) =>
                {
                    int tmp = us.incParamBaseVal(d.rpgParams, d.absValSum, d.relValSum);

                    if (d.rpgParams == RpgParams.MaxHealth)
                        us._internalSetCurrHealth((UInt32)tmp);
                });
            }
        }

        /// <summary>
        /// All three lists stay null until a matching rune is found. The handlers and
        /// enumActiveRunes treat null the same as empty.
        /// </summary>
        private List<RuneAction> _afterBattleActions;
        private List<RuneAction> _beforeBattleActions;
        private List<RuneAction> _afterKillActions;

        private static readonly Logger _log = Logger.get(typeof(RunesInBattle));

        public ArmyOwnerPlayer player { get; private set; }

        public RunesInBattle(ArmyOwnerPlayer player)
        {
            this.player = player;
        }

        /// <summary>
        /// _initList appends to lists that already exist instead of replacing them, so a second
        /// init call adds the same actions again. The power rune is added after the panel runes and
        /// ends up last in each list.
        /// </summary>
        public void init(RunesData.Panels activeRunes)
        {
            _initList(ref _afterBattleActions, Rune.TimeOfActivation.AfterBattle, activeRunes);
            _initList(ref _beforeBattleActions, Rune.TimeOfActivation.BeforeBattle, activeRunes);
            _initList(ref _afterKillActions, Rune.TimeOfActivation.AfterKill, activeRunes);
            _initPowerRune();
        }

        public void onAfterBattle(BattleResult battleResult)
        {
            if (_afterBattleActions != null && _afterBattleActions.Count > 0)
            {
                // An action may change battleResult in place (resurrected counts, win warpoints).
                // Actions that are already activated are skipped here and also inside the action
                // itself.
                _afterBattleActions.ForEach((a) => { if (!a.alreadyActivate) a.tryActivateAfterBattle(battleResult); });
            }
        }

        public void onBeforeBattle()
        {
            if (_beforeBattleActions != null && _beforeBattleActions.Count > 0)
            {
                // One accumulator collects the bonuses of all before-battle runes, so each stack
                // receives the combined bonus once instead of once per rune.
                var buffs = new Buffs();

                _beforeBattleActions.ForEach((a) =>
                {
                    if (!a.alreadyActivate) a.activateBeforeBattle(buffs);
                });
                ObjectId oid = player.objectId;
                // Only living stacks owned by this player receive the bonuses. The owner id is
                // copied into a local before the enumeration.
                player.bl.stackContainer.enumStacks((us) => { return !us.isDead && oid == us.owner; }, (us) => { buffs.apply(us); }, false);
            }
        }

        public void onAfterKill(UnitStackBase killer, UnitStackBase dead)
        {
            if (_afterKillActions != null && _afterKillActions.Count > 0)
            {
                // Every kill in the battle is forwarded. Each action checks for itself whether the
                // dead stack belongs to this player.
                _afterKillActions.ForEach((a) =>
                {
                    if (!a.alreadyActivate)
                        a.tryActivateAfterKill(killer, dead);
                });
            }
        }

        /// <summary>
        /// Visits before-battle, then after-kill, then after-battle actions. A null callback does
        /// nothing.
        /// </summary>
        public void enumActiveRunes(System.Action<RuneAction> act)
        {
            if (act != null)
            {
                if (_beforeBattleActions != null)
                    _enumList(_beforeBattleActions, act);

                if (_afterKillActions != null)
                    _enumList(_afterKillActions, act);

                if (_afterBattleActions != null)
                    _enumList(_afterBattleActions, act);
            }
        }

        private void _enumList(List<RuneAction> list, System.Action<RuneAction> act)
        {
            list.ForEach((ra) => { act(ra); });
        }

        private void _initPowerRune()
        {
            // The power rune applies only in PvE with usePowerRunePve set and a powerRuneItemId
            // present. A value of uint.MaxValue means no rune is set.
            if(player.bl.isPve && player.bl.usePowerRunePve && player.battleHeroDesc.runesData.powerRuneItemId != null)
            {
                uint tmp = player.battleHeroDesc.runesData.powerRuneItemId.data;

                if (tmp != uint.MaxValue)
                {
                    // Wrapped as an item with count 1 because _getInstanceRuneAction skips items
                    // whose count is 0. This list overload bypasses the panel choice made in the
                    // other overload.
                    var pRune = new RunesData.Item(tmp, 1);
                    var panels = new List<RunesData.Item>(1){pRune};

                    _initList(ref _afterBattleActions, Rune.TimeOfActivation.AfterBattle, panels);
                    _initList(ref _afterKillActions, Rune.TimeOfActivation.AfterKill, panels);
                    _initList(ref _beforeBattleActions, Rune.TimeOfActivation.BeforeBattle, panels);
                }
            }
        }

        private void _initList(ref List<RuneAction> list, Rune.TimeOfActivation timeOfActivation, RunesData.Panels activeRunes)
        {
            if (activeRunes != null)
            {
                // Async PvP uses the castle panel for a fake player and the attack panel
                // otherwise. Rated PvP uses the attack panel. Any other battle kind takes no panel
                // runes, so in PvE only the power rune can add actions.
                if (player.bl.isAsyncPvp)
                {
                    if (player.isFakePlayer)
                        _initList(ref list, timeOfActivation, activeRunes.castlePanel);
                    else
                        _initList(ref list, timeOfActivation, activeRunes.attackPanel);
                }
                else if(player.bl.isRatedPvp)
                    _initList(ref list, timeOfActivation, activeRunes.attackPanel);
            }
        }

        private void _initList(ref List<RuneAction> list, Rune.TimeOfActivation timeOfActivation, List<RunesData.Item> runes)
        {
            if (runes != null && runes.Count > 0)
            {
                List<RuneAction> tmpList = null;

                // Every item is looked up once for each activation time, and only a rune whose own
                // timeOfActivation matches is kept. Across the three init calls, each rune
                // therefore lands in exactly one list.
                runes.ForEach((it) => 
                { 
                    var ra = _getInstanceRuneAction(it, timeOfActivation);
                    if (ra != null)
                    {
                        if (tmpList == null)
                            tmpList = new List<RuneAction>();

                        tmpList.Add(ra);
                    }
                });

                // If no item matched, the list is left unchanged, so a null list stays null rather
                // than becoming empty.
                if (list == null)
                    list = tmpList;
                else if (tmpList != null)
                    list.AddRange(tmpList);
            }
        }

        private RuneAction _getInstanceRuneAction(RunesData.Item it, Rune.TimeOfActivation timeOfActivation)
        {
            RuneAction ra = null;

            // Items with count 0 or id uint.MaxValue are skipped without logging. A missing item
            // description or rune is logged and yields null.
            if (it != null && it.count > 0 && it.id != uint.MaxValue)
            {
                var itemDesc = BattleLogic.getItemConstructor().getBaseItemDesc(it.id);

                if (itemDesc == null)
                {
                    _log.Error("RunesInBattle._getInstanceRuneAction(): Can't find item description by id={0}, heroId={1}", it.id, player.objectId);
                    return null;
                }

                // The item description's value field is the rune id passed to RuneManager.
                var rune = RuneManager.instance.getRuneInstance(itemDesc.value);

                if (rune == null)
                {
                    _log.Error("RunesInBattle._getInstanceRuneAction(): Can't get rune by id={0}, itemId={1}", itemDesc.value, it.id);
                    return null;
                }

                // A mismatched activation time returns null quietly; this is the expected case for
                // two of the three calls.
                if (timeOfActivation == rune.timeOfActivation)
                {
                    ra = RuneAction.create(rune, this, itemDesc);

                    if (ra == null)
                        _log.ErrorA("RunesInBattle._getInstanceRuneAction(): Can't create RuneAction");
                }
            }

            return ra;
        }

        public void synchro(BattleClientProtocol.WorldSnapshot worldSnapshot)
        {
            // The snapshot lists rune state per player; this player's entry is found by object id.
            var inf = worldSnapshot.listRunes.Find((pri) => { return player.objectId == pri.playerObjectId; });

            if (inf == null)
            {
                _log.Error("RunesInBattle.synchro(): Can't find player (objectId={0}) in synchroData", player.objectId);
                // With no entry, or an empty rune list, all actions are dropped, so later
                // before-battle, kill and after-battle events do nothing for this player.
                _resetAllLists();
                return;
            }

            if (inf.listRunes == null || inf.listRunes.Count == 0)
            {
                _resetAllLists();
                return;
            }

            enumActiveRunes((ra) =>
            {
                // Snapshot entries are matched by item uid, and the rune id is checked as well. A
                // missing or mismatched entry only skips that one action; the others are still
                // synchronized.
                var tmp = inf.listRunes.Find((i) => {return ra.itemDesc.uid == i.itemId;});
                if (tmp == null)
                {
                    _log.Error("RunesInBattle.synchro(): Can't get runeInfo");
                    return;
                }

                if (tmp.runeId != ra.rune.uid)
                {
                    _log.Error("RunesInBattle.synchro(): runeId not equal itemId");
                    return;
                }

                ra.synchroActivateFlag(tmp.alreadyActivate);
            });
        }

        private void _resetAllLists()
        {
            _beforeBattleActions = null;
            _afterKillActions = null;
            _afterBattleActions = null;
        }
    }
}
