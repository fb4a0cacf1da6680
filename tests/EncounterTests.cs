/*
 * Tests of the encounter's phase states, the boss's sky states, the fog and the reworked waves.
 * Each test starts from Game.NewScene with a karma and phase, then builds a controller through
 * Encounter or a boss through Game.Spawn and enters a state on its EntityStateMachine. It then
 * checks what the plug-in's hooks left behind: squad members and their items, shots in
 * ProjectileManager.instance.fired, objects in NetworkServer.spawned, or values after a number of
 * StandInEngine.Step frames. The Main counters spawnCounter and waveCounter persist between tests,
 * so a test that depends on them sets them first.
 */
using System.Linq;
using EntityStates;
using EntityStates.BrotherMonster;
using EntityStates.Missions.BrotherEncounter;
using PrimordialMithrix.Changes;
using PrimordialMithrix.Modules;
using RoR2;
using RoR2.PostProcessing;
using RoR2.Projectile;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static PrimordialMithrix.Changes.Main;

public class EncounterTests
{
    /// <summary>
    /// Arena centre that Encounter places; phase four's two safe zones are expected to sit exactly
    /// on it.
    /// </summary>
    private static readonly Vector3 center = new Vector3(-88f, 490f, 0f);

    /// <summary>
    /// The encounter controller: phase two's scripted encounter, the arena centre and three
    /// blocking pillars, all named in its ChildLocator.
    /// </summary>
    private static EntityStateMachine Encounter()
    {
        // The tests find these children by name through Find, so the names of the controller and
        // its children must match the lookups below.
        GameObject controller = new GameObject("BrotherEncounter");
        controller.AddComponent<ChildLocator>();
        GameObject phase2 = new GameObject("Phase2");
        phase2.AddComponent<ScriptedCombatEncounter>();
        phase2.AddComponent<CombatSquad>();
        phase2.transform.parent = controller.transform;
        new GameObject("CenterOfArena").transform.parent = controller.transform;
        controller.transform.Find("CenterOfArena").position = center;
        GameObject pillars = new GameObject("BlockingPillars");
        pillars.transform.parent = controller.transform;
        // Three pillars, matching the Range(0, 3) lookup and the three delays checked in the phase
        // four test.
        for (int i = 0; i < 3; i++)
        {
            new GameObject("Pillar" + i).transform.parent = pillars.transform;
        }
        return controller.AddComponent<EntityStateMachine>();
    }

    /// <summary>
    /// Phase two's squad. Tests read its membersList in spawn order and call AddMember on it to add
    /// masters after the state has filled it.
    /// </summary>
    private static CombatSquad Squad(EntityStateMachine encounter)
    {
        return encounter.transform.Find("Phase2").GetComponent<CombatSquad>();
    }

    /// <summary>
    /// Spawns a master at the origin from a spawn card loaded from StandInCatalog, with an empty
    /// DirectorSpawnRequest; used for masters added to the squad later.
    /// </summary>
    private static CharacterMaster Member(string cardKey)
    {
        return ((CharacterSpawnCard)StandInCatalog.Load(cardKey)).DoSpawn(Vector3.zero, Quaternion.identity, new DirectorSpawnRequest(null, null, null)).spawnedInstance.GetComponent<CharacterMaster>();
    }

    private static int Items(CharacterMaster master, ItemDef item)
    {
        return master.inventory.GetItemCountEffective(item);
    }

    [Fact]
    public void PhaseTwoSpawnsOneGolemAndTwoWispsAtFixedPoints()
    {
        Game.NewScene();
        EntityStateMachine encounter = Encounter();
        // A non-zero start value, so the final check of 3 shows that entering Phase2 changed the
        // counter rather than leaving it as it was.
        spawnCounter = 7;

        encounter.SetState(new Phase2());

        CharacterMaster[] members = Squad(encounter).membersList.ToArray();
        // Spawn order is golem first, then two wisps; later tests index members in this order.
        Assert.Equal(new[] { "LunarGolemMaster(Clone)", "LunarWispMaster(Clone)", "LunarWispMaster(Clone)" }, members.Select(m => m.name));
        Assert.Equal(new[] { new Vector3(-88.5f, 491.9f, 0.8f), new Vector3(-128.3f, 527f, -31.8f), new Vector3(-51.7f, 530.3f, 38.3f) }, members.Select(m => m.GetBody().transform.position));
        // Every scripted spawn is given an explicit spawn position object cloned from the
        // plug-in's prefab.
        Assert.All(encounter.transform.Find("Phase2").GetComponent<ScriptedCombatEncounter>().spawns, s => Assert.Equal("BraleriaMithrixSpawnPosPrefab(Clone)", s.explicitSpawnPosition.name));
        Assert.All(members, m => Assert.True(m.GetBody().healthComponent.alive));
        Assert.Equal(3, spawnCounter);
    }

