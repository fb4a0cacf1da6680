/*
 * Small replacement for MonoMod.RuntimeDetour's ILHook (MonoMod library). It hands on to Harmony: a
 * transpiler on the method runs the manipulators over its instructions, seen as Cecil instructions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using MonoMod.Cil;

namespace MonoMod.RuntimeDetour
{
    public class ILHook
    {
        public static Dictionary<RuntimeMethodHandle, List<ILContext.Manipulator>> Manipulators = new Dictionary<RuntimeMethodHandle, List<ILContext.Manipulator>>();

        public MethodBase Method;
        public ILContext.Manipulator Manipulator;

        public ILHook(MethodBase method, ILContext.Manipulator manipulator)
        {
            Method = method;
            Manipulator = manipulator;
            MethodInfo transpiler = typeof(ILHook).GetMethod(nameof(Transpiler));
            if (Manipulators.TryGetValue(method.MethodHandle, out List<ILContext.Manipulator> manipulators))
            {
                // Patched again below, so that the new manipulator runs along with the older ones.
                Hook.Harmony.Unpatch(method, transpiler);
            }
            else
            {
                manipulators = new List<ILContext.Manipulator>();
                Manipulators[method.MethodHandle] = manipulators;
            }
            manipulators.Add(manipulator);
            Hook.Harmony.Patch(method, transpiler: new HarmonyMethod(transpiler));
        }

        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
        {
            ILContext il = new ILContext(original, instructions, generator);
            foreach (ILContext.Manipulator manipulator in Manipulators[original.MethodHandle])
            {
                manipulator(il);
            }
            return il.ToCodeInstructions();
        }
    }
}
