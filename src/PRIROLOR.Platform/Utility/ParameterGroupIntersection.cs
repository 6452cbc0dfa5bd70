using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.Platform.Utility {
	/// <summary>
	///  Parameter group implementation that by using and intersection domain.
	///  
	/// Actual value of parameter can never be out of valuedomain, that will always be the intersection of domains that are intersected.
	/// 
	/// When a value is set all parameters may be set to same value, unless they are outside the domain of
	/// themselves, in which case they are left unchanged.
	/// </summary>
	[Serializable, ClassInterface(ClassInterfaceType.None), Guid("9F5C89F3-2822-4110-B4AE-F658FFCF5E84")]
	internal class ParameterGroupIntersection : Parameter, IParameterGroup {
		#region Private fields

		/// <summary>
		/// One slot serves all groups. The counter is per thread, not per group, so while any group
		/// pushes values to members on a thread, every group on that thread ignores member changes.
		/// </summary>
		private static LocalDataStoreSlot tlsIgnoreDependentParameterChangeCount;

		private int                       rank;
		private object                    val;
		private object[]                  values;
		private IParameterCollection      parameters;
		#endregion
		#region virtual public methods - Clone, GetObjectData, BKXmlSerialize
		public override object Clone() {
			return new ParameterGroupIntersection(this);
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			info.AddValue("Value",           val);		
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter) {
			base.BKXmlSerialize(xmlTextWriter);

			BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Value", val);		
		}
		#endregion
		#region public override bool Equals

		public override bool Equals(object obj) {
			if (!base.Equals(obj)) {
				return false;
			}
			ParameterGroupIntersection comp = (ParameterGroupIntersection)obj;

			if (!object.Equals(this.defaultValue, comp.defaultValue)) return false;
			if (!object.Equals(this.undefinedValue, comp.undefinedValue)) return false;
			if (!object.Equals(this.val, comp.val)) return false;

			return true;
		}

		#endregion

		/// <summary>
		/// Retrieve hash code for the parameter
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	    
		#region Properties

		public override int Rank {
			get {
				return rank;
			}
		}

		public override bool Undefined {
			get {
				return base.Undefined;
			}
			set {
				// Change local value first
				base.Undefined = value;

				// Member changes caused by this loop must not feed back into DetermineValue. The
				// finally restores the count even if a member throws.
				IgnoreDependentParameterChangeCount++;

				try {
					// Change all member parameters as well
					for (int n=((ICollection)parameters).Count,i=0; i<n; i++) {
						parameters[i].Undefined = value;
					}
				} finally {
					IgnoreDependentParameterChangeCount--;
				}
			}
		}
		
		public override object Value {
			get {
				return val;
			}

			set {
				SetValue(value);
			}
		}
		
		public override void SetValue(object value) {
			// The group's own value is checked and set first, so an invalid value throws before
			// any member is touched.
			InternalSetLocalValue(value);
			if (this.undefined || this.val != value) {
				return;
			}

			IgnoreDependentParameterChangeCount++;

			try {
				// Change all member parameters as well
				for (int n=((ICollection)parameters).Count,i=0; i<n; i++) {
					parameters[i].SetValue(value);
				}
			} finally {
				IgnoreDependentParameterChangeCount--;
			}
		}
		
		public override string Text() {

			// Undefined with no undefinedValue shows as an empty string.
			if (undefined) {
				if (undefinedValue != null) {
					return valueDomain.Text(undefinedValue);
				}

				return "";
			}
			return valueDomain.Text(val);
		}

		public override bool Validate(object value) {
			try {
				// Test in valuedomain
				if (valueDomain != null && !valueDomain.Validate(value)) {
					return false;
				}

				// Test in constraints
				if (constraints != null && !constraints.Validate(ParameterConstraintMode.Immediate, this, value)) {
					return false;
				}
			} catch (InvalidCastException) {
				return false;
			}

			return true;
		}
		#endregion
		#region virtual public properties - Parameters, Values

		public virtual IParameterCollection Parameters {
			get {
				return parameters;
			}
		}

		/// <summary>
		/// Obtain collection of sub parameters with original values before receiving by group
		/// </summary>
		public virtual object[] Values {
			// Per-member values converted to the group's data type, with null for undefined
			// members. Every DetermineValue rebuilds this array.
			get {
				return values;
			}
		}

		#endregion
		#region public override methods - ToBinary

		public override byte[] ToBinary() {
			// A group has no single binary form, so both directions throw.
			throw new InvalidOperationException("ParameterGroupIntersection.ToBinary - cannot return binary value for grouped parameter");
		}

		#endregion

		#region Constructors, destructors and statics

		public ParameterGroupIntersection() {}

		public ParameterGroupIntersection(string name) : this(name, null) {
			this.rank   = -1;
			this.val    = null;
			this.values = null;
		}

		/// <summary>
		/// Constructor that initiate common data for all constructor types
		/// </summary>
		/// <param name="name"></param>
		/// <param name="defaultValue"></param>
		public ParameterGroupIntersection(string name, object defaultValue) : base(name, new ValueDomain()) {
			this.rank   = -1;
			this.val    = null;
			this.values = null;

			// Must exist before SetupParameters hooks its events. With no members yet, the domain
			// starts with rank -1 and the Object data type.
			this.parameters = new ParameterCollection(ParameterCollectionType.List);

			SetupParameters();

			// Set only after the domain exists.
			DefaultValue = defaultValue;
		}

		/// <summary>
		/// Clone constructor
		/// </summary>
		/// <param name="par"></param>
		public ParameterGroupIntersection(ParameterGroupIntersection par) : base(par) {			
			this.rank    = par.rank;
			
			// Members are shared with the source group, not cloned. They are added before
			// SetupParameters, so the domain is built once from the full list.
			this.parameters = new ParameterCollection(ParameterCollectionType.List);
			for (int n=((ICollection)par.Parameters).Count, i=0; i<n; i++) {
				parameters.Add(par.Parameters[i]);
				par.Parameters[i].AfterChange += new ParameterEventHandler(Parameter_AfterChange);
			}

			SetupParameters();

			// Setup value after valuedomain and parameters are setup
			val = par.val;
		}

		/// <summary>
		/// .NET deserialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public ParameterGroupIntersection(SerializationInfo info, StreamingContext context) : base(info, context) {
			// Members are not stored, so the group comes back with no members and DetermineValue
			// marks it undefined.
			defaultValue = info.GetValue("DefaultValue", ParameterUtil.typeObject);
			val          = info.GetValue("Value", ParameterUtil.typeObject);

			this.parameters = new ParameterCollection(ParameterCollectionType.List);

			SetupParameters();

			DetermineValue();
		}
		
		/// <summary>
		/// XML deserialization constructor
		/// </summary>
		/// <param name="xmlReader"></param>
		public ParameterGroupIntersection(BKXmlTextReader xmlReader) : base(xmlReader) {
			val = BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Value");

			this.parameters = new ParameterCollection(ParameterCollectionType.List);

			SetupParameters();

			DetermineValue();
		}

		static ParameterGroupIntersection() {
			// Allocated once per type for the thread-local counter.
			tlsIgnoreDependentParameterChangeCount = Thread.AllocateDataSlot();
		}
		#endregion		

		#region protected methods - FromBinaryOverride
		protected override void FromBinaryOverride(byte[] array, ref int offset) {
			throw new InvalidOperationException("ParameterGroupIntersection.FromBinary - cannot retrieve value for grouped parameter");
		}
		#endregion
		#region Internal properties & protected methods - IgnoreDependentParameterChangeCount, ConstructValueDomain, DetermineValue, InternalSetLocalValue, SetupparameterS, Validate()

		/// <summary>
		/// Transient dependent parameter ignore counter. If greater than 0, dependent parameters are ignored in the 
		/// parameter event handler. This is done when setting of local parameters is in-process and dependent 
		/// parameter changes shoudl be ignored to avoid recursive resetting
		/// </summary>
		protected internal int IgnoreDependentParameterChangeCount {
			get {
				object counter = Thread.GetData(tlsIgnoreDependentParameterChangeCount);
				if (counter == null) {
					// The first read on a thread finds no data and stores 0.
					counter = IgnoreDependentParameterChangeCount = 0;
				}
				return (int)counter;
			}
			set {
				Thread.SetData(tlsIgnoreDependentParameterChangeCount, value);
			}
		}

		/// <summary>
		/// Construct value domain as the intersection of value domains of all the parameters.
		/// Firing events as needed for parameter value domain change, and also for parameter rank change
		/// </summary>
		/// <returns></returns>
		protected virtual bool ConstructValueDomain() {
			// Determine the rank and datatype by intersecting with other parameters
			int              rank      = -1;
			ParameterDataType dataType = default(ParameterDataType);
			IValueDomain     valueDomain = null;
			// Rank is the first member's rank, or -1 once any member differs, e.g. ranks 2, 2, 3
			// give -1. Data types are intersected pairwise.
			for (int n=((ICollection)parameters).Count,i=0; i<n; i++) {
				if (i == 0) {
					rank     = parameters[0].Rank;
					dataType = parameters[0].DataType;
				} else {
					if (rank != parameters[i].Rank) {
						// Differing ranks - Set rank to -1
						rank = -1;
					}
					dataType = ParameterUtil.DataTypeIntersect(dataType, parameters[i].DataType);
				}
			}

			// Create a new value domain of matching rank
			if (rank == -1) {
				// Mixed ranks force the Object data type. With no members the rank also stays -1.
				dataType = ParameterDataType.Object;
			}
			valueDomain = new ValueDomain(dataType);

			// Determine the value domain for each parameter and build correct domain values with names & descriptions
			IValueDomainElement rankElement = null;
			for (int n=((ICollection)this.parameters).Count, i=0; i<n; i++) {
				IParameter parameter = parameters[i];
				IValueDomainElementCollection col = parameter.ValueDomain.Elements;
				for (int m=((ICollection)col).Count, j=0; j<m; j++) {
					// All elements of all members' domains fold into at most one element. The
					// first is cloned so the group holds its own copy.
					if (rankElement == null) {
						rankElement = (IValueDomainElement)((ICloneable)col[j]).Clone();
					} else {
						rankElement = ValueDomainUtil.ValueDomainElementsIntersect(valueDomain, rankElement, col[j]);
					}
				}
			}
			
			// Any applicable rank domain element within VDs?
			if (rankElement != null) {
				valueDomain.Elements.Add(rankElement);
			}						

			// We have intersection, now alert listeners before making changes
			bool rankChanged = this.rank != rank;
			// Both Before events are asked before any state changes. A veto leaves rank, domain
			// and value as they were and returns false. The rank event fires only when the rank
			// differs.
			if (rankChanged && OnBeforeChange(ParameterChange.Rank, rank)) {
				return false;
			}
			if (OnBeforeChange(ParameterChange.ValueDomain, valueDomain)) {
				return false;
			}

			// Set actual rank and VD to new intersection
			this.rank = rank;
			this.valueDomain = valueDomain;
			// The value is recomputed against the new domain before the After events fire.
			DetermineValue();

			if (rankChanged) {
				OnAfterChange(ParameterChange.Rank);
			}
			OnAfterChange(ParameterChange.ValueDomain);

			return true;
		}

		/// <summary>
		/// Determine common value for sub collection taking into account that different parameters must match before assigning always-valid attribute
		/// </summary>
		protected virtual void DetermineValue() {
			object newval = null;
			
			int n          = ((ICollection)parameters).Count;
			values          = new object[n];
			ParameterDataType dataType = DataType;

			// Testing for always-valid - local varariable len describe flow logic and localize performance impact
			bool neverTested = true;

			for (int i=0; i<n; i++) {
				IParameter p = parameters[i];
				// Undefined members count as null.
				object value = p.Undefined ? null : p.Value;

				// Update values
				if (value != null) {
					// Stored converted, so Values and the comparison both use the group's data
					// type.
					value = values[i] = ParameterUtil.ValueToDataType(dataType, value);
				}

				// Testing for always-valid
				if (neverTested) {
					// A value is common only if all members agree: 5, 5, 5 gives 5; 5, 7, 5 gives
					// undefined; an undefined first member gives undefined. Testing stops at the
					// first mismatch, but the loop still fills values.
					if (newval == null) {
						newval = value;
					} else if (ParameterUtil.Compare(dataType, newval, value, "ParameterGroupIntersection.DetermineValue") != 0) {
						newval = null;
					}
					neverTested = (newval != null);
				}
			}

			if (newval == null) {
				// NOT always valid - SET Undefined
				base.Undefined = true;
			} else {
				// Sets only the group's own value; the members already hold theirs.
				InternalSetLocalValue(newval);
			}
		}

		/// <summary>
		/// Set value of parameter - assume no trigger of group parameters
		/// </summary>
		/// <param name="value"></param>
		protected virtual void InternalSetLocalValue(object value) {
			// Rejected when access lacks Write, even when called from DetermineValue.
			if((this.access & ParameterAccess.Write) == 0) {
				throw new InvalidOperationException("ParameterGroupIntersection.Value - property cannot be changed");
			}
			if (validating && !Validate(value)) {
				throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, this.Name));
			}

			// Only set value if changed - undefined never equals anything - always set
			if (!alwaysUpdate && !this.undefined && this.val == value) {
				return;
			}

			// Let listeners know that value is about to change
			if (validating && OnBeforeChange(ParameterChange.Value, value)) {
				return;
			}
			val = value;
			// A value set here is no longer the default and no longer undefined.
			defaulted = false;
			ClearUndefined();
			OnAfterChange(ParameterChange.Value, value);
		}

		protected virtual void SetupParameters() {
			// Update valuedomain on add of new parameter(s)
			parameters.AfterAdd += new ParameterCollectionEventHandler(Parameters_AfterAdd);

			// Update valuedomain on remove of parameter(s)
			parameters.AfterRemove += new ParameterCollectionEventHandler(Parameters_AfterRemove);

			// Handlers are hooked before the domain is built, so members added later rebuild it.
			ConstructValueDomain();
		}

		protected override bool Validate() {
			// An undefined group is always valid.
			if (undefined) {
				return true;
			}

			return Validate(val);
		}
		#endregion

		#region Event handling

		private void Parameters_AfterAdd(object sender, ParameterCollectionEventArgs eventArgs) {
			// The domain is rebuilt first, then the new member's changes are followed.
			IParameter parameter = eventArgs.Parameter;

			// Update valuedomain after all new params added
			ConstructValueDomain();

			// Listen for dependend parameter changes
			parameter.AfterChange += new ParameterEventHandler(Parameter_AfterChange);
		}

		private void Parameters_AfterRemove(object sender, ParameterCollectionEventArgs eventArgs) {
			// Unsubscribing with a new delegate works because delegates compare by target and
			// method.
			IParameter parameter = eventArgs.Parameter;

			// Unhook dependend parameter changes
			parameter.AfterChange -= new ParameterEventHandler(Parameter_AfterChange);

			// Update valuedomain when all parameters removed
			ConstructValueDomain();
		}

		private void Parameter_AfterChange(object sender, ParameterEventArgs eventArgs) {
			// Ignore dependent parameter changes
			if (IgnoreDependentParameterChangeCount > 0) {
				return;
			}

			// Update common undefined/value mechanism when change dictates it
			switch (eventArgs.Part) {
				// Value and undefined changes recompute the common value, domain changes rebuild
				// the domain, and other parts are ignored.
				case ParameterChange.Undefined:
				case ParameterChange.Value:
					DetermineValue();
					break;
				case ParameterChange.ValueDomain:
					ConstructValueDomain();
					break;
			}
		}
		#endregion
	}
}
