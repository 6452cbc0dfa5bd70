using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// <para>Object for defining the table of all known units</para>
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IUnitInfoTable))]
	[ProgId("BKPlatform.UnitInfoTable"), Guid("436505C4-1DCD-4fc6-8F98-789FA1F01086")]
    public class UnitInfoTable : Collection<IUnitInfo>, IUnitInfoTable, ICloneable {

    #region Private data members and properties
        /// <summary>
        /// <para>Internal private dictionary for mapping from unit name to IUnitInfo</para>
        /// </summary>
		private Dictionary<string, IUnitInfo>		m_name2UnitInfo = new Dictionary<string,IUnitInfo>();

        /// <summary>
        /// <para>True when the table is read-only</para>
        /// </summary>
        private bool m_readOnly = false;
        /// <summary>
        /// <para>Accessor and mutator property for the m_readOnly property</para>
        /// </summary>
		public virtual bool ReadOnly {
			get { return m_readOnly; }
			set {
                // Setting the same value again returns at once, so assigning true to a locked
                // table, or false to an open one, never throws.
                if (m_readOnly == value) return;
				// The lock only goes one way: once true, any attempt to set it back to false
				// throws, so a table handed out read-only stays read-only for its lifetime.
				if (m_readOnly)
					throw ErrorUtility.InvalidOperation("UnitInfoTable.ReadOnly (set) - The UnitInfoTable cannot be made writeable - it is 'ReadOnly'");
				m_readOnly = value;
			} // end set
		} // end ReadOnly
        
        /// <summary>
        /// <para>Virtual function to access the <see cref="IUnitInfo"/> object from the
        /// <paramref name="name"/> given as input argument</para>
        /// </summary>
		/// <value>Read only property (indexed)</value>
		public virtual IUnitInfo this[string name] {
			get {
				// Null or empty names throw rather than return null, so callers cannot use this
				// indexer to probe for a blank name.
				if (string.IsNullOrEmpty(name))
					throw ErrorUtility.NullBlankString("name", "UnitInfoTable.this[string] (get)");
				IUnitInfo value;
				// A missing name returns null instead of throwing; every duplicate check in this
				// class relies on that null to mean "free".
				if (!m_name2UnitInfo.TryGetValue(name, out value))
					return null;
				return value;
			} // end get
		} // end indexed property
    #endregion Private data members and properties

    #region IUnitInfoTable
        /// <summary>
        /// <para>Create a new IUnitInfo object in the IUnitInfoTable</para>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="physicalQuantity"></param>
        /// <param name="type"></param>
        /// <param name="number"></param>
        /// <param name="definition"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public virtual IUnitInfo Create(string name, IPhysicalQuantity physicalQuantity, UnitType type, double number, string definition, string description) {
            // This short form always passes caseSensitive true, noPrefix false, no extra
            // representations and no parse parameters.
            return Create(name, physicalQuantity, type, true, false, number, definition, null, description);
		} // end Create
    
            /// <summary>
        /// <para>Create a new IUnitInfo object in the IUnitInfoTable</para>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="namePhysicalQuantity"></param>
        /// <param name="type"></param>
        /// <param name="number"></param>
        /// <param name="definition"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public virtual IUnitInfo Create(string name, string namePhysicalQuantity, UnitType type, double number, string definition, string description) {
            // An empty or null quantity name gives a unit with no physical quantity; otherwise the
            // name is resolved through the factory's quantity table using every lookup type.
            IPhysicalQuantity physicalQuantity = string.IsNullOrEmpty(namePhysicalQuantity) ?
				null : UnitFactory.Factory.PhysicalQuantityTable[namePhysicalQuantity, PhysicalQuantityLookupType.All];
            return Create(name, physicalQuantity, type, number, definition, description);
		} // end Create
    
        /// <summary>
        /// Create a new IUnitInfo object in the IUnitInfoTable
        /// </summary>
        /// <param name="name"></param>
        /// <param name="physicalQuantity"></param>
        /// <param name="type"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="noPrefix"></param>
        /// <param name="number"></param>
        /// <param name="definition"></param>
        /// <param name="representations"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public virtual IUnitInfo Create(string name, IPhysicalQuantity physicalQuantity, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description) {
			// The checks run before the trim, so a name of only spaces passes this test and is
			// then trimmed to an empty string that is used as a key.
			if (string.IsNullOrEmpty(name))
				throw ErrorUtility.NullBlankString("name", "UnitInfoTable.Create");
			if (m_readOnly)
				throw ErrorUtility.InvalidOperation("{0} - " +
					"The UnitInfoTable is read-only - no new Unit symbols can be created", "UnitInfoTable.Create");
			// Trimming before the duplicate check means " m" and "m" count as the same name.
			name = name.Trim();
			IUnitInfo existing = this[name];
			// Duplicates are rejected here with the existing unit's definition in the message;
			// InsertItem repeats the check for callers who add directly through the collection.
			if (existing != null)
				throw ErrorUtility.Argument("name", "{0} - The name: '{1}' has already been registered with the unit definition: '{2}'", 
					"UnitInfoTable.Create", name, existing.Definition);
            IUnitInfo unitInfo = new UnitInfo(name, type, caseSensitive, noPrefix, number, definition, representations, description, physicalQuantity);
			// base.Add routes through the overridden InsertItem, which is what records the name in
			// the dictionary.
			base.Add(unitInfo);
			return unitInfo;
        } // end method

        /// <summary>
        /// Create a new IUnitInfo object in the IUnitInfoTable
        /// </summary>
        /// <param name="name"></param>
        /// <param name="physicalQuantity"></param>
        /// <param name="type"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="noPrefix"></param>
        /// <param name="number"></param>
        /// <param name="definition"></param>
        /// <param name="representations"></param>
        /// <param name="description"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual IUnitInfo Create(string name, IPhysicalQuantity physicalQuantity, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description, ParseParameters[] parameters) {
			if (string.IsNullOrEmpty(name))
				throw ErrorUtility.NullBlankString("name", "UnitInfoTable.Create");
			if (m_readOnly)
				throw ErrorUtility.InvalidOperation("{0} - " +
					"The UnitInfoTable is read-only - no new Unit symbols can be created", "UnitInfoTable.Create");
			// Same sequence as the overload above; the only difference is that the parse
			// parameters reach the UnitInfo constructor.
			name = name.Trim();
			IUnitInfo existing = this[name];
			if (existing != null)
				throw ErrorUtility.Argument("name", "{0} - The name: '{1}' has already been registered with the unit definition: '{2}'", 
					"UnitInfoTable.Create", name, existing.Definition);
            IUnitInfo unitInfo = new UnitInfo(name, type, caseSensitive, noPrefix, number, definition, representations, description, physicalQuantity, parameters);
			base.Add(unitInfo);
			return unitInfo;
        } // end method
    
        /// <summary>
        /// Create a new IUnitInfo object in the IUnitInfoTable
        /// </summary>
        /// <param name="name"></param>
        /// <param name="namePhysicalQuantity"></param>
        /// <param name="type"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="noPrefix"></param>
        /// <param name="number"></param>
        /// <param name="definition"></param>
        /// <param name="representations"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public virtual IUnitInfo Create(string name, string namePhysicalQuantity, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description) {
            IPhysicalQuantity physicalQuantity = string.IsNullOrEmpty(namePhysicalQuantity) ?
				null : UnitFactory.Factory.PhysicalQuantityTable[namePhysicalQuantity, PhysicalQuantityLookupType.All];
            // Forwards null parse parameters, giving the same result as the overload without them.
            return Create(name, physicalQuantity, type, caseSensitive, noPrefix, number, definition, representations, description, null);
		} // end method
    
        /// <summary>
        /// Create a new IUnitInfo object in the IUnitInfoTable
        /// </summary>
        /// <param name="name"></param>
        /// <param name="namePhysicalQuantity"></param>
        /// <param name="type"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="noPrefix"></param>
        /// <param name="number"></param>
        /// <param name="definition"></param>
        /// <param name="representations"></param>
        /// <param name="description"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual IUnitInfo Create(string name, string namePhysicalQuantity, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description, ParseParameters[] parameters) {
            IPhysicalQuantity physicalQuantity = string.IsNullOrEmpty(namePhysicalQuantity) ?
				null : UnitFactory.Factory.PhysicalQuantityTable[namePhysicalQuantity, PhysicalQuantityLookupType.All];
            return Create(name, physicalQuantity, type, caseSensitive, noPrefix, number, definition, representations, description, parameters);
		} // end method

        #region IListReadonly<IUnitInfo> and IListReadonly Members

        object System.Collections.Generic.IListReadonly.this[int index] {
            get {
                // The int indexer of the base collection; an index outside 0..Count-1 throws
                // rather than returning null.
                return this[index];
            }
        }

        bool System.Collections.Generic.IListReadonly.Contains(object item) {
            // Null and objects of other types are reported as absent instead of throwing.
            if (item == null)  return false;
            IUnitInfo value =  item as IUnitInfo;
            if (value == null) return false;
            return Contains(value);
        }

        int System.Collections.Generic.IListReadonly.IndexOf(object item) {
            // Null and objects of other types give -1, the same answer as an item not in the list.
            if (item == null) return -1;
            IUnitInfo value = item as IUnitInfo;
            if (value == null) return -1;
            return IndexOf(value);
        }

        #endregion

        #region ICollectionReadonly<IUnitInfo> and ICollectionReadonly Members

        bool System.Collections.Generic.ICollectionReadonly.IsReadOnly {
            get {
                // Always reports false, even after ReadOnly has been set to true.
                return false;
            }
        }

        void System.Collections.Generic.ICollectionReadonly.CopyTo(Array array, int arrayIndex) {
            // The target array's bounds are not checked here; array.SetValue throws if arrayIndex
            // plus Count runs past its end or the element type does not fit.
            if (array == null)
                throw ErrorUtility.NullArgument("array", "UnitInfoTable.CopyTo");
            foreach (IUnitInfo item in this)
                array.SetValue(item, arrayIndex++);
        }

        #endregion

        #region ICloneable Members

        public virtual object Clone() {
            // Goes through the copy constructor, so the clone holds cloned units and starts
            // writable whatever this table's ReadOnly state is.
            return new UnitInfoTable(this);
        }

        #endregion

        #region Object overrides

        public override bool Equals(object obj) {
            if (obj == null) return false;
            // Only tables of exactly the same runtime type compare equal; a subclass never equals
            // its base.
            if (obj.GetType() != GetType()) return false;
            IUnitInfoTable other = (IUnitInfoTable)obj;
            // Counts must match first; since names are unique on both sides, equal counts plus
            // every name matching means both hold the same set. Order is ignored.
            if (base.Count != ((System.Collections.Generic.ICollectionReadonly)other).Count) return false;
            foreach (IUnitInfo thisPrefix in this) {
                IUnitInfo otherPrefix = other[thisPrefix.Name];
                // Each unit is compared with object.Equals, so a null from a missing name in the
                // other table makes the result false.
                if (!object.Equals(thisPrefix, otherPrefix)) return false;
            } // end foreach
            return true;
        }

        public override int GetHashCode() {
 	        // The hash code is per instance, so two tables that compare equal usually hash
 	        // differently; do not use them as dictionary keys by value.
 	        return base.GetHashCode();
        }

        #endregion
    #endregion IUnitInfoTable

    #region Constructors
    /// <summary>
    /// Internal parameterless form gives an empty, writable table.
    /// </summary>
    internal UnitInfoTable() {}
    public UnitInfoTable(bool loadKnownUnits) : this() {
        // With false the table starts empty and must be filled through Create or Add.
        if (loadKnownUnits) DefineKnownUnits();
    }

    /// <summary>
    /// Copy constructor - should create an exact copy of the existing table
    /// </summary>
    /// <param name="table"></param>
		public UnitInfoTable(UnitInfoTable table) {
			// Every unit is cloned before adding, so later changes to units in one table do not
			// reach the other; the read-only flag is not copied.
			int count = table.Count;
			for (int i = 0; i < count; i++)
				Add((IUnitInfo)table[i].Clone());
		} // end copy constructor

    #endregion Constructors

    #region Clear/Insert/Remove/Set
		/// <summary>
		/// <para>Clear the contents of the collection table</para>
		/// </summary>
		protected override void ClearItems() {
			// Clearing is refused on a locked table, like every other change.
			if (m_readOnly)
				throw ErrorUtility.InvalidOperation("UnitInfoTable.ClearItems - The UnitInfoTable is read-only - no new Unit symbols can be created");
			// The dictionary must be emptied together with the list, or later adds of the same
			// names would be rejected as duplicates.
			m_name2UnitInfo.Clear();
			base.ClearItems();
		} // end ClearItems

		/// <summary>
		/// <para>Addition of an IUnitInfo object to the table at a specific position</para>
		/// </summary>
		/// <param name="index">Zero based index</param>
		/// <param name="item">Proper initialised object of type IUnitInfo</param>
		protected override void InsertItem(int index, IUnitInfo item) {
			// Null items throw here, so every stored item can be dereferenced for its Name without
			// a check.
			if (item == null)
				throw ErrorUtility.NullArgument("item", "UnitInfoTable.InsertItem");
			if (m_readOnly)
				throw ErrorUtility.InvalidOperation("{0} - The UnitInfoTable is read-only - no new Unit symbols can be created", "UnitInfoTable.InsertItem");
			// The name is used as it stands; unlike Create no trim is applied, so " m" can sit
			// beside "m" when added directly.
			IUnitInfo existing = this[item.Name];
			if (existing != null)
				throw ErrorUtility.Argument("name", "{0} - The name: '{1}' has already been registered with the unit definition: '{2}'", 
					"UnitInfoTable.InsertItem", item.Name, item.Definition);
			// The dictionary is updated before the list; if the list insert throws on a bad index,
			// the name stays registered with no item behind it.
			m_name2UnitInfo.Add(item.Name, item);
			base.InsertItem(index, item);
		} // end InsertItem

		/// <summary>
		/// <para>Removal of an IUnitInfo object from an ordinal position in the table</para>
		/// </summary>
		/// <param name="index">Zero based index</param>
		protected override void RemoveItem(int index) {
			if (m_readOnly)
				throw ErrorUtility.InvalidOperation("{0} - The UnitInfoTable is read-only - no new Unit symbols can be created", "UnitInfoTable.RemoveItem");
			// Items are never null in this table, but the check keeps the dictionary in step
			// either way.
			IUnitInfo existing = base[index];
			if (existing != null) m_name2UnitInfo.Remove(existing.Name);
			base.RemoveItem(index);
		} //end RemoveItem

		/// <summary>
		/// <para>Replacement of an IUnitInfo object located at a spesific ordinal position</para>
		/// </summary>
		/// <param name="index">Zero based index</param>
		/// <param name="item">Proper initialised object of type IUnitInfo</param>
		protected override void SetItem(int index, IUnitInfo item) {
			if (item == null)
				throw ErrorUtility.NullArgument("item", "UnitInfoTable.SetItem");
			if (m_readOnly)
				throw ErrorUtility.InvalidOperation("{0} - The UnitInfoTable is read-only - no new Unit symbols can be created", "UnitInfoTable.SetItem");
			IUnitInfo existing = base[index];
			IUnitInfo clash = this[item.Name];
			// A name held by the item at this index is not a clash, so an item can be replaced by
			// one with the same name; any other clash throws before the dictionary is changed.
			if (clash != null && !object.ReferenceEquals(clash, existing))
				throw ErrorUtility.Argument("name", "{0} - The name: '{1}' has already been registered with the unit definition: '{2}'", 
					"UnitInfoTable.SetItem", item.Name, item.Definition);
			if (existing != null) m_name2UnitInfo.Remove(existing.Name);
			// Dictionary and list are updated together so lookups by name and by index always see
			// the same items.
			m_name2UnitInfo.Add(item.Name, item);
			base.SetItem(index, item);
		} // end SetItem
        #endregion Clear/Insert/Remove/Set

    #region Private helper methods
        /// <summary>
        /// <para>Private function for creating a new <see cref="IUnitInfo"/>
        /// object with a <see cref="UnitType"/> reduce type</para>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="namePhysicalQuantity"></param>
        /// <param name="type"></param>
        /// <param name="reduceType"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="noPrefix"></param>
        /// <param name="number"></param>
        /// <param name="definition"></param>
        /// <param name="representations"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        private IUnitInfo Create(string name, string namePhysicalQuantity, UnitType type, UnitType reduceType, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description) {
            IPhysicalQuantity physicalQuantity = string.IsNullOrEmpty(namePhysicalQuantity) ?
				null : UnitFactory.Factory.PhysicalQuantityTable[namePhysicalQuantity, PhysicalQuantityLookupType.All];
            // The cast needs the public Create to build a concrete UnitInfo; a subclass returning
            // another type from Create makes this throw.
            UnitInfo unitInfo = (UnitInfo)Create(name, physicalQuantity, type, caseSensitive, noPrefix, number, definition, representations, description, null);
            // The reduce type is set after creation because no public Create overload takes it.
            unitInfo.ReduceType = reduceType;
            return unitInfo;
        } // end method

        /// <summary>
        /// <para>Private function for defining all the known units and thereby building up
        /// the comprehensive unit table</para>
        /// </summary>
        private void DefineKnownUnits() {
            // Basic SI units
            Create("kg", "Mass", UnitType.SIBasic, true, true, 1, null, null, "Mass and weight (kilogram)");
            // From here on the unit names use only SI base names; any later definition may refer
            // to units already defined above it, such as "g" defined in "kg".
            Create("m", "Displacement", UnitType.SIBasic, true, false, 1, null, null, "Displacement (meter)"); 
            Create("s", "Time", UnitType.SIBasic, true, false, 1, null, null, "Time (second)"); 
            Create("A", "ElectricalCurrent", UnitType.SIBasic, true, false, 1, null, null, "Electrical current (Ampere)"); 
            Create("K", "Temperature", UnitType.SIBasic, true, false, 1, null, null, "Temperature (Kelvin)");
            Create("mol", "AmountOfSubstance", UnitType.SIBasic, true, false, 1, null, null, "Amount of matter (mol)");
            Create("cd", "LuminousIntensity", UnitType.SIBasic, true, false, 1, null, null, "Light intensity (candela)");
            // SI derived units
            Create("g", "Mass", UnitType.SIDerived, true, false, 0.001, "kg", null, "Mass and weight (kilogram)");
            Create("Bq", "Activity",UnitType.SIDerived, true, false, 1, "s^-1", null, "Activity of radioactive source (Becquerel)");
            Create("C", "ElectricalCharge", UnitType.SIDerived, true, false, 1, "A s", null, "Charge (Coulomb)");
            Create("°C", "Temperature", UnitType.SIDerived, true, false, 1, "K", null, "Temperature difference and absolute scale (Degree Celsius)");
            Create("℃", "Temperature", UnitType.SIDerived, true, false, 1, "K", null, "Temperature difference and absolute scale (Degree Celsius)");
            // Defined in terms of "°C", so it must stay after that entry.
            Create("Celsius", "Temperature", UnitType.SIDerived, true, false, 1, "°C", null, "Temperature difference and absolute scale (Degree Celsius)");
            Create("F", "Capacitance", UnitType.SIDerived, true, false, 1, "kg^-1 m^-2 s^4 A^2", new string[] { "C/V" }, "Capacitance (Farad)");
            Create("H", "Inductance", UnitType.SIDerived, true, false, 1, "kg m^2 s^-2 A^-2", new string[] { "V s/A" }, "Inductance (Henry)");
            Create("Hz", "Frequency", UnitType.SIDerived, true, false, 1, "s^-1", null, "Frequency (Hertz)");
            Create("J", "Energy", UnitType.SIDerived, true, false, 1, "kg m^2 s^-2", null, "Energy (Joule)");
            Create("N", "Force", UnitType.SIDerived, true, false, 1, "kg m s^-2", null, "Force (Newton)");
            Create("Ohm", "ElectricalResistance", UnitType.SIDerived, true, false, 1, "kg m^2 s^-3 A^-2", new string[] { "V/A" }, "Electrical resistance (Ohm)"); 
            Create("Pa", "SoundPressure", UnitType.SIDerived, true, false, 1, "kg m^-1 s^-2", null, "Pressure (Pascal)");
            Create("rad", "PlanarAngle", UnitType.Other, true, false, 1, null, null, "Planar angle (radian)");
            Create("S", "ElectricalConductance", UnitType.SIDerived, true, false, 1, "kg^-1 m^-2 s^3 A^2", new string[] { "Ohm^-1" }, "Conductance (Siemens)");
            Create("T", "MagneticFluxDensity", UnitType.SIDerived, true, false, 1, "kg s^-2 A^-1", null, "Magnetic flux density (Tesla)");
            Create("V", "ElectricalPotential", UnitType.SIDerived, true, false, 1, "kg m^2 s^-3 A^-1", null, "Electrical potential (Volt)");
            Create("W", "Power", UnitType.SIDerived, true, false, 1, "kg m^2 s^-3", null, "Power (Watt)");
            Create("Wb", "MagneticFlux", UnitType.SIDerived, true, false, 1, "kg m^2 s^-2 A^-1", null, "Magnetic flux (Weber)");
	    // noPrefix is true here, so "min" is never split into a prefix and a unit.
	    Create( "min", "Time", UnitType.SIOther, true, true, 60, "s", null, "Time (minute)" );
            Create("h", "Time", UnitType.SIOther, true, true, 3600, "s", null, "Time (hour)");
            Create("d", "Time", UnitType.SIOther, true, true, 86400, "s", null, "Time (day)");
            // Math.PI/180 radian per degree, about 0.0174533; arcmin and arcsec then scale by 1/60
            // and 1/3600 of a degree.
            Create("deg", "PlanarAngle", UnitType.SIOther, true, false, Math.PI/180, "rad", null, "Planar angle (degree)");
            Create("arcmin", "PlanarAngle", UnitType.SIOther, true, false, 1.0/60, "deg", null, "Planar angle (arc minute)");
            Create("arcsec", "PlanarAngle", UnitType.SIOther, true, false, 1.0/3600, "deg", null, "Planar angle (arc second)");
            Create("l", "Volume", UnitType.SIOther, true, true, 0.001, "m^3", null, "Volume (liter)");
            Create("t", "Mass", UnitType.SIOther, true, true, 1000, "kg", null, "Mass or weight (tonne)");
            Create("eV", "Energy", UnitType.SIOther, true, false, 1.60219e-19, "J", null, "Energy (electron Volt)");
            Create("u", "Mass", UnitType.SIOther, true, false, 1.66053873e-27, "kg", null, "Mass (atomic mass)");
            Create("Å", "Displacement", UnitType.SIOther, true, true, 1e-10, "m", null, "Displacement (Ångström)");
            Create("ar", "Area", UnitType.SIOther, true, false, 100, "m^2", null, "Area (ar)");
            Create("ha", "Area", UnitType.SIOther, true, true, 10000, "m^2", null, "Area (hectare)");    
            Create("bar", "Pressure", UnitType.SIOther, true, false, 1e5, "Pa", null, "Pressure (bar)");
            Create("b", "Area", UnitType.SIOther, true, false, 1e-28, "m^2", null, "Area (barn)");
            Create("Ci", "Activity", UnitType.SIOther, true, false, 3.7e10, "Bq", null, "Activity of radioactive source (Curie)");
            Create("R", "Ionisation", UnitType.SIOther, true, false, 2.58e4, "C/kg", null, "Ionisation of radiation from radioactive source (Roentgen)");
            // Case-insensitive and refers to "min", so "min" must already exist.
            Create("RPM", "RotationalFrequency", UnitType.SIOther, false, true, 1, "min^-1", null, "Rotational Frequency (per minute)");
            Create("sr", "SolidAngle", UnitType.SIDerived, true, false, 1, null, null, "Solid angle (steradian)");
            // Miscellanious
            Create("order", "Order", UnitType.Other, false, false, 1, null, null, "Order"); 
            Create("dec", "Decade", UnitType.Other, true, true, 10, null, null, "Decade"); 
            Create("rev", "PlanarAngle", UnitType.Other, false, true, 360, "deg", null, "Revolutions - i.e. complete rotations"); 
            // The factor 5/9.0 is written with a double divisor; integer 5/9 would give 0.
            Create("°F", "Temperature", UnitType.Other, true, true, 5/9.0, "°C", null, "Temperature difference (Relative Degree Fahrenheit)");
            Create("cycle", "Cycle", UnitType.Other, true, false, 1, null, null, "Cycle - count of a cyclic phenomenon");
            Create("dB", "Number", UnitType.Other, true, true, 1, null, null, "Decibel for relative values");
            // An empty quantity name gives no physical quantity; the Reference parse parameter
            // marks this as taking a reference value after it.
            Create("dB ref", "", UnitType.Other, true, true, 1, null, null, "Decibel", new ParseParameters[] { ParseParameters.Reference });
            Create("dB re", "", UnitType.Other, true, true, 1, null, null, "Decibel", new ParseParameters[] { ParseParameters.Reference });
            Create("phon", "Number", UnitType.Other, true, true, 1, null, null, "Perceived loudness (At 1 kHz equal to 1 dB ref 20 µPa)"); 
            Create("sone", "Number", UnitType.Other, true, true, 1, null, null, "Perceived loudness (equal to 2^((phon - 40)/10) - i.e. 40 phon ~ 1 sone)"); 
            Create("acum", "Number", UnitType.Other, true, true, 1, null, null, "Perceived sharpness of sound (One acum is defined as the sharpness of a band of noise centred on 1000 Hz, 1 critical-bandwidth wide, with a level of 60 dB(SPL))"); 
            Create("asper", "Number", UnitType.Other, true, true, 1, null, null, "Perceived roughness of sound (amplitude variations - One asper is defined as the roughness produced by a 1000Hz tone of 60dB which is 100% amplitude modulated at 70Hz)"); 
            Create("vacil", "Number", UnitType.Other, true, true, 1, null, null, "Fluctuation of sound (One vacil is the fluctuation strength for pure tone sound with an amplitude of 50 dB at 1 kHz, which is 100 % modulated in amplitude at a modulation frequency of 4 Hz)"); 
            Create("impetus", "Number", UnitType.Other, true, true, 1, null, null, "Impulsiveness"); 
            Create("bark", "Number", UnitType.Other, true, true, 1, null, null, "Pyschoacoustical scale (frequency bands)"); 
            // The only call to the private overload: "%" is listed as Other but reduces as
            // SIDerived, with factor 0.01 of "1".
            Create("%", "Number", UnitType.Other, UnitType.SIDerived, false, true, 0.01, "1", null, "Percentage - 100'th of the whole"); 
        } // end method
    #endregion Private helper methods
    } // end class UnitInfoTable
} // end namespace
