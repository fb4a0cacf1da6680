/*
 * Stand-in for the game's entity states (plain, not the game): the base state with the queries the
 * boss's states use, and each state the plug-in detours or reads, with its tuning statics and a plain
 * body that lets the state's own work be seen (it fires, records or changes state). The detoured
 * methods are marked NoInlining so a detour is never bypassed; WeaponSlam.FixedUpdate holds the
 * instruction shape the plug-in's IL hook searches for.
 */
using System.Runtime.CompilerServices;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;
        /// <summary>
        /// A plain field that defaults to true, so every state acts as authority in this stub; in
        /// the game authority comes from the object's network identity.
        /// </summary>
        public bool isAuthority = true;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        public HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        public SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        public InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        public CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        public CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();

        public virtual void OnEnter()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += GetDeltaTime();
            age += GetDeltaTime();
        }

        public virtual void OnExit()
        {
        }

        public static void Destroy(Object obj)
        {
            Object.Destroy(obj);
        }

        public T GetComponent<T>() where T : Component
        {
            return outer.GetComponent<T>();
        }

        public float GetDeltaTime()
        {
            return Time.fixedDeltaTime;
        }

        public Ray GetAimRay()
        {
            return inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);
        }

        public Transform GetModelTransform()
        {
            ModelLocator modelLocator = GetComponent<ModelLocator>();
            return modelLocator ? modelLocator.modelTransform : null;
        }

        public ChildLocator GetModelChildLocator()
        {
            Transform modelTransform = GetModelTransform();
            return modelTransform ? modelTransform.GetComponent<ChildLocator>() : null;
        }

        public Transform FindModelChild(string childName)
        {
            ChildLocator childLocator = GetModelChildLocator();
            return childLocator ? childLocator.FindChild(childName) : null;
        }

        public Animator GetModelAnimator()
        {
            Transform modelTransform = GetModelTransform();
            return modelTransform ? modelTransform.GetComponent<Animator>() : null;
        }

        public AimAnimator GetAimAnimator()
        {
            Transform modelTransform = GetModelTransform();
            return modelTransform ? modelTransform.GetComponent<AimAnimator>() : null;
        }

        public void PlayAnimation(string layerName, int animationStateHash)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.Play(animationStateHash, animator.GetLayerIndex(layerName), 0f);
            }
        }

        /// <summary>
        /// The rate parameter and duration are ignored here; the game also sets the playback rate
        /// parameter so the clip spans the given duration.
        /// </summary>
        public void PlayAnimation(string layerName, int animationStateHash, int playbackRateParamHash, float duration)
        {
            PlayAnimation(layerName, animationStateHash);
        }

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            // string.GetHashCode is not the hash that Animator.StringToHash gives for the state
            // name, and no blend or playback rate is applied, unlike the game's crossfade into the
            // state.
            PlayAnimation(layerName, animationStateName.GetHashCode());
        }

        public void PlayCrossfade(string layerName, int animationStateHash, int playbackRateParamHash, float duration, float crossfadeDuration)
        {
            PlayAnimation(layerName, animationStateHash);
        }

        /// <summary>
        /// Does nothing in this stub; the game passes the recoil on to the body's camera target
        /// parameters.
        /// </summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }
    }

    /// <summary>
    /// Copies the body's stats when it is entered.
    /// </summary>
    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
                moveSpeedStat = characterBody.moveSpeed;
            }
        }
    }

    public class Idle : EntityState
    {
    }
}

namespace EntityStates.BrotherMonster
{
    public class EnterSkyLeap : BaseState
    {
        public static float extraFusePerSkyLeapBomb, skyLeapBombHeightOffset = 10f;
        public static int requiredKarmaForSkyLeapBombs = 2, requiredKarmaForGravZone = 4;
        public static GameObject skyLeapBombPrefab = StandInCatalog.Prefab("BrotherSkyLeapBomb", typeof(ProjectileController), typeof(ProjectileDamage));
        public float duration = 0.5f;

