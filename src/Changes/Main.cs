/*
 * Makes the final boss fight harder in three ways: it edits loaded prefabs, skill definitions and
 * AI drivers once at startup, and it detours many entity-state methods so the boss's attacks,
 * phases and minions behave differently. Initialize is the entry point. It mutates assets,
 * registers On, Hook and ILHook detours whose handlers are methods of this Main instance, and
 * leaves skill tuning to OnLoad, which runs once the game has loaded. Phase handlers share
 * instance state (the fog controller, the safe zones, a phase-four stopwatch) and static state
 * (construct slots, spawn and wave counters, shuffled position tables), so later handlers depend
 * on earlier phases having run. Added MonoBehaviours carry per-object state: GravityManager drives
 * the gravity debuff that GravityOrb delivers, GolemLaserManager carries aim lines from the golem
 * charge into its barrage, and the shockwave controllers move projectiles along the ground.
 */
using EntityStates;
using EntityStates.BrotherMonster;
using EntityStates.BrotherMonster.Weapon;
using EntityStates.BrotherMonster.Weapon.LunarGolem;
using EntityStates.Missions.BrotherEncounter;
using HarmonyLib;
using R2API;
using RoR2;
using RoR2.EntityLogic;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using GameAssetPathsBetter = RoR2BepInExPack.GameAssetPathsBetter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Mono.Cecil.Cil;
using RoR2.CharacterAI;

namespace PrimordialMithrix.Changes
{
    /// <summary>
    /// Every handler is an instance method, so the hook delegates keep this Main instance alive,
    /// and its instance fields last as long as the hooks do. Initialize registers detours each time
    /// it runs, so a second call would stack duplicate detours and apply the asset edits again.
    /// </summary>
    public class Main
    {
        // --------- Spawns ---------


        public static class ConstructManager
        {
            /// <summary>
            /// Slot numbers 0 to 3, shuffled in place on every SpawnConstructs call. Each value
            /// indexes both constructs and exploderPositions, so slot n always spawns at corner n.
            /// </summary>
            public static int[] constructIndexes = { 0, 1, 2, 3 };
            public static CharacterMaster construct1;
            public static CharacterMaster construct2;
            public static CharacterMaster construct3;
            public static CharacterMaster construct4;
            /// <summary>
            /// The collection initializer reads the four fields while they are still null, so the
            /// list starts as four empty slots and later writes go to the list. A slot counts as
            /// free when it holds null or a destroyed master, because Unity's overloaded equality
            /// treats destroyed objects as null. That is how a dead construct's slot gets refilled.
            /// </summary>
            public static List<CharacterMaster> constructs = new List<CharacterMaster>
            {
                construct1,
                construct2,
                construct3,
                construct4,
            };

