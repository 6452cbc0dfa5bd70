using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A validation rule that allows a range of values (an IValueDomainInterval element).
    /// </summary>
    [ComVisible(false)]
    public class ParameterIntervalValidation<T> : ParameterValidation<T>
    {
        private T m_min;
        private bool m_minInclusive;
        private T m_max;
        private bool m_maxInclusive;

        public ParameterIntervalValidation(T min, bool minInclusive, T max, bool maxInclusive)
        {
            m_min = min;
            m_minInclusive = minInclusive;
            m_max = max;
            m_maxInclusive = maxInclusive;
        }

        public override IValueDomainElement CreateValueDomainElement(IParameter param)
        {
            return new ValueDomainInterval(param.ValueDomain, "Interval", m_min, m_minInclusive, m_max, m_maxInclusive);
        }
    }
}
