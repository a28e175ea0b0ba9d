/*
 * Checks the session that GameCore creates right after the game starts. The tests cover the tables
 * it loads, the task queue and day timer it advances frame by frame, and the helper rules that
 * compute from those tables: experience levels, coefficients, tooltips, premium licences,
 * resurrection, clan challenges and collection templates. Most tests call the rule helpers
 * directly on hand-built heroes rather than going through the screen. Each expected number is
 * traced from the data files or from the hero the test builds.
 */
using System;
using System.Collections.Generic;
using Common;
using DataStructs;
using ItemsCollections;
using Logic;
using Loot;
using SharedTypes;
using Xunit;
using GlobalImpactDescription = SharedTypes.GlobalImpacts.GlobalImpactDescription;
using JoinResult = SharedTypes.TryJoinPvPPoolResult.JoinPoolResult;
using SubIndex = SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber;

// The game session that GameCore creates at the start: the static tables it loads from Resources/data, its task
// queue and timers, and the rules that compute from those tables. Expected values are read off the data files.
public class SessionDataTests
{
    private const uint Peasant = 1001, Archer = 1002, Swordsman = 1003, Goblin = 1006; // army_units.xml
    private readonly LogicSession _session;

    /// <summary>
    /// xUnit builds a new instance for every test, so the game is started afresh before each one
    /// and _session is that run's session.
    /// </summary>
    public SessionDataTests()
    {
        GameRun.Start();
        _session = GameCore.getSession();
    }

    /// <summary>
    /// Level 6 is above the clan subchallenge's minimum of 5, which the clan test then breaks by
    /// lowering it to 4; the given stacks are appended to the active army in order, so stacks[1] is
    /// the second argument.
    /// </summary>
    private static HeroDescription Hero(uint leadership, params StackDescription[] stacks)
    {
        HeroDescription hero = new HeroDescription { leadership = leadership, level = 6 };
        hero.activeArmyDescription.stacks.AddRange(stacks);
        return hero;
    }

    [Fact]
    public void SessionLoadsEveryTableAtTheStart()
    {
        Assert.NotNull(_session);
        ArmyUnit archer = ArmyUnit.getDescByShortcut("archer");
        Assert.Equal(Archer, archer.uid);
        Assert.Equal(2u, archer.leaderShipCost);
        Assert.Equal(10u, archer.resurrectCost);

        // Item 2 is a scroll that casts ability 3 and is listed among the session's scroll items,
        // while an id with no data, such as 99, yields null.
        ItemDesc scroll = _session.itemsCollection.getItemDefaults(2);
        Assert.Equal(ItemDecl.ItemTypes.Scroll, scroll.type);
        Assert.Equal(3u, scroll.abilityToCast);
        Assert.Contains(scroll, _session.scrollItems);
        // impactItems is keyed by licence value, so 786433 finds item 4; that is the value (12 <<
        // 16) | 1 built in the premium test.
        Assert.Equal(4u, _session.impactItems[786433].uid); // bronze premium licence item
        Assert.Null(_session.itemsCollection.getItemDefaults(99));

        Assert.Equal(10, _session.experienceTable.maxLevel);
        Assert.Equal(1.2f, _session.baseCoefficients.getCreatureCostByLvlCoeff(3)); // "3:1.2"

        // world_1 has five nodes and node 2 is tagged forest, while an unknown location name
        // returns null instead of throwing.
        NodeContainer nodes = LogicSession.getLocationNodes("world_1");
        Assert.Equal(5, nodes.Nodes.Count);
        Assert.Equal("forest", nodes.Nodes[2].tag);
        Assert.Null(LogicSession.getLocationNodes("world_2"));
    }

