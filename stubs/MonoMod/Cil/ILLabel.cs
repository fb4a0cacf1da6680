/*
 * Small replacement for MonoMod.Cil's ILLabel and MoveType (MonoMod library). It hands on to Harmony:
 * a label becomes a Harmony (reflection-emit) label on its target when the code is turned back.
 */
using System.Reflection.Emit;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public class ILLabel
    {
        public Instruction Target;
        /// <summary>
        /// The Harmony label this label stands for: the original's, or one defined when it is turned back.
        /// </summary>
        public Label? EmitLabel;
    }

    public enum MoveType
    {
        Before,
        After,
        AfterLabel
    }
}
