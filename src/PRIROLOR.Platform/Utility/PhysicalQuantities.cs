/*
 * Exposes entries of the unit factory's physical quantity table as static properties. Each
 * property looks up the table by a fixed string key on every access and returns the result without
 * caching it. The table reference itself is fetched once, from UnitFactory.Factory, when the class
 * is first used, so that factory must be ready by then. The properties fall into three groups:
 * base quantities, derived quantities, and unitless ones.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility {
    /// <summary>
    /// Facility for getting access to the <see cref="IPhysicalQuantityTable"/>.
    /// </summary>
    /// <summary xml:lang="de">
    /// Einrichtung für den Zugriff auf die <see cref="IPhysicalQuantityTable"/>.
    /// </summary>
    [ComVisible(false)]
    public static class PhysicalQuantities {
        /// <summary>
        /// Assigned once by the static initializer and read by every property below, so every
        /// lookup goes through the same table instance. If getting the table throws, the type
        /// initializer fails, and each later property access raises TypeInitializationException.
        /// </summary>
        private static IPhysicalQuantityTable m_physicalQuantities = UnitFactory.Factory.PhysicalQuantityTable;

        /// <summary>
        /// Each string key must match the name the table uses for that entry. What happens with an
        /// unknown key is decided by the table's indexer, not here.
        /// </summary>
        public static IPhysicalQuantity Mass {get {return m_physicalQuantities["Mass"];}}
        public static IPhysicalQuantity Length {get {return m_physicalQuantities["Length"];}}
        public static IPhysicalQuantity Time {get {return m_physicalQuantities["Time"];}}
        public static IPhysicalQuantity ElectricalCurrent {get {return m_physicalQuantities["ElectricalCurrent"];}}
        public static IPhysicalQuantity Temperature {get {return m_physicalQuantities["Temperature"];}}
        public static IPhysicalQuantity AmountOfSubstance {get {return m_physicalQuantities["AmountOfSubstance"];}}
        public static IPhysicalQuantity LuminousIntensity {get {return m_physicalQuantities["LuminousIntensity"];}}

        // derived

        public static IPhysicalQuantity ElectricalConductance {get {return m_physicalQuantities["ElectricalConductance"];}}
        /// <summary>
        /// Each key repeats its property name exactly. Renaming a property must therefore leave its
        /// key unchanged, and adding a quantity needs both a table entry and a property here.
        /// </summary>
        public static IPhysicalQuantity Capacitance {get {return m_physicalQuantities["Capacitance"];}}
        public static IPhysicalQuantity Ionisation {get {return m_physicalQuantities["Ionisation"];}}
        public static IPhysicalQuantity Frequency {get {return m_physicalQuantities["Frequency"];}}
        public static IPhysicalQuantity RotationalFrequency {get {return m_physicalQuantities["RotationalFrequency"];}}
        public static IPhysicalQuantity AngularAcceleration {get {return m_physicalQuantities["AngularAcceleration"];}}
        public static IPhysicalQuantity AngularVelocity {get {return m_physicalQuantities["AngularVelocity"];}}
        public static IPhysicalQuantity Activity {get {return m_physicalQuantities["Activity"];}}
        public static IPhysicalQuantity PlanarAngle {get {return m_physicalQuantities["PlanarAngle"];}}
        public static IPhysicalQuantity SolidAngle {get {return m_physicalQuantities["SolidAngle"];}}
        public static IPhysicalQuantity Strain {get {return m_physicalQuantities["Strain"];}}
        public static IPhysicalQuantity ElectricalCharge {get {return m_physicalQuantities["ElectricalCharge"];}}
        public static IPhysicalQuantity Acceleration {get {return m_physicalQuantities["Acceleration"];}}
        public static IPhysicalQuantity Velocity {get {return m_physicalQuantities["Velocity"];}}
        public static IPhysicalQuantity Displacement {get {return m_physicalQuantities["Displacement"];}}
        public static IPhysicalQuantity Area {get {return m_physicalQuantities["Area"];}}
        public static IPhysicalQuantity Volume {get {return m_physicalQuantities["Volume"];}}
        public static IPhysicalQuantity MassDensity {get {return m_physicalQuantities["MassDensity"];}}
        public static IPhysicalQuantity SoundPressure {get {return m_physicalQuantities["SoundPressure"];}}
        public static IPhysicalQuantity Pressure {get {return m_physicalQuantities["Pressure"];}}
        public static IPhysicalQuantity EnergyDensity {get {return m_physicalQuantities["EnergyDensity"];}}
        public static IPhysicalQuantity Stress {get {return m_physicalQuantities["Stress"];}}
        public static IPhysicalQuantity MagneticFluxDensity {get {return m_physicalQuantities["MagneticFluxDensity"];}}
        public static IPhysicalQuantity Force {get {return m_physicalQuantities["Force"];}}
        public static IPhysicalQuantity ElectricalResistance {get {return m_physicalQuantities["ElectricalResistance"];}}
        public static IPhysicalQuantity ElectricalPotential {get {return m_physicalQuantities["ElectricalPotential"];}}
        public static IPhysicalQuantity Power {get {return m_physicalQuantities["Power"];}}
        public static IPhysicalQuantity Energy {get {return m_physicalQuantities["Energy"];}}
        public static IPhysicalQuantity Inductance {get {return m_physicalQuantities["Inductance"];}}
        public static IPhysicalQuantity MagneticFlux {get {return m_physicalQuantities["MagneticFlux"];}}
        public static IPhysicalQuantity MomentOfForce {get {return m_physicalQuantities["MomentOfForce"];}}

        // unit less
        public static IPhysicalQuantity Number {get {return m_physicalQuantities["Number"];}}
        /// <summary>
        /// Unitless quantities are looked up in the same table, by key, exactly like the
        /// dimensioned ones.
        /// </summary>
        public static IPhysicalQuantity Order {get {return m_physicalQuantities["Order"];}}
        public static IPhysicalQuantity Cycle {get {return m_physicalQuantities["Cycle"];}}
    }
}
