/*
 * Builds the blue-tinted effect prefabs by loading game assets through Addressables and cloning
 * them. Each clone has its particles, lights and renderers recoloured and resized, and some have
 * child parts cut out or timers changed. RegisterEffects runs every Create method once and keeps
 * each result in a public static field. Each of those methods goes through CloneObject, which
 * loads, clones, tags, recolours and resizes, then hands the clone to CreateEffectFromObject to
 * set its EffectComponent and append an EffectDef to effectDefs. The content pack reads that list
 * later, so RegisterEffects must finish first, and one effect is also bound to a debuff so it
 * shows while a body carries it.
 */
using RoR2;
using RoR2.Projectile;
using RoR2BepInExPack.GameAssetPathsBetter;
using R2API;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using PrimordialMithrix.Changes;
using static PrimordialMithrix.Changes.Main;

namespace PrimordialMithrix.Modules
{
    /// <summary>
    /// The GameObject fields stay null until RegisterEffects assigns them, and effectDefs grows by
    /// one entry for each cloned effect.
    /// </summary>
    public static class Effects
    {

        /// <summary>
        /// Loaded synchronously through WaitForCompletion when the class is first initialised; in
        /// this class it is only passed to Utils.DumpComponents.
        /// </summary>
        public static GameObject golemLaserEffect = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC3_VultureHunter.VultureHunterAimLaser_prefab).WaitForCompletion();

        /// <summary>
        /// Filled by CreateAndAddEffectDef with one EffectDef per clone and copied into the content
        /// pack by ContentPacks.LoadStaticContentAsync; entries are never removed, so a second
        /// RegisterEffects call would append every EffectDef again.
        /// </summary>
        public static List<EffectDef> effectDefs = new List<EffectDef>();

        public static GameObject hammerBlastPrefab;
        public static GameObject pillarWarningEffect;

        public static GameObject gravityImpactEffect;
        public static GameObject gravityCleanseEffect;
        public static GameObject gravityOrbEffect;
        public static GameObject gravityOrbArrivalEffect;
        public static GameObject gravityIntenseEffect;

        public static GameObject fireWaveEffect;
        public static GameObject fireWaveEffect2;

        public static GameObject crawlerGhostPrefab;

        public static GameObject shockwaveEffect;

        /// <summary>
        /// Runs each factory once in a fixed order and stores the prefab in its field; every
        /// factory also appends its EffectDef to effectDefs as part of CloneObject.
        /// </summary>
        internal static void RegisterEffects()
        {
            hammerBlastPrefab = CreateHammerBlastEffect();
            pillarWarningEffect = CreatePillarWarningEffect();

            gravityImpactEffect = CreateGravityImpactEffect();
            gravityCleanseEffect = CreateGravityCleanseEffect();
            gravityOrbEffect = CreateGravityOrbEffect();
            gravityOrbArrivalEffect = CreateGravityOrbArrivalEffect();
            gravityIntenseEffect = CreateGravityIntenseEffect();

            fireWaveEffect = CreateFireWaveEffect();
            fireWaveEffect2 = CreateFireWaveEffect2();

            crawlerGhostPrefab = CreateCrawlerGhost();

            shockwaveEffect = CreateShockwaveEffect();

            Utils.DumpComponents(golemLaserEffect);
        }


        #region Gravity Effects

