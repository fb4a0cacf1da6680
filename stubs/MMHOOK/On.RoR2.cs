/*
 * Small replacement for MMHOOK, the generated hook assembly (namespace On.RoR2), which hands on to
 * Harmony through the MonoMod replacement: adding a handler to an event creates a Hook on the game
 * method, removing it disposes that Hook.
 */
using System.Collections.Generic;
using HarmonyLib;
using MonoMod.RuntimeDetour;

namespace On.RoR2
{
    public static class Stage
    {
    }

    public static class SetStateOnHurt
    {
        public delegate void orig_SetFrozen(global::RoR2.SetStateOnHurt self, float duration);
        public delegate void hook_SetFrozen(orig_SetFrozen orig, global::RoR2.SetStateOnHurt self, float duration);

        public static List<Hook> SetFrozenHooks = new List<Hook>();

        public static event hook_SetFrozen SetFrozen
        {
            add
            {
                SetFrozenHooks.Add(new Hook(AccessTools.Method(typeof(global::RoR2.SetStateOnHurt), "SetFrozen"), value));
            }
            remove
            {
                int index = SetFrozenHooks.FindLastIndex(h => h.Handler.Equals(value));
                if (index >= 0)
                {
                    SetFrozenHooks[index].Dispose();
                    SetFrozenHooks.RemoveAt(index);
                }
            }
        }
    }
}
