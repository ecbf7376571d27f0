/*
 * The Synthetic attribute, with only the inherited name index and length.
 */
namespace RABE.Attributes
{
    public class Synthetic : DefaultAttribute
    {
        public Synthetic(jClass _javClass) : base(_javClass) { }
    }
}