        private static GameObject CreateGravityIntenseEffect()
        {
            // The trailing arguments give scale 1 (so Resize is skipped), colorTemp 0 (lights drop
            // colour temperature), no sound, no parenting and recolouring on; overrideEffect is
            // false, so an EffectComponent already on the source keeps its settings.
            GameObject gravBitsPrefab = CloneObject(RoR2_DLC3_Items_TransferDebuffOnHit.TransferDebuffPassiveEffect_prefab, "BraleriaMithrixGravityIntenseEffect", new(0.6f, 0.7f, 1f, 1f), new(0.55f, 0.6f, 1f, 1f), 1f, 0f, true, "", false, true, false);
            Transform visuals = gravBitsPrefab.transform.Find("Visuals");
            // Both lookups are null-checked, so a source without Visuals or Gravity Bits skips the
            // speed change and is still registered.
            if (visuals != null)
            {
                Transform gravBits = visuals.Find("Gravity Bits");
                if (gravBits != null)
                {
                    Log.Message("Gravity Success!!");
                    ParticleSystem particle = gravBits.GetComponent<ParticleSystem>();
                    var main = particle.main;
                    // Speeds the particle simulation up by 35%: a speed of 1 becomes 1.35, so the
                    // bits move faster than in the source effect.
                    main.simulationSpeed *= 1.35f;
                }
            }

            Utils.DumpComponents(gravBitsPrefab);

            // The TemporaryVisualEffect component is ensured before the prefab is handed to
            // TempVisualEffectAPI, which shows it on a body for as long as the condition below
            // returns true.
            Utils.GetOrAddComponent<TemporaryVisualEffect>(gravBitsPrefab);
            TempVisualEffectAPI.AddTemporaryVisualEffect(gravBitsPrefab, delegate (CharacterBody body)
            {
                // The effect is shown only while the body carries GravityIntenseDebuff.
                return body.HasBuff(Buffs.GravityIntenseDebuff);
            });

            return gravBitsPrefab;
        }


        private static GameObject CreateShockwaveEffect()
        {
            // overrideEffect is true, so the source's existing EffectComponent is reset to
            // applyScale, position at the referenced transform, no parenting and an empty sound
            // name.
            GameObject newShock = CloneObject(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.OmniExplosionVFXSoft_prefab, "BraleriaMithrixShockwaveEffect", new Color(0.5f, 0.7f, 1f, 1f), new Color(0.3f, 0.5f, 1f, 1f), 1f, 0f, true, "", false, true, true);

            return newShock;
        }

        private static GameObject CreateCrawlerGhost()
        {
            // recolor is false here, so both blue colours are ignored and the clone keeps the
            // source's colours; scale 1 skips Resize as well.
            GameObject newCrawler = CloneObject(RoR2_Base_Brother_Karma.LunarCrawlerGhost_prefab, "BraleriaMithrixCrawlerGhostPrefab", new(0.3f, 0.5f, 1f, 1f), new(0.3f, 0.5f, 1f, 1f), 1f, 0f, true, "", false, false);
            // A missing Container, Dust or Debris child is tolerated; only the children that exist
            // are removed.
            Transform container = newCrawler.transform.Find("Container");
            if (container != null)
            {
                Transform dust = container.Find("Dust");
                if (dust != null)
                {
                    // DestroyImmediate removes the child at once, so the prefab is already trimmed
                    // when it is returned; Destroy would only take effect at the end of the frame.
                    UnityEngine.Object.DestroyImmediate(dust.gameObject);
                }
                Transform debris = container.transform.Find("Debris");
                if (debris != null)
                {
                    UnityEngine.Object.DestroyImmediate(debris.gameObject);
                }
            }
            return newCrawler;
        }

        private static GameObject CreateFireWaveEffect2()
        {
            // Scale 1.25 enlarges particle start sizes, light ranges and line and trail widths by
            // a quarter, so a start size of 2 becomes 2.5. overrideEffect true writes this sound
            // name into the existing EffectComponent.
            GameObject newFireWaveEffect = CloneObject(RoR2_DLC2_Items_ExtraStatsOnLevelUp.ExtraStatsOnLevelUpEffect_prefab, "BraleriaMithrixFireWaveEffect2", new Color(0.5f, 0.7f, 1f, 1f), new Color(0.3f, 0.5f, 1f, 1f), 1.25f, 0f, true, "Play_voidJailer_death", false, true, true);

            return newFireWaveEffect;
        }
        private static GameObject CreateFireWaveEffect()
        {
            // Scale 0.75 shrinks the same values by a quarter, so a light range of 8 becomes 6;
            // like the second wave, it overrides the source EffectComponent so that it takes its
            // own sound name.
            GameObject newFireWaveEffect = CloneObject(RoR2_DLC2_Seeker.Meditate7thGateVFX_prefab, "BraleriaMithrixFireWaveEffect", new Color(0.5f, 0.7f, 1f, 1f), new Color(0.3f, 0.5f, 1f, 1f), 0.75f, 0f, true, "Play_voidDevastator_spawn_close", false, true, true);

            return newFireWaveEffect;
        }


