/*
 * Builds the boss's projectile prefabs by cloning base-game prefabs through PrefabAPI, retuning
 * their components, and publishing each clone in a static field and in projectilePrefabs. Every
 * Addressables load blocks on WaitForCompletion, so this work must run during setup and not
 * mid-frame. The shockwave crawlers read Effects.crawlerGhostPrefab, so that effect has to exist
 * before RegisterProjectiles is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RoR2;
using R2API;
using RoR2.Projectile;
using Rewired.ComponentControls.Effects;
using EntityStates.BrotherMonster;

using Addressables = UnityEngine.AddressableAssets.Addressables;
using GameAssetBrother = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Brother;
using GameAssetKarma = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Brother_Karma;
using static PrimordialMithrix.Changes.Main;

namespace PrimordialMithrix.Modules
{
    public static class Projectiles
    {
        /// <summary>
        /// Holds the built prefabs in registration order. Each RegisterProjectiles call adds fresh
        /// clones, so calling it twice leaves duplicate entries.
        /// </summary>
        internal static List<GameObject> projectilePrefabs = new List<GameObject>();

        public static GameObject flamePillarMovingPrefab;
        public static GameObject hammerFirePrefab;
        public static GameObject hurtSpikePrefab;
        public static GameObject shockwaveCrawlerLeft;
        public static GameObject shockwaveCrawlerRight;
        public static GameObject fistCrystalWavePrefab;
        public static GameObject fireRingCrystalPrefab;

        /// <summary>
        /// Each setup must run before its Add, because Add reads the static field at that moment; a
        /// skipped setup would add null instead.
        /// </summary>
        public static void RegisterProjectiles()
        {
            SetupFlamePillarMoving();
            projectilePrefabs.Add(flamePillarMovingPrefab);

            SetupHammerFire();
            projectilePrefabs.Add(hammerFirePrefab);

            SetupHurtSpike();
            projectilePrefabs.Add(hurtSpikePrefab);

            SetupShockwaveCrawlers();
            projectilePrefabs.Add(shockwaveCrawlerLeft);
            projectilePrefabs.Add(shockwaveCrawlerRight);

            SetupFistCrystalWave();
            projectilePrefabs.Add(fistCrystalWavePrefab);

            SetupFireRingCrystal();
            projectilePrefabs.Add(fireRingCrystalPrefab);
        }

        private static void SetupFireRingCrystal()
        {
            // Only the named clone is edited below, so the spiraling crawler prefab that was
            // loaded stays as it was.
            GameObject fireRingCrystalPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(GameAssetKarma.KarmaSpikeCrawler__XXSmall__Spiraling_prefab).WaitForCompletion(), "BraleriaMithrixFireRingCrystalPrefab");

            ProjectileFireChildren projectileFireChildren = fireRingCrystalPrefab.GetComponent<ProjectileFireChildren>();
            // These changes are relative to the loaded prefab's values: three fewer children,
            // spread over half a second more.
            projectileFireChildren.count -= 3;
            projectileFireChildren.duration += 0.5f;

            RotateAroundAxis rotateAround = fireRingCrystalPrefab.GetComponent<RotateAroundAxis>();
            // Spins the opposite way, with the slow rotation speed raised by 25%.
            rotateAround.reverse = true;
            rotateAround.slowRotationSpeed *= 1.25f;

            // The local variable hides the static field, so the field has to be written through
            // the class name.
            Projectiles.fireRingCrystalPrefab = fireRingCrystalPrefab;
        }

        private static void SetupFistCrystalWave()
        {
            GameObject fistCrystalWavePrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(GameAssetBrother.BrotherSunderWave__Energized_prefab).WaitForCompletion(), "BraleriaMithrixFistCrystalWave");

            // The template is read from the unmodified spiraling crawler, not from the clone, and
            // its settings are copied field by field onto a new component.
            ProjectileFireChildren template = Addressables.LoadAssetAsync<GameObject>(GameAssetKarma.KarmaSpikeCrawler__XXSmall__Spiraling_prefab).WaitForCompletion().GetComponent<ProjectileFireChildren>();

            ProjectileFireChildren fireChildren = fistCrystalWavePrefab.AddComponent<ProjectileFireChildren>();

            fireChildren.alignChildWithOverrideSpawn = template.alignChildWithOverrideSpawn;
            fireChildren.childDamageCoefficient = 0.6f;
            fireChildren.childProjectilePrefab = template.childProjectilePrefab;
            fireChildren.childProcCoefficient = template.childProcCoefficient;
            fireChildren.count = template.count + 3;
            // The duration grows with the count: with a template count of 5 the new count is 8,
            // so the template's duration is scaled by 8 / 5 = 1.6.
            fireChildren.duration = template.duration * ((float)fireChildren.count / template.count);
            // The wave is not destroyed when the firing duration ends.
            fireChildren.doNotDestroyOnDuration = true;
            fireChildren.ignoreParentForChainController = template.ignoreParentForChainController;
            fireChildren.spawnEffect = template.spawnEffect;
            fireChildren.useSeparateDurationForFiring = false;
            fireChildren.useIdentityRotationForSpawnEffect = template.useIdentityRotationForSpawnEffect;

            Projectiles.fistCrystalWavePrefab = fistCrystalWavePrefab;
        }

        private static void SetupShockwaveCrawlers()
        {
            GameObject shockwaveCrawlerLeft = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(GameAssetKarma.LunarCrawlerLeft_prefab).WaitForCompletion(), "BraleriaMithrixShockwaveCrawlerLeft");

            // The movement and spin components are removed at once, leaving motion to the rotation
            // controller added below. DestroyImmediate is used because Unity needs it for objects
            // that are not in a running scene.
            UnityEngine.Object.DestroyImmediate(shockwaveCrawlerLeft.GetComponent<ProjectileCharacterController>());
            UnityEngine.Object.DestroyImmediate(shockwaveCrawlerLeft.GetComponent<CharacterController>());
            UnityEngine.Object.DestroyImmediate(shockwaveCrawlerLeft.GetComponent<RotateAroundAxis>());

            ProjectileController projectileController = shockwaveCrawlerLeft.GetComponent<ProjectileController>();

            // The ghost comes from Effects, and the address is cleared so the direct ghostPrefab
            // reference is the only ghost source set.
            projectileController.ghostPrefab = Effects.crawlerGhostPrefab;
            projectileController.ghostPrefabAddress = null;

            ProjectileDotZone projectileDotZone = shockwaveCrawlerLeft.GetComponent<ProjectileDotZone>();
            projectileDotZone.damageCoefficient = 1f;
            // Both frequencies are per-second rates. The zone lasts 5 s, the same as the rotation
            // controller's lifetime below.
            projectileDotZone.fireFrequency = 20f;
            projectileDotZone.resetFrequency = 2f;
            projectileDotZone.overlapProcCoefficient = 0.5f;
            projectileDotZone.lifetime = 5f;
            projectileDotZone.impactEffect = null;

            ProjectileShockwaveRotationController shockwaveRotation = shockwaveCrawlerLeft.AddComponent<ProjectileShockwaveRotationController>();
            // The left crawler turns at −20 and the right at +20, so the pair curve away from each
            // other as mirror images.
            shockwaveRotation.rotationSpeed = -20f;
            shockwaveRotation.velocity = 60f;
            shockwaveRotation.lifetime = 5f;

            Projectiles.shockwaveCrawlerLeft = shockwaveCrawlerLeft;

            // Repeats the left crawler's setup step for step, differing only in the source prefab
            // and the sign of the rotation speed.
            GameObject shockwaveCrawlerRight = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(GameAssetKarma.LunarCrawlerRight_prefab).WaitForCompletion(), "BraleriaMithrixShockwaveCrawlerRight");

            UnityEngine.Object.DestroyImmediate(shockwaveCrawlerRight.GetComponent<ProjectileCharacterController>());
            UnityEngine.Object.DestroyImmediate(shockwaveCrawlerRight.GetComponent<CharacterController>());
            UnityEngine.Object.DestroyImmediate(shockwaveCrawlerRight.GetComponent<RotateAroundAxis>());

            ProjectileController projectileController2 = shockwaveCrawlerRight.GetComponent<ProjectileController>();

            projectileController2.ghostPrefab = Effects.crawlerGhostPrefab;
            projectileController2.ghostPrefabAddress = null;

            ProjectileDotZone projectileDotZone2 = shockwaveCrawlerRight.GetComponent<ProjectileDotZone>();
            projectileDotZone2.damageCoefficient = 1f;
            projectileDotZone2.fireFrequency = 20f;
            projectileDotZone2.resetFrequency = 2f;
            projectileDotZone2.overlapProcCoefficient = 0.5f;
            projectileDotZone2.lifetime = 5f;
            projectileDotZone2.impactEffect = null;

            ProjectileShockwaveRotationController shockwaveRotation2 = shockwaveCrawlerRight.AddComponent<ProjectileShockwaveRotationController>();
            shockwaveRotation2.rotationSpeed = 20f;
            shockwaveRotation2.velocity = 60f;
            shockwaveRotation2.lifetime = 5f;

            Projectiles.shockwaveCrawlerRight = shockwaveCrawlerRight;
        }

        private static void SetupFlamePillarMoving()
        {
            // Clones a fissure pillar, keeping its projectile behaviour but swapping its visuals
            // below.
            GameObject flamePillarPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC2/FalseSonBoss/FalseSonFissurePillar.prefab").WaitForCompletion(), "BraleriaMithrixFlamePillarMoving");

            ProjectileController projectileController = flamePillarPrefab.GetComponent<ProjectileController>();

            // The pillar is shown with a fire-pillar ghost. The address is cleared so the direct
            // reference is the only ghost source set.
            projectileController.ghostPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetBrother.BrotherFirePillarGhost_prefab).WaitForCompletion();
            projectileController.ghostPrefabAddress = null;

            ProjectileDotZone projectileDotZone = flamePillarPrefab.GetComponent<ProjectileDotZone>();
            projectileDotZone.damageCoefficient = 1f;
            projectileDotZone.fireFrequency = 20f;
            // Resets 3 times per second, where the other damage zones here use 2.
            projectileDotZone.resetFrequency = 3f;
            projectileDotZone.overlapProcCoefficient = 0.5f;

            Projectiles.flamePillarMovingPrefab = flamePillarPrefab;
        }

        private static void SetupHammerFire()
        {
            GameObject hammerFirePrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LunarExploder.LunarExploderProjectileDotZone_prefab).WaitForCompletion(), "BraleriaMithrixHammerFirePool");

            // Scaling the root transform enlarges everything under it, child colliders and visuals
            // included.
            hammerFirePrefab.transform.localScale *= 1.25f;

            ProjectileDotZone projectileDotZone = hammerFirePrefab.GetComponent<ProjectileDotZone>();
            projectileDotZone.damageCoefficient = 1f;
            projectileDotZone.fireFrequency = 10f;
            projectileDotZone.resetFrequency = 2f;
            projectileDotZone.overlapProcCoefficient = 0.5f;
            // The pool lasts 60 s once spawned.
            projectileDotZone.lifetime = 60f;

            Projectiles.hammerFirePrefab = hammerFirePrefab;
        }

        private static void SetupHurtSpike()
        {
            GameObject hurtSpikePrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Brother.LunarShardProjectile_prefab).WaitForCompletion(), "BraleriaMithrixHurtSpike");

            // A 25% larger clone of the shard; no other component is changed.
            hurtSpikePrefab.transform.localScale *= 1.25f;

            Projectiles.hurtSpikePrefab = hurtSpikePrefab;
        }

        /// <summary>
        /// Turns an explosion into a single plain hit: no children, no falloff, detonation and
        /// destruction on the first enemy or wall, no lifetime timers, and generic primary damage.
        /// It needs a ProjectileDamage on the same object, otherwise GetComponent returns null and
        /// the last line throws.
        /// </summary>
        private static void InitializeImpactExplosion(ProjectileImpactExplosion projectileImpactExplosion)
        {
            projectileImpactExplosion.blastDamageCoefficient = 1f;
            projectileImpactExplosion.blastProcCoefficient = 1f;
            projectileImpactExplosion.blastRadius = 1f;
            projectileImpactExplosion.bonusBlastForce = Vector3.zero;
            projectileImpactExplosion.childrenCount = 0;
            projectileImpactExplosion.childrenDamageCoefficient = 0f;
            projectileImpactExplosion.childrenProjectilePrefab = null;
            projectileImpactExplosion.destroyOnEnemy = true;
            projectileImpactExplosion.destroyOnWorld = true;
            projectileImpactExplosion.detonateOnEnemy = true;
            projectileImpactExplosion.falloffModel = RoR2.BlastAttack.FalloffModel.None;
            projectileImpactExplosion.fireChildren = false;
            projectileImpactExplosion.impactOnWorld = true;
            projectileImpactExplosion.lifetime = 0f;
            projectileImpactExplosion.lifetimeAfterImpact = 0f;
            projectileImpactExplosion.lifetimeRandomOffset = 0f;
            projectileImpactExplosion.offsetForLifetimeExpiredSound = 0f;
            projectileImpactExplosion.timerAfterImpact = false;
            projectileImpactExplosion.GetComponent<ProjectileDamage>().damageType = new RoR2.DamageTypeCombo(RoR2.DamageType.Generic, RoR2.DamageTypeExtended.Generic, RoR2.DamageSource.Primary);
        }
    }
}