        /// <summary>
        /// The game's bomb: one at the boss's feet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AttemptFireSkyLeapBombsAuthority()
        {
            ProjectileManager.instance.FireProjectile(skyLeapBombPrefab, characterBody.footPosition, Quaternion.identity, gameObject, characterBody.damage, 0f, false);
        }

        /// <summary>
        /// The game's gravity zone, spawned at the boss.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AttemptFireGravZoneAuthority()
        {
            NetworkServer.Spawn(Object.Instantiate(StandInCatalog.Prefab("BrotherGravityZone"), transform.position, Quaternion.identity));
        }
    }

    public class HoldSkyLeap : BaseState
    {
        public static float duration = 3f;
    }

    public class ExitSkyLeap : BaseState
    {
        public static int waveProjectileCount = 12;
        public static GameObject waveProjectilePrefab = StandInCatalog.Get<GameObject>(RoR2_Base_Brother.BrotherSunderWave_prefab);
        public static float waveProjectileDamageCoefficient = 1f, waveProjectileForce = 100f, baseDuration = 2f;
        public static string soundString = "Play_exitSkyLeap";
        public static int ExitSkyLeapStateHash = 1, SkyLeapParamHash = 2, BufferEmptyStateHash = 3;
        public static int requiredKarmaForSpires;

        public Vector3 spireForward;
        public float duration;
        public int spiresToSpawn;
        public float durationUntilRecastInterrupt;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration;
            FireRingAuthority();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// The game's ring: waveProjectileCount waves evenly round the boss's feet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireRingAuthority()
        {
            Vector3 forward = Vector3.ProjectOnPlane(inputBank.aimDirection, Vector3.up);
            for (int i = 0; i < waveProjectileCount; i++)
            {
                Vector3 direction = Quaternion.AngleAxis(360f / waveProjectileCount * i, Vector3.up) * forward;
                ProjectileManager.instance.FireProjectileWithoutDamageType(waveProjectilePrefab, characterBody.footPosition, Util.QuaternionSafeLookRotation(direction), gameObject, characterBody.damage * waveProjectileDamageCoefficient, waveProjectileForce, false);
            }
        }

        /// <summary>
        /// The game's crawlers: a left and a right crawler along the aim.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireCrawlersAuthority()
        {
            Quaternion rotation = Util.QuaternionSafeLookRotation(Vector3.ProjectOnPlane(inputBank.aimDirection, Vector3.up));
            ProjectileManager.instance.FireProjectileWithoutDamageType(StandInCatalog.Get<GameObject>(RoR2_Base_Brother_Karma.LunarCrawlerLeft_prefab), characterBody.footPosition, rotation, gameObject, characterBody.damage, 0f, false);
            ProjectileManager.instance.FireProjectileWithoutDamageType(StandInCatalog.Get<GameObject>(RoR2_Base_Brother_Karma.LunarCrawlerRight_prefab), characterBody.footPosition, rotation, gameObject, characterBody.damage, 0f, false);
        }

        /// <summary>
        /// The game's meteor storm, spawned at the boss.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AttemptFireMeteorStormServer()
        {
            NetworkServer.Spawn(Object.Instantiate(StandInCatalog.Prefab("BrotherMeteorStorm"), transform.position, Quaternion.identity));
        }
    }

    public class SkyLeapBomb : BaseState
    {
        public static GameObject explosionEffectPrefab = StandInCatalog.Prefab("SkyLeapBombExplosion");
        public CharacterBody ownerBody;

        /// <summary>
        /// The game's ring: six waves from the bomb.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireRingAuthority()
        {
            for (int i = 0; i < 6; i++)
            {
                ProjectileManager.instance.FireProjectileWithoutDamageType(ExitSkyLeap.waveProjectilePrefab, transform.position, Quaternion.AngleAxis(60f * i, Vector3.up), ownerBody.gameObject, ownerBody.damage, 0f, false);
            }
        }
    }