        private static GameObject CreateGravityOrbArrivalEffect()
        {
            // Uses CloneObject's defaults: scale 1 skips Resize, and with overrideEffect false the
            // source's EffectComponent is left as it was.
            GameObject newGravityEffect = CloneObject(RoR2_Base_Common_VFX.OmniImpactVFXLightning_prefab, "BraleriaMithrixGravityOrbArrivalEffect", new Color(0.5f, 0.7f, 1f, 1f), new Color(0.2f, 0.3f, 1f, 1f));

            return newGravityEffect;
        }

        private static GameObject CreateGravityOrbEffect()
        {
            // Scale 2 doubles start sizes, particle size limits, light ranges and widths; both
            // colours are the same, so the gradients Recolor builds are flat.
            GameObject newGravityEffect = CloneObject(RoR2_Base_LunarSkillReplacements.LunarDetonatorOrbEffect_prefab, "BraleriaMithrixGravityOrbEffect", new Color(0.4f, 0.6f, 1f, 1f), new Color(0.4f, 0.6f, 1f, 1f), 2f);

            return newGravityEffect;
        }



        private static GameObject CreateGravityCleanseEffect()
        {
            // Scale 0.5 goes through Resize inside CloneObject first, and the steps below shrink
            // the result further.
            GameObject newGravityEffect = CloneObject(RoR2_Base_Brother_Karma.LunarGolemDisappearFX_prefab, "BraleriaMithrixGravityCleanseEffect", new(0.3f, 0.5f, 1f, 1f), new Color(0.3f, 0.5f, 1f, 1f), 0.5f, 0f, true, "Play_env_meridian_geode_cleanse_debuff", false, true, true);
            // The transform scale is reduced on top of Resize, independently of the particle size
            // values.
            newGravityEffect.transform.localScale *= 0.6f;

            Utils.DumpComponents(newGravityEffect);

            // This child must exist: if Find returns null, reading .gameObject throws and no
            // effect is returned.
            UnityEngine.Object.DestroyImmediate(newGravityEffect.transform.Find("Motes, After Image").gameObject); //Destroy "Motes, After Image"

            // This is a second halving of the particle size limits. A maximum of 1 becomes 0.5 in
            // Resize and 0.25 here, a quarter of the source value.
            foreach (ParticleSystemRenderer particleSystemRenderer in newGravityEffect.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                particleSystemRenderer.minParticleSize *= 0.5f;
                particleSystemRenderer.maxParticleSize *= 0.5f;
            }

            newGravityEffect.AddComponent<GravityCleanseEffectManager>();

            return newGravityEffect;
        }

        private static GameObject CreateGravityCleanseEffectOld3()
        {
            GameObject newGravityEffect = CloneObject(RoR2_Base_Medkit.MedkitHealEffect_prefab, "BraleriaMithrixGravityCleanseEffect", new(0.3f, 0.5f, 1f, 1f), new Color(0.3f, 0.5f, 1f, 1f), 1f, 0f, true, "Play_env_meridian_geode_cleanse_debuff", false, true, true);

            return newGravityEffect;
        }
        private static GameObject CreateGravityCleanseEffectOld2()
        {
            GameObject newGravityEffect = CloneObject(RoR2_Base_Common_VFX.LightningFlash_prefab, "BraleriaMithrixGravityCleanseEffect", new(0.3f, 0.5f, 1f, 1f), new Color(0.3f, 0.5f, 1f, 1f), 1f, 0f, true, "Play_env_meridian_geode_cleanse_debuff", false, true, true);


            newGravityEffect.AddComponent<GravityCleanseEffectManager>();

            newGravityEffect.transform.localScale *= 2f;

            foreach (DestroyOnTimer destroyOnTimer in newGravityEffect.GetComponentsInChildren<DestroyOnTimer>())
            {
                destroyOnTimer.duration = 1.5f;
            }

            ParticleSystem particleSystem = newGravityEffect.GetComponent<ParticleSystem>();
            var main = particleSystem.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve()
            {
                mode = ParticleSystemCurveMode.Constant,
                constant = 0.6f
            };

            return newGravityEffect;
        }

