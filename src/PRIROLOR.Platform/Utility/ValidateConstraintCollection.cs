using System;
using System.Collections;
using System.Xml;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Summary description for ValidateConstraintCollection.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("58100052-CD1A-47fe-97DB-385461052FA3")]
	[ProgId("BKPlatform.ValidateConstraintCollection")]
	[Serializable()]
	public class ValidateConstraintCollection :
		CollectionBase,
		IValidateConstraintCollection,
		IDisposable,
		ICloneable,
		ISerializable,
		IBKXmlSerializable
	{
		/// <summary>
		/// Written first on save. A mismatch on restore throws rather than guessing the layout.
		/// </summary>
		protected const string version = "1";
		protected bool disposed = false;

		#region ICloneable Members
		/// <summary>
		/// This is a shallow copy: the new collection holds the same constraint objects, not
		/// clones.
		/// </summary>
		public virtual object Clone() {
			return (object) new ValidateConstraintCollection(this) ;
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Dispose(bool) only sets a flag. Suppressing finalization skips the redundant finalizer
		/// pass.
		/// </summary>
		public void Dispose() 
		{
			// .NET code to cleanup resource, also do not call finalize later 
			// Call the appropriate methods to clean up unmanaged resources here. 
			Dispose(true);

			// dont allow surviving this collection in the garbage collector 
			GC.SuppressFinalize(this);
		}
		#endregion

		#region ISerializable
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			// set the version
			info.AddValue("Version", version);

			// with 'CollectionBase', I cannot use the .NET shortcut, since the list is an interface
			// so I have to serialize it explicitly

			// serialize the number of constraints in the collection
			int count = InnerList.Count;
			// The count is written before the items so the reader knows how many indexed keys to
			// fetch.
			info.AddValue("Count", count);

			// serialize the constraints (NOTE: There will not be a 'null' object in the list)
			for (int index = 0; index < count; index++) {
				// Keys are "Constraint" plus the position. For example, three items give
				// Constraint0, Constraint1 and Constraint2, and restore keeps that order.
				info.AddValue("Constraint" + index.ToString(), InnerList[index]);
			}
		}
		#endregion

		#region IBKXmlSerializable
		public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter) 
		{
			// set the version
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);

			// serialize the number of constraints in the collection
			int count = InnerList.Count;
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Count", count);

			// serialize the constraints (NOTE: There will not be a 'null' object in the list)
			for (int index = 0; index < count; index++) {
				// The reader passes no type, so the type written with each element decides what
				// object is recreated.
				BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Constraint" + index.ToString(), InnerList[index]);
			}
		}
		#endregion

		#region Special overrides

		public override bool Equals(object obj) 
		{
			if (obj == null) {
				return false;
			}
			if (obj.GetType() != this.GetType()) {
				return false;
			}

			ValidateConstraintCollection collection = (ValidateConstraintCollection) obj;

			// get the collection count
			int count = this.InnerList.Count;

			// if counts differ - all done
			if (count != collection.InnerList.Count) {
				return false;
			}

			// now for the heavy lifting
			for (int index = 0; index < count; index++) {
				// Items are compared pairwise in position order, so the same constraints in a
				// different order are not equal.
				if (!object.Equals(this.InnerList[index], collection.InnerList[index])) {
					return false;
				}
			}

			// all done
			return true;
		}
		public override int GetHashCode() 
		{
			return base.GetHashCode();
		}
		#endregion

		public virtual bool Exist(IValidateConstraint constraint) {
			// get the number of constraints in the collection
			int count = this.InnerList.Count;

			// iterate over all constraints in the collection
			for (int index = 0; index < count; index++) {
				// Matches by reference only, so a clone or an Equals-equal constraint is not
				// found.
				if ((object) constraint == this.InnerList[index]) {
					// all done
					return true;
				}
			}

			// all done
			return false;
		}
		public virtual int Add(IValidateConstraint constraint) 
		{
			// validate the parameter
			if (constraint == null) {
				throw new ArgumentNullException("constraint", "Constraint added must not be null");
			}
			
			// Null is refused, but duplicates are accepted. The return value is the new item's
			// index.
			return InnerList.Add(constraint);
		}
		public virtual void Add(IValidateConstraintCollection collection) 
		{
			// is the collection null - just return
			if (collection == null) {
				// A null source collection is treated as empty.
				return;
			}

			// iterate over the collection
			int count = collection.Count;
			for (int index = 0; index < count; index++) {
				// Each item passes through Add, so a null item throws part way, and the items
				// before it remain added.
				this.Add(collection[index]);
			}
		}
		/// <summary>
		/// ArrayList.Remove matches with Equals, not by reference as Exist does. It removes only
		/// the first match, and an absent item is ignored.
		/// </summary>
		public virtual void Remove(IValidateConstraint constraint)	
		{
			// there's a built in function for this
			InnerList.Remove(constraint);
		}
		public void Clear() 
		{
			// there's a built in function for this
			base.Clear();
		}

		// Enumerator implementation
		// we can use foreach(IParameter constraint in constraints_object_variable) once this is in ..
		IValidateConstraintEnumerator IValidateConstraintCollection.GetEnumerator()
		{
			// The enumerator reads the live inner list. Nothing detects changes made to the
			// collection while it is being enumerated.
			return new ValidateConstraintEnumerator(this);
		}

		// get/set an constraint - index-based
		public virtual IValidateConstraint this[int index] 
		{
			get {
				// An index outside 0..Count-1 throws from the inner ArrayList.
				return (IValidateConstraint) InnerList[index];
			}
			set {
				// dont clear an item, but clear this is to enable the cast to succeed
				if (value == null) {
					throw new ArgumentNullException("Indexer int", "Constraint must not be null");
				}
				InnerList[index] = value;
			}
		}
		// get/set an constraint - name-based
		public virtual IValidateConstraint this[string name] 
		{
			// Uses an ordinal, case-sensitive comparison and returns the first match. Returns null
			// when no name matches.
			get {
				// get the number of constraints in the collection
				int count = this.InnerList.Count;

				// iterate over all constraints in the collection
				for (int index = 0; index < count; index++) {
					IValidateConstraint constraint = (IValidateConstraint) this.InnerList[index];
					if (name == constraint.Name) {
						return constraint;
					}
				}

				// didn't find it
				return null;
			}
			set {
				// dont clear an item, but clear this is to enable the cast to succeed
				if (value == null) {
					throw new ArgumentNullException("Indexer name", "Constraint must not be null");
				}

				// get the number of constraints in the collection
				int count = this.InnerList.Count;

				// iterate over all constraints in the collection
				for (int index = 0; index < count; index++) {
					IValidateConstraint constraint = (IValidateConstraint) this.InnerList[index];
					if (name == constraint.Name) {
						// Only the first item with that name is replaced. If no name matches,
						// nothing is added.
						this.InnerList[index] = value;
						break;
					}
				}
			}
		}

		public virtual bool Validate()
		{
			return Validate(ParameterConstraintMode.Immediate);
		}
		public virtual bool Validate(ParameterConstraintMode mode)
		{
			return Validate(mode, null, null);
		}
		public virtual bool Validate(ParameterConstraintMode mode, IParameter param, object value)
		{
			// get the number of constraints in the collection
			int count = this.InnerList.Count;

			// iterate over all constraints in the collection
			for (int index = 0; index < count; index++) {
				// In Transaction mode every constraint is checked whatever its own mode. Otherwise
				// only constraints whose mode equals the requested one are checked. It stops at
				// the first failure, and an empty collection is valid.
				IValidateConstraint constraint = (IValidateConstraint) this.InnerList[index];

				// is this constraint in the right mode ?
				if ((mode == ParameterConstraintMode.Transaction) || (constraint.Mode == mode)) {
					// check if this constraint is valid
					if (!constraint.Validate(mode, param, value)) {
						// all done
						return false;
					}
				}
			}

			// all done
			return true;
		}

		public virtual bool Validate(out string message)
		{
			return Validate(ParameterConstraintMode.Immediate, out message);
		}
		public virtual bool Validate(ParameterConstraintMode mode, out string message)
		{
			return Validate(mode, null, null, out message);
		}
		public virtual bool Validate(ParameterConstraintMode mode, IParameter param, object value, out string message)
		{
			// get the number of constraints in the collection
			int count = this.InnerList.Count;

			// iterate over all constraints in the collection
			for (int index = 0; index < count; index++) {
				// As in the overload without a message, in Transaction mode every constraint is
				// checked whatever its own mode. Otherwise only constraints whose mode equals the
				// requested one are checked.
				IValidateConstraint constraint = (IValidateConstraint) this.InnerList[index];

				// is this constraint in the right mode ?
				if ((mode == ParameterConstraintMode.Transaction) || (constraint.Mode == mode)) {
					// check if this constraint is valid
					if (!constraint.Validate(mode, param, value, out message)) {
						// all done
						return false;
					}
				}
			}

			// all done
			message = "";
			// On success the message is empty. On failure it is whatever the failing constraint
			// set.
			return true;
		}

		protected virtual	void Dispose(bool disposing) 
		{
			if (disposed) {
				return;
			}
			// Setting the flag first makes repeated calls from Dispose and the finalizer do
			// nothing.
			disposed = true;

		}

		public		ValidateConstraintCollection()
		{
			// accept the defaults
		}
		public		ValidateConstraintCollection(IValidateConstraint[] constraints) : this()
		{
			// A null element throws from Add.
			int numConstraints = constraints.Length;
			for (int index = 0; index < numConstraints; index++) {
				Add(constraints[index]);
			}
		}
		public		ValidateConstraintCollection(ArrayList constraints) : this()
		{
			foreach (object obj in constraints) {
				IValidateConstraint c = obj as IValidateConstraint;
				if (c == null) {
					// Any element not implementing IValidateConstraint aborts construction.
					throw new ArgumentOutOfRangeException(
						"All objects added to ValidateConstraintCollection must implement IValidateConstraint");
				}
				Add(c);
			} // endforeach
		}
		public		ValidateConstraintCollection(ValidateConstraintCollection col) : this()
		{
			// The same constraint references are added, not copies.
			foreach (IValidateConstraint constraint in col) {
				this.Add(constraint);
			}
		}
		public		ValidateConstraintCollection(SerializationInfo info, StreamingContext context) : this()
		{
			string version = info.GetString("Version");
			if (version == ValidateConstraintCollection.version) {
				// deserialize the collection
				int count = info.GetInt32("Count");
				// Items are fetched as Constraint0 up to Count-1 and appended in that order,
				// rebuilding the saved order.
				for (int index = 0; index < count; index++) {
					this.Add(
						(IValidateConstraint)
							info.GetValue("Constraint" + index.ToString(), typeof(IValidateConstraint))
						);
				}
			}
			else
				throw new DotNETExtensions.System.Runtime.Serialization.SerializationException(
					string.Format("Cannot .NET de-serialize 'ValidateConstraintCollection' object - expected version: {0}, serialized data has version: {1}", ValidateConstraintCollection.version, version)
					);
		}
		public		ValidateConstraintCollection(BKXmlTextReader xmlReader) : this()
		{
			string version = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
			if (version == ValidateConstraintCollection.version) {
				// deserialize the collection
				int count = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Count");
				for (int index = 0; index < count; index++) {
					this.Add(
						(IValidateConstraint)
							BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Constraint" + index.ToString())
						);
				}
			}
			else
				throw new DotNETExtensions.System.Runtime.Serialization.SerializationException(
					string.Format("Cannot IBKXmlSerializable de-serialize 'ValidateConstraintCollection' object - expected version: {0}, serialized data has version: {1}", ValidateConstraintCollection.version, version)
					);
		}

		/// <summary>
		/// Runs only if Dispose was never called, since Dispose suppresses finalization.
		/// </summary>
		~ValidateConstraintCollection()
		{
			// Do not re-create Dispose clean-up code here. 
			Dispose(false);
		}

		[ClassInterface(ClassInterfaceType.None)]
		[Guid("76817B4F-C0D3-4ef3-AAA8-CD109EC457ED")]
		public class ValidateConstraintEnumerator : IValidateConstraintEnumerator, IEnumerator
		{
			private ValidateConstraintCollection m_Collection;
			/// <summary>
			/// Position -1 means before the first item. Reading Current before MoveNext, or after
			/// it returns false, throws from the inner list. For example, with Count 2, MoveNext
			/// returns true twice (positions 0 and 1) and then false.
			/// </summary>
			private int m_Position = -1;

			internal ValidateConstraintEnumerator(ValidateConstraintCollection Collection)
			{
				m_Collection = Collection;
			}
			
			#region IEnumerator
			public object Current 
			{
				get {
					return m_Collection.InnerList[m_Position];
				}
			}

			public bool MoveNext()
			{
				if (m_Position < m_Collection.InnerList.Count - 1)
				{
					m_Position++;
					return true;
				}
				else
				{
					return false;
				}
			}

			public void Reset(){
				m_Position = -1;
			}
			#endregion

			#region IValidateConstraintEnumerator
			IValidateConstraint IValidateConstraintEnumerator.Current 
			{
				get
				{
					return (IValidateConstraint) m_Collection.InnerList[m_Position];
				}
			}
			#endregion

		} // endclass
	}
}
