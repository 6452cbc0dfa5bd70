/*
 * Declares a per-type validation helper, hidden from COM, that reports its ParameterDataType and
 * CLR Type and adds, removes or builds validations and value-domain elements for a parameter; its
 * CreateParameter takes no data type argument.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterValidation</B>.
    /// </summary>
    [ComVisible(false)]
    public interface IParameterValidation
    {
        ParameterDataType DataType { get; }
        Type Type { get; }
        bool IsValueDomainElement { get; }

        void CreateAddValidation(IParameter param);
        IParameter CreateParameter(string name, int rank);
        IValueDomainElement CreateValueDomainElement(IParameter param);
        void RemoveValidation(IParameter param);
    }
}
