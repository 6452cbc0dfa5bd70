using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Summary description for ValidateContext.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("EF5831B5-9BB8-4521-B817-C271A9E6005D")]
	public class ValidateContext : IValidateContext, ILocalizable
	{
		protected const string version = "1";

		/// <summary>
		/// Each Before event can cancel its operation by setting Fail on the shared arguments. The
		/// After events fire only when the operation ran to completion.
		/// </summary>
		public		virtual	event		EventHandler								AfterCommit;
		public		virtual	event		ParameterContextBeforeEventHandler			BeforeCommit;
		public		virtual	event		EventHandler								AfterRollback;
		public		virtual	event		ParameterContextBeforeEventHandler			BeforeRollback;
		public		virtual	event		EventHandler								AfterStartTransaction;
		public		virtual	event		ParameterContextBeforeEventHandler			BeforeStartTransaction;
		public		virtual	event		PropertyChangedEventHandler					PropertyChanged;


		[CLSCompliant(false)]
		protected string					localName = null;
		[CLSCompliant(false)]
		protected string					name = null;
		[CLSCompliant(false)]
		protected string					description = null;
		[CLSCompliant(false)]
		protected object					owner = null;
		[CLSCompliant(false)]
		protected ParameterCollection		parameters;
		[CLSCompliant(false)]
		protected ParameterCollection		changedParameters;

		#region Localization

		public virtual bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName) {
			string str;

			// get the localized version of the LocalName
			str = lm.GetString(assembly, contextName, componentName + ".LocalName", null, null);
			if (str != null) {
				this.localName = str;
			}

			// get the localized version of the description
			str = lm.GetString(assembly, contextName, componentName + ".Description", null, null);
			if (str != null) {
				this.description = str;
			}

			return true;
		}

		#endregion

		public override bool Equals(object obj) 
		{
			if (obj == null) {
				return false;
			}
			if (obj.GetType() != this.GetType()) {
				return false;
			}

			ValidateContext other = (ValidateContext) obj;
			// Only the names, local names and descriptions are compared. Parameters, changes and
			// owner are ignored.
			if (!name.Equals(other.name)) {
				return false;
			}
			if (!object.Equals(LocalName, other.LocalName)) {
				return false;
			}
			if (!object.Equals(description, other.description)) {
				return false;
			}

			// all done
			return true;
		}
		
		public override int GetHashCode() 
		{
			return name.GetHashCode();
		}

	    // Description property
		public virtual string Description 
		{
			get {
				return description;
			}
			// The event is raised only when the value actually changes, using an ordinal string
			// comparison, so assigning the same text is silent.
			set {
				// has it changed
				if (description != value) {
					description = value;
					OnPropertyChanged("Description");
				}
			}
		}

	    // LocalName property
		public virtual string LocalName
		{
			get {
				return localName;
			}
			set {
				// has it changed
				if (localName != value) {
					localName = value;
					OnPropertyChanged("LocalName");
				}
			}
		}

	    // Name property
		public virtual string Name 
		{
			get {
				return name;
			}
		}
	    // Owner property
		public virtual object Owner 
		{
			get {
				return owner;
			}
			// Compared by reference, so an equal but distinct owner object still raises the event.
			set {
				// owner has changed
				if (owner != value) {
					owner = value;
					OnPropertyChanged("Owner");
				}
			}
		}

		/// <summary>
		/// Dirty whenever at least one parameter has been recorded through AddChanged since the
		/// last commit, rollback or transaction start.
		/// </summary>
		public virtual bool IsDirty 
		{
			get {
				return changedParameters.Count > 0;
			}
		}

	    // add a parameter
		public virtual IParameter Add(IParameter parameter)
		{
			return Add(parameter, ParameterContextMode.Copy);
		}
		// add a parameter - specifying that either a copy of the parameter ('Copy') or a reflection of the parameter ('Follow') should be added (do not specify both)
		public virtual IParameter Add(IParameter parameter, ParameterContextMode mode) 
		{
			// parameter must not be null
			if (parameter == null) {
				throw new ArgumentNullException("parameter", "ValidateContext.Add - a parameter must be supplied");
			}

			// expect the caller to specify one and only one context mode
			if (!((mode & ParameterContextMode.Copy) == 0) == !((mode & ParameterContextMode.Follow) == 0)) {
				// Both flags set, or neither set, ends here. For example, Copy|Follow and 0 are
				// both rejected.
				throw new ArgumentException("ValidateContext.Add - exactly one of the 'Copy' or 'Follow' context modes must be specified");
			}

			// check it is already there
			IParameter p = parameters[parameter.Id];
			// Lookup is by Id. A parameter already present is returned as is and the requested
			// mode is ignored, so adding twice yields the same stored wrapper. Otherwise the
			// factory-made wrapper, not the supplied parameter, is stored and returned.
			if (p != null) {
				return p;
			}

			// create the validate wraper (guaranteed to return a valid parameter
			p = ParameterValidateFactory.CreateValidateParameter(this, parameter, mode);

			// add the parameter to the parameter collection
			parameters.Add(p);

			// all done
			return p;
		}

	    // add a locally changed parameter
		public virtual void AddChanged(IParameterValidate parameter) 
		{
			if (parameter == null) {
				throw new ArgumentNullException("parameter", "ValidateContext.AddChanged - a non-null validate parameter must be supplied");
			}

			// all parameters are IParameter and all IParameterValidates need to implement IParameter
			if (!(parameter is IParameter)) {
				// The object must be both IParameterValidate and IParameter, because it is stored
				// in an IParameter collection.
				throw new ArgumentException("ValidateContext.AddChanged - the validate parameter object supplied must also implement IParameter");
			}

			// get the actual encapsulated parameter
			IParameter actualParam = parameter.ActualParameter;

			// make sure this parameter is part of our collection
			if (this.parameters[actualParam.Id] == null) {
				// Membership is checked by the wrapped parameter's Id, not by the wrapper itself.
				throw new InvalidOperationException(
					string.Format("The supplied validate parameter: '{0}' is not part of the validation context", actualParam.Name)
					);
			}

			// already there ?
			if (changedParameters[actualParam.Id] != null) {
				// A second report of the same parameter is ignored, so each parameter is counted
				// once.
				return;
			}

			// add it
			changedParameters.Add(parameter as IParameter);

			// was this the first changed parameter
			if (changedParameters.Count == 1) {
				// IsDirty is announced only on the clean-to-dirty step, from zero changes to one.
				OnPropertyChanged("IsDirty");
			}
		}

		// Parameters property
		public virtual IParameterReadonlyCollection Parameters
		{
			get {
				return parameters;
			}
		}

		// ParametersChanged property
		public virtual IParameterReadonlyCollection	ParametersChanged 
		{
			get {
				return changedParameters;
			}
		}

	    // Rollback any changes
		public virtual void Rollback() 
		{
			// watch for events
			if (OnBeforeRollback()) {
				// A cancelled rollback leaves every change and the dirty state untouched.
				return;
			}

			// iterate over the base parameter collection and have each one clear it's changed state
			int count = parameters.Count;
			// The cast requires every stored parameter to implement IParameterValidate.
			for (int index = 0; index < count; index++) {
				((IParameterValidate) parameters[index]).ClearChanges();
			}

			// clear all collected changes and notify if we changed from 'dirty' to 'clean'
			int numChangedParams = changedParameters.Count;
			// The count is taken before clearing so that IsDirty is raised only when the context
			// was actually dirty.
			changedParameters.Clear();
			if (numChangedParams > 0) {
				OnPropertyChanged("IsDirty");
			}

			// watch for events
			OnAfterRollback();
		}
	    // Commit any changes
		public virtual void Commit() 
		{
			// watch for events
			if (OnBeforeCommit()) {
				return;
			}

			// first validate the parameters
			string message;
			// Validation runs before any change is transferred. On failure this throws with
			// nothing committed and the context still dirty.
			if (!Validate(out message)) {
				throw new InvalidOperationException(string.Format("ValidateContext.Commit - cannot commit parameter changes - not valid: '{0}'", message));
			}

			// iterate over the base parameter collection and have each one commit it's changed state
			int count = parameters.Count;
			for (int index = 0; index < count; index++) {
				((IParameterValidate) parameters[index]).TransferChanges();
			}

			// clear all collected changes and notify if we changed from 'dirty' to 'clean'
			int numChangedParams = changedParameters.Count;
			changedParameters.Clear();
			if (numChangedParams > 0) {
				OnPropertyChanged("IsDirty");
			}

			// watch for events
			OnAfterCommit();
		}
	    // start a transaction / reset any changes
		public virtual void StartTransaction() 
		{
			// watch for events
			if (OnBeforeStartTransaction()) {
				// A cancelled start leaves the pending changes in place.
				return;
			}

			// iterate over the base parameter collection and have each one reset it's changed state
			int count = parameters.Count;
			for (int index = 0; index < count; index++) {
				((IParameterValidate) parameters[index]).ResetChanges();
			}

			// clear all collected changes and notify if we changed from 'dirty' to 'clean'
			int numChangedParams = changedParameters.Count;
			changedParameters.Clear();
			if (numChangedParams > 0) {
				OnPropertyChanged("IsDirty");
			}

			// watch for events
			OnAfterStartTransaction();
		}
	    // does the data model object validate
		public virtual bool Validate() 
		{
			// iterate over the parameters and check the 'Transaction' constraints of each
			int count = parameters.Count;
			// An empty context always validates.
			for (int index = 0; index < count; index++) {
				IParameter param = parameters[index];
				IValidateConstraintCollection paramConstraints = param.Constraints;
				int paramConstraintCount = paramConstraints.Count;
				for (int index2 = 0; index2 < paramConstraintCount; index2++) {
					// Every constraint is checked in Transaction mode whatever its own mode. The
					// loop stops at the first failing constraint.
					if (!paramConstraints[index2].Validate(ParameterConstraintMode.Transaction)) {
						// all done
						return false;
					}
				}
			}

			// all done
			return true;
		}
	    // does the data model object validate
		public virtual bool Validate(out string message) 
		{
			// Starts empty so the message is defined when there are no parameters or constraints.
			message = "";

			// iterate over the parameters and check the 'Transaction' constraints of each
			int count = parameters.Count;
			for (int index = 0; index < count; index++) {
				IParameter param = parameters[index];
				IValidateConstraintCollection paramConstraints = param.Constraints;
				int paramConstraintCount = paramConstraints.Count;
				for (int index2 = 0; index2 < paramConstraintCount; index2++) {
					if (!paramConstraints[index2].Validate(ParameterConstraintMode.Transaction, out message)) {
						// all done
						return false;
					}
				}
			}

			// all done
			return true;
		}
	
		internal	ValidateContext()
		{
			name = null;
			localName = null;
			description = null;
			owner = null;
			// Both collections are SelfValidating. Parameters holds the wrappers, and
			// changedParameters holds the subset reported through AddChanged.
			parameters = new ParameterCollection(ParameterCollectionType.Name);
			changedParameters = new ParameterCollection(ParameterCollectionType.Name);
		}
		public		ValidateContext(string name) : this()
		{
			// check the name
			if ((name == null) || (name.Length == 0)) {
				// Only the public constructor enforces a name. Code using the internal constructor
				// gets a null name, which Equals and GetHashCode dereference.
				throw new ArgumentException("ValidateContext constructor - The context must be given a non-blank name");
			}

			// ok
			this.name = name;
		}

		protected	virtual void OnAfterCommit() 
		{
			if (this.AfterCommit != null) {
				this.AfterCommit(this, new EventArgs());
			}
		}
		protected	virtual bool OnBeforeCommit() 
		{
			if (this.BeforeCommit != null) {
				// Fail starts false, and all handlers share this one object, so its value after
				// the last handler decides. Returning true means cancel.
				ParameterContextBeforeEventArgs e = new ParameterContextBeforeEventArgs(false);
				this.BeforeCommit(this, e);
				return e.Fail;
			}
			return false;
		}
		protected	virtual void OnAfterRollback() 
		{
			if (this.AfterRollback != null) {
				this.AfterRollback(this, new EventArgs());
			}
		}
		protected	virtual bool OnBeforeRollback() 
		{
			if (this.BeforeRollback != null) {
				ParameterContextBeforeEventArgs e = new ParameterContextBeforeEventArgs(false);
				this.BeforeRollback(this, e);
				return e.Fail;
			}
			return false;
		}
		protected	virtual void OnAfterStartTransaction() 
		{
			if (this.AfterStartTransaction != null) {
				this.AfterStartTransaction(this, new EventArgs());
			}
		}
		protected	virtual bool OnBeforeStartTransaction() 
		{
			if (this.BeforeStartTransaction != null) {
				ParameterContextBeforeEventArgs e = new ParameterContextBeforeEventArgs(false);
				this.BeforeStartTransaction(this, e);
				return e.Fail;
			}
			return false;
		}
		protected	virtual void OnPropertyChanged(string name) 
		{
			if (this.PropertyChanged != null) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