        private static GameObject CreateGravityCleanseEffectOld()
        {
            GameObject newGravityEffect = CloneObject(RoR2_Base_moon2.MoonBatteryDesignPulse_prefab, "BraleriaMithrixGravityCleanseEffect", new(0.3f, 0.5f, 1f, 1f), new Color(0.3f, 0.5f, 1f, 1f), 0.5f, 0f, true, "Play_env_meridian_geode_cleanse_debuff", false, true, true);
            GameObject newGravityChildEffect = CloneObject(RoR2_Base_moon2.MoonBatteryDesignPulse_prefab, "BraleriaMithrixGravityCleanseChildEffect", new(0.3f, 0.5f, 1f, 1f), new Color(0.3f, 0.5f, 1f, 1f), 1f);


            PulseController pulse = newGravityEffect.GetComponent<PulseController>();
            pulse.finalRadius = 8f;
            pulse.duration = 1f;

            newGravityEffect.transform.localScale *= 0.5f;

            return newGravityEffect;
        }

        private static GameObject CreateGravityImpactEffect()
        {
            // Pure blue (0, 0, 1) is used for both colours at scale 1.5, so a start size of 2
            // becomes 3.
            GameObject newGravityImpactEffect = CloneObject(RoR2_Base_Bandit2.Bandit2ResetEffect_prefab, "BraleriaMithrixGravityImpactEffect", new Color(0f, 0f, 1f, 1f), new Color(0f, 0f, 1f, 1f), 1.5f, 0f, true);

            return newGravityImpactEffect;
        }

        #endregion

        #region Hammer Effects

        //pillar warning time
        private static GameObject CreatePillarWarningEffect()
        {
            // recolor is false, so the blue colours passed here are not applied and the ring keeps
            // its source colours.
            GameObject newSlamWarningEffect = CloneObject(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Brother.BrotherRing_prefab, "BraleriaMithrixPillarWarningEffect", new Color(0f, 0.3f, 1f, 1f), new Color(0f, 0.3f, 1f, 1f), 1f, 0f, true, "", false, false);
            // CloneObject has already added a 6-second DestroyOnTimer; this adds a second
            // component set to 0.5 seconds instead of changing the first.
            var destroyTimer = newSlamWarningEffect.AddComponent<DestroyOnTimer>();
            destroyTimer.duration = 0.5f;
            return newSlamWarningEffect;
        }
        private static GameObject CreateHammerBlastEffect()
        {
            // Also cloned with recolor false, so the source colours stay.
            GameObject newHammerEffect = CloneObject(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Brother.BrotherUltTubeGhost_prefab, "BraleriaMithrixHammerBlastEffect", new Color(0f, 0.3f, 1f, 1f), new Color(0f, 0.3f, 1f, 1f), 1f, 0f, true, "", false, false);
            // Removes the ProjectileGhostController so the clone stands alone as an effect rather
            // than acting as a projectile ghost.
            UnityEngine.Object.DestroyImmediate(newHammerEffect.GetComponent<ProjectileGhostController>());

            // GetComponent returns the first DestroyOnTimer, and it is never null here. The
            // 6-second timer from CreateEffectFromObject is appended after any timer the source
            // already had, so this edits the source's timer if there is one and the added one
            // otherwise.
            var destroyTimer = newHammerEffect.GetComponent<DestroyOnTimer>();
            Log.Message(destroyTimer.duration);
            destroyTimer.duration = 1f;

            var delayedEvent = newHammerEffect.GetComponent<RoR2.EntityLogic.DelayedEvent>();

            Log.Message(delayedEvent.action.GetType());

            // Both children under Size are optional, and any that are missing are skipped.
            var Size = newHammerEffect.transform.Find("Size");
            if (Size != null)
            {
                Transform IndicatorFX = Size.Find("IndicatorFX");
                if (IndicatorFX != null)
                {
                    UnityEngine.Object.DestroyImmediate(IndicatorFX.gameObject);
                }
                Transform EarlySFX = Size.transform.Find("EarlySFX");
                if (EarlySFX != null)
                {
                    Log.Message("Success");
                    UnityEngine.Object.DestroyImmediate(EarlySFX.gameObject);
                }
            }

            return newHammerEffect;
        }

