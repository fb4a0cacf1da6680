/*
 * Holds stateless helpers: reflection lookups, component logging, stat-stacking arithmetic,
 * tooltip text and timed-buff control. Nothing here keeps state between calls.
 */
using System;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using EntityStates;

namespace PrimordialMithrix.Modules
{
    public static class Utils
    {
        /// <summary>
        /// ~BindingFlags.Default sets every flag, so the search covers public, non-public, static
        /// and instance members. It scans the methods of nested types whose names contain
        /// "&lt;&gt;", plus methods of t whose names contain "&lt;", and returns them sorted by
        /// name so the order is stable.
        /// </summary>
        public static List<MethodInfo> GetAnonymousMethods(Type t, string methodName)
        {
            List<MethodInfo> anonymousMethods = new List<MethodInfo>();

            Type[] nestedTypes = t.GetNestedTypes(~BindingFlags.Default);
            foreach (Type nested in nestedTypes)
            {
                if (nested.Name.Contains("<>"))
                {
                    foreach (MethodInfo subm in nested.GetMethods(~BindingFlags.Default))
                    {
                        if (subm.Name.Contains(methodName))
                        {
                            anonymousMethods.Add(subm);
                        }
                    }
                }
            }

            MethodInfo[] methods = t.GetMethods(~BindingFlags.Default);
            foreach (MethodInfo subm in methods)
            {
                if (subm.Name.Contains("<"))
                {
                    if (subm.Name.Contains(methodName))
                    {
                        anonymousMethods.Add(subm);
                    }
                }
            }

            return anonymousMethods.OrderBy(m => m.Name).ToList();
        }

        /// <summary>
        /// Logs every component on the object and on all its children through Log.Message, so
        /// Log.Init must already have run.
        /// </summary>
        public static void DumpComponents(GameObject gameObject)
        {
            Component[] components = gameObject.GetComponentsInChildren(typeof(Component));
            foreach (Component c in components)
            {
                Log.Message(c);
            }
        }

        /// <summary>
        /// With num 5 and type "%" this returns " &lt;style=cStack&gt;(+5% per
        /// stack)&lt;/style&gt;". A negative num keeps its own minus sign, and zero gives an empty
        /// string.
        /// </summary>
        public static string GetStackDesc(float num, string type)
        {
            if (num > 0)
            {
                return $" <style=cStack>(+{num}{type} per stack)</style>";
            }
            else if (num < 0)
            {
                return $" <style=cStack>({num}{type} per stack)</style>";
            }

            return "";
        }

        /// <summary>
        /// Copies the body's current stats into the state. Without a body the state keeps whatever
        /// stat values it already held.
        /// </summary>
        public static void OrigOnEnter(BaseState self)
        {
            if (self.characterBody)
            {
                self.attackSpeedStat = self.characterBody.attackSpeed;
                self.damageStat = self.characterBody.damage;
                self.critStat = self.characterBody.crit;
                self.moveSpeedStat = self.characterBody.moveSpeed;
            }
        }

        // Gets the stacked stats from baseStat to desired stat
        // Ex: Stacked damage from 12 -> 13, 12 = desired stat (base), 13 = stackStat      
        public static float GetStackedStats(float baseStat, float stackStat, int itemCount)
        {
            // The result is base + stack × (count − 1). For example, base 12, stack 1 and count 3
            // give 11 + 3 = 14, and a count of 1 always returns base.
            return (baseStat - stackStat) + (stackStat * itemCount);
        }

        public static int GetStackedStatsInt(int baseStat, int stackStat, int itemCount)
        {
            return (baseStat - stackStat) + (stackStat * itemCount);
        }

        // 50% -> 1 - (1 - 0.5) (1 + 1 - (1 - 0.5)) / (1 - (1 - 0.5)) - 2
        public static float ConvertReductionIntoStackingDivision(float baseFraction, int itemCount)
        {
            // This works out to 1 + (count − 1) × f / (1 − f). For f = 0.5 the complement is 0.5
            // and div is 1.5 / 0.5 − 2 = 1, so three items give 1 × 2 + 1 = 3.
            float complement = 1f - baseFraction;
            float div = (1 + complement) / complement - 2;
            div *= (itemCount - 1);
            div += 1;

            return div;
        }

        // Adds timed buffs that have a decay rate (ex: add 5 seconds -> buff for 5 seconds, turn into 4 seconds next second, then 3, then 2... etc.)
        public static void AddDecayingBuff(CharacterBody body, BuffIndex buffIndex, float duration, float decayRate, int maxStacks = int.MaxValue)
        { 
            if (body != null)
            {
                // Limit stack here         
                if (body.GetBuffCount(buffIndex) < maxStacks)
                {
                    body.AddTimedBuff(buffIndex, duration);
                }

                int i = 0;
                // Matching entries get rising timers in list order. With duration 5 and decay 1,
                // three stacks get 5, 6 and 7 s, so one stack expires per second.
                foreach (var buff in body.timedBuffs)
                {
                    if (buff.buffIndex == buffIndex)
                    {
                        buff.totalDuration = duration + (decayRate * i);
                        buff.timer = duration + (decayRate * i);
                        i++;
                    }
                }
            }
        }

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            // The object cast makes this a plain reference check rather than Unity's overloaded
            // equality.
            if ((object)component == null)
            {
                component = gameObject.AddComponent<T>();
            }

            return component;
        }
    }
}
