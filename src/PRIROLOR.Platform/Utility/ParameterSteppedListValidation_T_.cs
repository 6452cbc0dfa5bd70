/*
 * Keeps the list type, bounds and step given at construction and, when asked, builds a
 * stepped-list value domain element from them for the parameter's own value domain.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A validation rule that allows the values of a stepped list (an IValueDomainSteppedList element).
    /// </summary>
    [ComVisible(false)]
    public class ParameterSteppedListValidation<T> : ParameterValidation<T>
    {
        private ParameterSteppedList m_listType;
        private T m_min;
        private T m_max;
        private T m_step;

        public ParameterSteppedListValidation(ParameterSteppedList listType, T min, T max, T step)
        {
            m_listType = listType;
            m_min = min;
            m_max = max;
            m_step = step;
        }

        public override IValueDomainElement CreateValueDomainElement(IParameter param)
        {
            // Through the inherited CreateAddValidation, which rejects a null param first, this
            // element is added to param.ValueDomain.Elements.
            return new ValueDomainSteppedList(param.ValueDomain, "Stepped", m_listType, m_min, m_max, m_step);
        }
    }
}
