using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Text.RegularExpressions;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.COM;

using Debug = PRIROLOR.Platform.Tools.Debug;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Base class for a Platform Parameter (is abstract - cannot be instantiated).
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	[Guid("21B03D35-EFE2-4f27-86B3-08FC1E38F1E4")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(IParameterEventsCOM))]
	[DefaultEvent("AfterChange")]
	[DefaultProperty("Value")]
	[ProgId("BKPlatform.Parameter")]
	[Description("Base class for a Platform Parameter (is abstract - cannot be instantiated)")]
	abstract partial class Parameter : ISetting, IParameter, IParameterLock, IParameterLockCOM, ISerializable, IBKXmlSerializable, ICloneable, IDisposable, ILocalizable
	{
		/// <summary>
		/// Separator for list items written as a single string; the code shown here does not use
		/// it.
		/// </summary>
		public const string			ListSeparator = ";";

		// String constant that identifies this version of the class implementation - used for .NET and xml serialization.
		protected const string		version = "1";

		// Timeout used when waiting for locks without limit
		protected const int			infiniteTimeout = -1;

		// Trace switches
		protected static TraceSwitch					parameterLocalizeTrace;
		protected static TraceSwitch					parameterTrace;
		protected static TraceSwitch					parameterEventTrace;

		// Regex used to detect floating point numbers in unit texts
		protected static Regex							regexFloating;

		// Event handlers
		protected ParameterBeforeChangeEventHandler[]	beforeChangeEventHandlers;
		/// <summary>
		/// Each handler list is an array plus a live count. Only the first nbr... slots hold
		/// handlers; slots past the count are null or unused capacity.
		/// </summary>
		protected int									nbrBeforeChangeEventHandlers;
		protected ParameterEventHandler[]				afterChangeEventHandlers;
		protected int									nbrAfterChangeEventHandlers;
		protected ParameterEventChangeHandler[]			eventChangedEventHandlers;
		protected int									nbrEventChangedEventHandlers;

		// Parameter state
		protected ParameterAccess						access;
		protected bool									active;
		private ParameterAdjust							adjust;
		protected bool									alwaysUpdate;
		protected IParameterCollection					attachedParameters;
		protected ValidateConstraintCollection			constraints;
		protected object								eventScheduler;
		protected bool									defaulted;
		protected object								defaultValue;
		protected string								description;
		protected Data.IDescriptorCollection			descriptors;
		protected bool									disposed;
		protected bool									enabled;
		/// <summary>
		/// Created lazily on the first AfterChange that is queued while an EventScheduler is set.
		/// It is volatile because OnAfterChange checks it once outside the lock and again inside
		/// it.
		/// </summary>
		protected volatile EventRaiser					eventRaiser;
		private Guid									guid;
		protected string								localName;
		protected string								name;
		/// <summary>
		/// Every accessor reads this outside any lock to decide whether to lock at all. It is
		/// volatile so a change made on one thread is seen by the others.
		/// </summary>
		protected volatile bool							synchronized;
		protected object								owner;
		protected object								userObject;
		protected bool									undefined;
		protected object								undefinedValue;
		protected IValueDomain							valueDomain;

		// Setting state
		protected SettingsService						settingsService;
		private bool									settingAlwaysSave;
		protected ISettingContainer						settingContainer;
		private bool									settingDefaultWhenNotFound;
		private string									settingFullName;
		private bool									settingInherit;
		protected bool									settingIsDirty;
		protected bool									settingIsLoaded;
		private bool									settingPromote;
		protected bool									settingSavedUndefined;
		protected object								settingSavedValue;
		private string									settingSimpleName;
		protected internal SettingSource				settingSource;
		protected internal SettingType					settingType;
		private ISettingTypeConvertibleCollection		settingTypeConverters;
		private Version									settingVersion;

		// Synchronization object
		protected ReaderWriterLock						readerWriterLock;

		protected bool									validating;

		// Owner of a parameter before it was attached to another parameter
		private object									ownerBeforeAttached;

		/// <summary>
		/// True while ISetting.Load runs. A getter reached during the load, such as Undefined, then
		/// returns at once instead of starting a second load.
		/// </summary>
		private bool									settingIsBeingLoaded;

		// Static constructor
		static Parameter()
		{
			// Initiate trace switch
			parameterLocalizeTrace	= new TraceSwitch("ParameterLocalize", "Parameter localization");
			parameterTrace			= new TraceSwitch("Parameter", "Parameter operations");
			parameterEventTrace		= new TraceSwitch("ParameterEvent", "Parameter events");

			// A failure is only traced. An exception escaping a static constructor would make
			// every later use of the type throw TypeInitializationException.
			try
			{
				ParameterPerformanceCounters.InitializePerformanceCounters();
			}
			catch (Exception e)
			{
				if (parameterTrace.TraceError)
					Debug.Trace(string.Format(CultureInfo.InvariantCulture, "Parameter static constructor - could not initialize performance counters - error: '{0}'", e.Message));
			}
		}

		/// <summary>
		/// Parameter destructor.
		/// </summary>
		~Parameter()
		{
			// Call Dispose passing indication that it is not called in the normal way (from the Dispose method)
			Dispose(false);
		}

		/// <summary>
		/// Releases the resources of the parameter.
		/// </summary>
		protected virtual void			Dispose(bool disposing)
		{
			bool			hasWriterLock		= false;
			LockCookie		writerLockCookie	= new LockCookie();

			// The lock is taken only when disposing. On the finalizer thread (disposing false)
			// nothing is locked and only the disposed flag is set.
			if (synchronized && disposing)
				hasWriterLock = AcquireWriteLock(ref writerLockCookie);

			try
			{
				if (disposed)
					return;

				if (disposing)
				{
					// Unregister event handlers from the descriptor collection
					if (descriptors != null)
					{
						descriptors.Added			-= new Data.DescriptorCollectionEventHandler(Descriptor_Add);
						descriptors.Removed			-= new Data.DescriptorCollectionEventHandler(Descriptor_Remove);
					}

					// Detach all attached parameters and unregister event handlers
					if (attachedParameters != null)
					{
						// Clearing first runs AttachedParameters_AfterRemove for every entry,
						// which restores each one's owner and access. The collection handlers are
						// unhooked only after that.
						attachedParameters.Clear();

						attachedParameters.BeforeAdd	-= new ParameterCollectionBeforeEventHandler(AttachedParameters_BeforeAdd);
						attachedParameters.AfterAdd		-= new ParameterCollectionEventHandler(AttachedParameters_AfterAdd);
						attachedParameters.BeforeRemove	-= new ParameterCollectionBeforeEventHandler(AttachedParameters_BeforeRemove);
						attachedParameters.AfterRemove	-= new ParameterCollectionEventHandler(AttachedParameters_AfterRemove);
					}

					afterChangeEventHandlers	= null;
					beforeChangeEventHandlers	= null;
					eventChangedEventHandlers	= null;
					owner						= null;
					userObject					= null;
				}

				disposed = true;
			}
			finally
			{
				if (synchronized && disposing)
					ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
			}
		}

		// Event handlers for the Descriptor collection
		protected virtual void			Descriptor_Add(object sender, Data.DescriptorCollectionEventArgs e)
		{
			// The event args are built only when someone listens or parameters are attached.
			if (nbrAfterChangeEventHandlers > 0 || attachedParameters != null)
				OnAfterChange(new ParameterDescriptorEventArgs(ParameterChange.Descriptors, ParameterDescriptorChange.Add, e.Descriptor));
		}

		protected virtual void			Descriptor_Remove(object sender, Data.DescriptorCollectionEventArgs e)
		{
			if (nbrAfterChangeEventHandlers > 0 || attachedParameters != null)
				OnAfterChange(new ParameterDescriptorEventArgs(ParameterChange.Descriptors, ParameterDescriptorChange.Remove, e.Descriptor));
		}

		/// <summary>
		/// Raises the BeforeChange event - NOT TO BE USED FROM PARAMETER IMPLEMENTATION !!
		/// </summary>
		protected virtual void			OnBeforeChange(ParameterBeforeChangeEventArgs e)
		{
			// Raise BeforeChange event
			if (nbrBeforeChangeEventHandlers > 0)
			{
				// Handlers run in subscription order. The first one to set Fail stops the rest
				// from being called.
				for (int i = 0; i < nbrBeforeChangeEventHandlers; i++)
				{
					try
					{
						// Call event for this event handler
						beforeChangeEventHandlers[i](this, e);

						// Test if the parameter change is denied by one of the event handlers
						if (e.Fail)
							break;
					}
					catch (Exception ex)
					{
						string	sender		= null;
						string	errMessage	= string.Format("Error invoking 'BeforeChange' event {0}for parameter {1}", sender != null ? sender : "", Name);

						ParameterTrace(errMessage);

						// The exception leaves the setter before its assignment, so a throwing
						// handler also cancels the change.
						throw new Exception(errMessage, ex);
					}
				}
			}
		}

		/// <summary>
		/// Raises the BeforeChange event - NOT TO BE USED FROM PARAMETER IMPLEMENTATION !!
		/// </summary>
		protected internal virtual bool	OnBeforeChange(ParameterChange part, object newValue)
		{
			// Raise BeforeChange event
			if (nbrBeforeChangeEventHandlers > 0)
			{
				// True means a handler vetoed the change; callers then return without assigning.
				// With no handlers nothing is allocated and the answer is false.
				ParameterBeforeChangeEventArgs	newArgs	= new ParameterBeforeChangeEventArgs(part, newValue, false);

				this.OnBeforeChange(newArgs);

				return newArgs.Fail;
			}

			return false;
		}

		/// <summary>
		/// Raises the BeforeChange event - NOT TO BE USED FROM PARAMETER IMPLEMENTATION !!
		/// </summary>
		protected internal virtual bool OnBeforeChange(ParameterSettingChange part, object newValue)
		{
			// Raise BeforeChange event
			if (nbrBeforeChangeEventHandlers > 0)
			{
				// Setting changes travel as ParameterChange.Extension, with the specific setting
				// part carried in the args.
				ParameterBeforeChangeEventArgs	newArgs	= new ParameterSettingBeforeChangeEventArgs(ParameterChange.Extension, newValue, false, part);

				this.OnBeforeChange(newArgs);

				return newArgs.Fail;
			}

			return false;
		}

		/// <summary>
		/// Raises the AfterChange event.
		/// </summary>
		protected virtual void			OnAfterChange(ParameterEventArgs e)
		{
			// Raise AfterChange event
			if (nbrAfterChangeEventHandlers > 0)
			{
				// With a scheduler, events are queued on the EventRaiser and delivered later by
				// its Execute, not on this thread now.
				if (eventScheduler != null)
				{
					// Double-checked creation on the scheduler's monitor, so concurrent first
					// events share one raiser.
					if (eventRaiser == null)
					{
						lock (eventScheduler)
						{
							if (eventRaiser == null)
								eventRaiser = new EventRaiser(this, eventScheduler);
						}
					}

					eventRaiser.Add(e);
				}
				else
					OnAfterChangeDirect(e);
			}

			// Attached parameters are updated at once, even when events are queued or nobody
			// listens.
			if (attachedParameters != null)
				UpdateAttachedParameters(e);
		}

		/// <summary>
		/// Raises the AfterChange event with the specified change code.
		/// </summary>
		protected internal virtual void	OnAfterChange(ParameterChange part)
		{
			// Test if there are any event handlers
			if (nbrAfterChangeEventHandlers > 0)
				OnAfterChange(new ParameterEventArgs(part));

			else if (attachedParameters != null)
				UpdateAttachedParameters(new ParameterEventArgs(part));
		}

		/// <summary>
		/// Raises the AfterChange event with the specified change code.
		/// </summary>
		protected internal virtual void	OnAfterChange(ParameterChange part, object newValue)
		{
			// Test if there are any event handlers
			if (nbrAfterChangeEventHandlers > 0)
				OnAfterChange(new ParameterEventArgs(part, newValue));

			else if (attachedParameters != null)
				UpdateAttachedParameters(new ParameterEventArgs(part, newValue));
		}

		/// <summary>
		/// Raises the AfterChange event with the specified change code.
		/// </summary>
		protected internal virtual void OnAfterChange(ParameterSettingChange part)
		{
			// Test if there are any event handlers
			if (nbrAfterChangeEventHandlers > 0)
				OnAfterChange(new ParameterSettingEventArgs(ParameterChange.Extension, part));

			else if (attachedParameters != null)
				UpdateAttachedParameters(new ParameterSettingEventArgs(ParameterChange.Extension, part));
		}

		/// <summary>
		/// Raises the 'OnAfterChange' event.
		/// </summary>
		protected virtual void			OnAfterChangeDirect(ParameterEventArgs e)
		{
			// Raise AfterChange event for all event handlers
			if (nbrAfterChangeEventHandlers > 0)
			{
				// Only the first handler gets the verbose trace (noTrace is set for i > 0), so
				// each event is traced once.
				for (int i = 0; i < nbrAfterChangeEventHandlers; i++)
					this.OnAfterChangeDirect(afterChangeEventHandlers[i], e, i > 0);
			}
		}

		/// <summary>
		/// Raises the 'OnAfterChange' event.
		/// </summary>
		protected virtual void			OnAfterChangeDirect(ParameterEventHandler afterChangeEventHandler, ParameterEventArgs e, bool noTrace)
		{
			// The handler passed in is invoked directly, so a null one is refused here.
			if (afterChangeEventHandler == null)
				throw new ArgumentNullException("afterChangeEventHandler", "Parameter.OnAfterChangeDirect - 'afterChangeEventHandler' must not be 'null'");

			// Raise AfterChange event for all event handlers
			if (!noTrace && parameterEventTrace.TraceVerbose)
			{
				ParameterArrayEventArgs			arrayE			= e as ParameterArrayEventArgs;
				ParameterDescriptorEventArgs	descriptorE		= e as ParameterDescriptorEventArgs;
				ParameterTimeHistoryEventArgs	timeHistoryE	= e as ParameterTimeHistoryEventArgs;

				Debug.Trace("Parameter: {0}, After Change: {1}", name, e.Part.ToString());

				if (arrayE != null)
					Debug.Trace("    Array index: {0}, Change: {1}, Element change: {2}", arrayE.Index, arrayE.PartArray.ToString(), arrayE.PartElement.ToString());
				else if (descriptorE != null)
					Debug.Trace("    Descriptor: {0}, Change: {1}", descriptorE.Descriptor != null ? descriptorE.Descriptor.Name : "<none>", descriptorE.PartDescriptor.ToString());
				else if (timeHistoryE != null)
				{
					Debug.Trace("    Time History: {0}, Index: {1}, Count: {2}", timeHistoryE.PartTimeHistory.ToString(), timeHistoryE.Index, timeHistoryE.Count);

					if (timeHistoryE.DeletedRecords != null && timeHistoryE.DeletedRecords.Length > 0)
					{
						// Only the count and the times of the first and last deleted record are
						// traced.
						int			n			= timeHistoryE.DeletedRecords.Length;
						DateTime	startTime	= timeHistoryE.DeletedRecords[0].Time.DateTime;
						DateTime	endTime		= timeHistoryE.DeletedRecords[n-1].Time.DateTime;

						Debug.Trace("    # Deleted records: {0}, start time: {1}, end time: {2}", n, startTime.ToString("dd-MM-yyyy hh:mm:ss,ff"), endTime.ToString("dd-MM-yyyy hh:mm:ss,ff"));
					}

					if (timeHistoryE.MovedRecord != null)
					{
						DateTime	movedTime	= timeHistoryE.MovedRecord.Time.DateTime;

						Debug.Trace("    Moved record, new time: {0}", movedTime.ToString("dd-MM-yyyy hh:mm:ss,ff"));
					}
				}
			}
			
			// A throwing handler stops delivery to the handlers after it in OnAfterChangeDirect's
			// loop.
			try
			{
				// Invoke event
				afterChangeEventHandler(this, e);
			}
			catch (Exception ex)
			{
				string	sender		= null;
				string	errMessage	= string.Format("Error invoking 'AfterChange' event {0} for parameter {1}", sender != null ? sender : "", Name);

				ParameterTrace(errMessage);

				throw new Exception(errMessage, ex);
			}
		}

		/// <summary>
		/// Raises the EventChanged event.
		/// </summary>
		protected internal virtual void	OnEventChanged(ParameterEvent parameterEvent, ParameterEventChange eventChange)
		{
			// Raise EventChanged event for all event handlers
			if (nbrEventChangedEventHandlers > 0)
			{
				// One args object is shared by all handlers of this notification.
				ParameterEventChangeArgs	e = new ParameterEventChangeArgs(parameterEvent, eventChange);

				for (int i = 0; i < nbrEventChangedEventHandlers; i++)
				{
					try
					{
						// Invoke event
						eventChangedEventHandlers[i](this, e);
					}
					catch (Exception ex)
					{
						string	sender		= null;
						string	errMessage	= string.Format("Error invoking 'EventChanged' event {0}for parameter {1}", sender != null ? sender : "", Name);

						ParameterTrace(errMessage);

						throw new Exception(errMessage, ex);
					}
				}
			}
		}

		/// <summary>
		/// Raises the LocalNameChanged event.
		/// </summary>
		protected virtual void			OnLocalNameChanged()
		{
			// The delegate is copied to a local, so an unsubscribe between the test and the call
			// cannot leave a null reference to invoke.
			EventHandler	handler = LocalNameChanged;

			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Empty in this class; derived classes may override it.
		/// </summary>
		protected virtual void			ValueEventsOverride(bool register)
		{
		}

		/// <summary>
		/// Pushes the changed part of this master onto every attached parameter. Parts without a
		/// case here, such as Description, LocalName, Adjust and Synchronized, are not passed on.
		/// </summary>
		protected internal virtual void	UpdateAttachedParameters(ParameterEventArgs e)
		{
			if (attachedParameters == null)
				return;

			int		n	= attachedParameters.Count;
			int		i;

			// Update attached parameters
			switch (e.Part)
			{
			case ParameterChange.Active:
				// 'Active' has changed
				for (i = 0; i < n; i++)
					attachedParameters[i].Active = this.Active;

				break;

			case ParameterChange.Access:
				// 'Access' has changed
				for (i = 0; i < n; i++)
					attachedParameters[i].Access = this.Access;

				break;

			case ParameterChange.Enabled:
				// 'Enabled' has changed
				for (i = 0; i < n; i++)
					attachedParameters[i].Enabled = this.Enabled;

				break;

			case ParameterChange.Owner:
				// 'Owner' has changed
				for (i = 0; i < n; i++)
					attachedParameters[i].Owner = this.Owner;

				break;

			case ParameterChange.ValueDomain:
				// Parameter domain has changed
				int	j;
				int	m;

				for (i = 0; i < n; i++)
				{
					// Each attached domain is rebuilt. It is cleared, then the master's ICloneable
					// elements are cloned into it; elements that are not ICloneable are not
					// carried over.
					attachedParameters[i].ValueDomain.Elements.Clear();

					m = this.valueDomain.Elements.Count;
					for (j = 0; j < m; j++)
					{
						IValueDomainElement	ve = this.ValueDomain.Elements[j];

						if (ve is ICloneable)
							attachedParameters[i].ValueDomain.Elements.Add((IValueDomainElement)((ICloneable)ve).Clone());
					}

					attachedParameters[i].ValueDomain.AnyValueIsValid = this.ValueDomain.AnyValueIsValid;
				}
				break;

			case ParameterChange.Descriptors:
			{
				ParameterDescriptorEventArgs	descriptorE	= (ParameterDescriptorEventArgs)e;
				Data.IDescriptor							descriptor	= descriptorE.Descriptor;

				switch (descriptorE.PartDescriptor)
				{
				case ParameterDescriptorChange.Add:
					for (i = 0; i < n; i++)
						attachedParameters[i].Descriptors.Add(descriptor);

					break;

				case ParameterDescriptorChange.Remove:
					for (i = 0; i < n; i++)
					{
						// On removal, the attached side's descriptor is found by the descriptor's
						// Type, not by instance.
						Data.IDescriptor	d = attachedParameters[i].Descriptors[descriptor.Type];

						if (d != null)
							attachedParameters[i].Descriptors.Remove(d);
					}

					break;
				}
				break;
			}

			case ParameterChange.Undefined:
				// An undefined master makes the attached parameters undefined. A master that
				// became defined hands them its value instead.
				if (this.Undefined)
					// 'Value' has changed
					for (i = 0; i < n; i++)
						attachedParameters[i].Undefined = true;

				else
					for (i = 0; i < n; i++)
						attachedParameters[i].Value = this.Value;

				break;

			case ParameterChange.Unit:
				// 'Unit' has changed
				for (i = 0; i < n; i++)
					attachedParameters[i].Unit = this.Unit;

				break;

			case ParameterChange.Value:
				// 'Value' has changed
				object	oldValue	= this.Value;

				for (i = 0; i < n; i++)
					attachedParameters[i].Value = oldValue;

				break;

			case ParameterChange.AlwaysUpdate:
				// 'AlwaysUpdate' property has changed
				for (i = 0; i < n; i++)
					attachedParameters[i].AlwaysUpdate = this.AlwaysUpdate;

				break;
			}
		}

		/// <summary>
		/// Informs the 'master' parameter that a change has taken place.
		/// </summary>
		private void		AttachedParam_AfterChange(object sender, ParameterEventArgs e)
		{
			// Only Undefined, Value, Active and Enabled flow back from an attached parameter to
			// its master. Every other part, including the Synchronized event sent when a handler is added, is ignored.
			IParameter	attachedParam	= (IParameter)sender;

			switch (e.Part)
			{
			case ParameterChange.None:
			case ParameterChange.Extension:
			case ParameterChange.Owner:
			case ParameterChange.Access:
			case ParameterChange.Unit:
			case ParameterChange.AlwaysUpdate:
			case ParameterChange.Descriptors:		
				break;

			case ParameterChange.Undefined:
				if (attachedParam.Undefined)
					Undefined = true;

				else
					Value = attachedParam.Value;

				break;
		
			case ParameterChange.Value:
				Value = attachedParam.Value;

				break;

			case ParameterChange.Active:
				Active = attachedParam.Active;

				break;

			case ParameterChange.Enabled:
				Enabled = attachedParam.Enabled;

				break;
			}
		}

		/// <summary>
		/// Informs the 'master' parameter, that a change is about to take place.
		/// </summary>
		private void		AttachedParam_BeforeChange(object sender, ParameterBeforeChangeEventArgs e)
		{
			// Test if the current parameter change should be blocked
			IParameter	attachedParam	= (IParameter)sender;

			// A value the master itself would reject vetoes the change on the attached parameter.
			// Validate(object) must therefore be supported by the master's class.
			switch (e.Part)
			{
			case ParameterChange.Extension:

				break;

			case ParameterChange.Value:
				// Test if validation fails for the current parameter value
				if (!Validate(e.NewValue))
					// Fail the parameter
					e.Fail = true;
				break;
			}
		}

		/// <summary>
		/// Updates the attached parameter just added.
		/// </summary>
		private void		AttachedParameters_AfterAdd(object sender, ParameterCollectionEventArgs e)
		{
			// The order matters. Copy the domain, open access, copy the properties, replace the
			// descriptors, set the unit, then the value, and apply access last. Handlers are
			// hooked only after that.
			IParameter				newParam	= e.Parameter;

			newParam.ValueDomain.Elements.Clear();

			int		n	= valueDomain.Elements.Count;
			int		i;

			for (i = 0; i < n; i++)
			{
				IValueDomainElement	ve = ValueDomain.Elements[i];

				if (ve is ICloneable)
					newParam.ValueDomain.Elements.Add((IValueDomainElement)((ICloneable)ve).Clone());
			}

			newParam.ValueDomain.AnyValueIsValid = ValueDomain.AnyValueIsValid;
			// Opened first so the assignments below cannot fail a read-only check. The master's
			// own Access is applied at the end.
			newParam.Access						 = ParameterAccess.ReadWrite;
			// Store the current 'Owner' of the parameter - it will be restored when the parameter is detached
			((Parameter)newParam).ownerBeforeAttached = newParam.Owner;
			newParam.Active						 = this.Active;
			newParam.Adjust						 = this.Adjust;
			newParam.AlwaysUpdate				 = this.AlwaysUpdate;
			newParam.Enabled					 = this.Enabled;
			newParam.Owner						 = this.Owner;

			// Erase all descriptors from the new parameter - after this will all the descriptors of the current parameter be created
			while (newParam.Descriptors.Count > 0)
				newParam.Descriptors.Remove(newParam.Descriptors[0]);

			// The attached parameter holds the master's descriptor instances, not clones.
			n = this.Descriptors.Count;
			for (i = 0; i < n; i++)
				newParam.Descriptors.Add(this.Descriptors[i]);

			// Strangely, the unit must be updated before the value of the parameter - otherwise a false 'AfterChange' event is triggered
			// by the attached parameter afterwards
			newParam.Unit						 = this.Unit;

			if (Undefined)
				newParam.Undefined				 = true;
			else
				newParam.Value					 = this.Value;

			// Applied after the value, so a read-only master cannot block the writes above.
			newParam.Access						 = this.Access;

			// Register event hanlders to tell the attached parameter about changes in this parameter
			newParam.BeforeChange				+= new ParameterBeforeChangeEventHandler(AttachedParam_BeforeChange);
			// Hooked only after syncing, so the assignments above do not echo back into the
			// master. Adding the AfterChange handler fires Synchronized at once, which
			// AttachedParam_AfterChange ignores.
			newParam.AfterChange				+= new ParameterEventHandler(AttachedParam_AfterChange);

			// Raise the AfterChange event (if someone is listening)
			if (nbrAfterChangeEventHandlers > 0)
				OnAfterChange(new ParameterAttachedEventArgs(ParameterChange.AttachedParameters, ParameterAttachedChange.Attach, newParam));
		}
		
		/// <summary>
		/// Updates the attached parameter just removed.
		/// </summary>
		private void		AttachedParameters_AfterRemove(object sender, ParameterCollectionEventArgs e)
		{
			IParameter				attachedParam		= e.Parameter;
			// The current access is kept so it can be restored after cleanup. Either Write or
			// Modify counts as writable here.
			ParameterAccess			previousAccess		= attachedParam.Access;

			// Allow parameter to be modified
			if ((previousAccess & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
				attachedParam.Access = ParameterAccess.ReadWrite;

			// Remove event handlers
			attachedParam.BeforeChange -= new ParameterBeforeChangeEventHandler(AttachedParam_BeforeChange);
			attachedParam.AfterChange  -= new ParameterEventHandler(AttachedParam_AfterChange);

			// Clear the value domain elements of the param - except for 'Enum' parameters
			if (attachedParam.DataType != ParameterDataType.Enum)
				attachedParam.ValueDomain.Elements.Clear();

			// All descriptors go, including any the parameter had before it was attached.
			while (attachedParam.Descriptors.Count > 0)
				attachedParam.Descriptors.Remove(attachedParam.Descriptors[0]);

			// Restore owner of attached param
			attachedParam.Owner = ((Parameter)attachedParam).ownerBeforeAttached;

			// Restore access of attached param (if changed)
			if (attachedParam.Access != previousAccess)
				attachedParam.Access = previousAccess;

			// Raise the AfterChange event (if someone is listening)
			if (nbrAfterChangeEventHandlers > 0)
				OnAfterChange(new ParameterAttachedEventArgs(ParameterChange.AttachedParameters, ParameterAttachedChange.Detach, attachedParam));
		}

		/// <summary>
		/// Checks if a parameter is compatible with the current parameter.
		/// </summary>
		private void		AttachedParameters_BeforeAdd(object sender, ParameterCollectionBeforeEventArgs e)
		{
			// Attachment needs the same DataType and Rank, and for Object parameters also the same
			// .NET Type. Failing sets Fail and the collection refuses the add.
			IParameter						attachParam	= e.Parameter;

			// Test if the current parameter change should be blocked
			if (attachParam.DataType != DataType || attachParam.Rank != Rank)
			{
				// Inform the system that the parameter cannot be added to the collection
				e.Fail	= true;

				return;
			}

			// For 'Object' parameters the type must match
			if (DataType == ParameterDataType.Object && attachParam.Type != Type)
			{
				// Inform the system that the parameter cannot be added to the collection
				e.Fail	= true;

				return;
			}
			
			// A compatible parameter can still be refused by a BeforeChange handler on the master.
			if (nbrBeforeChangeEventHandlers > 0)
			{
				ParameterBeforeChangeEventArgs	newEvent	= new ParameterAttachedBeforeChangeEventArgs(ParameterChange.AttachedParameters, ParameterAttachedChange.Attach, attachParam, false);

				this.OnBeforeChange(newEvent);

				if (newEvent.Fail)
					e.Fail	= true;
			}
		}

		/// <summary>
		/// Checks if the current parameter allows the specified parameter to be removed from the collection.
		/// </summary>
		private void		AttachedParameters_BeforeRemove(object sender, ParameterCollectionBeforeEventArgs e)
		{
			IParameter						attachParam	= e.Parameter;

			if (nbrBeforeChangeEventHandlers > 0)
			{
				ParameterBeforeChangeEventArgs	newEvent	= new ParameterAttachedBeforeChangeEventArgs(ParameterChange.AttachedParameters, ParameterAttachedChange.Detach, attachParam, false);

				this.OnBeforeChange(newEvent);

				if (newEvent.Fail)
					e.Fail	= true;
			}
		}

		/// <summary>
		/// Acquire a read lock before reading value members.
		/// </summary>
		protected virtual bool				AcquireReadLock()
		{
			// Returns true when this thread already holds the writer lock. No reader lock is taken
			// then, and ReleaseReadLock must get this flag so it skips the release.
			bool	hasWriterLock = false;

			if (synchronized)
			{
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}

			return hasWriterLock;
		}

		/// <summary>
		/// Acquire a write lock before changing value members.
		/// </summary>
		protected virtual bool				AcquireWriteLock(ref LockCookie writerLockCookie)
		{
			// A reader lock held by this thread is upgraded, and the cookie is kept for the
			// downgrade. During an upgrade ReaderWriterLock lets other writers go first, so
			// anything read under the reader lock may have changed. The result means "upgraded"
			// and must be passed unchanged to ReleaseWriteLock.
			bool					upgradedLock = false;

			if (synchronized)
			{
				upgradedLock = this.readerWriterLock.IsReaderLockHeld;
				if (upgradedLock)
					writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
				else
					this.readerWriterLock.AcquireWriterLock(-1);
			}

			return upgradedLock;
		}

		/// <summary>
		/// Computes the number and unit for showing 'value' in 'unit' and changes nothing on the
		/// parameter. With no target unit, the value comes back unchanged and newUnit is null.
		/// Units that are not compatible raise ArgumentException.
		/// </summary>
		protected internal virtual void CalculateConvertToUnit(double value, IUnit unit, bool reduceScale, out double number, out IUnit newUnit)
		{
			if (disposed)
				ObjectDisposed("CalculateConvertToUnit");

			bool			hasWriterLock	= false;
			LockCookie		writerLockCookie	= new LockCookie();

			if (synchronized)
				hasWriterLock = AcquireWriteLock(ref writerLockCookie);
			
			try
			{
				IUnit	oldUnit		= valueDomain.Unit;

				newUnit				= null;
				number				= value;

				// Test if we have to transform the parameter value to a new unit
				if (unit != null && oldUnit != null)
				{
					// Test if the two units can be converted
					if (!oldUnit.IsCompatible(unit))
						throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Parameter.CalculateConvertToUnit - the specified unit='{0}' is not compatible with the current unit='{1}' of parameter: '{2}'", unit.Text, oldUnit.Text, name));

					// Convert unit to physical base unit
					IUnit	oldUnit2BaseUnit = oldUnit.Convert(unit);

					// Test if the resulting unit should reduce the scale to 1
					if (reduceScale)
					{
						// Store the new parameter value
						number	= value * oldUnit2BaseUnit.Number * unit.Number;

						// Test for '1' scale
						if (unit.Number != 1.0)
							newUnit = new Unit(unit.UnitText, 1.0);
						else
							newUnit = unit;
					}
					else
					{
						// Without scale reduction the result keeps the target unit's own scale
						// factor.
						number	= value * oldUnit2BaseUnit.Number;
						newUnit	= unit;
					}
				}
				else if (unit != null)
				{				
					// Test if the resulting unit should reduce the scale to 1
					if (reduceScale && unit.Number != 1.0)
					{
						// For example, value 2.5 with a unit whose Number is 1000 gives 2500, in
						// the same unit text with Number 1.
						newUnit	= new Unit(unit.UnitText, 1.0);
						number	= value * unit.Number;
					}
					else
						newUnit = unit;
				}
				else
					newUnit	= null;
			}
			finally
			{
				if (synchronized)
					ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
			}
		}

		/// <summary>
		/// Clears the undefined state of the current parameter.
		/// </summary>
		protected virtual void				ClearUndefined()
		{
			// Writes the field directly, without the Undefined setter's access check and setting
			// reload. It returns early if already defined.
			bool	newUndefined = false;

			// Test if anything has changed
			if (this.undefined == newUndefined)
				return;

			OnBeforeChange(ParameterChange.Undefined, newUndefined);

			this.undefined = newUndefined;

			OnAfterChange(ParameterChange.Undefined);
		}

		/// <summary>
		/// Create synchronization object.
		/// </summary>
		protected virtual void				CreateSynchronizationObject()
		{
			// Do not create synchronization object if it already exists
			if (readerWriterLock != null)
				return;

			// If 'readerWriterLock' is 'null', create it - synchronized using locking for safety
			lock (this)
			{
				// Checked again under the monitor, so two threads cannot each create a lock.
				if (readerWriterLock == null)
					readerWriterLock = new ReaderWriterLock();
			}
		}

		/// <summary>
		/// Sets up the parameter as a 'Setting' object.
		/// </summary>
		protected internal virtual void		DefineSetting(ISettingsService settingsService, string simpleName, string fullName, ISettingContainer settingContainer, SettingType settingType, SettingSource settingSource, Version version)
		{
			// Validate parameters
			if (settingsService == null)
				throw new ArgumentNullException("settingsService", "Parameter.DefineSetting - 'settingsService' must not be 'null'");

			// Only the concrete SettingsService is accepted, because its InternalSetDirty, Load
			// and Save are used later.
			if (!(settingsService is SettingsService))
				throw new ArgumentNullException("settingsService", "Parameter.DefineSetting - 'settingsService' must be an instance of the 'SettingsService' class");

			if (fullName == null || fullName.Length == 0)
				throw new ArgumentException("Parameter.DefineSetting - 'fullName' must not be 'null' or blank");

			if (simpleName == null || simpleName.Length == 0)
				throw new ArgumentException("Parameter.DefineSetting - 'simpleName' must not be 'null' or blank");

			if (settingType == SettingType.None)
				throw new ArgumentException("Parameter.DefineSetting - 'settingType' must not be 'None'");

			// A parameter is registered as a setting once; ClearSetting undoes it.
			if (IsSetting)
				throw new ArgumentException(string.Format("Parameter.DefineSetting - 'parameter' with name: '{0}' has already been registered as a 'setting'", name));

			if (version == null)
				throw new ArgumentNullException("version", "Parameter.DefineSetting - 'version' must not be 'null'");

			// Register the setting
			this.settingsService			= (SettingsService)settingsService;
			this.settingContainer			= settingContainer;
			this.settingSimpleName			= simpleName;
			this.settingFullName			= fullName;
			this.settingType				= settingType;
			this.settingSource				= settingSource;
			this.settingDefaultWhenNotFound	= false;

			// Set up state variables of setting object
			this.settingSavedValue			= null;
			this.settingSavedUndefined		= true;
			this.settingIsDirty				= false;
			this.settingIsLoaded			= false;

			// Create a copy of this parameter version object - use only major and minor version numbers
			this.settingVersion				= new Version(version.Major, version.Minor);

			// If not explicitly indicated, determine if this setting should always be saved
			this.settingAlwaysSave = false;
			// Reads valueDomain.Type, so a value domain must already be set. Class and interface
			// values are always saved unless the type implements ISettingSupport. Value types
			// start as not always saved.
			Type t	= this.valueDomain.Type;
			if (t.IsClass || t.IsInterface)
				this.settingAlwaysSave = !typeof(ISettingSupport).IsAssignableFrom(t);
		}

		/// <summary>
		/// This members is used to update IsDirty property - does NOT trigger events etc.
		/// </summary>
		protected virtual void				InternalUpdateIsDirty(bool undefined, object value)
		{
			// Compares the current state with the saved one. A difference in undefinedness is
			// dirty. Defined arrays are compared element by element: {1,2} against {1,2} is clean,
			// {1,2} against {1,2,3} dirty. Anything else uses object.Equals.
			if (disposed)
				ObjectDisposed("InternalUpdateIsDirty");

			if (settingType == SettingType.None)
				NotSetting("InternalUpdateIsDirty");

			// Determine if we are dirty
			bool					newIsDirty = false;

			// Test by same undefined status
			if (undefined)
				newIsDirty = !this.settingSavedUndefined;

			else
			{
				newIsDirty = this.settingSavedUndefined;

				if (!newIsDirty)
				{
					// Read through ISetting.SavedValue, which loads the setting first if it is not
					// loaded.
					object			savedValue = ((ISetting)this).SavedValue;

					// If both values are non-null, and both are of type 'Array' compare element by element
					if (value != null && value is Array && savedValue != null && savedValue is Array)
					{
						Array	valueArr	= (Array)value;
						Array	savedArr	= (Array)savedValue;

						if (valueArr.Length != savedArr.Length)
							newIsDirty = true;
						else
						{
							int			i;
							for (i = 0; i < valueArr.Length; i++)
							{
								if (!object.Equals(savedArr.GetValue(i), valueArr.GetValue(i)))
								{
									newIsDirty = true;
									break;
								}
							}
						}
					}

					// Else just check if they are 'Equal'
					else
						newIsDirty = !object.Equals(savedValue, value);
				}
			}

			// AfterChange is raised only on a real change. The container or service below is told
			// on every call.
			if (this.settingIsDirty != newIsDirty)
			{
				this.settingIsDirty		= newIsDirty;

				OnAfterChange(ParameterSettingChange.IsDirty);
			}

			// Check how to set 'IsDirty'
			if (settingContainer != null)
				// Tell the setting container that the dirty-state of the current setting has changed
				((ISetting)settingContainer).IsDirty	= settingIsDirty;
			else
				// Tell the Settings service that a parameter setting has changed (the dirty state may change)
				settingsService.InternalSetDirty(settingIsDirty);
		}

		/// <summary>
		/// Records a value read from or written to persistent media as the saved value. With
		/// updateParameter it also becomes the current value. Access is lifted to ReadWrite while
		/// this runs and reassigned at the end.
		/// </summary>
		protected internal virtual void		InternalSetSavedSettingValue(object value, bool undefined, string unitText, bool updateParameter)
		{
			if (disposed)
				ObjectDisposed("InternalSetSettingValue");

			if (settingType == SettingType.None)
				NotSetting("InternalSetSettingValue");

			// Internal setting means we can change ANYTHING
			ParameterAccess			oldAccess	= this.access;
			access = ParameterAccess.ReadWrite;

			// Test if we have to update the unit of the parameter (unit text for the saved and loaded setting value)
			if (updateParameter && unitText != null && unitText.Length > 0)
			{
				// Compare new unit with current unit of parameter
				IUnit	oldUnit = this.Unit;

				// The unit texts are compared case-sensitively with the invariant culture. An
				// equal text leaves the unit alone.
				if (oldUnit == null || string.Compare(oldUnit.Text, unitText, false, CultureInfo.InvariantCulture) != 0)
				{
					// Create regex object for matching a floating point number in the range: [0-9]+(.|,|/)[0-9]+
					if (regexFloating == null)
						regexFloating = new Regex(@"[0-9]+(\.|,|/)[0-9]+");

					IUnit		newUnit;
					CultureInfo	currentCultureInfo	= PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture;

					// A text with digits on both sides of '.', ',' or '/', such as "2.5", is
					// parsed with the invariant culture. It is then re-parsed in the thread's
					// culture so its separator matches that culture.
					if (regexFloating.Match(unitText).Success)
					{
						// Current unit must be specified using invariant culture info
						newUnit	= new Unit(unitText, (IPhysicalQuantity)null, CultureInfo.InvariantCulture);
						if (currentCultureInfo != CultureInfo.InvariantCulture)
							newUnit = new Unit(newUnit.ToString(currentCultureInfo), (IPhysicalQuantity)null, currentCultureInfo);
					}
					else
					{
						newUnit = new Unit(unitText, (IPhysicalQuantity)null, currentCultureInfo);

						// Special magic for legacy code
						if (Name.Contains("Sensitivity"))
							newUnit.TryFindFraction();
					}

					// Update the units over-writting the default units
					this.Unit = newUnit;
				}
			}

			if (undefined)
			{
				this.settingSavedUndefined	= true;
				this.settingSavedValue		= null;
			}
			else
			{
				this.settingSavedUndefined	= false;

				// ICloneable values are stored as a clone, so later changes to the caller's object
				// do not reach the saved value. Other values are stored by reference.
				if (value is ICloneable)
					this.settingSavedValue = ((ICloneable)value).Clone();
				else
					this.settingSavedValue = value;
			}

			// A value that fails Validate makes the parameter undefined rather than throwing.
			if (updateParameter)
			{
				// Test if the current parameter should be undefined (if this is allowed)
				if (undefined || !Validate(value))
					// Update parameter state - DECOUPLED from 'settingIsLoaded' - we want to update the parameter EVERY time we read a setting from a container !!!
					Undefined = true;

				else
					// Update parameter state - DECOUPLED from 'settingIsLoaded' - we want to update the parameter EVERY time we read a setting from a container !!!
					InternalSetValue(value);
			}

			// Update 'IsDirty' of parameter
			InternalUpdateIsDirty(undefined, value);

			access	= oldAccess;
		}

		/// <summary>
		/// Hook for derived classes; the base version simply uses the Value setter.
		/// </summary>
		protected virtual void				InternalSetValue(object value)
		{
			if (disposed)
				ObjectDisposed("InternalSetValue");

			Value	= value;
		}

		/// <summary>
		/// Raise ObjectDisposed exception - a utility (non-static) method.
		/// </summary>
		protected virtual void				ObjectDisposed(string methodName)
		{
			// Throws only when disposed, so it can be called without a prior test. A leading
			// "Parameter." is cut off: "Parameter.FromBinary" becomes "FromBinary".
			if (disposed)
			{
				// Cut 'Parameter' off from the start of the string
				int		index;
				if (methodName.IndexOf("Parameter") == 0)
				{
					index = methodName.IndexOf('.');
					if (index >= 0)
						methodName = methodName.Substring(index+1);
				}

				string	className = base.GetType().Name;

				throw new ObjectDisposedException(className, String.Format(CultureInfo.InvariantCulture, "{0}.{1} - Parameter: '{2}' has been disposed, and cannot be used", className, methodName, name));
			}
		}

		/// <summary>
		/// Raise 'ObjectNoChange' exception - a utility (non-static) method.
		/// </summary>
		protected virtual void				ObjectNoChange(string methodName)
		{
			// Only the Write flag counts here. Modify alone still throws, whereas most property
			// setters accept either flag.
			if ((access & ParameterAccess.Write) == 0)
			{
				// Cut 'Parameter' off from the start of the string
				int		index;
				if (methodName.IndexOf("Parameter") == 0)
				{
					index = methodName.IndexOf('.');
					if (index >= 0)
						methodName = methodName.Substring(index+1);
				}

				string	className = base.GetType().Name;

				throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "{0}.{1} - Parameter: '{2}' cannot be changed (it is read-only)", className, methodName, name));
			}
		}

		/// <summary>
		/// Raise 'NotSetting' exception - a utility (non-static) method.
		/// </summary>
		protected virtual void				NotSetting(string methodName)
		{
			// Check if current object is NOT a setting
			if (settingType == SettingType.None)
			{
				string	className	= base.GetType().Name;

				throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "{0}.{1} - method cannot be used with arameter: '{2}' - as it hasn't been registered as a 'Setting'", className, methodName, name));
			}
		}

		/// <summary>
		/// Parameters the trace.
		/// </summary>
		protected void						ParameterTrace(string text) { if (parameterTrace.TraceInfo) Debug.Trace(text); }

		/// <summary>
		/// Parameters the trace.
		/// </summary>
		protected void						ParameterTrace(string format, params object[] args) { ParameterTrace(string.Format(format, args)); }

		/// <summary>
		/// Parameters the trace event.
		/// </summary>
		[Conditional("PARAMETER_EVENT_TRACE")]
		protected void						ParameterTraceEvent(string eventName, Delegate del, bool add)
		{
		}

		/// <summary>
		/// Release the read lock after reading value members.
		/// </summary>
		protected virtual void				ReleaseReadLock(bool hasWriterLock)
		{
			// Pairs with AcquireReadLock: nothing is released when the writer lock was already
			// held.
			if (synchronized && !hasWriterLock)
				this.readerWriterLock.ReleaseReaderLock();
		}

		/// <summary>
		/// Release the writer lock after changing value members.
		/// </summary>
		protected virtual void				ReleaseWriteLock(bool upgradedLock, ref LockCookie writerLockCookie)
		{
			if (synchronized)
			{
				// The downgrade gives back the reader lock this thread held before
				// AcquireWriteLock upgraded it.
				if (upgradedLock)
					this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);

				else
					this.readerWriterLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Removes the 'Setting' registration of the parameter.
		/// </summary>
		protected internal virtual void		ClearSetting()
		{
			// Undoes DefineSetting and returns every setting field to its initial state, so the
			// parameter can be registered again.
			if (!IsSetting)
				throw new ArgumentException(string.Format("Parameter.ClearSetting - 'parameter' with name: '{0}' is not registered as a 'setting'", name));

			settingsService					= null;
			settingTypeConverters			= null;
			settingType						= SettingType.None;
			settingSource					= SettingSource.None;
			settingContainer				= null;
			settingDefaultWhenNotFound		= false;
			settingFullName					= null;
			settingSimpleName				= null;
			settingSavedValue				= null;
			settingSavedUndefined			= true;
			settingIsDirty					= false;
			settingIsLoaded					= false;
			settingInherit					= false;
			settingPromote					= false;
			settingAlwaysSave				= false;
			settingVersion					= null;

			settingIsBeingLoaded			= false;
		}

		/// <summary>
		/// Sets the dirty state of the setting.
		/// </summary>
		protected virtual void				SetIsDirty(bool value)
		{
			// Through this path IsDirty can only be raised; clearing happens in Load, Save,
			// SaveForce and ISetting.Default.
			if (disposed)
				ObjectDisposed("SetIsDirty");

			if (settingType == SettingType.None)
				NotSetting("SetIsDirty");

			bool			hasWriterLock		= false;
			LockCookie		writerLockCookie	= new LockCookie();

			if (synchronized)
				hasWriterLock = AcquireWriteLock(ref writerLockCookie);

			bool			newIsDirty			= false;
			bool			hasContainer		= false;

			try
			{
				// Test if 'value' equals current value
				if (!this.alwaysUpdate && settingIsDirty == value)
					return;

				// Test if event handlers deny the new value
				if (OnBeforeChange(ParameterSettingChange.IsDirty, value))
					// Cancel the change
					return;

				// The new state is the OR of old and new. For example, dirty true with value false
				// stays true, and the method returns with no event.
				newIsDirty = settingIsDirty || value;

				if (settingIsDirty == newIsDirty)
					return;

				settingIsDirty	= newIsDirty;
				hasContainer	= settingContainer != null;
			}
			finally
			{
				if (synchronized)
					ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
			}

			// The event and the container or service notice run after the lock is released, so
			// handlers may use the parameter.
			OnAfterChange(ParameterSettingChange.IsDirty);

			// Tell the container, or the settings service, about the new dirty state
			if (hasContainer)
				((ISetting)settingContainer).IsDirty = newIsDirty;
			else
				settingsService.InternalSetDirty(newIsDirty);
		}

		/// <summary>
		/// Marks the setting value as not loaded.
		/// </summary>
		protected virtual void				Unload()
		{
			if (disposed)
				ObjectDisposed("Unload");

			if (settingType == SettingType.None)
				NotSetting("Unload");

			// Only clears IsLoaded; the value is left as it is. An unloaded setting returns
			// without an event.
			if (!settingIsLoaded && !settingAlwaysSave)
				return;

			if (settingIsLoaded)
			{
				settingIsLoaded = false;

				OnAfterChange(ParameterSettingChange.IsLoaded);
			}
		}

		/// <summary>
		/// Validates the current value of the parameter.
		/// </summary>
		protected virtual bool				Validate()
		{
			// The base class cannot validate. Derived classes override it, and turning Validating
			// on depends on it.
			throw new NotSupportedException(string.Format("Validate() is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
		}
	}
}
