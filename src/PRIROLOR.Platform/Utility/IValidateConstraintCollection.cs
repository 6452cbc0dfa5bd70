/*
 * Named, indexed collection of validation constraints, exposed to COM. It can absorb another whole
 * collection and validate as a unit, with the same six Validate forms as IValidateConstraint.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A0BB1822-600C-4db0-A333-5E78938583B9")]
    public interface IValidateConstraintCollection : ICollection
    {
        bool Exist(IValidateConstraint par);

        int Add(IValidateConstraint par);

        /// <summary>
        /// This Add takes a whole collection and returns nothing, unlike the single-item Add that
        /// returns an int.
        /// </summary>
        void Add(IValidateConstraintCollection collection);

        void Remove(IValidateConstraint par);

        void Clear();

        new IValidateConstraintEnumerator GetEnumerator();

        IValidateConstraint this [int index] { get; set; }

        /// <summary>
        /// Both indexers can replace an entry as well as read it.
        /// </summary>
        IValidateConstraint this [string name] { get; set; }

        bool Validate();

        bool Validate(ParameterConstraintMode mode);

        bool Validate(ParameterConstraintMode mode, IParameter param, object value);

        bool Validate(out string message);

        bool Validate(ParameterConstraintMode mode, out string message);

        bool Validate(ParameterConstraintMode mode, IParameter param, object value, out string message);
    }
}
