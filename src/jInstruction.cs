using System.Collections.Generic;

namespace RABE
{
    /// <summary>
    /// One instruction of a method's bytecode, with its operands.
    /// </summary>
    public class jInstruction
    {
        public jClass javClass;
        public jMethod Method;
        public byte Opcode;

        /// <summary>
        /// The offset from the start of the code array (the pc).
        /// </summary>
        public long HexPos;
        /// <summary>
        /// Counts the method's instructions from 1; not a source line.
        /// </summary>
        public int LineNumer;
        public jInstruction PreviousInstrucion;
        public jInstruction NextInstrucion;
        public uint[] Params;
        public Constants.EntryTypes ParamsType;

        public jInstruction(jClass _javClass, byte opcode, jMethod method)
        {
            javClass = _javClass;
            Opcode = opcode;
            Method = method;
            ParamsType = Constants.OpcodeEntryTypes[opcode];
        }

        /// <summary>
        /// The listing line that AddMethod assembles back: the mnemonic, then each operand in
        /// decimal. Short and Int operands are signed, for example "goto -12" or "sipush -300".
        /// </summary>
        public override string ToString()
        {
            string line = Constants.Opcode_Names[Opcode];
            if (Params == null) { return line; }
            List<Constants.Vars> types = Constants.OpcodeTypes[Opcode];
            for (int p = 0; p < Params.Length; p++)
            {
                if (types[p] == Constants.Vars.Short) { line += " " + (short)Params[p]; }
                else if (types[p] == Constants.Vars.Int) { line += " " + (int)Params[p]; }
                else { line += " " + Params[p]; }
            }
            return line;
        }
    }
}
