using System.Collections;

namespace RABE.Collections
{
    /// <summary>
    /// The fields of a class. Slot 0 is null, so fields are numbered from 1 as in the other
    /// collections, and foreach starts at 1.
    /// </summary>
    public class FieldCollection : IEnumerable
    {
        private jField[] fields;

        public FieldCollection(jField[] flds)
        {
            this.fields = flds;
        }

        public jField[] GetFields()
        {
            return this.fields;
        }

        public jField this[int index]
        {
            get
            {
                return fields[index];
            }
        }

        public int Length { get { return fields.Length; } }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i < fields.Length; i++)
                yield return fields[i];
        }
    }
}
