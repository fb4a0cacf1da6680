using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.BrotherMonster;
using EntityStates.BrotherMonster.Weapon;
using PrimordialMithrix.Modules;
using RoR2;
using RoR2.CharacterAI;
using RoR2.EntityLogic;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static PrimordialMithrix.Changes.Main;

public class AttackTests
{
    /// <summary>
    /// Keeps only the records whose prefab matches, in the order they were recorded. Tests index
    /// into the result and Skip through it ring by ring, so that order matters.
    /// </summary>
    private static FireProjectileInfo[] Fired(GameObject prefab)
    {
        return ProjectileManager.instance.fired.Select(f => f.info).Where(i => i.projectilePrefab == prefab).ToArray();
    }

    /// <summary>
    /// Gives the yaw in degrees, measured from +z toward +x. A shot along (0, 0, 1) gives 0, one
    /// along (1, 0, 0) gives 90 and one along (−1, 0, 0) gives −90. Only x and z are read, so pitch
    /// does not change the result.
    /// </summary>
    private static float Heading(FireProjectileInfo info)
    {
        Vector3 direction = info.rotation * Vector3.forward;
        return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Checks that each neighbouring pair of headings, in the given order, differs by the given
    /// angle to two decimal places. The difference passes through Atan2 of its sine and cosine,
    /// which wraps it into −180 to 180, and then through Abs. So a step from 170 to −170 counts as
    /// 20 rather than 340, and the fan may turn either way. With fewer than two shots nothing is
    /// checked.
    /// </summary>
    private static void Spaced(float degrees, IEnumerable<FireProjectileInfo> shots)
    {
        float[] headings = shots.Select(Heading).ToArray();
        for (int i = 1; i < headings.Length; i++)
        {
            Assert.Equal(degrees, Mathf.Abs(Mathf.Atan2(Mathf.Sin((headings[i] - headings[i - 1]) * Mathf.Deg2Rad), Mathf.Cos((headings[i] - headings[i - 1]) * Mathf.Deg2Rad)) * Mathf.Rad2Deg), 2);
        }
    }

    private static GravityOrb[] Orbs()
    {
        return OrbManager.instance.travellingOrbs.OfType<GravityOrb>().ToArray();
    }

    /// <summary>
    /// Creates a player at (−30, 0, 0) with zero health, placed beside a living player. The Single
    /// and count assertions then show that dead players are skipped.
    /// </summary>
    private static CharacterBody DeadPlayer()
    {
        CharacterBody dead = Game.Player(new Vector3(-30f, 0f, 0f));
        dead.healthComponent.health = 0f;
        return dead;
    }

    [Fact]
    public void HammerSlamBlastsOtherLevelsAndFiresWavesByPhase()
    {
        _ = Game.Started;
        int delayedEvents = 0;
        void Count() => delayedEvents++;
        // The blast prefab is shared across tests, so this counting listener is removed again at
        // the end. Every slam below, including the non-authority one, must raise its delayed event
        // exactly once.
        Effects.hammerBlastPrefab.GetComponent<DelayedEvent>().action.AddListener(Count);
        int slams = 0;
        foreach (int phase in new[] { 1, 3 })
        {
            Game.NewScene(1, phase);
            CharacterBody boss = Game.Boss();
            // Places players at heights 5, 50, 51 and 150, plus one 20 units to the side at height
            // 50. Only one extra blast above y 1 may result, centred over the muzzle at height 50.
            CharacterBody above = Game.Player(new Vector3(3f, 50f, 5f));
            Game.Player(new Vector3(4f, 51f, 5f));
            Game.Player(new Vector3(0f, 5f, 5f));
            Game.Player(new Vector3(20f, 50f, 5f));
            Game.Player(new Vector3(0f, 150f, 5f));
            Vector3 muzzle = new Vector3(0f, 0f, 5f);

            WeaponSlam slam = Game.Enter(boss, new WeaponSlam());
            StandInEngine.Step(51);

            Assert.True(slam.hasDoneBlastAttack);
            Assert.Equal(++slams, delayedEvents);
            Game.Near(muzzle, StandInEngine.gameObjects.Single(g => g && g.name == "BraleriaMithrixHammerBlastEffect(Clone)").transform.position);
            BlastAttack extra = BlastAttack.fired.Single(b => b.position.y > 1f);
            Game.Near(new Vector3(0f, 50f, 5f), extra.position);
            Assert.Equal((WeaponSlam.radius, boss.damage * WeaponSlam.damageCoefficient, TeamIndex.Monster, WeaponSlam.upwardForce), (extra.radius, extra.baseDamage, extra.teamIndex, extra.bonusForce.y));
            Assert.Single(EffectManager.spawned, e => e.prefab == WeaponSlam.weaponHitEffectPrefab && e.data.origin == above.corePosition);
            FireProjectileInfo[] fromMuzzle = Fired(WeaponSlam.waveProjectilePrefab).Where(f => f.position == muzzle).ToArray();
            FireProjectileInfo[] firePool = Fired(Projectiles.hammerFirePrefab);
            Assert.Empty(Fired(WeaponSlam.crystalProjectilePrefab));
            // Phase 3 adds a ring of ExitSkyLeap's count from the muzzle, 30° apart. These come on
            // top of WeaponSlam's own waves from the origin, plus one raised fire pool with triple
            // damage and ignite. Phase 1 keeps one fan of ten waves from −50° to 40° in 10° steps
            // and fires no pool.
            if (phase == 3)
            {
                Assert.Equal(ExitSkyLeap.waveProjectileCount, fromMuzzle.Length);
                Spaced(30f, fromMuzzle);
                Assert.Equal(WeaponSlam.waveProjectileCount, Fired(WeaponSlam.waveProjectilePrefab).Count(f => f.position == Vector3.zero));
                Assert.Equal(muzzle + Vector3.up * EntityStates.LunarExploderMonster.DeathState.projectileVerticalSpawnOffset, firePool.Single().position);
                Assert.Equal((3f * slam.damageStat, DamageType.IgniteOnHit), (firePool[0].damage, firePool[0].damageTypeOverride.Value.damageType));
            }
            else
            {
                Assert.Equal(new[] { -50f, -40f, -30f, -20f, -10f, 0f, 10f, 20f, 30f, 40f }, fromMuzzle.Select(f => System.MathF.Round(Heading(f))));
                Assert.Equal(WeaponSlam.waveProjectileCount, Fired(WeaponSlam.waveProjectilePrefab).Length);
                Assert.Empty(firePool);
            }
        }

        Game.NewScene();
        // With the server off and isAuthority false, the delayed event still fires, but no blast
        // attack or effect may appear.
        NetworkServer.active = false;
        Game.Player(new Vector3(3f, 50f, 5f));
        Game.Enter(Game.Boss(), new WeaponSlam { isAuthority = false });
        StandInEngine.Step(51);
        Assert.Equal(++slams, delayedEvents);
        Assert.Empty(BlastAttack.fired);
        Assert.Empty(EffectManager.spawned);
        Effects.hammerBlastPrefab.GetComponent<DelayedEvent>().action.RemoveListener(Count);
    }

    [Fact]
    public void SprintBashPullsPlayersOnceAndInPhaseThreeFiresPillars()
    {
        // The tuples read phase, karma and expected pillars, while NewScene takes karma first.
        // Phase 1 fires no pillars even at karma 5, while phase 3 fires 3 at karma 2 and 5 at
        // karma 3.
        foreach ((int phase, int karma, int pillars) in new[] { (1, 5, 0), (3, 2, 3), (3, 3, 5) })
        {
            Game.NewScene(karma, phase);
            CharacterBody boss = Game.Boss();
            CharacterBody player = Game.Player(new Vector3(0f, 0f, 30f));
            DeadPlayer();
            SprintBash bash = Game.Enter(boss, new SprintBash());

            // The attack is fired twice on purpose. Each call blasts, so there are two 5000-force
            // blasts, but the pull must stay a single orb and the pillar count must not double.
            bash.AuthorityFireAttack();
            bash.AuthorityFireAttack();

            Assert.Equal((5000f, 90f, 13f), (bash.pushAwayForce, SprintBash.waveProjectileArc, SprintBash.waveProjectileOffset));
            Assert.Equal(2, BlastAttack.fired.Count(b => b.baseForce == 5000f));
            GravityOrb orb = Orbs().Single();
            Assert.Equal((player, boss, new Vector3(0f, 1f, 3f)), (orb.targetBody, orb.attackerBody, orb.origin));
            Assert.Equal((player, boss), (player.GetComponent<GravityManager>().body, player.GetComponent<GravityManager>().attackerBody));
            FireProjectileInfo[] shots = Fired(Projectiles.flamePillarMovingPrefab);
            Assert.Equal(pillars, shots.Length);
            Spaced(18f, shots);
            Assert.All(shots, f => Assert.Equal((30f, 5f * boss.damage, 10f), (f.speedOverride, f.damage, Vector3.Distance(new Vector3(0f, 0f, 3f), f.position))));
            if (pillars > 0)
            {
                // Neighbouring pillars are 18° apart, and the first is at −9° times the count:
                // −27° for three pillars, −45° for five.
                Assert.Equal(-9f * pillars, Heading(shots[0]), 2);
            }
        }
    }

    [Fact]
    public void DashMovesAlongTheFlattenedFacingAndEndsAfterItsDuration()
    {
        Game.NewScene();
        CharacterBody boss = Game.Boss();
        // The facing is tilted upward, but the expected motion after one step lies on x only, so
        // the slide must drop the y part. The expected distance is the speed curve at 0.02 over
        // the duration, times 15 and times 0.02, and 28 steps in all return the state to Idle.
        boss.GetComponent<CharacterDirection>().forward = new Vector3(1f, 0.5f, 0f);
        Game.Enter(boss, new BaseSlideState());

        StandInEngine.Step(1);
        Game.Near(new Vector3(BaseSlideState.speedCoefficientCurve.Evaluate(0.02f / BaseSlideState.duration) * 15f * 0.02f, 0f, 0f), boss.characterMotor.rootMotion);
        StandInEngine.Step(27);
        Assert.IsType<Idle>(boss.GetComponent<EntityStateMachine>().state);
    }

    [Fact]
    public void HomingBombsHitThreeTimesAsHard()
    {
        Game.NewScene();
        CharacterBody boss = Game.Boss();

        Game.Enter(boss, new FireHomingBombs());

        Assert.Equal(3f * boss.damage, Fired(FireHomingBombs.projectilePrefab).Single().damage);
    }

    [Fact]
    public void HurtShardsFireThreeSpikesAndPlainShardsHitSofter()
    {
        // At attack speed 2 the state lasts 0.6 s, and at 5 it lasts 0.5 s. The angle check rounds
        // each spike's angle from +z to 0.1° and sorts the angles, so the spikes may fire in any
        // order.
        foreach ((float attackSpeed, float duration) in new[] { (2f, 0.6f), (5f, 0.5f) })
        {
            Game.NewScene();
            CharacterBody hurt = Game.Boss(RoR2_Base_Brother.BrotherHurtMaster_prefab);
            hurt.attackSpeed = attackSpeed;

            FireLunarShardsHurt shards = Game.Enter(hurt, new FireLunarShardsHurt());

            Assert.Equal(duration, shards.duration, 4);
            FireProjectileInfo[] spikes = Fired(Projectiles.hurtSpikePrefab);
            Assert.All(spikes, f => Assert.Equal((new Vector3(-1f, 2f, 1f), 0.25f * hurt.damage, true, 80f, hurt.gameObject), (f.position, f.damage, f.useSpeedOverride, f.speedOverride, f.owner)));
            Assert.Equal(new[] { 20.6f, 20.6f, 25f }, spikes.Select(f => System.MathF.Round(Vector3.Angle(Vector3.forward, f.rotation * Vector3.forward) * 10f) / 10f).OrderBy(a => a));
            Assert.Empty(Fired(FireLunarShards.projectilePrefab));
        }

        // No new scene is opened, so this boss joins the last loop scene. The hurt boss there
        // fired no plain shards, so Single counts only this state's shot.
        CharacterBody boss = Game.Boss();
        Game.Enter(boss, new FireLunarShards());
        Assert.Equal(0.8f * boss.damage, Fired(FireLunarShards.projectilePrefab).Single().damage, 4);
    }

    [Fact]
    public void SkyLeapLandingSetsItsTimeSpiresArmorFirstRingUltAndConstructs()
    {
        // Karma 4 in phase 3 with four spires deployed expects 3.5 s and 1 spire; karma 3 in phase
        // 1 with none expects 2.9 s and 2. Both raise armor, fire one ring and add two exploder
        // masters. Only phase 3 swaps the special skill to the ult, with the state machine as
        // override source.
        foreach ((int karma, int phase, int deployed, float duration, int spires) in new[] { (4, 3, 4, 3.5f, 1), (3, 1, 0, 2.9f, 2) })
        {
            Game.NewScene(karma, phase);
            CharacterBody boss = Game.Boss();
            boss.master.deployableCounts[(int)DeployableSlot.BrotherSpire] = deployed;

            ExitSkyLeap leap = Game.Enter(boss, new ExitSkyLeap());

            Assert.Equal((duration, spires), (leap.duration, leap.spiresToSpawn));
            Assert.True(boss.HasBuff(RoR2Content.Buffs.ArmorBoost));
            Assert.Equal(ExitSkyLeap.waveProjectileCount, Fired(ExitSkyLeap.waveProjectilePrefab).Length);
            GenericSkill special = boss.skillLocator.special;
            Assert.Equal(phase == 3, special.skillDef == UltChannelState.replacementSkillDef && special.overridePriority == GenericSkill.SkillOverridePriority.Contextual && ReferenceEquals(special.overrideSource, boss.GetComponent<EntityStateMachine>()));
            Assert.Equal(2, CharacterMaster.readOnlyInstancesList.Count(m => m.name == "LunarExploderMaster(Clone)"));
        }

        // Entering the landing must kill a glass phantom owned by the boss and credit its owner,
        // with no ult and no exploders. The death handler is removed at once so it does not
        // outlive this test.
        Game.NewScene(0, 3);
        CharacterBody owner = Game.Boss();
        CharacterBody phantom = Game.Spawn("BrotherGlassBody", Vector3.zero);
        phantom.master.ownerMaster = owner.master;
        DamageReport death = null;
        void Died(DamageReport report) => death = report;
        GlobalEventManager.onCharacterDeathServer += Died;
        Game.Enter(phantom, new ExitSkyLeap());
        GlobalEventManager.onCharacterDeathServer -= Died;
        Assert.Equal((phantom, owner.gameObject), (death.victimBody, death.attacker));
        Assert.Null(phantom.skillLocator.special.skillDef);
        Assert.Equal(0, CharacterMaster.readOnlyInstancesList.Count(m => m.name == "LunarExploderMaster(Clone)"));
    }

    [Fact]
    public void SkyLeapRingsRepeatWithPillarsAndCrawlersButNeverTheGamesCrawlersOrMeteors()
    {
        // The tuples read karma, phase, steps until the second ring, pillars per ring and crawlers
        // per ring. Three steps before that count only the first ring of 12 exists, and right
        // after it both rings do. Karma 0 in phase 3 needs 77 steps, the others 62. Speed-60
        // pillars come with karma 6 or phase 3, and crawlers only with both.
        foreach ((int karma, int phase, int stepsForTwoRings, int pillarsPerRing, int crawlersPerRing) in new[] { (4, 1, 62, 0, 0), (0, 3, 77, 12, 0), (6, 1, 62, 12, 0), (6, 3, 62, 12, 12) })
        {
            Game.NewScene(karma, phase);
            CharacterBody boss = Game.Boss();
            ExitSkyLeap leap = Game.Enter(boss, new ExitSkyLeap());

            StandInEngine.Step(stepsForTwoRings - 3);
            Assert.Equal(12, Fired(ExitSkyLeap.waveProjectilePrefab).Length);
            StandInEngine.Step(3);
            Assert.Equal(24, Fired(ExitSkyLeap.waveProjectilePrefab).Length);
            Assert.Equal(2 * pillarsPerRing, Fired(Projectiles.flamePillarMovingPrefab).Count(f => f.speedOverride == 60f));
            Assert.Equal(2 * crawlersPerRing, Fired(Projectiles.shockwaveCrawlerLeft).Length);
            Assert.Equal(2 * crawlersPerRing, Fired(Projectiles.shockwaveCrawlerRight).Length);

            // Calling the game's own crawler and meteor-storm methods directly must fire nothing
            // and spawn no meteor storm.
            int before = ProjectileManager.instance.fired.Count;
            leap.FireCrawlersAuthority();
            leap.AttemptFireMeteorStormServer();
            Assert.Equal(before, ProjectileManager.instance.fired.Count);
            Assert.DoesNotContain(NetworkServer.spawned, g => g.name.StartsWith("BrotherMeteorStorm"));
        }
    }

    [Fact]
    public void TheGravityZoneBecomesOrbsForAirbornePlayersAtItsKarma()
    {
        // At exactly the required karma, only the airborne living player gets an orb, lasting the
        // hold duration. One karma below, nobody gets one, and no networked object is spawned
        // either way.
        foreach (int karma in new[] { EnterSkyLeap.requiredKarmaForGravZone, EnterSkyLeap.requiredKarmaForGravZone - 1 })
        {
            Game.NewScene(karma);
            CharacterBody boss = Game.Boss();
            CharacterBody airborne = Game.Player(new Vector3(0f, 10f, 20f));
            Game.Player(new Vector3(0f, 0f, 20f)).characterMotor.isGrounded = true;
            DeadPlayer();

            Game.Enter(boss, new EnterSkyLeap()).AttemptFireGravZoneAuthority();

            GravityOrb[] orbs = Orbs();
            Assert.Equal(karma == EnterSkyLeap.requiredKarmaForGravZone ? new[] { airborne } : new CharacterBody[0], orbs.Select(o => o.targetBody));
            Assert.All(orbs, o => Assert.Equal(HoldSkyLeap.duration, o.duration));
            Assert.Empty(NetworkServer.spawned);
        }
    }

    [Fact]
    public void SkyLeapBombsFallRoundTheArenaWithStaggeredFuses()
    {
        foreach (int karma in new[] { EnterSkyLeap.requiredKarmaForSkyLeapBombs - 1, EnterSkyLeap.requiredKarmaForSkyLeapBombs })
        {
            Game.NewScene(karma);
            CharacterBody boss = Game.Boss();
            // The arena centre is the scene's, named in its SceneInfo's child locator.
            GameObject scene = new GameObject("SceneInfo");
            scene.AddComponent<ChildLocator>();
            new GameObject("CenterOfArena").transform.parent = scene.transform;
            scene.transform.Find("CenterOfArena").position = new Vector3(100f, 0f, 100f);
            scene.AddComponent<SceneInfo>();

            EnterSkyLeap enter = Game.Enter(boss, new EnterSkyLeap());
            enter.AttemptFireSkyLeapBombsAuthority();

            FireProjectileInfo[] bombs = Fired(EnterSkyLeap.skyLeapBombPrefab);
            if (karma < EnterSkyLeap.requiredKarmaForSkyLeapBombs)
            {
                Assert.Empty(bombs);
                continue;
            }
            Vector3 center = new Vector3(100f, EnterSkyLeap.skyLeapBombHeightOffset, 100f);
            Assert.Equal(8, bombs.Select(b => b.position).Distinct().Count());
            Assert.All(bombs, b => Assert.Contains(b.position - center, bombPositions));
            // Fuses follow firing order: fuse i is the enter and hold durations plus 0.15·i minus
            // 0.2. If those durations sum to T, the first bomb's fuse is T − 0.2 and the eighth's
            // is T + 0.85. Close allows a difference of 1e-4.
            Assert.Equal(Enumerable.Range(0, 8).Select(i => enter.duration + HoldSkyLeap.duration + 0.15f * i - 0.2f), bombs.Select(b => b.fuseOverride), new Close());
            Assert.All(bombs, b => Assert.Equal((true, DamageType.BypassOneShotProtection, DamageSource.Special, boss.gameObject), (b.useFuseOverride, b.damageTypeOverride.Value.damageType, b.damageTypeOverride.Value.damageSource, b.owner)));
        }
    }

    [Fact]
    public void ABombBreaksIntoThreeDelayedCrystalRingsUnlessItsOwnerIsGone()
    {
        Game.NewScene();
        // The ground plane sits at −2, so the crystal rings land at y −2 under the bomb at (10, 5,
        // 10).
        Physics.ground.Add(new GroundPlane { height = -2f });
        CharacterBody boss = Game.Boss();
        SkyLeapBomb Bomb()
        {
            EntityStateMachine bomb = new GameObject("Bomb").AddComponent<EntityStateMachine>();
            bomb.transform.position = new Vector3(10f, 5f, 10f);
            SkyLeapBomb state = new SkyLeapBomb { ownerBody = boss };
            bomb.SetState(state);
            return state;
        }

        Bomb().FireRingAuthority();

        Assert.Single(EffectManager.spawned, e => e.prefab == SkyLeapBomb.explosionEffectPrefab && e.data.origin == new Vector3(10f, 5f, 10f));
        // Each 13-step wait must add exactly one ring of ten. Skip drops ten records per earlier
        // ring, so ring 2 reads records 10 to 19 and ring 3 reads records 20 to 29.
        foreach ((int ring, float radius, float turn) in new[] { (1, 10f, 0f), (2, 16f, 18f), (3, 22f, 0f) })
        {
            StandInEngine.Step(13);
            FireProjectileInfo[] crystals = Fired(WeaponSlam.crystalProjectilePrefab).Skip(10 * (ring - 1)).ToArray();
            Assert.Equal(10, crystals.Length);
            Assert.All(crystals, c => Assert.Equal((radius, -2f, false, DamageType.LunarRuin, boss.damage * WeaponSlam.crystalProjectileDamage),
                (System.MathF.Round(Vector3.Distance(new Vector3(10f, -2f, 10f), c.position) * 100f) / 100f, c.position.y, c.crit, c.damageTypeOverride.Value.damageType, c.damage)));
            Vector3 first = crystals[0].position - new Vector3(10f, -2f, 10f);
            Assert.Equal(turn, System.MathF.Round(Mathf.Atan2(first.x, first.z) * Mathf.Rad2Deg));
        }

        // A second bomb's owner is destroyed right after it fires, and 50 steps later the total is
        // still 30. So that bomb's delayed rings never come.
        Bomb().FireRingAuthority();
        Object.Destroy(boss.gameObject);
        StandInEngine.Step(50);
        Assert.Equal(30, Fired(WeaponSlam.crystalProjectilePrefab).Length);
    }

    [Fact]
    public void UltWavesGrowWithKarmaAndItsExitCapsTheSpires()
    {
        Vector3 origin = new Vector3(5f, 0f, 5f);
        // Karma 8 expects 12 waves per side at 30° and 3 spires; karma 6 expects nine at 40° and
        // none. 12 × 30 and 9 × 40 both make 360°. Only one of the two FireWave calls counts in
        // wavesFired. The record holds 2 × count + 8 projectiles, 32 or 26, all fired from the
        // origin.
        foreach ((int karma, int count, float angle, int spires) in new[] { (8, 12, 30f, 3), (6, 9, 40f, 0) })
        {
            Game.NewScene(karma);
            CharacterBody boss = Game.Boss();
            UltChannelState ult = Game.Enter(boss, new UltChannelState());

            ult.FireWave(origin, false, true);
            ult.FireWave(origin, true, false);

            Assert.Equal(1, ult.wavesFired);
            // The patterns are shared static data read after firing, so these checks show that
            // each karma sets its own values.
            Assert.Equal((count, angle), (UltChannelState.patternLeft.projectileData[0].projectileCount, UltChannelState.patternLeft.projectileData[0].angleOffset));
            Assert.Equal((count, angle), (UltChannelState.patternRight.projectileData[0].projectileCount, UltChannelState.patternRight.projectileData[0].angleOffset));
            Assert.Equal(2 * count + 8, ProjectileManager.instance.fired.Count);
            Assert.All(ProjectileManager.instance.fired, f => Assert.Equal(origin, f.info.position));
            Assert.Equal(spires, Game.Enter(boss, new UltExitState()).spiresToSpawn);
        }
    }

    [Fact]
    public void StaggerArmorsTheBossOnTheServerAndSuperArmorDoesNothing()
    {
        Game.NewScene();
        CharacterBody boss = Game.Boss();

        Game.Enter(boss, new StaggerEnter());
        Assert.Equal(4f, boss.timedBuffs.Single(t => t.buffIndex == RoR2Content.Buffs.ArmorBoost.buffIndex).totalDuration);

        CharacterBody other = Game.Boss();
        // This second boss's super armor controller has just seen damage. With the server off, the
        // stagger must still add no armor boost.
        other.gameObject.AddComponent<BrotherSuperArmorController>().OnDamageDealtServer(new DamageReport(new DamageInfo(), other.healthComponent, 1f));
        NetworkServer.active = false;
        Game.Enter(other, new StaggerEnter());
        Assert.False(other.HasBuff(RoR2Content.Buffs.ArmorBoost));
    }

    /// <summary>
    /// Sets the animator float fist.hitBoxActive to 1 and runs one step. The fist-slam tests call
    /// this to make the slam land.
    /// </summary>
    private static void Slam(FistSlam slam)
    {
        slam.modelAnimator.SetFloat("fist.hitBoxActive", 1f);
        StandInEngine.Step(1);
    }

    [Fact]
    public void BuffedFistSlamRaisesTwoPillarRingsAndACrystalRing()
    {
        Game.NewScene(0, 3);
        CharacterBody boss = Game.Boss();
        // In phase 3 the buff makes the slam last 6 s, three times the base 2 s. It also expects a
        // 3 s armor boost and a charge effect on MuzzleRight whose particle duration is scaled by
        // 6 / 2.8.
        boss.AddBuff(Buffs.FireWaveBuff);

        FistSlam slam = Game.Enter(boss, new FistSlam());

        Assert.Equal((2f, 10, 0.02f, 10f, 5f, 0.5f, 10f), (FistSlam.baseDuration, FistSlam.waveProjectileCount, FistSlam.healthCostFraction, FistSlam.damageCoefficient, FistSlam.waveProjectileDamageCoefficient, FistSlam.waveProjectileForce, FistSlam.forceMagnitude));
        Assert.Equal(6f, slam.duration);
        Assert.Single(EffectManager.spawned, e => e.prefab == Effects.fireWaveEffect);
        Assert.Equal(3f, boss.timedBuffs.Single(t => t.buffIndex == RoR2Content.Buffs.ArmorBoost.buffIndex).totalDuration);
        Assert.Equal(boss.modelLocator.modelTransform.Find("MuzzleRight"), slam.chargeInstance.transform.parent);
        Assert.Equal(6f / 2.8f, slam.chargeInstance.GetComponent<ScaleParticleSystemDuration>().newDuration, 4);

        Slam(slam);
        // Landing spends the buff and restores one secondary stock; this empowered landing has no
        // blast attack.
        Assert.False(boss.HasBuff(Buffs.FireWaveBuff));
        FireProjectileInfo[] firstRing = Fired(Projectiles.flamePillarMovingPrefab);
        Assert.Equal(pillarRingCount, firstRing.Length);
        Spaced(360f / pillarRingCount, firstRing);
        Assert.All(firstRing, f => Assert.Equal((50f, 14f * boss.damage), (f.speedOverride, f.damage)));
        FireProjectileInfo[] crystals = Fired(Projectiles.fireRingCrystalPrefab);
        Assert.Equal(12, crystals.Length);
        Spaced(30f, crystals);
        Assert.All(crystals, c => Assert.Equal(20f, Vector3.Distance(boss.footPosition, c.position), 3));
        Assert.Equal(1, boss.skillLocator.secondary.stock);
        Assert.Empty(BlastAttack.fired);
        StandInEngine.Step(30);
        FireProjectileInfo[] secondRing = Fired(Projectiles.flamePillarMovingPrefab).Skip(pillarRingCount).ToArray();
        Assert.Equal(pillarRingCount, secondRing.Length);
        // A second pillar ring follows 30 steps later, turned half a spacing from the first. With
        // 12 pillars, for example, the spacing would be 30° and the turn 15°.
        Assert.Equal(180f / pillarRingCount, Heading(secondRing[0]) - Heading(firstRing[0]), 2);

        Game.NewScene(0, 3);
        // With the server off and no authority, the buff is kept and no stock is given. Nothing is
        // fired and no slam impact effect appears, even after the same 30 steps.
        NetworkServer.active = false;
        boss = Game.Boss();
        boss.AddBuff(Buffs.FireWaveBuff);
        Slam(Game.Enter(boss, new FistSlam { isAuthority = false }));
        StandInEngine.Step(30);
        Assert.True(boss.HasBuff(Buffs.FireWaveBuff));
        Assert.Equal(0, boss.skillLocator.secondary.stock);
        Assert.Empty(ProjectileManager.instance.fired);
        Assert.DoesNotContain(EffectManager.spawned, e => e.prefab == FistSlam.slamImpactEffect);
    }

    [Fact]
    public void PlainFistSlamCostsHealthBlastsAndFiresWavesOnce()
    {
        Game.NewScene();
        CharacterBody boss = Game.Boss();
        FistSlam slam = Game.Enter(boss, new FistSlam());
        Assert.Equal(2f, slam.duration);
        Assert.Empty(EffectManager.spawned);

        // Two hit-box steps must still produce a single blast, and the 2% health cost is paid
        // once, leaving 0.98 of full health.
        Slam(slam);
        Slam(slam);

        Assert.Equal(0.98f * boss.healthComponent.fullHealth, boss.healthComponent.health, 3);
        BlastAttack blast = BlastAttack.fired.Single();
        Assert.Equal((new Vector3(1f, 2f, 1f), 10f * slam.damageStat, FistSlam.radius, FistSlam.forceMagnitude), (blast.position, blast.baseDamage, blast.radius, blast.baseForce));
        FireProjectileInfo[] waves = Fired(FistSlam.waveProjectilePrefab);
        Assert.Equal(10, waves.Length);
        Spaced(36f, waves);
        Assert.All(waves, w => Assert.Equal(5f * boss.damage, w.damage));
        FireProjectileInfo[] ring = Fired(ExitSkyLeap.waveProjectilePrefab);
        Assert.Equal(ExitSkyLeap.waveProjectileCount, ring.Length);
        Assert.All(ring, w => Assert.Equal((2.5f * boss.damage, new Vector3(1f, 2f, 1f), false), (w.damage, w.position, w.damageTypeOverride.HasValue)));
        StandInEngine.Step(105);
        Assert.IsType<Idle>(boss.GetComponent<EntityStateMachine>().state);

        Game.NewScene(FistSlam.requiredKarmaForCrawlers);
        boss = Game.Boss();
        // The shared waveCounter is zeroed before the two slams, so their expected crystal indices
        // start from a known count.
        waveCounter = 0;
        // At this karma each slam fires 12 waves, every third one a crystal wave. The first slam
        // puts them at 2, 5, 8 and 11 and the second at 1, 4, 7 and 10. So the pattern carries on
        // from one slam to the next instead of restarting.
        foreach (int[] crystalWaves in new[] { new[] { 2, 5, 8, 11 }, new[] { 1, 4, 7, 10 } })
        {
            ProjectileManager.instance.fired.Clear();
            Slam(Game.Enter(boss, new FistSlam()));
            FireProjectileInfo[] mixed = ProjectileManager.instance.fired.Select(f => f.info).Where(f => f.projectilePrefab == FistSlam.waveProjectilePrefab || f.projectilePrefab == Projectiles.fistCrystalWavePrefab).ToArray();
            Assert.Equal(12, mixed.Length);
            Assert.Equal(crystalWaves, Enumerable.Range(0, 12).Where(i => mixed[i].projectilePrefab == Projectiles.fistCrystalWavePrefab));
        }
        // Unlike the plain slam above, these two slams cost no health.
        Assert.Equal(boss.healthComponent.fullHealth, boss.healthComponent.health);
    }

    [Fact]
    public void WispAttackOnlyGrantsTheFireWaveBuff()
    {
        Game.NewScene();
        CharacterBody boss = Game.Boss();

        Game.Enter(boss, new LunarWispAttack());
        Assert.True(boss.HasBuff(Buffs.FireWaveBuff));
        StandInEngine.Step(1);

        Assert.IsType<Idle>(boss.GetComponent<EntityStateMachine>().nextState);
        Assert.Empty(ProjectileManager.instance.fired);
    }

    [Fact]
    public void MortarStormPullsPlayersAndDropsThreeUltBurstsAroundTheTarget()
    {
        Game.NewScene();
        Physics.ground.Add(new GroundPlane { height = 0f });
        CharacterBody hurt = Game.Boss(RoR2_Base_Brother.BrotherHurtMaster_prefab);
        CharacterBody player = Game.Player(new Vector3(20f, 5f, 20f));
        DeadPlayer();
        GameObject ultProjectile = UltChannelState.patternLeft.projectileData[0].projectilePrefab;

        Game.Enter(hurt, new LunarExploderMortarStorm());

        Assert.Equal((player, new Vector3(0f, 3f, 0f)), (Orbs().Single().targetBody, Orbs().Single().origin));
        // The step counts are cumulative: 36, 40, 80 and 120. Nothing is fired by 36 steps, the
        // first burst of six comes by 40, and then one more burst comes every 40 steps.
        foreach ((int steps, int bursts) in new[] { (36, 0), (4, 1), (40, 2), (40, 3) })
        {
            StandInEngine.Step(steps);
            Assert.Equal(6 * bursts, Fired(ultProjectile).Length);
        }
        FireProjectileInfo[] shots = Fired(ultProjectile);
        Spaced(60f, shots.Take(6));
        // Takes the first shot of each burst relative to the player's ground point (20, 0, 20),
        // and these must match the pizzaLocations offsets. Both sides are sorted by x, so burst
        // order does not matter.
        Assert.Equal(pizzaLocations.OrderBy(p => p.x), new[] { 0, 6, 12 }.Select(i => shots[i].position - new Vector3(20f, 0f, 20f)).OrderBy(p => p.x));
        StandInEngine.Step(25);
        Assert.Equal(18, Fired(ultProjectile).Length);
        Assert.IsType<Idle>(hurt.GetComponent<EntityStateMachine>().state);

        CharacterBody enemy = Game.Player(new Vector3(-40f, 0f, -40f));
        // Once the AI's current enemy is set, the next storm's first burst centres on that enemy
        // instead.
        hurt.master.GetComponent<BaseAI>().currentEnemy = new BaseAI.Target { characterBody = enemy };
        ProjectileManager.instance.fired.Clear();
        Game.Enter(hurt, new LunarExploderMortarStorm());
        StandInEngine.Step(40);
        Assert.Contains(Fired(ultProjectile)[0].position - enemy.transform.position, pizzaLocations);
    }

    [Fact]
    public void GiftSendsGravityOrbsInsteadOfItems()
    {
        Game.NewScene();
        CharacterBody boss = Game.Boss();
        CharacterBody player = Game.Player(new Vector3(0f, 0f, 10f));
        DeadPlayer();

        // The gift adds no item; the living player gets a gravity orb from the boss's core
        // instead, lasting 1 s.
        Game.Enter(boss, new GiftItem()).SendItemServer();

        Assert.Equal(0, player.inventory.GetItemCountEffective(RoR2Content.Items.BoostHp));
        GravityOrb orb = Orbs().Single();
        Assert.Equal((player, boss.corePosition, 1f), (orb.targetBody, orb.origin, orb.duration));

        Game.NewScene();
        NetworkServer.active = false;
        Game.Player(new Vector3(0f, 0f, 10f));
        Game.Enter(Game.Boss(), new GiftItem()).SendItemServer();
        Assert.Empty(Orbs());
    }

    /// <summary>
    /// Compares floats for sequence asserts, treating values within 1e-4 as equal. GetHashCode
    /// returns 0 for every value, so near but unequal floats never fall into different hash
    /// buckets, and Equals always decides.
    /// </summary>
    private class Close : IEqualityComparer<float>
    {
        public bool Equals(float x, float y) => Mathf.Abs(x - y) < 1e-4f;
        public int GetHashCode(float value) => 0;
    }
}
