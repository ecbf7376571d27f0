namespace RABE
{
    /// <summary>
    /// One entry of a Code attribute's exception table: the pc range it guards, its handler's pc
    /// and the pool index of the class it catches (0 catches all).
    /// </summary>
    public class jExceptionTable
    {
        public jClass javClass;
        public short StartPc;
        public short EndPc;
        public short HandlerPc;
        public short CatchType;

        public jExceptionTable(jClass _javClass)
        {
            javClass = _javClass;
        }
    }
}
