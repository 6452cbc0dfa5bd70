using System.Globalization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Non-COM factory contract. It exposes the shared unit tables and creates the configured
    /// implementations.
    /// </summary>
    [ComVisible(false)]
    public interface IUnitFactory
    {
        /// <summary>
        /// Gets the initial unit table.
        /// </summary>
        IUnitInfoTable InitialUnitTable { get; }

        /// <summary>
        /// Gets or sets the unit modes.
        /// </summary>
        UnitModes Modes { get; set; }

        /// <summary>
        /// Gets the physical quantities table.
        /// </summary>
        IPhysicalQuantityTable PhysicalQuantityTable { get; }

        /// <summary>
        /// Gets the unit table.
        /// </summary>
        IUnitInfoTable UnitTable { get; }

        /// <summary>
        /// Gets the prefixes table.
        /// </summary>
        IUnitPrefixTable PrefixTable { get; }

        /// <summary>
        /// Creates a unit.
        /// </summary>
        /// <returns>An instance of the unit.</returns>
        IUnit CreateUnit();

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        IUnit CreateUnit(string text);
        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        IUnit CreateUnit(string text, bool throwException);

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        IUnit CreateUnit(string text, IPhysicalQuantity physicalQuantity);

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        IUnit CreateUnit(string text, IPhysicalQuantity physicalQuantity, bool throwException);

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        IUnit CreateFractionUnit(string text);
        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        IUnit CreateFractionUnit(string text, bool throwException);

        /// <summary>
        /// Creates a unit parser.
        /// </summary>
        /// <returns>An instance of the unit parser.</returns>
        IUnitParser CreateUnitParser();
        /// <summary>
        /// Creates a unit parser.
        /// </summary>
        /// <returns>An instance of the unit parser.</returns>
        IUnitParser CreateUnitParser(CultureInfo cultureInfo);

        /// <summary>
        /// Creates a unit prefix.
        /// </summary>
        /// <returns>An instance of the unit prefix.</returns>
        IUnitPrefix CreateUnitPrefix();
        /// <summary>
        /// Creates a unit prefix.
        /// </summary>
        /// <returns>An instance of the unit prefix.</returns>
        IUnitPrefix CreateUnitPrefix(string name, int index, int scale, bool notPrefix, string description);

        /// <summary>
        /// Toggles between using 'g' for acceleration or mass
        /// </summary>
        /// <param name="gIsMass">if true 'g' is treated as &apos;gram&apos; otherwise it is acceleration.</param>
        void SetgDefinition(bool gIsMass);

        /// <summary>
        /// Toggles the UnitModes.CalculateAndUsePhysicalQuantityExponents flag.
        /// </summary>
        bool CalculateAndUsePhysicalQuantityExponents
        {
            get;
            set;
        }

        #region Conversion Routines (to/from PRIROLOR style units)

        /// <summary>
        /// Converts exponent notation from the analysis application into the standard "^-n" form
        /// and separates "ms" forms into "m s".
        /// </summary>
        string TranslateLabshopUnitString(string unitString);
        #endregion // Conversion Routines (to/from PRIROLOR style units)
    }
}
