using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Describes a unit.
    /// </summary>
    [ComVisible(false)]
    public interface IUnitInfo : ICloneable
    {
        #region Public Properties

        /// <summary>
        /// The key used by the unit table indexer. Replacing an entry means removing it and
        /// creating a new one.
        /// </summary>
        string Name
        {
            get;
        }

        UnitType ReduceType
        {
            get;
        }

        UnitType Type
        {
            get;
        }

        bool CaseSensitive
        {
            get;
        }

        bool NoPrefix
        {
            get;
        }

        /// <summary>
        /// The unit representation in SI base units.
        /// </summary>
        string Definition { get; }

        /// <summary>
        /// Scale factor against Definition, for example 0.001 for "g" defined as "kg".
        /// </summary>
        double Number
        {
            get;
        }

        /// <summary>
        /// String list of possible representations of the unit.
        /// </summary>
        string[] Representations
        {
            get;
        }

        string Description
        {
            get;
        }

        /// <summary>
        /// The physical quantity of the unit.
        /// </summary>
        IPhysicalQuantity PhysicalQuantity { get; }

        /// <summary>
        /// Parsing parameters attached to this unit.
        /// </summary>
        ParseParameters[] Parameters
        {
            get;
        }

        #endregion // Public Properties
    }
}