        private static GameObject CreateHammerBlastEffectOld()
        {
            GameObject newHammerEffect = CloneObject(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Brother.BrotherFirePillarGhost_prefab, "BraleriaMithrixHammerBlastEffect", new Color(0f, 0.3f, 1f, 1f), new Color(0f, 0.3f, 1f, 1f), 1f, 0f, true, "", false, false);

            UnityEngine.Object.DestroyImmediate(newHammerEffect.GetComponent<ProjectileGhostController>());
            var scaler = newHammerEffect.AddComponent<ProjectileScaleOverLifetime>();
            scaler.maxXScale = 5f;
            scaler.maxZScale = 5f;
            scaler.expandX = true;
            scaler.expandZ = true;
            scaler.scaleRate = 7.5f;
            var destroyTimer = newHammerEffect.AddComponent<DestroyOnTimer>();
            destroyTimer.duration = 0.75f;

            return newHammerEffect;
        }

        #endregion


        #region Tracers
        static GameObject CreateTracer()
        {
            GameObject auralaser = CloneTracer("RoR2/Base/Huntress/TracerHuntressSnipe.prefab", "TracerStormboundAurelioniteLaser", Color.red, new Color(1f, 0.04f, 0.04f, 1f), 2f);

            UnityEngine.Object.Destroy(auralaser.transform.Find("TracerHead").gameObject);
            return auralaser;
        }
        #endregion


        #region Functions
        /// <summary>
        /// This is the shared pipeline for every effect. It loads the source synchronously, clones
        /// it under newObjectName, ensures EffectComponent and VFXAttributes, recolours when
        /// recolor is set, resizes when scaleMult is not exactly 1 and registers the clone through
        /// CreateEffectFromObject. If the address loads nothing, it logs a warning and returns
        /// null.
        /// </summary>
        static GameObject CloneObject(string originalObjectName, string newObjectName, Color color1, Color color2, float scaleMult = 1f, float colorTemp = 0f, bool colorMesh = true, string soundName = "", bool parentToTransform = false, bool recolor = true, bool overrideEffect = false, bool isTempVFX = false)
        {
            GameObject originalObject = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(originalObjectName).WaitForCompletion();
            if (originalObject == null)
            {
                Log.Warning(originalObjectName + " is null!");
                return null;
            }

            // The false argument clones without network registration; CreateEffectFromObject adds
            // a NetworkIdentity afterwards.
            GameObject newObject = PrefabAPI.InstantiateClone(originalObject, newObjectName, false);

            // Because both components are added here, CreateEffectFromObject always finds them.
            // For clones made here, only overrideEffect decides whether the EffectComponent
            // settings change.
            if (!newObject.GetComponent<EffectComponent>())
            {
                newObject.AddComponent<EffectComponent>();
            }

            if (!newObject.GetComponent<VFXAttributes>())
            {
                newObject.AddComponent<VFXAttributes>();
            }

            // Applied to every clone whether or not the source already had VFXAttributes, so the
            // source's priority and pooling choice are replaced.
            newObject.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Medium;
            newObject.GetComponent<VFXAttributes>().DoNotPool = true;

            if (recolor)
                newObject.Recolor(color1, color2, colorTemp, colorMesh);

            // The comparison is exact: 1 skips Resize entirely, while any other value, even
            // 1.0001, scales every size.
            if (scaleMult != 1)
                newObject.Resize(scaleMult);

            CreateEffectFromObject(newObject, soundName, parentToTransform, overrideEffect);

            return newObject;
        }

