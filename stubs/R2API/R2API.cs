/*
 * Small working replacement for the mod library R2API: named prefab copies kept out of the scene,
 * language tokens, the stat hook (raised inside the game's stat recalculation, its results applied to
 * the stats), reserved damage types, and temporary visual effects that show on a body while their
 * condition holds. The hooks it needs go through the MonoMod replacement.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    [BepInPlugin("com.bepis.r2api", "R2API", "5.0.0")]
    public class R2APIPlugin : BaseUnityPlugin
    {
    }

    public static class PrefabAPI
    {
        private static GameObject holder;

        private static Transform Holder()
        {
            if (!holder)
            {
                holder = new GameObject("PrefabAPIHolder");
                holder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(holder);
            }
            return holder.transform;
        }

        /// <summary>
        /// A copy kept out of the scene under the given name; a networked copy gets a NetworkIdentity.
        /// </summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = UnityEngine.Object.Instantiate(g, Holder());
            clone.name = nameToSet;
            if (registerNetwork && !clone.GetComponent<NetworkIdentity>())
            {
                clone.AddComponent<NetworkIdentity>();
            }
            return clone;
        }

        public static GameObject CreateEmptyPrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.parent = Holder();
            prefab.AddComponent<NetworkIdentity>();
            return prefab;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value)
        {
            Language.SetStringByToken(key, value);
        }
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            /// <summary>
            /// Only three of R2API's many stat fields exist here, and OnRecalculateStats applies
            /// them to the finished stats after the original method has returned.
            /// </summary>
            public float moveSpeedTotalMult = 1f, armorAdd, damageTotalMult = 1f;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        private static Hook hook;
        private static StatHookEventHandler handlers;

        public static event StatHookEventHandler GetStatCoefficients
        {
            add
            {
                hook = hook ?? new Hook(AccessTools.Method(typeof(CharacterBody), "RecalculateStats"), new Action<Action<CharacterBody>, CharacterBody>(OnRecalculateStats));
                handlers += value;
            }
            remove
            {
                handlers -= value;
            }
        }

        private static void OnRecalculateStats(Action<CharacterBody> orig, CharacterBody self)
        {
            orig(self);
            StatHookEventArgs args = new StatHookEventArgs();
            handlers?.Invoke(self, args);
            self.moveSpeed *= args.moveSpeedTotalMult;
            self.armor += args.armorAdd;
            self.damage *= args.damageTotalMult;
        }
    }

    public static class DamageAPI
    {
        public enum ModdedDamageType { }

        private static int reserved;

        public static ModdedDamageType ReserveDamageType()
        {
            return (ModdedDamageType)reserved++;
        }
    }

    public static class TempVisualEffectAPI
    {
        public delegate bool EffectCondition(CharacterBody body);

        private class TemporaryEffect
        {
            public GameObject prefab;
            public EffectCondition condition;
            public Dictionary<CharacterBody, GameObject> instances = new Dictionary<CharacterBody, GameObject>();
        }

        private static Hook hook;
        private static readonly List<TemporaryEffect> effects = new List<TemporaryEffect>();

        public static bool AddTemporaryVisualEffect(GameObject effectPrefab, EffectCondition condition)
        {
            hook = hook ?? new Hook(AccessTools.Method(typeof(CharacterBody), "UpdateAllTemporaryVisualEffects"), new Action<Action<CharacterBody>, CharacterBody>(OnUpdateAllTemporaryVisualEffects));
            effects.Add(new TemporaryEffect { prefab = effectPrefab, condition = condition });
            // This always returns true and never checks the prefab, whereas R2API returns false
            // for a prefab without a TemporaryVisualEffect component.
            return true;
        }

        private static void OnUpdateAllTemporaryVisualEffects(Action<CharacterBody> orig, CharacterBody self)
        {
            orig(self);
            foreach (TemporaryEffect effect in effects)
            {
                effect.instances.TryGetValue(self, out GameObject instance);
                bool active = effect.condition(self);
                if (active && !instance)
                {
                    instance = UnityEngine.Object.Instantiate(effect.prefab, self.transform.position, Quaternion.identity);
                    instance.transform.parent = self.transform;
                    effect.instances[self] = instance;
                }
                else if (!active && instance)
                {
                    UnityEngine.Object.Destroy(instance);
                    effect.instances.Remove(self);
                }
            }
        }
    }
}
