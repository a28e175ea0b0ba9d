/*
 * Decides whether a stack may use an ability on a target, and which stacks the ability then hits.
 * canCast checks the caster, the cooldown and dead targets, then applies the side rule of
 * isTargetSideOk and the reach test of isInRange. If the caller passes a list, canCast clears it
 * and has collectTargets fill it. collectTargets always puts the chosen target first and then adds
 * stacks by the ability's area type: a radius around the target, the side cells of a cone, or a
 * chain of jumps. A direct call to collectTargets appends to whatever the list already holds.
 */
using System;
using System.Collections.Generic;
using Battle1;
using Battle1.BattleMap;
using BattleLogic1;
using Units;

namespace RPG
{
    // The rules of using an ability of a stack on a target, and the stacks it touches.
    public static class AbilityCasting
    {
        /// <summary>
        /// A caster aimed at itself passes Ally and All as well as SelfOnly, because the side
        /// comparison uses realSide.
        /// </summary>
        public static bool isTargetSideOk(AbilityBase ab, UnitStackBase source, UnitStackBase target)
        {
            switch (ab.availableAffectedTarget)
            {
                case AvailableTarget.Enemy:     return target.realSide != source.realSide;
                case AvailableTarget.Ally:      return target.realSide == source.realSide;
                case AvailableTarget.SelfOnly:  return target == source;
                case AvailableTarget.All:       return true;
            }
            // Any AvailableTarget value not listed above is refused.
            return false;
        }

        // Whether source can reach target with the ability: a moved attack needs a free cell beside the target
        // within the stack's move and one cell more, as the arena draws an attack's path (or the target beside it),
        // other abilities their range (0 = whole arena).
        public static bool isInRange(AbilityBase ab, UnitStackBase source, UnitStackBase target, BattleLogic bl, bool alreadyMoved)
        {
            // A stack without a cell is never in range. This is checked before the self case, so
            // even a cast on itself needs a cell.
            if (source.cell == null || target.cell == null)
            {
                return false;
            }
            if (source == target)
            {
                return true;
            }

            ArenaBoardBase board = bl.arenaBoardBase;
            if (ab.movedAttack)
            {
                // A target already beside the caster needs no walk, so this holds even after the
                // stack has moved.
                if (source.cell.isNeighbor(target.cell.id))
                {
                    return true;
                }
                if (alreadyMoved)
                {
                    return false;
                }
                // Example: maxDist 3 gives findPath a limit of 4 to reach any free neighbour cell
                // of the target. Null or busy neighbours are skipped.
                int maxDist = (int)source.maxDist + 1;
                foreach (CellBase n in target.cell.neighbors)
                {
                    if (n != null && board.isFree(n) && board.findPath(source.cell.id, n.id, maxDist) != null)
                    {
                        return true;
                    }
                }
                return false;
            }

            if (ab.maxRange == 0)
            {
                return true;
            }
            // The comparison is inclusive: maxRange 2 reaches a target exactly 2 cells away.
            return board.getDistance(source.cell, target.cell) <= ab.maxRange;
        }

        // Fills targets with the stacks the ability touches when used on target; false when it can't be used.
        public static bool canCast(this AbilityBase ab, UnitStackBase source, UnitStackBase target, BattleLogic bl, LinkedList<TargetData> targets, bool alreadyMoved)
        {
            // A null argument or a dead caster stops here, before the cooldown is read.
            if (ab == null || source == null || target == null || bl == null || source.isDead)
            {
                return false;
            }
            if (!ab.isActive || source.getCooldown(ab.id) > 0)
            {
                return false;
            }
            // A healing ability on a dead target counts as raising it. Every other ability needs a
            // live target.
            bool raises = ab.classAbility == ClassAbility.Healing && target.isDead;
            if (target.isDead && !raises)
            {
                return false;
            }
            if (!isTargetSideOk(ab, source, target) || !isInRange(ab, source, target, bl, alreadyMoved))
            {
                return false;
            }

            // targets may be null when the caller only asks whether the cast is possible.
            // Otherwise it is cleared so a reused list holds only this cast.
            if (targets != null)
            {
                targets.Clear();
                collectTargets(ab, source, target, bl, targets);
            }
            return true;
        }