    public class SkySpawnState : BaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Body", 4);
        }
    }

    public class SpellChannelState : BaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Body", 5);
        }
    }

    public class StaggerEnter : BaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Body", 6);
        }
    }

    /// <summary>
    /// Halfway through, the hammer blasts at the muzzle and the authority fires the waves; in phase
    /// three the slam also scatters crystals.
    /// </summary>
    public class WeaponSlam : BaseState
    {
        public static float baseDuration = 2f, radius = 10f, damageCoefficient = 4f, forceMagnitude = 1000f, upwardForce = 500f;
        public static float waveProjectileArc = 100f, waveProjectileDamageCoefficient = 1f, waveProjectileForce = 100f;
        public static float crystalRotationForward = 30f, crystalProjectileDamage = 1f, crystalRadiusFromImpactPoint = 8f;
        public static int crystalProjectileCount = 6, waveProjectileCount = 10;
        public static string muzzleString = "WeaponSlamMuzzle";
        public static GameObject weaponHitEffectPrefab = StandInCatalog.Prefab("WeaponSlamHitEffect");
        public static GameObject waveProjectilePrefab = StandInCatalog.Get<GameObject>(RoR2_Base_Brother.BrotherSunderWave_prefab);
        public static GameObject crystalProjectilePrefab = StandInCatalog.Get<GameObject>(RoR2_Base_Brother_Karma.KarmaSpikeXSmall_prefab);
        public static NetworkSoundEventDef weaponImpactSound = new NetworkSoundEventDef { name = "WeaponSlamImpactSound", index = (NetworkSoundEventIndex)1 };

        public GameObject attackerObject;
        public CharacterBody attackerBody;
        public bool hasDoneBlastAttack;
        public float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            attackerObject = gameObject;
            attackerBody = characterBody;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasDoneBlastAttack && fixedAge >= duration * 0.5f)
            {
                Transform muzzle = FindModelChild(muzzleString);
                if (isAuthority)
                {
                    new BlastAttack { attacker = attackerObject, inflictor = attackerObject, teamIndex = TeamComponent.GetObjectTeam(attackerObject), baseDamage = damageStat * damageCoefficient, baseForce = forceMagnitude, position = muzzle ? muzzle.position : characterBody.footPosition, radius = radius }.Fire();
                }
                hasDoneBlastAttack = true;
                if (isAuthority)
                {
                    FireWave();
                }
                if (PhaseCounter.instance && PhaseCounter.instance.phase == 3)
                {
                    for (int i = 0; i < crystalProjectileCount; i++)
                    {
                        Vector3 offset = Quaternion.AngleAxis(360f / crystalProjectileCount * i, Vector3.up) * Vector3.forward * crystalRadiusFromImpactPoint;
                        ProjectileManager.instance.FireProjectileWithoutDamageType(crystalProjectilePrefab, characterBody.footPosition + offset, Quaternion.identity, gameObject, damageStat * crystalProjectileDamage, 0f, false);
                    }
                }
            }
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// The game's waves: waveProjectileCount over waveProjectileArc around the facing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireWave()
        {
            Vector3 forward = Vector3.ProjectOnPlane(characterDirection.forward, Vector3.up);
            for (int i = 0; i < waveProjectileCount; i++)
            {
                Vector3 direction = Quaternion.AngleAxis(waveProjectileArc / waveProjectileCount * (i - waveProjectileCount / 2f), Vector3.up) * forward;
                ProjectileManager.instance.FireProjectileWithoutDamageType(waveProjectilePrefab, characterBody.footPosition, Util.QuaternionSafeLookRotation(direction), gameObject, damageStat * waveProjectileDamageCoefficient, waveProjectileForce, false);
            }
        }
    }

    public class SprintBash : BaseState
    {
        public static float waveProjectileArc = 60f, waveProjectileOffset = 10f;
        public static string muzzleString = "SprintBashMuzzle";
        public float pushAwayForce = 1000f;
        public bool hasFiredWaves;

        /// <summary>
        /// The game's bash: a blast ahead of the boss that pushes targets away.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AuthorityFireAttack()
        {
            new BlastAttack { attacker = gameObject, inflictor = gameObject, teamIndex = TeamComponent.GetObjectTeam(gameObject), baseDamage = damageStat, baseForce = pushAwayForce, position = characterBody.corePosition, radius = 8f }.Fire();
        }
    }

    public class BaseSlideState : BaseState
    {
        public static AnimationCurve speedCoefficientCurve = new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(1f, 0f));
        public static float duration = 0.5f;
        public Quaternion slideRotation = Quaternion.identity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                characterMotor.rootMotion += slideRotation * (speedCoefficientCurve.Evaluate(fixedAge / duration) * moveSpeedStat * GetDeltaTime() * characterDirection.forward);
                if (fixedAge >= duration)
                {
                    outer.SetNextStateToMain();
                }
            }
        }
    }

    public class FireHomingBombs : BaseState
    {
        public static GameObject projectilePrefab = StandInCatalog.Prefab("BrotherHomingBomb", typeof(ProjectileController), typeof(ProjectileDamage));
        public float damageCoefficient = 1f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            Ray aimRay = GetAimRay();
            ProjectileManager.instance.FireProjectile(projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, damageStat * damageCoefficient, 0f, false);
        }
    }

    public class UltChannelState : BaseState
    {
        public static BrotherUltPattern patternLeft = StandInCatalog.UltPattern("BrotherUltPatternLeft", 1);
        public static BrotherUltPattern patternRight = StandInCatalog.UltPattern("BrotherUltPatternRight", 1);
        public static BrotherUltPattern patternStatic = StandInCatalog.Get<BrotherUltPattern>(RoR2_Base_Brother.Ult_default_asset);
        public static SkillDef replacementSkillDef = new SkillDef { name = "UltChannel" };
        public int wavesFired;

        /// <summary>
        /// The game's wave: the static pattern, or the left one, at the origin.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireWave(Vector3 origin, bool useStationary, bool incrementCount)
        {
            if (incrementCount)
            {
                wavesFired++;
            }
            BrotherUltUtils.EvaluatePattern(useStationary ? patternStatic : patternLeft, new BrotherUltUtils.BrotherUltContext { owner = gameObject, useOriginOverride = true, originOverride = origin });
        }
    }

    public class UltExitState : BaseState
    {
        public static int requiredKarmaForSpires = 4;
        public int spiresToSpawn;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            spiresToSpawn = KarmaManager.instance && KarmaManager.instance.GetEffectiveKarma() >= requiredKarmaForSpires ? 5 : 0;
        }
    }

    public class FistSlam : BaseState
    {
        public static float baseDuration = 3f, healthCostFraction = 0.05f, damageCoefficient = 8f, waveProjectileDamageCoefficient = 2f;
        public static float waveProjectileForce = 100f, forceMagnitude = 100f, crystalDamageCoefficient = 1f, crystalForce = 10f, radius = 15f, upwardForce = 500f;
        public static int waveProjectileCount = 8, requiredKarmaForNoSelfDamage = 3, requiredKarmaForCrawlers = 6;
        public static string attackSoundString = "Play_fistSlam", muzzleString = "MuzzleRight";
        public static GameObject chargeEffectPrefab = StandInCatalog.Prefab("FistSlamChargeEffect", typeof(ScaleParticleSystemDuration));
        public static GameObject slamImpactEffect = StandInCatalog.Prefab("FistSlamImpactEffect");
        public static GameObject waveProjectilePrefab = StandInCatalog.Get<GameObject>(RoR2_Base_Brother.BrotherSunderWave__Energized_prefab);

        public Animator modelAnimator;
        public Transform modelTransform;
        public float duration;
        public GameObject chargeInstance;
        public bool hasAttacked;
        public BlastAttack attack;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
    }

    public class LunarWispAttack : BaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }
    }

    public class LunarExploderMortarStorm : BaseState
    {
        public static int AnimationHash = 7, PlaybackHash = 8;
        public static string projectileMuzzle = "MuzzleMortar";
        public int projectilesFired;
        public Ray initialRay;
        public float animationLength = 1f, firingStopwatch;
        public string warningSound = "Play_mortarWarning";
        public Transform muzzleTransform;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }
    }

    public class GiftItem : BaseState
    {
        /// <summary>
        /// The game's gift: one BoostHp to every player.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendItemServer()
        {
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                player.master.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 1);
            }
        }
    }
}