    [Fact]
    public void PhaseTwoMembersAreBuffedByKarmaAndExtrasDie()
    {
        Game.NewScene(7);
        EntityStateMachine encounter = Encounter();
        encounter.SetState(new Phase2());
        CharacterMaster[] members = Squad(encounter).membersList.ToArray();

        // At karma 7 the golem gets 8 BoostHp, 5 BoostAttackSpeed, 35 BoostDamage, 40
        // BoostCharacterScale and one AdaptiveArmor, plus AffixLunar.
        Assert.Equal(new[] { 8, 5, 35, 40, 1 }, new[] { RoR2Content.Items.BoostHp, RoR2Content.Items.BoostAttackSpeed, RoR2Content.Items.BoostDamage, DLC4Content.Items.BoostCharacterScale, RoR2Content.Items.AdaptiveArmor }.Select(i => Items(members[0], i)));
        Assert.Equal(EquipmentIndex.AffixLunar, members[0].inventory.currentEquipmentIndex);
        GenericSkill primary = members[0].GetBody().skillLocator.primary;
        // The golem's primary is replaced by the barrage skill at Replacement priority, which is
        // the skill the barrage tests drive.
        Assert.Equal((StandInCatalog.Load(RoR2_Base_LunarGolem.LunarGolemBarrage_asset), GenericSkill.SkillOverridePriority.Replacement), (primary.skillDef, primary.overridePriority));
        // At karma 7 the first wisp gets 170 BoostHp, 50 BoostDamage and 10 BoostCharacterScale,
        // and the second wisp gets the bead elite equipment.
        Assert.Equal(new[] { 170, 50, 10 }, new[] { RoR2Content.Items.BoostHp, RoR2Content.Items.BoostDamage, DLC4Content.Items.BoostCharacterScale }.Select(i => Items(members[1], i)));
        Assert.Equal(EquipmentIndex.EliteBeadEquipment, members[2].inventory.currentEquipmentIndex);
        // A fourth member added after the three scripted ones is killed as soon as it joins.
        CharacterMaster fourth = Member(RoR2_Base_LunarWisp.cscLunarWisp_asset);
        Squad(encounter).AddMember(fourth);
        Assert.False(fourth.GetBody().healthComponent.alive);

        Game.NewScene(6);
        encounter = Encounter();
        encounter.SetState(new Phase2());
        members = Squad(encounter).membersList.ToArray();
        // At karma 6 the golem instead gets 20 BoostHp and 20 BoostDamage, no attack speed or
        // adaptive armor, and 35 scale; both wisps stay without items or equipment.
        Assert.Equal(new[] { 20, 0, 20, 35, 0 }, new[] { RoR2Content.Items.BoostHp, RoR2Content.Items.BoostAttackSpeed, RoR2Content.Items.BoostDamage, DLC4Content.Items.BoostCharacterScale, RoR2Content.Items.AdaptiveArmor }.Select(i => Items(members[0], i)));
        Assert.Equal(EquipmentIndex.AffixLunar, members[0].inventory.currentEquipmentIndex);
        Assert.All(members.Skip(1), m => Assert.True(m.inventory.itemStacks.All(n => n == 0) && m.inventory.currentEquipmentIndex == EquipmentIndex.None));
        // With the counter at zero an extra member of another kind still dies, so culling extras
        // does not wait on the counter.
        spawnCounter = 0;
        CharacterMaster stranger = Member(RoR2_Base_LunarExploder.cscLunarExploder_asset);
        Squad(encounter).AddMember(stranger);
        Assert.False(stranger.GetBody().healthComponent.alive);
    }

