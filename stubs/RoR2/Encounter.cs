/*
 * Stand-in for the game's spawning and final-boss encounter helpers (plain, not the game): spawn
 * cards make a master with a body, scripted encounters spawn their list into a combat squad, the
 * boss's ult patterns fire real projectiles, and the fog and safe zones hold their values. The boss
 * and its phantom are known by their body names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2.PostProcessing;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public class SpawnCard : ScriptableObject
    {
        public struct SpawnResult
        {
            public GameObject spawnedInstance;
            public bool success;
        }

        public GameObject prefab;

        public SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest directorSpawnRequest)
        {
            return Spawn(position, rotation, directorSpawnRequest);
        }

        protected virtual SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest directorSpawnRequest)
        {
            return new SpawnResult { spawnedInstance = Instantiate(prefab, position, rotation), success = true };
        }
    }

    public class CharacterSpawnCard : SpawnCard
    {
        protected override SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest directorSpawnRequest)
        {
            CharacterMaster master = Instantiate(prefab, position, rotation).GetComponent<CharacterMaster>();
            if (directorSpawnRequest.teamIndexOverride.HasValue)
            {
                master.teamIndex = directorSpawnRequest.teamIndexOverride.Value;
            }
            master.SpawnBody(position, rotation);
            return new SpawnResult { spawnedInstance = master.gameObject, success = true };
        }
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate, Random }

        public PlacementMode placementMode;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public TeamIndex? teamIndexOverride;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    public class CombatSquad : MonoBehaviour
    {
        public Action<CharacterMaster> onMemberAddedServer;
        public List<CharacterMaster> membersList = new List<CharacterMaster>();

        public void AddMember(CharacterMaster master)
        {
            membersList.Add(master);
            onMemberAddedServer?.Invoke(master);
        }
    }

    /// <summary>
    /// Spawns each entry at its explicit position on the monster team and adds it to the squad on
    /// the same object.
    /// </summary>
    public class ScriptedCombatEncounter : MonoBehaviour
    {
        public struct SpawnInfo
        {
            public SpawnCard spawnCard;
            public Transform explicitSpawnPosition;
        }

        public SpawnInfo[] spawns = new SpawnInfo[0];

        public CombatSquad combatSquad => GetComponent<CombatSquad>();

        public void BeginEncounter()
        {
            foreach (SpawnInfo spawnInfo in spawns)
            {
                Transform spawnPosition = spawnInfo.explicitSpawnPosition ? spawnInfo.explicitSpawnPosition : transform;
                DirectorSpawnRequest request = new DirectorSpawnRequest(spawnInfo.spawnCard, new DirectorPlacementRule(), Run.instance ? Run.instance.runRNG : null) { teamIndexOverride = TeamIndex.Monster };
                GameObject spawned = spawnInfo.spawnCard.DoSpawn(spawnPosition.position, spawnPosition.rotation, request).spawnedInstance;
                combatSquad.AddMember(spawned.GetComponent<CharacterMaster>());
            }
        }
    }

    public static class BrotherKarmaUtils
    {
        public static bool IsBrother(CharacterBody body)
        {
            return body && body.name.StartsWith("Brother");
        }

        public static bool IsBrotherHurt(CharacterBody body)
        {
            return body && body.name.StartsWith("BrotherHurt");
        }

        public static bool IsBrotherPhantom(CharacterBody body)
        {
            return body && body.name.StartsWith("BrotherGlass");
        }

        /// <summary>
        /// A summoned body's damage is credited to the body of the master that owns it.
        /// </summary>
        public static CharacterBody GetBodyResponsibleForDamage(CharacterBody body)
        {
            CharacterBody ownerBody = body.master && body.master.ownerMaster ? body.master.ownerMaster.GetBody() : null;
            return ownerBody ? ownerBody : body;
        }

        public static void SuicideAndMakeOwnerKiller(HealthComponent healthComponent)
        {
            healthComponent.Suicide(GetBodyResponsibleForDamage(healthComponent.body).gameObject);
        }
    }

    public class BrotherUltPattern : ScriptableObject
    {
        public class ProjectileData
        {
            public GameObject projectilePrefab;
            public int projectileCount;
            public float angleOffset;
            public float damageCoefficient;
        }

        public ProjectileData[] projectileData = new ProjectileData[0];
    }

    public class BrotherUltUtils
    {
        public class BrotherUltContext
        {
            public GameObject owner;
            public bool useOriginOverride;
            public Vector3 originOverride;
        }

        /// <summary>
        /// Each entry fires its count of projectiles angleOffset degrees apart around the origin,
        /// starting along the owner's flattened facing.
        /// </summary>
        public static void EvaluatePattern(BrotherUltPattern pattern, BrotherUltContext context)
        {
            Vector3 origin = context.useOriginOverride ? context.originOverride : context.owner.transform.position;
            Vector3 forward = Vector3.ProjectOnPlane(context.owner.transform.forward, Vector3.up);
            CharacterBody ownerBody = context.owner.GetComponent<CharacterBody>();
            float damage = ownerBody ? ownerBody.damage : 0f;
            foreach (BrotherUltPattern.ProjectileData data in pattern.projectileData)
            {
                for (int i = 0; i < data.projectileCount; i++)
                {
                    Vector3 direction = Quaternion.AngleAxis(data.angleOffset * i, Vector3.up) * forward;
                    ProjectileManager.instance.FireProjectileWithoutDamageType(data.projectilePrefab, origin, Util.QuaternionSafeLookRotation(direction), context.owner, damage * data.damageCoefficient, 0f, false, DamageColorIndex.Default, null, -1f);
                }
            }
        }
    }

    public class BrotherSuperArmorController : MonoBehaviour
    {
        /// <summary>
        /// Each hit the boss takes hardens it with a second of ArmorBoost.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDamageDealtServer(DamageReport damageReport)
        {
            damageReport.victimBody.AddTimedBuff(RoR2Content.Buffs.ArmorBoost, 1f);
        }
    }

    public class SphereZone : MonoBehaviour
    {
        public float radius = 50f;
        public Transform rangeIndicator;
        public float indicatorSmoothTime;
    }

    /// <summary>
    /// Holds values only and damages no one, unlike the game's controller, which hurts bodies
    /// outside its safe zones on each tick.
    /// </summary>
    public class FogDamageController : MonoBehaviour
    {
        public float healthFractionPerSecond, tickPeriodSeconds, healthFractionRampCoefficientPerSecond, dangerBuffDuration;
        public DamageColorIndex tickDamageColorIndex;
        public BuffDef dangerBuffDef;
        public float extraVoidFieldsDamageMultiplier;
        public List<SphereZone> safeZones = new List<SphereZone>();
        public Dictionary<CharacterBody, int> characterBodyToStacks = new Dictionary<CharacterBody, int>();

        private void Awake()
        {
            characterBodyToStacks = new Dictionary<CharacterBody, int>();
        }

        public void AddSafeZone(SphereZone zone)
        {
            safeZones.Add(zone);
        }

        public void UpdateExtraDamageMultiplier(float multiplier)
        {
            extraVoidFieldsDamageMultiplier = multiplier;
        }
    }

    /// <summary>
    /// The screen post-process renderer is not rebuilt; its calls do nothing here.
    /// </summary>
    public static class ScreenDamagePPRenderer
    {
        public static void ExtendTemporaryProps()
        {
        }

        public static void ClearTemporaryProps(ScreenDamageCalculator calculator)
        {
        }
    }
}
