/*
 * The Deprecated attribute, with only the inherited name index and length.
 */
namespace RABE.Attributes
{
    public class Deprecated : DefaultAttribute
    {
        public Deprecated(jClass _javClass) : base(_javClass) { }
    }
}
