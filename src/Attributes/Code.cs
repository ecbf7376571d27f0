using RABE.Collections;

namespace RABE.Attributes
{
    /// <summary>
    /// A method's Code attribute: its bytecode, as bytes, as instructions and as a listing.
    /// </summary>
    public class Code : DefaultAttribute
    {
        public ushort MaxStack;
        public ushort MaxLocals;
        public uint CodeLength;
        public byte[] CodeByte;
        /// <summary>
        /// The listing: one instruction a line, as jInstruction.ToString writes it.
        /// </summary>
        public string CodeStr;
        public InstructionCollection Instructions;
        public ushort ExceptionTableLength;
        public jExceptionTable[] ExceptionTable;
        public ushort AttributesCount;
        public DefaultAttribute[] Attributes;

        public Code(jClass _javClass) : base(_javClass) { }
    }
}