        public static void collectTargets(AbilityBase ab, UnitStackBase source, UnitStackBase target, BattleLogic bl, LinkedList<TargetData> targets)
        {
            // The primary target always comes first, with factor 1 and the flag true. All area
            // stacks added below get false.
            targets.AddLast(new TargetData(target, 1.0f, true));
            ArenaBoardBase board = bl.arenaBoardBase;

            switch (ab.areaType)
            {
                case DistribTargetType.FixedRarius:
                case DistribTargetType.DynamicRadius:
                {
                    List<float> coeffs = null;
                    // DynamicRadius takes its radius from the length of the coefficient list that
                    // areaTemplate names. Without such a list it keeps radiusAreaAbility and
                    // factor 1. Example: coefficients [1.0, 0.5] give radius 2, and a stack two
                    // cells from the target gets factor 0.5.
                    uint radius = ab.radiusAreaAbility;
                    if (ab.areaType == DistribTargetType.DynamicRadius && AbilityBase.dynamicRanges.TryGetValue(ab.areaTemplate ?? string.Empty, out coeffs))
                    {
                        radius = (uint)coeffs.Count;
                    }
                    bl.stackContainer.enumStacks(us => us != target && !us.isDead && us.cell != null, us =>
                    {
                        uint d = board.getDistance(target.cell, us.cell);
                        // Stacks on the target's cell (distance 0) and beyond the radius are
                        // skipped. So is a stack on the wrong side, unless the ability affects
                        // All. The caster itself can be caught when the side rule lets it through.
                        if (d == 0 || d > radius || !isTargetSideOk(ab, source, us) && ab.availableAffectedTarget != AvailableTarget.All)
                        {
                            return;
                        }
                        float k = (coeffs != null && d - 1 < coeffs.Count) ? coeffs[(int)d - 1] : 1.0f;
                        targets.AddLast(new TargetData(us, k, false));
                    }, false);
                    break;
                }

                case DistribTargetType.Conical:
                {
                    ConeTemplate ct = ConeTemplate.parse(ab.areaTemplate);
                    // The cone points along the direction from caster to target. With no such
                    // direction, or an areaTemplate that parse doesn't read as a cone, only the
                    // primary target is hit.
                    Neighbors dir = ArenaBoardBase.getDirection(source.cell, target.cell);
                    if (ct == null || dir == Neighbors.MAX_VAL)
                    {
                        break;
                    }
                    foreach (CellBase c in ct.getSideCells(target.cell, dir))
                    {
                        // A side cell counts only when it is busy and its stack is alive and isn't
                        // the caster.
                        UnitStackBase us = c.isBusy ? bl.stackContainer.getStackById(c.stackId) : null;
                        if (us != null && !us.isDead && us != source)
                        {
                            targets.AddLast(new TargetData(us, 1.0f, false));
                        }
                    }
                    break;
                }

                case DistribTargetType.Chain:
                {
                    // jumps to the nearest stack of the target's side not hit yet, shotCount times at most
                    uint jumps = ab.isUnlimitedShotCount ? 3u : Math.Max(1u, ab.shotCount) - 1;
                    UnitStackBase last = target;
                    float k = 1.0f;
                    for (uint i = 0; i < jumps; ++i)
                    {
                        UnitStackBase next = null;
                        uint best = uint.MaxValue;
                        // from is copied on each jump so the lambda measures from the stack hit
                        // last, and best resets so each jump chooses afresh. Candidates share the
                        // primary target's side whatever the ability's side rule, and any stack
                        // already listed is left out.
                        UnitStackBase from = last;
                        bl.stackContainer.enumStacks(us => !us.isDead && us.cell != null && us.realSide == target.realSide
                            && !_contains(targets, us), us =>
                        {
                            uint d = board.getDistance(from.cell, us.cell);
                            if (d < best)
                            {
                                best = d;
                                next = us;
                            }
                        }, false);
                        // When no candidate is left, the chain stops early with fewer jumps.
                        if (next == null)
                        {
                            break;
                        }
                        k *= 0.5f;
                        targets.AddLast(new TargetData(next, k, false));
                        last = next;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Compares by reference in a linear scan; the chain calls it for every stack on every
        /// jump.
        /// </summary>
        private static bool _contains(LinkedList<TargetData> targets, UnitStackBase us)
        {
            foreach (TargetData td in targets)
            {
                if (td.stack == us)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
