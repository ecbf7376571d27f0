/*
 * Wraps an array of jMethod objects with a name lookup, indexers for each integer type, and its
 * own enumerator. The collection serves as its own enumerator through one shared position field,
 * which GetEnumerator resets to 0 before returning this, so overlapping enumerations over one
 * instance disturb each other. GetMethods hands out the stored array itself, not a copy.
 */
using System;
using System.Collections;
using System.Linq;

namespace RABE.Collections
{
    public class MethodCollection : IEnumerable, IEnumerator
    {
        private jMethod[] methods;

        private int position;

        public MethodCollection(jMethod[] meths)
        {
            this.methods = meths;
        }

        public jMethod[] GetMethods()
        {
            return this.methods;
        }

        /// <summary>
        /// Compares Name alone and returns the first hit, so among methods that share a name the
        /// earliest in scan order wins; returns null when nothing matches.
        /// </summary>
        public jMethod LookupMethod(string name)
        {
            for (int i = 1; i < methods.Count(); i++)
            {
                if (methods[i].Name == name)
                    return methods[i];
            }
            return null;
        }

        public jMethod this[int index]
        {
            get
            {
                return methods[index];
            }
        }

        public jMethod this[uint index]
        {
            get
            {
                return methods[index];
            }
        }

        public jMethod this[short index]
        {
            get
            {
                return methods[index];
            }
        }

        public jMethod this[ushort index]
        {
            get
            {
                return methods[index];
            }
        }

        public jMethod this[long index]
        {
            get
            {
                return methods[index];
            }
        }

        public jMethod this[ulong index]
        {
            get
            {
                return methods[index];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            position = 0;
            return this;
        }

        public jMethod Current
        {
            get
            {
                // Turns an out-of-range position into InvalidOperationException; the non-generic
                // Current below reads the array without this translation.
                try
                {
                    return methods[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public int Length { get { return methods.Length; } }

        public bool MoveNext()
        {
            position++;
            return (position < methods.Length);
        }

        public void Reset()
        {
            position = 0;
        }

        object IEnumerator.Current
        {
            get { return methods[position]; }
        }
    }
}
