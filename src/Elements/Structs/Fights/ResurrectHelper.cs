/*
 * Works out how many creatures can be bought back to refill a hero's active army up to its
 * leadership limit, and what that costs. For each stack it derives a cap from the buffed
 * leadership, adjusted by the creature's morale, and from the creature's leadership cost. It then
 * adds as many creatures as the unit shop holds, up to that cap, and sums their resurrect cost.
 */
using System;
using System.Collections.Generic;
using Logic;

using SharedTypes;

using Units;


namespace SharedTypes
{
    public class ResurrectHelper
    {
        public static bool calculateFitCurrentLeadershipCost(HeroDescription hero, out List<ArmyStoreDescription> creaturesForResurrect, out uint moneyCost)
        {
            var anyResurrected = false;
            moneyCost = 0;
            creaturesForResurrect = new List<ArmyStoreDescription>();

            // With no active army or no stacks, the method returns false with an empty list and
            // zero cost.
            if (hero.activeArmyDescription != null && hero.activeArmyDescription.stacks != null)
            {
                var leadership = hero.buffedLeadership(true);

                foreach (var creatureStack in hero.activeArmyDescription.stacks)
                {
                    var creaturePlace = StackDescription.getCreatureLeadershipCost(creatureStack.creature_id);
                    if (creaturePlace == 0) { continue; }

                    var creatureDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getInstanceDescription(creatureStack.creature_id, hero.listUpgradeCreatures, hero.equipment);

                    if (creatureDesc == null || creatureDesc.leaderShipCost == 0) { continue; }

                    // Positive morale raises this creature's leadership budget by a tier-based
                    // ratio; any other morale leaves the ratio at 0.
                    var moraleToLSratio = hero.listMoralCreatures.getCreatureMoral(creatureStack.creature_id, hero.impacts.maxMoralAbsModifier) > 0
                            ? BaseCoefficients.getIncreaseCreatureStackLeadershipMoralByTier(creatureDesc.tier)
                            : 0; 

                    // Minimum morale sets the ratio to -1, which zeroes the budget and leaves a
                    // cap of zero.
                    if (hero.listMoralCreatures.isCreatureMoralMin(creatureStack.creature_id))
                    {
                        moraleToLSratio = -1f;
                    }

                    // Example: leadership 1000 with ratio 0.2 gives 1200, and a leadership cost of
                    // 30 gives a cap of 40.
                    var maxCreatureOfThatTypeCanTake = (uint)(leadership * (1f + moraleToLSratio)) / creatureDesc.leaderShipCost;

                    if (creatureStack.count >= maxCreatureOfThatTypeCanTake)
                        continue;

                    var creatureCountInShop = hero.unitsSklep.getCreatureCountByCreatureId(creatureStack.creature_id);
                    if (creatureCountInShop <= 0 || maxCreatureOfThatTypeCanTake < creatureStack.count) { continue; }


                    // Continuing the example, a stack of 25 with 10 in the shop adds min(15, 10) =
                    // 10 creatures, and the cost grows by 10 times the resurrect cost.
                    var newCreaturesCount = Math.Min(maxCreatureOfThatTypeCanTake - creatureStack.count, creatureCountInShop);
                    if (newCreaturesCount <= 0) { continue; }

                    creaturesForResurrect.Add(new ArmyStoreDescription(creatureStack.creature_id, newCreaturesCount));


                    moneyCost += creatureDesc.resurrectCost * newCreaturesCount;

                    anyResurrected = true;
                }
            }

            return anyResurrected;
        }
    }
}
