/*
 * Checks the boss changes from two sides: first it reads patched prefabs, AI skill drivers,
 * projectiles and skill assets through StandInCatalog once the game has started, then it spawns
 * bodies and checks runtime behaviour. The runtime checks cover damage capping, freeze immunity,
 * fog, stat recalculation, shield and skill recharge, and the max-karma subtitle. Asset and Driver
 * read prefab data, while Target and HealthLost build a body with 10000 health and measure what a
 * single hit removes. Each fact that spawns a body first calls Game.NewScene with the karma or
 * phase under test.
 */
using System.Linq;
using EntityStates.BrotherMonster;
using EntityStates.Missions.BrotherEncounter;
using PrimordialMithrix.Changes;
using PrimordialMithrix.Modules;
using RoR2;
using RoR2.CharacterAI;
using RoR2.EntityLogic;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using Xunit;
using static PrimordialMithrix.Changes.Main;

public class BossTests
{
    /// <summary>
    /// Casts whatever StandInCatalog returns for the key to GameObject, so a key naming a
    /// non-prefab asset fails with a cast exception rather than returning null.
    /// </summary>
    private static GameObject Asset(string key)
    {
        return (GameObject)StandInCatalog.Load(key);
    }

    /// <summary>
    /// Single throws unless exactly one AISkillDriver on the master carries that custom name, so a
    /// renamed or duplicated driver fails the test here.
    /// </summary>
    private static float Driver(string master, string driverName)
    {
        return Asset(master).GetComponents<AISkillDriver>().Single(d => d.customName == driverName).maxUserHealthFraction;
    }