        static GameObject CloneTracer(string originalTracerName, string newTracerName, Color color1, Color color2, float widthMult = 1f, float? speed = null, float? length = null)
        {
            GameObject originalTracer = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(originalTracerName).WaitForCompletion();
            if (originalTracer == null)
            {
                Log.Warning(originalTracerName + " is null!");
                return null;
            }

            GameObject newTracerEffect = PrefabAPI.InstantiateClone(originalTracer, newTracerName, false);

            if (!newTracerEffect.GetComponent<EffectComponent>())
            {
                newTracerEffect.AddComponent<EffectComponent>();
            }

            if (!newTracerEffect.GetComponent<VFXAttributes>())
            {
                newTracerEffect.AddComponent<VFXAttributes>();
            }

            newTracerEffect.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Medium;
            newTracerEffect.GetComponent<VFXAttributes>().DoNotPool = true;

            if (!newTracerEffect.GetComponent<NetworkIdentity>())
            {
                newTracerEffect.AddComponent<NetworkIdentity>();
            }

            // A null speed or length keeps the value the source tracer already had.
            newTracerEffect.GetComponent<Tracer>().speed = speed != null ? (float)speed : newTracerEffect.GetComponent<Tracer>().speed;
            newTracerEffect.GetComponent<Tracer>().length = length != null ? (float)length : newTracerEffect.GetComponent<Tracer>().length;
            newTracerEffect.Recolor(color1, color2);
            if (widthMult != 1)
                newTracerEffect.Resize(widthMult);
            CreateAndAddEffectDef(newTracerEffect);

            return newTracerEffect; 
        }


