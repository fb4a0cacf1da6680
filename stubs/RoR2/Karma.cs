/*
 * Stand-in for the game's karma system (plain, not the game): trigger definitions keyed by
 * identifier, and a karma manager that adds a fired trigger's reward. A trigger whose type says it is
 * not repeatable counts once. The manager starts out holding two triggers of the game's own, which
 * a plug-in may replace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterKarmaTriggerAttribute : Attribute
    {
        public string identifier;
        public int karmaReward;
        public string requiredExpansionName;

        public RegisterKarmaTriggerAttribute(string identifier, int karmaReward, string requiredExpansionName)
        {
            this.identifier = identifier;
            this.karmaReward = karmaReward;
            this.requiredExpansionName = requiredExpansionName;
        }
    }

    public class BaseKarmaTrigger
    {
        public virtual bool IsRepeatable()
        {
            return false;
        }
    }

    public struct KarmaTriggerIndex
    {
        public int intValue;
    }

    public class KarmaTriggerDef
    {
        public string identifier;
        public int baseKarmaReward;
        public ExpansionDef requiredExpansion;
        public Type type;
        public KarmaTriggerIndex karmaTriggerIndex;
    }

    public class KarmaManager : MonoBehaviour
    {
        public static KarmaManager instance;

        public static List<KarmaTriggerDef> karmaTriggers = new List<KarmaTriggerDef>
        {
            new KarmaTriggerDef { identifier = "GameStageClearTrigger", baseKarmaReward = 1, type = typeof(BaseKarmaTrigger) },
            new KarmaTriggerDef { identifier = "GameBossKillTrigger", baseKarmaReward = 2, type = typeof(BaseKarmaTrigger) }
        };
        public static Dictionary<string, KarmaTriggerDef> triggerNamesToDefs = new Dictionary<string, KarmaTriggerDef>
        {
            { karmaTriggers[0].identifier, karmaTriggers[0] },
            { karmaTriggers[1].identifier, karmaTriggers[1] }
        };

        public int karma;
        public List<string> firedTriggers = new List<string>();

        public int GetEffectiveKarma()
        {
            return karma;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            instance = this;
        }

        public bool TriggerKarmaEvent(string identifier)
        {
            if (!triggerNamesToDefs.TryGetValue(identifier, out KarmaTriggerDef def))
            {
                return false;
            }
            bool repeatable = ((BaseKarmaTrigger)Activator.CreateInstance(def.type)).IsRepeatable();
            if (!repeatable && firedTriggers.Contains(identifier))
            {
                return false;
            }
            firedTriggers.Add(identifier);
            karma += def.baseKarmaReward;
            return true;
        }
    }
}