    [Fact]
    public void StartEditsTheBossAssetsItsAIAndItsProjectiles()
    {
        // The property is read and discarded only for its side effect, so the assertions below see
        // assets as they are after the game has started.
        _ = Game.Started;

        Assert.Equal(1200f, Asset(RoR2_Base_Brother.BrotherBody_prefab).GetComponent<CharacterBody>().baseMaxHealth);
        Assert.Equal(360f, Asset(RoR2_Base_Brother.BrotherBody_prefab).GetComponent<CharacterBody>().levelMaxHealth);
        Assert.Equal(2f, Asset(RoR2_Base_Brother.BrotherHurtBody_prefab).GetComponent<CharacterBody>().baseMoveSpeed);
        // Every entry of the ult pattern is expected to fire 4 projectiles spaced 90 degrees
        // apart.
        Assert.All(((BrotherUltPattern)StandInCatalog.Load(RoR2_Base_Brother.Ult_default_asset)).projectileData, d => Assert.Equal((4, 90f), (d.projectileCount, d.angleOffset)));
        Assert.Equal("God of Design", Language.GetString("BRALERIA_MITHRIX_MAXKARMASUBTITLE"));

        Assert.True(Asset(RoR2_Base_Brother.BrotherMaster_prefab).GetComponent<BaseAI>().prioritizePlayers);
        Assert.True(Asset(RoR2_Base_Brother.BrotherHurtMaster_prefab).GetComponent<BaseAI>().prioritizePlayers);
        // Health fractions are compared against 1, so 0.85 means the driver is only chosen once
        // the boss is at or below 85% health, and PositiveInfinity removes the health condition.
        Assert.Equal(0.85f, Driver(RoR2_Base_Brother.BrotherMaster_prefab, "Leap to Center"));
        Assert.Equal(0.9f, Driver(RoR2_Base_Brother.BrotherMaster_prefab, "CastUlt"));
        Assert.Equal(70f, Asset(RoR2_Base_Brother.BrotherMaster_prefab).GetComponents<AISkillDriver>().Single(d => d.customName == "SprintBash").maxDistance);
        Assert.Equal(float.PositiveInfinity, Driver(RoR2_Base_Brother.BrotherMaster_prefab, "Sprint"));
        Assert.Equal(float.PositiveInfinity, Driver(RoR2_Base_Brother.BrotherHurtMaster_prefab, "SlamGround"));
        Assert.All(new[] { "HealBeam", "MortarStorm", "LaserStorm" }, d => Assert.Equal(0.65f, Driver(RoR2_Base_Brother.BrotherHurtMaster_prefab, d)));
        // No throne driver may keep a health gate.
        Assert.All(Asset(RoR2_Base_Brother.BrotherThroneMaster_prefab).GetComponents<AISkillDriver>(), d => Assert.Equal(float.PositiveInfinity, d.maxUserHealthFraction));

        GameObject wave = Asset(RoR2_Base_Brother.BrotherSunderWave_prefab);
        GameObject energizedWave = Asset(RoR2_Base_Brother.BrotherSunderWave__Energized_prefab);
        // The sunder waves must carry no character controllers.
        Assert.Null(wave.GetComponent<ProjectileCharacterController>());
        Assert.Null(wave.GetComponent<CharacterController>());
        Assert.Null(energizedWave.GetComponent<ProjectileCharacterController>());
        Assert.Equal((6f, 60f, 5f), (wave.GetComponent<ProjectileShockwaveController>().lifetime, wave.GetComponent<ProjectileShockwaveController>().velocity, wave.GetComponent<ProjectileShockwaveController>().heightLeniancy));
        Assert.Equal((5f, 50f, 15f), (energizedWave.GetComponent<ProjectileShockwaveController>().lifetime, energizedWave.GetComponent<ProjectileShockwaveController>().velocity, energizedWave.GetComponent<ProjectileShockwaveController>().heightLeniancy));
        // The wave starts thin on X and Z, and the widening settings below grow those two axes at
        // rate 1 up to 5 while Y stays at 1.
        Assert.Equal(new Vector3(0.1f, 1f, 0.1f), wave.transform.localScale);
        ProjectileScaleOverLifetime widening = wave.GetComponent<ProjectileScaleOverLifetime>();
        Assert.Equal((true, false, true, 1f, 5f, 1f, 5f), (widening.expandX, widening.expandY, widening.expandZ, widening.scaleRate, widening.maxXScale, widening.maxYScale, widening.maxZScale));
        GameObject ghost = Asset(RoR2_Base_Brother.BrotherSunderWaveGhost_prefab);
        // The ghost inherits the projectile scale, so its visuals follow the widening wave.
        Assert.True(ghost.GetComponent<ProjectileGhostController>().inheritScaleFromProjectile);
        Assert.All(ghost.GetComponentsInChildren<ParticleSystem>(), p => Assert.Equal((6f, 100), (p.main.duration, p.main.maxParticles)));
        Assert.All(ghost.GetComponentsInChildren<ParticleSystemRenderer>(), r => Assert.Equal((0.2f, 1f), (r.minParticleSize, r.maxParticleSize)));

        // The same light and steering values are checked on the two shard prefabs and the hurt
        // spike built in Projectiles.
        foreach (GameObject shard in new[] { Asset(RoR2_Base_Brother.LunarShardProjectile_prefab), Asset(RoR2_Base_Brother_Karma.LunarShardProjectileKarma_prefab), Projectiles.hurtSpikePrefab })
        {
            Light light = shard.GetComponent<Light>();
            Assert.Equal((new Color(0.4f, 0.7f, 1f), 7f, 10f), (light.color, light.range, light.intensity));
            ProjectileSteerTowardTarget steer = shard.GetComponent<ProjectileSteerTowardTarget>();
            // Rotation speed starts at 200 and the change rate is -450, bounded below by 0, so as
            // configured steering fades out after about 200 / 450 ≈ 0.44 seconds.
            Assert.Equal((true, 0f, 200f, 200f, -450f), (steer.modifySpeedOverTime, steer.minRotationSpeed, steer.maxRotationSpeed, steer.rotationSpeed, steer.rotationChangePerSecond));
            ProjectileIncreaseSpeedOverTime speedUp = shard.GetComponent<ProjectileIncreaseSpeedOverTime>();
            // Only the hurt spike is expected to lack the speed-up component; the two shards must
            // go from 50 to 150 at 200 per second.
            Assert.True(shard == Projectiles.hurtSpikePrefab ? speedUp == null : (speedUp.baseSpeed, speedUp.maxSpeed, speedUp.acceleration) == (50f, 150f, 200f));
        }
        Assert.NotNull(Asset(RoR2_Base_Brother.BrotherUltLineGhost_prefab).transform.Find("Size/IndicatorFX"));
        Assert.Null(Asset(RoR2_Base_Brother.BrotherUltLineGhost_prefab).transform.Find("Size/IndicatorFX/Decal"));
        Assert.Equal(2f, Asset(RoR2_Base_Brother_Karma.KarmaSpikeBreakEffect_prefab).GetComponent<ShakeEmitter>().wave.amplitude);
        Assert.Equal(float.PositiveInfinity, Asset(RoR2_Base_Brother.BrotherFirePillar_prefab).GetComponent<ProjectileDotZone>().lifetime);

        // fogPrefab, zonePrefab and their materials come from the static import of Main.
        FogDamageController fog = fogPrefab.GetComponent<FogDamageController>();
        // At the starting rate of 5% per second with 0.25 second ticks, each tick takes 1.25% of
        // health before the ramp adds 2.5% per second.
        Assert.Equal((0.05f, 0.25f, 0.025f, DamageColorIndex.Nearby, Buffs.CrippleFogDebuff, 0.5f),
            (fog.healthFractionPerSecond, fog.tickPeriodSeconds, fog.healthFractionRampCoefficientPerSecond, fog.tickDamageColorIndex, fog.dangerBuffDef, fog.dangerBuffDuration));
        // The inner zone uses radius 10 and the outer zone radius 300, and each range indicator
        // must be scaled to match its radius and parented to its zone.
        foreach ((GameObject zone, Material material, float radius) in new[] { (zonePrefab, zoneMat, 10f), (outerZonePrefab, outerZoneMat, 300f) })
        {
            SphereZone sphereZone = zone.GetComponent<SphereZone>();
            Assert.Equal((radius, 2f, Vector3.one * radius), (sphereZone.radius, sphereZone.indicatorSmoothTime, sphereZone.rangeIndicator.localScale));
            Assert.Same(zone.transform, sphereZone.rangeIndicator.parent);
            Assert.All(zone.GetComponentsInChildren<MeshRenderer>(), r => Assert.Same(material, r.material));
        }
        Assert.Equal(new Color(0f, 0f, 1f), outerZoneMat.color);
    }

