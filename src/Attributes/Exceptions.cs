namespace RABE.Attributes
{
    /// <summary>
    /// The exceptions a method declares: pool indexes of their classes.
    /// </summary>
    public class Exceptions : DefaultAttribute
    {
        public ushort NumberOfExceptions;
        public ushort[] ExceptionTable;

        public Exceptions(jClass _javClass) : base(_javClass) { }
    }
}
