/*
 * Small replacement for MonoMod.Cil's instruction matchers (MonoMod library), which hands on to
 * Harmony: they test the Cecil instructions made from Harmony's, whose operands are reflection
 * objects (MethodInfo, FieldInfo, LocalBuilder, numbers) or ILLabels.
 */
using System;
using System.Reflection;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public static class InstructionMatchers
    {
        public static bool MatchCall(this Instruction instr, Type type, string name)
        {
            return instr.OpCode.Code == Code.Call && IsMember(instr.Operand, type, name);
        }

        public static bool MatchCallvirt<T>(this Instruction instr, string name)
        {
            return instr.OpCode.Code == Code.Callvirt && IsMember(instr.Operand, typeof(T), name);
        }

        public static bool MatchLdfld(this Instruction instr, Type type, string name)
        {
            return instr.OpCode.Code == Code.Ldfld && IsMember(instr.Operand, type, name);
        }

        public static bool MatchStfld(this Instruction instr, Type type, string name)
        {
            return instr.OpCode.Code == Code.Stfld && IsMember(instr.Operand, type, name);
        }

        public static bool MatchLdsfld(this Instruction instr, Type type, string name)
        {
            return instr.OpCode.Code == Code.Ldsfld && IsMember(instr.Operand, type, name);
        }

        /// <summary>
        /// The member must be declared on exactly that type.
        /// </summary>
        public static bool IsMember(object operand, Type type, string name)
        {
            return operand is MemberInfo member && member.DeclaringType == type && member.Name == name;
        }

        public static bool MatchLdloc(this Instruction instr, out int index)
        {
            return MatchLocal(instr, Code.Ldloc_0, Code.Ldloc_3, Code.Ldloc_S, Code.Ldloc, out index);
        }

        public static bool MatchStloc(this Instruction instr, out int index)
        {
            return MatchLocal(instr, Code.Stloc_0, Code.Stloc_3, Code.Stloc_S, Code.Stloc, out index);
        }

        /// <summary>
        /// Matches the forms first..last (index fixed by the opcode), the short and the long form.
        /// </summary>
        public static bool MatchLocal(Instruction instr, Code first, Code last, Code shortForm, Code longForm, out int index)
        {
            Code code = instr.OpCode.Code;
            if (code >= first && code <= last)
            {
                index = code - first;
                return true;
            }
            if (code == shortForm || code == longForm)
            {
                index = instr.Operand is LocalVariableInfo local ? local.LocalIndex : Convert.ToInt32(instr.Operand);
                return true;
            }
            index = -1;
            return false;
        }

        public static bool MatchLdcI4(this Instruction instr, int value)
        {
            Code code = instr.OpCode.Code;
            if (code >= Code.Ldc_I4_M1 && code <= Code.Ldc_I4_8)
            {
                return code - Code.Ldc_I4_0 == value;
            }
            return (code == Code.Ldc_I4_S || code == Code.Ldc_I4) && Convert.ToInt32(instr.Operand) == value;
        }

        public static bool MatchLdcR4(this Instruction instr, float value)
        {
            return instr.OpCode.Code == Code.Ldc_R4 && instr.Operand is float f && f == value;
        }

        public static bool MatchAdd(this Instruction instr)
        {
            return instr.OpCode.Code == Code.Add;
        }

        public static bool MatchBrfalse(this Instruction instr, out ILLabel label)
        {
            return MatchBranch(instr, Code.Brfalse_S, Code.Brfalse, out label);
        }

        public static bool MatchBneUn(this Instruction instr, out ILLabel label)
        {
            return MatchBranch(instr, Code.Bne_Un_S, Code.Bne_Un, out label);
        }

        public static bool MatchBranch(Instruction instr, Code shortForm, Code longForm, out ILLabel label)
        {
            bool matched = instr.OpCode.Code == shortForm || instr.OpCode.Code == longForm;
            label = matched ? instr.Operand as ILLabel : null;
            return matched;
        }
    }
}