namespace EntityStates.BrotherMonster.Weapon
{
    public class FireLunarShards : BaseState
    {
        public static string muzzleString = "MuzzleLeft", fireSound = "Play_fireShards";
        public static int FireLunarShardsStateHash = 9;
        public static float baseDuration = 0.1f, recoilAmplitude = 1f, spreadBloomValue = 0.3f;
        public static GameObject muzzleFlashEffectPrefab = StandInCatalog.Prefab("FireLunarShardsMuzzleFlash");
        public static GameObject projectilePrefab = StandInCatalog.Get<GameObject>(RoR2_Base_Brother.LunarShardProjectile_prefab);
        public float duration, damageCoefficient = 1f;

        /// <summary>
        /// The game's entry: one shard along the aim.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            if (isAuthority)
            {
                Ray aimRay = GetAimRay();
                ProjectileManager.instance.FireProjectile(projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, damageStat * damageCoefficient, 0f, false);
            }
        }
    }

    public class FireLunarShardsHurt : FireLunarShards
    {
    }
}

namespace EntityStates.BrotherMonster.Weapon.LunarGolem
{
    /// <summary>
    /// The golem's own end: it dies on entry and returns to main after a second.
    /// </summary>
    public class Destroy : BaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            if (NetworkServer.active && healthComponent)
            {
                healthComponent.Suicide();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 1f && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
    }