    [Fact]
    public void OnLoadRetunesTheBossSkills()
    {
        _ = Game.Started;
        // The local helper casts the loaded asset to SkillDef, so a non-skill key fails at the
        // cast.
        SkillDef Skill(string key) => (SkillDef)StandInCatalog.Load(key);

        Assert.Equal(8f, Skill(RoR2_Base_Brother.SprintBash_asset).baseRechargeInterval);
        Assert.Equal(10f, Skill(RoR2_Base_Brother.ItemGift_asset).baseRechargeInterval);
        SkillDef fist = Skill(RoR2_Base_Brother.FistSlam_asset);
        // The fist slam holds and refills 3 charges and restocks fully whenever the skill is
        // assigned.
        Assert.Equal((5.5f, 3, 3, true), (fist.baseRechargeInterval, fist.baseMaxStock, fist.rechargeStock, fist.fullRestockOnAssign));
        SkillDef shards = Skill(RoR2_Base_Brother.FireLunarShardsHurt_asset);
        Assert.Equal((8f, 5, 5), (shards.baseRechargeInterval, shards.baseMaxStock, shards.rechargeStock));
        Assert.Equal(40f, Skill(RoR2_Base_Brother_Karma.LunarWispAttack_asset).baseRechargeInterval);
        Assert.Equal(20f, Skill(RoR2_Base_Brother_Karma.LunarExploderMortarStorm_asset).baseRechargeInterval);
        // These are static fields on entity state types, checked after the same startup as the
        // asset facts.
        Assert.Equal(5f, EnterSkyLeap.extraFusePerSkyLeapBomb);
        Assert.Equal(8, UltExitState.requiredKarmaForSpires);
    }

