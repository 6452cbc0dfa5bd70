/*
 * Keeps an ordered list of physical quantities that can also be looked up by Id, by display name
 * or by dimension exponents. The inherited Collection hooks are overridden so that every insert,
 * replace, remove and clear also updates a private Id-to-item dictionary, which rejects null items
 * and duplicate Ids. The Create methods check the Id, build a PhysicalQuantity and add it through
 * the base Add, so it passes the same duplicate check. The table can be preloaded with SI base and
 * derived quantities, and it implements read-only list members and order-insensitive equality.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// For COM, no class interface is generated, so clients see the type only through
    /// IPhysicalQuantityTable under the given ProgId and Guid.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IPhysicalQuantityTable))]
    [System.Runtime.InteropServices.ProgId("BKPlatform.PhysicalQuantityTable")]
    [System.Runtime.InteropServices.Guid("7C4B55FD-E17D-41b2-93E8-5381D7DA8300")]
    public class PhysicalQuantityTable :
        Collection<IPhysicalQuantity>,
        IPhysicalQuantityTable
    {
        /// <summary>
        /// Lookup index by Id, kept in step with the list by InsertItem, SetItem, RemoveItem and
        /// ClearItems. Keys use the default string comparer, so "mass" and "Mass" are different
        /// Ids.
        /// </summary>
        private
        Dictionary<string, IPhysicalQuantity> m_id2PhysicalQuantity = new Dictionary<string, IPhysicalQuantity>();

        /// <summary>
        /// Uses the hashed index rather than scanning the list, and returns null for an unknown Id
        /// instead of throwing.
        /// </summary>
        public virtual IPhysicalQuantity this[string id]
        {
            get
            {
                if (id == null)
                    throw ErrorUtility.NullArgument("id", "PhysicalQuantityTable.this[string]");

                IPhysicalQuantity res;
                if (m_id2PhysicalQuantity.TryGetValue(id, out res) == false)
                    return null;

                return res;
            }
        }

        /// <summary>
        /// The lookup type is treated as flags. With Id and Name both set, "Current" is not an Id,
        /// so the Id step yields null and the name scan returns the ElectricalCurrent entry. If
        /// neither flag is set, the result is null.
        /// </summary>
        public virtual IPhysicalQuantity this[string idName, PhysicalQuantityLookupType lookupType]
        {
            get
            {
                if (idName == null)
                    throw ErrorUtility.NullArgument("idName", "PhysicalQuantityTable.this[string, PhysicalQuantityLookupType]");

                IPhysicalQuantity res = null;
                if ((lookupType & PhysicalQuantityLookupType.Id) != 0)
                {
                    res = this[idName];
                }

                if (res != null)
                    return res;

                // Name matching is exact and case-sensitive and runs in list order, so when names
                // repeat, the earliest-added item wins.
                if ((lookupType & PhysicalQuantityLookupType.Name) != 0)
                {
                    foreach (var item in this)
                    {
                        if (item.Name == idName)
                            return item;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the first item in list order whose ExponentsEquals accepts the array. Several
        /// preloaded entries share a dimension, for example Displacement and Length, so the one
        /// added earlier is reached first.
        /// </summary>
        public virtual IPhysicalQuantity this[double[] exponents]
        {
            get
            {
                if (exponents == null)
                    throw ErrorUtility.NullArgument("exponents", "PhysicalQuantityTable.this[double[]]");

                // Search for a physical quantity having the same dimension
                foreach (var item in this)
                {
                    if (item.ExponentsEquals(exponents))
                        return item;
                }

                return null;
            }
        }

        /// <summary>
        /// The Id is checked before the object is built, so no PhysicalQuantity is created on a
        /// duplicate. base.Add runs through InsertItem, which checks again and registers the Id.
        /// </summary>
        public virtual IPhysicalQuantity Create(string id, string name, double[] exponents, string standardUnitText, string description)
        {
            if (id == null)
                throw ErrorUtility.NullArgument("id", "PhysicalQuantityTable.Create");

            IPhysicalQuantity pq = this[id];
            if (pq != null)
                throw ErrorUtility.Argument("id", "{0} - The identification: '{1}' has already been registered", "PhysicalQuantityTable.Create", id);

            pq = new PhysicalQuantity(id, name, exponents, standardUnitText, description);
            base.Add(pq);

            return pq;
        }

        /// <summary>
        /// Same flow as the shorter overload, but it also passes the absolute flag, the
        /// characteristics and a reference value text such as "20 µPa".
        /// </summary>
        public virtual IPhysicalQuantity Create(string id, string name, double[] exponents,
            string standardUnitText, string description, bool isAbsolute, PhysicalQuantityCharacteristics characteristics, string defaultReferenceValueText)
        {
            if (id == null)
                throw ErrorUtility.NullArgument("id", "PhysicalQuantityTable.Create");

            IPhysicalQuantity pq = this[id];
            if (pq != null)
                throw ErrorUtility.Argument("id", "{0} - The identification: '{1}' has already been registered", "PhysicalQuantityTable.Create", id);

            pq = new PhysicalQuantity(id, name, exponents,
                standardUnitText, description, isAbsolute, characteristics, defaultReferenceValueText);
            base.Add(pq);

            return pq;
        }

        //==================================================================
        object IListReadonly.this[int index]
        {
            // Indexes the underlying list, so an index outside 0..Count-1 throws
            // ArgumentOutOfRangeException.
            get
            {
                return base[index];
            }
        }

        /// <summary>
        /// Null or non-IPhysicalQuantity arguments give false instead of failing a cast. Otherwise
        /// the list is searched using the item's own equality.
        /// </summary>
        bool IListReadonly.Contains(object item)
        {
            if (item == null)
                return false;

            IPhysicalQuantity pq = item as IPhysicalQuantity;
            if (pq == null)
                return false;

            return base.Contains(pq);
        }

        /// <summary>
        /// Mirrors Contains and returns -1 for null or foreign types rather than throwing.
        /// </summary>
        int IListReadonly.IndexOf(object item)
        {
            if (item == null)
                return -1;

            IPhysicalQuantity pq = item as IPhysicalQuantity;
            if (pq == null)
                return -1;

            return base.IndexOf(pq);
        }

        bool ICollectionReadonly.IsReadOnly
        {
            get
            {
                // Reported as writable, because items can still be added, replaced and removed
                // through the Collection members.
                return false;
            }
        }

        /// <summary>
        /// Writes items in list order into consecutive slots starting at arrayIndex. SetValue
        /// throws if a slot is past the end or the element type does not accept IPhysicalQuantity.
        /// </summary>
        void ICollectionReadonly.CopyTo(Array array, int arrayIndex)
        {
            if (array == null)
                throw ErrorUtility.NullArgument("array", "PhysicalQuantityTable.CopyTo");

            foreach (var item in this)
            {
                array.SetValue(item, arrayIndex++);
            }
        }

        //==================================================================
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Requires the exact same runtime type, so a subclass instance never equals a
            // base-class table.
            if (obj.GetType() != GetType())
                return false;

            IPhysicalQuantityTable other = (IPhysicalQuantityTable)obj;
            // Ids are unique in each table, so equal counts plus finding every item of the other
            // table by Id means both hold the same set. List order is ignored: tables filled in
            // different orders compare equal.
            if (base.Count != ((ICollectionReadonly)other).Count)
                return false;

            foreach (IPhysicalQuantity item in (IEnumerable<IPhysicalQuantity>)other)
            {
                IPhysicalQuantity own = this[item.Id];
                // A missing Id gives null here, which fails object.Equals against a non-null item.
                if (!object.Equals(item, own))
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        //==================================================================
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PhysicalQuantityTable"/> class.
        /// </summary>
        internal
        PhysicalQuantityTable()
        {
        }

        /// <summary>
        /// <param name="loadKnownVectors">Specify whether or not known physical quantities are loaded initially</param>
        /// Initializes a new instance of the <see cref="T:PhysicalQuantityTable"/> class.
        /// </summary>
        public
        PhysicalQuantityTable(bool loadKnownVectors)
            : this()
        {
            // When false, the table starts empty and quantities must be added through Create or
            // the Collection members.
            if (loadKnownVectors)
                DefineKnownPhysicalQuantities();
        }

        //==================================================================
        /// <summary>
        /// Removes all elements from the <see cref="Collection&lt;IPhysicalQuantity&gt;"/>.
        /// </summary>
        protected
        override
        void
        ClearItems()
        {
            // The index is cleared together with the list so that Ids from removed items can be
            // registered again.
            m_id2PhysicalQuantity.Clear();
            base.ClearItems();
        }

        /// <summary>
        /// Inserts an element into the <see cref="Collection&lt;IPhysicalQuantity&gt;"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param><param name="item">The object to insert. The value can be null for reference types.</param><exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index"/> is less than zero.-or-<paramref name="index"/> is greater than <see cref="Count"/>.</exception>
        protected
        override
        void
        InsertItem(
        int index,
            IPhysicalQuantity item
        )
        {
            // Null is rejected because the item's Id is needed as the dictionary key.
            if (item == null)
                throw ErrorUtility.NullArgument("item", "PhysicalQuantityTable.InsertItem");

            IPhysicalQuantity pq = this[item.Id];
            if (pq != null)
                throw ErrorUtility.Argument("id", "{0} - The identification: '{1}' has already been registered", "PhysicalQuantityTable.InsertItem", item.Id);
            // The Id is registered before the list insert. Together with the check above, this
            // keeps Ids unique across the list.
            m_id2PhysicalQuantity.Add(item.Id, item);

            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes the element at the specified index of the <see cref="Collection&lt;IPhysicalQuantity&gt;"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param><exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index"/> is less than zero.-or-<paramref name="index"/> is equal to or greater than <see cref="Count"/>.</exception>
        protected
        override
        void
        RemoveItem(
        int index
        )
        {
            // Reading base[index] first throws for an invalid index before the dictionary is
            // touched. The null check is defensive, since insert and set reject null items.
            IPhysicalQuantity oldItem = base[index];
            if (oldItem != null)
                m_id2PhysicalQuantity.Remove(oldItem.Id);

            base.RemoveItem(index);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param><param name="item">The new value for the element at the specified index. The value can be null for reference types.</param><exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index"/> is less than zero.-or-<paramref name="index"/> is greater than <see cref="Count"/>.</exception>
        protected
        override
        void
        SetItem(
        int index,
            IPhysicalQuantity item
        )
        {
            if (item == null)
                throw ErrorUtility.NullArgument("item", "PhysicalQuantityTable.SetItem");

            // An Id held by the item being replaced is allowed, so replacing an item with one
            // that has the same Id passes the duplicate check below.
            IPhysicalQuantity oldItem = base[index];

            IPhysicalQuantity pq = this[item.Id];
            // Replacing the item at index 1 with a new item whose Id is "Mass" throws when "Mass"
            // is held by a different item, whatever its position.
            if (pq != null && !object.ReferenceEquals(pq, oldItem))
                throw ErrorUtility.Argument("id", "{0} - The identification: '{1}' has already been registered", "PhysicalQuantityTable.SetItem", item.Id);
            // The old Id is removed before the new one is added. Otherwise a same-Id replacement
            // would make Dictionary.Add throw on the duplicate key.
            if (oldItem != null)
                m_id2PhysicalQuantity.Remove(oldItem.Id);
            m_id2PhysicalQuantity.Add(item.Id, item);

            base.SetItem(index, item);
        }

        //==================================================================
        private
        void
        DefineKnownPhysicalQuantities()
        {
            // *** Keep the list of known PQ Ids in FThe005.cs in sync ***
            // Basic Physical Quantities ( SI base quantities and units http://en.wikipedia.org/wiki/SI_base_unit
            Create( "Mass", "Mass", new double[]{ 1, 0, 0, 0, 0, 0, 0 }, "kg", "Amount of matter (inertial and gravitational)" );
            // Each exponent array holds powers of the seven base quantities in this order: mass,
            // length, time, current, temperature, amount of substance and luminous intensity.
            // Every Id here must be unique, or Create throws during construction.
            Create( "Displacement", "Displacement", new double[]{ 0, 1, 0, 0, 0, 0, 0 }, "m", "Position difference" );
            Create( "Length", "Length", new double[]{ 0, 1, 0, 0, 0, 0, 0 }, "m", "Size" ); // same as Displacement
            Create( "Time", "Time", new double[]{ 0, 0, 1, 0, 0, 0, 0 }, "s", "Time" );
            Create( "ElectricalCurrent", "Current", new double[]{ 0, 0, 0, 1, 0, 0, 0 }, "A", "Electrical Current" );
            Create( "Temperature", "Temperature", new double[]{ 0, 0, 0, 0, 1, 0, 0 }, "K", "Absolute temperature" );
            Create( "AmountOfSubstance", "Amount of Substance", new double[]{ 0, 0, 0, 0, 0, 1, 0 }, "mol", "Amount of matter (number of particles)" );
            Create( "LuminousIntensity", "Luminous Intensity", new double[]{ 0, 0, 0, 0, 0, 0, 1 }, "cd", "Visible light power" );
            // Derived SI units ( http://en.wikipedia.org/wiki/SI_derived_units#SI_derived_units_with_special_names )
            Create( "ElectricalConductance", "Conductance", new double[]{ -1, -2, 3, 2, 0, 0, 0 }, "S", "Material conductivity (electrical current)" );
            Create( "Capacitance", "Capacitance", new double[]{ -1, -2, 4, 2, 0, 0, 0 }, "F", "Electrical charge storage capacity" );
            Create( "Ionisation", "Ionisation", new double[]{ -1, 0, 1, 1, 0, 0, 0 }, "C/kg", "Ionisation" );
            // Frequency, RotationalFrequency, AngularVelocity and Activity share the exponents
            // {0,0,-1}. They are distinguished only by Id, name and unit text, and an exponent
            // lookup reaches Frequency first.
            Create( "Frequency", "Frequency", new double[]{ 0, 0, -1, 0, 0, 0, 0 }, "Hz", "Number of repetitions per Time" );
            Create( "RotationalFrequency", "Rotational Frequency", new double[]{ 0, 0, -1, 0, 0, 0, 0 }, "s¯¹", "Number of rotations per Time" );
            Create( "AngularVelocity", "Angular Velocity", new double[]{ 0, 0, -1, 0, 0, 0, 0 }, "rad/s", "Angular rotational velocity" );
            Create( "Activity", "Activity", new double[]{ 0, 0, -1, 0, 0, 0, 0 }, "s¯¹", "Number of reactions per Time" );
            // Several quantities below are dimensionless with all-zero exponents, so their
            // dimension alone cannot tell them apart.
            Create( "PlanarAngle", "Planar Angle", new double[]{ 0, 0, 0, 0, 0, 0, 0 }, "rad", "Planar Angle" );
            Create( "SolidAngle", "Solid Angle", new double[]{ 0, 0, 0, 0, 0, 0, 0 }, "sr", "Spatial Angle" );
            Create( "Strain", "Strain", new double[]{ 0, 0, 0, 0, 0, 0, 0 }, "m/m", "Relative Length increment" );
            Create( "Order", "Order", new double[]{ 0, 0, 0, 0, 0, 0, 0 }, "order", "Frequency relative some base Frequency" );
            Create( "ElectricalCharge", "Charge", new double[]{ 0, 0, 1, 1, 0, 0, 0 }, "C", "Amount of electrical charge" );
            Create( "Acceleration", "Acceleration", new double[]{ 0, 1, -2, 0, 0, 0, 0 }, "m/s²", "Change of Velocity per Time" );
            Create( "AngularAcceleration", "Angular Acceleration", new double[]{ 0, 0, -2, 0, 0, 0, 0 }, "rad/s²", "Angular rotational acceleration" );
            Create( "Velocity", "Velocity", new double[]{ 0, 1, -1, 0, 0, 0, 0 }, "m/s", "Change of location per Time" );
            Create( "Area", "Area", new double[]{ 0, 2, 0, 0, 0, 0, 0 }, "m²", "Area" );
            Create( "Volume", "Volume", new double[]{ 0, 3, 0, 0, 0, 0, 0 }, "m³", "Volume" );
            Create( "VolumeVelocity", "Volume Velocity", new double[]{ 0, 3, -1, 0, 0, 0, 0 }, "m³/s", "Volume velocity" );
            Create( "MassDensity", "Mass Density", new double[]{ 1, -3, 0, 0, 0, 0, 0 }, "kg/m³", "Mass per Volume" );
            // Uses the longer overload: not absolute, amplitude characteristics, and a reference
            // value text. Parentheses in an Id such as "SoundPressure(Water)" are fine as a
            // dictionary key.
            Create( "SoundPressure", "Sound Pressure", new double[]{ 1, -1, -2, 0, 0, 0, 0 }, "Pa", "Pressure variations by Sound phenomenon",
                false, PhysicalQuantityCharacteristics.Amplitude, "20 µPa" );
            Create( "SoundPressure(Water)", "Sound Pressure in water", new double[]{ 1, -1, -2, 0, 0, 0, 0 }, "Pa", "Pressure variations by Sound phenomenon in water",
                false, PhysicalQuantityCharacteristics.Amplitude, "1 µPa" );
            // Shares kg·m⁻¹·s⁻² with both sound pressures, EnergyDensity and Stress. Because of
            // list order, an exponent lookup reaches SoundPressure before this entry.
            Create( "Pressure", "Pressure", new double[]{ 1, -1, -2, 0, 0, 0, 0 }, "Pa", "Total pressure" );
            Create( "EnergyDensity", "Energy Density", new double[]{ 1, -1, -2, 0, 0, 0, 0 }, "J/m³", "Energy per Volume" );
            Create( "Stress", "Stress", new double[]{ 1, -1, -2, 0, 0, 0, 0 }, "N/m²", "Force per Area (inside matter)" );
            Create( "MagneticFluxDensity", "Magnetic Flux Density", new double[]{ 1, 0, -2, -1, 0, 0, 0 }, "T", "Magnetic field (Tesla == Wb/m²)" );
            // Force {1, 1, -2} is kg·m·s⁻², which is the newton.
            Create( "Force", "Force", new double[]{ 1, 1, -2, 0, 0, 0, 0 }, "N", "Force" );
            Create( "ElectricalResistance", "Resistance", new double[]{ 1, 2, -3, -2, 0, 0, 0 }, "Ohm", "Electrical resistance" );
            Create( "ElectricalPotential", "Voltage", new double[]{ 1, 2, -3, -1, 0, 0, 0 }, "V", "Electrical Potential Energy" );
            Create( "Power", "Power", new double[]{ 1, 2, -3, 0, 0, 0, 0 }, "W", "Energy change per Time" );
            // Energy and MomentOfForce share {1, 2, -2}: joule and newton-metre have the same
            // dimension.
            Create( "Energy", "Energy", new double[]{ 1, 2, -2, 0, 0, 0, 0 }, "J", "Work or Potential Energy" );
            Create( "Inductance", "Inductance", new double[]{ 1, 2, -2, -2, 0, 0, 0 }, "H", "Induced electromotive force per Electrical Current" );
            Create( "MagneticFlux", "Magnetic Flux", new double[]{ 1, 2, -2, -1, 0, 0, 0 }, "Wb", "Magnetic field of Area" );
            Create( "MomentOfForce", "Moment of Force", new double[]{ 1, 2, -2, 0, 0, 0, 0 }, "Nm", "Rotational Force" );
            // Number, Decade and Cycle are dimensionless and differ only in unit text and
            // description.
            Create( "Number", "Pure Number", new double[]{ 0, 0, 0, 0, 0, 0, 0 }, "1", "Some pure number" );
            Create( "Decade", "Decade", new double[]{ 0, 0, 0, 0, 0, 0, 0 }, "dec", "Division of some quantity into decades (factors of 10)" );
            Create( "Cycle", "Cycle", new double[]{ 0, 0, 0, 0, 0, 0, 0 }, "cycle", "Number of repetitions of a cyclic phenomenon (not necessarily same as one revolution)" );
        }
    }
}
