using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    #region IUnitConversion Interface 
    /// <summary>
    /// Encapsulates a conversion between units. This is the particular conversion
    /// between two particular units, a &apos;from&apos; unit and a &apos;to&apos; unit.
    /// </summary>
    [ComVisible(false)]
    public interface IUnitConversion
    {
        /// <summary>
        /// Gets or sets the from unit.
        /// </summary>
        /// <value>From unit.</value>
        IUnit UnitFrom { get; set; }

        /// <summary>
        /// Gets or sets the to unit.
        /// </summary>
        /// <value>To unit.</value>
        IUnit UnitTo { get; set; }

        /// <summary>
        /// Obtains the result of converting a number with the from unit to the to unit.
        /// </summary>
        /// <param name="numberFrom">The number in the from unit.</param>
        /// <returns>The number converted to the desired &apos;to&apos; unit.</returns>
        double ConvertTo(double numberFrom);

        /// <summary>
        /// Obtains the result of converting a number with the to unit to the from unit.
        /// </summary>
        /// <param name="numberTo">The number in the to unit.</param>
        /// <returns>The number converted to the desired &apos;from&apos; unit.</returns>
        double ConvertFrom(double numberTo);
    }
    #endregion // IUnitConversion Interface
}
