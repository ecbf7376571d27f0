/*
 * Pairs a name with a raw byte array, both stored by the constructor exactly as given.
 */
using RABE.Attributes;
using RABE.Collections;

namespace RABE
{
    public class OtherFile
    {
        public string name;
        public byte[] hex;

        public OtherFile(string name, byte[] hex)
        {
            this.name = name;
            this.hex = hex;
        }
    }
}
