/*
 * Stand-in for the game's addressable assets (no real art: blank placeholders). Each asset the
 * plug-in loads is built once, kept out of the scene under an inactive holder, and returned for its
 * address every time, carrying the components, children and values the plug-in reads from it
 * (shared/assets-needed.md). The game stand-in's own prefabs come from here too.
 */
using System;
using System.Collections.Generic;
using Rewired.ComponentControls.Effects;
using RoR2.CharacterAI;
using RoR2.EntityLogic;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class StandInCatalog
    {
        private static readonly GameObject holder = CreateHolder();
        private static int bodyCount;
        private static readonly Dictionary<string, object> assets = Build();

        /// <summary>
        /// A null or unknown key gives null here. Unity's Addressables, whose asset addresses these
        /// keys are, instead fails the load of an unknown key with an InvalidKeyException.
        /// </summary>
        public static object Load(string key)
        {
            return key != null && assets.TryGetValue(key, out object asset) ? asset : null;
        }

        public static T Get<T>(string key) where T : class
        {
            return Load(key) as T;
        }

        private static GameObject CreateHolder()
        {
            GameObject gameObject = new GameObject("StandInAssets");
            gameObject.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            return gameObject;
        }

        /// <summary>
        /// A prefab out of the scene with the given components.
        /// </summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            // Unlike a Unity prefab asset, this is a live object that stays inactive because its
            // DontDestroyOnLoad holder is inactive. Its scripts get no Awake while it stays there.
            // A copy made with Object.Instantiate and no parent is placed at the scene root and is
            // active.
            GameObject prefab = new GameObject(name);
            prefab.transform.parent = holder.transform;
            foreach (Type component in components)
            {
                prefab.AddComponent(component);
            }
            return prefab;
        }

        /// <summary>
        /// Adds the children along the path "A/B" that are missing and returns the last one.
        /// </summary>
        private static GameObject Child(GameObject parent, string path, params Type[] components)
        {
            Transform current = parent.transform;
            foreach (string part in path.Split('/'))
            {
                Transform next = current.Find(part);
                if (!next)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(current, false);
                }
                current = next;
            }
            foreach (Type component in components)
            {
                current.gameObject.AddComponent(component);
            }
            return current.gameObject;
        }

        /// <summary>
        /// A body prefab with its own body index, health, team, motor, model and skills.
        /// </summary>
        public static GameObject Body(string name)
        {
            GameObject body = Prefab(name, typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent), typeof(CharacterMotor), typeof(HurtBox),
                typeof(InputBankTest), typeof(CharacterDirection), typeof(SkillLocator), typeof(ModelLocator), typeof(EntityStateMachine), typeof(SetStateOnHurt));
            // Indices here count up from zero in the order bodies are built, one for each call.
            // The game's body catalog gives bodies their indices when it initialises.
            body.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)bodyCount++;
            GameObject model = Child(body, "Model", typeof(ChildLocator), typeof(Animator), typeof(AimAnimator));
            body.GetComponent<ModelLocator>().modelTransform = model.transform;
            SkillLocator skillLocator = body.GetComponent<SkillLocator>();
            skillLocator.primary = body.AddComponent<GenericSkill>();
            skillLocator.secondary = body.AddComponent<GenericSkill>();
            skillLocator.special = body.AddComponent<GenericSkill>();
            return body;
        }

        private static GameObject Master(string name, GameObject bodyPrefab, params string[] driverNames)
        {
            GameObject master = Prefab(name, typeof(CharacterMaster), typeof(Inventory), typeof(BaseAI));
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            foreach (string driverName in driverNames)
            {
                master.AddComponent<AISkillDriver>().customName = driverName;
            }
            return master;
        }

        private static CharacterSpawnCard SpawnCard(string name, GameObject masterPrefab)
        {
            return new CharacterSpawnCard { name = name, prefab = masterPrefab };
        }

        private static GameObject Projectile(string name, params Type[] components)
        {
            GameObject projectile = Prefab(name, typeof(ProjectileController), typeof(ProjectileDamage), typeof(NetworkIdentity));
            foreach (Type component in components)
            {
                projectile.AddComponent(component);
            }
            return projectile;
        }

        private static T WithMaterial<T>(GameObject gameObject, string path) where T : Renderer
        {
            GameObject owner = path == null ? gameObject : Child(gameObject, path);
            T renderer = owner.AddComponent<T>();
            renderer.material = new Material { name = "mat" + gameObject.name };
            return renderer;
        }

        /// <summary>
        /// An effect with a particle system, its renderer and a light on the root.
        /// </summary>
        private static GameObject Effect(string name)
        {
            GameObject effect = Prefab(name, typeof(ParticleSystem), typeof(Light));
            WithMaterial<ParticleSystemRenderer>(effect, null);
            effect.GetComponent<Light>().range = 8f;
            return effect;
        }

        private static GameObject Wave(string name, float velocity, float lifetime)
        {
            GameObject wave = Projectile(name, typeof(ProjectileCharacterController), typeof(CharacterController));
            wave.GetComponent<ProjectileCharacterController>().velocity = velocity;
            wave.GetComponent<ProjectileCharacterController>().lifetime = lifetime;
            return wave;
        }

        private static GameObject Crawler(string name)
        {
            GameObject crawler = Projectile(name, typeof(ProjectileCharacterController), typeof(CharacterController), typeof(RotateAroundAxis), typeof(ProjectileDotZone));
            crawler.GetComponent<ProjectileCharacterController>().velocity = 20f;
            return crawler;
        }

        private static GameObject SunderWaveGhost(string name)
        {
            GameObject ghost = Prefab(name, typeof(ProjectileGhostController));
            for (int i = 0; i < 2; i++)
            {
                GameObject crystals = Child(ghost, "Crystals" + i, typeof(ParticleSystem));
                ParticleSystem.MainModule main = crystals.GetComponent<ParticleSystem>().main;
                main.maxParticles = 50;
                main.duration = 2f;
                ParticleSystemRenderer renderer = WithMaterial<ParticleSystemRenderer>(crystals, null);
                renderer.minParticleSize = 0.1f;
                renderer.maxParticleSize = 0.5f;
            }
            return ghost;
        }

        /// <summary>
        /// A pattern of the given number of entries, each 8 ult projectiles 45 degrees apart.
        /// </summary>
        public static BrotherUltPattern UltPattern(string name, int entries, GameObject projectile = null)
        {
            BrotherUltPattern pattern = new BrotherUltPattern { name = name, projectileData = new BrotherUltPattern.ProjectileData[entries] };
            for (int i = 0; i < entries; i++)
            {
                pattern.projectileData[i] = new BrotherUltPattern.ProjectileData { projectilePrefab = projectile ? projectile : Get<GameObject>(RoR2_Base_Brother.BrotherUltTubeProjectile_prefab), projectileCount = 8, angleOffset = 45f, damageCoefficient = 1f };
            }
            return pattern;
        }

        private static SkillDef Skill(string name, float rechargeInterval)
        {
            return new SkillDef { name = name, baseRechargeInterval = rechargeInterval };
        }

        private static Dictionary<string, object> Build()
        {
            Dictionary<string, object> catalog = new Dictionary<string, object>();

            catalog[RoR2_Base_Treebot.texBuffWeakIcon_tif] = new Sprite { name = "texBuffWeakIcon" };
            catalog[RoR2_Base_Common.texBuffCrippleIcon_tif] = new Sprite { name = "texBuffCrippleIcon" };

            // Effects the plug-in recolours and resizes.
            GameObject aimLaser = Prefab("VultureHunterAimLaser");
            WithMaterial<LineRenderer>(aimLaser, null);
            catalog[RoR2_DLC3_VultureHunter.VultureHunterAimLaser_prefab] = aimLaser;
            GameObject transferDebuff = Prefab("TransferDebuffPassiveEffect");
            Child(transferDebuff, "Visuals/Gravity Bits", typeof(ParticleSystem));
            WithMaterial<ParticleSystemRenderer>(transferDebuff, "Visuals/Gravity Bits");
            catalog[RoR2_DLC3_Items_TransferDebuffOnHit.TransferDebuffPassiveEffect_prefab] = transferDebuff;
            GameObject omniExplosion = Effect("OmniExplosionVFXSoft");
            omniExplosion.AddComponent<EffectComponent>();
            catalog[RoR2_Base_Common_VFX.OmniExplosionVFXSoft_prefab] = omniExplosion;
            GameObject crawlerGhost = Prefab("LunarCrawlerGhost", typeof(ProjectileGhostController));
            Child(crawlerGhost, "Container/Dust", typeof(ParticleSystem));
            Child(crawlerGhost, "Container/Debris", typeof(ParticleSystem));
            catalog[RoR2_Base_Brother_Karma.LunarCrawlerGhost_prefab] = crawlerGhost;
            catalog[RoR2_DLC2_Items_ExtraStatsOnLevelUp.ExtraStatsOnLevelUpEffect_prefab] = Effect("ExtraStatsOnLevelUpEffect");
            catalog[RoR2_DLC2_Seeker.Meditate7thGateVFX_prefab] = Effect("Meditate7thGateVFX");
            catalog[RoR2_Base_Common_VFX.OmniImpactVFXLightning_prefab] = Effect("OmniImpactVFXLightning");
            GameObject detonatorOrb = Effect("LunarDetonatorOrbEffect");
            WithMaterial<TrailRenderer>(detonatorOrb, "Trail");
            catalog[RoR2_Base_LunarSkillReplacements.LunarDetonatorOrbEffect_prefab] = detonatorOrb;
            GameObject disappear = Effect("LunarGolemDisappearFX");
            Child(disappear, "Motes, After Image", typeof(ParticleSystem));
            WithMaterial<ParticleSystemRenderer>(disappear, "Motes, After Image");
            catalog[RoR2_Base_Brother_Karma.LunarGolemDisappearFX_prefab] = disappear;
            catalog[RoR2_Base_Bandit2.Bandit2ResetEffect_prefab] = Effect("Bandit2ResetEffect");
            catalog[RoR2_Base_Brother.BrotherRing_prefab] = Prefab("BrotherRing");
            GameObject tubeGhost = Prefab("BrotherUltTubeGhost", typeof(ProjectileGhostController), typeof(DestroyOnTimer), typeof(DelayedEvent));
            tubeGhost.GetComponent<DestroyOnTimer>().duration = 3f;
            Child(tubeGhost, "Size/IndicatorFX");
            Child(tubeGhost, "Size/EarlySFX");
            catalog[RoR2_Base_Brother.BrotherUltTubeGhost_prefab] = tubeGhost;

            // Projectiles.
            catalog["RoR2/DLC2/FalseSonBoss/FalseSonFissurePillar.prefab"] = Projectile("FalseSonFissurePillar", typeof(ProjectileDotZone));
            catalog[RoR2_Base_Brother.BrotherFirePillarGhost_prefab] = Prefab("BrotherFirePillarGhost", typeof(ProjectileGhostController));
            catalog[RoR2_Base_LunarExploder.LunarExploderProjectileDotZone_prefab] = Projectile("LunarExploderProjectileDotZone", typeof(ProjectileDotZone));
            catalog[RoR2_Base_Brother.LunarShardProjectile_prefab] = Projectile("LunarShardProjectile", typeof(ProjectileSteerTowardTarget));
            catalog[RoR2_Base_Brother_Karma.LunarShardProjectileKarma_prefab] = Projectile("LunarShardProjectileKarma", typeof(ProjectileSteerTowardTarget));
            catalog[RoR2_Base_Brother_Karma.LunarCrawlerLeft_prefab] = Crawler("LunarCrawlerLeft");
            catalog[RoR2_Base_Brother_Karma.LunarCrawlerRight_prefab] = Crawler("LunarCrawlerRight");
            catalog[RoR2_Base_Brother_Karma.LunarCrawlerWeaponSlam_prefab] = Crawler("LunarCrawlerWeaponSlam");
            catalog[RoR2_Base_Brother.BrotherSunderWave_prefab] = Wave("BrotherSunderWave", 40f, 4f);
            catalog[RoR2_Base_Brother.BrotherSunderWave__Energized_prefab] = Wave("BrotherSunderWave__Energized", 50f, 5f);
            catalog[RoR2_Base_Brother.BrotherSunderWaveGhost_prefab] = SunderWaveGhost("BrotherSunderWaveGhost");
            catalog[RoR2_Base_Brother.BrotherSunderWave__Energized_Ghost_prefab] = SunderWaveGhost("BrotherSunderWave__Energized_Ghost");
            GameObject spike = Projectile("KarmaSpikeXSmall");
            catalog[RoR2_Base_Brother_Karma.KarmaSpikeXSmall_prefab] = spike;
            GameObject spiraling = Projectile("KarmaSpikeCrawler__XXSmall__Spiraling", typeof(ProjectileFireChildren), typeof(RotateAroundAxis));
            ProjectileFireChildren fireChildren = spiraling.GetComponent<ProjectileFireChildren>();
            fireChildren.count = 8;
            fireChildren.duration = 2f;
            fireChildren.childProjectilePrefab = spike;
            spiraling.GetComponent<RotateAroundAxis>().slowRotationSpeed = 40f;
            catalog[RoR2_Base_Brother_Karma.KarmaSpikeCrawler__XXSmall__Spiraling_prefab] = spiraling;
            GameObject breakEffect = Prefab("KarmaSpikeBreakEffect", typeof(ShakeEmitter));
            breakEffect.GetComponent<ShakeEmitter>().wave.amplitude = 4f;
            catalog[RoR2_Base_Brother_Karma.KarmaSpikeBreakEffect_prefab] = breakEffect;
            GameObject lineGhost = Prefab("BrotherUltLineGhost", typeof(ProjectileGhostController));
            Child(lineGhost, "Size/IndicatorFX/Decal");
            catalog[RoR2_Base_Brother.BrotherUltLineGhost_prefab] = lineGhost;
            catalog[RoR2_Base_Brother.BrotherUltTubeProjectile_prefab] = Projectile("BrotherUltTubeProjectile");
            catalog[RoR2_Base_Brother.BrotherFirePillar_prefab] = Projectile("BrotherFirePillar", typeof(ProjectileDotZone));

            // The boss, its masters and skills.
            GameObject brotherBody = Body("BrotherBody");
            brotherBody.GetComponent<CharacterBody>().baseMaxHealth = 1000f;
            GameObject brotherHurtBody = Body("BrotherHurtBody");
            brotherHurtBody.GetComponent<CharacterBody>().baseMoveSpeed = 10f;
            // The model children the boss's states aim and fire from.
            foreach (GameObject body in new[] { brotherBody, brotherHurtBody })
            {
                Child(body, "Model/WeaponSlamMuzzle").transform.localPosition = new Vector3(0f, 0f, 5f);
                Child(body, "Model/SprintBashMuzzle").transform.localPosition = new Vector3(0f, 1f, 3f);
                Child(body, "Model/MuzzleLeft").transform.localPosition = new Vector3(-1f, 2f, 1f);
                Child(body, "Model/MuzzleRight").transform.localPosition = new Vector3(1f, 2f, 1f);
                Child(body, "Model/MuzzleMortar").transform.localPosition = new Vector3(0f, 3f, 0f);
            }
            catalog[RoR2_Base_Brother.BrotherBody_prefab] = brotherBody;
            catalog[RoR2_Base_Brother.BrotherHurtBody_prefab] = brotherHurtBody;
            catalog[RoR2_Base_Brother.BrotherMaster_prefab] = Master("BrotherMaster", brotherBody, "Sprint", "Leap to Center", "CastUlt", "SprintBash");
            catalog[RoR2_Base_Brother.BrotherHurtMaster_prefab] = Master("BrotherHurtMaster", brotherHurtBody, "SlamGround", "HealBeam", "MortarStorm", "LaserStorm", "FireShards");
            catalog[RoR2_Base_Brother.BrotherThroneMaster_prefab] = Master("BrotherThroneMaster", brotherBody, "Wait", "Watch");
            catalog[RoR2_Base_Brother.SprintBash_asset] = Skill("SprintBash", 5f);
            catalog[RoR2_Base_Brother.ItemGift_asset] = Skill("ItemGift", 30f);
            catalog[RoR2_Base_Brother.FistSlam_asset] = Skill("FistSlam", 8f);
            catalog[RoR2_Base_Brother.FireLunarShardsHurt_asset] = Skill("FireLunarShardsHurt", 4f);
            catalog[RoR2_Base_Brother_Karma.LunarExploderMortarStorm_asset] = Skill("LunarExploderMortarStorm", 12f);
            catalog[RoR2_Base_Brother_Karma.LunarWispAttack_asset] = Skill("LunarWispAttack", 15f);
            catalog[RoR2_Base_LunarGolem.LunarGolemBarrage_asset] = Skill("LunarGolemBarrage", 6f);

            // The spawn cards: each master spawns its body.
            catalog[RoR2_Base_LunarExploder.cscLunarExploder_asset] = SpawnCard("cscLunarExploder", Master("LunarExploderMaster", Body("LunarExploderBody")));
            GameObject golemBody = Body("LunarGolemBody");
            Child(golemBody, "Model/MuzzleLT");
            Child(golemBody, "Model/MuzzleRT");
            Child(golemBody, "Model/MuzzleLB");
            Child(golemBody, "Model/MuzzleRB");
            catalog[RoR2_Base_LunarGolem.cscLunarGolem_asset] = SpawnCard("cscLunarGolem", Master("LunarGolemMaster", golemBody));
            catalog[RoR2_Base_LunarWisp.cscLunarWisp_asset] = SpawnCard("cscLunarWisp", Master("LunarWispMaster", Body("LunarWispBody")));

            // The arena's fog and the safe zone.
            catalog[RoR2_Base_arena.ArenaFogDamager_prefab] = Prefab("ArenaFogDamager", typeof(FogDamageController), typeof(NetworkIdentity));
            GameObject safeZone = Prefab("DreadFogSafeZone", typeof(SphereZone), typeof(NetworkIdentity));
            safeZone.GetComponent<SphereZone>().rangeIndicator = Child(safeZone, "RangeIndicator").transform;
            WithMaterial<MeshRenderer>(safeZone, "RangeIndicator");
            WithMaterial<MeshRenderer>(safeZone, "Wall");
            catalog[RoR2_DLC4.DreadFogSafeZone_prefab] = safeZone;
            catalog[RoR2_Base_moon.matMoonArenaWall_mat] = new Material { name = "matMoonArenaWall" };
            catalog[RoR2_Base_Brother_Karma.matLunarTornado_mat] = new Material { name = "matLunarTornado" };

            // The patterns and the first stages of a loop.
            catalog[RoR2_Base_Brother.Ult_default_asset] = UltPattern("Ult_default", 2, (GameObject)catalog[RoR2_Base_Brother.BrotherUltTubeProjectile_prefab]);
            SceneCollection stage1 = new SceneCollection { name = "loopSgStage1" };
            stage1.sceneEntries = new[]
            {
                new SceneCollection.SceneEntry { sceneDef = new SceneDef { name = "stage1a", cachedName = "stage1a" } },
                new SceneCollection.SceneEntry { sceneDef = new SceneDef { name = "stage1b", cachedName = "stage1b" } }
            };
            catalog[RoR2_Base_SceneGroups.loopSgStage1_asset] = stage1;
            return catalog;
        }
    }
}