    [Fact]
    public void SessionRunsItsTasksAndTimersFrameByFrame()
    {
        bool ready = false;
        int runs = 0;
        // The task's condition is checked every frame; while it is false the action never runs and
        // the task stays queued.
        _session.addTask(new CustomTask(() => ready, () => ++runs));
        GameRun.Frames(3);
        Assert.Equal(0, runs);
        Assert.True(_session.hasTaskOfType<CustomTask>(true));

        ready = true;
        // Once the condition holds, the action runs exactly once and the task leaves the queue.
        GameRun.Frames(3);
        Assert.Equal(1, runs);
        Assert.False(_session.hasTaskOfType<CustomTask>());

        // a task that throws is dropped like a finished one, and the queue goes on
        _session.addTask(new UpdateCallbackTask(() => { throw new InvalidOperationException("broken task"); }));
        _session.addTask(new UpdateCallbackTask(() => ++runs));
        // Two frames are enough for both tasks: the throwing one is dropped, and the next one
        // still runs, bringing runs to 2.
        GameRun.Frames(2);
        Assert.Equal(2, runs);
        Assert.False(_session.hasTaskOfType<UpdateCallbackTask>());

        // timers: once synced with the server, the day's gifts are cleared when the server day changes
        int cleared = 0;
        GiftsManager.onIncomingGiftInfoChangedFunc onCleared = () => ++cleared;
        _session.playerData.giftsManager.SubscribeOnIncomingGiftInfoChanged(onCleared);
        try
        {
            // The synced time is two seconds before midnight; at 0.05 s per frame, 10 frames reach
            // 0.5 s, and 35 more add 1.75 s, 2.25 s in all, past midnight.
            DateTime evening = new DateTime(2030, 1, 1, 23, 59, 58, DateTimeKind.Utc);
            _session.serverTimeSync(ZENRAVIA.Server.Times.TimeManager.convertDateTimeToUnixTime(evening));
            GameRun.Frames(10); // 0.5 s: still 1 January
            Assert.Equal(evening.Date, _session.currDay);
            Assert.Equal(0, cleared);
            GameRun.Frames(35); // past midnight
            Assert.Equal(new DateTime(2030, 1, 2), _session.currDay);
            Assert.Equal(1, cleared);
        }
        finally
        {
            // Unsubscribing in finally keeps the counter out of the gifts manager even when an
            // assertion fails.
            _session.playerData.giftsManager.UnsubscribeOnIncomingGiftInfoChanged(onCleared);
        }
    }

    [Fact]
    public void ExperienceLevelsAndCoefficientsComeFromTheData()
    {
        Experience.ExperienceTable table = _session.experienceTable;
        // Levels start at 1: 0 to 99 is level 1, 100 begins level 2, 21000 begins level 10, and
        // anything above stays at the cap of 10, even uint.MaxValue.
        Assert.Equal(1, table.getLvlByExp(0));
        Assert.Equal(1, table.getLvlByExp(99));
        Assert.Equal(2, table.getLvlByExp(100));
        Assert.Equal(9, table.getLvlByExp(20999));
        Assert.Equal(10, table.getLvlByExp(21000));
        Assert.Equal(10, table.getLvlByExp(uint.MaxValue));
        // getExpByLvl gives where a level starts (700 for level 4), and getNextExpByLvl gives
        // where the next one starts (1500, the start of level 5); at the top level it returns that
        // level's own start.
        Assert.Equal(700u, table.getExpByLvl(4));
        Assert.Equal(1500u, table.getNextExpByLvl(4));
        Assert.Equal(21000u, table.getNextExpByLvl(10)); // the last level has no next one

        // exp_coeff = "(1-10)*1;(11-20)*0.8;(21-30)*0.6"; outside the table the coefficient is 1
        BaseCoefficients coeffs = _session.baseCoefficients;
        // Level 10 falls in the first range (1), 11 and 30 at the edges of the next two (0.8 and
        // 0.6), and 31 matches no range, so it gets the default 1.
        Assert.Equal(1f, coeffs.getExpRewardCoeffByLvl(10));
        Assert.Equal(0.8f, coeffs.getExpRewardCoeffByLvl(11));
        Assert.Equal(0.6f, coeffs.getExpRewardCoeffByLvl(30));
        Assert.Equal(1f, coeffs.getExpRewardCoeffByLvl(31));
        Assert.Equal(1.4f, coeffs.getCreatureCostByLvlCoeff(5)); // the last entry of "1:1 ... 5:1.4"
    }

    [Fact]
    public void ItemTooltipShowsTheItemsTextsAndEquipmentBonuses()
    {
        ItemDesc amulet = _session.itemsCollection.getItemDefaults(12); // equipment_desc: Leadership +5%, Health +10
        // Calls the tooltip helper as the GUI would: it writes value and result through ref, and
        // the lambda turns a false result into null, so unknown or absent parameters read as null
        // rather than "unset".
        Func<string, string> param = name =>
        {
            string value = "unset";
            bool result = false;
            ItemTooltipHelper.OnContextParam(amulet, null, null, null, name, ref value, ref result);
            return result ? value : null;
        };
        Assert.Equal("Amulet of the Commander", param("item_name"));
        Assert.Equal("Type: artifact", param("item_type"));
        // The amulet's two equipment bonuses fill par0 and par1 in order, in green; there is no
        // par2, and parX is no parameter at all.
        Assert.Equal("<color=40FF40>+5%</color>", param("par0"));
        Assert.Equal("<color=40FF40>+10</color>", param("par1"));
        Assert.Null(param("par2"));
        Assert.Null(param("parX"));

        string licence = "unset";
        bool found = false;
        // For the licence item, item_value is the licence value, the same 786433 that keys
        // impactItems.
        ItemTooltipHelper.OnContextParam(_session.itemsCollection.getItemDefaults(4), null, null, null, "item_value", ref licence, ref found);
        Assert.Equal("786433", licence);
    }

