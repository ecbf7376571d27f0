/*
 * Wraps an array of jConstant entries, offering lookups by kind and text, indexers for each
 * integer type, and a built-in enumerator. The collection is its own enumerator and keeps one
 * shared position field, so GetEnumerator resets it and two enumerations running at once move each
 * other. MoveNext advances before it checks, so foreach yields entries from index 1 onward.
 */
using System;
using System.Collections;

namespace RABE.Collections
{
    public class ConstantCollection : IEnumerable, IEnumerator
    {
        private jConstant[] constPool;

        private int position;

        /// <summary>
        /// Scans from index 1 and returns the first Utf8 entry whose ToString equals the argument
        /// exactly. It returns null when nothing matches or the pool has at most one entry.
        /// </summary>
        public jConstant LookupUtf8(string utf8)
        {
            for (int i = 1; i < constPool.Length; i++)
                if (constPool[i].Tag == Constants.ConstantType.Utf8)
                    if (constPool[i].ToString() == utf8)
                        return constPool[i];
            return null;
        }

        public jConstant LookupString(string str)
        {
            for (int i = 1; i < constPool.Length; i++)
                if (constPool[i].Tag == Constants.ConstantType.String)
                    if (constPool[i].ToString() == str)
                        return constPool[i];
            return null;
        }

        public ConstantCollection(jConstant[] consts)
        {
            // Keeps the caller's array itself rather than a copy, so GetPool and any later changes
            // to that array share the same storage.
            this.constPool = consts;
        }

        public jConstant[] GetPool() {
            return this.constPool;
        }

        /// <summary>
        /// All six indexers read the same array, so any integer type reaches the same element;
        /// values out of range throw from the array access.
        /// </summary>
        public jConstant this[int index]
        {
            get
            {
                return constPool[index];
            }
        }

        public jConstant this[uint index]
        {
            get
            {
                return constPool[index];
            }
        }

        public jConstant this[short index]
        {
            get
            {
                return constPool[index];
            }
        }

        public jConstant this[ushort index]
        {
            get
            {
                return constPool[index];
            }
        }

        public jConstant this[long index]
        {
            get
            {
                return constPool[index];
            }
        }

        public jConstant this[ulong index]
        {
            get
            {
                return constPool[index];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            position = 0;
            return (IEnumerator)this;
        }

        public jConstant Current
        {
            get
            {
                try
                {
                    return constPool[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public int Length { get { return constPool.Length; } }

        public bool MoveNext()
        {
            // Position starts at 0, so the first call moves to 1; with three entries, foreach
            // yields indices 1 and 2.
            position++;
            return position < constPool.Length;
        }

        public void Reset()
        {
            position = 0;
        }

        object IEnumerator.Current
        {
            get { return constPool[position]; }
        }
    }
}
