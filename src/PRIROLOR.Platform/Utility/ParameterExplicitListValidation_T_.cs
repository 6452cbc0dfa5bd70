using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A validation rule that allows a finite number of values (an IValueDomainExplicitList element).
    /// </summary>
    [ComVisible(false)]
    public class ParameterExplicitListValidation<T> : ParameterValidation<T>
    {
        private T[] m_values;

        public ParameterExplicitListValidation(params T[] values)
        {
            if (values == null)
            {
                throw ErrorUtility.NullArgument("values", "ParameterExplicitListValidation<T> constructor");
            }
            m_values = values;
        }

        public override IValueDomainElement CreateValueDomainElement(IParameter param)
        {
            object[] values = new object[m_values.Length];
            Array.Copy(m_values, values, m_values.Length);
            return new ValueDomainExplicitList(param.ValueDomain, "List", values);
        }
    }
}
