/*
 * Small replacement for MonoMod.Cil's ILContext (MonoMod library). It hands on to Harmony: the
 * instructions Harmony gives a transpiler are turned into Cecil instructions for the manipulator,
 * and back. Operands stay the reflection objects Harmony gives; branch targets become ILLabels.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Cecil = Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public static Dictionary<string, OpCode> EmitOpCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Name);
        public static Dictionary<string, Cecil.OpCode> CecilOpCodes = typeof(Cecil.OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (Cecil.OpCode)f.GetValue(null)).ToDictionary(o => o.Name);

        /// <summary>
        /// CodeInstruction.labels is reached through reflection: a netstandard2.1 build compiles against
        /// Harmony's .NET Framework assembly, whose List&lt;Label&gt; it cannot resolve.
        /// </summary>
        public static FieldInfo LabelsField = typeof(CodeInstruction).GetField("labels");

        public MethodBase Method;
        public ILGenerator Generator;
        /// <summary>
        /// A plain List is used, so the Previous and Next links of these Cecil instructions stay
        /// null. In a Cecil method body, the instruction collection keeps those links up to date on
        /// every insert.
        /// </summary>
        public List<Cecil.Instruction> Instrs = new List<Cecil.Instruction>();
        public List<ILLabel> Labels = new List<ILLabel>();
        public Dictionary<Label, ILLabel> LabelsByEmitLabel = new Dictionary<Label, ILLabel>();
        public Dictionary<Cecil.Instruction, List<ExceptionBlock>> Blocks = new Dictionary<Cecil.Instruction, List<ExceptionBlock>>();

        public ILContext(MethodBase method, IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            Method = method;
            Generator = generator;
            foreach (CodeInstruction code in instructions)
            {
                Cecil.Instruction instr = Cecil.Instruction.Create(Cecil.OpCodes.Nop);
                instr.OpCode = CecilOpCodes[code.opcode.Name];
                if (code.operand is Label target)
                {
                    instr.Operand = LabelFor(target);
                }
                else if (code.operand is Label[] targets)
                {
                    instr.Operand = targets.Select(LabelFor).ToArray();
                }
                else
                {
                    instr.Operand = code.operand;
                }
                foreach (Label label in (IList)LabelsField.GetValue(code))
                {
                    LabelFor(label).Target = instr;
                }
                Blocks[instr] = code.blocks;
                Instrs.Add(instr);
            }
        }

        public ILLabel DefineLabel()
        {
            ILLabel label = new ILLabel();
            Labels.Add(label);
            return label;
        }

        public ILLabel LabelFor(Label emitLabel)
        {
            if (!LabelsByEmitLabel.TryGetValue(emitLabel, out ILLabel label))
            {
                label = DefineLabel();
                label.EmitLabel = emitLabel;
                LabelsByEmitLabel[emitLabel] = label;
            }
            return label;
        }

        public Label EmitLabelFor(ILLabel label)
        {
            if (label.EmitLabel == null)
            {
                label.EmitLabel = Generator.DefineLabel();
            }
            return label.EmitLabel.Value;
        }

        /// <summary>
        /// Turns the (changed) instructions back into Harmony's: each label sits on its target, short
        /// branches are written in long form, a local given as an int index becomes Harmony's local
        /// load or store, and an operand on an opcode that takes none is dropped.
        /// </summary>
        public List<CodeInstruction> ToCodeInstructions()
        {
            Dictionary<Cecil.Instruction, CodeInstruction> codes = new Dictionary<Cecil.Instruction, CodeInstruction>();
            foreach (Cecil.Instruction instr in Instrs)
            {
                CodeInstruction code = ToCodeInstruction(instr);
                if (Blocks.TryGetValue(instr, out List<ExceptionBlock> blocks))
                {
                    code.blocks.AddRange(blocks);
                }
                codes[instr] = code;
            }
            foreach (ILLabel label in Labels)
            {
                if (label.Target != null && codes.TryGetValue(label.Target, out CodeInstruction target))
                {
                    ((IList)LabelsField.GetValue(target)).Add(EmitLabelFor(label));
                }
            }
            return Instrs.Select(i => codes[i]).ToList();
        }

        public CodeInstruction ToCodeInstruction(Cecil.Instruction instr)
        {
            OpCode opcode = EmitOpCodes[instr.OpCode.Name];
            object operand = instr.Operand;
            if (opcode.OperandType == OperandType.InlineNone)
            {
                return new CodeInstruction(opcode);
            }
            if (operand is int index && (opcode.Name.StartsWith("ldloc") || opcode.Name.StartsWith("stloc")))
            {
                return opcode.Name.StartsWith("stloc") ? CodeInstruction.StoreLocal(index) : CodeInstruction.LoadLocal(index, opcode.Name.StartsWith("ldloca"));
            }
            if (opcode.OperandType == OperandType.ShortInlineBrTarget)
            {
                opcode = EmitOpCodes[opcode.Name.Substring(0, opcode.Name.Length - 2)];
            }
            if (operand is ILLabel label)
            {
                operand = EmitLabelFor(label);
            }
            else if (operand is ILLabel[] labels)
            {
                operand = labels.Select(EmitLabelFor).ToArray();
            }
            return new CodeInstruction(opcode, operand);
        }
    }
}
