/*
 * Tests the karma triggers that PrimordialMithrix.Changes installs. The first test starts the mod
 * in a separate host process against a prepared settings file. The other tests drive game events
 * in the current process and measure the karma they award. Attributes() reads the expected
 * identifiers, rewards and expansions from the trigger attributes, so expectations follow those
 * declarations. KarmaAfter wraps one game action and returns the change in
 * Game.karmaManager.karma. Most event tests call Game.NewScene first, so each scenario starts from
 * a fresh scene.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using EntityStates.NewtMonster;
using PrimordialMithrix.Changes;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using Xunit;

public class KarmaTests
{
    /// <summary>
    /// Keeps the order of baseKarmaTriggers, which the load-order test compares position by
    /// position against KarmaManager.karmaTriggers.
    /// </summary>
    private static RegisterKarmaTriggerAttribute[] Attributes()
    {
        return new KarmaTriggerChanges().baseKarmaTriggers.Select(t => t.GetCustomAttribute<RegisterKarmaTriggerAttribute>()).ToArray();
    }

    /// <summary>
    /// Returns the net karma change from the action alone, e.g. 10 before and 13 after gives 3, so
    /// earlier awards in the same test do not affect later asserts.
    /// </summary>
    private static int KarmaAfter(Action gameEvent)
    {
        int before = Game.karmaManager.karma;
        gameEvent();
        return Game.karmaManager.karma - before;
    }

    [Fact]
    public void SettingsFileHasAnEntryPerTriggerAndKeepsValuesAlreadyInIt()
    {
        // Uses a fixed folder under the temp path, and the write below replaces the config on
        // every run, so leftovers from an earlier run cannot decide the result.
        string folder = Path.Combine(Path.GetTempPath(), "PrimordialMithrixSettings");
        string configPath = Path.Combine(folder, "BepInEx", "config", "com.Renvirix.PrimordialMithrix.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(configPath));
        File.WriteAllText(configPath, "[Karma Triggers]\nPillarSkipTrigger = 5\nVoidFieldsTrigger = 0\n");

        // Runs the host assembly through dotnet with the temp folder as its working directory, so
        // the mod resolves BepInEx/config relative to that folder and its settings are read and
        // rewritten in isolation.
        ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", "\"" + typeof(Host).Assembly.Location + "\"") { WorkingDirectory = folder, RedirectStandardOutput = true };
        using Process host = Process.Start(startInfo);
        string output = host.StandardOutput.ReadToEnd();
        // Waits for exit after reading all output, so the settings file is complete before it is
        // read back.
        host.WaitForExit();

        Assert.Contains("PillarSkipTrigger   5", output);
        // The host loads 22 triggers while the file holds 23 descriptions, with VoidFieldsTrigger
        // preset to 0.
        Assert.Contains("Karma triggers:      22 in KarmaManager after load", output);
        string settings = File.ReadAllText(configPath);
        // Both preset values must survive the rewrite rather than be reset to their defaults.
        Assert.Contains("PillarSkipTrigger = 5", settings);
        Assert.Contains("VoidFieldsTrigger = 0", settings);
        // The two preset triggers are excluded because their values no longer equal their
        // defaults.
        foreach (RegisterKarmaTriggerAttribute attribute in Attributes().Where(a => a.identifier != "BraleriaPillarSkipTrigger" && a.identifier != "BraleriaVoidFieldsTrigger"))
        {
            // Substring(8) drops the first eight characters of the identifier, which is how a key
            // such as PillarSkipTrigger appears in the file; every other entry must hold its
            // default value.
            Assert.Contains("# Default value: " + attribute.karmaReward + "\n" + attribute.identifier.Substring(8) + " = " + attribute.karmaReward + "\n", settings);
        }
        // One description line per trigger, including the two preset ones.
        Assert.Equal(23, settings.Split('\n').Count(line => line.StartsWith("## Sets the amount of Karma to recieve from this trigger.")));
    }

    [Fact]
    public void OnLoadReplacesTheGamesTriggersWithTheEnabledOnesInOrder()
    {
        Game.NewScene();
        RegisterKarmaTriggerAttribute[] attributes = Attributes();

        // Sequence equality checks both the set of triggers and their order.
        Assert.Equal(attributes.Select(a => a.identifier), KarmaManager.karmaTriggers.Select(d => d.identifier));
        for (int i = 0; i < attributes.Length; i++)
        {
            KarmaTriggerDef def = KarmaManager.karmaTriggers[i];
            // Each def's index must equal its position in karmaTriggers.
            Assert.Equal(i, def.karmaTriggerIndex.intValue);
            Assert.Same(def, KarmaManager.triggerNamesToDefs[def.identifier]);
            Assert.Equal(attributes[i].karmaReward, def.baseKarmaReward);
            // A null requiredExpansionName must map to no expansion; otherwise it must map to the
            // catalog's instance for that name.
            Assert.Same(attributes[i].requiredExpansionName == null ? null : ExpansionCatalog.FindByName(attributes[i].requiredExpansionName), def.requiredExpansion);
        }
        Assert.NotNull(KarmaManager.triggerNamesToDefs["BraleriaProvidenceTrigger"].requiredExpansion);
        Assert.Equal(23, KarmaManager.triggerNamesToDefs.Count);
        // The game's own stage-clear trigger must be gone after the replacement.
        Assert.False(KarmaManager.triggerNamesToDefs.ContainsKey("GameStageClearTrigger"));
        Assert.Same(StandInCatalog.Load(RoR2_Base_SceneGroups.loopSgStage1_asset), KarmaTriggerChanges.stage1Collection);
    }

    [Fact]
    public void TheStartingKarmaRuleDefaultsToItsSecondChoice()
    {
        // Reads Game.Started only to make the mod start before rules are added to the catalog.
        _ = Game.Started;
        RuleDef karmaRule = new RuleDef { globalName = "Karma.InitialLevel" };
        RuleDef otherRule = new RuleDef { globalName = "Difficulty", defaultChoiceIndex = 2 };

        RuleCatalog.AddRule(karmaRule);
        RuleCatalog.AddRule(otherRule);

        // Only the karma rule's default is changed, from the RuleDef default to 1; the Difficulty
        // rule keeps its preset 2.
        Assert.Equal(1, karmaRule.defaultChoiceIndex);
        Assert.Equal(2, otherRule.defaultChoiceIndex);
        Assert.Same(karmaRule, RuleCatalog.FindRuleDef("Karma.InitialLevel"));
        Assert.Same(otherRule, RuleCatalog.FindRuleDef("Difficulty"));
    }

    [Fact]
    public void KarmaManagerStartStillRunsUnderTheDetour()
    {
        Game.NewScene();
        KarmaManager karmaManager = new GameObject("KarmaManager").AddComponent<KarmaManager>();

        // Start is called directly; it must still assign KarmaManager.instance with the detour
        // installed.
        karmaManager.Start();

        Assert.Same(karmaManager, KarmaManager.instance);
    }

    [Fact]
    public void LandingHighOnTheMoonBeforeAnyBatteryIsChargedSkipsThePillars()
    {
        // Builds a stage, a battery controller and a player at the given height, then returns the
        // karma from the given number of ground hits.
        int Land(string sceneName, int chargedBatteries, float height, int landings = 1)
        {
            Game.NewScene();
            new GameObject("Stage").AddComponent<Stage>().sceneDef = new SceneDef { cachedName = sceneName };
            new GameObject("Batteries").AddComponent<MoonBatteryMissionController>()._numChargedBatteries = chargedBatteries;
            GlobalEventManager events = new GameObject("Events").AddComponent<GlobalEventManager>();
            CharacterBody player = Game.Player(new Vector3(0f, height, 0f));
            return KarmaAfter(() => { for (int i = 0; i < landings; i++) events.OnCharacterHitGroundServer(player, default); });
        }

        // Two landings give 2, one per landing. Dropping to 440 gives nothing, as does scene moon
        // instead of moon2 or one charged battery.
        Assert.Equal(2, Land("moon2", 0, 460f, 2));
        Assert.Equal(0, Land("moon2", 0, 440f));
        Assert.Equal(0, Land("moon", 0, 460f));
        Assert.Equal(0, Land("moon2", 1, 460f));
    }

    [Fact]
    public void TurningHereticAndBeingKickedFromTheShopEarnKarma()
    {
        Game.NewScene();
        CharacterMaster master = Game.Player(Vector3.zero).master;

        // Transforming into an ordinary body earns nothing; only the heretic body gives 3.
        Assert.Equal(0, KarmaAfter(() => master.TransformBody("CommandoBody", false)));
        Assert.Equal(3, KarmaAfter(() => master.TransformBody("HereticBody", false)));
        Assert.Equal(2, KarmaAfter(() => new KickFromShop().OnExit()));
    }

    [Fact]
    public void ConsumingBoughtBeadsEarnsKarmaEveryTime()
    {
        Game.NewScene();
        CharacterBody player = Game.Player(Vector3.zero);
        UniquePickup beads = new UniquePickup { pickupIndex = PickupCatalog.FindPickupIndex(ItemIndex.LunarTrinket) };

        // Each consumption of bought beads earns again; a rental copy or a non-player consumer
        // earns nothing.
        Assert.Equal(1, KarmaAfter(() => GenericPickupController.onPickupConsumed(player, beads)));
        Assert.Equal(1, KarmaAfter(() => GenericPickupController.onPickupConsumed(player, beads)));
        Assert.Equal(0, KarmaAfter(() => GenericPickupController.onPickupConsumed(player, new UniquePickup { pickupIndex = beads.pickupIndex, isRental = true })));
        Assert.Equal(0, KarmaAfter(() => GenericPickupController.onPickupConsumed(Game.Spawn("LemurianBody", Vector3.zero), beads)));
    }

    [Fact]
    public void UsingLunarShrinesAndTheSeerEarnsKarma()
    {
        Game.NewScene();
        GameObject shrines = new GameObject("Shrines");
        shrines.AddComponent<ShrineCleanseBehavior>();
        shrines.AddComponent<SeerStationController>();
        shrines.AddComponent<ShrineColossusAccessBehavior>();
        shrines.AddComponent<ShrineRestackBehavior>();

        // All four shrine behaviours sit on one object. The first interaction gives 4 and a repeat
        // gives only 2, so part of the reward is paid once; a plain chest gives 0.
        Assert.Equal(4, KarmaAfter(() => GlobalEventManager.OnInteractionsGlobal(null, null, shrines)));
        Assert.Equal(2, KarmaAfter(() => GlobalEventManager.OnInteractionsGlobal(null, null, shrines)));
        Assert.Equal(0, KarmaAfter(() => GlobalEventManager.OnInteractionsGlobal(null, null, new GameObject("Chest"))));
    }

    [Fact]
    public void ReachingLoopAndHiddenStagesEarnsKarma()
    {
        Game.NewScene();
        SceneDef firstStage = KarmaTriggerChanges.stage1Collection.sceneEntries[0].sceneDef;
        Stage stage = new GameObject("Stage").AddComponent<Stage>();

        stage.sceneDef = firstStage;
        // The first stage with zero clears gives nothing; after five clears it gives 2 on every
        // start.
        Assert.Equal(0, KarmaAfter(() => Stage.onStageStartGlobal(stage)));
        Run.instance.stageClearCount = 5;
        Assert.Equal(2, KarmaAfter(() => Stage.onStageStartGlobal(stage)));
        Assert.Equal(2, KarmaAfter(() => Stage.onStageStartGlobal(stage)));
        foreach (string sceneName in new[] { "artifactworld02", "mysteryspace", "voidstage", "arena" })
        {
            stage.sceneDef = new SceneDef { cachedName = sceneName };
            // Each listed hidden stage gives 1 on start; an ordinary stage such as blackbeach
            // gives 0.
            Assert.Equal(1, KarmaAfter(() => Stage.onStageStartGlobal(stage)));
        }
        stage.sceneDef = new SceneDef { cachedName = "blackbeach" };
        Assert.Equal(0, KarmaAfter(() => Stage.onStageStartGlobal(stage)));
    }

    [Fact]
    public void KillingBossesEarnsKarmaOnlyForThePlayerTeam()
    {
        Game.NewScene();
        CharacterBody player = Game.Player(Vector3.zero);
        CharacterBody monster = Game.Spawn("LemurianBody", Vector3.zero);
        int Kill(CharacterBody victim, CharacterBody killer)
        {
            // The damage is large enough to kill any of these bodies in one hit, with the killer
            // named as attacker.
            return KarmaAfter(() => victim.healthComponent.TakeDamage(new DamageInfo { damage = 1e9f, attacker = killer.gameObject }));
        }
        CharacterBody Copy(CharacterBody prefab)
        {
            // Instantiates a fresh copy for every kill, so each boss prefab can be killed twice,
            // once per team.
            return UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<CharacterBody>();
        }

        Assert.Equal(1, Kill(Game.Spawn("ElectricWormBody", Vector3.zero), player));
        Assert.Equal(0, Kill(Game.Spawn("ElectricWormBody", Vector3.zero), monster));
        foreach ((CharacterBody boss, int reward) in new[] { (DLC4Content.BodyPrefabs.ReaperBossBody, 1), (DLC4Content.BodyPrefabs.ProvFinalBody, 2),
            (DLC3Content.BodyPrefabs.SolusWingBody, 1), (DLC3Content.BodyPrefabs.SolusHeartBody_Offering, 1), (DLC2Content.BodyPrefabs.FalseSonBossBodyBrokenLunarShard, 2),
            (RoR2Content.BodyPrefabs.TitanGoldBody, 1) })
        {
            // A kill by a monster must earn nothing before the same boss killed by the player
            // earns its reward.
            Assert.Equal(0, Kill(Copy(boss), monster));
            Assert.Equal(reward, Kill(Copy(boss), player));
        }
    }

    [Fact]
    public void HoldingBeadsWyrmFoodOrTheCursedBookEarnsKarmaOnce()
    {
        Game.NewScene();
        Inventory inventory = Game.Player(Vector3.zero).inventory;
        Inventory monsterInventory = Game.Spawn("LemurianBody", Vector3.zero).inventory;

        // Items given to a non-player inventory earn nothing.
        Assert.Equal(0, KarmaAfter(() => monsterInventory.GiveItemPermanent(RoR2Content.Items.LunarTrinket, 1)));
        Assert.Equal(1, KarmaAfter(() => inventory.GiveItemPermanent(RoR2Content.Items.LunarTrinket, 1)));
        Assert.Equal(2, KarmaAfter(() => inventory.GiveItemPermanent(DLC3Content.Items.WyrmOnHit, 1)));
        inventory.keyItemIndex = DLC4Content.KeyItems.CursedBook.keyItemIndex;
        // The cursed book is set as the key item and then announced through the change event; it
        // gives 1 once.
        Assert.Equal(1, KarmaAfter(() => Inventory.onInventoryChangedGlobal(inventory)));
        // Beads already rewarded earn nothing when given again.
        Assert.Equal(0, KarmaAfter(() => inventory.GiveItemPermanent(RoR2Content.Items.LunarTrinket, 1)));
    }
}
