/*
 * Stand-in for the game's projectiles (plain, not the game): projectile components that hold values,
 * and a ProjectileManager that really instantiates each fired projectile at its pose with its damage
 * info and keeps the record in ProjectileManager.instance.fired. Projectiles do not fly by
 * themselves here; only movers added to them (such as the plug-in's) move them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public string ghostPrefabAddress;
        public GameObject owner;
        public ProcChainMask procChainMask;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public DamageTypeCombo damageType;
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileDotZone : MonoBehaviour
    {
        public float damageCoefficient = 1f, fireFrequency = 1f, resetFrequency = 1f, overlapProcCoefficient = 1f, lifetime = 10f;
        public GameObject impactEffect;
    }

    public class ProjectileFireChildren : MonoBehaviour
    {
        public int count;
        public float duration, childDamageCoefficient = 1f, childProcCoefficient = 1f;
        public bool alignChildWithOverrideSpawn, ignoreParentForChainController, useIdentityRotationForSpawnEffect;
        public bool doNotDestroyOnDuration, useSeparateDurationForFiring;
        public GameObject childProjectilePrefab, spawnEffect;
    }

    public class ProjectileCharacterController : MonoBehaviour
    {
        public float velocity, lifetime;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastDamageCoefficient, blastProcCoefficient, blastRadius, childrenDamageCoefficient;
        public float lifetime, lifetimeAfterImpact, lifetimeRandomOffset, offsetForLifetimeExpiredSound;
        public Vector3 bonusBlastForce;
        public int childrenCount;
        public GameObject childrenProjectilePrefab;
        public bool destroyOnEnemy, destroyOnWorld, detonateOnEnemy, fireChildren, impactOnWorld, timerAfterImpact;
        public BlastAttack.FalloffModel falloffModel;
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public bool inheritScaleFromProjectile;
    }

    public class ProjectileScaleOverLifetime : MonoBehaviour
    {
        public bool expandX, expandY, expandZ;
        public float scaleRate, maxXScale, maxYScale, maxZScale;
    }

    public class ProjectileIncreaseSpeedOverTime : MonoBehaviour
    {
        public float baseSpeed, maxSpeed, acceleration;
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public bool modifySpeedOverTime;
        public float minRotationSpeed, maxRotationSpeed, rotationSpeed, rotationChangePerSecond;
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public bool crit, useFuseOverride, useSpeedOverride;
        public float damage, force, speedOverride, fuseOverride;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager
    {
        public class FiredProjectile
        {
            public FireProjectileInfo info;
            public GameObject instance;
        }

        public static ProjectileManager instance = new ProjectileManager();

        public readonly List<FiredProjectile> fired = new List<FiredProjectile>();

        /// <summary>
        /// Unlike the game's ProjectileManager, which spawns the projectile over the network and
        /// applies the target, speed override and fuse override from the info, this stub only
        /// instantiates the prefab locally and ignores target, speedOverride and fuseOverride.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            GameObject projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = fireProjectileInfo.owner;
                controller.procChainMask = fireProjectileInfo.procChainMask;
            }
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            if (projectileDamage)
            {
                projectileDamage.damage = fireProjectileInfo.damage;
                projectileDamage.force = fireProjectileInfo.force;
                projectileDamage.crit = fireProjectileInfo.crit;
                projectileDamage.damageColorIndex = fireProjectileInfo.damageColorIndex;
                if (fireProjectileInfo.damageTypeOverride.HasValue)
                {
                    projectileDamage.damageType = fireProjectileInfo.damageTypeOverride.Value;
                }
            }
            fired.Add(new FiredProjectile { info = fireProjectileInfo, instance = projectile });
        }

        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null)
        {
            FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                rotation = rotation,
                owner = owner,
                damage = damage,
                force = force,
                crit = crit,
                damageColorIndex = damageColorIndex,
                target = target,
                useSpeedOverride = speedOverride != -1f,
                speedOverride = speedOverride,
                damageTypeOverride = damageType
            });
        }

        public void FireProjectileWithoutDamageType(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            FireProjectile(prefab, position, rotation, owner, damage, force, crit, damageColorIndex, target, speedOverride, null);
        }
    }
}
