namespace RABE.Attributes
{
    /// <summary>
    /// What every attribute has: the pool index of its name and the length of its body.
    /// </summary>
    public class DefaultAttribute
    {
        public jClass javClass;
        public ushort NameIndex;
        public uint Length;

        public DefaultAttribute(jClass _javClass)
        {
            javClass = _javClass;
        }
    }
}
