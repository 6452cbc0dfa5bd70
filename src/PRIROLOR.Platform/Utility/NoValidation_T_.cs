using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A validation rule that accepts every value of type T and adds nothing to the value domain.
    /// </summary>
    [ComVisible(false)]
    internal class NoValidation<T> : ParameterValidation<T>
    {
        public override bool IsValueDomainElement
        {
            get { return false; }
        }
    }
}
