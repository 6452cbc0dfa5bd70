/*
 * Allows a parameter's value to change at most once after this validation is attached to it. For
 * each parameter, keyed by its Id, a helper records the defined state and the value at attach
 * time, listens to BeforeChange and throws when a second change arrives. The registry of helpers
 * is static and reaches the parameters only through weak references. Every eleventh attach sweeps
 * out helpers whose parameter has been collected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    #region class ParameterWriteOnceValidation

    [ComVisible(false)]
    internal class ParameterWriteOnceValidation<T> : ParameterValidation<T>, IParameterValidation<T>
    {
        #region public methods

        public override bool IsValueDomainElement
        {
            // Not part of a value domain: this rule limits how often the value may change, not
            // which values are allowed.
            get { return false; }
        }

        public override void CreateAddValidation(IParameter param)
        {
            if(param == null)
            {
                throw ErrorUtility.NullArgument("param", "ParameterWriteOnceValidation.CreateAddValidation");
            }
            lock(m_helpers)
            {
                ParameterWriteOnceHelper helper;
                // Attaching again with the same Id reuses the existing helper, so it keeps the
                // original value and its single subscription.
                if(!m_helpers.TryGetValue(param.Id, out helper))
                {
                    helper = new ParameterWriteOnceHelper(param);
                    m_helpers.Add(param.Id, helper);
                }

                // m_increment counts attaches, and the 11th call pushes it past 10, so that call
                // sweeps out dead helpers and resets the counter to 0.
                m_increment++;
                if(m_increment > 10)
                {
                    List<Guid> deleted = new List<Guid>();
                    foreach(KeyValuePair<Guid, ParameterWriteOnceHelper> pair in m_helpers)
                    {
                        if(!pair.Value.IsAlive)
                        {
                            deleted.Add(pair.Key);
                        }
                    }
                    foreach(Guid id in deleted)
                    {
                        m_helpers.Remove(id);
                    }
                    m_increment = 0;
                }
            }
        }

        public override void RemoveValidation(IParameter param)
        {
            if(param == null)
            {
                throw ErrorUtility.NullArgument("param", "ParameterWriteOnceValidation.RemoveValidation");
            }
            lock(m_helpers)
            {
                ParameterWriteOnceHelper helper;
                if(!m_helpers.TryGetValue(param.Id, out helper))
                {
                    return;
                }

                // Unhooks the handler and drops the entry; a parameter that was never attached is
                // ignored.
                helper.RemoveValidation();
                m_helpers.Remove(param.Id);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Static, so all instances with the same T share it, while each closed generic type gets
        /// its own; lock(m_helpers) guards both it and m_increment.
        /// </summary>
        private static Dictionary<Guid, ParameterWriteOnceHelper> m_helpers = new Dictionary<Guid, ParameterWriteOnceHelper>();

        internal class ParameterWriteOnceHelper
        {
            #region public methods

            public bool IsAlive
            {
                // False once RemoveValidation has nulled the reference, or once the parameter has
                // been collected.
                get { return m_parameterWeak != null && m_parameterWeak.IsAlive && m_parameterWeak.Target != null; }
            }

            public void RemoveValidation()
            {
                if (m_parameterWeak.IsAlive)
                {
                    IParameter param = m_parameterWeak.Target as IParameter;
                    if (param != null)
                    {
                        param.BeforeChange -= ParameterWriteOnceBeforeChange;
                    }
                }
                m_parameterWeak = null;
            }

            public ParameterWriteOnceHelper(IParameter param)
            {
                if (param == null)
                {
                    throw ErrorUtility.NullArgument("param", "ParameterWriteOnceValidation.ParameterWriteOnceHelper constructor");
                }
                // The weak reference keeps this registry from holding the parameter alive, while
                // the parameter's event subscription keeps this helper alive.
                m_parameterWeak = new WeakReference(param);
                m_hasChanged = false;
                // The value is captured only when the parameter is defined; for an undefined
                // parameter, the first value set is the one allowed change.
                m_originalUndefined = param.Undefined;
                if (!m_originalUndefined)
                {
                    m_originalValue = param.Value;
                }
                param.BeforeChange += ParameterWriteOnceBeforeChange;
            }

            #endregion

            #region private methods

            private bool m_originalUndefined;
            private object m_originalValue;
            private bool m_hasChanged;
            private WeakReference m_parameterWeak;

            internal void ParameterWriteOnceBeforeChange(Object sender, ParameterBeforeChangeEventArgs e)
            {
                // An Undefined-part change is let through while the parameter still reports
                // Undefined. If it reports defined and was also defined at attach time, the first
                // such change is recorded and a second one throws; a parameter undefined at attach
                // time is not checked on this path.
                if (e.Part == ParameterChange.Undefined)
                {
                    IParameter p = (IParameter)sender;
                    if (p.Undefined)
                    {
                        return;
                    }
                    if (m_originalUndefined == p.Undefined)
                    {
                        if (m_hasChanged)
                        {
                            throw ErrorUtility.InvalidOperation("{0} - parameter: '{1}' has changed more than once", "ParameterWriteOnceValidation.ParameterWriteOnceBeforeChange", p.Name);
                        }
                        m_hasChanged = true;
                        return;
                    }
                }
                else if (e.Part == ParameterChange.Value)
                {
                    // Any value change after one has been recorded throws; starting from
                    // undefined, the first value counts as the change.
                    if (m_hasChanged)
                    {
                        IParameter p = (IParameter)sender;
                        throw ErrorUtility.InvalidOperation("{0} - parameter: '{1}' has changed more than once", "ParameterWriteOnceValidation.ParameterWriteOnceBeforeChange", p.Name);
                    }
                    if (m_originalUndefined)
                    {
                        m_hasChanged = true;
                        return;
                    }
                    // Setting a value equal to the original does not count: going from 5 to 5
                    // leaves m_hasChanged false, while going from 5 to 6 records the one allowed
                    // change.
                    m_hasChanged = !m_originalValue.Equals(e.NewValue);
                }
            }

            #endregion
        }

        static private int m_increment;

        #endregion
    }

    #endregion
}