    [Fact]
    public void LeavingPhaseTwoLeavesLaterMembersAlone()
    {
        Game.NewScene(7);
        EntityStateMachine encounter = Encounter();
        encounter.SetState(new Phase2());

        // After the state has moved on to Idle, a golem added to the squad is neither killed nor
        // given items; the squad handling holds only while Phase2 runs.
        encounter.SetState(new Idle());
        CharacterMaster late = Member(RoR2_Base_LunarGolem.cscLunarGolem_asset);
        Squad(encounter).AddMember(late);

        Assert.True(late.GetBody().healthComponent.alive);
        Assert.Equal(0, Items(late, RoR2Content.Items.BoostHp));
    }

    [Fact]
    public void PhaseThreeSkipsTheGamesSpawnHandling()
    {
        Game.NewScene();
        GameObject spawned = new GameObject("Spawned");

        // Phase3's spawn callback must not register the object with NetworkServer.
        new Phase3().OnSpawnedServer(spawned);

        Assert.DoesNotContain(spawned, NetworkServer.spawned);
    }

    private static CharacterMaster[] Constructs()
    {
        // Lunar exploder masters are found by their clone name across all live masters, not
        // through any squad.
        return CharacterMaster.readOnlyInstancesList.Where(m => m.name == "LunarExploderMaster(Clone)").ToArray();
    }

    [Fact]
    public void ConstructsFillTheEmptyCornersUpToTheCount()
    {
        // Karma 7 expects 3 OutOfCombatArmor on each construct, and karma 6 expects none.
        foreach ((int karma, int armor) in new[] { (7, 3), (6, 0) })
        {
            Game.NewScene(karma);
            EntityStateMachine boss = Game.Spawn("BrotherBody", Vector3.zero).GetComponent<EntityStateMachine>();

            boss.SetState(new SkySpawnState());

            CharacterMaster[] constructs = Constructs();
            // Both sides are sorted by x then z, so only the set of positions must equal
            // exploderPositions and spawn order does not matter.
            Assert.Equal(exploderPositions.OrderBy(p => p.x).ThenBy(p => p.z), constructs.Select(m => m.GetBody().transform.position).OrderBy(p => p.x).ThenBy(p => p.z));
            Assert.All(constructs, m => Assert.Equal(TeamIndex.Monster, m.GetBody().teamComponent.teamIndex));
            Assert.All(constructs, m => Assert.Equal(new[] { 5, 5, 25, armor }, new[] { RoR2Content.Items.BoostHp, RoR2Content.Items.BoostDamage, DLC4Content.Items.BoostCharacterScale, DLC1Content.Items.OutOfCombatArmor }.Select(i => Items(m, i))));
            Assert.All(constructs, m => Assert.Equal(EquipmentIndex.AffixLunar, m.inventory.currentEquipmentIndex));
            Assert.All(constructs, m => Assert.Contains(m.gameObject, NetworkServer.spawned));
        }

        // The scene is still the karma 6 one from the last loop pass. One construct is destroyed
        // and its position kept so the refill can be checked.
        Vector3 freed = Constructs()[2].GetBody().transform.position;
        Object.Destroy(Constructs()[2].gameObject);
        EntityStateMachine leaper = Game.Spawn("BrotherBody", Vector3.zero).GetComponent<EntityStateMachine>();
        // ExitSkyLeap refills the missing corner, bringing the count back to four. A second leap
        // with all four alive adds none, so the count is a cap.
        leaper.SetState(new ExitSkyLeap());
        Assert.Equal(4, Constructs().Length);
        Assert.Contains(freed, Constructs().Select(m => m.GetBody().transform.position));
        leaper.SetState(new ExitSkyLeap());
        Assert.Equal(4, Constructs().Length);

        Game.NewScene();
        // With the server off and non-authority states, neither sky state spawns constructs.
        NetworkServer.active = false;
        EntityStateMachine client = Game.Spawn("BrotherBody", Vector3.zero).GetComponent<EntityStateMachine>();
        client.SetState(new SkySpawnState { isAuthority = false });
        client.SetState(new ExitSkyLeap { isAuthority = false });
        Assert.Empty(Constructs());
    }

