using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Reflection;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility {
	/// <summary>
	/// This class represent a collection of Parameter object of various types.
	/// 
	/// The collection is implemented to be compatible serialization.
	/// 
	/// 
	/// To make it easy to use the functions in the interface, standard constructors 
	/// for the classes must be available. For parameter classes with parents the 
	/// constructor should be implemented with a simple parent argument. It is 
	/// adviced NOT to provide the collection with the parent but either derive the
	/// collection or just access the parent object directly
	/// </summary>
	[Serializable, ClassInterface(ClassInterfaceType.None), Guid("0E0FC735-090A-461f-B708-2CD1B153936D"), ProgId("BKPlatform.ParameterCollection")]
	public class ParameterCollection : CollectionBase, IParameterCollection, IParameterReadonlyCollection, ICloneable, ISerializable, IDisposable, IBKXmlSerializable, ILocalizable {
		#region virtual IParameterCollection Members

		/// <summary>
		/// Check if the parameter exist in the parameter collection
		/// </summary>
		/// <param name="par"></param>
		/// <returns></returns>
		public virtual bool Exist(IParameter par) {
			// Matches by reference only, so a distinct parameter that is Equal to a member is not
			// found.
			for (int n=InnerList.Count,i=0; i<n; i++) {
				if ((object)par == InnerList[i]) {                    
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Add a parameter to the collection
		/// </summary>
		/// <param name="par"></param>
		/// <returns></returns>
		public virtual int Add(IParameter par) {
			// A null parameter is rejected before any listener is asked.
			if (par == null) {
				throw new ArgumentNullException("par", "Parameter added must not be null");
			}

			// Alert listeners before we add it to get a chance to fail
			if (OnBeforeAdd(par)) {
				// A BeforeAdd listener set Fail. Nothing was added, AfterAdd is not raised, and -1
				// is returned instead of an index.
				return -1;
			}

			// Create reverse lookup hashes if wanted
			if (hashTableName != null) {				
				// Hashtable.Add throws on a null or duplicate key, so with a name table every
				// parameter needs a distinct non-null Name. This throws before the list is
				// touched.
				hashTableName.Add(par.Name, par);
			}
			if (hashTableId != null) {
				// Likewise every Id must be distinct while the id table is on.
				hashTableId.Add(par.Id, par);
			}

			// Now add it
			int result = InnerList.Add(par);

			// Alert listeners that we have a new consumer
			OnAfterAdd(par);

			return result;
		}

		/// <summary>
		/// Add elements from another collection
		/// </summary>
		/// <param name="collection"></param>
		public virtual void Add(IParameterCollection collection) {
			if (collection == null) {
				return;
			}

			// Each element goes through Add. Listeners can veto single elements, and a throw
			// leaves the earlier elements added.
			for (int n=((ICollection)collection).Count, i=0; i<n; i++) {
				Add(collection[i]);
			}
		}


		/// <summary>
		/// Remove a parameter from the collection
		/// </summary>
		/// <param name="par"></param>
		public virtual void Remove(IParameter par) {
			// A veto from BeforeRemove leaves the list and both tables unchanged.
			if (OnBeforeRemove(par)) {
				return;
			}
			// Keys are removed before the list scan. Hashtable.Remove on a missing key does
			// nothing.
			if (hashTableName != null && hashTableName[par.Name] == (object)par) {
				hashTableName.Remove(par.Name);
			}
			if (hashTableId != null && hashTableId[par.Id] == (object)par) {
				hashTableId.Remove(par.Id);
			}

			for (int n=InnerList.Count,i=0; i<n; i++) {
				// Reference comparison, and only the first occurrence is removed.
				if (InnerList[i] == par) {
					InnerList.RemoveAt(i);
					break;
				}
			}
			// Raised after the scan whether or not par was found in the list.
			OnAfterRemove(par);
		}

		/// <summary>
		/// Remove all consumers from the collection
		/// </summary>
		public void Clear() {
			// Every parameter is offered to BeforeRemove first, so a single veto leaves the whole
			// collection unchanged rather than half cleared. This hides the non-virtual
			// CollectionBase.Clear, so calls through a CollectionBase or IList reference skip the
			// tables and events.
			for (int n=InnerList.Count,i=0; i<n; i++) {
				IParameter remove = (IParameter)InnerList[i];
				if (OnBeforeRemove(remove)) {
					return;
				}
			}

			// Always removes index 0, so each AfterRemove handler sees a list that no longer holds
			// the removed parameter.
			while (InnerList.Count > 0) {
				IParameter remove = (IParameter)InnerList[0];

				if (hashTableName != null) {
					hashTableName.Remove(remove.Name);
				}
				if (hashTableId != null) {
					hashTableId.Remove(remove.Id);
				}
				InnerList.RemoveAt(0);
				OnAfterRemove(remove);
			}
		}

		/// <summary>
		/// Return an enumerator to process the collection with.
		/// </summary>
		/// <returns></returns>
		IParameterEnumerator IParameterCollection.GetEnumerator() {
			// Both interface views enumerate the live InnerList with no change check, so adding or
			// removing during enumeration shifts positions silently.
			return new ParameterEnumerator(this);
		}

		IParameterEnumerator IParameterReadonlyCollection.GetEnumerator() {
			return new ParameterEnumerator(this);
		}

		#endregion

		#region virtual IParameterCollection Properties

		/// <summary>
		/// Access individual consumer in collection by index
		/// </summary>
		public virtual IParameter this[int index] {
			get {
				return (IParameter)InnerList[index];
			}
			set {
				// Replacing by index raises none of the add or remove events.
				if (value == null) {
					throw new ArgumentNullException("Indexer int", "Parameter must not be null");
				}
				// The old key goes before the new one is added, so a replacement may keep the same
				// name or id.
				if (hashTableName != null) {
					hashTableName.Remove(((IParameter)InnerList[index]).Name);
					hashTableName.Add(value.Name, value);
				}
				if (hashTableId != null) {
					hashTableId.Remove(((IParameter)InnerList[index]).Id);
					hashTableId.Add(value.Id, value);
				}
				InnerList[index] = value;
			}
		}


		/// <summary>
		/// Access individual consumer in collection by name
		/// </summary>
		public virtual IParameter this[string name] {
			get {
				// Fast access when we use hashTable
				if (hashTableName != null) {
					// Hashtable returns null for an unknown key, as the loop below does. Both
					// paths compare names ordinally and case-sensitively.
					return (IParameter)hashTableName[name];
				}

				// Slow access by looping
				for (int n=InnerList.Count,i=0; i<n; i++) {
					IParameter par = (IParameter)InnerList[i];
					if (name == par.Name) {					
						return par;
					}
				}
				return null;
			}
			set {
				// Only an existing name is replaced; an unknown name adds nothing. No events are
				// raised.
				if (value == null) {
					throw new ArgumentNullException("Indexer name", "Parameter must not be null");
				}
				for (int n=InnerList.Count,i=0; i<n; i++) {
					IParameter par = (IParameter)InnerList[i];
					if (name == par.Name) {
						if (hashTableName != null) {
							hashTableName.Remove(name);
							hashTableName.Add(value.Name, value);	
						}
						if (hashTableId != null) {
							hashTableId.Remove(par.Id);
							hashTableId.Add(value.Id, value);	
						}
						InnerList[i] = value;
						return;
					}
				}
			}
		}	

		/// <summary>
		/// Access individual consumer in collection by id
		/// </summary>
		public virtual IParameter this[Guid id] {
			get {
				// Fast access when we use hashTable
				if (hashTableId != null) {
					return (IParameter)hashTableId[id];
				}

				// Slow access by looping
				for (int n=InnerList.Count,i=0; i<n; i++) {
					IParameter par = (IParameter)InnerList[i];
					if (id == par.Id) {
						return par;
					}
				}
				return null;
			}
			set {
				// As with the name indexer, only an existing id is replaced and no events are
				// raised.
				for (int n=InnerList.Count,i=0; i<n; i++) {
					IParameter par = (IParameter)InnerList[i];
					if (id == par.Id) {
						if (hashTableName != null) {
							hashTableName.Remove(par.Name);
							hashTableName.Add(value.Name, value);	
						}
						if (hashTableId != null) {
							hashTableId.Remove(id);
							hashTableId.Add(value.Id, value);	
						}
						InnerList[i] = value;
						return;
					}
				}
			}
		}	

		/// <summary>
		/// Access the collection type for this collection
		/// </summary>
		public virtual ParameterCollectionType CollectionType {
			get {
				return collectionType;
			}
		}

		/// <summary>
		/// Access the parent for any parameter contained in this collection.
		/// </summary>
		public virtual object Parent {
			get {
				return parent;
			}
		}
		#endregion

		#region Events
		public event ParameterCollectionBeforeEventHandler BeforeAdd;
		public event ParameterCollectionEventHandler AfterAdd;
		public event ParameterCollectionBeforeEventHandler BeforeRemove;
		public event ParameterCollectionEventHandler AfterRemove;
	
		protected virtual void OnAfterAdd(IParameter parameter) {
			if (AfterAdd != null) {
				AfterAdd(this, new ParameterCollectionEventArgs(parameter));
			}
		}

		protected virtual bool OnBeforeAdd(IParameter parameter) {
			if (BeforeAdd != null) {
				// Fail starts false, so the add goes ahead unless a handler sets it. All handlers
				// share this one args object, and Fail as left after the last handler decides.
				ParameterCollectionBeforeEventArgs eventArgs = new ParameterCollectionBeforeEventArgs(parameter, false);
				BeforeAdd(this, eventArgs);
				
				return eventArgs.Fail;
			}
			return false;
		}

		protected virtual void OnAfterRemove(IParameter parameter) {
			if (AfterRemove != null) {
				AfterRemove(this, new ParameterCollectionEventArgs(parameter));
			}
		}

		protected virtual bool OnBeforeRemove(IParameter parameter) {
			if (BeforeRemove != null) {
				// Same veto rule as OnBeforeAdd.
				ParameterCollectionBeforeEventArgs eventArgs = new ParameterCollectionBeforeEventArgs(parameter, false);
				BeforeRemove(this, eventArgs);
				
				return eventArgs.Fail;
			}
			return false;
		}
		#endregion
		#region Enumerator

		[ClassInterface(ClassInterfaceType.None), Guid("9089E592-BDC8-4373-9C90-DB79F82BA01E")]
		public class ParameterEnumerator : IParameterEnumerator {
			#region Private fields

			private ParameterCollection m_Collection;
			private int m_Position = -1;

			#endregion
			#region Constructor

			internal ParameterEnumerator(ParameterCollection Collection) {
				m_Collection = Collection;
			}
        
			#endregion
			#region Properties
			public object Current {
				get {
					// Before the first MoveNext or after Reset the position is -1, and ArrayList
					// throws ArgumentOutOfRangeException.
					return m_Collection.InnerList[m_Position];
				}
			}

			#endregion
			#region Methods

			public bool MoveNext() {
				// Count is read on every call, so items appended during enumeration are still
				// visited.
				if (m_Position < m_Collection.InnerList.Count - 1) {
					m_Position++;
					return true;
				}
				return false;
			}

			public void Reset() {
				m_Position = -1;
			}

			IParameter IParameterEnumerator.Current {
				get {
					return (IParameter)m_Collection.InnerList[m_Position];
				}
			}

			#endregion
		}
		#endregion

		#region Protected variables
		/// <summary>
		/// Both serializers write this, and both readers compare it exactly. Changing it makes data
		/// saved earlier fail to load.
		/// </summary>
		protected const string version        = "1";

		protected bool                        disposed;
		
		[CLSCompliant(false)]
		protected ParameterCollectionType     collectionType;

		/// <summary>
		/// Fielded used to enable access to parameters by either name or Id.
		/// </summary>
		protected Hashtable                   hashTableName;
		/// <summary>
		/// Null unless the collection type has the matching flag. When present, each table mirrors
		/// InnerList by Name or Id, and every add, remove and replace must keep it in step.
		/// </summary>
		protected Hashtable                   hashTableId;
		[CLSCompliant(false)]
		protected object                      parent;
		#endregion

		#region virtual public methods - Clone, Dispose, GetObjectData, BKXmlSerialize

		/// <summary>
		/// Clone the entire parameter collection
		/// </summary>
		/// <returns></returns>
		public virtual object Clone() {
			// Shallow copy. The copy holds the same parameter objects and keeps the collection
			// type, but not the parent or any event subscribers.
			return new ParameterCollection(this);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Keys run from "Parameter0" to "Parameter" + (Count-1), the names the deserialization
		/// constructor reads back. Parent and subscribers are not stored.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Version",          version);
			info.AddValue("CollectionType",   collectionType);
			int count = InnerList.Count;
			info.AddValue("Count", count);
			for (int i=0; i<count; i++) {
				info.AddValue("Parameter" + i, (IParameter)InnerList[i]);
			}
		}

		public virtual void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter) {
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
			// Stored as an int and read back with ReadElementInt32.
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "CollectionType", (int)collectionType);
			int count = InnerList.Count;
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Count", count);
			for (int i=0; i<count; i++) {
				BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Parameter" + i, InnerList[i]);
			}
		}

		public virtual bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName) {
			for (int i=0; i<Count; i++) {
				IParameter par = this[i];
				
				// Just trigger localization of the object
				lm.Localize(par, assembly, contextName, componentName + "." + par.Name);
			}
			return true;
		}
		#endregion


		#region public override bool Equals

		public override bool Equals(object obj) {
			if(obj == null) {
				return false; 
			}
			// The exact runtime type must match, so a derived collection never equals a base one.
			// Elements must also be Equal in the same order.
			if(obj.GetType() != this.GetType()) return false;
			ParameterCollection objCollection = (ParameterCollection)obj;

			// Equal if same collection type
			if (this.collectionType != objCollection.CollectionType) {
				return false;
			}

			// Equal if all elements are equal (in the same order)
			int count = this.InnerList.Count;
			if (count != objCollection.InnerList.Count) {
				return false;
			}

			for (int i=0; i<count; i++) {
				if (!object.Equals(this.InnerList[i], objCollection.InnerList[i])) {
					return false;
				}
			}
			
			// All tested successfully
			return true;
		}

		#endregion

		/// <summary>
		/// Retrieve hash code for the parameter collection
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			return base.GetHashCode();
		}

        #region Constructors

		/// <summary>
		/// The default type is HashName only, while the ArrayList constructors default to Flat |
		/// HashName.
		/// </summary>
		public ParameterCollection() : this(ParameterCollectionType.Name) {}

		public ParameterCollection(object parent) : this(ParameterCollectionType.Name) {
			this.parent = parent;
		}

		/// <summary>
		/// Constructor that allow you to specify parameter type
		/// </summary>
		/// <param name="collectionType"></param>
		public ParameterCollection(ParameterCollectionType collectionType) {
			this.collectionType = collectionType;
						
			// Create lookup tables if wanted
			hashTableName = ((ParameterCollectionType.Name & collectionType) != 0) ? new Hashtable() : null;
			hashTableId   = ((ParameterCollectionType.Id   & collectionType) != 0) ? new Hashtable() : null;
		}

		public ParameterCollection(object parent, ParameterCollectionType collectionType) {			
			this.parent = parent;
			this.collectionType = collectionType;

			// Create lookup tables if wanted
			hashTableName = ((ParameterCollectionType.Name & collectionType) != 0) ? new Hashtable() : null;
			hashTableId   = ((ParameterCollectionType.Id   & collectionType) != 0) ? new Hashtable() : null;
		}

		/// <summary>
		/// Constructor instantiating collection from an array of IParameters
		/// </summary>
		/// <param name="pars"></param>
		public ParameterCollection(IParameter[] pars) : this(pars, ParameterCollectionType.Name) {}

		/// <summary>
		/// Constructor instantiating collection from an array of IParameters with specified collection type
		/// </summary>
		/// <param name="pars"></param>
		/// <param name="collectionType"></param>
		public ParameterCollection(IParameter[] pars, ParameterCollectionType collectionType) : this(collectionType) {
			for (int n=pars.Length,i=0; i<n; i++) {
				Add(pars[i]);
			}
		}

		/// <summary>
		/// Constructor instantiating collection from array list of IParameters
		/// </summary>
		/// <param name="pars"></param>
		public ParameterCollection(ArrayList pars) : this(pars, ParameterCollectionType.List | ParameterCollectionType.Name) {}

		/// <summary>
		/// Constructor instantiating collection from array list of IParameters with specified collection type
		/// </summary>
		/// <param name="pars"></param>
		/// <param name="collectionType"></param>
		public ParameterCollection(ArrayList pars, ParameterCollectionType collectionType) : this(collectionType) {
			// Add all consumers to list
			IParameter par;
			foreach (object item in pars) {
				par = item as IParameter;
				if (par == null) {
					// Every item must implement IParameter; the first one that does not aborts
					// construction.
					throw new ArgumentOutOfRangeException("All objects added to ParameterCollection must implement IParameter");
				}
				Add(par);
			}
		}

		/// <summary>
		/// ParameterCollection clone constructor
		/// </summary>
		/// <param name="col"></param>
		public ParameterCollection(ParameterCollection col) : this(col.CollectionType) {
			// Add all consumers to list
			foreach (IParameter par in col) {
				// Copies go through Add, so duplicate names or ids in the source throw here when a
				// table is on.
				Add((IParameter)par);
			}
		}
		
		/// <summary>
		/// ParameterCollection .NET deserialization constructor
		/// </summary>
		/// <param name="info">Serialization info object</param>
		/// <param name="context">Serialization context object</param>
		public ParameterCollection(SerializationInfo info, StreamingContext context) : this() {
			// this() builds a name table. Below it is replaced by tables matching the stored type
			// before the parameters are re-added through Add.
			string deserVersion = info.GetString("Version");
			if (deserVersion == version) {
				collectionType = (ParameterCollectionType)info.GetInt32("CollectionType");
				hashTableName = ((ParameterCollectionType.Name & collectionType) != 0) ? new Hashtable() : null;
				hashTableId  = ((ParameterCollectionType.Id   & collectionType) != 0) ? new Hashtable() : null;
				int count = info.GetInt32("Count");
				for (int i=0; i<count; i++) {
					Add((IParameter)info.GetValue("Parameter" + i, typeof(IParameter)));
				}
				return;
			}

			// Any version other than the current one is refused.
			throw new DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'ParameterCollection' object - expected version: {0}, serialized data has version: {1}", version, deserVersion));
		}

		/// <summary>
		/// ParameterCollection XML deserialization constructor
		/// </summary>
		/// <param name="xmlReader">Deserialization XML reader</param>
		public ParameterCollection(BKXmlTextReader xmlReader) : this() {				
			string deserVersion = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
			if (deserVersion == version) {
				collectionType = (ParameterCollectionType)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "CollectionType");
				hashTableName = ((ParameterCollectionType.Name & collectionType) != 0) ? new Hashtable() : null;
				hashTableId  = ((ParameterCollectionType.Id   & collectionType) != 0) ? new Hashtable() : null;
				int count = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Count");
				for (int i=0; i<count; i++) {
					Add((IParameter)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Parameter" + i));
				}
				return;
			}

			throw new DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot IBKXmlSerializable de-serialize 'ParameterCollection' object - expected version: {0}, serialized data has version: {1}", version, deserVersion));
		}
		#endregion

		#region Destructor

		~ParameterCollection() {          
			Dispose(false);
		}
		#endregion

		#region protected/private virtual methods - Dispose

		protected virtual void Dispose(bool disposing) {
			// Repeated calls do nothing.
			if (disposed == true) {
				return;
			}
			disposed = true;
		}
		#endregion		
	}
}
