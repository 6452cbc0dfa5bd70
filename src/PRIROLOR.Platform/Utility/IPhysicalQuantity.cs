using System;
using System.Collections;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A quantity identified by its vector of SI base exponents; the table indexer below looks
    /// quantities up by that vector.
    /// </summary>
    [ComVisible(false)]
    public interface IPhysicalQuantity
    {
        #region Public Properties

        /// <summary>
        /// Gets the description of this physical quantity.
        /// </summary>
        string Description { get; }
        double[] Exponents { get; }
        string Id { get; }
        bool IsDimensionless { get; }
        string Name { get; }
        IUnit StandardUnit { get; }
        /// <remarks>Avoid gogbat collected properties. We must ensure StandardUnitExponents is a read only collection. </remarks>
        ArrayList StandardUnitParts { get; }
        bool IsAbsolute { get; }
        PhysicalQuantityCharacteristics Characteristics { get; }
        IUnit DefaultReferenceValue { get; }
        #endregion // Public Properties 

        #region Public Methods

        /// <summary>
        /// Tests exponents of this physical quantity (instance) for equality with those of another physical quantity (instance).
        /// </summary>
        /// <param name="compareExponents">Vector of exponents of type double. Byte based bit-wise comparison).</param>
        /// <returns>True if the exponents vector parameter is structurally equal (Byte based bit-wise comparison) to 
        /// the exponents of this variable (instance), such that changing one will change the other.
        /// False otherwise.</returns>
        /// <remarks>The exponents passed in can be computed with another variable engine (e.g. exponents
        /// obtained from an instance of VariableSILogger, or an instance of CRecipe).</remarks>
        bool ExponentsEquals(double[] compareExponents);

        #endregion // Public Methods

    }

    /// <summary>
    /// Read-only list with lookups by id, by id or name, and by exponent vector.
    /// </summary>
    [ComVisible(false)]
    public interface IPhysicalQuantityTable : System.Collections.Generic.IListReadonly<IPhysicalQuantity>
    {
        IPhysicalQuantity this[string id] { get; }
        IPhysicalQuantity this[string idName, PhysicalQuantityLookupType lookupType] { get; }
        IPhysicalQuantity this[double[] exponents] { get; }
        IPhysicalQuantity Create(string id, string name, double[] exponents, string standardUnitText, string description);
    }
}
