/*
 * Small replacement for MonoMod.Cil's ILCursor (MonoMod library). It hands on to Harmony: it moves over
 * and inserts into the instructions that ILHook's Harmony transpiler hands to the manipulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public class ILCursor
    {
        public ILContext Context;
        /// <summary>
        /// The cursor sits before Instrs[Index] (after the last instruction when Index is Instrs.Count).
        /// </summary>
        public int Index;

        public ILCursor(ILContext context)
        {
            Context = context;
        }

        public Instruction Next
        {
            get { return Index < Context.Instrs.Count ? Context.Instrs[Index] : null; }
        }

        public bool TryGotoNext(params Func<Instruction, bool>[] predicates)
        {
            return TryGotoNext(MoveType.Before, predicates);
        }

        /// <summary>
        /// Finds the first run of consecutive instructions, from the cursor on, that the predicates
        /// accept one by one. The cursor then sits after the run (MoveType.After) or before it; if
        /// there is no such run, it does not move.
        /// </summary>
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            List<Instruction> instrs = Context.Instrs;
            for (int start = Index; start + predicates.Length <= instrs.Count; start++)
            {
                int matched = 0;
                while (matched < predicates.Length && predicates[matched](instrs[start + matched]))
                {
                    matched++;
                }
                if (matched == predicates.Length)
                {
                    Index = moveType == MoveType.After ? start + matched : start;
                    return true;
                }
            }
            return false;
        }

        public ILLabel DefineLabel()
        {
            return Context.DefineLabel();
        }

        public ILCursor Emit(OpCode opcode)
        {
            return Insert(opcode, null);
        }

        /// <summary>
        /// With ldloc or stloc, the int is a local's index.
        /// </summary>
        public ILCursor Emit(OpCode opcode, int value)
        {
            return Insert(opcode, value);
        }

        public ILCursor Emit(OpCode opcode, ILLabel label)
        {
            return Insert(opcode, label);
        }

        /// <summary>
        /// Emits a call of the delegate (an Action or Func with up to 4 parameters): its arguments
        /// are taken from the stack and its result, if any, is left there.
        /// </summary>
        public ILCursor EmitDelegate<T>(T callback) where T : Delegate
        {
            MethodInfo invoke = typeof(T).GetMethod("Invoke");
            List<Type> types = invoke.GetParameters().Select(p => p.ParameterType).ToList();
            string name = (invoke.ReturnType == typeof(void) ? "Action" : "Func") + types.Count;
            if (invoke.ReturnType != typeof(void))
            {
                types.Add(invoke.ReturnType);
            }
            MethodInfo invoker = typeof(DelegateInvokers).GetMethod(name);
            if (types.Count > 0)
            {
                invoker = invoker.MakeGenericMethod(types.ToArray());
            }
            Insert(OpCodes.Ldc_I4, DelegateInvokers.Register(callback));
            return Insert(OpCodes.Call, invoker);
        }

        /// <summary>
        /// Inserts an instruction at the cursor and moves the cursor past it.
        /// </summary>
        public ILCursor Insert(OpCode opcode, object operand)
        {
            Instruction instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = opcode;
            instr.Operand = operand;
            Context.Instrs.Insert(Index, instr);
            Index++;
            return this;
        }
    }
}
