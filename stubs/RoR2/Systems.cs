/*
 * Stand-in for the game's smaller systems (plain, not the game): content packs and the content
 * manager's loading steps, skill definitions, orbs that arrive after their duration, the AI parts
 * the boss tuning reads, delayed events, expansions, and the screen-damage types. The last block
 * gives the namespaces the plug-in imports without using one placeholder each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class NamedAssetCollection<T>
    {
        private readonly List<T> assets = new List<T>();

        public int Length => assets.Count;
        public T this[int index] => assets[index];

        public void Add(T[] newAssets)
        {
            assets.AddRange(newAssets);
        }
    }

    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();

        /// <summary>
        /// Only the identifier and these three collections are carried over here. The game's
        /// ContentPack.Copy covers every asset collection a pack has.
        /// </summary>
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.effectDefs.Add(ToArray(src.effectDefs));
            dest.buffDefs.Add(ToArray(src.buffDefs));
            dest.projectilePrefabs.Add(ToArray(src.projectilePrefabs));
        }

        private static T[] ToArray<T>(NamedAssetCollection<T> collection)
        {
            T[] array = new T[collection.Length];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = collection[i];
            }
            return array;
        }
    }

    public class LoadStaticContentAsyncArgs
    {
        public float progress;

        public void ReportProgress(float progress)
        {
            this.progress = progress;
        }
    }

    public class GetContentPackAsyncArgs : LoadStaticContentAsyncArgs
    {
        public ContentPack output = new ContentPack();
    }

    public class FinalizeAsyncArgs : LoadStaticContentAsyncArgs
    {
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static Action<AddContentPackProviderDelegate> collectContentPackProviders;

        /// <summary>
        /// Collects the providers, then runs each one's three loading steps to their end and
        /// returns the packs they generated.
        /// </summary>
        public static List<ContentPack> LoadContentPacks()
        {
            List<IContentPackProvider> providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            List<ContentPack> packs = new List<ContentPack>();
            // Providers are handled one after another, and each loading step is driven to its end
            // at once within this call. The game spreads loading over frames behind its loading
            // screen.
            foreach (IContentPackProvider provider in providers)
            {
                GetContentPackAsyncArgs generateArgs = new GetContentPackAsyncArgs();
                RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                RunToEnd(provider.GenerateContentPackAsync(generateArgs));
                RunToEnd(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                packs.Add(generateArgs.output);
            }
            return packs;
        }

        private static void RunToEnd(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1;
        public bool fullRestockOnAssign;
    }
}

namespace RoR2.Orbs
{
    public class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;
        public float timeUntilArrival;

        public float distanceToTarget => target ? Vector3.Distance(origin, target.transform.position) : 0f;

        public virtual void Begin()
        {
        }

        public virtual void OnArrival()
        {
        }
    }

    /// <summary>
    /// Begins each orb when it is added and has it arrive once its duration has passed.
    /// </summary>
    public class OrbManager : MonoBehaviour
    {
        private static OrbManager _instance;

        public List<Orb> travellingOrbs = new List<Orb>();

        public static OrbManager instance => _instance ? _instance : (_instance = new GameObject("OrbManager").AddComponent<OrbManager>());

        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orb.timeUntilArrival = orb.duration;
            travellingOrbs.Add(orb);
        }

        private void FixedUpdate()
        {
            foreach (Orb orb in travellingOrbs.ToArray())
            {
                orb.timeUntilArrival -= Time.fixedDeltaTime;
                if (orb.timeUntilArrival <= 0f)
                {
                    travellingOrbs.Remove(orb);
                    orb.OnArrival();
                }
            }
        }
    }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public CharacterBody characterBody;
        }

        public bool prioritizePlayers;
        public Target currentEnemy;
    }

    public class AISkillDriver : MonoBehaviour
    {
        public string customName;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public float maxDistance = float.PositiveInfinity;
    }
}

namespace RoR2.EntityLogic
{
    public class DelayedEvent : MonoBehaviour
    {
        public UnityEvent action = new UnityEvent();

        public void Call()
        {
            action.Invoke();
        }
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject
    {
    }

    public static class ExpansionCatalog
    {
        private static readonly ExpansionDef[] expansionDefs =
        {
            new ExpansionDef { name = "DLC1" }, new ExpansionDef { name = "DLC2" }, new ExpansionDef { name = "DLC3" }, new ExpansionDef { name = "DLC4" }
        };

        public static ExpansionDef FindByName(string expansionName)
        {
            return Array.Find(expansionDefs, e => e.name == expansionName);
        }
    }
}

namespace RoR2.PostProcessing
{
    public struct ScreenDamageData
    {
        public Color color;
        public float distortionStrength, desaturationStrength, tintStrength;
        public bool combineAdditively;

        public ScreenDamageData(Color color, float distortionStrength, float desaturationStrength, float tintStrength, bool combineAdditively)
        {
            this.color = color;
            this.distortionStrength = distortionStrength;
            this.desaturationStrength = desaturationStrength;
            this.tintStrength = tintStrength;
            this.combineAdditively = combineAdditively;
        }
    }

    public class ScreenDamage
    {
        public float DistortionScale = 1f, DistortionPower = 1f, TintScale = 1f, TintPower = 1f;
        public float debugHealthPercentage, debugDistortionValue, debugDesatValue, debugTintValue;
        public bool useDebugValues;
    }

    public abstract class ScreenDamageCalculator
    {
        public abstract ScreenDamageData screenDamageData { get; }

        public abstract void CalculateScreenDamage(ScreenDamage screenDamage, HealthComponent targetHealthComponent);

        public virtual void End()
        {
        }
    }
}

namespace RoR2.Artifacts
{
    internal class Placeholder
    {
    }
}

namespace RoR2.Stats
{
    internal class Placeholder
    {
    }
}

namespace RoR2.UI
{
    internal class Placeholder
    {
    }
}

namespace RoR2.Karma
{
    internal class Placeholder
    {
    }
}