    /// <summary>
    /// Sets up a fresh scene at the given karma and places the body at the origin. Max health is
    /// forced to 10000 so the expected losses below are in fixed units, and health can be lowered
    /// to reach the low-health branches.
    /// </summary>
    private static HealthComponent Target(string bodyName, int karma, float health = 10000f)
    {
        Game.NewScene(karma);
        CharacterBody body = Game.Spawn(bodyName, Vector3.zero);
        body.maxHealth = 10000f;
        body.healthComponent.health = health;
        return body.healthComponent;
    }

    /// <summary>
    /// Applies a DamageInfo that has only its damage set and returns the drop in health, so armor
    /// or capping applied inside TakeDamage shows up as a smaller result.
    /// </summary>
    private static float HealthLost(HealthComponent target, float damage)
    {
        float before = target.health;
        target.TakeDamage(new DamageInfo { damage = damage });
        return before - target.health;
    }

    [Fact]
    public void BigHitsOnTheBossAreCappedWhenKarmaIsAboveZero()
    {
        // At karma 1 a 3000 hit costs 1350 health, while an 8000 hit costs only 500 more at 1850,
        // so past the cap extra damage counts at about a tenth.
        Assert.Equal(1350f, HealthLost(Target("BrotherBody", 1), 3000f), 2);
        Assert.Equal(1850f, HealthLost(Target("BrotherBody", 1), 8000f), 2);
        // The hurt boss at karma 8 loses less from the same 3000 hit at 3000 health (587.5) than
        // at 6500 health (775).
        Assert.Equal(587.5f, HealthLost(Target("BrotherHurtBody", 8, 3000f), 3000f), 2);
        Assert.Equal(775f, HealthLost(Target("BrotherHurtBody", 8, 6500f), 3000f), 2);
        // With karma 0, or on a non-boss body, the full 3000 is taken.
        Assert.Equal(3000f, HealthLost(Target("BrotherBody", 0), 3000f), 2);
        Assert.Equal(3000f, HealthLost(Target("LemurianBody", 8), 3000f), 2);

        // After a 5000 hit the adaptive armor value is expected to be 600 for the boss at karma 1,
        // 500 at karma 0 and 400 on a Lemurian.
        foreach ((string bodyName, int karma, float cap) in new[] { ("BrotherBody", 1, 600f), ("BrotherBody", 0, 500f), ("LemurianBody", 1, 400f) })
        {
            HealthComponent target = Target(bodyName, karma);
            target.TakeDamage(new DamageInfo { damage = 5000f });
            Assert.Equal(cap, target.adaptiveArmorValue, 2);
        }
    }

    [Fact]
    public void TheServerNeverFreezesTheBoss()
    {
        Game.NewScene();
        SetStateOnHurt boss = Game.Spawn("BrotherBody", Vector3.zero).GetComponent<SetStateOnHurt>();
        SetStateOnHurt other = Game.Spawn("LemurianBody", Vector3.zero).GetComponent<SetStateOnHurt>();

        // While the server is active, the boss's freeze duration stays at 0 and the other body
        // keeps its full 2 seconds.
        boss.SetFrozen(2f);
        other.SetFrozen(2f);
        Assert.Equal(0f, boss.frozenDuration);
        Assert.Equal(2f, other.frozenDuration);

        // With the server flag off, the boss is frozen like any other body, so the immunity only
        // applies on the server.
        UnityEngine.Networking.NetworkServer.active = false;
        boss.SetFrozen(3f);
        Assert.Equal(3f, boss.frozenDuration);
    }