        /// <summary>
        /// Tints every particle system, light and particle, line and trail renderer in the object
        /// and its children, plus mesh renderers when colorMesh is set. color1 is the main colour
        /// and the start of each gradient; color2 is the tint and the gradient end.
        /// </summary>
        public static void Recolor(this GameObject thingToColor, Color color1, Color color2, float colorTemp = 0f, bool colorMesh = true)
        {
            foreach (ParticleSystem particleSystem in thingToColor.GetComponentsInChildren<ParticleSystem>())
            {
                var main = particleSystem.main;
                // The start colour becomes a single constant colour, replacing any gradient or
                // random range the source used.
                main.startColor = new ParticleSystem.MinMaxGradient(color1);

                var trailModule = particleSystem.trails;
                // Trail gradients are rebuilt only for systems whose trail module is enabled; the
                // others keep their trail colour.
                if (trailModule.enabled)
                {
                    Gradient originalGradient = new Gradient();
                    GradientColorKey[] array = new GradientColorKey[2];
                    array[0].color = color1;
                    array[0].time = 0f;
                    array[1].color = color2;
                    array[1].time = 1f;
                    GradientAlphaKey[] array2 = new GradientAlphaKey[2];
                    array2[0].alpha = color1.a;
                    array2[0].time = 0f;
                    array2[1].alpha = color2.a;
                    array2[1].time = 1f;
                    originalGradient.SetKeys(array, array2);
                    trailModule.colorOverLifetime = new ParticleSystem.MinMaxGradient(originalGradient);
                }
            }
            foreach (Light light in thingToColor.GetComponentsInChildren<Light>())
            {
                // A positive colorTemp turns on colour temperature for the light. Zero or less,
                // which every CloneObject call here passes, turns it off so light.color alone sets
                // the hue.
                if (colorTemp > 0)
                {
                    light.colorTemperature = colorTemp;
                    light.useColorTemperature = true;
                }
                else
                {
                    light.useColorTemperature = false;
                }
                light.color = color1;
            }

            foreach (ParticleSystemRenderer particleSystemRenderer in thingToColor.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                // Each material gets all three colour properties, covering shaders that read
                // _MainColor, _Color or _TintColor; _TintColor takes color2 and the others take
                // color1.
                foreach (Material material in particleSystemRenderer.materials)
                {
                    material.color = color1;
                    material.SetColor("_MainColor", color1);
                    material.SetColor("_Color", color1);
                    material.SetColor("_TintColor", color2);
                }
                // The renderer's main material is set again through .material after the loop over
                // .materials.
                particleSystemRenderer.material.color = color1;
                particleSystemRenderer.material.SetColor("_MainColor", color1);
                particleSystemRenderer.material.SetColor("_Color", color1);
                particleSystemRenderer.material.SetColor("_TintColor", color2);
            }
            foreach (LineRenderer lineRenderer in thingToColor.GetComponentsInChildren<LineRenderer>())
            {
                foreach (Material material in lineRenderer.materials)
                {
                    material.color = color1;
                    material.SetColor("_MainColor", color1);
                    material.SetColor("_Color", color1);
                    material.SetColor("_TintColor", color2);
                }
                lineRenderer.material.color = color1;
                lineRenderer.material.SetColor("_MainColor", color1);
                lineRenderer.material.SetColor("_Color", color1);
                lineRenderer.material.SetColor("_TintColor", color2);

                // This two-key gradient blends color1 at the start into color2 at the end, with
                // alphas taken from each colour. For example, (0.5, 0.7, 1, 1) fades to the darker
                // (0.3, 0.5, 1, 1) along the line.
                lineRenderer.colorGradient = new Gradient
                {
                    colorKeys = new GradientColorKey[]
                    {
                        new GradientColorKey
                        {
                            color = color1,
                            time = 0f
                        },
                        new GradientColorKey
                        {
                            color = color2,
                            time = 1f
                        }
                    },
                    alphaKeys = new GradientAlphaKey[]
                    {
                        new GradientAlphaKey
                        {
                            alpha = color1.a,
                            time = 0f
                        },

                        new GradientAlphaKey
                        {
                            alpha = color2.a,
                            time = 1f
                        }
                    },
                    mode = GradientMode.Blend
                };
                // Start and end colours are set to match the gradient ends.
                lineRenderer.startColor = color1;
                lineRenderer.endColor = color2;
            }
            foreach (TrailRenderer trailRenderer in thingToColor.GetComponentsInChildren<TrailRenderer>())
            {
                foreach (Material material in trailRenderer.materials)
                {
                    material.color = color1;
                    material.SetColor("_MainColor", color1);
                    material.SetColor("_Color", color1);
                    material.SetColor("_TintColor", color2);
                }
                trailRenderer.material.color = color1;
                trailRenderer.material.SetColor("_MainColor", color1);
                trailRenderer.material.SetColor("_Color", color1);
                trailRenderer.material.SetColor("_TintColor", color2);

                // Trails get the same start-to-end gradient as line renderers.
                trailRenderer.colorGradient = new Gradient
                {
                    colorKeys = new GradientColorKey[]
                    {
                        new GradientColorKey
                        {
                            color = color1,
                            time = 0f
                        },
                        new GradientColorKey
                        {
                            color = color2,
                            time = 1f
                        }
                    },
                    alphaKeys = new GradientAlphaKey[]
                    {
                        new GradientAlphaKey
                        {
                            alpha = color1.a,
                            time = 0f
                        },

                        new GradientAlphaKey
                        {
                            alpha = color2.a,
                            time = 1f
                        }
                    },
                    mode = GradientMode.Blend
                };
                trailRenderer.startColor = color1;
                trailRenderer.endColor = color2;
            }
            // Mesh renderers are recoloured only when colorMesh is true; every factory call in
            // this class passes true.
            if (colorMesh)
            {
                foreach (MeshRenderer meshRenderer in thingToColor.GetComponentsInChildren<MeshRenderer>())
                {
                    foreach (Material material in meshRenderer.materials)
                    {
                        material.color = color1;
                        material.SetColor("_MainColor", color1);
                        material.SetColor("_Color", color1);
                        material.SetColor("_TintColor", color2);
                    }
                    meshRenderer.material.color = color1;
                    meshRenderer.material.SetColor("_MainColor", color1);
                    meshRenderer.material.SetColor("_Color", color1);
                    meshRenderer.material.SetColor("_TintColor", color2);
                }
            }
        }