    [Fact]
    public void SkySpawnInPhaseThreeFiresWavesPillarsAndAtHighKarmaCrawlers()
    {
        // Each case holds phase, karma and the expected count of waves, flame pillars and crawler
        // pairs. Phase 3 fires twelve waves and twelve pillars, crawlers come only at karma 6, and
        // phase 2 fires nothing.
        foreach ((int phase, int karma, int waves, int pillars, int crawlerPairs) in new[] { (3, 6, 12, 12, 12), (3, 5, 12, 12, 0), (2, 8, 0, 0, 0) })
        {
            Game.NewScene(karma, phase);
            CharacterBody boss = Game.Spawn("BrotherBody", Vector3.zero);

            boss.GetComponent<EntityStateMachine>().SetState(new SkySpawnState());

            FireProjectileInfo[] fired = ProjectileManager.instance.fired.Select(f => f.info).ToArray();
            Assert.Equal(4, Constructs().Length);
            Assert.Equal(waves, fired.Count(f => f.projectilePrefab == ExitSkyLeap.waveProjectilePrefab));
            FireProjectileInfo[] pillarShots = fired.Where(f => f.projectilePrefab == Projectiles.flamePillarMovingPrefab).ToArray();
            Assert.Equal(pillars, pillarShots.Length);
            Assert.All(pillarShots, f => Assert.Equal(60f, f.speedOverride));
            Vector3[] pillarDirections = pillarShots.Select(f => f.rotation * Vector3.forward).ToArray();
            // Consecutive pillar directions are 30 degrees apart to two decimals, so twelve of
            // them match thirty-degree steps around a full turn.
            for (int i = 1; i < pillarDirections.Length; i++)
            {
                Assert.Equal(30f, Vector3.Angle(pillarDirections[i - 1], pillarDirections[i]), 2);
            }
            Assert.Equal(crawlerPairs, fired.Count(f => f.projectilePrefab == Projectiles.shockwaveCrawlerLeft));
            Assert.Equal(crawlerPairs, fired.Count(f => f.projectilePrefab == Projectiles.shockwaveCrawlerRight));
            // Each left crawler leaves along one of the pillar directions.
            Assert.All(fired.Where(f => f.projectilePrefab == Projectiles.shockwaveCrawlerLeft), f => Assert.Contains(pillarDirections, d => Vector3.Angle(d, f.rotation * Vector3.forward) < 0.01f));
        }
    }

    [Fact]
    public void PhaseFourRaisesTheSafeZonesOnceAndSinksThePillarsInTurn()
    {
        Game.NewScene();
        EntityStateMachine encounter = Encounter();
        // Set non-zero so the check after Phase4 shows that entering it resets the wave counter to
        // 0.
        waveCounter = 2;

        encounter.SetState(new Phase4());

        Assert.Equal(0, waveCounter);
        Assert.Equal(2, NetworkServer.spawned.Count);
        // Two zones are spawned, both at the arena centre with radius 145.
        Assert.All(NetworkServer.spawned, zone => Assert.Equal((center, 145f), (zone.transform.position, zone.GetComponent<SphereZone>().radius)));
        Transform[] pillars = Enumerable.Range(0, 3).Select(i => encounter.transform.Find("BlockingPillars").GetChild(i)).ToArray();
        // Pillars get staggered delays of 0, 0.2 and 0.4, so they sink in turn. After 9 frames the
        // first has dropped below -1 while the second is still at 0.
        Assert.Equal(new[] { 0f, 0.2f, 0.4f }, pillars.Select(p => p.GetComponent<PillarManager>().delay));
        StandInEngine.Step(9);
        Assert.True(pillars[0].position.y < -1f);
        Assert.Equal(0f, pillars[1].position.y);
        StandInEngine.Step(41);
        // After 50 frames the first pillar rests between -25.2 and -25 and is still active. After
        // 205 frames it is deactivated while the last pillar is still active.
        Assert.InRange(pillars[0].position.y, -25.2f, -25f);
        Assert.True(pillars[0].gameObject.activeSelf);
        StandInEngine.Step(155);
        Assert.False(pillars[0].gameObject.activeSelf);
        Assert.True(pillars[2].gameObject.activeSelf);

        // Entering Phase4 again spawns no further zones.
        encounter.SetState(new Phase4());
        Assert.Equal(2, NetworkServer.spawned.Count);
    }

