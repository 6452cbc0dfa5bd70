/*
 * Defines a list of unit descriptions that can also be looked up by name and extended through
 * Create overloads, which take the physical quantity either as an object or by its name.
 */
using System.Runtime.InteropServices;

using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A unit fo as table.
    /// </summary>
    [ComVisible(false)]
    public interface IUnitInfoTable : System.Collections.Generic.IListReadonly<IUnitInfo>
    {
        /// <summary>
        /// UnitFactory sets this to true on the startup clone it exposes as InitialUnitTable.
        /// </summary>
        bool ReadOnly { get; set; }

        IUnitInfo this[string name] { get; }


        IUnitInfo Create(string name, IPhysicalQuantity physicalQuantity, UnitType type, double number, string definition, string description);
        IUnitInfo Create(string name, string namePhysicalQuantity, UnitType type, double number, string definition, string description);
        /// <summary>
        /// The longer overloads also take case sensitivity, a no-prefix flag and alternative
        /// representations; UnitFactory passes null representations.
        /// </summary>
        IUnitInfo Create(string name, IPhysicalQuantity physicalQuantity, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description);
        IUnitInfo Create(string name, string namePhysicalQuantity, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description);
    }
}
