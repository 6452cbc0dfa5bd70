/*
 * Keeps a block's inputs in an ArrayList in the order they were added. Add also gives each input
 * its name, and the name indexer searches by that name. Counting, copying and enumeration go
 * straight to the list.
 */
#region Using directives

using System;
using System.Collections;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// The inputs of a function block, in index order, each also found by its name.
    /// </summary>
    public class FunctionInputCollection : IFunctionInputCollection
    {
        public void Add(string name, IFunctionInput input)
        {
            // Overwrites any name the input already had; names are not checked for uniqueness.
            input.Name = name;
            // An input's index is its position in Add order; for example, the third Add gives
            // index 2.
            inputs.Add(input);
        }

        public void Clear()
        {
            inputs.Clear();
        }

        public IFunctionInput this[int index]
        {
            // An index out of range throws ArgumentOutOfRangeException from the ArrayList.
            get { return (IFunctionInput)inputs[index]; }
        }

        public IFunctionInput this[string name]
        {
            get
            {
                // Searches in order using string equality. With duplicate names the earliest added
                // input wins, and an unknown name yields null.
                foreach (IFunctionInput input in inputs)
                    if (input.Name == name)
                        return input;
                return null;
            }
        }

        public int Count
        {
            get { return inputs.Count; }
        }

        public bool IsSynchronized
        {
            get { return inputs.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return inputs.SyncRoot; }
        }

        public void CopyTo(Array array, int index)
        {
            inputs.CopyTo(array, index);
        }

        public IFunctionInputEnumerator GetEnumerator()
        {
            // Wraps the list's enumerator so that Current is typed. Changing the collection during
            // enumeration makes MoveNext throw InvalidOperationException.
            return new FunctionInputEnumerator(inputs.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class FunctionInputEnumerator : IFunctionInputEnumerator
        {
            public FunctionInputEnumerator(IEnumerator enumerator)
            {
                this.enumerator = enumerator;
            }

            public IFunctionInput Current
            {
                get { return (IFunctionInput)enumerator.Current; }
            }

            object IEnumerator.Current
            {
                get { return enumerator.Current; }
            }

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Reset()
            {
                enumerator.Reset();
            }

            private IEnumerator enumerator;
        }

        private ArrayList inputs = new ArrayList();
    }

} // End of namespace