    [Fact]
    public void SpellChannelsBringFogThatRampsWhileItTracksABody()
    {
        Game.NewScene();
        EntityStateMachine encounter = Encounter();
        encounter.SetState(new Phase4());
        GameObject innerZone = NetworkServer.spawned[0];

        Game.Spawn("BrotherBody", Vector3.zero).GetComponent<EntityStateMachine>().SetState(new SpellChannelState());

        // The fog is the third networked object, after the two zones, and it counts only the inner
        // zone as safe.
        FogDamageController fog = NetworkServer.spawned[2].GetComponent<FogDamageController>();
        Assert.Equal(new[] { innerZone.GetComponent<SphereZone>() }, fog.safeZones);
        StandInEngine.Step(1);
        CharacterBody player = Game.Player(Vector3.zero);
        // Giving the fog a stack entry for a live player makes it track a body. The multiplier
        // reads 2 after 126 frames and 3 after 30 more, then drops to 0 once no tracked body is
        // left.
        fog.characterBodyToStacks[player] = 1;
        StandInEngine.Step(125);
        Assert.Equal(2f, fog.extraVoidFieldsDamageMultiplier);
        StandInEngine.Step(30);
        Assert.Equal(3f, fog.extraVoidFieldsDamageMultiplier);
        Object.Destroy(player.gameObject);
        StandInEngine.Step(1);
        Assert.Equal(0f, fog.extraVoidFieldsDamageMultiplier);
    }

    [Fact]
    public void BossDeathClearsTheFogAndDisablesTheSafeZones()
    {
        Game.NewScene();
        EntityStateMachine encounter = Encounter();
        encounter.SetState(new Phase4());
        Game.Spawn("BrotherBody", Vector3.zero).GetComponent<EntityStateMachine>().SetState(new SpellChannelState());

        encounter.SetState(new BossDeath());

        // A destroyed Unity object compares as false, so this asserts that the fog object was
        // destroyed.
        Assert.False(NetworkServer.spawned[2]);
        Assert.False(NetworkServer.spawned[0].GetComponent<SphereZone>().enabled);
        Assert.False(NetworkServer.spawned[1].GetComponent<SphereZone>().enabled);
    }

    [Fact]
    public void TheFogDebuffTintsTheScreenWhileItLasts()
    {
        Game.NewScene();
        CharacterBody player = Game.Player(Vector3.zero);
        player.AddBuff(Buffs.CrippleFogDebuff);

        // While the fog debuff is on, the hook installs one ScreenCrippleFog and keeps the same
        // instance on later calls, and disableAllSkillsChecks stays at 0.
        player.HandleDisableAllSkillsDebuff();
        ScreenDamageCalculator calculator = player.healthComponent.screenDamageCalculator;
        player.HandleDisableAllSkillsDebuff();
        Assert.IsType<ScreenCrippleFog>(calculator);
        Assert.Same(calculator, player.healthComponent.screenDamageCalculator);
        Assert.Equal(0, player.disableAllSkillsChecks);

        player.RemoveBuff(Buffs.CrippleFogDebuff);
        // Once the debuff is gone the calculator is cleared and the check counter reaches 1. A
        // calculator of another type is left in place.
        player.HandleDisableAllSkillsDebuff();
        Assert.Null(player.healthComponent.screenDamageCalculator);
        Assert.Equal(1, player.disableAllSkillsChecks);
        player.healthComponent.screenDamageCalculator = new OtherScreen();
        player.HandleDisableAllSkillsDebuff();
        Assert.IsType<OtherScreen>(player.healthComponent.screenDamageCalculator);

        ScreenCrippleFog other = new ScreenCrippleFog();

        // Sets health and time since last hit on the player, then runs the fog calculator on a
        // fresh ScreenDamage unless settings are given.
        ScreenDamageData Screen(float health, float sinceHit, ScreenDamage settings = null)
        {
            player.healthComponent.health = health;
            player.healthComponent.timeSinceLastHit = sinceHit;
            other.CalculateScreenDamage(settings ?? new ScreenDamage(), player.healthComponent);
            return other.screenDamageData;
        }
        // Worked values: at 90 health, 10 s after a hit, distortion is 0.05, desaturation 0.8 and
        // tint 0.57. At 50 health, 0.3 s after a hit, they are 0.25 and 0.8 tint. At 0 health
        // distortion is 0 and tint 0.7.
        ScreenDamageData slightlyHurt = Screen(90f, 10f);
        Assert.Equal(0.05f, slightlyHurt.distortionStrength, 4);
        Assert.Equal(0.8f, slightlyHurt.desaturationStrength, 4);
        Assert.Equal(0.57f, slightlyHurt.tintStrength, 4);
        ScreenDamageData justHit = Screen(50f, 0.3f);
        Assert.Equal(0.25f, justHit.distortionStrength, 4);
        Assert.Equal(0.8f, justHit.tintStrength, 4);
        ScreenDamageData dead = Screen(0f, 10f);
        Assert.Equal(0f, dead.distortionStrength, 4);
        Assert.Equal(0.7f, dead.tintStrength, 4);
        // With useDebugValues set, the three debug values are passed through unchanged.
        ScreenDamageData debug = Screen(50f, 0.3f, new ScreenDamage { useDebugValues = true, debugDistortionValue = 0.1f, debugDesatValue = 0.2f, debugTintValue = 0.3f });
        Assert.Equal((0.1f, 0.2f, 0.3f), (debug.distortionStrength, debug.desaturationStrength, debug.tintStrength));
    }