        /// <summary>
        /// Multiplies sizes by widthMult across particle systems, lights, particle renderers and
        /// line and trail renderers, leaving the transform scale alone. With widthMult 0.5, a light
        /// range of 10 becomes 5 and a trail start width of 1 becomes 0.5.
        /// </summary>
        public static void Resize(this GameObject thingToResize, float widthMult)
        {
            foreach (ParticleSystem particleSystem in thingToResize.GetComponentsInChildren<ParticleSystem>())
            {
                var main = particleSystem.main;
                // Reads only the constant part of the start size and writes it back as a constant
                // curve, so 3 with widthMult 1.5 becomes 4.5.
                main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constant * widthMult);
            }
            foreach (Light light in thingToResize.GetComponentsInChildren<Light>())
            {
                light.range *= widthMult;
            }
            foreach (ParticleSystemRenderer particleSystemRenderer in thingToResize.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                // The limits on on-screen particle size are scaled the same way as the start size.
                particleSystemRenderer.maxParticleSize *= widthMult;
                particleSystemRenderer.minParticleSize *= widthMult;
            }
            foreach (LineRenderer lineRenderer in thingToResize.GetComponentsInChildren<LineRenderer>())
            {
                lineRenderer.widthMultiplier *= widthMult;
            }
            foreach (TrailRenderer trailRenderer in thingToResize.GetComponentsInChildren<TrailRenderer>())
            {
                trailRenderer.endWidth *= widthMult;
                trailRenderer.startWidth *= widthMult;
            }
        }

        // Add an effect def to the list
        internal static void AddEffectDef(EffectDef effectDef)
        {
            effectDefs.Add(effectDef);
        }

        // Create an EffectDef, and then add it to the list.
        internal static EffectDef CreateAndAddEffectDef(GameObject effectPrefab, bool donotPool = false)
        {
            // With the default donotPool of false, VFXAttributes is not touched; CloneObject has
            // already set DoNotPool itself.
            if (donotPool)
            {
                var vfxAttributes = effectPrefab.GetComponent<VFXAttributes>();
                if (vfxAttributes == null)
                {
                    vfxAttributes = effectPrefab.AddComponent<VFXAttributes>();
                }
                vfxAttributes.DoNotPool = true;
            }
            var newEffectDef = new EffectDef(effectPrefab);
            // Each call appends a new EffectDef, even when the same prefab is already listed.
            AddEffectDef(newEffectDef);
            return newEffectDef;
        }

        internal static void CreateEffectFromObject(GameObject newEffect, string soundName, bool parentToTransform, bool overrideEffect)
        {
            // Every clone is given a 6-second DestroyOnTimer and a NetworkIdentity before its
            // EffectComponent is configured.
            var destroyOnTimer = newEffect.AddComponent<DestroyOnTimer>();
            destroyOnTimer.duration = 6f;

            newEffect.AddComponent<NetworkIdentity>();

            if (!newEffect.GetComponent<VFXAttributes>())
            {
                var vFXAttributes = newEffect.AddComponent<VFXAttributes>();
                vFXAttributes.vfxPriority = VFXAttributes.VFXPriority.Medium;
            }

            var effectComponent = newEffect.GetComponent<EffectComponent>();
            // The new-component path and the override path write the same settings. Scale is
            // applied, the effect is placed at the referenced transform, parenting follows
            // parentToTransform, the sound comes from soundName and effectIndex is left Invalid.
            if (!effectComponent)
            {
                effectComponent = newEffect.AddComponent<EffectComponent>();
                effectComponent.applyScale = true;
                effectComponent.effectIndex = EffectIndex.Invalid;
                effectComponent.parentToReferencedTransform = parentToTransform;
                effectComponent.positionAtReferencedTransform = true;
                effectComponent.soundName = soundName;
            }
            else if (overrideEffect)
            {
                effectComponent.applyScale = true;
                effectComponent.effectIndex = EffectIndex.Invalid;
                effectComponent.parentToReferencedTransform = parentToTransform;
                effectComponent.positionAtReferencedTransform = true;
                effectComponent.soundName = soundName;
            }

            // The EffectDef is queued last, after all components are in place.
            CreateAndAddEffectDef(newEffect);
        }
        #endregion
    }
}
