/*
 * Declares a COM-dual view that ties an ActualParameter to an IValidateContext and a settable
 * ParameterContextMode, with a read-only Changed flag and three calls that clear, reset or
 * transfer the pending changes.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterValidate.
    /// </summary>
    [Guid("D52B8C51-02F4-47a5-ACED-7F5BE79E628D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterValidate
    {
        IValidateContext Context { get; }
        bool Changed { get; }
        IParameter ActualParameter { get; }
        ParameterContextMode Mode { get; set; }

        void ClearChanges();
        void ResetChanges();
        void TransferChanges();
    }
}