    [Fact]
    public void PremiumIsALivePremiumLicenceAndItRaisesLeadership()
    {
        int now = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
        // premiumBronze is 12 << 16 = 786432, plus 1, which is 786433, the bronze licence value;
        // clanAura is built the same way from 14.
        const uint premiumBronze = (12u << 16) | 1u, clanAura = (14u << 16) | 1u;
        HeroDescription hero = Hero(100);
        Assert.False(PremiumLicenseHelper.HavePremium(hero));

        hero.licenses.Add(new GlobalImpactDescription(clanAura, now, now + 3600));
        // A live licence that isn't premium doesn't count, nor does a premium one that ended a
        // second ago; moving the second licence's end an hour ahead makes it live.
        Assert.False(PremiumLicenseHelper.HavePremium(hero));

        hero.licenses.Add(new GlobalImpactDescription(premiumBronze, now - 7200, now - 1));
        Assert.False(PremiumLicenseHelper.HavePremium(hero)); // expired

        hero.licenses[1].expDateTime = now + 3600;
        Assert.True(PremiumLicenseHelper.HavePremium(hero));
        Assert.False(PremiumLicenseHelper.HavePremium((HeroDescription)null));

        // leadershipRelModifer of the live licences: premium level 1 (0.1) and clan aura level 1 (0.05)
        hero.impacts.calcImpacts(hero);
        // After the impacts are recalculated, both live licences raise leadership: 100 × (1 + 0.1
        // + 0.05) = 115.
        Assert.Equal(115u, hero.buffedLeadership(true));
    }

    [Fact]
    public void ResurrectionFillsLostStacksUpToLeadershipFromTheStore()
    {
        // Each stack is measured against the whole leadership of 100: peasants cost 1, so 100 fit
        // and 40 are missing; archers cost 2, so 50 fit and 20 are missing; swordsmen cost 5, so
        // 20 fit and none are missing.
        HeroDescription hero = Hero(100,
            new StackDescription(Peasant, 60),   // 1 leadership: room for 100
            new StackDescription(Archer, 30),    // 2 leadership: room for 50
            new StackDescription(Swordsman, 20), // 5 leadership: full
            new StackDescription(Goblin, 10));   // none waiting
        hero.unitsSklep = new ArmySetDescription(); // the creatures waiting for resurrection
        hero.unitsSklep.change(Peasant, 25);
        hero.unitsSklep.change(Archer, 40);
        hero.unitsSklep.change(Swordsman, 5);

        List<ArmyStoreDescription> creatures;
        uint cost;
        // Peasants get all 25 from the store, being fewer than the 40 missing; archers get only
        // the 20 missing, though 40 wait; swordsmen need none and goblins have none waiting, so
        // two entries remain, costing 25 × 5 + 20 × 10 = 325.
        Assert.True(ResurrectHelper.calculateFitCurrentLeadershipCost(hero, out creatures, out cost));
        Assert.Equal(2, creatures.Count);
        Assert.Equal(Peasant, creatures[0].creature_id);
        Assert.Equal(25u, creatures[0].count);  // all the store has
        Assert.Equal(Archer, creatures[1].creature_id);
        Assert.Equal(20u, creatures[1].count);  // up to 50
        Assert.Equal(25u * 5 + 20u * 10, cost); // resurrect_cost 5 and 10

        // With nothing to resurrect the helper returns false and still hands back an empty list
        // and a cost of 0.
        Assert.False(ResurrectHelper.calculateFitCurrentLeadershipCost(Hero(100, new StackDescription(Swordsman, 20)), out creatures, out cost));
        Assert.Empty(creatures);
        Assert.Equal(0u, cost);
    }

