using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A validation rule that allows a finite number of enum values (an IValueDomainExplicitList element).
    /// </summary>
    [ComVisible(false)]
    public class ParameterEnumListValidation<T> : ParameterValidation<T>
    {
        private T[] m_values;

        public ParameterEnumListValidation(params T[] values)
        {
            if (values == null)
            {
                throw ErrorUtility.NullArgument("values", "ParameterEnumListValidation<T> constructor");
            }
            m_values = values;
        }

        public override IValueDomainElement CreateValueDomainElement(IParameter param)
        {
            object[] values = new object[m_values.Length];
            Array.Copy(m_values, values, m_values.Length);
            return new ValueDomainEnumList(param.ValueDomain, "Enum", values);
        }
    }
}
