/*
 * Transaction-style context over parameters. Parameters are added with an optional
 * ParameterContextMode, and changed parameters are recorded through AddChanged and read back
 * through ParametersChanged. StartTransaction, Commit and Rollback each have a before event and an
 * after event, and IsDirty and Validate report on the context as a whole.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("DD8F6D28-F33C-4bbc-BAEC-CE9729A972C4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IValidateContext
    {
        event EventHandler AfterCommit;

        /// <summary>
        /// Before events use ParameterContextBeforeEventHandler and after events use plain
        /// EventHandler, so only the before side receives context-specific arguments.
        /// </summary>
        event ParameterContextBeforeEventHandler BeforeCommit;

        event EventHandler AfterRollback;

        event ParameterContextBeforeEventHandler BeforeRollback;

        event EventHandler AfterStartTransaction;

        event ParameterContextBeforeEventHandler BeforeStartTransaction;

        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        string Description
        {
            get;
            set;
        }

        string LocalName
        {
            get;
            set;
        }

        string Name
        {
            get;
        }

        object Owner { get; set; }

        bool IsDirty
        {
            get;
        }

        IParameter Add(IParameter parameter);

        /// <summary>
        /// The mode flags from ParameterContextMode select copying, following or unit conversion
        /// and can be combined; the other Add overload takes no mode.
        /// </summary>
        IParameter Add(IParameter parameter, ParameterContextMode mode);

        void AddChanged(IParameterValidate parameter);

        IParameterReadonlyCollection Parameters { get; }

        IParameterReadonlyCollection ParametersChanged { get; }

        void Rollback();

        void Commit();

        void StartTransaction();

        bool Validate();

        bool Validate(out string message);
    }
}