    [Fact]
    public void FogSlowsAndWeakensAndTheHurtBossHitsHarderWhenLowAtMaxKarma()
    {
        Game.NewScene();
        CharacterBody player = Game.Player(Vector3.zero);
        player.baseArmor = 30f;
        // Armor drops from 30 to 10 and move speed to 3.5 under the fog debuff alone.
        player.AddBuff(Buffs.CrippleFogDebuff);
        player.RecalculateStats();
        Assert.Equal((3.5f, 10f), (player.moveSpeed, player.armor));
        // With Cripple also present the test expects speed 7 and armor 30.
        player.AddBuff(RoR2Content.Buffs.Cripple);
        player.RecalculateStats();
        Assert.Equal((7f, 30f), (player.moveSpeed, player.armor));

        // Cases pair karma and health with the expected damage multiplier: at karma 8, 30% health
        // gives 2x, 65% gives 1.25x and 66% gives none, and karma 7 gives none at any health.
        foreach ((int karma, float health, float multiplier) in new[] { (8, 3000f, 2f), (8, 6500f, 1.25f), (8, 6600f, 1f), (7, 3000f, 1f) })
        {
            HealthComponent boss = Target("BrotherHurtBody", karma, health);
            // RecalculateStats rebuilds max health from these fields, so they pin it at 10000 and
            // keep the chosen health at the intended fraction.
            boss.body.baseMaxHealth = 10000f;
            boss.body.levelMaxHealth = 0f;
            boss.body.RecalculateStats();
            Assert.Equal(boss.body.baseDamage * multiplier, boss.body.damage, 3);
        }
    }

    [Fact]
    public void RecalculateStatsGivesTheBossGentlerRegenAndOneExtraJump()
    {
        // The boss should regenerate at 0.75 of base regen and get 2 jumps, while the Lemurian
        // control keeps full regen and 1 jump.
        foreach ((string bodyName, float regenMultiplier, int jumps) in new[] { ("BrotherBody", 0.75f, 2), ("LemurianBody", 1f, 1) })
        {
            Game.NewScene(6);
            CharacterBody body = Game.Spawn(bodyName, Vector3.zero);
            body.RecalculateStats();
            Assert.Equal(body.baseRegen * regenMultiplier, body.regen, 4);
            Assert.Equal(jumps, body.maxJumpCount);
        }
    }

    [Fact]
    public void PhaseTwoGolemsRechargeShieldsSlowerAndSkillsFasterWithAdaptiveArmor()
    {
        // Phase 2 golems should recharge 10 shield per second out of 100; a phase 3 golem and a
        // phase 2 Lemurian both recharge at 50.
        foreach ((string bodyName, int phase, float rate) in new[] { ("LunarGolemBody", 2, 10f), ("LunarGolemBody", 3, 50f), ("LemurianBody", 2, 50f) })
        {
            Game.NewScene(0, phase);
            CharacterBody body = Game.Spawn(bodyName, Vector3.zero);
            body.maxShield = 100f;
            body.healthComponent.ServerFixedUpdate();
            Assert.Equal(rate, body.healthComponent.shieldRechargeRate, 3);
        }

        Game.NewScene();
        CharacterBody golem = Game.Spawn("LunarGolemBody", Vector3.zero);
        golem.inventory.GiveItemPermanent(RoR2Content.Items.BoostAttackSpeed, 5);
        // With attack-speed boosts only, one second of recharge advances the stopwatch by exactly
        // 1.
        golem.skillLocator.primary.RunRecharge(1f, false);
        Assert.Equal(1f, golem.skillLocator.primary.rechargeStopwatch, 4);
        // Once adaptive armor is added, the same second advances the secondary by 1.5.
        golem.inventory.GiveItemPermanent(RoR2Content.Items.AdaptiveArmor, 1);
        golem.skillLocator.secondary.RunRecharge(1f, false);
        Assert.Equal(1.5f, golem.skillLocator.secondary.rechargeStopwatch, 4);
    }

    [Fact]
    public void AtMaxKarmaTheBossJoinsWithTheGodOfDesignSubtitle()
    {
        // Only karma 8 should set the subtitle token when Phase4 adds the boss; karma 7 leaves it
        // null.
        foreach ((int karma, string subtitle) in new[] { (8, "BRALERIA_MITHRIX_MAXKARMASUBTITLE"), (7, null) })
        {
            Game.NewScene(karma);
            CharacterBody boss = Game.Spawn("BrotherBody", Vector3.zero);
            new Phase4().OnMemberAddedServer(boss.master);
            Assert.Equal(subtitle, boss.subtitleNameToken);
        }
    }
}
