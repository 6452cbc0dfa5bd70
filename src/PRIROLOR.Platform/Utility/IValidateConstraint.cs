/*
 * A named constraint over a collection of parameters, exposed to COM. Validate can run with the
 * stored mode, an explicit ParameterConstraintMode, or a proposed value for one parameter, and
 * each form has a variant that also returns a message.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Utility
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("1B9FDBD7-0107-4a32-94E8-5EB2D358A1C8")]
    public interface IValidateConstraint
    {
        string Description
        {
            get;
            set;
        }

        System.Guid Id { get; set; }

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

        /// <summary>
        /// The stored mode takes one of None, Immediate or Transaction; the mode overloads of
        /// Validate take a mode explicitly instead.
        /// </summary>
        ParameterConstraintMode Mode { get; set; }

        IParameterCollection Parameters { get; }

        bool Validate();

        bool Validate(ParameterConstraintMode mode);

        bool Validate(ParameterConstraintMode mode, IParameter param, object value);

        bool Validate(out string message);

        bool Validate(ParameterConstraintMode mode, out string message);

        bool Validate(ParameterConstraintMode mode, IParameter param, object value, out string message);

    }
}