    public class ChargeBarrage : BaseState
    {
        public static float baseDuration = 1.5f;
        public static GameObject chargeEffectPrefab = StandInCatalog.Prefab("LunarGolemChargeEffect");
        public float duration;
        public GameObject chargeEffectInstance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            chargeEffectInstance = Object.Instantiate(chargeEffectPrefab, transform.position, transform.rotation);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            UpdateTarget();
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextState(new FireBarrage());
            }
        }

        /// <summary>
        /// The game's aim: the golem faces along its input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateTarget()
        {
            characterDirection.forward = inputBank.aimDirection;
        }

        public void DestroyEffect()
        {
            if (chargeEffectInstance)
            {
                Destroy(chargeEffectInstance);
                chargeEffectInstance = null;
            }
        }

        public override void OnExit()
        {
            DestroyEffect();
            base.OnExit();
        }
    }

    /// <summary>
    /// One shot per state: it fires once its aim delay has passed and, after its duration, hands on
    /// to the next shot while refireIndex is at most refireCount.
    /// </summary>
    public class FireBarrage : BaseState
    {
        public static int refireCount = 5;
        public static float aimTime = 0.5f, baseDuration = 0.5f, baseAimDelay = 0.3f, minLeadTime = 0.5f, maxLeadTime = 1f;
        public static float damageCoefficient = 2f, force = 1000f, blastRadius = 4f;
        public static GameObject dustEffectPrefab = StandInCatalog.Prefab("LunarGolemBarrageDust");
        public static GameObject effectPrefab = StandInCatalog.Prefab("LunarGolemBarrageMuzzleFlash");
        public static GameObject tracerEffectPrefab = StandInCatalog.Prefab("LunarGolemBarrageTracer");
        public static GameObject hitEffectPrefab = StandInCatalog.Prefab("LunarGolemBarrageHit");
        public static string leftMuzzleTop = "MuzzleLT", rightMuzzleTop = "MuzzleRT", leftMuzzleBot = "MuzzleLB", rightMuzzleBot = "MuzzleRB";
        public static int FireLeftShotStateHash = 10, FireRightShotStateHash = 11;

        public int refireIndex;
        public float aimDelay, duration;
        public Ray initialAimRay;
        public bool hasFired;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            aimDelay = baseAimDelay / attackSpeedStat;
            initialAimRay = GetAimRay();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasFired && fixedAge >= aimDelay)
            {
                hasFired = true;
                Fire();
            }
            if (fixedAge >= duration && isAuthority)
            {
                if (refireIndex <= refireCount)
                {
                    outer.SetNextState(new FireBarrage { refireIndex = refireIndex + 1 });
                }
                else
                {
                    outer.SetNextStateToMain();
                }
            }
        }

        /// <summary>
        /// The game's shot: from the left or right top muzzle by index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Fire()
        {
            FireSingle(refireIndex % 2 == 0 ? leftMuzzleTop : rightMuzzleTop, GetAimRay().direction, refireIndex % 2 == 1);
        }

        /// <summary>
        /// The game's single shot: a blast 50 units along the aim from the muzzle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireSingle(string muzzleName, Vector3 aimDirection, bool flipProjectile)
        {
            Transform muzzle = FindModelChild(muzzleName);
            Vector3 origin = muzzle ? muzzle.position : transform.position;
            new BlastAttack { attacker = gameObject, inflictor = gameObject, teamIndex = TeamComponent.GetObjectTeam(gameObject), baseDamage = damageStat * damageCoefficient, baseForce = force, position = origin + aimDirection * 50f, radius = blastRadius }.Fire();
        }
    }
}