            /// <summary>
            /// Fills up to count empty slots with exploders spawned at fixed arena corners and
            /// buffs each one. Occupied slots are skipped without counting: with two constructs
            /// alive, a call with 4 spawns two, and a call with 2 when all slots are full spawns
            /// nothing. It calls NetworkServer.Spawn and draws on Run.instance.runRNG, so it
            /// belongs on the server.
            /// </summary>
            public static void SpawnConstructs(int count = 4)
            {
                // Shuffling first means that a partial refill, where count is below the number of
                // free slots, picks random corners rather than always the lowest-numbered ones.
                Util.ShuffleArray(constructIndexes);
                int amount = 0;
                for (int i = 0; i < constructIndexes.Length; i++)
                {
                    int slot = constructIndexes[i];
                    if (constructs[slot] == null)
                    {
                        amount++;
                        // Direct placement spawns exactly at the slot's corner with no node
                        // search. teamIndexOverride puts the construct on the monster team
                        // whatever the card's default.
                        GameObject spawnedObject = exploderSpawnCard.DoSpawn(exploderPositions[slot], Quaternion.identity, new DirectorSpawnRequest(Main.exploderSpawnCard, new DirectorPlacementRule
                        {
                            placementMode = DirectorPlacementRule.PlacementMode.Direct
                        }, Run.instance.runRNG)
                        {
                            teamIndexOverride = TeamIndex.Monster
                        }).spawnedInstance;
                        NetworkServer.Spawn(spawnedObject);
                        // The master is read back into the slot. If the component is missing, the
                        // slot stays null and the next call can fill it again.
                        constructs[slot] = spawnedObject.GetComponent<CharacterMaster>();
                        if (constructs[slot])
                        {
                            Inventory inventory = constructs[slot].inventory;
                            if (inventory)
                            {
                                // Items are given only when both master and inventory exist; a
                                // construct without an inventory still occupies its slot. The
                                // karma 7 check happens at spawn time, so constructs spawned
                                // earlier do not gain the armor if karma rises later.
                                inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 5);
                                inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, 5);
                                inventory.GiveItemPermanent(DLC4Content.Items.BoostCharacterScale, 25);
                                inventory.SetEquipmentIndex(RoR2Content.Equipment.AffixLunar.equipmentIndex);
                                if (RoR2.KarmaManager.instance.GetEffectiveKarma() >= 7) inventory.GiveItemPermanent(DLC1Content.Items.OutOfCombatArmor, 3);
                            }
                        }
                    }
                    // Only new spawns count toward count. Trace: count 2, shuffled order [2, 0, 3,
                    // 1], slots 0 and 1 empty. Slot 2 is skipped, slot 0 spawns (amount 1), slot 3
                    // is skipped, slot 1 spawns (amount 2) and the loop breaks.
                    if (amount >= count)
                    {
                        break;
                    }
                }
            }
        }

        // --------- Projectiles ---------
        private static GameObject shockwavePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherSunderWave_prefab).WaitForCompletion();
        /// <summary>
        /// This and every other asset field in Main loads synchronously while Main's statics
        /// initialize, blocking on WaitForCompletion. The loaded asset is shared, so edits made to
        /// it later apply to every spawn for the rest of the session.
        /// </summary>
        private static GameObject shockwaveGhost = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherSunderWaveGhost_prefab).WaitForCompletion();

        /// <summary>
        /// Energized wave variant. ConvertToShockwave swaps its movement component as it does for
        /// the plain wave; only its ground-snap leniency is changed afterwards.
        /// </summary>
        private static GameObject energizedShockwavePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherSunderWave__Energized_prefab).WaitForCompletion();
        private static GameObject energizedShockwaveGhost = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherSunderWave__Energized_Ghost_prefab).WaitForCompletion();

        /// <summary>
        /// Both shard prefabs, and the hurt spike from Modules.Projectiles, receive the same light,
        /// acceleration and steering edits in ModifyShard.
        /// </summary>
        private static GameObject shardPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.LunarShardProjectile_prefab).WaitForCompletion();
        private static GameObject karmaShardPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.LunarShardProjectileKarma_prefab).WaitForCompletion();

        /// <summary>
        /// ModifyProjectiles removes the decal child from the ult line ghost.
        /// </summary>
        private static GameObject ultLineGhost = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherUltLineGhost_prefab).WaitForCompletion();
        private static GameObject ultTubePrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherUltTubeProjectile_prefab).WaitForCompletion();

        private static GameObject flamePillarPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherFirePillar_prefab).WaitForCompletion();

        private static GameObject crawlerLeftPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.LunarCrawlerLeft_prefab).WaitForCompletion();
        private static GameObject crawlerRightPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.LunarCrawlerRight_prefab).WaitForCompletion();
        private static GameObject crawlerSlamPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.LunarCrawlerWeaponSlam_prefab).WaitForCompletion();
        private static GameObject crawlerGhost = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.LunarCrawlerGhost_prefab).WaitForCompletion();

        private static GameObject crystalTrailPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.KarmaSpikeCrawler__XXSmall__Spiraling_prefab).WaitForCompletion();
        private static GameObject crystalBlastPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.KarmaSpikeBreakEffect_prefab).WaitForCompletion();
        private static GameObject crystalPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.KarmaSpikeXSmall_prefab).WaitForCompletion();

        // --------- Bodies, Masters and Skills ---------
        private static GameObject mithrixMaster = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherMaster_prefab).WaitForCompletion();
        /// <summary>
        /// The master prefabs supply the AI drivers tuned in ModifyAI; the body prefabs get stat
        /// edits in Initialize.
        /// </summary>
        private static GameObject mithrixHurtMaster = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherHurtMaster_prefab).WaitForCompletion();
        private static GameObject mithrixThroneMaster = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherThroneMaster_prefab).WaitForCompletion();
        private static GameObject mithrixBody = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherBody_prefab).WaitForCompletion();
        private static GameObject mithrixHurtBody = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Brother.BrotherHurtBody_prefab).WaitForCompletion();

        /// <summary>
        /// These skill definitions are edited in OnLoad, except laserSkill, which is installed on
        /// the primary slot of phase-two golems as a replacement override.
        /// </summary>
        private static SkillDef bashSkill = Addressables.LoadAssetAsync<SkillDef>(GameAssetPathsBetter.RoR2_Base_Brother.SprintBash_asset).WaitForCompletion();
        private static SkillDef giftSkill = Addressables.LoadAssetAsync<SkillDef>(GameAssetPathsBetter.RoR2_Base_Brother.ItemGift_asset).WaitForCompletion();
        private static SkillDef fistSkill = Addressables.LoadAssetAsync<SkillDef>(GameAssetPathsBetter.RoR2_Base_Brother.FistSlam_asset).WaitForCompletion();
        private static SkillDef hurtShardSkill = Addressables.LoadAssetAsync<SkillDef>(GameAssetPathsBetter.RoR2_Base_Brother.FireLunarShardsHurt_asset).WaitForCompletion();
        private static SkillDef mortarSkill = Addressables.LoadAssetAsync<SkillDef>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.LunarExploderMortarStorm_asset).WaitForCompletion();
        private static SkillDef wispSkill = Addressables.LoadAssetAsync<SkillDef>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.LunarWispAttack_asset).WaitForCompletion();
        private static SkillDef laserSkill = Addressables.LoadAssetAsync<SkillDef>(GameAssetPathsBetter.RoR2_Base_LunarGolem.LunarGolemBarrage_asset).WaitForCompletion();

        /// <summary>
        /// Edits projectile prefabs and their ghosts in place, once, during Initialize. Because
        /// they are prefabs, every projectile spawned afterwards carries the change, and nothing
        /// here is undone.
        /// </summary>
        public void ModifyProjectiles()
        {
            // An infinite lifetime means the fire pillar's damage zone never times out through
            // this value.
            flamePillarPrefab.GetComponent<ProjectileDotZone>().lifetime = Mathf.Infinity;

            //crystals
            foreach (var childSystem in shockwaveGhost.GetComponentsInChildren<ParticleSystem>())
            {
                // ParticleSystem.main returns a module struct whose setters write through to the
                // system, so assigning through the local copy changes the prefab. A duration of 6
                // matches the 6 second wave lifetime set below.
                var main = childSystem.main;
                main.duration = 6f;
                main.maxParticles *= 2;
            }

            foreach (var childSystem in shockwaveGhost.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                // Each material gets the colour on several common shader properties. A property
                // the shader does not have is simply ignored, so whichever one the shader reads
                // ends up tinted.
                var color = new Color(0.4f, 0.6f, 1, 1);
                var color2 = new Color(0.3f, 0.4f, 1, 1);

                foreach (var material in childSystem.materials)
                {
                    material.color = color;
                    material.SetColor("_MainColor", color);
                    material.SetColor("_Color", color);
                    material.SetColor("_TintColor", color2);
                }

                // Both size bounds are doubled, so the ratio between smallest and largest particle
                // is unchanged.
                childSystem.maxParticleSize *= 2;
                childSystem.minParticleSize *= 2;
            }

            // Conversion must come first. The ProjectileShockwaveController fields set on the next
            // lines exist only after ConvertToShockwave has added the component.
            ConvertToShockwave(shockwavePrefab);
            ConvertToShockwave(energizedShockwavePrefab);

            // With these values the plain wave travels 60 × 6 = 360 units before its timer
            // destroys it, unless it loses contact with the ground sooner.
            shockwavePrefab.GetComponent<ProjectileShockwaveController>().lifetime = 6f;
            shockwavePrefab.GetComponent<ProjectileShockwaveController>().velocity = 60f;
            // Raising heightLeniancy from the default 5 to 15 lets the energized wave climb steps
            // of up to 15 units and drop up to 40 (25 plus the leniency) before it finds no ground
            // and is destroyed.
            energizedShockwavePrefab.GetComponent<ProjectileShockwaveController>().heightLeniancy = 15f;
            ShockwaveScale(shockwavePrefab);
            // Inheriting scale makes the visible ghost grow along with the projectile that
            // ShockwaveScale widens.
            shockwaveGhost.GetComponent<ProjectileGhostController>().inheritScaleFromProjectile = true;

            // ModifyShard uses GetComponent<ProjectileSteerTowardTarget> without a null check, so
            // every prefab passed here must already carry that component.
            ModifyShard(shardPrefab);
            ModifyShard(karmaShardPrefab);
            ModifyShard(Modules.Projectiles.hurtSpikePrefab);
            // GetComponent returns the first ProjectileIncreaseSpeedOverTime on the hurt spike, so
            // this removes one such component right after ModifyShard has added one.
            UnityEngine.Object.DestroyImmediate(Modules.Projectiles.hurtSpikePrefab.GetComponent<ProjectileIncreaseSpeedOverTime>());

            // Walks Size, then IndicatorFX, then Decal on the ult line ghost and removes the decal
            // only if every level exists. A missing level leaves the ghost untouched. Each level
            // that is found writes a log line.
            Transform animParent = ultLineGhost.transform.Find("Size");
            if (animParent != null)
            {
                Log.Message("Success!");
                Transform decalObject = animParent.Find("IndicatorFX");
                if (decalObject != null)
                {
                    Log.Message("Success!");
                    Transform decalObject2 = decalObject.Find("Decal");
                    if (decalObject2 != null)
                    {
                        Log.Message("Success!");
                        UnityEngine.Object.DestroyImmediate(decalObject2.gameObject);
                    }
                }
            }

            // Halves the camera shake of the crystal break effect. wave is a struct field edited
            // in place, so the change stays on the component.
            ShakeEmitter emitter = crystalBlastPrefab.GetComponent<ShakeEmitter>();
            emitter.wave.amplitude *= 0.5f;
        }
        /// <summary>
        /// Replaces the character-controller movement of a wave prefab with
        /// ProjectileShockwaveController, which moves the wave along the ground by raycasts.
        /// Velocity and lifetime are copied first because their source component is destroyed next.
        /// The CharacterController is removed too, so nothing else moves the wave.
        /// </summary>
        public void ConvertToShockwave(GameObject wavePrefab)
        {
            ProjectileShockwaveController controller = wavePrefab.AddComponent<ProjectileShockwaveController>();
            controller.velocity = wavePrefab.GetComponent<ProjectileCharacterController>().velocity;
            controller.lifetime = wavePrefab.GetComponent<ProjectileCharacterController>().lifetime;
            // DestroyImmediate removes the components at once, so later GetComponent calls in
            // ModifyProjectiles no longer find them.
            UnityEngine.Object.DestroyImmediate(wavePrefab.GetComponent<ProjectileCharacterController>());
            UnityEngine.Object.DestroyImmediate(wavePrefab.GetComponent<CharacterController>());
        }

        /// <summary>
        /// Starts the wave thin on X and Z (0.1) and at full height on Y.
        /// ProjectileScaleOverLifetime is then set to widen only X and Z at rate 1 toward a cap of
        /// 5, with Y held at 1.
        /// </summary>
        public void ShockwaveScale(GameObject wavePrefab)
        {
            wavePrefab.transform.localScale = new Vector3(0.1f, 1f, 0.1f);
            ProjectileScaleOverLifetime controller = wavePrefab.AddComponent<ProjectileScaleOverLifetime>();
            controller.expandX = true;
            controller.expandY = false;
            controller.expandZ = true;
            controller.scaleRate = 1f;
            controller.maxXScale = 5f;
            controller.maxYScale = 1f;
            controller.maxZScale = 5f;
        }

        /// <summary>
        /// Adds a blue point light and a speed ramp, then retunes the existing steering. The ramp
        /// starts at 50 and accelerates at 200 per second up to 150, so it reaches the cap after
        /// 0.5 s.
        /// </summary>
        public void ModifyShard(GameObject prefab)
        {
            Light light = prefab.AddComponent<Light>();
            light.color = new Color(0.4f, 0.7f, 1);
            light.range = 7;
            light.intensity = 10;
            ProjectileIncreaseSpeedOverTime speedUp = prefab.AddComponent<ProjectileIncreaseSpeedOverTime>();
            speedUp.baseSpeed = 50f;
            speedUp.maxSpeed = 150f;
            speedUp.acceleration = 200f;
            ProjectileSteerTowardTarget steer = prefab.GetComponent<ProjectileSteerTowardTarget>();
            steer.modifySpeedOverTime = true;
            steer.minRotationSpeed = 0f;
            steer.maxRotationSpeed = 200f;
            steer.rotationSpeed = 200f;
            // The turn rate starts at 200 and changes by −450 per second down to the floor of 0.
            // If steering follows these fields, homing fades out after about 0.44 s (200 ÷ 450)
            // and the shard then flies straight.
            steer.rotationChangePerSecond = -450f;
        }

        /// <summary>
        /// Changes AI drivers on the master prefabs by matching customName. A name that does not
        /// match is only logged, so a renamed driver keeps its old settings without any error. The
        /// edits apply to every boss spawned afterwards.
        /// </summary>
        public void ModifyAI()
        {
            mithrixMaster.GetComponent<BaseAI>().prioritizePlayers = true;
            mithrixHurtMaster.GetComponent<BaseAI>().prioritizePlayers = true;
            var drivers = mithrixMaster.GetComponents<AISkillDriver>();
            foreach (var driver in drivers)
            {
                var name = driver.customName;
                Log.Debug("Mithrix " + name);
                // maxUserHealthFraction limits the health fraction at which a driver may run: Leap
                // to Center becomes available only once the boss has fallen to 85% health, and
                // CastUlt once it has fallen to 90%.
                if (name == "Leap to Center")
                {
                    driver.maxUserHealthFraction = 0.85f;
                }
                if (name == "CastUlt")
                {
                    driver.maxUserHealthFraction = 0.9f;
                }
                if (name == "SprintBash")
                {
                    // SprintBash may now start from up to 70 units away.
                    driver.maxDistance = 70f;
                }

            }

            var hurtDrivers = mithrixHurtMaster.GetComponents<AISkillDriver>();
            foreach (var driver in hurtDrivers)
            {
                var name = driver.customName;
                Log.Debug("MithrixHurt " + name);
                if (name == "SlamGround")
                {
                    // An infinite cap removes the health requirement, so SlamGround can be used at
                    // any health. The three skills below need health at or under 65%.
                    driver.maxUserHealthFraction = Mathf.Infinity;
                }
                if (name == "HealBeam")
                {
                    driver.maxUserHealthFraction = 0.65f;
                }
                if (name == "MortarStorm")
                {
                    driver.maxUserHealthFraction = 0.65f;
                }
                if (name == "LaserStorm")
                {
                    driver.maxUserHealthFraction = 0.65f;
                }
            }

            // Throne master drivers are only listed in the log; none of them is changed.
            var throneDrivers = mithrixThroneMaster.GetComponents<AISkillDriver>();
            foreach (var driver in throneDrivers)
            {
                var name = driver.customName;
                Log.Debug("MithrixThrone " + name);
            }
        }

        /// <summary>
        /// Set by OnSpellEnter to the controller of the newest fog instance and read on every tick
        /// by OnPhase4Update. It stays null until the first spell channel, which keeps the fog
        /// damage ramp idle until then.
        /// </summary>
        public FogDamageController fogDamageController;
        /// <summary>
        /// MonoMod detours are applied when constructed. These lists keep them referenced for as
        /// long as the mod runs.
        /// </summary>
        public static List<Hook> hooks = new List<Hook>();
        public static List<ILHook> ILhooks = new List<ILHook>();

        /// <summary>
        /// Registers everything in a fixed order: stat edits, buff creation, the fog prefab that
        /// uses those buffs, the detours, and finally the projectile and AI edits. Skill definition
        /// edits wait for OnLoad.
        /// </summary>
        public void Initialize()
        {
            // ----------- Language Changes -----------
            LanguageAPI.Add("BRALERIA_MITHRIX_MAXKARMASUBTITLE", "God of Design");

            // ----------- Hurt Phase Ult --------
            foreach (var pattern in staticPattern.projectileData)
            {
                Log.Message(pattern.projectileCount);
                // Every entry of the loaded ult pattern is set to 4 projectiles 90° apart, which
                // covers the full circle. The loop writes through the array index rather than
                // through the loop variable.
                staticPattern.projectileData[Array.IndexOf(staticPattern.projectileData, pattern)].projectileCount = 4;
                staticPattern.projectileData[Array.IndexOf(staticPattern.projectileData, pattern)].angleOffset = 90;
            }

            // ----------- Max Karma Changes -----------

            Log.Message(mithrixHurtBody.GetComponent<CharacterBody>().baseMoveSpeed);
            // Base move speed of the hurt-phase body; the old value is logged before the change.
            mithrixHurtBody.GetComponent<CharacterBody>().baseMoveSpeed = 2;

            // ----------- More Health -----------

            mithrixBody.GetComponent<CharacterBody>().baseMaxHealth = 1200;
            // Main-phase body: base health 1200, plus 360 for each level.
            mithrixBody.GetComponent<CharacterBody>().levelMaxHealth = 360;

            new KarmaTriggerChanges().Initialize();

            // Buffs must exist before CreateFogPrefab, which assigns CrippleFogDebuff to the fog
            // controller, and before any hook that checks these buffs can run.
            Modules.Buffs.CreateBuffs();
            CreateFogPrefab();

            // OnRecalcStats adds the fog debuff penalties and the karma-8 hurt-phase damage boost
            // whenever a body's stats are recalculated.
            RecalculateStatsAPI.GetStatCoefficients += OnRecalcStats;

            // ----------- Stagger Immunity -----------

            // The IL hook on TakeDamageProcess scales the constant 400 that follows
            // adaptiveArmorValue for the boss and caps large hits on it. OnSetFrozen stops freezes
            // on the boss.
            ILhooks.Add(new ILHook(AccessTools.Method(typeof(HealthComponent), "TakeDamageProcess"), IL_TakeDamageProcess));
            On.RoR2.SetStateOnHurt.SetFrozen += OnSetFrozen;

            // ----------- Adaptive Armor ---------

            // IL edits in RecalculateStats and ServerFixedUpdate change constants in brother-only
            // and golem code paths. OnSkillRecharge speeds up the cooldowns of phase-two golems.
            ILhooks.Add(new ILHook(AccessTools.Method(typeof(CharacterBody), "RecalculateStats"), IL_RecalcStats));

            ILhooks.Add(new ILHook(AccessTools.Method(typeof(HealthComponent), "ServerFixedUpdate"), IL_HealthUpdate));

            // RunRecharge is looked up by its (float, bool) parameter types, and the Hook delegate
            // must match that signature exactly, with orig first.
            hooks.Add(new Hook(AccessTools.Method(typeof(GenericSkill), "RunRecharge", new Type[] { typeof(float), typeof(bool) }), new Action<Action<GenericSkill, float, bool>, GenericSkill, float, bool>(OnSkillRecharge)));

            // OnLoad edits SkillDefs after the game has finished loading, so the values are in
            // place before any encounter starts.
            RoR2Application.onLoad += OnLoad;
            // ----------- P1: Spawn -----------

            // From here on, each Hook wraps a game method. Its handler receives orig and decides
            // whether, when and how to call it; a handler that never calls orig replaces the
            // method's body entirely.
            hooks.Add(new Hook(AccessTools.Method(typeof(BrotherEncounterPhaseBaseState), "OnMemberAddedServer"), new Action<Action<BrotherEncounterPhaseBaseState, CharacterMaster>, BrotherEncounterPhaseBaseState, CharacterMaster>(OnMithrixSpawn)));

            // ----------- P2: Golem Waves -----------

            // Phase hooks: OnPhase2Enter rewrites the phase-two spawns, OnPhase3Spawned blocks
            // phase-three spawn handling, and OnPhase4Enter and OnPhase4Update manage the safe
            // zones, the pillars and the fog damage ramp.
            hooks.Add(new Hook(AccessTools.Method(typeof(Phase2), "OnEnter"), new Action<Action<Phase2>, Phase2>(OnPhase2Enter)));
            hooks.Add(new Hook(AccessTools.Method(typeof(Phase2), "OnExit"), new Action<Action<Phase2>, Phase2>(OnPhase2Exit)));

            hooks.Add(new Hook(AccessTools.Method(typeof(Phase3), "OnSpawnedServer"), new Action<Action<Phase3, GameObject>, Phase3, GameObject>(OnPhase3Spawned)));

            // ----------- P4: Close Quarters, Throne of Glass, Planetary Prison, HELP ME!!! -----------

            hooks.Add(new Hook(AccessTools.Method(typeof(Phase4), "OnEnter"), new Action<Action<Phase4>, Phase4>(OnPhase4Enter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(Phase4), "FixedUpdate"), new Action<Action<Phase4>, Phase4>(OnPhase4Update)));

            // On boss death the fog is destroyed and the safe zones are disabled.
            hooks.Add(new Hook(AccessTools.Method(typeof(BossDeath), "OnEnter"), new Action<Action<BossDeath>, BossDeath>(OnBossDeathEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(SkySpawnState), "OnEnter"), new Action<Action<SkySpawnState>, SkySpawnState>(OnSpawnEnter)));

            // WeaponSlam gets an IL patch in FixedUpdate, which fires extra blasts and waves, plus
            // a detour on FireWave that lets the hooked wave firing run only in phase three.
            ILhooks.Add(new ILHook(AccessTools.Method(typeof(WeaponSlam), "FixedUpdate"), IL_HammerSlamUpdate));

            hooks.Add(new Hook(AccessTools.Method(typeof(WeaponSlam), "FireWave"), new Action<Action<WeaponSlam>, WeaponSlam>(OnHammerSlamWave)));

            hooks.Add(new Hook(AccessTools.Method(typeof(SprintBash), "AuthorityFireAttack"), new Action<Action<SprintBash>, SprintBash>(OnBashFire)));

            // OnDashUpdate replaces BaseSlideState.FixedUpdate completely.
            hooks.Add(new Hook(AccessTools.Method(typeof(BaseSlideState), "FixedUpdate"), new Action<Action<BaseSlideState>, BaseSlideState>(OnDashUpdate)));

            hooks.Add(new Hook(AccessTools.Method(typeof(FireHomingBombs), "OnEnter"), new Action<Action<FireHomingBombs>, FireHomingBombs>(OnDashBombEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(FireLunarShards), "OnEnter"), new Action<Action<FireLunarShards>, FireLunarShards>(OnFireShardsEnter)));

            // ExitSkyLeap is hooked at OnEnter, FixedUpdate and both firing methods. The crawler
            // handler is empty, so that method's crawlers never fire.
            hooks.Add(new Hook(AccessTools.Method(typeof(ExitSkyLeap), "OnEnter"), new Action<Action<ExitSkyLeap>, ExitSkyLeap>(OnSkyLeapEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(ExitSkyLeap), "FixedUpdate"), new Action<Action<ExitSkyLeap>, ExitSkyLeap>(OnSkyLeapUpdate)));

            hooks.Add(new Hook(AccessTools.Method(typeof(ExitSkyLeap), "FireRingAuthority"), new Action<Action<ExitSkyLeap>, ExitSkyLeap>(OnSkyLeapFire)));

            hooks.Add(new Hook(AccessTools.Method(typeof(ExitSkyLeap), "FireCrawlersAuthority"), new Action<Action<ExitSkyLeap>, ExitSkyLeap>(OnSkyLeapCrawlers)));

            // Sky leap bombs are fired by the handler from a shuffled position table, and
            // OnBombFire replaces each bomb's ring with delayed crystal rings.
            hooks.Add(new Hook(AccessTools.Method(typeof(EnterSkyLeap), "AttemptFireSkyLeapBombsAuthority"), new Action<Action<EnterSkyLeap>, EnterSkyLeap>(OnSkyLeapBomb)));

            hooks.Add(new Hook(AccessTools.Method(typeof(SkyLeapBomb), "FireRingAuthority"), new Action<Action<SkyLeapBomb>, SkyLeapBomb>(OnBombFire)));

            // The delegate type lists FireWave's (Vector3, bool, bool) parameters so it matches
            // the method's signature.
            hooks.Add(new Hook(AccessTools.Method(typeof(UltChannelState), "FireWave"), new Action<Action<UltChannelState, Vector3, bool, bool>, UltChannelState, Vector3, bool, bool>(OnUltFireWave)));

            hooks.Add(new Hook(AccessTools.Method(typeof(UltExitState), "OnEnter"), new Action<Action<UltExitState>, UltExitState>(OnUltExit)));

            hooks.Add(new Hook(AccessTools.Method(typeof(SpellChannelState), "OnEnter"), new Action<Action<SpellChannelState>, SpellChannelState>(OnSpellEnter)));

            // StaggerEnter gets a short ArmorBoost after the hooked entry runs.
            hooks.Add(new Hook(AccessTools.Method(typeof(StaggerEnter), "OnEnter"), new Action<Action<StaggerEnter>, StaggerEnter>(OnStaggerEnter)));

            // ----------- Fist Spell changes -----------

            // FistSlam's OnEnter and FixedUpdate are fully replaced. LunarWispAttack is reduced to
            // granting FireWaveBuff, which the next fist slam consumes for its pillar variant.
            hooks.Add(new Hook(AccessTools.Method(typeof(FistSlam), "OnEnter"), new Action<Action<FistSlam>, FistSlam>(OnFistSlamEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(FistSlam), "FixedUpdate"), new Action<Action<FistSlam>, FistSlam>(OnFistSlamUpdate)));

            hooks.Add(new Hook(AccessTools.Method(typeof(LunarWispAttack), "OnEnter"), new Action<Action<LunarWispAttack>, LunarWispAttack>(OnFireRingSkillEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(LunarWispAttack), "FixedUpdate"), new Action<Action<LunarWispAttack>, LunarWispAttack>(OnFireRingSkillUpdate)));

            // The mortar storm becomes three ground-snapped ult-pattern bursts around the target.
            // GiftItem stops giving items and launches gravity orbs instead.
            hooks.Add(new Hook(AccessTools.Method(typeof(LunarExploderMortarStorm), "OnEnter"), new Action<Action<LunarExploderMortarStorm>, LunarExploderMortarStorm>(OnMortarEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(LunarExploderMortarStorm), "FixedUpdate"), new Action<Action<LunarExploderMortarStorm>, LunarExploderMortarStorm>(OnMortarUpdate)));

            hooks.Add(new Hook(AccessTools.Method(typeof(GiftItem), "SendItemServer"), new Action<Action<GiftItem>, GiftItem>(OnGiftItem)));

            // ----------- Golem Lasers -----------

            // Golem laser hooks: the charge state draws four aim lines kept in GolemLaserManager,
            // and the barrage fires one blast per line at that line's stored end point.
            hooks.Add(new Hook(AccessTools.Method(typeof(EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy), "OnEnter"), new Action<Action<EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy>, EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy>(OnGolemDestroyEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy), "FixedUpdate"), new Action<Action<EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy>, EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy>(OnGolemDestroyUpdate)));

            hooks.Add(new Hook(AccessTools.Method(typeof(ChargeBarrage), "OnEnter"), new Action<Action<ChargeBarrage>, ChargeBarrage>(OnGolemChargeEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(ChargeBarrage), "UpdateTarget"), new Action<Action<ChargeBarrage>, ChargeBarrage>(OnGolemChargeTarget)));

            hooks.Add(new Hook(AccessTools.Method(typeof(FireBarrage), "OnEnter"), new Action<Action<FireBarrage>, FireBarrage>(OnGolemBarrageEnter)));

            hooks.Add(new Hook(AccessTools.Method(typeof(FireBarrage), "FixedUpdate"), new Action<Action<FireBarrage>, FireBarrage>(OnGolemBarrageUpdate)));

            hooks.Add(new Hook(AccessTools.Method(typeof(FireBarrage), "Fire"), new Action<Action<FireBarrage>, FireBarrage>(OnGolemBarrageFire)));

            hooks.Add(new Hook(AccessTools.Method(typeof(FireBarrage), "FireSingle"), new Action<Action<FireBarrage, string, Vector3, bool>, FireBarrage, string, Vector3, bool>(OnGolemBarrageFireSingle)));

            // ----------- Fog and Gravity Visuals -----------

            // Visual hooks let the new debuffs reuse existing temporary effects and the screen
            // damage slot. Fall damage is skipped while a gravity debuff is active.
            ILhooks.Add(new ILHook(AccessTools.Method(typeof(CharacterBody), "UpdateAllTemporaryVisualEffects"), IL_UpdateVisualEffect));

            hooks.Add(new Hook(AccessTools.Method(typeof(CharacterBody), "HandleDisableAllSkillsDebuff"), new Action<Action<CharacterBody>, CharacterBody>(OnHandleScreen)));

            hooks.Add(new Hook(AccessTools.Method(typeof(GlobalEventManager), "IsImmuneToFallDamage"), new Func<Func<GlobalEventManager, CharacterBody, bool>, GlobalEventManager, CharacterBody, bool>(OnCheckFallDamage)));

            // Three methods are replaced. The super armor damage handler and the meteor storm get
            // empty handlers, and the gravity zone becomes gravity orbs sent to airborne players.
            hooks.Add(new Hook(AccessTools.Method(typeof(BrotherSuperArmorController), "OnDamageDealtServer"), new Action<Action<BrotherSuperArmorController, DamageReport>, BrotherSuperArmorController, DamageReport>(RemoveArmor)));

            hooks.Add(new Hook(AccessTools.Method(typeof(EnterSkyLeap), "AttemptFireGravZoneAuthority"), new Action<Action<EnterSkyLeap>, EnterSkyLeap>(RemoveGravZone)));

            hooks.Add(new Hook(AccessTools.Method(typeof(ExitSkyLeap), "AttemptFireMeteorStormServer"), new Action<Action<ExitSkyLeap>, ExitSkyLeap>(RemoveMeteors)));

            // Prefab and AI edits come last. The static asset fields they touch were loaded when
            // Main was first used, so they are ready by now.
            ModifyProjectiles();
            ModifyAI();
        }

        /// <summary>
        /// Runs on RoR2Application.onLoad. It sets shared SkillDef values that every user of those
        /// skills reads.
        /// </summary>
        public void OnLoad()
        {
            // ----------- P3 Upgrades -----------
            bashSkill.baseRechargeInterval = 8f;
            giftSkill.baseRechargeInterval = 10f;

            fistSkill.baseRechargeInterval = 5.5f;
            // The fist slam holds 3 charges and gets all 3 back on each 5.5 s recharge;
            // fullRestockOnAssign starts it full when the skill is assigned. The hurt-phase shard
            // skill works the same way with 5 charges every 8 s.
            fistSkill.baseMaxStock = 3;
            fistSkill.rechargeStock = 3;
            fistSkill.fullRestockOnAssign = true;
            hurtShardSkill.baseRechargeInterval = 8f;
            hurtShardSkill.baseMaxStock = 5;
            hurtShardSkill.rechargeStock = 5;

            // ----------- P3 Upgrades -----------

            wispSkill.baseRechargeInterval = 40f;

            // The wisp attack now only grants a buff (see OnFireRingSkillEnter) and recharges
            // every 40 s. The mortar storm recharges every 20 s.
            mortarSkill.baseRechargeInterval = 20f;

            // ----------- P4 Changes -----------

            EntityStates.BrotherMonster.EnterSkyLeap.extraFusePerSkyLeapBomb = 5f;
            // Ult exit spires need karma 8. OnUltExit writes the same value again right before
            // every call.
            UltExitState.requiredKarmaForSpires = 8;
        }

        /// <summary>
        /// Speeds up skill recharge for LunarGolem bodies that carry both BoostAttackSpeed and
        /// AdaptiveArmor. OnPhase2MemberAdded grants that pair together only at karma 7 or more.
        /// All other skills recharge normally.
        /// </summary>
        private void OnSkillRecharge(Action<GenericSkill, float, bool> orig, GenericSkill self, float dt, bool continuous)
        {
            if (self && self.characterBody && self.characterBody.inventory && self.characterBody.name.Contains("LunarGolem"))
            {
                int attackSpeedBoosts = self.characterBody.inventory.GetItemCountEffective(RoR2Content.Items.BoostAttackSpeed);
                if (attackSpeedBoosts > 0 && self.characterBody.inventory.GetItemCountEffective(RoR2Content.Items.AdaptiveArmor) > 0)
                {
                    // Each BoostAttackSpeed stack adds 10%. The 5 stacks given in phase two make
                    // dt 1.5 times larger, so an 8 s cooldown finishes in about 5.3 s.
                    dt *= 1f + attackSpeedBoosts * 0.1f;
                }
            }
            orig(self, dt, continuous);
        }
        /// <summary>
        /// Adds stat changes through RecalculateStatsAPI. They take effect only during a stats
        /// recalculation, so the health tiers below are read at the moment of the recalculation.
        /// </summary>
        private void OnRecalcStats(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender)
            {
                // The fog debuff halves move speed and removes 20 armor, but only when real
                // Cripple is absent, so the two penalties never stack.
                if (sender.HasBuff(Modules.Buffs.CrippleFogDebuff) && !sender.HasBuff(RoR2Content.Buffs.Cripple))
                {
                    args.moveSpeedTotalMult *= 0.5f;
                    args.armorAdd -= 20f;
                }
                
                if (BrotherKarmaUtils.IsBrotherHurt(sender))
                {
                    if (KarmaManager.instance.GetEffectiveKarma() >= 8f)
                    {
                        if (sender.healthComponent)
                        {
                            // The tiers compare combined health with full combined health: at 25%
                            // remaining, damage doubles; at 50% it is ×1.25; above 65% it is
                            // unchanged. The 30% tier is checked first, so a body that is in both
                            // tiers gets the ×2.
                            if (sender.healthComponent.fullCombinedHealth * 0.3f >= sender.healthComponent.combinedHealth)
                            {
                                args.damageTotalMult *= 2f;
                            }
                            else if (sender.healthComponent.fullCombinedHealth * 0.65f >= sender.healthComponent.combinedHealth)
                            {
                                args.damageTotalMult *= 1.25f;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Changes two constants in CharacterBody.RecalculateStats, each found after a call to
        /// BrotherKarmaUtils.IsBrother. Both searches move one cursor forward, so the second search
        /// begins after the first patch. If the first search fails, the cursor does not move and
        /// the second still starts from where it is.
        /// </summary>
        public void IL_RecalcStats(ILContext il)
        {
            ILCursor ilcursor = new ILCursor(il);
            MoveType moveType = MoveType.After;
            ILLabel dest = il.DefineLabel();
            // The anchor is the IsBrother call, its brfalse, a local load and the integer 6. dest
            // only receives the matched label.
            if (ilcursor.TryGotoNext(moveType,
                     x => x.MatchCall(typeof(BrotherKarmaUtils), "IsBrother"),
                     x => x.MatchBrfalse(out dest),
                     x => x.MatchLdloc(out var _),
                     x => x.MatchLdcI4(6)
                    ))
            {
                if (ilcursor.TryGotoNext(x => x.MatchLdcR4(0.5f)))
                {
                    // The first 0.5f after the anchor becomes 0.75f; later matches are left alone.
                    ilcursor.Next.Operand = 0.75f;
                }
                else
                {
                    Log.Error(il.Method.Name + " Hook 1.2 failed!");
                }
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1.1 failed!");
            }

            if (ilcursor.TryGotoNext(moveType,
                     x => x.MatchCall(typeof(BrotherKarmaUtils), "IsBrother")
                    ))
            {
                // The first integer 2 after the next IsBrother call becomes 1.
                if (ilcursor.TryGotoNext(x => x.MatchLdcI4(2))
                    )
                {
                    ilcursor.Next.OpCode = OpCodes.Ldc_I4_1;
                }
                else
                {
                    Log.Error(il.Method.Name + " Hook 2.2 failed!");
                }
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 2.1 failed!");
            }
        }

        // ----------- Damage Reduction -----------
        public void IL_TakeDamageProcess(ILContext il)
        {
            // Makes two insertions into HealthComponent.TakeDamageProcess, each acting only on
            // bodies that BrotherKarmaUtils.IsBrother accepts. If a pattern is not found, an error
            // is logged and that part of the method is left unchanged.
            ILCursor ilcursor = new ILCursor(il);
            MoveType moveType = MoveType.After;

            // Matches adaptiveArmorValue plus a local followed by the constant 400. MoveType.After
            // leaves the cursor just past the 400, so the multiply emitted next scales that
            // constant.
            if (ilcursor.TryGotoNext(moveType,
                     x => x.MatchLdfld(typeof(HealthComponent), "adaptiveArmorValue"),
                     x => x.MatchLdloc(out var _),
                     x => x.MatchAdd(),
                     x => x.MatchLdcR4(400)
                    )
                )
            {
                ilcursor.Emit(OpCodes.Ldarg_0);
                // Factor for the constant 400: the boss gets 600 when karma is above zero and 500
                // at zero karma, and every other body keeps 400.
                ilcursor.EmitDelegate<Func<HealthComponent, float>>(delegate (HealthComponent self)
                {
                    if (self.body && BrotherKarmaUtils.IsBrother(self.body))
                    {
                        if (KarmaManager.instance.GetEffectiveKarma() > 0)
                            return 1.5f;
                        return 1.25f;
                    }
                    return 1f;
                });
                ilcursor.Emit(OpCodes.Mul);
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1 failed!");
            }

            int loc1 = -1;
            // The second anchor is the next load of a local followed by a store to a local. The
            // delegate rewrites the stored local loc1 right after it is assigned, so the rest of
            // the method sees the reduced damage.
            if (ilcursor.TryGotoNext(moveType,
                     x => x.MatchLdloc(out var _),
                     x => x.MatchStloc(out loc1)
                    )
                )
            {
                ilcursor.Emit(OpCodes.Ldarg_0);
                ilcursor.Emit(OpCodes.Ldloc, loc1);
                // Caps large hits on the boss when karma is above zero. At karma 8 the hurt phase
                // first scales damage by 0.25 at or under 30% health and by 0.5 at or under 65%.
                // Damage above the threshold is then cut to a quarter, and anything in that
                // quarter still above the threshold is cut to a quarter again.
                ilcursor.EmitDelegate<Func<HealthComponent, float, float>>(delegate (HealthComponent self, float damage)
                {
                    if (self.body && BrotherKarmaUtils.IsBrother(self.body) && KarmaManager.instance.GetEffectiveKarma() > 0)
                    {
                        if (BrotherKarmaUtils.IsBrotherHurt(self.body) && KarmaManager.instance.GetEffectiveKarma() >= 8f)
                        {
                            if (self.fullCombinedHealth * 0.3f >= self.combinedHealth)
                            {
                                damage *= 0.25f;
                            }
                            else if (self.fullCombinedHealth * 0.65f >= self.combinedHealth)
                            {
                                damage *= 0.5f;
                            }
                        }

                        float multi = KarmaManager.instance.GetEffectiveKarma() >= 8 ? 1.5f : 1f;
                        // Worked example, full combined health 10000, karma below 8: the threshold
                        // is 800. A 3000 hit gives dif (3000 − 800) × 0.25 = 550, so 1350 lands.
                        // An 8000 hit gives dif 1800, which is above 800, so dif becomes (1800 −
                        // 800) × 0.25 + 800 = 1050 and 1850 lands. At karma 8 the threshold is
                        // about 533.
                        float reduceDamage = self.fullCombinedHealth * 0.08f / multi;
                        if (damage >= reduceDamage)
                        {
                            float dif = (damage - reduceDamage) * 0.25f;
                            if (dif > reduceDamage)
                            {
                                float dif2 = (dif - reduceDamage) * 0.25f;
                                dif = dif2 + reduceDamage;
                            }
                            damage = reduceDamage + dif;
                        }
                    }
                    return damage;
                });
                // The stack order is self, then the current damage, then the delegate's result,
                // which is stored back into loc1.
                ilcursor.Emit(OpCodes.Stloc, loc1);
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 2 failed!");
            }
        }

        /// <summary>
        /// On the server, freezing is skipped entirely for the boss. On clients, or for any other
        /// body, the hooked method runs.
        /// </summary>
        private void OnSetFrozen(On.RoR2.SetStateOnHurt.orig_SetFrozen orig, SetStateOnHurt self, float duration)
        {
            if (NetworkServer.active && self.gameObject)
            {
                CharacterBody body = self.gameObject.GetComponent<CharacterBody>();
                if (body != null)
                {
                    if (BrotherKarmaUtils.IsBrother(body))
                    {
                        return;
                    }
                }
            }
            orig(self, duration);
        }

        /// <summary>
        /// Patches the product of maxShield and 0.5f in HealthComponent.ServerFixedUpdate. The
        /// emitted Mul combines those two values, and the delegate then pushes a factor, leaving
        /// the product and the factor for the instruction that originally used the 0.5. The factor
        /// is 0.2 for a LunarGolem body while PhaseCounter reports phase 2, and 1 otherwise.
        /// </summary>
        public void IL_HealthUpdate(ILContext il)
        {
            ILCursor ilcursor = new ILCursor(il);
            MoveType moveType = MoveType.After;
            if (ilcursor.TryGotoNext(moveType,
                     x => x.MatchCallvirt<CharacterBody>("get_maxShield"),
                     x => x.MatchLdcR4(0.5f)
                    )
                )
            {
                ilcursor.Emit(OpCodes.Mul);
                ilcursor.Emit(OpCodes.Ldarg_0);
                ilcursor.EmitDelegate<Func<HealthComponent, float>>(delegate (HealthComponent self)
                {
                    if (self.body && self.body.name.Contains("LunarGolem") && PhaseCounter.instance && PhaseCounter.instance.phase == 2)
                    {

                        return 0.2f;
                    }
                    return 1f;
                });
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1 failed!");
            }
        }

        // ----------- Hammer Slam Changes -----------

        public void IL_HammerSlamUpdate(ILContext il)
        {
            // Inserts custom slam behaviour into WeaponSlam.FixedUpdate right after the store to
            // hasDoneBlastAttack, then adds a jump past a later block that is guarded by a
            // comparison with 3.
            ILCursor ilcursor = new ILCursor(il);
            ILLabel label = ilcursor.DefineLabel();
            if (ilcursor.TryGotoNext(MoveType.After,
                     x => x.MatchStfld(typeof(WeaponSlam), "hasDoneBlastAttack")
                    )
                )
            {
                ilcursor.Emit(OpCodes.Ldarg_0);
                ilcursor.EmitDelegate<Action<WeaponSlam>>(delegate (WeaponSlam self)
                {
                    // These are static fields, so once the first patched slam runs, every
                    // WeaponSlam uses a 13 unit crystal radius and 10 crystals.
                    WeaponSlam.crystalRadiusFromImpactPoint = 13f;
                    WeaponSlam.crystalProjectileCount = 10;
                    Transform muzzleTransform = self.FindModelChild(WeaponSlam.muzzleString);
                    if (muzzleTransform != null)
                    {
                        // Calling each DelayedEvent immediately fires the effect's timed events at
                        // once instead of after their delays.
                        GameObject hammerEffectInstance = UnityEngine.Object.Instantiate<GameObject>(Modules.Effects.hammerBlastPrefab, muzzleTransform.position, Quaternion.identity);
                        foreach (DelayedEvent delayedEvent in hammerEffectInstance.GetComponentsInChildren<DelayedEvent>())
                        {
                            delayedEvent.Call();
                        }

                        // Extra blasts reach bodies on other levels. On the authority, every
                        // master whose body's core is between radius and 100 units above or below
                        // the hammer, and within 1.3 × radius horizontally, gets a blast at the
                        // hammer's horizontal position and that body's height.
                        ReadOnlyCollection<CharacterMaster> members = CharacterMaster.readOnlyInstancesList;
                        float radius = WeaponSlam.radius;
                        // Distances are compared squared to avoid square roots. For example, a
                        // radius of 10 gives a reach of 13 and a squared limit of 169.
                        float positionOffset = WeaponSlam.radius * 1.3f;
                        positionOffset *= positionOffset;
                        Vector3 position = muzzleTransform.position;
                        List<Vector3> firedPositions = new List<Vector3>();
                        for (int i = 0; i < members.Count; i++)
                        {
                            CharacterMaster characterMaster = members[i];
                            if (characterMaster != null)
                            {
                                if (characterMaster.GetBody() != null)
                                {
                                    Vector3 corePosition = characterMaster.GetBody().corePosition;
                                    float heightDifference = Mathf.Abs(corePosition.y - muzzleTransform.position.y);
                                    if (self.isAuthority && heightDifference <= 100 && heightDifference >= radius)
                                    {
                                        position.y = corePosition.y;
                                        // && short-circuits, so only bodies within reach go on to
                                        // the dedupe check and have their positions recorded. A
                                        // second body close to a recorded position gets no second
                                        // blast.
                                        bool shouldFire = (corePosition - position).sqrMagnitude <= positionOffset &&
                                        !DidWeAlreadyFireNearThisPosition(corePosition, positionOffset, ref firedPositions);
                                        if (shouldFire)
                                        {
                                            // The blast uses the slam's own damage, force and
                                            // radius at that height, so it can hit anyone near
                                            // that point, not only the body that triggered it.
                                            BlastAttack blastAttack = new BlastAttack();
                                            blastAttack.attacker = self.attackerObject;
                                            blastAttack.inflictor = self.attackerObject;
                                            blastAttack.teamIndex = TeamComponent.GetObjectTeam(self.attackerObject);
                                            blastAttack.baseDamage = self.attackerBody.damage * WeaponSlam.damageCoefficient;
                                            blastAttack.baseForce = WeaponSlam.forceMagnitude;
                                            blastAttack.position = position;
                                            blastAttack.radius = WeaponSlam.radius;
                                            blastAttack.bonusForce = new Vector3(0f, WeaponSlam.upwardForce, 0f);
                                            blastAttack.Fire();
                                            EffectData effectData = new EffectData
                                            {
                                                origin = corePosition,
                                                networkSoundEventIndex = WeaponSlam.weaponImpactSound.index
                                            };
                                            effectData.SetHurtBoxReference(characterMaster.GetBody().mainHurtBox);
                                            EffectManager.SpawnEffect(WeaponSlam.weaponHitEffectPrefab, effectData, true);
                                        }
                                    }
                                }
                            }
                        }

                        // Phase three adds a fire projectile and turns the waves into a full ring
                        // sized by ExitSkyLeap.waveProjectileCount. Other phases keep the slam's
                        // own arc.
                        bool p3 = PhaseCounter.instance && PhaseCounter.instance.phase == 3;
                        if (self.isAuthority)
                        {
                            if (p3)
                            {
                                // The fire projectile spawns above the hammer, raised by the lunar
                                // exploder death state's vertical projectile offset, and ignites
                                // on hit at 3 × damage.
                                FireProjectileInfo fireProjectileInfo = default(FireProjectileInfo);
                                fireProjectileInfo.projectilePrefab = Modules.Projectiles.hammerFirePrefab;
                                fireProjectileInfo.position = muzzleTransform.position + Vector3.up * EntityStates.LunarExploderMonster.DeathState.projectileVerticalSpawnOffset;
                                fireProjectileInfo.rotation = Quaternion.identity;
                                fireProjectileInfo.owner = self.gameObject;
                                fireProjectileInfo.damage = 3f * self.damageStat;
                                fireProjectileInfo.crit = Util.CheckRoll(self.critStat, self.characterBody.master);
                                fireProjectileInfo.damageTypeOverride = new DamageTypeCombo(DamageType.IgniteOnHit, DamageTypeExtended.Generic, DamageSource.Primary);
                                ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                            }

                            int count = p3 ? ExitSkyLeap.waveProjectileCount : WeaponSlam.waveProjectileCount;
                            float arc = p3 ? 360f / count : WeaponSlam.waveProjectileArc / count;
                            Vector3 vector = Vector3.ProjectOnPlane(self.characterDirection.forward, Vector3.up);
                            Vector3 footPosition = self.characterBody.footPosition;
                            if (muzzleTransform)
                            {
                                footPosition = muzzleTransform.position;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                // The angle offset uses WeaponSlam.waveProjectileCount in both
                                // branches. In the full ring it only rotates the ring; in the arc
                                // it places the spread around the facing direction. For example,
                                // 10 waves over 100° are 10° apart and run from −50° to +40°.
                                Vector3 direction = Quaternion.AngleAxis(arc * (i - WeaponSlam.waveProjectileCount / 2f), Vector3.up) * vector;
                                ProjectileManager.instance.FireProjectileWithoutDamageType(WeaponSlam.waveProjectilePrefab, footPosition, Util.QuaternionSafeLookRotation(direction), self.attackerObject, self.attackerBody.damage * WeaponSlam.waveProjectileDamageCoefficient, WeaponSlam.waveProjectileForce, Util.CheckRoll(self.attackerBody.crit, self.attackerBody.master), DamageColorIndex.Default, null, -1f);
                            }
                        }
                    }
                });
                // Matches the integer 3 and its bne.un, taking the branch target as label, then
                // inserts an unconditional br to that target. The block that would run only when
                // the compared value equals 3 is therefore always skipped.
                if (ilcursor.TryGotoNext(MoveType.After,
                          x => x.MatchLdcI4(3),
                          x => x.MatchBneUn(out label)
                         )
                    )
                {
                    ilcursor.Emit(OpCodes.Br, label);
                }
                else
                {
                    Log.Error(il.Method.Name + " Hook 1.2 failed!");
                }
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1.1 failed!");
            }
        }

        /// <summary>
        /// Returns true when newPos lies within the squared range of any stored position. Otherwise
        /// it records newPos and returns false, so the first caller for an area wins and positions
        /// build up for the rest of one slam.
        /// </summary>
        internal static bool DidWeAlreadyFireNearThisPosition(Vector3 newPos, float rangeSquared, ref List<Vector3> positions)
        {
            foreach (Vector3 pos in positions)
            {
                if ((newPos - pos).sqrMagnitude <= rangeSquared)
                {
                    return true;
                }
            }

            positions.Add(newPos);
            return false;
        }

        public void OnHammerSlamUpdate(Action<WeaponSlam> orig, WeaponSlam self)
        {
            orig(self);
        }

        // ----------- P3 Upgrades -----------

        public void OnHammerSlamWave(Action<WeaponSlam> orig, WeaponSlam self)
        {
            // The hooked FireWave runs only in phase three; in other phases the waves come only
            // from the IL-inserted code.
            if (PhaseCounter.instance && PhaseCounter.instance.phase == 3)
            {
                orig(self);
            }
        }

        /// <summary>
        /// Sprint bash raises the push force and sets the static wave arc and offset. The first
        /// time it fires in a state, it also sends gravity orbs to players and, in phase three,
        /// flame pillars, and then calls the hooked method.
        /// </summary>
        public void OnBashFire(Action<SprintBash> orig, SprintBash self)
        {
            self.pushAwayForce = 5000;
            SprintBash.waveProjectileArc = 90.0f;
            SprintBash.waveProjectileOffset = 13.0f;

            // hasFiredWaves is set after orig, so these extras run once per bash even if
            // AuthorityFireAttack is called again.
            if (!self.hasFiredWaves)
            {
                Transform transform = self.FindModelChild(SprintBash.muzzleString);
                Vector3 footPosition = self.characterBody.footPosition;
                if (transform)
                {
                    footPosition = transform.position;
                }

                // Each living player gets a GravityManager, created if missing and wired to this
                // boss, plus a GravityOrb from the muzzle. The debuff itself is applied when the
                // orb arrives.
                foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
                {
                    if (player != null)
                    {
                        CharacterBody body = player.master.GetBody();
                        if (body != null && body.healthComponent && body.healthComponent.alive)
                        {
                            GravityManager gravityManager = body.gameObject.GetComponent<GravityManager>();
                            if (gravityManager == null)
                            {
                                gravityManager = body.gameObject.AddComponent<GravityManager>();
                            }
                            gravityManager.body = body;
                            gravityManager.attackerBody = self.characterBody;

                            GravityOrb gravityOrb = new GravityOrb();
                            gravityOrb.origin = footPosition;
                            gravityOrb.target = body.mainHurtBox;
                            gravityOrb.targetBody = body;
                            gravityOrb.attackerBody = self.characterBody;
                            OrbManager.instance.AddOrb(gravityOrb);
                        }
                    }
                }

                if (PhaseCounter.instance && PhaseCounter.instance.phase == 3 && self.isAuthority)
                {

                    // Three pillars, or five at karma 3 or more, spaced 18° apart, each started 10
                    // units out along its direction with a speed override of 30.
                    int count = KarmaManager.instance.GetEffectiveKarma() >= 3 ? 5 : 3;

                    float arc = 18f;
                    Vector3 vector = Vector3.ProjectOnPlane(self.characterDirection.forward, Vector3.up);
                    Vector3 endPos = footPosition;
                    endPos.y = self.characterBody.footPosition.y;
                    for (int i = 0; i < count; i++)
                    {
                        // The offsets are arc × (i − count/2). For 5 pillars that gives −45°,
                        // −27°, −9°, 9° and 27°; for 3 it gives −27°, −9° and 9°.
                        Vector3 direction = Quaternion.AngleAxis(arc * (i - count / 2f), Vector3.up) * vector;
                        ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.flamePillarMovingPrefab, endPos + direction * 10f, Util.QuaternionSafeLookRotation(direction), self.gameObject, self.characterBody.damage * 5f, 0f, Util.CheckRoll(self.characterBody.crit, self.characterBody.master), default(DamageColorIndex), null, 30f);
                    }
                }
            }

            orig(self);
            self.hasFiredWaves = true;
        }

        /// <summary>
        /// Replaces the slide's FixedUpdate without calling orig. The state's age advances, the
        /// authority moves the body by root motion along its flattened facing, and the state
        /// returns to main once BaseSlideState.duration has passed.
        /// </summary>
        public void OnDashUpdate(Action<BaseSlideState> orig, BaseSlideState self)
        {
            self.fixedAge += self.GetDeltaTime();
            if (self.isAuthority)
            {
                Vector3 moveForward = Vector3.zero;
                if (self.inputBank && self.characterDirection)
                {
                    moveForward = self.characterDirection.forward;
                }
                moveForward.y = 0f;
                if (self.characterMotor)
                {
                    // Speed is the curve's value at normalised time, times 15 per second. Without
                    // an input bank or character direction, the move vector stays zero and the
                    // slide simply times out.
                    float speed = BaseSlideState.speedCoefficientCurve.Evaluate(self.fixedAge / BaseSlideState.duration);
                    self.characterMotor.rootMotion += self.slideRotation * (speed * 15f * moveForward * self.GetDeltaTime());
                }
                if (self.fixedAge >= BaseSlideState.duration)
                {
                    self.outer.SetNextStateToMain();
                }
            }
        }

        // ----------- P3 Upgrades -----------

        public void OnDashBombEnter(Action<FireHomingBombs> orig, FireHomingBombs self)
        {
            // Set before orig so the hooked OnEnter reads 3 when it fires.
            self.damageCoefficient = 3f;
            orig(self);
        }

        // smol hurt spikes for p3
        public void OnFireShardsEnter(Action<FireLunarShards> orig, FireLunarShards self)
        {
            // FireLunarShardsHurt is a subclass, so this one hook covers both states. The hurt
            // variant gets a new entry that fires three slower spikes; the base variant only has
            // its damage coefficient lowered to 0.8 before the hooked entry runs.
            if (self is EntityStates.BrotherMonster.Weapon.FireLunarShardsHurt)
            {
                Modules.Utils.OrigOnEnter(self);
                // The duration is 0.75 s divided by a scale capped at 1.5. Attack speed 1 gives
                // 0.75 s; from attack speed 3 the scale is capped and the duration bottoms out at
                // 0.5 s.
                self.duration = 0.75f / Mathf.Min((self.attackSpeedStat / 4f) + 0.75f, 1.5f);

                if (self.isAuthority)
                {
                    Ray aimRay = self.GetAimRay();
                    Transform modelChild = self.FindModelChild(FireLunarShards.muzzleString);
                    if (modelChild)
                    {
                        aimRay.origin = modelChild.position;
                    }

                    float bonusYaw = 0f;
                    float bonusPitch = 0f;
                    // Three spikes in a fixed spread, with zero random spread. One is offset 25°
                    // on the first axis; the other two are offset −5° on that axis and ±20° on the
                    // other.
                    for (int i = 3; i > 0; i--)
                    {
                        switch (i)
                        {
                            case 1:
                                bonusYaw = -5f;
                                bonusPitch = 20f;
                                break;
                            case 2:
                                bonusYaw = 25f;
                                bonusPitch = 0f;
                                break;
                            case 3:
                                bonusYaw = -5f;
                                bonusPitch = -20f;
                                break;
                        }

                        Vector3 forward = Util.ApplySpread(aimRay.direction, 0f, 0f, 1f, 1f, bonusYaw, bonusPitch);
                        // Damage, crit and owner come from the body responsible for damage rather
                        // than directly from the caster.
                        CharacterBody responsibleBody = BrotherKarmaUtils.GetBodyResponsibleForDamage(self.characterBody);
                        GameObject owner = responsibleBody.gameObject;
                        // Each spike deals 0.25 × damage at speed 80. Target is null, so any
                        // homing is left to the prefab's steering component.
                        FireProjectileInfo shardInfo = new FireProjectileInfo
                        {
                            position = aimRay.origin,
                            rotation = Quaternion.LookRotation(forward),
                            crit = responsibleBody.RollCrit(),
                            damage = responsibleBody.damage * 0.25f,
                            damageColorIndex = DamageColorIndex.Default,
                            owner = owner,
                            procChainMask = default(ProcChainMask),
                            force = 0f,
                            useFuseOverride = false,
                            useSpeedOverride = true,
                            speedOverride = 80f,
                            target = null,
                            projectilePrefab = Modules.Projectiles.hurtSpikePrefab
                        };
                        ProjectileManager.instance.FireProjectile(shardInfo);
                    }
                }

                // Animation, recoil, bloom, muzzle flash and sound run on every peer, outside the
                // authority check.
                self.PlayAnimation("Gesture, Additive", FireLunarShards.FireLunarShardsStateHash);
                self.PlayAnimation("Gesture, Override", FireLunarShards.FireLunarShardsStateHash);
                self.AddRecoil(-0.4f * FireLunarShards.recoilAmplitude, -0.8f * FireLunarShards.recoilAmplitude, -0.3f * FireLunarShards.recoilAmplitude, 0.3f * FireLunarShards.recoilAmplitude);

                self.characterBody.AddSpreadBloom(FireLunarShards.spreadBloomValue);
                EffectManager.SimpleMuzzleFlash(FireLunarShards.muzzleFlashEffectPrefab, self.gameObject, FireLunarShards.muzzleString, false);
                Util.PlaySound(FireLunarShards.fireSound, self.gameObject);
            }
            else
            {
                self.damageCoefficient = 0.8f;
                orig(self);
            }
        }

        public void OnFireShardsEnter2(Action<FireLunarShardsHurt> orig, FireLunarShardsHurt self)
        {
        }

        /// <summary>
        /// After the hooked sky spawn, the server refills every empty construct slot. In phase
        /// three the authority also fires a ring of waves and 12 flame pillars, and from karma 6
        /// also 12 pairs of crawler shockwaves.
        /// </summary>
        private void OnSpawnEnter(Action<SkySpawnState> orig, SkySpawnState self)
        {
            orig(self);
            if (NetworkServer.active) ConstructManager.SpawnConstructs(4);

            if (PhaseCounter.instance && PhaseCounter.instance.phase == 3 && self.isAuthority)
            {
                // Ring spacing is 360 ÷ ExitSkyLeap.waveProjectileCount; a count of 12 gives 30°.
                float angle = 360f / ExitSkyLeap.waveProjectileCount;
                Vector3 vector2 = Vector3.ProjectOnPlane(self.inputBank.aimDirection, Vector3.up);
                Vector3 position = self.characterBody.footPosition;
                for (int j = 0; j < ExitSkyLeap.waveProjectileCount; j++)
                {
                    Vector3 direction = Quaternion.AngleAxis(angle * j, Vector3.up) * vector2;
                    if (self.isAuthority)
                    {
                        CharacterBody responsibleBody = BrotherKarmaUtils.GetBodyResponsibleForDamage(self.characterBody);
                        ProjectileManager.instance.FireProjectileWithoutDamageType(ExitSkyLeap.waveProjectilePrefab, position, Util.QuaternionSafeLookRotation(direction), responsibleBody.gameObject, responsibleBody.damage * ExitSkyLeap.waveProjectileDamageCoefficient, ExitSkyLeap.waveProjectileForce, Util.CheckRoll(responsibleBody.crit, responsibleBody.master), DamageColorIndex.Default, null, -1f);
                    }
                }

                float crawlersOffset = 30f;
                // One random rotation in [0, 30) is shared by the pillars and the crawlers, so
                // each crawler pair follows a pillar's direction.
                float randomOffset = UnityEngine.Random.Range(0, crawlersOffset);
                for (int i = 0; i < 12; i++)
                {
                    ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.flamePillarMovingPrefab, position, Util.QuaternionSafeLookRotation(Quaternion.AngleAxis(crawlersOffset * i + randomOffset, Vector3.up) * vector2), self.gameObject, self.characterBody.damage * 5f, 0f, Util.CheckRoll(self.characterBody.crit, self.characterBody.master), default(DamageColorIndex), null, 60f);
                }

                // Below karma 6 the method ends here. This is its last step, so nothing else is
                // skipped.
                if (KarmaManager.instance.GetEffectiveKarma() < 6) return;
                for (int i = 0; i < 12; i++)
                {
                    Vector3 direction = Quaternion.AngleAxis(crawlersOffset * i + randomOffset, Vector3.up) * vector2;
                    if (self.isAuthority)
                    {
                        CharacterBody responsibleBody = BrotherKarmaUtils.GetBodyResponsibleForDamage(self.characterBody);
                        ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.shockwaveCrawlerLeft, position, Util.QuaternionSafeLookRotation(direction), responsibleBody.gameObject, responsibleBody.damage * ExitSkyLeap.waveProjectileDamageCoefficient, 0F, Util.CheckRoll(responsibleBody.crit, responsibleBody.master), DamageColorIndex.Default, null, 0f);
                        ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.shockwaveCrawlerRight, position, Util.QuaternionSafeLookRotation(direction), responsibleBody.gameObject, responsibleBody.damage * ExitSkyLeap.waveProjectileDamageCoefficient, 0F, Util.CheckRoll(responsibleBody.crit, responsibleBody.master), DamageColorIndex.Default, null, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces ExitSkyLeap.OnEnter. It picks a random horizontal spire direction, sets a
        /// karma-based duration, limits spires, plays the animation, and the authority fires the
        /// first ring. Phantoms kill themselves right after firing. In phase three the special
        /// skill is overridden with the ult, and the server refills up to two constructs.
        /// </summary>
        private void OnSkyLeapEnter(Action<ExitSkyLeap> orig, ExitSkyLeap self)
        {
            Modules.Utils.OrigOnEnter(self);
            self.spireForward = Vector3.ProjectOnPlane(UnityEngine.Random.onUnitSphere, Vector3.up).normalized;

            // The longer landing at karma 4 or more leaves room for more recast rings in
            // OnSkyLeapUpdate.
            if (KarmaManager.instance.GetEffectiveKarma() >= 4) self.duration = 3.5f;
            else self.duration = 2.9f;

            self.spiresToSpawn = 0;
            CharacterMaster masterObject = self.characterBody.master;
            ExitSkyLeap.requiredKarmaForSpires = 8;
            // At most 2 spires, and never more than the free deployable slots: a limit of 5 with 4
            // already out gives 1.
            if (masterObject && masterObject.GetDeployableCount(DeployableSlot.BrotherSpire) < masterObject.GetDeployableSameSlotLimit(DeployableSlot.BrotherSpire))
            {
                int freeSlots = masterObject.GetDeployableSameSlotLimit(DeployableSlot.BrotherSpire) - masterObject.GetDeployableCount(DeployableSlot.BrotherSpire);
                self.spiresToSpawn = Math.Min(freeSlots, 2);
            }

            Util.PlaySound(ExitSkyLeap.soundString, self.gameObject);
            self.PlayAnimation("Body", ExitSkyLeap.ExitSkyLeapStateHash, ExitSkyLeap.SkyLeapParamHash, self.duration);
            self.PlayAnimation("FullBody Override", ExitSkyLeap.BufferEmptyStateHash);

            if (NetworkServer.active)
            {
                // ArmorBoost lasts the base duration, not the karma-adjusted one.
                self.characterBody.AddTimedBuff(RoR2Content.Buffs.ArmorBoost, ExitSkyLeap.baseDuration);
            }

            AimAnimator aimAnimator = self.GetAimAnimator();
            if (aimAnimator)
            {
                aimAnimator.enabled = true;
            }

            if (self.isAuthority)
            {
                self.FireRingAuthority();
                // For a phantom, the rest of the entry is skipped, including the ult override and
                // the construct refill.
                if (BrotherKarmaUtils.IsBrotherPhantom(self.characterBody))
                {
                    BrotherKarmaUtils.SuicideAndMakeOwnerKiller(self.healthComponent);
                    return;
                }
            }

            if (PhaseCounter.instance && PhaseCounter.instance.phase == 3)
            {
                GenericSkill special = self.skillLocator ? self.skillLocator.special : null;
                if (special)
                {
                    special.SetSkillOverride(self.outer, UltChannelState.replacementSkillDef, GenericSkill.SkillOverridePriority.Contextual);
                }
            }
            // durationUntilRecastInterrupt is reused as the timer for repeat rings in
            // OnSkyLeapUpdate; it starts at zero right after the first ring.
            self.durationUntilRecastInterrupt = 0f;

            if (NetworkServer.active) ConstructManager.SpawnConstructs(2);
        }

        /// <summary>
        /// Fires another ring whenever the timer passes 1.2 s (karma 4 or more) or 1.5 s. Resetting
        /// to zero drops any leftover time. With a 3.5 s duration that makes three rings in all (at
        /// entry, about 1.2 s and about 2.4 s); with 2.9 s and 1.5 s it makes two.
        /// </summary>
        private void OnSkyLeapUpdate(Action<ExitSkyLeap> orig, ExitSkyLeap self)
        {
            orig(self);
            if (self.isAuthority)
            {
                self.durationUntilRecastInterrupt += Time.fixedDeltaTime;
                if (self.durationUntilRecastInterrupt > (KarmaManager.instance.GetEffectiveKarma() >= 4 ? 1.2f : 1.5f))
                {
                    self.durationUntilRecastInterrupt = 0f;
                    self.FireRingAuthority();
                }
            }
        }

        /// <summary>
        /// Adds to every ring: in phase three, or at karma 6 or more, 12 flame pillars around the
        /// boss; in phase three at karma 6 or more, also 12 crawler shockwave pairs along the same
        /// directions.
        /// </summary>
        private void OnSkyLeapFire(Action<ExitSkyLeap> orig, ExitSkyLeap self)
        {
            // The phase is read before orig, so the decision uses the phase in effect when the
            // ring fired.
            bool p3 = PhaseCounter.instance && PhaseCounter.instance.phase == 3;
            orig(self);
            if (p3 || KarmaManager.instance.GetEffectiveKarma() >= 6)
            {
                float crawlersOffset = 30f;
                Vector3 vector = Vector3.ProjectOnPlane(self.inputBank.aimDirection, Vector3.up);
                Vector3 position = self.characterBody.footPosition;
                float randomOffset = UnityEngine.Random.Range(0, crawlersOffset);
                for (int i = 0; i < 12; i++)
                {
                    ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.flamePillarMovingPrefab, position, Util.QuaternionSafeLookRotation(Quaternion.AngleAxis(crawlersOffset * i + randomOffset, Vector3.up) * vector), self.gameObject, self.characterBody.damage * 5f, 0f, Util.CheckRoll(self.characterBody.crit, self.characterBody.master), default(DamageColorIndex), null, 60f);
                }

                if (KarmaManager.instance.GetEffectiveKarma() < 6) return;
                if (p3)
                {
                    for (int i = 0; i < 12; i++)
                    {
                        Vector3 direction = Quaternion.AngleAxis(crawlersOffset * i + randomOffset, Vector3.up) * vector;
                        if (self.isAuthority)
                        {
                            CharacterBody responsibleBody = BrotherKarmaUtils.GetBodyResponsibleForDamage(self.characterBody);
                            ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.shockwaveCrawlerLeft, position, Util.QuaternionSafeLookRotation(direction), responsibleBody.gameObject, responsibleBody.damage * ExitSkyLeap.waveProjectileDamageCoefficient, 0F, Util.CheckRoll(responsibleBody.crit, responsibleBody.master), DamageColorIndex.Default, null, 0f);
                            ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.shockwaveCrawlerRight, position, Util.QuaternionSafeLookRotation(direction), responsibleBody.gameObject, responsibleBody.damage * ExitSkyLeap.waveProjectileDamageCoefficient, 0F, Util.CheckRoll(responsibleBody.crit, responsibleBody.master), DamageColorIndex.Default, null, 0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty handler: the hooked crawler firing never runs.
        /// </summary>
        private void OnSkyLeapCrawlers(Action<ExitSkyLeap> orig, ExitSkyLeap self)
        {
        }

        /// <summary>
        /// Replaces bomb firing. Below the karma threshold nothing fires. Otherwise 8 bombs are
        /// placed around the arena centre at randomly chosen offsets from the table, each with a
        /// staggered fuse.
        /// </summary>
        private void OnSkyLeapBomb(Action<EnterSkyLeap> orig, EnterSkyLeap self)
        {
            if (KarmaManager.instance.GetEffectiveKarma() < EnterSkyLeap.requiredKarmaForSkyLeapBombs) return;
            FireProjectileInfo fireProjectileInfo = default(FireProjectileInfo);
            fireProjectileInfo.procChainMask = default(ProcChainMask);
            fireProjectileInfo.projectilePrefab = EnterSkyLeap.skyLeapBombPrefab;
            fireProjectileInfo.damage = self.characterBody.damage;
            fireProjectileInfo.damageTypeOverride = new DamageTypeCombo(DamageType.BypassOneShotProtection, DamageTypeExtended.Generic, DamageSource.Special);
            fireProjectileInfo.crit = self.characterBody.RollCrit();
            fireProjectileInfo.owner = self.characterBody.gameObject;
            fireProjectileInfo.rotation = Quaternion.identity;
            fireProjectileInfo.useFuseOverride = true;
            // The centre comes from the boss model's child locator, or from SceneInfo's locator
            // when one exists. If neither finds it, arenaCenter is null and no bomb fires.
            Transform arenaCenter = self.GetModelChildLocator().FindChild("CenterOfArena");
            if (SceneInfo.instance)
            {
                ChildLocator sceneChildLocator = SceneInfo.instance.GetComponent<ChildLocator>();
                if (sceneChildLocator)
                {
                    arenaCenter = sceneChildLocator.FindChild("CenterOfArena");
                }
            }

            // Shuffling the shared table and taking the first 8 picks 8 of the 18 offsets without
            // repeats. The new order stays until the next shuffle.
            Util.ShuffleArray(bombPositions);
            for (int i = 0; i < 8; i++)
            {
                if (arenaCenter)
                {
                    FireProjectileInfo bombInfo = fireProjectileInfo;
                    bombInfo.position = arenaCenter.position + bombPositions[i] + EnterSkyLeap.skyLeapBombHeightOffset * Vector3.up;
                    // The fuse is the enter and hold durations plus 0.15 s per bomb minus 0.2 s.
                    // Bomb 0 adds −0.2 s and bomb 7 adds 0.85 s, so the bombs go off one after
                    // another.
                    bombInfo.fuseOverride = self.duration + HoldSkyLeap.duration + 1f * (i * 0.15f) - 0.2f;
                    ProjectileManager.instance.FireProjectile(bombInfo);
                }
            }
        }

        /// <summary>
        /// Absolute world positions for the four construct slots: the corners of a 305 × 300
        /// rectangle at one height. Index n pairs with constructs[n].
        /// </summary>
        public static Vector3[] exploderPositions = new Vector3[]
        {
            new Vector3(65.0f, 524.3f, 155.0f),
            new Vector3(65.0f, 524.3f, -145.0f),
            new Vector3(-240.0f, 524.3f, 155.0f),
            new Vector3(-240.0f, 524.3f, -145.0f)
        };

        /// <summary>
        /// Bomb offsets from the arena centre, in three bands of six at 60° steps: radius about 60
        /// ((30, 54) is 61.8 out), about 90 ((81, 45) is 92.7) and about 120 ((60, 108) is 123.5).
        /// </summary>
        public static Vector3[] bombPositions = new Vector3[]
        {
            new Vector3(60.0f, 0.0f, 0.0f),
            new Vector3(-60.0f, 0.0f, 0.0f),
            new Vector3(30f, 0.0f, 54f),
            new Vector3(-30f, 0.0f, 54f),
            new Vector3(-30f, 0.0f, -54f),
            new Vector3(30, 0.0f, -54f),
            new Vector3(0.0f, 0.0f, 90.0f),
            new Vector3(0.0f, 0.0f, -90.0f),
            new Vector3(81f, 0.0f, 45.0f),
            new Vector3(-81f, 0.0f, 45.0f),
            new Vector3(-81f, 0f, -45f),
            new Vector3(81f, 0f, -45f),
            new Vector3(120f, 0.0f, 0.0f),
            new Vector3(-120f, 0.0f, 0.0f),
            new Vector3(60, 0.0f, 108),
            new Vector3(-60f, 0f, 108f),
            new Vector3(-60f, 0f, -108f),
            new Vector3(60f, 0f, -108f)
        };

        /// <summary>
        /// Spawn cards for the constructs and for the phase-two golem and wisps.
        /// </summary>
        private static CharacterSpawnCard exploderSpawnCard = Addressables.LoadAssetAsync<CharacterSpawnCard>(GameAssetPathsBetter.RoR2_Base_LunarExploder.cscLunarExploder_asset).WaitForCompletion();
        private static CharacterSpawnCard golemSpawnCard = Addressables.LoadAssetAsync<CharacterSpawnCard>(GameAssetPathsBetter.RoR2_Base_LunarGolem.cscLunarGolem_asset).WaitForCompletion();
        private static CharacterSpawnCard wispSpawnCard = Addressables.LoadAssetAsync<CharacterSpawnCard>(GameAssetPathsBetter.RoR2_Base_LunarWisp.cscLunarWisp_asset).WaitForCompletion();
        /// <summary>
        /// An empty prefab; OnPhase2Enter places copies of it as fixed spawn anchors.
        /// </summary>
        public static GameObject spawnPosPrefab = PrefabAPI.CreateEmptyPrefab("BraleriaMithrixSpawnPosPrefab");

        /// <summary>
        /// Replaces the bomb's ring. It plays the explosion effect, then starts three crystal rings
        /// as coroutines on the owner body, so they keep running after the bomb is gone. The rings
        /// use the bomb's flattened forward as their zero angle.
        /// </summary>
        private void OnBombFire(Action<SkyLeapBomb> orig, SkyLeapBomb self)
        {
            Vector3 vec = Vector3.ProjectOnPlane(self.transform.forward, Vector3.up);
            Vector3 position = self.outer.transform.position;
            if (SkyLeapBomb.explosionEffectPrefab)
            {
                EffectManager.SimpleEffect(SkyLeapBomb.explosionEffectPrefab, position, Quaternion.identity, true);
            }
            for (int i = 1; i < 4; i++)
            {
                self.ownerBody.StartCoroutine(FireBombCrystals(self.ownerBody, position, vec, i));
            }
        }

        /// <summary>
        /// Fires ring j after j × 0.25 s: 10 crystals at 36° steps, with ring 2 turned by 18°, at
        /// radius 4 + 6j, which gives 10, 16 and 22 for rings 1 to 3.
        /// </summary>
        public IEnumerator FireBombCrystals(CharacterBody owner, Vector3 position, Vector3 point, int j)
        {
            yield return new WaitForSeconds(j * 0.25f);
            // The owner is checked after the wait; Unity's equality treats a destroyed body as
            // null.
            if (owner != null)
            {

                float crystalCircumference = 36.0f;
                float offset = j == 2 ? 18.0f : 0f;
                for (int i = 0; i < 10; i++)
                {

                    Vector3 direction = Quaternion.AngleAxis(crystalCircumference * i + offset, Vector3.up) * point;
                    Vector3 pos = position + (direction * (4.0f + 6.0f * j));
                    // Each crystal leans from vertical toward the centre by
                    // WeaponSlam.crystalRotationForward degrees, converted to radians for
                    // RotateTowards.
                    Quaternion rotation = Util.QuaternionSafeLookRotation(Vector3.RotateTowards(Vector3.up, -direction, WeaponSlam.crystalRotationForward * Mathf.Deg2Rad, float.PositiveInfinity));
                    RaycastHit raycastHit = default(RaycastHit);
                    Ray ray = new Ray(pos + Vector3.up * 5f, Vector3.down);
                    float maxDistance = 150f;
                    // Crystals are dropped onto world geometry by a ray from 5 units above,
                    // reaching up to 150 down. Without a hit they stay at ring height.
                    if (Physics.Raycast(ray, out raycastHit, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        pos = raycastHit.point;
                    }

                    // Crystals never crit and carry LunarRuin.
                    FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                    {
                        owner = owner.gameObject,
                        damage = owner.damage * WeaponSlam.crystalProjectileDamage,
                        projectilePrefab = WeaponSlam.crystalProjectilePrefab,
                        position = pos,
                        rotation = rotation,
                        procChainMask = default(ProcChainMask),
                        crit = false,
                        damageTypeOverride = new DamageTypeCombo(DamageType.LunarRuin, DamageTypeExtended.Generic, DamageSource.Special)
                    };
                    ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                }

                yield break;
            }
            yield break;
        }

        /// <summary>
        /// Replaces UltChannelState.FireWave. Before each wave it rewrites the first entry of the
        /// shared left and right patterns: 12 projectiles 30° apart at karma 7 or more, otherwise 9
        /// at 40°, a full circle either way. This also undoes MortarFireWave, which writes 6 at 60°
        /// into the same assets.
        /// </summary>
        public void OnUltFireWave(Action<UltChannelState, Vector3, bool, bool> orig, UltChannelState self, Vector3 position, bool useStationary, bool incrementCount)
        {
            if (incrementCount)
            {
                self.wavesFired++;
            }

            BrotherUltPattern ultPatternLeft = UltChannelState.patternLeft;
            BrotherUltPattern ultPatternRight = UltChannelState.patternRight;
            ultPatternLeft.projectileData[0].projectileCount = KarmaManager.instance.GetEffectiveKarma() >= 7 ? 12 : 9;
            ultPatternLeft.projectileData[0].angleOffset = KarmaManager.instance.GetEffectiveKarma() >= 7 ? 30 : 40;
            ultPatternRight.projectileData[0].projectileCount = KarmaManager.instance.GetEffectiveKarma() >= 7 ? 12 : 9;
            ultPatternRight.projectileData[0].angleOffset = KarmaManager.instance.GetEffectiveKarma() >= 7 ? 30 : 40;
            // Stationary waves use the static pattern alone; moving waves evaluate both the left
            // and right patterns at the given origin.
            if (useStationary)
            {
                ultPatternLeft = UltChannelState.patternStatic;
                BrotherUltUtils.EvaluatePattern(ultPatternLeft, new BrotherUltUtils.BrotherUltContext
                {
                    owner = self.outer.gameObject,
                    useOriginOverride = true,
                    originOverride = position
                });
            }
            else
            {
                BrotherUltUtils.EvaluatePattern(ultPatternLeft, new BrotherUltUtils.BrotherUltContext
                {
                    owner = self.outer.gameObject,
                    useOriginOverride = true,
                    originOverride = position
                });
                BrotherUltUtils.EvaluatePattern(ultPatternRight, new BrotherUltUtils.BrotherUltContext
                {
                    owner = self.outer.gameObject,
                    useOriginOverride = true,
                    originOverride = position
                });
            }
        }

        /// <summary>
        /// Sets the spire karma requirement before orig reads it, then caps the spires to spawn at
        /// 3.
        /// </summary>
        public void OnUltExit(Action<UltExitState> orig, UltExitState self)
        {
            UltExitState.requiredKarmaForSpires = 8;
            orig(self);
            self.spiresToSpawn = Math.Min(self.spiresToSpawn, 3);
        }

        /// <summary>
        /// Stagger grants 4 s of ArmorBoost on the server, after the hooked entry.
        /// </summary>
        public void OnStaggerEnter(Action<StaggerEnter> orig, StaggerEnter self)
        {
            orig(self);
            if (NetworkServer.active)
            {
                self.characterBody.AddTimedBuff(RoR2Content.Buffs.ArmorBoost, 4f);
            }
        }

        /// <summary>
        /// Empty handler: the super armor controller's damage-dealt handling never runs.
        /// </summary>
        private void RemoveArmor(Action<BrotherSuperArmorController, DamageReport> orig, BrotherSuperArmorController self, DamageReport dmgReport)
        {
        }

        /// <summary>
        /// On the server, each spell channel spawns a fog instance and registers the inner safe
        /// zone with it before the hooked entry runs. safeZoneInstance must already exist, which is
        /// the case once OnPhase4Enter has run.
        /// </summary>
        public void OnSpellEnter(Action<SpellChannelState> orig, SpellChannelState self)
        {
            if (NetworkServer.active)
            {
                fogInstance = UnityEngine.Object.Instantiate<GameObject>(fogPrefab);
                fogDamageController = fogInstance.GetComponent<FogDamageController>();
                fogDamageController.AddSafeZone(safeZoneInstance.GetComponent<SphereZone>());
                NetworkServer.Spawn(fogInstance);
            }

            orig(self);
        }

        /// <summary>
        /// Holds the most recently spawned fog so that boss death can destroy it.
        /// </summary>
        public GameObject fogInstance;
        /// <summary>
        /// Seconds counted toward the next step of the fog damage multiplier.
        /// </summary>
        public float p4Stopwatch;

        /// <summary>
        /// Resets the crystal wave rotation, runs the hooked entry, on the server creates both safe
        /// zones once at the arena centre, and makes every blocking pillar sink with a staggered
        /// start.
        /// </summary>
        private void OnPhase4Enter(Action<Phase4> orig, Phase4 self)
        {
            waveCounter = 0;
            orig(self);
            // Zones are created on the server only when none exists or the old one was destroyed,
            // so entering phase four again reuses them. Both get radius 145, overriding the prefab
            // radii.
            if (!safeZoneInstance && NetworkServer.active)
            {
                safeZoneInstance = UnityEngine.Object.Instantiate<GameObject>(zonePrefab, self.childLocator.FindChild("CenterOfArena").position, self.childLocator.FindChild("CenterOfArena").rotation);
                safeZoneInstance.GetComponent<SphereZone>().radius = 145;
                outerSafeZoneInstance = UnityEngine.Object.Instantiate<GameObject>(outerZonePrefab, self.childLocator.FindChild("CenterOfArena").position, self.childLocator.FindChild("CenterOfArena").rotation);
                outerSafeZoneInstance.GetComponent<SphereZone>().radius = 145;
                NetworkServer.Spawn(safeZoneInstance);
                NetworkServer.Spawn(outerSafeZoneInstance);
            }

            GameObject obstacleParent = self.childLocator.FindChild("BlockingPillars").gameObject;
            if (obstacleParent)
            {
                for (int i = 0; i < obstacleParent.transform.childCount; i++)
                {
                    PillarManager pillarManager = obstacleParent.transform.GetChild(i).gameObject.AddComponent<PillarManager>();
                    // Pillar i starts 0.2 × i s after entry, so with 10 pillars the last one
                    // starts 1.8 s in.
                    pillarManager.delay = i * 0.2f;
                    pillarManager.active = true;
                }
            }
        }

        /// <summary>
        /// Pillars per ring in FirePillarWaves; 50 pillars are 7.2° apart.
        /// </summary>
        public static int pillarRingCount = 50;
        /// <summary>
        /// Sinks its object once delay has passed and hides it 4 s after sinking starts. Until
        /// delay passes it does nothing.
        /// </summary>
        public class PillarManager : MonoBehaviour
        {
            public float stopwatch;
            public float delay;
            public bool active;
            public void FixedUpdate()
            {
                if (!active) return;
                stopwatch += Time.fixedDeltaTime;
                if (stopwatch > 4f + delay)
                {
                    gameObject.SetActive(false);
                }
                else if (stopwatch > delay)
                {
                    Vector3 pos = gameObject.transform.position;
                    // Sink speed is 20 + 10t units per second, where t is the time since the
                    // delay. Over the 4 s that comes to about 20 × 4 + 10 × 4² ÷ 2 = 160 units.
                    pos.y -= (20f + (stopwatch - delay) * 10f) * Time.fixedDeltaTime;
                    gameObject.transform.position = pos;
                }
            }
        }

        /// <summary>
        /// While any body tracked by the fog is still valid, the fog's extra damage multiplier
        /// rises by 1 for each full second. When none is, the stopwatch and the multiplier reset to
        /// 0.
        /// </summary>
        private void OnPhase4Update(Action<Phase4> orig, Phase4 self)
        {
            orig(self);
            if (fogDamageController != null)
            {
                bool bodyFound = false;
                // A body counts only if the body, its transform and its health component all still
                // exist, so destroyed bodies left in the map do not keep the ramp going.
                foreach (KeyValuePair<CharacterBody, int> keyValuePair in fogDamageController.characterBodyToStacks)
                {
                    CharacterBody key = keyValuePair.Key;
                    if (key && key.transform && key.healthComponent)
                    {
                        bodyFound = true;
                    }
                }
                if (bodyFound)
                {
                    p4Stopwatch += self.GetDeltaTime();
                    // Subtracting 1 keeps the remainder: after 3.5 s the multiplier has risen by 3
                    // and 0.5 s carries over.
                    if (p4Stopwatch >= 1f)
                    {
                        p4Stopwatch -= 1f;
                        fogDamageController.UpdateExtraDamageMultiplier(fogDamageController.extraVoidFieldsDamageMultiplier + 1);
                    }
                }
                else
                {
                    p4Stopwatch = 0;
                    fogDamageController.UpdateExtraDamageMultiplier(0);
                }
            }
        }
        /// <summary>
        /// Tunes the fog prefab and both safe zone prefabs once during Initialize. CrippleFogDebuff
        /// must already exist.
        /// </summary>
        public void CreateFogPrefab()
        {
            FogDamageController fogDamage = fogPrefab.GetComponent<FogDamageController>();
            // The fog deals 5% of health per second in 0.25 s ticks (1.25% per tick), the rate
            // grows by 2.5% per second, and it applies a 0.5 s CrippleFogDebuff.
            fogDamage.healthFractionPerSecond = 0.05f;
            fogDamage.tickPeriodSeconds = 0.25f;
            fogDamage.healthFractionRampCoefficientPerSecond = 0.025f;
            fogDamage.tickDamageColorIndex = DamageColorIndex.Nearby;
            fogDamage.dangerBuffDef = Modules.Buffs.CrippleFogDebuff;
            fogDamage.dangerBuffDuration = 0.5f;

            // Logs each material name, then gives every renderer in the inner zone the arena wall
            // material.
            foreach (MeshRenderer mesh in zonePrefab.GetComponentsInChildren<MeshRenderer>())
            {
                Log.Message(mesh.material.name);
                mesh.material = zoneMat;
            }
            SphereZone safeZone = zonePrefab.GetComponent<SphereZone>();
            // Inner zone prefab radius 10 with a matching indicator scale; phase four sets the
            // instances to 145. indicatorSmoothTime 2 smooths changes of the indicator's size.
            safeZone.rangeIndicator.localScale = Vector3.one * 10;
            safeZone.radius = 10;
            safeZone.indicatorSmoothTime = 2;

            foreach (MeshRenderer mesh in outerZonePrefab.GetComponentsInChildren<MeshRenderer>())
            {
                mesh.material = outerZoneMat;
                // Assigning the material and then reading it back to set the colour tints that
                // renderer's material blue.
                mesh.material.color = new Color(0, 0, 1);
            }
            SphereZone outerSafeZone = outerZonePrefab.GetComponent<SphereZone>();
            outerSafeZone.rangeIndicator.localScale = Vector3.one * 300;
            outerSafeZone.radius = 300;
            outerSafeZone.indicatorSmoothTime = 2;
        }

        /// <summary>
        /// InstantiateClone makes separate copies, so edits to these leave the game's own fog and
        /// safe zone prefabs untouched.
        /// </summary>
        public static GameObject fogPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_arena.ArenaFogDamager_prefab).WaitForCompletion(), "BraleriaMithrixFogDamagePrefab");
        public static GameObject zonePrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC4.DreadFogSafeZone_prefab).WaitForCompletion(), "BraleriaMithrixFogSafeZonePrefab");
        public static GameObject outerZonePrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC4.DreadFogSafeZone_prefab).WaitForCompletion(), "BraleriaMithrixFogSafeZonePrefab2");
        public static Material zoneMat = Addressables.LoadAssetAsync<Material>(GameAssetPathsBetter.RoR2_Base_moon.matMoonArenaWall_mat).WaitForCompletion();
        public static Material outerZoneMat = Addressables.LoadAssetAsync<Material>(GameAssetPathsBetter.RoR2_Base_Brother_Karma.matLunarTornado_mat).WaitForCompletion();

        /// <summary>
        /// After the hooked death entry, destroys the fog and disables both safe zones' SphereZone
        /// components; the zone objects themselves remain.
        /// </summary>
        private void OnBossDeathEnter(Action<BossDeath> orig, BossDeath self)
        {
            orig(self);
            if (fogInstance)
            {
                UnityEngine.Object.Destroy(fogInstance);
                fogInstance = null;
            }
            if (safeZoneInstance)
            {
                safeZoneInstance.GetComponent<SphereZone>().enabled = false;
            }
            if (outerSafeZoneInstance)
            {
                outerSafeZoneInstance.GetComponent<SphereZone>().enabled = false;
            }

        }

        /// <summary>
        /// Inner and outer safe zone instances, created once in OnPhase4Enter. Only the inner one
        /// is registered with the fog.
        /// </summary>
        public GameObject safeZoneInstance;
        public GameObject outerSafeZoneInstance;
        /// <summary>
        /// At effective karma 8 or more, a newly added boss member shows the subtitle token
        /// registered in Initialize.
        /// </summary>
        private void OnMithrixSpawn(Action<BrotherEncounterPhaseBaseState, CharacterMaster> orig, BrotherEncounterPhaseBaseState self, CharacterMaster master)
        {
            orig(self, master);
            CharacterBody body = master.GetBody();
            if (body && BrotherKarmaUtils.IsBrother(body))
            {
                if (KarmaManager.instance.GetEffectiveKarma() >= 8)
                {
                    body.subtitleNameToken = "BRALERIA_MITHRIX_MAXKARMASUBTITLE";
                }
            }
        }

        /// <summary>
        /// Before the hooked entry runs, replaces the phase-two encounter's spawn list with one
        /// golem and two wisps at fixed points, resets the counter and subscribes
        /// OnPhase2MemberAdded to the squad.
        /// </summary>
        private void OnPhase2Enter(Action<Phase2> orig, Phase2 self)
        {
            ChildLocator childLocator = self.GetComponent<ChildLocator>();
            ScriptedCombatEncounter combatEncounter = childLocator.FindChild(self.phaseControllerChildString).gameObject.GetComponent<ScriptedCombatEncounter>();
            // Each spawn needs a Transform, so an instance of the empty prefab is placed at every
            // fixed point.
            GameObject golemPos = UnityEngine.Object.Instantiate<GameObject>(spawnPosPrefab, new Vector3(-88.5f, 491.9f, 0.8f), Quaternion.identity);
            ScriptedCombatEncounter.SpawnInfo golemSpawn = new ScriptedCombatEncounter.SpawnInfo
            {
                spawnCard = golemSpawnCard,
                explicitSpawnPosition = golemPos.transform
            };
            GameObject wisp1Pos = UnityEngine.Object.Instantiate<GameObject>(spawnPosPrefab, new Vector3(-128.3f, 527f, -31.8f), Quaternion.identity);
            ScriptedCombatEncounter.SpawnInfo wispSpawn = new ScriptedCombatEncounter.SpawnInfo
            {
                spawnCard = wispSpawnCard,
                explicitSpawnPosition = wisp1Pos.transform
            };
            GameObject wisp2Pos = UnityEngine.Object.Instantiate<GameObject>(spawnPosPrefab, new Vector3(-51.7f, 530.3f, 38.3f), Quaternion.identity);
            ScriptedCombatEncounter.SpawnInfo wispSpawn2 = new ScriptedCombatEncounter.SpawnInfo
            {
                spawnCard = wispSpawnCard,
                explicitSpawnPosition = wisp2Pos.transform
            };
            ScriptedCombatEncounter.SpawnInfo[]
            spawns = new ScriptedCombatEncounter.SpawnInfo[]
            {
                golemSpawn,
                wispSpawn,
                wispSpawn2
            };
            combatEncounter.spawns = spawns;
            spawnCounter = 0;
            // Subscribing before orig means members added during the hooked entry are seen too.
            combatEncounter.combatSquad.onMemberAddedServer += OnPhase2MemberAdded;
            orig(self);
        }
        private void OnPhase2Exit(Action<Phase2> orig, Phase2 self)
        {
            ChildLocator childLocator = self.GetComponent<ChildLocator>();
            ScriptedCombatEncounter combatEncounter = childLocator.FindChild(self.phaseControllerChildString).gameObject.GetComponent<ScriptedCombatEncounter>();
            combatEncounter.combatSquad.onMemberAddedServer -= OnPhase2MemberAdded;
            orig(self);
        }
        /// <summary>
        /// Buffs phase-two members by name and kills extras. A member that arrives after three have
        /// been counted is killed, as is any member that is neither golem nor wisp. Golems get
        /// items and a laser primary; wisps get items only at karma 7 or more.
        /// </summary>
        protected virtual void OnPhase2MemberAdded(CharacterMaster master)
        {
            // The counter is checked before this member's increment. The first three members
            // counted survive; a fourth golem or wisp is killed but is still counted and given
            // items.
            if (spawnCounter >= 3 && master != null && master.GetBody() && master.GetBody().healthComponent)
            {
                master.GetBody().healthComponent.Suicide();
            }

            if (master.name.Contains("LunarGolem"))
            {
                spawnCounter++;
                if (master.inventory)
                {
                    if (KarmaManager.instance && KarmaManager.instance.GetEffectiveKarma() >= 7)
                    {
                        // At karma 7 or more a golem gets attack speed together with
                        // AdaptiveArmor, the pair OnSkillRecharge looks for. Below karma 7 it gets
                        // more health and no faster recharge.
                        master.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 8);
                        master.inventory.GiveItemPermanent(RoR2Content.Items.BoostAttackSpeed, 5);
                        master.inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, 35);
                        master.inventory.GiveItemPermanent(DLC4Content.Items.BoostCharacterScale, 40);
                        master.inventory.GiveItemPermanent(RoR2Content.Items.AdaptiveArmor, 1);
                    }
                    else
                    {
                        master.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 20);
                        master.inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, 20);
                        master.inventory.GiveItemPermanent(DLC4Content.Items.BoostCharacterScale, 35);
                    }
                    master.inventory.SetEquipmentIndex(RoR2Content.Equipment.AffixLunar.equipmentIndex);
                }
                if (master.GetBody() && master.GetBody().skillLocator)
                {
                    Log.Message("Yippeeee");
                    // A Replacement-priority override puts laserSkill in the primary slot in place
                    // of the golem's default skill.
                    master.GetBody().skillLocator.primary.SetSkillOverride(master.gameObject, laserSkill, GenericSkill.SkillOverridePriority.Replacement);
                }
            }

            else if (master.name.Contains("LunarWisp"))
            {
                spawnCounter++;
                if (master.inventory && KarmaManager.instance && KarmaManager.instance.GetEffectiveKarma() >= 7)
                {
                    master.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 170);
                    master.inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, 50);
                    master.inventory.GiveItemPermanent(DLC4Content.Items.BoostCharacterScale, 10);
                    master.inventory.SetEquipmentIndex(DLC2Content.Equipment.EliteBeadEquipment.equipmentIndex);
                }
            }

            else if (master != null && master.GetBody() && master.GetBody().healthComponent)
            {
                // Members that match neither name are killed on arrival.
                master.GetBody().healthComponent.Suicide();
            }
        }

        /// <summary>
        /// Counts golems and wisps added in the current phase two; OnPhase2Enter resets it.
        /// </summary>
        public static int spawnCounter = 0;

        /// <summary>
        /// Empty handler: Phase3.OnSpawnedServer never runs.
        /// </summary>
        private void OnPhase3Spawned(Action<Phase3, GameObject> orig, Phase3 self, GameObject master)
        {
        }

        /// <summary>
        /// Replaces FistSlam.OnEnter and rewrites the static tunables on every entry. With
        /// FireWaveBuff the state lasts 6 s, otherwise 2 s. On the server, a buffed entry also
        /// spawns the fire wave effect and grants 3 s of ArmorBoost.
        /// </summary>
        public void OnFistSlamEnter(Action<FistSlam> orig, FistSlam self)
        {
            // These statics are shared by every FistSlam; a healthCostFraction of 0.02 sets the
            // self-damage used in OnFistSlamUpdate.
            FistSlam.baseDuration = 2f;
            FistSlam.waveProjectileCount = 10;
            FistSlam.healthCostFraction = 0.02f;
            FistSlam.damageCoefficient = 10f;
            FistSlam.waveProjectileDamageCoefficient = 5f;
            FistSlam.waveProjectileForce = 0.5f;
            FistSlam.forceMagnitude = 10f;

            Modules.Utils.OrigOnEnter(self);
            // The buff is checked here for duration and effects, and again on every tick in
            // OnFistSlamUpdate to choose the attack.
            bool hasFireWaveBuff = self.characterBody.HasBuff(Modules.Buffs.FireWaveBuff);
            self.modelAnimator = self.GetModelAnimator();
            self.modelTransform = self.GetModelTransform();
            self.duration = hasFireWaveBuff ? 6 : 2;

            Util.PlaySound(FistSlam.attackSoundString, self.gameObject);
            self.PlayCrossfade("FullBody Override", "FistSlam", "FistSlam.playbackRate", self.duration, 0.1f);
            if (self.characterDirection)
            {
                self.characterDirection.moveVector = self.characterDirection.forward;
            }
            if (self.modelTransform)
            {
                AimAnimator aimAnimator = self.modelTransform.GetComponent<AimAnimator>();
                if (aimAnimator)
                {
                    aimAnimator.enabled = true;
                }
            }

            if (hasFireWaveBuff && NetworkServer.active)
            {
                EffectData effectData = new EffectData
                {
                    origin = self.transform.position
                };
                EffectManager.SpawnEffect(Modules.Effects.fireWaveEffect, effectData, true);
                self.characterBody.AddTimedBuff(RoR2Content.Buffs.ArmorBoost, 3f);
            }

            Transform transform = self.FindModelChild("MuzzleRight");
            if (transform && FistSlam.chargeEffectPrefab)
            {
                self.chargeInstance = UnityEngine.Object.Instantiate<GameObject>(FistSlam.chargeEffectPrefab, transform.position, transform.rotation);
                self.chargeInstance.transform.parent = transform;
                ScaleParticleSystemDuration component = self.chargeInstance.GetComponent<ScaleParticleSystemDuration>();
                if (component)
                {
                    // Charge particles are scaled to duration ÷ 2.8: about 0.71 s for the 2 s slam
                    // and 2.14 s for the 6 s one.
                    component.newDuration = self.duration / 2.8f;
                }
            }
        }

        /// <summary>
        /// Replaces FistSlam.FixedUpdate. The attack fires once, on the first tick the animator's
        /// fist.hitBoxActive exceeds 0.5; hasAttacked then blocks repeats. The authority ends the
        /// state when its duration has passed.
        /// </summary>
        public void OnFistSlamUpdate(Action<FistSlam> orig, FistSlam self)
        {
            bool hasFireWaveBuff = self.characterBody.HasBuff(Modules.Buffs.FireWaveBuff);
            self.fixedAge += self.GetDeltaTime();

            if (self.modelAnimator && self.modelAnimator.GetFloat("fist.hitBoxActive") > 0.5f && !self.hasAttacked)
            {
                // On the authority, the buffed slam consumes the buff, starts two pillar rings on a
                // coroutine and fires 12 ring crystals 20 units out. This path has no blast and no
                // health cost, and other peers do nothing.
                if (hasFireWaveBuff && self.isAuthority)
                {
                    self.characterBody.RemoveBuff(Modules.Buffs.FireWaveBuff);
                    self.characterBody.StartCoroutine(FirePillarWaves(self));

                    int count = 12;
                    float arc = 360f / count;
                    Vector3 vector2 = Vector3.ProjectOnPlane(self.inputBank.aimDirection, Vector3.up);
                    Vector3 position = self.characterBody.footPosition;
                    for (int i = 0; i < count; i++)
                    {
                        Vector3 direction = Quaternion.AngleAxis(arc * i, Vector3.up) * vector2;
                        ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.fireRingCrystalPrefab, position + direction * 20f, Util.QuaternionSafeLookRotation(direction), self.gameObject, self.characterBody.damage * FistSlam.crystalDamageCoefficient, FistSlam.crystalForce, Util.CheckRoll(self.characterBody.crit, self.characterBody.master), DamageColorIndex.Default, null, -1f);
                    }
                    // Gives back one stock of the secondary skill.
                    self.skillLocator.secondary.AddOneStock();
                }
                else if (!hasFireWaveBuff)
                {
                    if (self.chargeInstance)
                    {
                        EntityState.Destroy(self.chargeInstance);
                    }

                    EffectManager.SimpleMuzzleFlash(FistSlam.slamImpactEffect, self.gameObject, FistSlam.muzzleString, false);
                    // Self-damage of 2% of current combined health, applied only on the server and
                    // below the karma threshold. NonLethal keeps it from killing and BypassArmor
                    // ignores armor; for example, 20000 combined health costs 400.
                    if (NetworkServer.active && KarmaManager.instance.GetEffectiveKarma() < FistSlam.requiredKarmaForNoSelfDamage && self.healthComponent)
                    {
                        DamageInfo damageInfo = new DamageInfo();
                        damageInfo.damage = self.healthComponent.combinedHealth * FistSlam.healthCostFraction;
                        damageInfo.position = self.characterBody.corePosition;
                        damageInfo.force = Vector3.zero;
                        damageInfo.damageColorIndex = DamageColorIndex.Default;
                        damageInfo.crit = false;
                        damageInfo.attacker = null;
                        damageInfo.inflictor = null;
                        damageInfo.damageType = DamageType.NonLethal | DamageType.BypassArmor;
                        damageInfo.procCoefficient = 0f;
                        damageInfo.procChainMask = default(ProcChainMask);
                        self.healthComponent.TakeDamage(damageInfo);
                    }

                    if (self.isAuthority)
                    {
                        if (self.modelTransform)
                        {
                            Transform transform = self.FindModelChild(FistSlam.muzzleString);
                            if (transform)
                            {
                                self.attack = new BlastAttack();
                                self.attack.attacker = self.gameObject;
                                self.attack.inflictor = self.gameObject;
                                self.attack.teamIndex = TeamComponent.GetObjectTeam(self.gameObject);
                                self.attack.baseDamage = self.damageStat * FistSlam.damageCoefficient;
                                self.attack.baseForce = FistSlam.forceMagnitude;
                                self.attack.position = transform.position;
                                self.attack.radius = FistSlam.radius;
                                self.attack.bonusForce = new Vector3(0f, FistSlam.upwardForce, 0f);
                                self.attack.Fire();
                            }
                        }

                        // At the crawler karma threshold the slam fires the mixed crystal ring,
                        // otherwise 10 plain waves. A full shockwave ring follows in both cases.
                        if (KarmaManager.instance.GetEffectiveKarma() >= FistSlam.requiredKarmaForCrawlers)
                        {
                            FireFistCrystalWavesAuthority(self);
                        }
                        else
                        {
                            FireFistWavesAuthority(self);
                        }
                        FireFistShockwaveAuthority(self);
                    }
                }

                // Set whether or not the authority branch ran, so other peers also stop checking
                // the hitbox.
                self.hasAttacked = true;
            }

            if (self.fixedAge >= self.duration && self.isAuthority)
            {
                self.outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Ten plain fist waves at 36° steps from the feet, starting along the aim direction
        /// flattened onto the ground.
        /// </summary>
        private void FireFistWavesAuthority(FistSlam self)
        {
            int count = 10;
            float arc = 360f / count;
            Vector3 vector2 = Vector3.ProjectOnPlane(self.inputBank.aimDirection, Vector3.up);
            Vector3 position = self.characterBody.footPosition;
            for (int i = 0; i < count; i++)
            {
                Vector3 direction = Quaternion.AngleAxis(arc * i, Vector3.up) * vector2;
                ProjectileManager.instance.FireProjectileWithoutDamageType(FistSlam.waveProjectilePrefab, position, Util.QuaternionSafeLookRotation(direction), self.gameObject, self.characterBody.damage * FistSlam.waveProjectileDamageCoefficient, FistSlam.waveProjectileForce, Util.CheckRoll(self.characterBody.crit, self.characterBody.master), default(DamageColorIndex), null, -1f);
            }
        }
        /// <summary>
        /// Shifts which wave directions become crystal waves from one slam to the next. Reset to 0
        /// in OnPhase4Enter and wrapped back to 0 after 3.
        /// </summary>
        public static int waveCounter = 0;
        /// <summary>
        /// Twelve waves at 30° steps, with every third one a crystal wave; waveCounter shifts which
        /// one is first.
        /// </summary>
        private void FireFistCrystalWavesAuthority(FistSlam self)
        {
            if (waveCounter >= 3) waveCounter = 0;

            int count = 12;
            float arc = 360f / count;
            Vector3 vector2 = Vector3.ProjectOnPlane(self.inputBank.aimDirection, Vector3.up);
            Vector3 position = self.characterBody.footPosition;

            // Trace: with waveCounter 0, waves 2, 5, 8 and 11 are crystals; with 1, waves 1, 4, 7
            // and 10; with 2, waves 0, 3, 6 and 9. Three slams in a row therefore cover every
            // direction once.
            int crystalCount = waveCounter;
            for (int i = 0; i < count; i++)
            {
                crystalCount++;
                GameObject prefab = FistSlam.waveProjectilePrefab;
                if (crystalCount >= 3)
                {
                    crystalCount = 0;
                    prefab = Modules.Projectiles.fistCrystalWavePrefab;
                }

                Vector3 direction = Quaternion.AngleAxis(arc * i, Vector3.up) * vector2;
                ProjectileManager.instance.FireProjectileWithoutDamageType(
                    prefab,
                    position, Util.QuaternionSafeLookRotation(direction),
                    self.gameObject, self.characterBody.damage * FistSlam.waveProjectileDamageCoefficient, FistSlam.waveProjectileForce,
                    Util.CheckRoll(self.characterBody.crit, self.characterBody.master), default(DamageColorIndex), null, -1f);
            }
            waveCounter++;
        }

        /// <summary>
        /// A full ring of sky-leap wave projectiles from the fist muzzle, or from the feet if the
        /// muzzle is missing, at 2.5 × damage and force 0.5, with no damage type override.
        /// </summary>
        private void FireFistShockwaveAuthority(FistSlam self)
        {
            int waveProjectileCount = ExitSkyLeap.waveProjectileCount;
            Transform transform = self.FindModelChild(FistSlam.muzzleString);
            float angle = 360f / waveProjectileCount;
            Vector3 vector = Vector3.ProjectOnPlane(self.characterDirection.forward, Vector3.up);
            Vector3 position = self.characterBody.footPosition;
            if (transform)
            {
                position = transform.position;
            }

            for (int i = 0; i < waveProjectileCount; i++)
            {
                Vector3 direction = Quaternion.AngleAxis(angle * i, Vector3.up) * vector;
                ProjectileManager.instance.FireProjectile(ExitSkyLeap.waveProjectilePrefab, position, Util.QuaternionSafeLookRotation(direction), self.gameObject, self.characterBody.damage * 2.5f, 0.5f, Util.CheckRoll(self.characterBody.crit, self.characterBody.master), default(DamageColorIndex), null, -1f, null);
            }
        }
        /// <summary>
        /// Replaces LunarWispAttack.OnEnter with a single FireWaveBuff grant; nothing is fired.
        /// </summary>
        public void OnFireRingSkillEnter(Action<LunarWispAttack> orig, LunarWispAttack self)
        {
            self.characterBody.AddBuff(Modules.Buffs.FireWaveBuff);
        }

        /// <summary>
        /// The authority leaves the state on its first update, so the skill amounts to the buff
        /// grant.
        /// </summary>
        public void OnFireRingSkillUpdate(Action<LunarWispAttack> orig, LunarWispAttack self)
        {
            if (self.isAuthority)
                self.outer.SetNextStateToMain();
        }

        /// <summary>
        /// Two rings of pillarRingCount pillars. The second fires 0.6 s later, turned by half a
        /// step so its pillars fill the gaps: with 50 pillars the step is 7.2° and the second ring
        /// is offset 3.6°.
        /// </summary>
        public IEnumerator FirePillarWaves(FistSlam self)
        {
            float arc = 360f / pillarRingCount;
            float randomOffset = UnityEngine.Random.Range(0, arc);
            FirePillarRingAuthority(self, 0, randomOffset);
            yield return new WaitForSeconds(0.6f);
            FirePillarRingAuthority(self, 1, randomOffset);
        }

        /// <summary>
        /// Authority only: 14 × damage with a speed override of 50. Directions use the aim at
        /// firing time, so the second ring follows any turn made in between.
        /// </summary>
        public void FirePillarRingAuthority(FistSlam self, int waveCount, float randomOffset)
        {
            if (self.isAuthority)
            {
                float arc = 360f / pillarRingCount;
                Vector3 vector2 = Vector3.ProjectOnPlane(self.inputBank.aimDirection, Vector3.up);
                Vector3 position = self.characterBody.footPosition;
                float offset = randomOffset + waveCount * (arc / 2);
                for (int i = 0; i < pillarRingCount; i++)
                {
                    Vector3 direction = Quaternion.AngleAxis(arc * i + offset, Vector3.up) * vector2;
                    ProjectileManager.instance.FireProjectileWithoutDamageType(Modules.Projectiles.flamePillarMovingPrefab, position,
                        Util.QuaternionSafeLookRotation(direction), self.gameObject, self.characterBody.damage * 14.0f, 0.0f,
                        Util.CheckRoll(self.characterBody.crit, self.characterBody.master), default, null, 50.0f);
                }
            }
        }

        /// <summary>
        /// Replaces the mortar storm entry. It resets the fired count and aim ray, plays the
        /// animation and, on the authority, the warning sound, finds the muzzle, sends gravity orbs
        /// to living players and shuffles the three burst offsets.
        /// </summary>
        public void OnMortarEnter(Action<LunarExploderMortarStorm> orig, LunarExploderMortarStorm self)
        {
            Modules.Utils.OrigOnEnter(self);
            self.projectilesFired = 0;
            self.initialRay = self.GetAimRay();
            self.PlayCrossfade("Gesture, Override", LunarExploderMortarStorm.AnimationHash, LunarExploderMortarStorm.PlaybackHash, self.animationLength, 0.1f);
            if (self.isAuthority)
            {
                Util.PlaySound(self.warningSound, self.outer.gameObject);
            }

            // The core transform is the fallback muzzle; when the model has a child locator, its
            // named muzzle child is used instead.
            self.muzzleTransform = self.characterBody.coreTransform;
            ChildLocator modelLocator = self.GetModelChildLocator();
            if (modelLocator)
            {
                self.muzzleTransform = modelLocator.FindChild(LunarExploderMortarStorm.projectileMuzzle);
            }

            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                if (player != null)
                {
                    CharacterBody body = player.master.GetBody();
                    if (body != null && body.healthComponent && body.healthComponent.alive)
                    {
                        GravityManager gravityManager = body.gameObject.GetComponent<GravityManager>();
                        if (gravityManager == null)
                        {
                            gravityManager = body.gameObject.AddComponent<GravityManager>();
                        }
                        gravityManager.body = body;
                        gravityManager.attackerBody = self.characterBody;

                        GravityOrb gravityOrb = new GravityOrb();
                        gravityOrb.origin = self.muzzleTransform.position;
                        gravityOrb.target = body.mainHurtBox;
                        gravityOrb.targetBody = body;
                        gravityOrb.attackerBody = self.characterBody;
                        OrbManager.instance.AddOrb(gravityOrb);
                    }
                }
            }

            Util.ShuffleArray(pizzaLocations);
        }

        /// <summary>
        /// Replaces FixedUpdate: one burst every 0.75 s, up to three, then the state ends at 2.75
        /// s. Bursts come at 0.75, 1.5 and 2.25 s.
        /// </summary>
        public void OnMortarUpdate(Action<LunarExploderMortarStorm> orig, LunarExploderMortarStorm self)
        {
            self.fixedAge += self.GetDeltaTime();
            self.firingStopwatch += self.GetDeltaTime();

            if (self.firingStopwatch >= 0.75f && self.projectilesFired < 3)
            {
                // Subtracting instead of resetting keeps the interval steady when a tick
                // overshoots.
                self.firingStopwatch -= 0.75f;
                MortarFireWave(self);
            }
            if (self.fixedAge >= 2.75 && self.isAuthority)
            {
                self.outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Burst offsets from the target, shuffled on each cast so every burst uses a different one
        /// in random order.
        /// </summary>
        public static Vector3[] pizzaLocations = new Vector3[]
        {
            new Vector3(10.0f, 0.0f, 30.0f),
            new Vector3(20.0f, 0.0f, -20.0f),
            new Vector3(-30f, 0.0f, -10.0f),
        };

        /// <summary>
        /// Authority only. It targets the current enemy of the BaseAI on the body's master,
        /// otherwise the first player. The burst is centred on the target plus the next offset,
        /// dropped onto the ground below.
        /// </summary>
        public void MortarFireWave(LunarExploderMortarStorm self)
        {
            if (self.isAuthority)
            {
                CharacterBody body = null;

                BaseAI ai = self.characterBody.master.GetComponent<BaseAI>();
                if (ai != null && ai.currentEnemy != null)
                {
                    body = ai.currentEnemy.characterBody;
                }

                if (body == null && PlayerCharacterMasterController.instances.Count > 0)
                {
                    body = PlayerCharacterMasterController.instances[0].master.GetBody();
                }

                if (body != null)
                {
                    float randomValue = UnityEngine.Random.Range(-180, 180);
                    Vector3 projectilePosition = pizzaLocations[self.projectilesFired];
                    self.projectilesFired++;
                    projectilePosition += body.transform.position;
                    RaycastHit raycastHit = default(RaycastHit);
                    // The ray starts 10 units above the offset point and reaches 150 down; without
                    // a hit the burst stays at the unsnapped point.
                    Ray ray = new Ray(projectilePosition + (Vector3.up * 10f), Vector3.down);
                    float maxDistance = 150f;
                    if (Physics.Raycast(ray, out raycastHit, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        projectilePosition = raycastHit.point;

                    }

                    // Picks the left or right pattern at even odds and forces it to 6 projectiles
                    // 60° apart. The write goes into the shared pattern asset and stays until
                    // OnUltFireWave overwrites it.
                    BrotherUltPattern pattern = UltChannelState.patternLeft;
                    if (UnityEngine.Random.value <= 0.5f) pattern = UltChannelState.patternRight;
                    pattern.projectileData[0].projectileCount = 6;
                    pattern.projectileData[0].angleOffset = 60;
                    BrotherUltUtils.EvaluatePattern(pattern, new BrotherUltUtils.BrotherUltContext
                    {
                        owner = self.outer.gameObject,
                        useOriginOverride = true,
                        originOverride = projectilePosition
                    });
                }
            }
        }
        /// <summary>
        /// Default ult pattern, loaded with Main's statics so Initialize can set all its entries to
        /// 4 projectiles at 90°.
        /// </summary>
        private static BrotherUltPattern staticPattern = Addressables.LoadAssetAsync<BrotherUltPattern>(GameAssetPathsBetter.RoR2_Base_Brother.Ult_default_asset).WaitForCompletion();

        /// <summary>
        /// Replaces GiftItem.SendItemServer and never calls orig, so no item is sent. On the server
        /// it sends gravity orbs from the boss to every living player, with a travel time of at
        /// least 1 s.
        /// </summary>
        public void OnGiftItem(Action<GiftItem> orig, GiftItem self)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                if (player != null)
                {
                    CharacterBody body = player.master.GetBody();
                    if (body != null && body.healthComponent && body.healthComponent.alive)
                    {
                        GravityManager gravityManager = body.gameObject.GetComponent<GravityManager>();
                        if (gravityManager == null)
                        {
                            gravityManager = body.gameObject.AddComponent<GravityManager>();
                        }
                        gravityManager.body = body;
                        gravityManager.attackerBody = self.characterBody;

                        GravityOrb gravityOrb = new GravityOrb();
                        gravityOrb.origin = self.characterBody.corePosition;
                        gravityOrb.duration = 1f;
                        gravityOrb.target = body.mainHurtBox;
                        gravityOrb.targetBody = body;
                        gravityOrb.attackerBody = self.characterBody;
                        OrbManager.instance.AddOrb(gravityOrb);
                    }
                }
            }
        }

        // ----------- P2: Golem Lasers -----------

        public void OnGolemDestroyEnter(Action<EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy> orig, EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy self)
        {
            // In phase two the golem's Destroy state runs only the base entry and its update
            // returns to main, so the hooked behaviour is skipped there; other phases run it
            // normally.
            if (PhaseCounter.instance && PhaseCounter.instance.phase == 2)
            {
                Modules.Utils.OrigOnEnter(self);
            }
            else
            {
                orig(self);
            }
        }

        public void OnGolemDestroyUpdate(Action<EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy> orig, EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy self)
        {
            if (PhaseCounter.instance && PhaseCounter.instance.phase == 2 && self.isAuthority)
            {
                self.outer.SetNextStateToMain();
            }
            else
            {
                orig(self);
            }
        }

        /// <summary>
        /// After the hooked charge entry, shortens the barrage timings, removes the charge effect
        /// and sets up four aim lines. Each line is a reused or newly created laser effect parented
        /// to a muzzle; slot i matches FireBarrage's refireIndex (top left, top right, bottom left,
        /// bottom right).
        /// </summary>
        public void OnGolemChargeEnter(Action<ChargeBarrage> orig, ChargeBarrage self)
        {
            orig(self);
            // These statics are shared by every golem's barrage.
            FireBarrage.aimTime = 1f;
            FireBarrage.baseDuration = 0.3f;
            FireBarrage.baseAimDelay = 0.2f;
            self.DestroyEffect();

            // The manager stays on the body, so effects and a locked target carry over between
            // casts.
            GolemLaserManager laserManager = self.characterBody.gameObject.GetComponent<GolemLaserManager>();
            if (laserManager == null)
            {
                laserManager = self.characterBody.gameObject.AddComponent<GolemLaserManager>();
            }
            laserManager.flashTimer = 1.5f;
            laserManager.laserOn = true;

            Transform modelTransform = self.GetModelTransform();
            if (modelTransform)
            {
                ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    // The order must match the muzzle chosen for each refireIndex in
                    // OnGolemBarrageFire.
                    List<Transform> muzzles = new List<Transform>();
                    muzzles.Add(childLocator.FindChild("MuzzleLT"));
                    muzzles.Add(childLocator.FindChild("MuzzleRT"));
                    muzzles.Add(childLocator.FindChild("MuzzleLB"));
                    muzzles.Add(childLocator.FindChild("MuzzleRB"));
                    for (int i = 0; i < muzzles.Count; i++)
                    {
                        if (muzzles[i])
                        {
                            // A missing muzzle leaves that slot without an effect, and the later
                            // loops skip any slot whose effect or LineRenderer is missing.
                            if (laserManager.laserEffects[i] == null) laserManager.laserEffects[i] = UnityEngine.Object.Instantiate<GameObject>(Modules.Effects.golemLaserEffect, muzzles[i].position, muzzles[i].rotation);
                            laserManager.laserEffects[i].transform.parent = muzzles[i];
                            laserManager.laserEffects[i].SetActive(true);
                            laserManager.laserLines[i] = laserManager.laserEffects[i].GetComponent<LineRenderer>();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces ChargeBarrage.UpdateTarget. The first AI target seen is locked into the
        /// manager; every line is then aimed at it, cut short at the first world or precise entity
        /// hit, and widened as the charge goes on.
        /// </summary>
        public void OnGolemChargeTarget(Action<ChargeBarrage> orig, ChargeBarrage self)
        {
            GolemLaserManager laserManager = self.characterBody.gameObject.GetComponent<GolemLaserManager>();
            if (laserManager != null)
            {
                Vector3 targetPoint = Vector3.zero;
                BaseAI ai = self.characterBody.master.GetComponent<BaseAI>();
                if (ai != null && ai.currentEnemy != null && laserManager.targetBody == null)
                {
                    laserManager.targetBody = ai.currentEnemy.characterBody;
                }
                if (laserManager.targetBody != null)
                {
                    Vector3 direction = laserManager.targetBody.corePosition - self.GetAimRay().origin;
                    targetPoint = laserManager.targetBody.corePosition;
                    self.characterDirection.forward = direction;
                    self.inputBank.aimDirection = direction;
                }

                // Width grows from 0.1 to 0.2 of ChargeLaser.laserMaxWidth as age goes from 0 to
                // duration; halfway it is 0.15.
                float width = self.age / self.duration * 0.1f + 0.1f;
                width *= EntityStates.GolemMonster.ChargeLaser.laserMaxWidth;
                for (int i = 0; i < 4; i++)
                {
                    if (laserManager.laserEffects[i] && laserManager.laserLines[i])
                    {
                        float maxDistance = 1000f;
                        // Vector3.zero stands for no target, in which case the line keeps its last
                        // stored point. With a target, the stored point follows the target's core.
                        Vector3 endPoint = targetPoint == Vector3.zero ? laserManager.laserPoints[i] : targetPoint;
                        Vector3 origin = laserManager.laserEffects[i].transform.parent.position;
                        laserManager.laserDirections[i] = (endPoint - origin).normalized;
                        Ray ray = new Ray(origin, laserManager.laserDirections[i]);
                        RaycastHit raycastHit;
                        // The raycast shortens the drawn line to the first world or precise-entity
                        // hit within 1000 units; the stored direction and point still aim at the
                        // target.
                        if (Physics.Raycast(ray, out raycastHit, maxDistance, (int)LayerIndex.world.mask | (int)LayerIndex.entityPrecise.mask))
                        {
                            endPoint = raycastHit.point;
                        }
                        laserManager.laserLines[i].SetPosition(0, origin);
                        laserManager.laserLines[i].SetPosition(1, endPoint);
                        laserManager.laserPoints[i] = targetPoint == Vector3.zero ? laserManager.laserPoints[i] : targetPoint;
                        laserManager.laserLines[i].startWidth = width;
                        laserManager.laserLines[i].endWidth = width;
                    }
                }
            }
        }

        /// <summary>
        /// Four shots: refireIndex 0 to 3 fire, and an index of 4 or more moves to the Destroy
        /// state instead of running the hooked entry. Each shot that fires aims along the stored
        /// line direction for its index.
        /// </summary>
        public void OnGolemBarrageEnter(Action<FireBarrage> orig, FireBarrage self)
        {
            // Static refire count, set to 3.
            FireBarrage.refireCount = 3;
            Log.Message(self.refireIndex);
            if (self.refireIndex >= 4)
            {
                self.outer.SetNextState(new EntityStates.BrotherMonster.Weapon.LunarGolem.Destroy());
            }
            else
            {
                orig(self);
                GolemLaserManager laserManager = self.characterBody.gameObject.GetComponent<GolemLaserManager>();
                if (laserManager != null)
                {
                    // laserDirections has four entries, one for each index that reaches this
                    // point.
                    self.initialAimRay.direction = laserManager.laserDirections[self.refireIndex];
                }
            }
        }

        /// <summary>
        /// Updates the four lines on every tick before the hooked update runs. The line for the
        /// shot being fired stops tracking and widens toward its stored point; the others keep
        /// following the target. A state that moved to Destroy on entry skips the hooked update,
        /// which would otherwise replace Destroy with main.
        /// </summary>
        public void OnGolemBarrageUpdate(Action<FireBarrage> orig, FireBarrage self)
        {
            GolemLaserManager laserManager = self.characterBody.gameObject.GetComponent<GolemLaserManager>();
            if (laserManager != null)
            {
                Vector3 targetPoint = Vector3.zero;
                BaseAI ai = self.characterBody.master.GetComponent<BaseAI>();
                if (ai != null && ai.currentEnemy != null && laserManager.targetBody == null)
                {
                    laserManager.targetBody = ai.currentEnemy.characterBody;
                }
                if (laserManager.targetBody != null)
                {
                    Vector3 direction = laserManager.targetBody.corePosition - self.GetAimRay().origin;
                    targetPoint = laserManager.targetBody.corePosition;
                    self.characterDirection.forward = direction;
                    self.inputBank.aimDirection = direction;
                }

                for (int i = 0; i < 4; i++)
                {
                    bool firing = self.refireIndex == i;
                    if (laserManager.laserEffects[i] && laserManager.laserLines[i])
                    {
                        float maxDistance = 1000f;
                        if (firing)
                        {
                            // Width goes from 0.2 to 1.7 of the maximum as fixedAge reaches
                            // aimDelay.
                            float width = self.fixedAge / self.aimDelay * 1.5f + 0.2f;
                            width *= EntityStates.GolemMonster.ChargeLaser.laserMaxWidth;
                            // The end point stays at the stored point, so the shot goes where the
                            // line pointed when it stopped tracking.
                            Vector3 endPoint = laserManager.laserPoints[i];
                            Vector3 origin = laserManager.laserEffects[i].transform.parent.position;
                            laserManager.laserDirections[i] = (endPoint - origin).normalized;
                            Ray ray = new Ray(origin, laserManager.laserDirections[i]);
                            RaycastHit raycastHit;
                            if (Physics.Raycast(ray, out raycastHit, maxDistance, (int)LayerIndex.world.mask | (int)LayerIndex.entityPrecise.mask))
                            {
                                endPoint = raycastHit.point;
                            }
                            laserManager.laserLines[i].SetPosition(0, origin);
                            laserManager.laserLines[i].SetPosition(1, endPoint);
                            laserManager.laserLines[i].startWidth = width;
                            laserManager.laserLines[i].endWidth = width;
                        }
                        else
                        {
                            Vector3 endPoint = targetPoint == Vector3.zero ? laserManager.laserPoints[i] : targetPoint;
                            Vector3 origin = laserManager.laserEffects[i].transform.parent.position;
                            laserManager.laserDirections[i] = (endPoint - origin).normalized;
                            Ray ray = new Ray(origin, laserManager.laserDirections[i]);
                            RaycastHit raycastHit;
                            if (Physics.Raycast(ray, out raycastHit, maxDistance, (int)LayerIndex.world.mask | (int)LayerIndex.entityPrecise.mask))
                            {
                                endPoint = raycastHit.point;
                            }
                            laserManager.laserLines[i].SetPosition(0, origin);
                            laserManager.laserLines[i].SetPosition(1, endPoint);
                            laserManager.laserPoints[i] = targetPoint == Vector3.zero ? laserManager.laserPoints[i] : targetPoint;
                        }
                    }
                }
            }
            if (self.refireIndex < 4) orig(self);
        }

        /// <summary>
        /// Replaces Fire. It computes a lead ray from the initial and current aim, plays the dust
        /// flash on the first shot, picks the muzzle and animation for the current index and calls
        /// FireSingle. OnGolemBarrageFireSingle takes its aim from the stored laser point, not from
        /// the aimDirection it is passed.
        /// </summary>
        public void OnGolemBarrageFire(Action<FireBarrage> orig, FireBarrage self)
        {
            Ray aimRay = self.GetAimRay();
            Quaternion initialRotation = Quaternion.LookRotation(self.initialAimRay.direction);
            Quaternion currentRotation = Quaternion.LookRotation(aimRay.direction);
            // The lead time maps refireIndex from 0..refireCount−1 onto the lead-time range and
            // divides by aimDelay. With refireCount 3, index 1 falls halfway between minLeadTime
            // and maxLeadTime.
            float leadTime = Util.Remap(Util.Remap(self.refireIndex, 0f, FireBarrage.refireCount - 1, 0f, 1f), 0f, 1f, FireBarrage.minLeadTime, FireBarrage.maxLeadTime) / self.aimDelay;
            Quaternion rotation = Quaternion.SlerpUnclamped(initialRotation, currentRotation, 1f + leadTime);
            Ray ray = new Ray(aimRay.origin, rotation * Vector3.forward);
            if (self.refireIndex == 0 && FireBarrage.dustEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(FireBarrage.dustEffectPrefab, self.gameObject, "Root", true);
            }

            string muzzleName = "";
            bool flipProjectile = false;
            // Odd indexes fire from the right muzzles and flip the projectile. Indexes outside 0
            // to 3 leave muzzleName empty, and nothing fires.
            switch (self.refireIndex)
            {
                case 0:
                    muzzleName = FireBarrage.leftMuzzleTop;
                    self.PlayAnimation("Gesture, Left Additive", FireBarrage.FireLeftShotStateHash);
                    break;
                case 1:
                    muzzleName = FireBarrage.rightMuzzleTop;
                    self.PlayAnimation("Gesture, Right Additive", FireBarrage.FireRightShotStateHash);
                    flipProjectile = true;
                    break;
                case 2:
                    muzzleName = FireBarrage.leftMuzzleBot;
                    self.PlayAnimation("Gesture, Left Additive", FireBarrage.FireLeftShotStateHash);
                    break;
                case 3:
                    muzzleName = FireBarrage.rightMuzzleBot;
                    self.PlayAnimation("Gesture, Right Additive", FireBarrage.FireRightShotStateHash);
                    flipProjectile = true;
                    break;
            }
            if (muzzleName != "")
            {
                self.FireSingle(muzzleName, ray.direction, flipProjectile);
            }
        }

        /// <summary>
        /// Replaces FireSingle. It hides this index's laser and flashes the muzzle; on the
        /// authority it fires an instant blast where a ray from the line's start toward the stored
        /// point hits. The blast has no falloff and uses 20% of the base force plus the full force
        /// along the ray.
        /// </summary>
        public void OnGolemBarrageFireSingle(Action<FireBarrage, string, Vector3, bool> orig, FireBarrage self, string muzzleName, Vector3 aimDirection, bool flipProjectile)
        {
            GolemLaserManager laserManager = self.characterBody.gameObject.GetComponent<GolemLaserManager>();
            if (laserManager != null)
            {
                if (laserManager.laserEffects[self.refireIndex]) laserManager.laserEffects[self.refireIndex].SetActive(false);
                ChildLocator childLocator = self.GetModelChildLocator();
                if (childLocator)
                {
                    Transform muzzleTransform = childLocator.FindChild(muzzleName);
                    if (muzzleTransform)
                    {
                        if (FireBarrage.effectPrefab)
                        {
                            EffectManager.SimpleMuzzleFlash(FireBarrage.effectPrefab, self.gameObject, muzzleName, false);
                        }
                        if (self.isAuthority)
                        {
                            float maxDistance = 1000f;
                            // The origin is the drawn line's start, moved 1 unit and then 1.5 more
                            // along the direction, so the ray starts 2.5 units ahead of it. A miss
                            // puts the blast 1000 units away.
                            Vector3 origin = laserManager.laserLines[self.refireIndex].GetPosition(0);
                            Vector3 direction = (laserManager.laserPoints[self.refireIndex] - origin).normalized;
                            origin += direction;
                            Ray ray = new Ray(origin, direction);
                            ray.origin += ray.direction * 1.5f;
                            Vector3 hitPoint = ray.origin + ray.direction * maxDistance;
                            RaycastHit raycastHit;
                            if (Physics.Raycast(ray, out raycastHit, maxDistance, LayerIndex.CommonMasks.laser))
                            {
                                hitPoint = raycastHit.point;
                            }
                            new BlastAttack
                            {
                                attacker = self.gameObject,
                                inflictor = self.gameObject,
                                teamIndex = TeamComponent.GetObjectTeam(self.gameObject),
                                baseDamage = self.damageStat * FireBarrage.damageCoefficient,
                                baseForce = FireBarrage.force * 0.2f,
                                position = hitPoint,
                                radius = FireBarrage.blastRadius,
                                falloffModel = BlastAttack.FalloffModel.None,
                                bonusForce = FireBarrage.force * ray.direction
                            }.Fire();
                            ChildLocator modelChildLocator = self.GetModelChildLocator();
                            if (modelChildLocator)
                            {
                                int childIndex = modelChildLocator.FindChildIndex(muzzleName);
                                // The tracer and hit effects spawn only if a tracer prefab exists,
                                // and both use the same EffectData.
                                if (FireBarrage.tracerEffectPrefab)
                                {
                                    EffectData effectData = new EffectData
                                    {
                                        origin = hitPoint,
                                        start = ray.origin
                                    };
                                    effectData.SetChildLocatorTransformReference(self.gameObject, childIndex);
                                    EffectManager.SpawnEffect(FireBarrage.tracerEffectPrefab, effectData, true);
                                    EffectManager.SpawnEffect(FireBarrage.hitEffectPrefab, effectData, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        // ----------- Fog and Gravity Visuals -----------

        public void IL_UpdateVisualEffect(ILContext il)
        {
            // Each patch ORs an extra buff check into an existing HasBuff result in
            // UpdateAllTemporaryVisualEffects. CrippleFogDebuff also shows the Cripple and
            // VoidFogStrong effects, and GravityDebuff shows the TransferDebuffOnHit effect.
            ILCursor ilcursor = new ILCursor(il);
            if (ilcursor.TryGotoNext(MoveType.After,
                     x => x.MatchLdsfld(typeof(RoR2Content.Buffs), "Cripple"),
                     x => x.MatchCall(typeof(CharacterBody), "HasBuff")
                    )
                )
            {
                ilcursor.Emit(OpCodes.Ldarg_0);
                ilcursor.EmitDelegate<Func<CharacterBody, bool>>(delegate (CharacterBody self)
                {
                    return self.HasBuff(Modules.Buffs.CrippleFogDebuff);
                });
                // Or combines the original bool with the delegate's result, and the following code
                // uses the combined value.
                ilcursor.Emit(OpCodes.Or);
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1 failed!");
            }

            if (ilcursor.TryGotoNext(MoveType.After,
                     x => x.MatchLdsfld(typeof(RoR2Content.Buffs), "VoidFogStrong"),
                     x => x.MatchCall(typeof(CharacterBody), "HasBuff")
                    )
                )
            {
                ilcursor.Emit(OpCodes.Ldarg_0);
                ilcursor.EmitDelegate<Func<CharacterBody, bool>>(delegate (CharacterBody self)
                {
                    return self.HasBuff(Modules.Buffs.CrippleFogDebuff);
                });
                ilcursor.Emit(OpCodes.Or);
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 2 failed!");
            }

            if (ilcursor.TryGotoNext(MoveType.After,
                     x => x.MatchLdsfld(typeof(DLC3Content.Buffs), "TransferDebuffOnHit"),
                     x => x.MatchCall(typeof(CharacterBody), "HasBuff")
                    )
                )
            {
                ilcursor.Emit(OpCodes.Ldarg_0);
                ilcursor.EmitDelegate<Func<CharacterBody, bool>>(delegate (CharacterBody self)
                {
                    return self.HasBuff(Modules.Buffs.GravityDebuff);
                });
                ilcursor.Emit(OpCodes.Or);
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 3 failed!");
            }
        }

        /// <summary>
        /// While CrippleFogDebuff is present, installs a ScreenCrippleFog calculator once and does
        /// not call orig. Once the debuff is gone, it clears the calculator only if it is a
        /// ScreenCrippleFog, leaving any other calculator in place, and then runs orig.
        /// </summary>
        private void OnHandleScreen(Action<CharacterBody> orig, CharacterBody self)
        {
            if (self.HasBuff(Modules.Buffs.CrippleFogDebuff))
            {
                if (!(self.healthComponent.screenDamageCalculator is ScreenCrippleFog))
                {
                    ScreenCrippleFog screenCrippleFog = new ScreenCrippleFog();
                    self.healthComponent.screenDamageCalculator = screenCrippleFog;
                }
            }
            else
            {
                if (self.healthComponent.screenDamageCalculator != null && self.healthComponent.screenDamageCalculator is ScreenCrippleFog)
                {
                    self.healthComponent.screenDamageCalculator = null;
                }
                orig(self);
            }
        }

        /// <summary>
        /// Either gravity debuff makes the body immune to fall damage; under gravity, landing
        /// damage comes from GravityManager instead.
        /// </summary>
        private bool OnCheckFallDamage(Func<GlobalEventManager, CharacterBody, bool> orig, GlobalEventManager self, CharacterBody body)
        {
            if (body.HasBuff(Modules.Buffs.GravityDebuff) || body.HasBuff(Modules.Buffs.GravityIntenseDebuff)) return true;
            return orig(self, body);
        }

        /// <summary>
        /// Replaces the gravity zone. At or above its karma threshold, each living airborne player
        /// gets a gravity orb from the boss lasting HoldSkyLeap.duration; grounded players are
        /// skipped.
        /// </summary>
        private void RemoveGravZone(Action<EnterSkyLeap> orig, EnterSkyLeap self)
        {
            if (KarmaManager.instance.GetEffectiveKarma() < EnterSkyLeap.requiredKarmaForGravZone) return;

            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                if (player != null)
                {
                    CharacterBody body = player.master.GetBody();
                    if (body != null && body.healthComponent && body.healthComponent.alive && body.characterMotor && !body.characterMotor.isGrounded)
                    {
                        GravityManager gravityManager = body.gameObject.GetComponent<GravityManager>();
                        if (gravityManager == null)
                        {
                            gravityManager = body.gameObject.AddComponent<GravityManager>();
                        }
                        gravityManager.body = body;
                        gravityManager.attackerBody = self.characterBody;

                        GravityOrb gravityOrb = new GravityOrb();
                        gravityOrb.origin = self.transform.position;
                        gravityOrb.target = body.mainHurtBox;
                        gravityOrb.duration = HoldSkyLeap.duration;
                        gravityOrb.targetBody = body;
                        gravityOrb.attackerBody = self.characterBody;
                        OrbManager.instance.AddOrb(gravityOrb);
                    }
                }
            }
        }

        /// <summary>
        /// Empty handler: the meteor storm never fires.
        /// </summary>
        private void RemoveMeteors(Action<ExitSkyLeap> orig, ExitSkyLeap self)
        {
        }

        /// <summary>
        /// Per-golem laser state shared by the charge and barrage hooks; the four arrays are
        /// indexed by refireIndex 0 to 3. Once set, targetBody is never cleared by these hooks.
        /// </summary>
        public class GolemLaserManager : MonoBehaviour
        {
            public CharacterBody targetBody;
            public float flashTimer;
            public bool laserOn;
            public GameObject[] laserEffects = new GameObject[4];
            public LineRenderer[] laserLines = new LineRenderer[4];
            public Vector3[] laserDirections = new Vector3[4];
            public Vector3[] laserPoints = new Vector3[4];
            public float[] flashTimers = new float[4];
            public bool[] laserStates = new bool[4];
        }

        /// <summary>
        /// On the server, moves a projectile along a widening spiral around its spawn point. Each
        /// tick the angle advances at rotationSpeed degrees per second, the radius grows at
        /// velocity, and the point is dropped onto the ground; having no ground or an expired
        /// lifetime destroys it.
        /// </summary>
        public class ProjectileShockwaveRotationController : MonoBehaviour
        {
            public float velocity;
            public float rotationSpeed;
            public float lifetime = 6f;
            public float currentAngle;
            public float currentRadius = 0f;
            private float timer;
            private ProjectileController projectileController;
            private Vector3 orbitPoint;
            private void Awake()
            {
                this.projectileController = base.GetComponent<ProjectileController>();
                orbitPoint = this.gameObject.transform.position;
                // The start angle comes from the facing direction's x and z via Atan2, converted
                // to degrees.
                currentAngle = Mathf.Atan2(base.transform.forward.x, base.transform.forward.z) * Mathf.Rad2Deg;
            }

            /// <summary>
            /// Returns a point on a horizontal circle in the XZ plane at the centre's height, with
            /// the angle given in degrees from z towards x, as the start angle is measured.
            /// </summary>
            public Vector3 GetPointOnCircle(Vector3 center, float radius, float angle)
            {
                float radians = angle * Mathf.Deg2Rad;
                float newX = center.x + radius * Mathf.Sin(radians);
                float newZ = center.z + radius * Mathf.Cos(radians);
                return new Vector3(newX, center.y, newZ);
            }

            private void FixedUpdate()
            {
                if (NetworkServer.active)
                {
                    currentAngle += rotationSpeed * Time.fixedDeltaTime;
                    currentRadius += this.velocity * Time.fixedDeltaTime;
                    gameObject.transform.position = GetPointOnCircle(orbitPoint, currentRadius, currentAngle);

                    // The ground search starts 5 units above and reaches 30 down, so the
                    // projectile can fall up to 25 units per tick before it is destroyed.
                    Ray ray = new Ray(gameObject.transform.position + (Vector3.up * 5f), Vector3.down);
                    float maxDistance = 30;
                    RaycastHit raycastHit = default(RaycastHit);
                    if (Physics.Raycast(ray, out raycastHit, maxDistance, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        gameObject.transform.position = raycastHit.point;
                    }
                    else
                    {
                        UnityEngine.Object.Destroy(this.gameObject);
                    }
                }
                if (NetworkServer.active)
                {
                    this.timer += Time.fixedDeltaTime;
                    if (this.timer > this.lifetime)
                    {
                        UnityEngine.Object.Destroy(this.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Server-side mover for wave prefabs after ConvertToShockwave. It steps forward at
        /// velocity, drops onto the ground below, and is destroyed when no ground is found or its
        /// lifetime passes.
        /// </summary>
        public class ProjectileShockwaveController : MonoBehaviour
        {
            public float velocity;
            public float distanceStopwatch;
            public GameObject projectileCloneUp;
            public GameObject projectileCloneDown;

            private ProjectileController projectileController;
            public float lifetime = 6f;
            public float heightLeniancy = 5f;
            private float timer;

            private void Awake()
            {
                this.projectileController = base.GetComponent<ProjectileController>();
            }

            private void FixedUpdate()
            {
                if (NetworkServer.active)
                {
                    Vector3 velo = this.gameObject.transform.forward * (this.velocity * Time.fixedDeltaTime);
                    gameObject.transform.position += velo;
                    // The ray starts heightLeniancy above and is 25 + heightLeniancy long, so with
                    // the default of 5 the wave can climb 5 units and drop 25 in one step.
                    Ray ray = new Ray(this.gameObject.transform.position + (Vector3.up * heightLeniancy), Vector3.down);
                    float maxDistance = 25 + heightLeniancy;
                    RaycastHit raycastHit = default(RaycastHit);
                    if (Physics.Raycast(ray, out raycastHit, maxDistance, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        gameObject.transform.position = raycastHit.point;
                    }
                    else UnityEngine.Object.Destroy(gameObject);
                }
                if (NetworkServer.active)
                {
                    this.timer += Time.fixedDeltaTime;
                    if (this.timer > this.lifetime)
                    {
                        UnityEngine.Object.Destroy(this.gameObject);
                    }
                }
            }

            private FireProjectileInfo CloneProjectile()
            {
                ProjectileDamage component = this.gameObject.GetComponent<ProjectileDamage>();
                FireProjectileInfo result = new FireProjectileInfo
                {
                    force = component.force,
                    crit = component.crit,
                    damage = component.damage,
                    speedOverride = this.velocity,
                    owner = this.projectileController.owner,
                    damageTypeOverride = component.damageType,
                    damageColorIndex = component.damageColorIndex,
                    rotation = Util.QuaternionSafeLookRotation(this.gameObject.transform.forward),
                    procChainMask = projectileController.procChainMask,
                    projectilePrefab = this.gameObject
                };
                return result;
            }
        }

        /// <summary>
        /// Plays the cleanse sound once and keeps the effect at the body's feet; it stops moving
        /// once body is null, and a destroyed body counts as null.
        /// </summary>
        public class GravityCleanseEffectManager : MonoBehaviour
        {
            public CharacterBody body;
            public void Start()
            {
                RoR2.Util.PlaySound("Play_env_meridian_geode_cleanse_debuff", this.gameObject);
            }
            public void FixedUpdate()
            {
                if (this.body == null) return;
                this.gameObject.transform.position = this.body.footPosition;
            }
        }

        /// <summary>
        /// Drives the gravity debuff on the server. While a gravity buff is present and the body is
        /// airborne, it pulls the body down harder over time and swaps to the intense buff after
        /// duration. On landing both buffs are removed: a landing after the threshold deals damage
        /// scaled by time in the air, and an earlier landing only shows the cleanse effect.
        /// </summary>
        public class GravityManager : MonoBehaviour
        {
            public CharacterBody body;
            public CharacterBody attackerBody;
            public float stopwatch;
            /// <summary>
            /// Static, so every manager shares the 3 s threshold.
            /// </summary>
            public static float duration = 3;
            public void FixedUpdate()
            {
                if (!NetworkServer.active) return;
                if (!body) return;
                bool hasGravity = body.HasBuff(Modules.Buffs.GravityDebuff);
                bool hasIntenseGravity = body.HasBuff(Modules.Buffs.GravityIntenseDebuff);
                // Without either buff the stopwatch keeps its value; it is reset only on landing
                // or when the motor is missing.
                if (!hasGravity && !hasIntenseGravity) return;
                if (!body.characterMotor)
                {
                    body.RemoveBuff(Modules.Buffs.GravityDebuff);
                    body.RemoveBuff(Modules.Buffs.GravityIntenseDebuff);
                    this.stopwatch = 0f;
                    return;
                }
                // A stopwatch of zero marks the first tick of a new pull, which spawns the arrival
                // effect.
                if (this.stopwatch == 0f)
                {
                    EffectData effectData = new EffectData
                    {
                        origin = body.transform.position,
                        scale = 6.0f
                    };
                    effectData.SetNetworkedObjectReference(body.gameObject);
                    EffectManager.SpawnEffect(Modules.Effects.gravityOrbArrivalEffect, effectData, true);
                }
                this.stopwatch += Time.fixedDeltaTime;
                // The swap happens once per pull, because later ticks see hasIntenseGravity and skip
                // it.
                if (this.stopwatch >= duration && !hasIntenseGravity)
                {
                    body.RemoveBuff(Modules.Buffs.GravityDebuff);
                    body.AddBuff(Modules.Buffs.GravityIntenseDebuff);
                }
                // While airborne, the downward force is stopwatch × 3000 per second, and the
                // factor doubles to 6000 after duration: at 2 s that is 6000, at 4 s it is 24000.
                if (body.characterMotor.isGrounded)
                {
                    body.RemoveBuff(Modules.Buffs.GravityDebuff);
                    body.RemoveBuff(Modules.Buffs.GravityIntenseDebuff);
                    if (this.stopwatch >= duration && attackerBody != null && body.healthComponent && body.healthComponent.alive)
                    {
                        // Damage is ((stopwatch − 3) × 0.3 + 0.1) of full combined health: a
                        // landing at 3 s costs 10%, at 4 s 40% and at 6 s 100%. It bypasses armor
                        // and one-shot protection, so a long pull can be lethal.
                        float damageFraction = (this.stopwatch - duration) * 0.3f;
                        damageFraction += 0.1f;
                        float damage = body.healthComponent.fullCombinedHealth * damageFraction;
                        DamageType type = DamageType.BypassOneShotProtection | DamageType.BypassArmor;
                        DamageInfo damageInfo = new DamageInfo
                        {
                            damage = damage,
                            position = body.transform.position,
                            attacker = attackerBody.gameObject,
                            crit = false,
                            damageType = new DamageTypeCombo(type, DamageTypeExtended.Generic, DamageSource.NoneSpecified),
                            damageColorIndex = DamageColorIndex.Nearby,
                            inflictor = attackerBody.gameObject,
                            procChainMask = default(ProcChainMask),
                            procCoefficient = 0f
                        };
                        EffectData effectData = new EffectData
                        {
                            origin = body.transform.position
                        };
                        EffectManager.SpawnEffect(Modules.Effects.gravityImpactEffect, effectData, true);
                        body.healthComponent.TakeDamage(damageInfo);
                    }
                    else if (body.modelLocator != null && body.modelLocator.modelTransform != null)
                    {
                        GameObject cleanseEffect = UnityEngine.Object.Instantiate<GameObject>(Modules.Effects.gravityCleanseEffect, body.transform.position, Quaternion.identity);
                        cleanseEffect.GetComponent<GravityCleanseEffectManager>().body = body;
                        NetworkServer.Spawn(cleanseEffect);
                    }
                    this.stopwatch = 0f;
                }
                else if (this.stopwatch >= duration) body.characterMotor.ApplyForce(Vector3.down * this.stopwatch * 6000 * Time.fixedDeltaTime, false, false);
                else body.characterMotor.ApplyForce(Vector3.down * this.stopwatch * 3000 * Time.fixedDeltaTime, false, false);
            }
        }

        /// <summary>
        /// Orb that carries the gravity debuff to a target. Begin wires the target's GravityManager
        /// to the attacker and shows the travel effect. On arrival an airborne target gets
        /// GravityDebuff, and a grounded one only shows the cleanse effect.
        /// </summary>
        public class GravityOrb : Orb
        {
            public CharacterBody targetBody;
            public CharacterBody attackerBody;
            private static GameObject orbEffect = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_LunarSkillReplacements.LunarDetonatorOrbEffect_prefab).WaitForCompletion();

            public override void Begin()
            {
                // With no target or attacker, nothing is set up and no travel effect is shown.
                if (this.targetBody == null || this.targetBody.gameObject == null || this.attackerBody == null) return;
                GravityManager gravityManager = this.targetBody.gameObject.GetComponent<GravityManager>();
                if (gravityManager == null)
                {
                    gravityManager = this.targetBody.gameObject.AddComponent<GravityManager>();
                }
                gravityManager.body = this.targetBody;
                gravityManager.attackerBody = this.attackerBody;
                // Travel time is at least 0.02 s per unit of distance, so 100 units take 2 s
                // unless the orb's own duration is longer (OnGiftItem sets 1 s, RemoveGravZone
                // sets HoldSkyLeap.duration).
                base.duration = Mathf.Max(0.02f * base.distanceToTarget, base.duration);
                EffectData effectData = new EffectData
                {
                    origin = this.origin,
                    genericFloat = base.duration
                };
                effectData.SetHurtBoxReference(this.target);
                EffectManager.SpawnEffect(Modules.Effects.gravityOrbEffect, effectData, true);
            }
            public override void OnArrival()
            {
                if (this.targetBody != null)
                {

                    // An orb that arrives while the intense buff is active adds nothing.
                    if (this.targetBody.HasBuff(Modules.Buffs.GravityIntenseDebuff)) return;
                    if (this.targetBody.characterMotor && !this.targetBody.characterMotor.isGrounded) this.targetBody.AddBuff(Modules.Buffs.GravityDebuff);
                    else
                    {
                        GameObject cleanseEffect = UnityEngine.Object.Instantiate<GameObject>(Modules.Effects.gravityCleanseEffect, this.targetBody.transform.position, Quaternion.identity);
                        cleanseEffect.GetComponent<GravityCleanseEffectManager>().body = this.targetBody;
                        NetworkServer.Spawn(cleanseEffect);
                    }
                }
            }
        }

        /// <summary>
        /// Screen effect used while the fog debuff is active: a fixed desaturation of 0.8, a blue
        /// tint that starts at 0.5 and is capped at 0.8, and distortion that grows with missing
        /// health. When debug values are enabled on ScreenDamage, they override each channel.
        /// </summary>
        public class ScreenCrippleFog : RoR2.PostProcessing.ScreenDamageCalculator
        {
            public override RoR2.PostProcessing.ScreenDamageData screenDamageData
            {
                get
                {
                    return this._screenDamageData;
                }
            }
            public bool combineAdditively
            {
                get
                {
                    return false;
                }
            }
            public override void CalculateScreenDamage(RoR2.PostProcessing.ScreenDamage screenDamage, HealthComponent targetHealthComponent)
            {
                // Reset on every call. A dead target drops totalStrength to 0, which removes the
                // distortion and leaves the tint with only its 0.5 base and the tintBase term.
                this.totalStrength = 0.5f;
                this.hitTint = 0f;
                if (targetHealthComponent)
                {
                    this.healthPercentage = Mathf.Clamp(targetHealthComponent.health / targetHealthComponent.fullHealth, 0f, 1f);
                    // The hit tint fades linearly from 0.9 to 0 over 0.6 s after the last hit, so
                    // 0.3 s after a hit it is 0.45.
                    this.hitTint = Mathf.Clamp01(1f - targetHealthComponent.timeSinceLastHit / ScreenCrippleFog.hitTintDecayTime) * hitTintScale;
                    if (targetHealthComponent.health <= 0f) this.totalStrength = 0f;
                }
                if (screenDamage.debugHealthPercentage != 0f) this.healthPercentage = screenDamage.debugHealthPercentage;
                float distortionStrength = this.totalStrength * screenDamage.DistortionScale * Mathf.Pow(1f - this.healthPercentage, screenDamage.DistortionPower);
                if (screenDamage.useDebugValues) distortionStrength = screenDamage.debugDistortionValue;
                this._screenDamageData.distortionStrength = distortionStrength;
                float desaturationStrength = 0.8f;
                if (screenDamage.useDebugValues) desaturationStrength = screenDamage.debugDesatValue;
                this._screenDamageData.desaturationStrength = desaturationStrength;
                float tintStrength = 0.5f;
                // Tint example: at full health with no recent hit, 0.5 + (…) × (0 + 0) = 0.5.
                // Right after a hit, (0.5 × TintScale + 0.2) × 0.9 is added and the sum is capped
                // at 0.8.
                tintStrength += (this.totalStrength * screenDamage.TintScale + ScreenCrippleFog.tintBase) * (Mathf.Pow(1f - this.healthPercentage, screenDamage.TintPower) + this.hitTint);
                tintStrength = Mathf.Min(tintStrength, 0.8f);
                if (screenDamage.useDebugValues) tintStrength = screenDamage.debugTintValue;
                this._screenDamageData.tintStrength = tintStrength;
                ScreenDamagePPRenderer.ExtendTemporaryProps();
            }
            /// <summary>
            /// End clears the temporary props this calculator extended in CalculateScreenDamage.
            /// </summary>
            public override void End()
            {
                ScreenDamagePPRenderer.ClearTemporaryProps(this);
            }
            /// <summary>
            /// Blue tint colour with the calculator's starting strengths; the distortion,
            /// desaturation and tint fields are overwritten on every calculation.
            /// </summary>
            private RoR2.PostProcessing.ScreenDamageData _screenDamageData = new RoR2.PostProcessing.ScreenDamageData(Color.blue, 0.1f, 0.3f, 0.6f, false);
            private const float deathWeight = 0.5f;
            private const float hitTintDecayTime = 0.6f;
            private const float hitTintScale = 0.9f;
            private const float deSaturationBase = 0.7f;
            private const float tintBase = 0.2f;
            private const float tintMaximum = 0.6f;
            private float healthPercentage;
            private float totalStrength;
            private float hitTint;
        }
    }
}
