/*
 * Stand-in for the game's run, stage, rule, pickup and event plumbing (plain, not the game). The
 * game's global events are plain delegate fields that the host (example or test) invokes; the scene
 * singletons take their instance when they wake.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public static class RoR2Application
    {
        public static Action onLoad;
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetStringByToken(string token, string text)
        {
            strings[token] = text;
        }

        public static string GetString(string token)
        {
            return strings.TryGetValue(token, out string text) ? text : token;
        }
    }

    public interface IInteractable
    {
    }

    public class Interactor : MonoBehaviour
    {
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static Action<Interactor, IInteractable, GameObject> OnInteractionsGlobal;
        public static Action<DamageReport> onCharacterDeathServer;

        /// <summary>
        /// A landing faster than 38 units a second costs up to 60% of full health, unless the body
        /// is immune to fall damage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCharacterHitGroundServer(CharacterBody characterBody, CharacterMotor.HitGroundInfo hitGroundInfo)
        {
            float impactSpeed = -hitGroundInfo.velocity.y;
            if (impactSpeed > 38f && characterBody.healthComponent && !IsImmuneToFallDamage(characterBody))
            {
                float damage = characterBody.healthComponent.fullCombinedHealth * Mathf.Min((impactSpeed - 38f) / 23f, 1f) * 0.6f;
                characterBody.healthComponent.TakeDamage(new DamageInfo { damage = damage, position = hitGroundInfo.position, damageType = DamageType.NonLethal | DamageType.FallDamage });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsImmuneToFallDamage(CharacterBody body)
        {
            return body.ignoreFallDamage;
        }
    }

    public struct PickupIndex
    {
        public int value;

        public PickupIndex(int value)
        {
            this.value = value;
        }
    }

    public class PickupDef
    {
        public ItemIndex itemIndex = ItemIndex.None;
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public bool isRental;
    }

    /// <summary>
    /// One pickup per item, numbered like the items.
    /// </summary>
    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex)
        {
            return new PickupIndex((int)itemIndex);
        }

        public static PickupDef GetPickupDef(PickupIndex pickupIndex)
        {
            // Only item pickups exist here, so any value below zero or at or past the item count
            // gives null. The game's catalog also holds equipment and other pickups.
            return pickupIndex.value >= 0 && pickupIndex.value < (int)ItemIndex.Count ? new PickupDef { itemIndex = (ItemIndex)pickupIndex.value } : null;
        }
    }

    public static class GenericPickupController
    {
        public static Action<CharacterBody, UniquePickup> onPickupConsumed;
    }

    public class RuleDef
    {
        public string globalName;
        public int defaultChoiceIndex;
    }

    public static class RuleCatalog
    {
        public static readonly List<RuleDef> allRuleDefs = new List<RuleDef>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddRule(RuleDef ruleDef)
        {
            allRuleDefs.Add(ruleDef);
        }

        public static RuleDef FindRuleDef(string globalName)
        {
            return allRuleDefs.Find(r => r.globalName == globalName);
        }
    }

    public class SceneDef : ScriptableObject
    {
        public string cachedName;
    }

    public class SceneCollection : ScriptableObject
    {
        public struct SceneEntry
        {
            public SceneDef sceneDef;
        }

        public SceneEntry[] sceneEntries = new SceneEntry[0];
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance;
        public static Action<Stage> onStageStartGlobal;

        public SceneDef sceneDef;

        private void Awake()
        {
            instance = this;
        }
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance;

        private void Awake()
        {
            instance = this;
        }
    }

    public class MoonBatteryMissionController : MonoBehaviour
    {
        public static MoonBatteryMissionController instance;

        public int _numChargedBatteries;

        private void Awake()
        {
            instance = this;
        }
    }

    public class Xoroshiro128Plus
    {
        public ulong seed;

        public Xoroshiro128Plus(ulong seed)
        {
            this.seed = seed;
        }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;

        public Xoroshiro128Plus runRNG = new Xoroshiro128Plus(0);
        public int stageClearCount;

        private void Awake()
        {
            instance = this;
        }
    }

    public class PhaseCounter : MonoBehaviour
    {
        public static PhaseCounter instance;

        public int phase = 1;

        private void Awake()
        {
            instance = this;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class NetworkUser : MonoBehaviour
    {
        private static readonly List<NetworkUser> instancesList = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instancesList.AsReadOnly();

        public List<UnlockableDef> unlockables = new List<UnlockableDef>();

        private void Awake()
        {
            instancesList.Add(this);
        }

        private void OnDestroy()
        {
            instancesList.Remove(this);
        }
    }

    public class ShrineCleanseBehavior : MonoBehaviour
    {
    }

    public class SeerStationController : MonoBehaviour
    {
    }

    public class ShrineColossusAccessBehavior : MonoBehaviour
    {
    }

    public class ShrineRestackBehavior : MonoBehaviour
    {
    }
}