namespace EntityStates.Missions.BrotherEncounter
{
    /// <summary>
    /// A phase of the boss encounter runs on the encounter controller, whose ChildLocator names each
    /// phase's scripted encounter. Entering begins that encounter on the server.
    /// </summary>
    public class BrotherEncounterPhaseBaseState : BaseState
    {
        public string phaseControllerChildString;
        public ChildLocator childLocator;
        public ScriptedCombatEncounter phaseScriptedCombatEncounter;

        public override void OnEnter()
        {
            base.OnEnter();
            childLocator = GetComponent<ChildLocator>();
            Transform phaseController = string.IsNullOrEmpty(phaseControllerChildString) ? null : childLocator.FindChild(phaseControllerChildString);
            phaseScriptedCombatEncounter = phaseController ? phaseController.GetComponent<ScriptedCombatEncounter>() : null;
            if (phaseScriptedCombatEncounter)
            {
                phaseScriptedCombatEncounter.combatSquad.onMemberAddedServer += OnMemberAddedServer;
                if (NetworkServer.active)
                {
                    phaseScriptedCombatEncounter.BeginEncounter();
                }
            }
        }

        public override void OnExit()
        {
            if (phaseScriptedCombatEncounter)
            {
                phaseScriptedCombatEncounter.combatSquad.onMemberAddedServer -= OnMemberAddedServer;
            }
            base.OnExit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMemberAddedServer(CharacterMaster master)
        {
        }
    }

    public class Phase2 : BrotherEncounterPhaseBaseState
    {
        public Phase2()
        {
            phaseControllerChildString = "Phase2";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class Phase3 : BrotherEncounterPhaseBaseState
    {
        /// <summary>
        /// The game's handling: the server spawns the new object on the network.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSpawnedServer(GameObject spawnedObject)
        {
            NetworkServer.Spawn(spawnedObject);
        }
    }

    public class Phase4 : BrotherEncounterPhaseBaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }
    }

    public class BossDeath : BrotherEncounterPhaseBaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            base.OnEnter();
        }
    }
}

namespace EntityStates.NewtMonster
{
    public class KickFromShop : BaseState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit()
        {
            base.OnExit();
        }
    }
}

namespace EntityStates.GolemMonster
{
    public class ChargeLaser : BaseState
    {
        public static float laserMaxWidth = 0.5f;
    }
}

namespace EntityStates.LunarExploderMonster
{
    public class DeathState : BaseState
    {
        public static float projectileVerticalSpawnOffset = 2f;
    }
}
