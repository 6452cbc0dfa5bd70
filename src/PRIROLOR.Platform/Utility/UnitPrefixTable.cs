using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// <para>Prefix table implementation of the IUnitPrefixTable interface</para>
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IUnitPrefixTable))]
	[ProgId("BKPlatform.UnitPrefixTable"), Guid("AC392579-C82A-4978-AB86-E3765F844B07")]
	public class UnitPrefixTable : Collection<IUnitPrefix>, IUnitPrefixTable, ICloneable {

    #region Private data members and properties
        /// <summary>
        /// <para>Internal private dictionary for mapping from prefix name to IUnitPrefix</para>
        /// </summary>
		private Dictionary<string, IUnitPrefix>	m_name2Prefix = new Dictionary<string,IUnitPrefix>();

        /// <summary>
        /// <para>Virtual function to access the <see cref="IUnitPrefix"/> object from the
        /// <paramref name="name"/> given as input argument</para>
        /// </summary>
		/// <value>Read only property (indexed)</value>
		public virtual IUnitPrefix this[string name] {
			get {
				// Unlike the unit table, an empty name is allowed here because "" is a registered
				// prefix meaning no prefix.
				if (name == null)
					throw ErrorUtility.NullBlankString("name", "UnitPrefixTable.this[string] (get)");
				IUnitPrefix value;
				// A missing name yields null; Create and InsertItem read that null as "name free".
				if (!m_name2Prefix.TryGetValue(name, out value))
					return null;
				return value;
			} // end get
		} // end indexed property
        
        /// <summary>
        /// <para>Virtual function to access the <see cref="IUnitPrefix"/> object from the
        /// <paramref name="scale"/> given as input argument</para>
        /// </summary>
		/// <value>Read only property (indexed)</value>
		public virtual IUnitPrefix this[UnitSIPrefix scale] {
			get {
                // Linear scan returning the first prefix with that scale, so for -6 "µ" wins over
                // "u" because it was created earlier.
                foreach (IUnitPrefix prefix in this) {
                    if (prefix.Scale == (int)scale) return prefix;
                } // end foreach
				return null;
			} // end get
		} // end indexed property

        /// <summary>
        /// <para>A virtual interface where a new <see cref="IUnitPrefix"/> is created
        /// and added to the <see cref="IUnitPrefixTable"/></para>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="scale"></param>
        /// <param name="notPrefix"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public virtual IUnitPrefix Create(string name, int scale, bool notPrefix, string description) {
			// Only null is rejected; an empty or blank name is trimmed and stored, as the "" entry
			// for no prefix needs.
			if (name == null)
				throw ErrorUtility.NullArgument("name", "UnitPrefixTable.Create");
			name = name.Trim();
			IUnitPrefix existing = this[name];
			if (existing != null)
				throw ErrorUtility.Argument("name", "{0} - The name: '{1}' has already been registered", "UnitPrefixTable.Create", name);
			IUnitPrefix prefix = new UnitPrefix(name, scale, notPrefix, description);
			// base.Add goes through InsertItem, which registers the name in the dictionary.
			base.Add(prefix);
			return prefix;
		} // end Create
    #endregion Private data members

        #region IListReadonly<IUnitPrefix> and IListReadonly Members

        object System.Collections.Generic.IListReadonly.this[int index] {
            get {
                return this[index];
            }
        }

        bool System.Collections.Generic.IListReadonly.Contains(object item) {
            if (item == null)  return false;
            IUnitPrefix value = item as IUnitPrefix;
            if (value == null) return false;
            return Contains(value);
        }

        int System.Collections.Generic.IListReadonly.IndexOf(object item) {
            if (item == null) return -1;
            IUnitPrefix value = item as IUnitPrefix;
            if (value == null) return -1;
            return IndexOf(value);
        }

        #endregion

        #region ICollectionReadonly<IUnitPrefix> and ICollectionReadonly Members

        bool System.Collections.Generic.ICollectionReadonly.IsReadOnly {
            get {
                // Always false; this table has no read-only state at all.
                return false;
            }
        }

        void System.Collections.Generic.ICollectionReadonly.CopyTo(Array array, int arrayIndex) {
            // arrayIndex and array size are not checked; SetValue throws when the copy runs past
            // the end.
            if (array == null)
                throw ErrorUtility.NullArgument("array", "UnitPrefixTable.CopyTo");
            foreach (IUnitPrefix item in this)
                array.SetValue(item, arrayIndex++);
        }

        #endregion

        #region ICloneable Members

        public virtual object Clone() {
            // Uses the copy constructor, so the clone shares the same prefix objects rather than
            // copies.
            return new UnitPrefixTable(this);
        }

        #endregion

        #region Object overrides

        public override bool Equals(object obj) {
            if (obj == null) return false;
            // Exact runtime type match is required; a subclass instance never equals this one.
            if (obj.GetType() != GetType()) return false;
            IUnitPrefixTable other = (IUnitPrefixTable)obj;
            // With unique names, equal counts plus every name matching means the same set of
            // prefixes, in any order.
            if (base.Count != ((System.Collections.Generic.ICollectionReadonly)other).Count) return false;
            foreach (IUnitPrefix thisPrefix in this) {
                IUnitPrefix otherPrefix = other[thisPrefix.Name];
                if (!object.Equals(thisPrefix, otherPrefix)) return false;
            } // end foreach
            return true;
        }

        public override int GetHashCode() {
 	        // Per-instance hash, so equal tables generally hash differently.
 	        return base.GetHashCode();
        }

        #endregion
        
    #region Constructors
        internal UnitPrefixTable() {}
        public UnitPrefixTable(bool loadKnownPrefixes) : this() {
            // With false the table starts empty, without even the "" no-prefix entry.
            if (loadKnownPrefixes) DefineKnownPrefixes();
        }

        /// <summary>
        /// Copy constructor - should create an exact copy of the existing prefix table
        /// </summary>
        /// <param name="table"></param>
		public UnitPrefixTable(UnitPrefixTable table) {
			// Items are added as they are, not cloned, so both tables hold the same prefix
			// objects.
			int count = table.Count;
			for (int i = 0; i < count; i++)
				Add(table[i]);
		} // end copy constructor
    #endregion Constructors

    #region Clear/Insert/Remove/Set
		/// <summary>
		/// <para>Clear the contents of the collection table</para>
		/// </summary>
		protected override void ClearItems() {
			// Dictionary and list are cleared together so names can be registered again
			// afterwards.
			m_name2Prefix.Clear();
			base.ClearItems();
		} // end ClearItems

		/// <summary>
		/// <para>Addition of an IUnitPrefix object to the table at a specific position</para>
		/// </summary>
		/// <param name="index">Zero based index</param>
		/// <param name="item">Proper initialised object of type IUnitPrefix</param>
		protected override void InsertItem(int index, IUnitPrefix item) {
			if (item == null)
				throw ErrorUtility.NullArgument("item", "UnitPrefixTable.InsertItem");
			// No trim here, unlike Create; the name is used exactly as the item reports it.
			IUnitPrefix existing = this[item.Name];
			if (existing != null)
				throw ErrorUtility.Argument("name", "{0} - The name: '{1}' has already been registered", 
					"UnitPrefixTable.InsertItem", item.Name);
			// Updated before the list; a bad index in the base insert leaves the name registered
			// without an item.
			m_name2Prefix.Add(item.Name, item);
			base.InsertItem(index, item);
		} // end InsertItem

		/// <summary>
		/// <para>Removal of an IUnitPrefix object from an ordinal position in the table</para>
		/// </summary>
		/// <param name="index">Zero based index</param>
		protected override void RemoveItem(int index) {
			IUnitPrefix existing = base[index];
			// Keeps the dictionary in step with the list when an entry is removed.
			if (existing != null) m_name2Prefix.Remove(existing.Name);
			base.RemoveItem(index);
		} //end RemoveItem

		/// <summary>
		/// <para>Replacement of an IUnitPrefix object located at a spesific ordinal position</para>
		/// </summary>
		/// <param name="index">Zero based index</param>
		/// <param name="item">Proper initialised object of type IUnitPrefix</param>
		protected override void SetItem(int index, IUnitPrefix item) {
			if (item == null)
				throw ErrorUtility.NullArgument("item", "UnitPrefixTable.SetItem");
			IUnitPrefix existing = base[index];
			IUnitPrefix clash = this[item.Name];
			// A name held by the prefix at this index is not a clash, so a prefix can be replaced
			// by one of the same name; any other clash throws before the dictionary is changed.
			if (clash != null && !object.ReferenceEquals(clash, existing))
				throw ErrorUtility.Argument("name", "{0} - The name: '{1}' has already been registered", 
					"UnitPrefixTable.SetItem", item.Name);
			if (existing != null) m_name2Prefix.Remove(existing.Name);
			m_name2Prefix.Add(item.Name, item);
			base.SetItem(index, item);
		} // end SetItem
    #endregion Clear/Insert/Remove/Set

    #region Define all predefined quantities
        /// <summary>
        /// <para>Private helper for defining all the known prefixes</para>
        /// </summary>
        private void DefineKnownPrefixes() {
            // SI prefixes (special to the unit parser)
            Create("y", -24, false, "Greek or Latin octo, \"eight\"");
            Create("z", -21, false, "Latin septem, \"seven\"");
            Create("a", -18, false, "Danish-Norwegian atten, \"eighteen\"");
            Create("f", -15, false, "Danish-Norwegian femten, \"fifteen\"");
            Create("p", -12, false, "Spanish pico, \"a bit\"");
            Create("n", -9, false, "Latin nanus or Greek nanos, \"dwarf\"");
            Create("µ", -6, false, "Latin micro or Greek mikros, \"small\"");
            Create("m", -3, false, "Latin mille, \"thousand\"");
            Create("c", -2, false, "Latin centum, \"hundred\"");
            Create("d", -1, false, "Latin decimus, \"tenth\"");
            // The empty name with scale 0 stands for a unit written with no prefix; notPrefix
            // marks it as not a real prefix.
            Create("", 0, true, "No prefix used");
            Create("da", 1, false, "Greek deka, \"ten\"");
            Create("h", 2, false, "Greek hekaton, \"hundred\"");
            Create("k", 3, false, "Greek chilioi, \"thousand\"");
            Create("M", 6, false, "Greek megas, \"large\"");
            Create("G", 9, false, "Greek gigas, \"giant\"");
            Create("T", 12, false, "Greek teras, \"monster\"");
            Create("P", 15, false, "Greek hex, \"six\"");
            Create("E", 18, false, "Greek hex, \"six\"");
            Create("Z", 21, false, "Latin septem, \"seven\"");
            Create("Y", 24, false, "Greek or Latin octo, \"eight\"");
            // A second name for scale -6; the scale indexer still returns "µ" because it comes
            // first.
            Create("u", -6, false, "Latin micro or Greek mikros, \"small\"");
            // int.MaxValue with notPrefix marks an entry that blocks a split rather than scaling,
            // so "kg" is not read as k plus g.
            Create("kg", int.MaxValue, true, "Removes recognition of 'k' in 'kg' as a prefix");
            // Same blocking entry, so "asper" is not split into the prefix "a" and a unit.
            Create("asper", int.MaxValue, true, "Removes recognition of 'as' in 'asper' as a prefix and unit");
        } // end method DefineKnownPrefixes()
    #endregion Define all predefined quantities
	} // end class UnitPrefixTable
} // end namespace
