using System; 
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Utility
{

    /// <summary>
    /// A mutable number plus unit. Multiply, Divide, Power, Sqrt and Square change this instance
    /// and return it.
    /// </summary>
    [ComVisible(false)]
    public interface IUnit
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the text of this unit (both number and unit).
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets or sets the text of this unit.
        /// </summary>
        string UnitText { get; set; }

        /// <summary>
        /// Gets or sets the number of this unit.
        /// </summary>
        double Number
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the culture info of this unit or the current culture info if null.
        /// </summary>
        CultureInfo CultureInfo { get; }

        /// <summary>
        /// Gets the list of representations of this unit part.
        /// </summary>
        /// <remarks>Avoid gogbat collected properties. We must ensure Parts is a read only collection.</remarks>
        System.Collections.ArrayList UnitParts { get; }

        UnitType Type { get; }

        bool IsSimple { get; }
        UnitSIPrefix Prefix { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        bool ReadOnly { get; set; }
        /// <summary>
        /// The physical quantity of this instance.
        /// </summary>
        /// <remarks>PhysicalQuantity.</remarks>
        IPhysicalQuantity PhysicalQuantity
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the physical quantity exponents of this unit.
        /// </summary>
        /// <remarks>If <b>PhysicalQuantityExponents</b> have been set no coputation will take place.
        /// \sa UnitModes.CalculateAndUsePhysicalQuantityExponents</remarks>
        IEnumerable<Pair<IPhysicalQuantity, double>> PhysicalQuantityExponents { get; }

        #endregion // Public Properties

        #region Standard Public Methods

        /// <summary>
        /// Set the this unit to be a fraction unit. Method updates this unit (instance).
        /// </summary>
        void TryFindFraction();

        /// <summary>
        /// Gets or sets the SIBase units exponents of this unit.
        /// </summary>
        /// <remarks>
        /// Gets or sets the SIBase units exponents of this unit. For performance reasons these values are cached. Every time the unit definition changes 
        /// the cache will be updated.
        /// </remarks>
        double[] SIExponents { get; }
        /// <summary>
        /// Gets or sets the SI scale factor of this unit.
        /// </summary>
        /// <value>The SI scale factor.</value>
        double SIScaleFactor { get; }

        /// <summary>
        /// Opaque caller data attached to the unit.
        /// </summary>
        object UserObject { get; set; }

        #endregion // Standard Public Methods

        #region Operations

        #region Comparison Operations

        /// <summary>
        /// Tests this instance for equality with another unit.
        /// </summary>
        /// <param name="unit">The unit to compare to.</param>
        /// <returns>true if the units are the same, false otherwise.</returns>
        /// <remarks>Two units are considered the same if the unit text are the same, and physical quantities also are the same.</remarks>
        bool Equals(IUnit unit);

        /// <summary>
        /// Tests whether a unit is compatible with this instance.
        /// </summary>
        /// <param name="unit">The unit to test.</param>
        /// <returns>true if the test passed, false otherwise.</returns>
        bool IsCompatible(IUnit unit);

        /// <summary>
        /// Tests this instance for equality with another unit (using SI based units) (not considering scale factor nor offset).
        /// </summary>
        /// <param name="unit">The unit to compare to.</param>
        /// <returns>true if the units are the same, false otherwise.</returns>
        /// <remarks>Two units are considered the same if the unit text are the same, and physical quantities also are the same.</remarks>
        bool SIEquals(IUnit unit);

 /// <summary>
        /// Creates new unit (instance) with normalized representation of this unit.
        /// </summary>
        /// <param name="type">The type of unit.</param>
        /// <param name="prefixReduction">The amount of prefix reduction. Indicate how aggressively prefixes should be combined. </param>
        /// <param name="prefixesAllowed">A list (in alphabetical order) of allowed prefixes or empty string for any and null for None.</param>
        /// <param name="extractExponent">extract exponent into a new unit part.</param>
        /// <returns>A normalized representation of this unit, or null if the conversion is invalid.</returns>
        IUnit Normalize(UnitType type, UnitPrefixReduction prefixReduction, string prefixesAllowed, bool extractExponent);
        /// <summary>
        /// Same as the four-argument overload without the extractExponent argument. null allows no
        /// prefixes and an empty string allows any.
        /// </summary>
        IUnit Normalize(UnitType type, UnitPrefixReduction prefixReduction, string prefixesAllowed);

        /// <summary>
        /// Creates new unit (instance) with normalized representation of this unit.
        /// </summary>
        /// <param name="type">The type of unit.</param>
        /// <returns>A normalized representation of this unit, or null if the conversion is invalid.</returns>
        IUnit Normalize(UnitType type);

        /// <summary>
        /// Convert the unit text to the specified unit and returns a new unit (instance).
        /// </summary>
        /// <param name="unit"></param>
        /// <returns>The converted unit, or null if the conversion is invalid.</returns>
        IUnit Convert(IUnit unit);
        /// <summary>
        /// Returns the conversion record between two units.
        /// </summary>
        /// <param name="unitTo"></param>
        /// <returns></returns>
        IUnitConversion Conversion(IUnit unitTo);

        /// <summary>
        /// Converts a value to SI unit of its physical quantity.
        /// </summary>
        /// <param name="val">The value to convert.</param>
        /// <returns>The converted value.</returns>
        double ToSI(double val);
        /// <summary>
        /// Converts a value from SI unit of its physical quantity.
        /// </summary>
        /// <param name="val">The value to convert.</param>
        /// <returns>The converted value.</returns>
        double FromSI(double val);


        #endregion
 
        #region Multiplication Operations

            /// <summary>
        /// Multiples this unit (instance) with another unit (instance) without adjusting scale factors nor applying reductions
        /// and supports fractions and offset (absolute) units.
        /// </summary>
        /// <param name="unit">Other unit, or null for the null (1) unit.</param>
        /// <returns>The modified this unit (instance).</returns>
        IUnit Multiply(IUnit unit);
     
        #endregion

        #region Division Operations

        /// <summary>
        /// Divides this unit (instance) by another unit (instance) without adjusting scale factors nor applying reductions unit functions
        /// and supports fractions and offset (absolute) units.
        /// </summary>
        /// <param name="unit">Other unit.</param>
        /// <returns>The modified this unit (instance).</returns>
        IUnit Divide(IUnit unit);

        #endregion

        #region Exponent Operations

        /// <summary>
        /// Rais this unit (instance) to an exponent all scale factors and offsets ignored.
        /// </summary>
        /// <param name="exponent">The exponent.</param>
        /// <returns>The modified this unit (instance).</returns>
        IUnit Power(double exponent);

        /// <summary>
        /// Take the square root of this unit (instance) all scale factors and offsets ignored
        /// </summary>
        /// <returns>The modified this unit (instance).</returns>
        /// <remarks>Does not yet support fractional exponents. </remarks>
        IUnit Sqrt();

        /// <summary>
        /// Take the square this unit (instance) all scale factors and offsets ignored
        /// </summary>
        /// <returns>The modified this unit (instance).</returns>
        IUnit Square();
 #endregion

        #region ToString Operations

        /// <summary>
        /// Converts the unit object text into a string.
        /// </summary>
        /// <returns>The unit text.</returns>
        string ToString(CultureInfo cultureInfo);

        #endregion

        #region Serialize Operations

        /// <summary>
        /// Serializes the physical quantity into a string (which does NOT use the '=' character).
        /// </summary>
        string ToSerializedString();

        /// <summary>
        /// Deserializes the physical quantity from a string.
        /// </summary>
        /// <param name="serializedString">A string serialized with the ToSerializedString method.</param>
        void FromSerializedString(string serializedString);

        /// <summary>
        /// Tests if passed in string is serialized using the Labshop default serialization.
        /// </summary>
        /// <param name="serializedString">String to be tested.</param>
        /// <returns>True if the string is in Labshop Deep format.</returns>
        bool IsSerializedString(string serializedString);
        #endregion

        #endregion // Operations

        #region IUnit Members

        /// <summary>
        /// True when the unit has no physical dimension.
        /// </summary>
        bool IsDimensionless { get; }
        #endregion // IUnit Members

        #region Conversion Related

        /// <summary>
        /// A unit this one is defined relative to. UnitFactory reads its Number as the factor and
        /// its UnitParts for output, and treats null as no reference.
        /// </summary>
        IUnit Reference { get; set; }

        #endregion // Conversion Related
    }
}