    [Fact]
    public void ClanChallengeLetsInOnlyHeroesThatMeetTheSubchallenge()
    {
        var bronze = new ClanPvPChallenge.Subchallenge { currIndex = SubIndex.Bronze, eloRating = 1000, minPlayerLevel = 5 };
        bronze.availableUnits.Add(new ClanPvPChallenge.Subchallenge.UnitDescription { unitId = Peasant });
        bronze.availableUnits.Add(new ClanPvPChallenge.Subchallenge.UnitDescription { unitId = Archer });
        bronze.necessaryUnits.Add(new ClanPvPChallenge.Subchallenge.UnitDescription { unitId = Archer, minLeadershipPercent = 40 });
        var silver = new ClanPvPChallenge.Subchallenge { currIndex = SubIndex.Silver, canStartAfter = SubIndex.Bronze };
        var challenge = new ClanPvPChallenge { _id = 7 };
        challenge.subchallenges.Add(bronze);
        challenge.subchallenges.Add(silver);

        // Progress is built from the challenge: bronze can start, silver is locked behind bronze,
        // and an unknown challenge id (8) is refused.
        ClanDescription.ChallengeProgress progress = ClanDescription.ChallengeProgress.create(challenge);
        ClanDescription.ChallengeProgress.Subchallenge sub;
        Assert.True(ClanChallengeHelper.checkProgress(7, (byte)SubIndex.Bronze, progress, out sub));
        Assert.Equal(SubIndex.Bronze, sub.index);
        Assert.False(ClanChallengeHelper.checkProgress(7, (byte)SubIndex.Silver, progress, out sub)); // locked
        Assert.False(ClanChallengeHelper.checkProgress(8, (byte)SubIndex.Bronze, progress, out sub));

        // Peasants take 30 and archers 40 of the 100 leadership, so archers hold exactly the 40 %
        // minimum, and the hero's level and rating clear the bronze settings.
        HeroDescription hero = Hero(100, new StackDescription(Peasant, 30), new StackDescription(Archer, 20));
        hero.pvpHeroInfo.eloRating = 1100;
        JoinResult error;
        uint what, need;
        Assert.True(ClanChallengeHelper.checkConditionStartSubchallenge(challenge, SubIndex.Bronze, hero, 1, out error, out what, out need));
        Assert.Equal(JoinResult.Ok, error);

        hero.activeArmyDescription.stacks[1].count = 19; // 38 of the 40 leadership archers must take
        // At 38 % the failure names the archers and the count needed, 20, which is 40 leadership
        // at 2 each.
        Assert.False(ClanChallengeHelper.checkConditionStartSubchallenge(challenge, SubIndex.Bronze, hero, 1, out error, out what, out need));
        Assert.Equal(JoinResult.InsufficientLeadershipPercent, error);
        Assert.Equal(Archer, what);
        Assert.Equal(20u, need);

        hero.activeArmyDescription.stacks.Add(new StackDescription(Goblin, 5));
        // Goblins aren't among bronze's units; the error reports them rather than the archer
        // shortfall that still holds.
        Assert.False(ClanChallengeHelper.checkConditionStartSubchallenge(challenge, SubIndex.Bronze, hero, 1, out error, out what, out need));
        Assert.Equal(JoinResult.FoundNotAvailableUnits, error);
        Assert.Equal(Goblin, what);

        hero.level = 4;
        // With level 4, below the minimum of 5, the level error is the one reported, though the
        // archers are still short and the goblins are still there.
        Assert.False(ClanChallengeHelper.checkConditionStartSubchallenge(challenge, SubIndex.Bronze, hero, 1, out error));
        Assert.Equal(JoinResult.PlayerLevelLessAllowable, error);
    }

    [Fact]
    public void ItemCollectionTemplateNamesItsPartsAndWhatItMakes()
    {
        Assert.True(Manager.isInit);
        // Template 1 needs three of item 10, which friends can be asked for, and one of item 11,
        // which they can't; item 12 is what it makes, not one of its parts.
        ItemCollectionTemplate amulets = Manager.getStaticCollectionTemplate(1);
        Assert.Equal("amulets", amulets.group);
        Assert.Equal(2, amulets.listItems.Count);
        Assert.Equal(10u, amulets.listItems[0].itemId);
        Assert.Equal(3u, amulets.listItems[0].countItems);
        Assert.True(amulets.listItems[0].isAskable);
        Assert.False(amulets.listItems[1].isAskable);
        Assert.True(amulets.containsItem(11));
        Assert.False(amulets.containsItem(12));

        // it makes one amulet (an artifact), and sometimes one more gem
        Assert.Equal(12u, amulets.collectionItemId);
        Assert.Equal(1u, amulets.collectionItemCount);
        Assert.Equal(ItemDecl.ItemTypes.Artifact, _session.itemsCollection.getItemDefaults(amulets.collectionItemId).type);
        Assert.Equal(11u, amulets.specialCollectionItemId);
        Assert.Equal(0.1f, amulets.specialCollectionItemChance);

        // Template 2 is absent both by lookup and by hasStaticTemplate.
        Assert.Null(Manager.getStaticCollectionTemplate(2));
        Assert.False(Manager.hasStaticTemplate(2));
    }
}