    [Fact]
    public void ConvertedWavesRunAlongTheGroundAndCrawlersSpiralOut()
    {
        Game.NewScene();
        // Flat ground at height 0 out to z 100, with a raised strip at height 3 between z 20 and
        // 30.
        Physics.ground.Add(new GroundPlane { height = 0f, maxZ = 100f });
        Physics.ground.Add(new GroundPlane { height = 3f, minZ = 20f, maxZ = 30f });
        GameObject Fire(GameObject prefab)
        {
            ProjectileManager.instance.FireProjectile(prefab, Vector3.zero, Quaternion.identity, null, 1f, 0f, false);
            return ProjectileManager.instance.fired.Last().instance;
        }

        GameObject wave = Fire((GameObject)StandInCatalog.Load(RoR2_Base_Brother.BrotherSunderWave_prefab));
        StandInEngine.Step(10);
        // The wave moves 1.2 units of z per frame and takes the ground's height: z 12 at 0, z 24
        // up on the strip at 3, z 36 back at 0.
        Game.Near(new Vector3(0f, 0f, 12f), wave.transform.position);
        StandInEngine.Step(10);
        Game.Near(new Vector3(0f, 3f, 24f), wave.transform.position);
        StandInEngine.Step(10);
        Game.Near(new Vector3(0f, 0f, 36f), wave.transform.position);
        // The plain wave still exists after 83 frames and is gone at 84.
        StandInEngine.Step(53);
        Assert.True(wave);
        StandInEngine.Step(1);
        Assert.False(wave);

        Physics.ground.Add(new GroundPlane { height = 0f });
        GameObject energized = Fire((GameObject)StandInCatalog.Load(RoR2_Base_Brother.BrotherSunderWave__Energized_prefab));
        GameObject left = Fire(Projectiles.shockwaveCrawlerLeft);
        GameObject right = Fire(Projectiles.shockwaveCrawlerRight);
        StandInEngine.Step(25);
        // After 25 frames the crawlers are 30 units out, turned 10 degrees to either side, 3 units
        // above the ground.
        Game.Near(Quaternion.AngleAxis(-10f, Vector3.up) * Vector3.forward * 30f + Vector3.up * 3f, left.transform.position);
        Game.Near(Quaternion.AngleAxis(10f, Vector3.up) * Vector3.forward * 30f + Vector3.up * 3f, right.transform.position);
        // The energized wave lasts past 245 frames and is gone by 255, and the left crawler is
        // gone too.
        StandInEngine.Step(220);
        Assert.True(energized);
        StandInEngine.Step(10);
        Assert.False(energized);
        Assert.False(left);

        // With the server inactive a fired wave does not move.
        NetworkServer.active = false;
        GameObject clientWave = Fire((GameObject)StandInCatalog.Load(RoR2_Base_Brother.BrotherSunderWave_prefab));
        StandInEngine.Step(10);
        Game.Near(Vector3.zero, clientWave.transform.position);
    }

    /// <summary>
    /// A calculator of a foreign type that does nothing, used to show the fog hook leaves other
    /// calculators alone.
    /// </summary>
    private class OtherScreen : ScreenDamageCalculator
    {
        public override ScreenDamageData screenDamageData => default;

        public override void CalculateScreenDamage(ScreenDamage screenDamage, HealthComponent targetHealthComponent)
        {
        }
    }
}
