/*
 * Keeps a block's outputs in an ArrayList in Add order. Add also sets each output's name, and the
 * name indexer searches by that name. The two-key indexers go from an output to the parameter of
 * one of its signals, which the output reads from its data buffer. Counting, copying and
 * enumeration go straight to the list.
 */
#region Using directives

using System;
using System.Collections;
using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// The outputs of a function block, in index order, each also found by its name.
    /// </summary>
    public class FunctionOutputCollection : IFunctionOutputCollection
    {
        public void Add(string name, IFunctionOutput output)
        {
            // Overwrites any name the output had; duplicate names are allowed.
            output.Name = name;
            outputs.Add(output);
        }

        public void Clear()
        {
            outputs.Clear();
        }

        public IFunctionOutput this[int index]
        {
            // An index out of range throws ArgumentOutOfRangeException from the ArrayList.
            get { return (IFunctionOutput)outputs[index]; }
        }

        public IFunctionOutput this[string name]
        {
            get
            {
                // Searches in order using string equality. The first output with the name wins,
                // and an unknown name yields null.
                foreach (IFunctionOutput output in outputs)
                    if (output.Name == name)
                        return output;
                return null;
            }
        }

        /// <summary>
        /// The parameter of one signal of an output.
        /// </summary>
        public IParameter this[int output, int signal]
        {
            // Makes two lookups: first the output by position, then its signal parameter, which
            // needs the output's DataConnect to be set.
            get { return this[output][signal]; }
        }

        public IParameter this[string outputName, int signal]
        {
            // The name must be known, because the name indexer returns null otherwise and this
            // line then throws NullReferenceException.
            get { return this[outputName][signal]; }
        }

        public int Count
        {
            get { return outputs.Count; }
        }

        public bool IsSynchronized
        {
            get { return outputs.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return outputs.SyncRoot; }
        }

        public void CopyTo(Array array, int index)
        {
            outputs.CopyTo(array, index);
        }

        public IFunctionOutputEnumerator GetEnumerator()
        {
            // Wraps the list's enumerator so that Current is typed. Changing the collection during
            // enumeration makes MoveNext throw InvalidOperationException.
            return new FunctionOutputEnumerator(outputs.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class FunctionOutputEnumerator : IFunctionOutputEnumerator
        {
            public FunctionOutputEnumerator(IEnumerator enumerator)
            {
                this.enumerator = enumerator;
            }

            public IFunctionOutput Current
            {
                get { return (IFunctionOutput)enumerator.Current; }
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

        private ArrayList outputs = new ArrayList();
    }

} // End of namespace
