/*
 * Tests of the phase two lunar golem's barrage and of the gravity debuffs. Golems are spawned from
 * their spawn card, with the AI aimed at a given player and the four muzzles moved to known
 * corners around an aim origin at height 2. Gravity tests attach a GravityManager to a player by
 * hand or send a GravityOrb through OrbManager. Each test advances StandInEngine by frames, then
 * checks states, positions, buffs and health, and the records kept in BlastAttack.fired,
 * EffectManager.spawned and NetworkServer.spawned.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.BrotherMonster.Weapon.LunarGolem;
using EntityStates.GolemMonster;
using PrimordialMithrix.Modules;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Orbs;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static PrimordialMithrix.Changes.Main;

public class GolemAndGravityTests
{
    /// <summary>
    /// Muzzle order matters: index i is laser line i, and the muzzle flashes are expected in this
    /// same order.
    /// </summary>
    private static readonly string[] muzzles = { "MuzzleLT", "MuzzleRT", "MuzzleLB", "MuzzleRB" };

    /// <summary>
    /// A phase-two golem from its spawn card, its AI set on the enemy, its muzzles spread out.
    /// </summary>
    private static CharacterBody Golem(CharacterBody enemy)
    {
        CharacterMaster master = ((CharacterSpawnCard)StandInCatalog.Load(RoR2_Base_LunarGolem.cscLunarGolem_asset)).DoSpawn(Vector3.zero, Quaternion.identity, new DirectorSpawnRequest(null, null, null)).spawnedInstance.GetComponent<CharacterMaster>();
        master.GetComponent<BaseAI>().currentEnemy = new BaseAI.Target { characterBody = enemy };
        CharacterBody golem = master.GetBody();
        golem.GetComponent<InputBankTest>().aimOrigin = new Vector3(0f, 2f, 0f);
        for (int i = 0; i < 4; i++)
        {
            // Even indices sit at x -1 and odd ones at x 1, and the first two at y 3. That puts LT
            // at (-1, 3), RT at (1, 3), LB at (-1, 1) and RB at (1, 1).
            golem.modelLocator.modelTransform.Find(muzzles[i]).position = new Vector3(i % 2 == 0 ? -1f : 1f, i < 2 ? 3f : 1f, 0f);
        }
        return golem;
    }

    private static Transform Muzzle(CharacterBody golem, int i)
    {
        return golem.modelLocator.modelTransform.Find(muzzles[i]);
    }

    [Fact]
    public void InPhaseTwoTheGolemsDestroyStateOnlyCopiesStatsAndReturns()
    {
        // In phase 2 Destroy copies the attack speed, keeps the golem alive and queues Idle. In
        // phase 3 it copies the stat and the golem dies.
        foreach (int phase in new[] { 2, 3 })
        {
            Game.NewScene(0, phase);
            CharacterBody golem = Golem(Game.Player(Vector3.zero));
            golem.attackSpeed = 3f;

            Destroy destroy = Game.Enter(golem, new Destroy());
            StandInEngine.Step(1);

            Assert.Equal(3f, destroy.attackSpeedStat);
            Assert.Equal(phase == 2, golem.healthComponent.alive);
            Assert.Equal(phase == 2, golem.GetComponent<EntityStateMachine>().nextState is Idle);
        }
    }

    [Fact]
    public void ChargingTheBarrageDrawsFourAimLinesThatLockOnTheEnemy()
    {
        Game.NewScene(0, 2);
        // Ground at height 2, the same height as the aim origin.
        Physics.ground.Add(new GroundPlane { height = 2f });
        CharacterBody player = Game.Player(new Vector3(0f, 0f, 20f));
        CharacterBody golem = Golem(player);

        ChargeBarrage charge = Game.Enter(golem, new ChargeBarrage());

        Assert.Equal((1f, 0.3f, 0.2f), (FireBarrage.aimTime, FireBarrage.baseDuration, FireBarrage.baseAimDelay));
        // The charge shows no charge effect of its own; the aim lines stand in its place, each
        // parented to its muzzle.
        Assert.False(charge.chargeEffectInstance);
        GolemLaserManager lasers = golem.GetComponent<GolemLaserManager>();
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(Muzzle(golem, i), lasers.laserEffects[i].transform.parent);
            Assert.Equal("VultureHunterAimLaser(Clone)", lasers.laserEffects[i].name);
            Assert.Same(lasers.laserEffects[i].GetComponent<LineRenderer>(), lasers.laserLines[i]);
        }
        StandInEngine.Step(1);
        // The enemy is swapped after the first frame, yet the lines stay locked on the first
        // player.
        golem.master.GetComponent<BaseAI>().currentEnemy = new BaseAI.Target { characterBody = Game.Player(new Vector3(50f, 0f, 0f)) };
        StandInEngine.Step(24);

        Assert.Same(player, lasers.targetBody);
        Game.Near((player.corePosition - new Vector3(0f, 2f, 0f)).normalized, golem.GetComponent<InputBankTest>().aimDirection.normalized);
        Game.Near((player.corePosition - new Vector3(0f, 2f, 0f)).normalized, golem.GetComponent<CharacterDirection>().forward.normalized);
        // Line width grows from 0.1 to 0.2 of laserMaxWidth over the charge, in proportion to age
        // over duration.
        float width = (charge.age / charge.duration * 0.1f + 0.1f) * ChargeLaser.laserMaxWidth;
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(width, lasers.laserLines[i].startWidth, 4);
            Game.Near(Muzzle(golem, i).position, lasers.laserLines[i].GetPosition(0));
            // Top lines end at y 2 and bottom lines at y 0, while each laser point stays on the
            // player's core.
            Assert.Equal(i < 2 ? 2f : 0f, lasers.laserLines[i].GetPosition(1).y, 3);
            Game.Near(player.corePosition, lasers.laserPoints[i]);
        }
        Assert.InRange(width / ChargeLaser.laserMaxWidth, 0.1f, 0.2f);

        GameObject firstLine = lasers.laserEffects[0];
        // Entering the charge again reuses the existing line objects instead of making new ones.
        Game.Enter(golem, new ChargeBarrage());
        Assert.Same(firstLine, golem.GetComponent<GolemLaserManager>().laserEffects[0]);
    }

    [Fact]
    public void TheBarrageFiresFourBlastsAlongTheLockedLinesThenSelfDestructs()
    {
        foreach (int phase in new[] { 2, 3 })
        {
            Game.NewScene(0, phase);
            Physics.ground.Add(new GroundPlane { height = 0f });
            CharacterBody player = Game.Player(new Vector3(0f, 0f, 20f));
            CharacterBody golem = Golem(player);
            EntityStateMachine machine = golem.GetComponent<EntityStateMachine>();
            GolemLaserManager lasers = null;
            Game.Enter(golem, new ChargeBarrage());
            // After 77 frames the charge has handed over to the first FireBarrage shot. It is shot
            // 0 of refireCount 3, which makes four shots in all.
            StandInEngine.Step(77);
            lasers = golem.GetComponent<GolemLaserManager>();

            FireBarrage first = (FireBarrage)machine.state;
            Assert.Equal((0, 3), (first.refireIndex, FireBarrage.refireCount));
            Game.Near(lasers.laserDirections[0], first.initialAimRay.direction);
            player.transform.position = new Vector3(10f, 0f, 20f);
            StandInEngine.Step(5);
            Assert.Equal(((first.fixedAge - Time.fixedDeltaTime) / first.aimDelay * 1.5f + 0.2f) * ChargeLaser.laserMaxWidth, lasers.laserLines[0].startWidth, 4);
            Game.Near(new Vector3(0f, 0f, 20f), lasers.laserPoints[0]);
            Game.Near(new Vector3(10f, 0f, 20f), lasers.laserPoints[1]);

            List<System.Type> states = new List<System.Type>();
            for (int frame = 0; frame < 130; frame++)
            {
                StandInEngine.Step(1);
                states.Add(machine.state.GetType());
            }
            // In phase 2 Destroy returns to main on its first update; in phase 3 the game's Destroy kills the golem.
            Assert.Equal(new[] { typeof(FireBarrage), typeof(Destroy), typeof(Idle) }, states.Distinct());
            // Destroy lasts exactly one frame only in phase 2; in phase 3 the golem ends up dead.
            Assert.Equal(phase == 2, states.Count(s => s == typeof(Destroy)) == 1);
            Assert.Equal(phase == 2, golem.healthComponent.alive);
            Assert.Equal(4, BlastAttack.fired.Count);
            for (int i = 0; i < 4; i++)
            {
                BlastAttack blast = BlastAttack.fired[i];
                Assert.False(lasers.laserEffects[i].activeSelf);
                // Blasts have no falloff, deal golem damage times damageCoefficient and use 0.2 of
                // force as base force, with the full force as bonus force.
                Assert.Equal((BlastAttack.FalloffModel.None, golem.damage * FireBarrage.damageCoefficient, FireBarrage.force * 0.2f, FireBarrage.blastRadius), (blast.falloffModel, blast.baseDamage, blast.baseForce, blast.radius));
                Assert.Equal(FireBarrage.force, blast.bonusForce.magnitude, 2);
                Game.Near(i == 0 ? new Vector3(0f, 0f, 20f) : new Vector3(10f, 0f, 20f), blast.position, 0.05f);
            }
            // Shots alternate between the left and right fire animations.
            Assert.Equal(new[] { FireBarrage.FireLeftShotStateHash, FireBarrage.FireRightShotStateHash, FireBarrage.FireLeftShotStateHash, FireBarrage.FireRightShotStateHash },
                golem.modelLocator.modelTransform.GetComponent<Animator>().played.Select(p => p.stateNameHash));
            Assert.Equal(4, EffectManager.spawned.Count(e => e.prefab == FireBarrage.tracerEffectPrefab));
            Assert.Equal(4, EffectManager.spawned.Count(e => e.prefab == FireBarrage.hitEffectPrefab));
            Assert.Equal(new[] { "MuzzleLT", "MuzzleRT", "MuzzleLB", "MuzzleRB" }, EffectManager.spawned.Where(e => e.prefab == FireBarrage.effectPrefab).Select(e => e.muzzleName));
            // Each shot spawns one tracer, one hit effect and one muzzle flash, but a single dust
            // effect is spawned for the whole barrage.
            Assert.Single(EffectManager.spawned, e => e.prefab == FireBarrage.dustEffectPrefab);
        }

        Game.NewScene(0, 2);
        CharacterBody shooter = Golem(Game.Player(new Vector3(0f, 5f, 20f)));
        Game.Enter(shooter, new ChargeBarrage());
        // After 12 frames past the hand-over only the first shot has fired. With the target raised
        // and no ground plane added, its blast lands about 1002.5 units from the first line's
        // start.
        StandInEngine.Step(77 + 12);
        Vector3 start = shooter.GetComponent<GolemLaserManager>().laserLines[0].GetPosition(0);
        Assert.Equal(1002.5f, Vector3.Distance(start, BlastAttack.fired.Single().position), 1);
    }

    private static CharacterBody Pulled(Vector3 position, BuffDef debuff, out CharacterBody boss)
    {
        // Builds the boss and a player, adds the optional debuff, and wires a GravityManager by
        // hand to that player with the boss as attacker.
        boss = Game.Boss();
        CharacterBody player = Game.Player(position);
        if (debuff)
        {
            player.AddBuff(debuff);
        }
        GravityManager gravity = player.gameObject.AddComponent<GravityManager>();
        gravity.body = player;
        gravity.attackerBody = boss;
        return player;
    }

    [Fact]
    public void GravityOrbsTravelAndDebuffOnlyAirborneTargets()
    {
        Game.NewScene();
        CharacterBody boss = Game.Boss();
        CharacterBody airborne = Game.Player(new Vector3(0f, 0f, 100f));
        CharacterBody grounded = Game.Player(new Vector3(0f, 0f, -10f));
        grounded.characterMotor.isGrounded = true;
        CharacterBody intense = Game.Player(new Vector3(10f, 0f, 0f));
        intense.AddBuff(Buffs.GravityIntenseDebuff);
        GravityOrb Send(CharacterBody target, float duration)
        {
            GravityOrb orb = new GravityOrb { origin = Vector3.zero, target = target.mainHurtBox, targetBody = target, attackerBody = boss, duration = duration };
            OrbManager.instance.AddOrb(orb);
            return orb;
        }

        // An airborne target sent with duration 0 gets a 2 s flight. A grounded target keeps the 3
        // s it was given.
        Assert.Equal(2f, Send(airborne, 0f).duration, 4);
        Assert.Equal(3f, Send(grounded, 3f).duration);
        // A target already under the intense debuff does not get the plain debuff on arrival.
        Send(intense, 0f);
        Assert.Same(boss, airborne.GetComponent<GravityManager>().attackerBody);
        EffectManager.SpawnedEffect travel = EffectManager.spawned.First(e => e.prefab == Effects.gravityOrbEffect);
        Assert.Equal((2f, airborne.mainHurtBox), (travel.data.genericFloat, travel.data.hurtBox), new CloseTuple());
        // The debuff arrives between frames 95 and 105. No cleanse object exists before the
        // grounded orb lands.
        StandInEngine.Step(95);
        Assert.False(airborne.HasBuff(Buffs.GravityDebuff));
        StandInEngine.Step(10);
        Assert.True(airborne.HasBuff(Buffs.GravityDebuff));
        Assert.False(intense.HasBuff(Buffs.GravityDebuff));
        Assert.Empty(NetworkServer.spawned);

        // After the grounded target's orb lands, it gets a cleanse effect instead of the debuff,
        // and that effect follows its foot position.
        StandInEngine.Step(50);
        GameObject cleanse = NetworkServer.spawned.Single();
        Assert.Same(grounded, cleanse.GetComponent<GravityCleanseEffectManager>().body);
        Assert.False(grounded.HasBuff(Buffs.GravityDebuff));
        grounded.transform.position = new Vector3(5f, 0f, 5f);
        StandInEngine.Step(1);
        Game.Near(grounded.footPosition, cleanse.transform.position);
    }

    [Fact]
    public void GravityPullsHarderOverTimeAndALateLandingHurts()
    {
        Game.NewScene();
        CharacterBody player = Pulled(new Vector3(0f, 30f, 0f), Buffs.GravityDebuff, out CharacterBody boss);
        StandInEngine.Step(1);
        EffectManager.SpawnedEffect arrival = EffectManager.spawned.Single(e => e.prefab == Effects.gravityOrbArrivalEffect);
        // Arrival effect is scaled 6 and attached to the player.
        Assert.Equal((6f, player.gameObject), (arrival.data.scale, arrival.data.rootObject));
        Assert.Equal(-0.02f * 3000f * 0.02f, player.characterMotor.velocity.y, 3);
        // The plain debuff turns into the intense one between frames 149 and 151, and the
        // per-frame pull grows accordingly.
        StandInEngine.Step(148);
        Assert.True(player.HasBuff(Buffs.GravityDebuff));
        StandInEngine.Step(2);
        Assert.True(player.HasBuff(Buffs.GravityIntenseDebuff));
        Assert.False(player.HasBuff(Buffs.GravityDebuff));
        float before = player.characterMotor.velocity.y;
        StandInEngine.Step(1);
        Assert.Equal(-3.04f * 6000f * 0.02f, player.characterMotor.velocity.y - before, 0);
        StandInEngine.Step(47);
        // Landing under the intense debuff removes it and takes 40 health, leaving 60 of 100, with
        // one impact effect.
        player.characterMotor.isGrounded = true;
        StandInEngine.Step(1);
        Assert.False(player.HasBuff(Buffs.GravityIntenseDebuff));
        Assert.Equal(100f - ((4f - 3f) * 0.3f + 0.1f) * 100f, player.healthComponent.health, 1);
        Assert.Single(EffectManager.spawned, e => e.prefab == Effects.gravityImpactEffect);

        Game.NewScene();
        player = Pulled(new Vector3(0f, 30f, 0f), Buffs.GravityDebuff, out boss);
        StandInEngine.Step(50);
        // Landing early under the plain debuff removes it without damage and spawns a cleanse
        // effect.
        player.characterMotor.isGrounded = true;
        StandInEngine.Step(1);
        Assert.False(player.HasBuff(Buffs.GravityDebuff));
        Assert.Equal(100f, player.healthComponent.health);
        Assert.Same(player, NetworkServer.spawned.Single().GetComponent<GravityCleanseEffectManager>().body);

        Game.NewScene();
        player = Pulled(new Vector3(0f, 30f, 0f), Buffs.GravityIntenseDebuff, out boss);
        // Without a character motor the intense debuff is removed.
        Object.DestroyImmediate(player.characterMotor);
        StandInEngine.Step(1);
        Assert.False(player.HasBuff(Buffs.GravityIntenseDebuff));

        Game.NewScene();
        // With the server inactive there is no pull and no effect.
        NetworkServer.active = false;
        player = Pulled(new Vector3(0f, 30f, 0f), Buffs.GravityDebuff, out boss);
        StandInEngine.Step(10);
        Assert.Equal(0f, player.characterMotor.velocity.y);
        Assert.Empty(EffectManager.spawned);
    }

    [Fact]
    public void GravityDebuffsSpareTheirTargetFallDamage()
    {
        _ = Game.Started;
        foreach ((BuffDef debuff, float damageTaken) in new[] { (Buffs.GravityDebuff, 0f), (Buffs.GravityIntenseDebuff, 0f), ((BuffDef)null, 60f) })
        {
            Game.NewScene();
            CharacterBody player = Game.Player(Vector3.zero);
            if (debuff)
            {
                player.AddBuff(debuff);
            }

            // A landing at 80 downward speed takes 60 health normally and none under either
            // gravity debuff.
            new GameObject("Events").AddComponent<GlobalEventManager>().OnCharacterHitGroundServer(player, new CharacterMotor.HitGroundInfo { velocity = new Vector3(0f, -80f, 0f) });

            Assert.Equal(100f - damageTaken, player.healthComponent.health, 3);
        }
    }

    [Fact]
    public void DebuffsShowTheirTemporaryEffects()
    {
        Game.NewScene();
        CharacterBody player = Game.Player(Vector3.zero);

        player.AddBuff(Buffs.CrippleFogDebuff);
        player.AddBuff(Buffs.GravityDebuff);
        // Fog turns on the cripple and strong fog effects, and gravity turns on the transfer
        // effect. Removing the fog turns its two off.
        Assert.True(player.crippleEffect && player.voidFogStrongEffect && player.transferDebuffEffect);
        player.RemoveBuff(Buffs.CrippleFogDebuff);
        Assert.False(player.crippleEffect || player.voidFogStrongEffect);

        player.AddBuff(Buffs.GravityIntenseDebuff);
        // The intense debuff attaches a child effect object to the player while it lasts.
        Assert.NotNull(player.transform.Find("BraleriaMithrixGravityIntenseEffect(Clone)"));
        player.RemoveBuff(Buffs.GravityIntenseDebuff);
        Assert.Null(player.transform.Find("BraleriaMithrixGravityIntenseEffect(Clone)"));
    }

    private class CloseTuple : System.Collections.Generic.IEqualityComparer<(float, HurtBox)>
    {
        /// <summary>
        /// Floats match within 1e-4 and hurt boxes by equality. The constant hash makes every pair
        /// go through Equals.
        /// </summary>
        public bool Equals((float, HurtBox) x, (float, HurtBox) y) => Mathf.Abs(x.Item1 - y.Item1) < 1e-4f && x.Item2 == y.Item2;
        public int GetHashCode((float, HurtBox) value) => 0;
    }
}
