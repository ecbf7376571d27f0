namespace RABE.Attributes
{
    /// <summary>
    /// An attribute kept raw: its body's bytes as chars, and where it starts in the class file.
    /// </summary>
    public class ConstantValue : DefaultAttribute
    {
        public string Info;
        public long hexStart;

        public ConstantValue(jClass _javClass) : base(_javClass) { }
    }
}
