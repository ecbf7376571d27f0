using System.Collections;

namespace RABE.Collections
{
    /// <summary>
    /// Instructions of a Code listing (slot 0 null) or the uses that FindUses found (from slot 0).
    /// foreach yields every instruction that is not null.
    /// </summary>
    public class InstructionCollection : IEnumerable
    {
        private jInstruction[] instructions;

        public InstructionCollection(jInstruction[] instrs)
        {
            this.instructions = instrs;
        }

        public jInstruction[] GetInstructions()
        {
            return this.instructions;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (jInstruction instruction in instructions)
                if (instruction != null)
                    yield return instruction;
        }
    }
}
