using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
	partial class Parameter
	{
		/// <summary>
		/// Parameter default constructor.
		/// </summary>
		internal Parameter()
		{
			// Starts writable, active, enabled, validating, defaulted and unsynchronized, with no
			// value domain. The saved setting state starts as undefined and clean.
			guid							= Guid.Empty;
			name							= null;
			localName						= null;
			description						= null;
			owner							= null;
			access							= ParameterAccess.ReadWrite;
			alwaysUpdate					= false;
			attachedParameters				= null;
			defaulted						= true;
			adjust							= ParameterAdjust.None;
			validating						= true;
			synchronized					= false;
			active							= true;
			enabled							= true;
			userObject						= null;
			descriptors						= null;
			disposed						= false;
			undefined						= false;
			valueDomain						= null;
			defaultValue					= null;
			undefinedValue					= null;
			constraints						= null;

			// Settings operations
			settingsService					= null;
			settingTypeConverters			= null;
			settingType						= SettingType.None;
			settingSource					= SettingSource.None;
			settingAlwaysSave				= false;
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
			settingVersion					= null;

			settingIsBeingLoaded			= false;
		}

		/// <summary>
		/// Parameter constructor.
		/// </summary>
		protected Parameter(string name) : this()
		{
			// Save a reference to the name of the parameter
			this.name								= name;

			// Trace creation of parameter
			if (parameterTrace.TraceVerbose)
				Debug.Trace(string.Format(CultureInfo.InvariantCulture, "{0} - Created parameter: '{1}' of type: '{2}'", "Parameter(string)", name, base.GetType().FullName));
		}

		/// <summary>
		/// Parameter constructor based on a name and a ValueDomain object.
		/// </summary>
		protected Parameter(string name, IValueDomain valueDomain) : this(name)
		{
			// Register the ValueDomain
			this.ValueDomain				= valueDomain;

			// Connect actual 'Parameter' object to value domain (after valueDomain has been set !)
			valueDomain.Parameter			= this;

			// Store parameter name
			this.name						= name;

			// Trace creation of parameter
			if (parameterTrace.TraceVerbose)
				Debug.Trace(string.Format(CultureInfo.InvariantCulture, "{0} - Created parameter: '{1}' of type: '{2}'", "Parameter(string, IValueDomain)", name, base.GetType().FullName));
		}

		/// <summary>
		/// Copy constructor to be used by derived classes.
		/// </summary>
		protected Parameter(Parameter par) : this()
		{
			// Validate parameters
			if (par == null)
				throw new ArgumentNullException("par", "Parameter copy constructor - 'par' argument must not be 'null'");

			// Use all properties from the 'par' object to create a copy of the parameter
			if (par.IsSetting && !par.settingIsLoaded)
                ((ISetting)par).Load();

            // Reading par.Id gives the source a GUID if it had none, so source and copy share the
            // Id. The source setting was loaded just before, so the copied state matches what is
            // persisted.
            Id								= par.Id;
			name							= par.Name;
			// Copied through the setters, which pass the access check because access is still
			// ReadWrite from the default constructor. Access itself is copied last.
			LocalName						= par.LocalName;
			Description						= par.Description;
			Owner							= par.Owner;
			// Written to the field because Defaulted has no setter. It is set before DefaultValue
			// below, whose setter consults it.
			defaulted						= par.Defaulted;
			Adjust							= par.Adjust;
			Validating						= par.Validating;
			Active							= par.Active;
			AlwaysUpdate					= par.AlwaysUpdate;
			Enabled							= par.Enabled;

			// Clone all descriptors of the source parameter
			int								n = par.Descriptors.Count;
			int								i;

			// Descriptors are cloned one by one, so each must implement ICloneable or the cast
			// throws.
			for (i = 0; i < n; i++)
				Descriptors.Add((Data.IDescriptor)((ICloneable)par.Descriptors[i]).Clone());

			disposed						= false;

			// The value domain must be cloned
			if (par.ValueDomain != null)
			{
				// The domain is cloned into the field directly, and it must come before
				// DefaultValue. That setter needs Type, DataType and Rank, all taken from the
				// domain.
				ICloneable					cloneableValueDomain = par.ValueDomain as ICloneable;

				if (cloneableValueDomain != null)
					valueDomain				= (IValueDomain)cloneableValueDomain.Clone();
				else
					throw new InvalidOperationException("The ValueDomain object of a parameter must support ICloneable");
			}

			// Copy the default value - cloned if possible
			if (par.DefaultValue != null)
			{
				// Value types are copied as they are; reference values are cloned when they
				// support ICloneable. The setter converts to the DataType. If the source was
				// defaulted, the copy's value is also set to this default.
				if (Type.IsValueType)
					DefaultValue			= par.DefaultValue;
				else
				{
					ICloneable				cloneableDefaultValue = par.DefaultValue as ICloneable;

					if (cloneableDefaultValue != null)
						DefaultValue		= cloneableDefaultValue.Clone();
					else
						DefaultValue		= par.DefaultValue;
				}
			}

			// Constraints are not copied; the copy creates its own on first use.
			constraints						= null;

			// Copy the setting state
			if (par.IsSetting)
			{
				// The setting registration is copied. The service, container and type converter
				// collection are the same objects as the source's.
				ISetting					parSetting = par;

				settingsService				= par.settingsService;
				settingTypeConverters		= par.settingTypeConverters;
				settingContainer			= par.settingContainer;
				settingType					= parSetting.SettingType;
				settingSource				= parSetting.SettingSource;
				settingDefaultWhenNotFound	= parSetting.DefaultWhenNotFound;
				settingFullName				= parSetting.FullName;
				settingSimpleName			= parSetting.SimpleName;
				settingSavedValue			= parSetting.SavedValue;
				settingSavedUndefined		= parSetting.SavedUndefined;
				settingIsDirty				= parSetting.IsDirty;
				settingIsLoaded				= parSetting.IsLoaded;
				settingInherit				= parSetting.Inherit;
				settingPromote				= parSetting.Promote;
				settingAlwaysSave			= parSetting.AlwaysSave;
				settingVersion				= parSetting.Version;

				// A fresh copy is never in the middle of a load.
				settingIsBeingLoaded		= false;
			}

			// Set before Access, because its setter needs write access that a read-only source
			// would take away.
			Synchronized					= par.Synchronized;
			// Last, so a read-only source does not block any assignment above.
			Access							= par.Access;

			// Trace creation of parameter
			if (parameterTrace.TraceVerbose)
				Debug.Trace(string.Format(CultureInfo.InvariantCulture, "{0} - Created copy parameter: '{1}' of type: '{2}'", "Parameter(Parameter)", name, base.GetType().FullName));
		}

		/// <summary>
		/// Creates a copy of the parameter.
		/// </summary>
		public abstract object				Clone();

		/// <summary>
		/// Gets the rank of the parameter.
		/// </summary>
		[Category("Description")]
		[Description("The rank of the parameter (0 - scalar, 1 - vector) - cannot be changed")]
		public abstract int					Rank { get; }

		/// <summary>
		/// Gets or sets the value of the parameter.
		/// </summary>
		[Category("Value")]
		[Description("The parameter value as a generic object value")]
		public abstract object				Value { get; set; }

		/// <summary>
		/// Returns the binary representation of the current parameter value.
		/// </summary>
		[Category("Conversion")]
		[Description("Returns the binary representation of the current parameter value - this is not a complete serialization (only contains paramaeter value)")]
		public abstract byte[]				ToBinary();

		/// <summary>
		/// Sets the parameter value from its binary representation.
		/// </summary>
		protected abstract void				FromBinaryOverride(byte[] array, ref int offset);

		/// <summary>
		/// Releases the resources of the parameter.
		/// </summary>
		public virtual void					Dispose()
		{
			// The finalizer would only repeat Dispose(false), so it is suppressed.
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		#region .NET Serialization of Parameter objects

		/// <summary>
		/// Parameter constructor for .NET serialization.
		/// </summary>
		public Parameter(SerializationInfo info, StreamingContext context)
		{
			// Only data written with this class's version string is accepted; any other version
			// throws. Fields are set directly, without events, because no handlers exist yet.
			if (info.GetString("Version") == version)
			{
				guid							= new Guid(info.GetString("Guid"));
				name							= info.GetString("Name");
				localName						= info.GetString("LocalName");
				description						= info.GetString("Description");
				// The owner is not part of the stream and starts as null.
				owner							= null;
				access							= (ParameterAccess)info.GetInt32("Access");
				defaulted						= info.GetBoolean("Defaulted");
				adjust							= (ParameterAdjust)info.GetInt32("Adjust");
				validating						= info.GetBoolean("Validating");
				active							= info.GetBoolean("Active");
				alwaysUpdate					= info.GetBoolean("AlwaysUpdate");
				enabled							= info.GetBoolean("Enabled");
				synchronized					= info.GetBoolean("Synchronized");
				userObject						= info.GetValue("UserObject", ParameterUtil.typeObject);
				descriptors						= (Data.IDescriptorCollection)info.GetValue("Descriptors", typeof(Data.IDescriptorCollection));

				// Register event handlers on the restored descriptors
				if (descriptors != null)
				{
					// This instance's handlers are attached to the restored collection, so
					// descriptor changes raise AfterChange here.
					descriptors.Added			+= new PRIROLOR.Platform.Data.DescriptorCollectionEventHandler(Descriptor_Add);
					descriptors.Removed			+= new PRIROLOR.Platform.Data.DescriptorCollectionEventHandler(Descriptor_Remove);
				}

				valueDomain						= (IValueDomain)info.GetValue("ValueDomain", typeof(IValueDomain));
				undefined						= info.GetBoolean("Undefined");
				defaultValue					= info.GetValue("DefaultValue", ParameterUtil.typeObject);
				undefinedValue					= info.GetValue("UndefinedValue", ParameterUtil.typeObject);
				constraints						= null;

				// Settings operations
				settingsService					= null;
				// Setting registration is not serialized; a restored parameter must be registered
				// again with DefineSetting.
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

				// The lock object is not serialized. It is recreated when the stored parameter was
				// synchronized, so accessors have a lock to use.
				if (synchronized)
					CreateSynchronizationObject();
			}
			else
				throw new DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'Parameter' object - expected version: {0}, serialized data has version: {1}", version, info.GetString("Version")));

			// Trace creation of parameter
			if (parameterTrace.TraceVerbose)
				Debug.Trace(string.Format(CultureInfo.InvariantCulture, "{0} - .NET de-serialized parameter: '{1}' of type: '{2}'", "Parameter(SerializationInfo, StreamingContext)", name, base.GetType().FullName));
		}

		/// <summary>
		/// Get object version ID of next object that should be .NET de-serialized.
		/// </summary>
		public static string				GetVersion(SerializationInfo info)	{ return info.GetString("Version"); }

		/// <summary>
		/// Get .NET serialization data for the current parameter - used for .NET de-serialization.
		/// </summary>
		public virtual void					GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (disposed)
				ObjectDisposed("GetObjectData");

			bool			hasWriterLock = false;

			// !!! *** NOTE *** !!! : If any variables are added - save code must be changed !
			if (synchronized)
			{
				// A thread already holding the writer lock writes without taking a reader lock,
				// and the finally block skips the release to match.
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}
			
			try
			{
				info.AddValue("Version",		version);
				// Reading Id creates and stores a GUID on first use, so serializing can itself
				// raise a ParameterId change. Format "D" gives 32 hex digits in hyphenated groups.
				info.AddValue("Guid",			this.Id.ToString("D", null));
				info.AddValue("Name",			this.name);
				info.AddValue("LocalName",		this.localName);
				info.AddValue("Description",	this.description);
				info.AddValue("Access",			(int)this.access);
				info.AddValue("Defaulted",		this.defaulted);
				info.AddValue("Adjust",			(int)this.adjust);
				info.AddValue("Validating",		this.validating);
				info.AddValue("Active",			this.active);
				info.AddValue("AlwaysUpdate",	this.alwaysUpdate);
				info.AddValue("Enabled",		this.enabled);
				info.AddValue("Synchronized",	this.synchronized);

				// The 'ColorMap' may not be .NET serializable - must then be re-connected using '*.COP'
				if (!(userObject is System.Runtime.Serialization.ISerializable))
					info.AddValue("UserObject",	null);

				else
					info.AddValue("UserObject",	userObject);

				// The descriptor collection and the value domain go into the stream as objects and
				// must be serializable themselves.
				info.AddValue("Descriptors",	descriptors);
				info.AddValue("ValueDomain",	valueDomain);
				info.AddValue("Undefined",		this.undefined);
				info.AddValue("DefaultValue",	this.defaultValue);
				info.AddValue("UndefinedValue",	this.undefinedValue);
			}
			finally
			{
				if (synchronized && !hasWriterLock)
					this.readerWriterLock.ReleaseReaderLock();
			}
		}

		#endregion

		#region BKXmlSerialization of Parameter objects

		/// <summary>
		/// Parameter constructor for xml-serialization.
		/// </summary>
		public Parameter(BKXmlTextReader xmlReader)
		{
			// Elements are read in the order BKXmlSerialize writes them, and the version must
			// match this class's. Any change must be made on both sides.
			string								xmlVersion = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");

			// Presently we only have one way of storing information
			if (xmlVersion == version)
			{
				guid							= new Guid(BKXmlSerializationUtil.ReadElementString(xmlReader, "Guid"));
				name							= BKXmlSerializationUtil.ReadElementString(xmlReader, "Name");
				// Note, for backward compatibility we now accept writing a null value to the xml file
				localName						= BKXmlSerializationUtil.ReadElementStringWithNull(xmlReader, "LocalName");
				description						= BKXmlSerializationUtil.ReadElementStringWithNull(xmlReader, "Description");
				owner							= null;
				access							= (ParameterAccess)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Access");
				defaulted						= BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Defaulted");
				adjust							= (ParameterAdjust)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Adjust");
				validating						= BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Validating");
				active							= BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Active");
				alwaysUpdate					= BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "AlwaysUpdate");
				enabled							= BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Enabled");
				synchronized					= BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Synchronized");
				// Null when the user object was not IBKXmlSerializable at save time.
				userObject						= BKXmlSerializationUtil.ReadElementWithType(xmlReader, "UserObject");
				descriptors						= (Data.IDescriptorCollection)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Descriptors");

				// Register event handlers on the restored descriptors
				if (descriptors != null)
				{
					descriptors.Added			+= new PRIROLOR.Platform.Data.DescriptorCollectionEventHandler(Descriptor_Add);
					descriptors.Removed			+= new PRIROLOR.Platform.Data.DescriptorCollectionEventHandler(Descriptor_Remove);
				}

				valueDomain						= (IValueDomain)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "ValueDomain");
				undefined						= BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Undefined");
				defaultValue					= BKXmlSerializationUtil.ReadElementWithType(xmlReader, "DefaultValue");
				undefinedValue					= BKXmlSerializationUtil.ReadElementWithType(xmlReader, "UndefinedValue");
				constraints						= null;

				// Settings operations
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

				if (synchronized)
					CreateSynchronizationObject();
			}
			else
				throw new DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot IBKXmlSerializable de-serialize 'Parameter' object - expected version: {0}, serialized data has version: {1}", version, xmlVersion));
			
			// Trace creation of parameter
			if (parameterTrace.TraceVerbose)
				Debug.Trace(string.Format(CultureInfo.InvariantCulture, "{0} - B&K de-serialized parameter: '{1}' of type: '{2}'", "Parameter(BKXmlTextReader)", name, base.GetType().FullName));
		}

		/// <summary>
		/// Serialize the current object - used for xml-serialization.
		/// </summary>
		public virtual void						BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// The element names and their order must stay in step with the xml constructor.
			if (disposed)
				ObjectDisposed("BKXmlSerialize");

			bool			hasWriterLock = false;

			// !!! *** NOTE *** !!! : If any variables are added - reader code must be changed !
			if (synchronized)
			{
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}
			
			try
			{
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
				// As in GetObjectData, reading Id may create and store a GUID.
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Guid", this.Id.ToString("D", null));
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Name", this.name);
				// Note, for backward compatibility we now accept writing a null value to the xml file
				BKXmlSerializationUtil.WriteElementWithNull(xmlTextWriter, "LocalName", this.localName);
				BKXmlSerializationUtil.WriteElementWithNull(xmlTextWriter, "Description", this.description);

				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Access", (int)this.access);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Defaulted", this.defaulted);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Adjust", (int)this.adjust);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Validating", this.validating);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Active", this.active);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "AlwaysUpdate", this.alwaysUpdate);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Enabled", this.enabled);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Synchronized", this.synchronized);

				// The 'ColorMap' may not be xml serializable - must then be re-connected using '*.COP' in de-serialization
				if (!(userObject is IBKXmlSerializable))
					BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "UserObject", (object)null);

				else
					BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "UserObject", userObject);

				BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Descriptors", descriptors);
				BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "ValueDomain", valueDomain);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Undefined", this.undefined);
				BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "DefaultValue", this.defaultValue);
				BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "UndefinedValue", this.undefinedValue);
			}
			finally
			{
				if (synchronized && !hasWriterLock)
					this.readerWriterLock.ReleaseReaderLock();
			}
		}

		#endregion

		#region Localization

		/// <summary>
		/// Localize the current parameter.
		/// </summary>
		public virtual bool	Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			// Test if parameter has been disposed
			if (disposed)
				ObjectDisposed("Localize");

			// To prevent any name or access constraints all data members are accessed directly
			ParameterAccess	oldAccess = access;

			// Access is forced to ReadWrite so the LocalName and Description setters do not throw
			// on a read-only parameter. The finally block restores it.
			try
			{
				access = ParameterAccess.ReadWrite;

				string	resourceString = null;
				string	resourceName;

				// Resource names are the component name plus a fixed suffix, so "Gain" looks up
				// "Gain.LocalName". A null result leaves the current text unchanged.
				resourceName	= componentName + ".LocalName";
				resourceString	= lm.GetString(assembly, contextName, resourceName, null, null);
				if (resourceString != null)
				{
					// Update local name
					LocalName = resourceString;
				}

				if (parameterLocalizeTrace.TraceVerbose)
				{
					Debug.Trace("Parameter: '{0}'; Resource: '{1}'='{2}'",
						name,
						resourceName,
						resourceString != null ? resourceString : "<Null>"
					);
				}

				resourceName	= componentName + ".Description";
				resourceString	= lm.GetString(assembly, contextName, resourceName, null, null);
				if (resourceString != null)
				{
					// Update description
					Description = resourceString;
				}

				if (parameterLocalizeTrace.TraceVerbose)
				{
					Debug.Trace("Parameter: '{0}'; Resource: '{1}'='{2}'",
						name,
						resourceName,
						resourceString != null ? resourceString : "<Null>"
					);
				}

				// Localize the Value Domain
				bool		hasWriterLock	= false;
				LockCookie	writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock	= AcquireWriteLock(ref writerLockCookie);

				// The value domain must implement ILocalizable or the cast throws. It is localized
				// under the write lock.
				try
				{
					((ILocalizable)valueDomain).Localize(lm, assembly, contextName, componentName);
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}
			}
			finally
			{
				access = oldAccess;
			}

			// Inform system, that the value domain and the localized texts have been updated
			OnAfterChange(ParameterChange.ValueDomain);
			// Both events are raised after access is restored. The ValueDomain event before this
			// one also copies the localized domain elements into attached parameters.
			OnAfterChange(ParameterChange.Text);

			// The result is true on every path that does not throw.
			return true;
		}

		#endregion

		/// <summary>
		/// Generic equals method for all parameters.
		/// </summary>
		public override bool	Equals(object obj)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Equals");

			bool			hasWriterLock = false;

			if (synchronized)
				hasWriterLock = AcquireReadLock();
			
			try
			{
				// Sanity check
				if (obj == null)
					return false;

				// The argument must be of type 'IParameter'
				IParameter		otherParam = obj as IParameter;
				if (otherParam == null)
					return false;

				ISetting		otherSetting = obj as ISetting;

				// Some parameters are refreshed from a settings container if they are setting based - these parameters must be refreshed before comparing
				if (IsSetting && !settingIsLoaded)
					((ISetting)this).Load();

				// Equality may read persistent media on both sides, because unloaded settings are
				// loaded before comparing.
				if (otherParam.IsSetting && !otherSetting.IsLoaded)
					otherSetting.Load();

				// Compare all properties of the parameters one-by-one
				if (guid != Guid.Empty && otherParam.Id != Guid.Empty && guid != otherParam.Id)
					return false;

				// Name must be non-null on this side, or this call throws.
				if (!name.Equals(otherParam.Name))
					return false;

				// LocalName falls back to Name, so an unset local name equals one explicitly set
				// to the name.
				if (LocalName != otherParam.LocalName)
					return false;

				if (description != otherParam.Description)
					return false;

				if (access != otherParam.Access)
					return false;

				if (defaulted != otherParam.Defaulted)
					return false;

				if (adjust != otherParam.Adjust)
					return false;

				if (validating != otherParam.Validating)
					return false;

				if (active != otherParam.Active)
					return false;

				if (alwaysUpdate != otherParam.AlwaysUpdate)
					return false;

				if (enabled != otherParam.Enabled)
					return false;

				if (synchronized != otherParam.Synchronized)
					return false;

				// Null and empty descriptor collections count as equal.
				if (descriptors == null || descriptors.Count == 0)
				{
					if (otherParam.Descriptors != null && otherParam.Descriptors.Count != 0)
						return false;
				}
				else
				{
					if (otherParam.Descriptors == null || otherParam.Descriptors.Count == 0)
						return false;

					if (!descriptors.Equals(otherParam.Descriptors))
						return false;
				}

				if (!valueDomain.Equals(otherParam.ValueDomain))
					return false;

				// Only the undefined state is compared here; the current value itself is not.
				if (undefined != otherParam.Undefined)
					return false;

				return true;
			}
			finally
			{
				if (synchronized)
					ReleaseReadLock(hasWriterLock);
			}
		}

		/// <summary>
		/// Generic get hash code method for all parameters.
		/// </summary>
		public override int		GetHashCode()
		{
			// Test if parameter has been disposed
			if (disposed)
				ObjectDisposed("GetHashCode");

			bool			hasWriterLock = false;

			if (synchronized)
				hasWriterLock = AcquireReadLock();
			
			try
			{
				// Only the name is hashed. Equals demands equal names, so equal parameters always
				// hash alike.
				return name.GetHashCode();
			}
			finally
			{
				if (synchronized)
					ReleaseReadLock(hasWriterLock);
			}
		}

		#region IParameterLock Members

		/// <summary>
		/// Acquires the write lock of the current parameter with a specific timeout - returns 'true' if lock is acquired.
		/// </summary>
		public virtual bool		Lock(bool writeLock, TimeSpan timeout)
		{
			// Fractional milliseconds are dropped: 1.9 ms becomes 1.
			return Lock(writeLock, (int)timeout.TotalMilliseconds);
		}

		/// <summary>
		/// Acquires the write lock of the current parameter with a specific timeout (in milliseconds) - returns 'true' if lock is acquired.
		/// </summary>
		public virtual bool		Lock(bool writeLock, int timeoutMs)
		{
			// The lock object is created on demand, but 'synchronized' stays as it was. Property
			// accessors therefore ignore this lock until Synchronized is set to true.
			if (readerWriterLock == null)
				CreateSynchronizationObject();

			try
			{
				if (writeLock )
					readerWriterLock.AcquireWriterLock(timeoutMs);
				else
					readerWriterLock.AcquireReaderLock(timeoutMs);
			}
			catch (ApplicationException)
			{
				// ReaderWriterLock reports a timeout with ApplicationException; it becomes a false
				// return.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Acquires the read lock of the current parameter with a specific timeout - returns 'true' if lock is acquired.
		/// </summary>
		public virtual bool		Lock(TimeSpan timeout)
		{
			return Lock(false, (int)timeout.TotalMilliseconds);
		}

		/// <summary>
		/// Acquires the read lock of the current parameter with a specific timeout (in milliseconds) - returns 'true' if lock is acquired.
		/// </summary>
		public virtual bool		Lock(int timeoutMs)
		{
			return Lock(false, timeoutMs);
		}

		/// <summary>
		/// Acquires the write lock of the current parameter - blocks until the lock is acquired.
		/// </summary>
		public virtual void		Lock(bool writeLock)
		{
			// Timeout.Infinite (-1) blocks until the lock is granted.
			Lock(writeLock, Timeout.Infinite);
		}

		/// <summary>
		/// Acquires the read lock of the current parameter - blocks until the lock is acquired.
		/// </summary>
		public virtual void		Lock()
		{
			Lock(false, Timeout.Infinite);
		}

		// Releases read or write lock of the current parameter
		public virtual void		Unlock(bool writeLock)
		{
			// Unlock requires an earlier Lock on the same thread. ReaderWriterLock throws when
			// asked to release a lock the thread does not hold.
			if (readerWriterLock == null)
				throw new InvalidOperationException("Parameter.Unlock - Lock has never been called");

			if (writeLock )
				readerWriterLock.ReleaseWriterLock();
			else
				readerWriterLock.ReleaseReaderLock();
		}

		/// <summary>
		/// Releases read lock of the current parameter.
		/// </summary>
		public virtual void		Unlock()
		{
			Unlock(false);
		}

		#endregion

		#region Event Methods

		/// <summary>
		/// Event raised before any parameter property is changed.
		/// </summary>
		[Category("Event")]
		[Description("Event raised before all parameter property changes - can cause the change to fail (by setting ParameterBeforeChangeEventArgs.Fail to 'true'")]
		public virtual event ParameterBeforeChangeEventHandler	BeforeChange
		{
			// Null handlers are ignored on both add and remove. The handler lists are not guarded
			// by any lock.
			add
			{
				// Sanity check
				if (value == null)
					return;

				if (parameterTrace.TraceInfo)
					ParameterTraceEvent("BeforeChange", value, true);

				// The array grows by 5 slots when full: 5 handlers in a 5-slot array move to a
				// 10-slot array.
				if (beforeChangeEventHandlers == null || beforeChangeEventHandlers.Length == nbrBeforeChangeEventHandlers)
				{
					// Create new collection (increased by 5)
					int	newLength = nbrBeforeChangeEventHandlers + 5;

					ParameterBeforeChangeEventHandler[]	newEH = new ParameterBeforeChangeEventHandler[newLength];

					if (beforeChangeEventHandlers != null)
						// Copy old collection into new
						Array.Copy(beforeChangeEventHandlers, 0, newEH, 0, nbrBeforeChangeEventHandlers);

					beforeChangeEventHandlers = newEH;
				}

				// Add handler to the collection
				beforeChangeEventHandlers[nbrBeforeChangeEventHandlers++] = value;

				// Raise EventChanged event
				OnEventChanged(ParameterEvent.BeforeChange, ParameterEventChange.Add);
			}
			// Only the first matching entry is removed, so a handler added twice needs two
			// removals. Later entries shift down one slot, and the freed slot is cleared.
			remove
			{
				// Sanity check
				if (value == null)
					return;

				if (parameterTrace.TraceInfo)
					ParameterTraceEvent("BeforeChange", value, false);

				if (beforeChangeEventHandlers == null)
					// Nothing to remove
					return;

				// Find index of current handler
				int	currentIndex = -1;
				int	i;
				for (i = 0; i < nbrBeforeChangeEventHandlers; i++)
				{
					if (beforeChangeEventHandlers[i].Equals(value))
					{
						currentIndex = i;
						break;
					}
				}

				if (currentIndex < 0)
					// Not found, i.e. nothing to remove
					return;

				// Shift event handlers below, the one to be removed, 1 slot up
				nbrBeforeChangeEventHandlers--;
				for (i = currentIndex; i < nbrBeforeChangeEventHandlers; i++)
					beforeChangeEventHandlers[i] = beforeChangeEventHandlers[i+1];

				// Clear last reference
				beforeChangeEventHandlers[nbrBeforeChangeEventHandlers] = null;

				// Raise EventChanged event
				OnEventChanged(ParameterEvent.BeforeChange, ParameterEventChange.Remove);
			}
		}

		/// <summary>
		/// Event raised after all parameter property changes.
		/// </summary>
		[Category("Event")]
		[Description("Event raised after all parameter property changes")]
		public virtual event ParameterEventHandler		AfterChange
		{
			// A new AfterChange handler is called at once with ParameterChange.Synchronized, so a
			// subscriber gets an event while subscribing. If that call throws, the handler stays
			// registered.
			add
			{
				// Sanity check
				if (value == null)
					return;

				if (parameterTrace.TraceInfo)
					ParameterTraceEvent("AfterChange", value, true);

				if (afterChangeEventHandlers == null || afterChangeEventHandlers.Length == nbrAfterChangeEventHandlers)
				{
					// Create new collection (increased by 5)
					int	newLength = nbrAfterChangeEventHandlers + 5;

					ParameterEventHandler[]	newEH = new ParameterEventHandler[newLength];

					if (afterChangeEventHandlers != null)
						// Copy old collection into new
						Array.Copy(afterChangeEventHandlers, 0, newEH, 0, nbrAfterChangeEventHandlers);

					afterChangeEventHandlers = newEH;
				}

				// Add handler to the collection
				afterChangeEventHandlers[nbrAfterChangeEventHandlers++] = value;

				// Inform the event handler that the parameter already has a value assigned (a "keep in sync" event, ParameterChange.Synchronized)
				OnAfterChangeDirect(value, new ParameterEventArgs(ParameterChange.Synchronized), false);

				// Raise EventChanged event
				OnEventChanged(ParameterEvent.AfterChange, ParameterEventChange.Add);
			}
			remove
			{
				// Sanity check
				if (value == null)
					return;

				if (parameterTrace.TraceInfo)
					ParameterTraceEvent("AfterChange", value, false);

				if (afterChangeEventHandlers == null)
					// Nothing to remove
					return;

				// Find index of current handler
				int	currentIndex = -1;
				int	i;
				for (i = 0; i < nbrAfterChangeEventHandlers; i++)
				{
					if (afterChangeEventHandlers[i].Equals(value))
					{
						currentIndex = i;
						break;
					}
				}

				if (currentIndex < 0)
					// Not found, i.e. nothing to remove
					return;

				// Shift event handlers below, the one to be removed, 1 slot up
				nbrAfterChangeEventHandlers--;
				for (i = currentIndex; i < nbrAfterChangeEventHandlers; i++)
					afterChangeEventHandlers[i] = afterChangeEventHandlers[i+1];

				// Clear last reference
				afterChangeEventHandlers[nbrAfterChangeEventHandlers] = null;

				// Raise EventChanged event
				OnEventChanged(ParameterEvent.AfterChange, ParameterEventChange.Remove);
			}
		}

		/// <summary>
		/// Event raised after a registered event has been modified.
		/// </summary>
		public virtual event	ParameterEventChangeHandler		EventChanged
		{
			// EventChanged subscribers are added first, so they are notified of their own
			// subscription.
			add
			{
				// Sanity check
				if (value == null)
					return;

				if (parameterTrace.TraceInfo)
					ParameterTraceEvent("EventChanged", value, true);

				if (eventChangedEventHandlers == null || eventChangedEventHandlers.Length == nbrEventChangedEventHandlers)
				{
					// Create new collection (increased by 5)
					int	newLength = nbrEventChangedEventHandlers + 5;

					ParameterEventChangeHandler[]	newEH = new ParameterEventChangeHandler[newLength];

					if (eventChangedEventHandlers != null)
						// Copy old collection into new
						Array.Copy(eventChangedEventHandlers, 0, newEH, 0, nbrEventChangedEventHandlers);

					eventChangedEventHandlers = newEH;
				}

				// Add handler to the collection
				eventChangedEventHandlers[nbrEventChangedEventHandlers++] = value;

				// Raise EventChanged event
				OnEventChanged(ParameterEvent.EventChanged, ParameterEventChange.Add);
			}
			remove
			{
				// Sanity check
				if (value == null)
					return;

				if (parameterTrace.TraceInfo)
					ParameterTraceEvent("EventChanged", value, false);

				if (eventChangedEventHandlers == null)
					// Nothing to remove
					return;

				// Find index of current handler
				int	currentIndex = -1;
				int	i;
				for (i = 0; i < nbrEventChangedEventHandlers; i++)
				{
					if (eventChangedEventHandlers[i].Equals(value))
					{
						currentIndex = i;
						break;
					}
				}

				if (currentIndex < 0)
					// Not found, i.e. nothing to remove
					return;

				// Shift event handlers below, the one to be removed, 1 slot up
				nbrEventChangedEventHandlers--;
				for (i = currentIndex; i < nbrEventChangedEventHandlers; i++)
					eventChangedEventHandlers[i] = eventChangedEventHandlers[i+1];

				// Clear last reference
				eventChangedEventHandlers[nbrEventChangedEventHandlers] = null;

				// Raise EventChanged event
				OnEventChanged(ParameterEvent.EventChanged, ParameterEventChange.Remove);
			}
		}

		/// <summary>
		/// Event raised after local name has changed.
		/// </summary>
		public virtual event	System.EventHandler LocalNameChanged;

		#endregion

		#region IParameter / IParameterGet / IParameterSet

		#region Properties

		/// <summary>
		/// Gets or sets the GUID identifiction of the parameter.
		/// </summary>
		[Category("Identification")]
		[Description("GUID identification - generated automatically if not assigned")]
		public virtual Guid						Id
		{
			// The first read of an unassigned Id generates a GUID, stores it through the setter
			// and raises ParameterId. A getter can therefore raise events.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Id");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = this.AcquireReadLock();
			
				try
				{
					// Ensure we automatically make the identification if one hasn't already been assigned explicitly
					if (this.guid == Guid.Empty)
					{
						// Store parameter access (and set to read-write if it is readonly)
						ParameterAccess	paramAccess = this.access;
						// A read-only parameter is opened just long enough to store the new GUID.
						// Those Access changes raise their own AfterChange events.
						if ((paramAccess & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
							this.Access = ParameterAccess.ReadWrite;

						this.Id = Guid.NewGuid();

						// Restore parameter access
						if (paramAccess != this.access)
							this.Access = paramAccess;
					}
					
					return this.guid;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			// Needs Write or Modify access. These setters share one shape: skip an unchanged value
			// unless AlwaysUpdate is set, let BeforeChange veto, assign under the lock, and raise
			// AfterChange after the lock is released.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Id");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.Id - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.guid == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Id, value))
						// Cancel the change
						return;

					this.guid		= value;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				// Raised outside the lock, so handlers may read or write the parameter.
				OnAfterChange(ParameterChange.Id);
			}
		}

		/// <summary>
		/// Gets or sets the Description of the parameter.
		/// </summary>
		[Category("Description")]
		[Description("Description - for documentation of parameter (not used by parameter implementation)")]
		public virtual string					Description
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Description");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					// This getter locks inline with the same rule: a thread holding the writer
					// lock reads without taking a reader lock.
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return description;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Description");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					// Here hasWriterLock means "upgraded from a reader lock", and the finally
					// block downgrades it again.
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.Description - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.description == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Description, value))
						// Cancel the change
						return;

					this.description				= value;
				}
				finally
				{
					if (synchronized )
					{
						if (hasWriterLock)
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.Description);
			}
		}

		/// <summary>
		/// Gets or sets the local name of the parameter.
		/// </summary>
		[Category("Identification")]
		[Description("Name to be used as localized identification of parameter")]
		public virtual string					LocalName
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("LocalName");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					// Falls back to Name when no local name is set; Equals relies on this.
					return localName != null ? localName : name;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("LocalName");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.LocalName - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.localName == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.LocalName, value))
						// Cancel the change
						return;

					this.localName			= value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.LocalName);
				// LocalNameChanged comes after AfterChange and runs for every accepted change.
				OnLocalNameChanged();
			}
		}

		/// <summary>
		/// Gets the Name of the parameter.
		/// </summary>
		[Category("Identification")]
		[Description("Identifying name of parameter (within the context of the owner of the parameter)")]
		public virtual string					Name
		{
			// Name has no setter; it is fixed by the constructors and deserialization.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Name");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return name;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Gets or sets the Owner of the parameter.
		/// </summary>
		[Browsable(false)]
		[Category("Description")]
		[Description("Object that owns the parameter - for application support (not used by parameter implementation)")]
		public virtual object					Owner
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Owner");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return owner;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// Compared by reference. The parameter does not interpret the owner itself, but
			// attached parameters copy it.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Owner");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.Owner - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.owner == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Owner, value))
						// Cancel the change
						return;

					this.owner						= value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.Owner);
			}
		}

		/// <summary>
		/// Gets or sets the Access of the parameter.
		/// </summary>
		[Category("Behaviour")]
		[Description("Controls access to parameter properties - assigning ParameterAccess.Read makes the parameter read-only")]
		public virtual ParameterAccess			Access
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Access");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return access;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// No access check here: this setter is how a read-only parameter is made writable
			// again. Most setters accept Write or Modify; Unit, Undefined, DefaultValue and
			// UndefinedValue need Write.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Access");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.access == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Access, value))
						// Cancel the change
						return;

					this.access						= value;
				}
				finally
				{
					if (synchronized )
					{
						if (hasWriterLock)
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.Access);
			}
		}

		/// <summary>
		/// Gets or sets the correction mode of the parameter.
		/// </summary>
		[Category("Behaviour")]
		[Description("Controls if and how a value outside the value domain is adjusted to a valid value (default is no adjustment)")]
		public virtual ParameterAdjust			Adjust
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Adjust");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return adjust;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// Copied into a parameter when it is attached, but not passed on by
			// UpdateAttachedParameters.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Adjust");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.Adjust - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.adjust == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Adjust, value))
						// Cancel the change
						return;

					this.adjust						= value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.Adjust);
			}
		}

		/// <summary>
		/// Gets or sets if the parameter always update its value when a property is changed - even if it is assigned the
		/// same value as the current value.
		/// </summary>
		[Category("Behaviour")]
		[Description("Normally, the parameter ignores if a property is set to the current value of that property. This behaviour can be switched off using this property.")]
		public virtual bool						AlwaysUpdate
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("AlwaysUpdate");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return alwaysUpdate;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("AlwaysUpdate");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.AlwaysUpdate - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.alwaysUpdate == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.AlwaysUpdate, value))
						// Cancel the change
						return;

					this.alwaysUpdate = value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				// Attached parameters take the new setting through UpdateAttachedParameters.
				OnAfterChange(ParameterChange.AlwaysUpdate);
			}
		}

		/// <summary>
		/// Gets or sets a collection of parameters that are attached to the current parameter. When the current parameter changes
		/// the attached parameters are updated - the current is considered the 'main' parameter.
		/// </summary>
		[Category("Behaviour")]
		[Description("A collection of parameters updated when the current 'master' parameter changes. Changes to the master parameter are also updates the attached parameters")]
		public virtual IParameterCollection	AttachedParameters
		{
			// Created on first read together with its add and remove handlers. Creation is not
			// guarded by the lock.
			get
			{
				if (attachedParameters == null)
				{
					attachedParameters = new ParameterCollection(ParameterCollectionType.Name);

					// Register event handlers to test when a vector is added/removed from the collection
					attachedParameters.BeforeAdd	+= new ParameterCollectionBeforeEventHandler(AttachedParameters_BeforeAdd);
					attachedParameters.AfterAdd		+= new ParameterCollectionEventHandler(AttachedParameters_AfterAdd);
					attachedParameters.BeforeRemove	+= new ParameterCollectionBeforeEventHandler(AttachedParameters_BeforeRemove);
					attachedParameters.AfterRemove	+= new ParameterCollectionEventHandler(AttachedParameters_AfterRemove);
				}

				return attachedParameters;
			}
		}

		/// <summary>
		/// Gets the default state of the Parameter.
		/// </summary>
		[Category("Behaviour")]
		[Description("This (read-only) property tells if the current parameter value is the default value")]
		public virtual bool					Defaulted
		{
			// No setter; the constructors and ResetToDefaultValue change this flag.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Defaulted");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return defaulted;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Gets or sets the scheduler handling all events.
		/// </summary>
		public virtual object					EventScheduler
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("EventScheduler");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return eventScheduler;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// The value must implement IScheduler or be null. With a scheduler, AfterChange
			// handlers run when the scheduler executes the EventRaiser. Null drops the raiser, and
			// events are raised directly again.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("EventScheduler");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Test if value supports IScheduler
					if (value != null && !(value is Data.IScheduler))
						throw new ArgumentException("EventScheduler", "Parameter.EventScheduler - value must support the IScheduler interface");

					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.EventScheduler - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && object.Equals(this.eventScheduler, value))
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.EventScheduler, value))
						// Cancel the change
						return;

					// An existing raiser is kept when only the scheduler changes.
					this.eventScheduler				= value;

					// Empty the event raiser queue if the event scheduler is set to null
					if (value == null)
						this.eventRaiser			= null;

				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.EventScheduler);
			}
		}

		/// <summary>
		/// Gets a value indicating if the parameters holds any settings.
		/// </summary>
		public virtual bool				IsSetting { get { return settingType == SettingType.None ? false : true; } }

		/// <summary>
		/// Gets the Setting interface.
		/// </summary>
		public virtual ISetting			Setting
		{
			// Hands out this parameter as ISetting, and throws when it is not registered as a
			// setting.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Setting");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("Setting");

				return this;
			}
		}

		/// <summary>
		/// Gets or sets if operations with the parameter are atomic (blocking) - using locks.
		/// </summary>
		[Category("Behaviour")]
		[Description("This property tells if changes to the parameter properties are atomic (using IParameterLock.Lock)")]
		public virtual bool				Synchronized
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Synchronized");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return synchronized;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// Needs write access. The lock is taken only if the parameter is already synchronized.
			// The lock object is created before the flag turns true, so accessors never see the
			// flag without a lock.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Synchronized");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
	
				bool			oldValue = this.synchronized;

				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.Synchronized - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.synchronized == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Synchronized, value))
						// Cancel the change
						return;

					// Create synchronization object
					if (value && this.readerWriterLock == null)
						CreateSynchronizationObject();

					this.synchronized				= value;
				}
				finally
				{
					// Decided by the state on entry. Switching off still releases the lock taken
					// above, and switching on releases nothing, since nothing was taken.
					if (oldValue)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.Synchronized);
			}
		}

		/// <summary>
		/// Property tells if a new value validates upon update - is used to disable automatic validation when an update is made.
		/// </summary>
		[Category("Behaviour")]
		[Description("Normally, a parameter always checks that an assigned value is valid. Setting this property to 'false' bypasses this check. This possibility should not be used generally.")]
		public virtual bool				Validating
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Validating");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return validating;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// Switching validation on requires the current value to pass Validate(), which this
			// class leaves to derived classes.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Validating");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.Validating - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.validating == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Validating, value))
						// Cancel the change
						return;

					// Test by new validating
					if (value && !Validate())
						throw new InvalidOperationException(string.Format("Current value: '{0}' for parameter: {1} is not valid; 'Validating' property cannot be set to 'true'",
							value, Name));

					this.validating					= value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.Validating);
			}
		}

		/// <summary>
		/// Returns the number of registered after events.
		/// </summary>
		public virtual int						NumberAfterChangeEventHandlers { get { return nbrAfterChangeEventHandlers; } }

		/// <summary>
		/// Returns the number of registered before change events.
		/// </summary>
		public virtual int						NumberBeforeChangeEventHandlers { get { return nbrBeforeChangeEventHandlers; } }

		/// <summary>
		/// Returns the number of registered event changed events.
		/// </summary>
		public virtual int						NumberEventChangedEventHandlers { get { return nbrEventChangedEventHandlers; } }

		#endregion

		#region IParameterSet

		/// <summary>
		/// Flags if parameter active.
		/// </summary>
		[Category("Behaviour")]
		[Description("Tells if the parameter is active - for application support (not used by parameter implementation)")]
		public virtual bool							Active
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Active");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return active;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// Passed on to attached parameters, and an attached parameter's change flows back to
			// its master.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Active");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.Active - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.active == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Active, value))
						// Cancel the change
						return;

					this.active						= value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.Active);
			}
		}

		/// <summary>
		/// Flags if parameter value is enabled.
		/// </summary>
		[Category("Behaviour")]
		[Description("Tells if the parameter is enabled - for application support (not used by parameter implementation)")]
		public virtual bool								Enabled
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Enabled");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return enabled;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Enabled");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.Enabled - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.enabled == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Enabled, value))
						// Cancel the change
						return;

					this.enabled					= value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				// Like Active, this travels both ways between a master and its attached
				// parameters.
				OnAfterChange(ParameterChange.Enabled);
			}
		}

		/// <summary>
		/// User object to be associated with parameter.
		/// </summary>
		[Category("Description")]
		[Description("Contains any object - for application support (not used by parameter implementation)")]
		public virtual object							UserObject
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("UserObject");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return userObject;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// Compared with object.Equals. It is serialized only when it is ISerializable (.NET)
			// or IBKXmlSerializable (xml); otherwise null is stored.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("UserObject");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.UserObject - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && object.Equals(this.userObject, value))
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.UserObject, value))
						// Cancel the change
						return;

					this.userObject						= value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				OnAfterChange(ParameterChange.UserObject);
			}
		}

		/// <summary>
		/// Gets possible descriptors of the parameter.
		/// </summary>
		[Category("Description")]
		[Description("A collection of descriptors (typically from data flow) associated with the parameter - for application support (not used by parameter implementation)")]
		public virtual Data.IDescriptorCollection		Descriptors
		{
			// Created on first read, under a reader lock only, with handlers that turn Added and
			// Removed into AfterChange events.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Descriptors");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					if (descriptors == null)
					{
						descriptors						= new PRIROLOR.Platform.Data.DescriptorCollection();
						// Register event handlers to test when a descriptor is added/removed from the collection
						descriptors.Added				+= new PRIROLOR.Platform.Data.DescriptorCollectionEventHandler(Descriptor_Add);
						descriptors.Removed				+= new PRIROLOR.Platform.Data.DescriptorCollectionEventHandler(Descriptor_Remove);
					}

					return descriptors;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Returns the DataType of the parameter.
		/// </summary>
		[Category("Description")]
		[Description("The data type of the parameter - cannot be changed")]
		public virtual ParameterDataType				DataType
		{
			// Throws InvalidOperationException while no value domain is set.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("DataType");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					// Check that a ValueDomain exists
					if (valueDomain != null)
						return valueDomain.DataType;

					// Throw an exception if a ValueDomain isn't defined yet!!!
					throw new InvalidOperationException(string.Format("ValueDomain is not yet known for parameter {0}", Name));
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Returns the DataFormat DataType corresponding to the DataType of the parameter.
		/// </summary>
		[Category("Description")]
		[Description("The data type of the parameter using the data flow DataType - cannot be changed")]
		public virtual Data.DataType					DataFormatDataType
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("DataFormatDataType");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return ParameterUtil.DataType2DataFormatDataType(DataType);
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Returns the size (in bytes) of the parameter's ValueDomain DataType
		/// (and thereby the size in bytes of the binary representation of a value of the parameter).
		/// </summary>
		[Category("Description")]
		[Description("The size in bytes of the binary representation of a single parameter value; zero if size cannot be determined or is not fixed - cannot be changed")]
		public virtual int									SizeOfDataType
		{
			// Zero when the size is not fixed or cannot be determined.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("SizeOfDataType");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return valueDomain.SizeOfDataType;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Get .Net Type of the parameter.
		/// </summary>
		[Category("Description")]
		[Description("The .NET type description of the parameter - can be changed for ParameterDataType.Object parameters only")]
		public virtual Type									Type
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Type");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					return valueDomain.Type;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			// Goes straight to the value domain, with no access check and no BeforeChange or
			// AfterChange events.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Type");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
				
				try
				{
					valueDomain.Type = value;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}
			}
		}

		#region Value Methods

		/// <summary>
		/// Gets or sets the Value Domain of the parameter.
		/// </summary>
		[Category("Value")]
		[Description("The description of the set of valid values for the parameter")]
		public virtual IValueDomain	ValueDomain
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("ValueDomain");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					return valueDomain;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			// Null is refused before locking. A replacement must keep the DataType and .NET Type
			// of the current domain. The old domain is unlinked from this parameter and the new
			// one linked.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("ValueDomain");

				// Test if 'value' is 'null'
				if (value == null)
					throw ErrorUtility.NullArgument("ValueDomain", "Parameter.ValueDomain (set)");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
				
				try
				{
					// Ensure that the data types match
					if (valueDomain != null)
					{
						if (valueDomain.DataType != value.DataType)
							throw ErrorUtility.Argument("ValueDomain", "{0} - Current Parameter: '{1}' has data type: '{2:G}'; new Value Domain has different Data Type: '{3:G}'",
								"Parameter.ValueDomain (set)", this.name, valueDomain.DataType, value.DataType);

						if (valueDomain.Type != value.Type)
							throw ErrorUtility.Argument("ValueDomain", "{0} - Current Parameter: '{1}' has Type: '{2}'; new Value Domain has different Type: '{3}'",
								"Parameter.ValueDomain (set)", this.name, valueDomain.Type, value.Type);
					}

					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.ValueDomain - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.valueDomain == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.ValueDomain, value))
						// Cancel the change
						return;

					// Disconnect old Value Domain from Parameter
					if (valueDomain != null)
						valueDomain.Parameter	= null;

					// The parameter holds the domain object itself; changes made through it later
					// act on this parameter's domain.
					valueDomain	= value;

					// Connect new Value Domain to Parameter
					valueDomain.Parameter = this;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				OnAfterChange(ParameterChange.ValueDomain);
			}
		}

		/// <summary>
		/// Gets or sets the unit of the parameter.
		/// </summary>
		[Category("Value")]
		[Description("The unit of the parameter values")]
		public virtual IUnit Unit
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Unit");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					return valueDomain.Unit;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			// Only the Write flag allows a unit change; Modify alone is not enough. Equality uses
			// object.Equals on the units.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Unit");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
				
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & ParameterAccess.Write) == 0)
						throw new InvalidOperationException("Parameter.Unit - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && object.Equals(valueDomain.Unit, value))
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Unit, value))
						// Cancel the change
						return;

					valueDomain.Unit = value;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				// Attached parameters take the new unit through UpdateAttachedParameters.
				OnAfterChange(ParameterChange.Unit);
			}
		}

		/// <summary>
		/// Gets a list of valid values in the Parameter's ValueDomain.
		/// </summary>
		[Category("Value")]
		[Description("A list of all valid values for the parameter including their textual representation (for parameters with finite value domains)")]
		public virtual IValueDomainListCollection		List
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("List");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return valueDomain.List;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Gets a list of valid values in the Parameter's ValueDomain sorted by their textual representation.
		/// </summary>
		[Category("Value")]
		[Description("An alphabetically sorted list of all valid values for the parameter including their textual representation (for parameters with finite value domains)")]
		public virtual IValueDomainListCollection		ListSorted
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("ListSorted");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return valueDomain.ListSorted;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Gets or sets the flag indicating if the parameter is in its undefined state (similar to NULL for database values).
		/// </summary>
		[Category("Value")]
		[Description("Tells if the parameter is undefined (similar to 'NULL' for databases)")]
		public virtual bool				Undefined
		{
			// An unloaded setting is loaded before answering, so this getter may read persistent
			// media.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Undefined");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					// Some parameters are refreshed from a settings container if they are setting based - these parameters must be refreshed before comparing
					if (IsSetting && !settingIsLoaded)
						((ISetting)this).Load();

					return undefined;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			// Needs the Write flag, and loads an unloaded setting before comparing.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Undefined");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
				
				try
				{
					// Make sure the parameter state can be modified
					if ((this.access & ParameterAccess.Write) == 0)
						throw new InvalidOperationException("Parameter.Undefined - property cannot be changed");

					// Some parameters are refreshed from a settings container if they are setting based - these parameters must be refreshed before comparing
					if (IsSetting && !settingIsLoaded)
						((ISetting)this).Load();

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && this.undefined == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.Undefined, value))
						// Cancel the change
						return;

					// Keep track of the old undefined state
					bool			oldUndefined = this.undefined;

					// On becoming defined with an UndefinedValue set, the value switches to it;
					// with UndefinedValue 0, clearing Undefined sets the value to 0. A setting's
					// dirty state is then recomputed.
					this.undefined							= value;

					// Parameter is defined - just given up being undefined and a defined value must be used
					if (!this.undefined && oldUndefined != this.undefined && this.undefinedValue != null)
						InternalSetValue(undefinedValue);

					// Update 'IsDirty'
					if (IsSetting)
						InternalUpdateIsDirty(this.undefined, this.undefined ? null : Value);
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				OnAfterChange(ParameterChange.Undefined);
			}
		}

		/// <summary>
		/// Gets or sets the default value assigned to an undefined parameter.
		/// </summary>
		[Category("Value")]
		[Description("The default value (the value assumed by the parameter if no value has been assigned)")]
		public virtual object				DefaultValue
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("DefaultValue");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					return defaultValue;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			// Needs Write. The value is converted to the DataType, as a scalar for Rank 0 and as a
			// vector otherwise. Null clears the default.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("DefaultValue");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
				
				try
				{
					// Make sure the parameter state can be modified
					if ((this.access & ParameterAccess.Write) == 0)
						throw new InvalidOperationException("Parameter.DefaultValue - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && object.Equals(this.defaultValue, value))
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.DefaultValue, value))
						// Cancel the change
						return;

					// Handle null
					if (value != null)
					{
						if (Rank == 0)
							defaultValue = ParameterUtil.ValueToDataType(DataType, value);

						else
							defaultValue = ParameterUtil.ValueVectorToDataType(DataType, value);
					}
					else
						defaultValue = null;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				// While the parameter is defaulted, its value follows a new default through
				// InternalSetValue.
				OnAfterChange(ParameterChange.DefaultValue);

				// If the parameter currently has 'Defaulted()' value, the Defaulted value must assume the new value
				if (defaulted)
				{
					// NOTE: We now update the value using 'InternalSetValue', since many parameters ignore updates to the value based on its '.Undefined' property (especially setting classes)
					InternalSetValue(defaultValue);
					defaulted = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the drop out value used when a parameter is undefined.
		/// </summary>
		[Category("Value")]
		[Description("The undefined value - this is the value returned, if the parameter is undefined")]
		public virtual object				UndefinedValue
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("UndefinedValue");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					return undefinedValue;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			// Needs Write and is converted like DefaultValue. It becomes the value when Undefined
			// is cleared and is the text shown while undefined.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("UndefinedValue");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
				
				try
				{
					// Make sure the parameter state can be modified
					if ((this.access & ParameterAccess.Write) == 0)
						throw new InvalidOperationException("Parameter.UndefinedValue - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && object.Equals(this.undefinedValue, value))
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.UndefinedValue, value))
						// Cancel the change
						return;

					// Handle null
					if (value != null)
					{
						if (Rank == 0)
							undefinedValue = ParameterUtil.ValueToDataType(DataType, value);
						else
							undefinedValue = ParameterUtil.ValueVectorToDataType(DataType, value);
					}
					else
						undefinedValue = null;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				OnAfterChange(ParameterChange.UndefinedValue);
			}
		}

		/// <summary>
		/// This indexed property gets or sets (if allowed) the parameter value using an index - for a vector parameter.
		/// </summary>
		[Category("Value")]
		[Description("The parameter value as a generic object value for a vector parameter")]
		public virtual object				this[int index]
		{
			// Not supported in this class; the lock is still taken and released around the throw.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("this[int]");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					throw new NotSupportedException(string.Format("Indexer is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("this[int]");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
				
				try
				{
					throw new NotSupportedException(string.Format("Indexer is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}
			}
		}
		/// <summary>
		/// This indexed property gets or sets (if allowed) the parameter value using an index - for a vector parameter.
		/// </summary>
		[Category("Value")]
		[Description("The parameter value as a generic object value for a one or higher-dimensional parameter")]
		public virtual object				this[params int[] indices]
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("this[ int[] ]");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					throw new NotSupportedException(string.Format("Multi-dimensional indexer is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("this[ int[] ]");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);
				
				try
				{
					throw new NotSupportedException(string.Format("Multi-dimensional indexer is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}
			}
		}

		/// <summary>
		/// This indexed property gets the value (if allowed) corresponding to the specified text representation of a value.
		/// </summary>
		[Category("Value")]
		[Description("The parameter value for the corresponding textual representation of the value")]
		public virtual object				this[string text]
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("this[string]");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					throw new NotSupportedException(string.Format("Indexer (for texts) is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// The strongly typed parameter value for a Boolean parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a Boolean (bool) parameter")]
		public virtual bool					ValueBoolean
		{
			// Each typed property converts the generic Value with ParameterUtil.ValueToDataType.
			// Each setter goes through SetValue and on to Value.
			get { return (bool)ParameterUtil.ValueToDataType(ParameterDataType.Boolean, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for a Char parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a Char (char) parameter")]
		public virtual char					ValueChar
		{
			get { return (char)ParameterUtil.ValueToDataType(ParameterDataType.Char, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for a Byte parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a Byte (byte) parameter")]
		public virtual byte					ValueByte
		{
			get { return (byte)ParameterUtil.ValueToDataType(ParameterDataType.Byte, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for an Int16 parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a Int16 (short) parameter")]
		public virtual short				ValueInt16
		{
			get { return (short)ParameterUtil.ValueToDataType(ParameterDataType.Int16, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for an Int32 parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a Int32 (int) parameter")]
		public virtual int					ValueInt32
		{
			get { return (int)ParameterUtil.ValueToDataType(ParameterDataType.Int32, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for an Int64 parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a Int64 (long) parameter")]
		public virtual Int64				ValueInt64
		{
			get { return (Int64)ParameterUtil.ValueToDataType(ParameterDataType.Int64, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for a Single parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a Single (float) parameter")]
		public virtual float				ValueSingle
		{
			get { return (float)ParameterUtil.ValueToDataType(ParameterDataType.Single, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for a Double parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a Double (double) parameter")]
		public virtual double				ValueDouble
		{
			get { return (double)ParameterUtil.ValueToDataType(ParameterDataType.Double, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for a DateTime parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a DateTime parameter")]
		public virtual DateTime				ValueDateTime
		{
			get { return (DateTime)ParameterUtil.ValueToDataType(ParameterDataType.DateTime, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for a TimeSpan parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a TimeSpan parameter")]
		public virtual TimeSpan				ValueTimeSpan
		{
			get { return (TimeSpan)ParameterUtil.ValueToDataType(ParameterDataType.TimeSpan, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The strongly typed parameter value for a String parameter.
		/// </summary>
		[Category("Value")]
		[Description("The strongly typed parameter value for a String (string) parameter")]
		public virtual string				ValueString
		{
			get { return (string)ParameterUtil.ValueToDataType(ParameterDataType.String, Value); }
			set { SetValue(value); }
		}

		/// <summary>
		/// Gets the parameter using a generic object reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value as a generic object")]
		public virtual void					GetValue(ref object				value)
		{
			value = Value;
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a Boolean (bool) parameter")]
		public virtual void					GetValue(ref bool				value)
		{
			// Both branches convert the same way; the DataType test only picks the typed property.
			if (DataType == ParameterDataType.Boolean)
				value = ValueBoolean;
			else
				value = (bool)ParameterUtil.ValueToDataType(ParameterDataType.Boolean, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a Char (char) parameter")]
		public virtual void					GetValue(ref char				value)
		{
			if (DataType == ParameterDataType.Char)
				value = ValueChar;
			else
				value = (char)ParameterUtil.ValueToDataType(ParameterDataType.Char, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a Byte (byte) parameter")]
		public virtual void					GetValue(ref byte				value)
		{
			if (DataType == ParameterDataType.Byte)
				value = ValueByte;
			else
				value = (byte)ParameterUtil.ValueToDataType(ParameterDataType.Byte, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a Int16 (short) parameter")]
		public virtual void					GetValue(ref short				value)
		{
			if (DataType == ParameterDataType.Int16)
				value = ValueInt16;
			else
				value = (short)ParameterUtil.ValueToDataType(ParameterDataType.Int16, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a Int32 (int) parameter")]
		public virtual void					GetValue(ref int				value)
		{
			if (DataType == ParameterDataType.Int32)
				value = ValueInt32;
			else
				value = (int)ParameterUtil.ValueToDataType(ParameterDataType.Int32, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a Int64 (long) parameter")]
		public virtual void					GetValue(ref Int64				value)
		{
			if (DataType == ParameterDataType.Int64)
				value = ValueInt64;
			else
				value = (Int64)ParameterUtil.ValueToDataType(ParameterDataType.Int64, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a Single (float) parameter")]
		public virtual void					GetValue(ref float				value)
		{
			if (DataType == ParameterDataType.Single)
				value = ValueSingle;
			else
				value = (float)ParameterUtil.ValueToDataType(ParameterDataType.Single, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a Double (double) parameter")]
		public virtual void					GetValue(ref double				value)
		{
			if (DataType == ParameterDataType.Double)
				value = ValueDouble;
			else
				value = (double)ParameterUtil.ValueToDataType(ParameterDataType.Double, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a DateTime parameter")]
		public virtual void					GetValue(ref DateTime			value)
		{
			if (DataType == ParameterDataType.DateTime)
				value = ValueDateTime;
			else
				value = (DateTime)ParameterUtil.ValueToDataType(ParameterDataType.DateTime, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a TimeSpan parameter")]
		public virtual void					GetValue(ref TimeSpan			value)
		{
			if (DataType == ParameterDataType.TimeSpan)
				value = ValueTimeSpan;
			else
				value = (TimeSpan)ParameterUtil.ValueToDataType(ParameterDataType.TimeSpan, Value);
		}
		/// <summary>
		/// Gets the parameter using a strongly typed data reference.
		/// </summary>
		[Category("Value")]
		[Description("Returns the parameter value for a String (string) parameter")]
		public virtual void					GetValue(ref string				value)
		{
			if (DataType == ParameterDataType.String)
				value = ValueString;
			else
				value = (string)ParameterUtil.ValueToDataType(ParameterDataType.String, Value);
		}

		/// <summary>
		/// Resets the parameter to its default value.
		/// </summary>
		[Category("Value")]
		[Description("Resets the parameter value to the DefaultValue and marks parameter as 'Defaulted'")]
		public virtual void					ResetToDefaultValue()
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Parameter<T>.SetValueT");

			// Test for Value Types that default values cannot be 'null'
			if (Type.IsValueType && defaultValue == null)
				throw ErrorUtility.InvalidOperation("{0} - Cannot change value to 'DefaultValue' - as this is 'null'", "Parameter<T>.SetValueT");

			// Store the old defaulted state before we change it
			bool			oldDefaulted = defaulted;

			// Test if event handlers deny the new value
			if (!oldDefaulted && OnBeforeChange(ParameterChange.Defaulted, true))
				// Cancel the change
				return;

			// Update value of paramter
			Value	   = defaultValue;

			// Set new defaulted state
			defaulted  = true;

			// Raise 'OnAfterChange' - if the defaulted state has changed
			if (oldDefaulted != defaulted)
				OnAfterChange(ParameterChange.Defaulted);
		}

		/// <summary>
		/// Sets the parameter using a generic object reference.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for the parameter using a generic object value")]
		public virtual void					SetValue(object value)
		{
			// Every overload boxes the argument and assigns Value, leaving conversion and
			// validation to the derived Value setter.
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a Boolean (bool) parameter")]
		public virtual void					SetValue(bool value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a Char (char) parameter")]
		public virtual void					SetValue(char value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a Byte (byte) parameter")]
		public virtual void					SetValue(byte value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a Int16 (short) parameter")]
		public virtual void					SetValue(short value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a Int32 (int) parameter")]
		public virtual void					SetValue(int value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a Int64 (long) parameter")]
		public virtual void					SetValue(Int64 value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a Single (float) parameter")]
		public virtual void					SetValue(float value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a Double (double) parameter")]
		public virtual void					SetValue(double value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a DateTime parameter")]
		public virtual void					SetValue(DateTime value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a TimeSpan parameter")]
		public virtual void					SetValue(TimeSpan value)
		{
			Value = value;
		}
		/// <summary>
		/// Sets the parameter using a strongly typed value, e.g. bool, int, double, string.
		/// </summary>
		[Category("Value")]
		[Description("Sets a new value for a String (string) parameter")]
		public virtual void					SetValue(string value)
		{
			Value = value;
		}

		#endregion

		#region Format

		/// <summary>
		/// Gets or sets the current format specifier for the textual presentation of the value.
		/// </summary>
		[Category("Format")]
		[Description("Name of format or a format picture string controlling the conversion of the parameter value into its textual representation")]
		public virtual string				FormatOutput
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("FormatOutput");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return valueDomain.FormatOutput;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// Null is refused; an empty string is allowed. The format is stored on the value
			// domain.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("FormatOutput");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.FormatOutput - property cannot be changed");

					// Make sure that the specification isn't null
					if (value == null)
						throw new ArgumentNullException("FormatOutput", "Parameter.FormatOutput - a format specification cannot be 'null'");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && valueDomain.FormatOutput == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.FormatOutput, value))
						// Cancel the change
						return;

					// Update property
					valueDomain.FormatOutput = value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				// Raise 'AfterChange'
				OnAfterChange(ParameterChange.FormatOutput);
			}
		}

		/// <summary>
		/// Gets or sets the current format specifier for converting the textual presentation of a value.
		/// </summary>
		[Category("Format")]
		[Description("Name of format or a format picture string used for converting a textual representation into a parameter value")]
		public virtual string				FormatInput
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("FormatInput");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return valueDomain.FormatInput;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("FormatInput");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.FormatInput - property cannot be changed");

					// Make sure that the specification isn't null
					if (value == null)
						throw new ArgumentNullException("FormatInput", "Parameter.FormatInput - a format specification cannot be 'null'");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && valueDomain.FormatInput == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.FormatInput, value))
						// Cancel the change
						return;

					// Update property
					valueDomain.FormatInput = value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				// Raise 'AfterChange'
				OnAfterChange(ParameterChange.FormatInput);
			}
		}

		/// <summary>
		/// Gets or sets the unit of the textual presentation.
		/// </summary>
		[Category("Format")]
		[Description("Unit for the textual representation of the parameter value (if this is different from the Unit of the parameter, a conversion occurs)")]
		public virtual IUnit		       UnitOutput
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("UnitOutput");

				bool			hasWriterLock = false;

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
					if (!hasWriterLock)
						this.readerWriterLock.AcquireReaderLock(-1);
				}
			
				try
				{
					return valueDomain.UnitOutput;
				}
				finally
				{
					if (synchronized && !hasWriterLock)
						this.readerWriterLock.ReleaseReaderLock();
				}
			}
			// Compared by reference, so an equal but distinct unit still counts as a change.
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("UnitOutput");

				bool			hasWriterLock	= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
				{
					hasWriterLock = this.readerWriterLock.IsReaderLockHeld;
					if (hasWriterLock)
						writerLockCookie = this.readerWriterLock.UpgradeToWriterLock(-1);
					else
						this.readerWriterLock.AcquireWriterLock(-1);
				}
			
				try
				{
					// Make sure the parameter isn't locked
					if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("Parameter.UnitOutput - property cannot be changed");

					// Test if 'value' equals current value
					if (!this.alwaysUpdate && valueDomain.UnitOutput == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterChange.UnitOutput, value))
						// Cancel the change
						return;

					// Update property
					valueDomain.UnitOutput = value;
				}
				finally
				{
					if (synchronized)
					{
						if (hasWriterLock )
							this.readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie );
						else
							this.readerWriterLock.ReleaseWriterLock();
					}
				}

				// Raise 'AfterChange'
				OnAfterChange(ParameterChange.UnitOutput);
			}
		}
		
		/// <summary>
		/// Gets a textual representation of the parameter (or comma-delimited textual representation of 
		/// the components of parameter vector).
		/// </summary>
		[Category("Format")]
		[Description("The textual representation of the current parameter value - is localized using the CultureInfo of the current thread")]
		public virtual string		Text()
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Text");

			bool			hasWriterLock = false;

			if (synchronized)
			{
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}
			
			try
			{
				throw new NotSupportedException(string.Format("Text property is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
			}
			finally
			{
				if (synchronized && !hasWriterLock)
					this.readerWriterLock.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// Gets a textual representation of the parameter (or comma-delimited textual representation of 
		/// the components of parameter vector) using a specified format.
		/// </summary>
		[Category("Format")]
		[Description("The textual representation of the current parameter value using a specified format string - is localized using the CultureInfo of the current thread")]
		public virtual string		Text(string format)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Text");

			bool			hasWriterLock = false;

			if (synchronized)
			{
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}
			
			try
			{
				// While undefined, shows UndefinedValue formatted, or an empty string when none is
				// set.
				if (undefined)
				{
					if (undefinedValue != null)
						return valueDomain.Format(format, undefinedValue);

					return String.Empty;
				}

				return valueDomain.Format(format, Value);
			}
			finally
			{
				if (synchronized && !hasWriterLock)
					this.readerWriterLock.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// Gets a textual representation of one of the values of a vector parameter.
		/// </summary>
		[Category("Format")]
		[Description("The textual representation of one of the values for a vector parameter - is localized using the CultureInfo of the current thread")]
		public virtual string		Text(int index)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Text");

			bool			hasWriterLock = false;

			if (synchronized)
			{
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}
			
			try
			{
				throw new NotSupportedException(string.Format("Indexed Text property is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
			}
			finally
			{
				if (synchronized && !hasWriterLock)
					this.readerWriterLock.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// Gets a textual representation of one of the values of a vector parameter using a specified format.
		/// </summary>
		[Category("Format")]
		[Description("The textual representation of one of the values for a vector parameter using a specified format string - is localized using the CultureInfo of the current thread")]
		public virtual string		Text(string format, int index)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Text");

			bool			hasWriterLock = false;

			if (synchronized)
			{
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}
			
			try
			{
				if (undefined)
				{
					if (undefinedValue != null)
						return valueDomain.Format(format, undefinedValue);

					return String.Empty;
				}

				return valueDomain.Format(format, Value);
			}
			finally
			{
				if (synchronized && !hasWriterLock)
					this.readerWriterLock.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// Gets a textual representation of one of the values of a vector parameter.
		/// </summary>
		[Category("Format")]
		[Description("The textual representation of one of the values for a higher-dimensional parameter - is localized using the CultureInfo of the current thread")]
		public virtual string		Text(params int[] indices)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Text");

			bool			hasWriterLock = false;

			if (synchronized)
			{
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}
			
			try
			{
				throw new NotSupportedException(string.Format("Multi-dimensional indexed Text property is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
			}
			finally
			{
				if (synchronized && !hasWriterLock)
					this.readerWriterLock.ReleaseReaderLock();
			}
		}
		/// <summary>
		/// Gets a textual representation of one of the values of a vector parameter using a specified format.
		/// </summary>
		[Category("Format")]
		[Description("The textual representation of one of the values for a higher-dimensional parameter using a specified format string - is localized using the CultureInfo of the current thread")]
		public virtual string		Text(string format, params int[] indices)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Text");

			bool			hasWriterLock = false;

			if (synchronized)
			{
				hasWriterLock = this.readerWriterLock.IsWriterLockHeld;
				if (!hasWriterLock)
					this.readerWriterLock.AcquireReaderLock(-1);
			}
			
			try
			{
				throw new NotSupportedException(string.Format("Multi-dimensional indexed Text property with format string is not supported by the class: {0} used by parameter: '{1}'", GetType().FullName, Name));
			}
			finally
			{
				if (synchronized && !hasWriterLock)
					this.readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Convert the parameter to a new unit - the scale will be reduced to '1'.
		/// </summary>
		public virtual void		ConvertToUnit(IUnit unit)
		{
			// The one-argument form always reduces the scale to 1.
			this.ConvertToUnit(unit, true);
		}

		/// <summary>
		/// Converts the parameter to a new unit, optionally reducing the scale to '1'.
		/// </summary>
		public virtual void		ConvertToUnit(IUnit unit, bool reduceScale)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("ConvertToUnit");

			// To be overridden
			throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Parameter.ConvertToUnit - operation not support for parameter: '{0}'", name));
		}

		/// <summary>
		/// Get number and unit text - the textual representation of the current parameter value.
		/// </summary>
		public virtual void		GetNumberAndUnit(out double number, out string unitText)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("GetNumberAndUnit");

			// To be overridden
			throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Parameter.GetNumberAndUnit - operation not support for parameter: '{0}'", name));
		}

		#endregion

		#region Conversion

		/// <summary>
		/// Sets the parameter from a binary storage (without any unit or other textual representation).
		/// </summary>
		[Category("Conversion")]
		[Description("Sets the parameter value using a binary representation of the parameter value - the binary representation must be generated by 'ToBinary()'")]
		public virtual void					FromBinary(byte[] array)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("FromBinary");

			// Reads from the start of the array.
			int		offset = 0;

			FromBinary(array, ref offset);
		}
		/// <summary>
		/// Sets the parameter from a binary storage (without any unit or other textual representation).
		/// </summary>
		[Category("Conversion")]
		[Description("Sets the parameter value using a binary representation of the parameter value - the binary representation must be generated by 'ToBinary()'")]
		public virtual void					FromBinary(byte[] array,  ref int offset)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Parameter.FromBinary");

			// Check for null
			if (array == null)
				throw ErrorUtility.NullArgument("array", "Parameter.FromBinary");

			// Set value
			FromBinaryOverride(array, ref offset);
		}

		#endregion

		#region Validation

		/// <summary>
		/// Gets collection of Constraints.
		/// </summary>
		[Category("Validation")]
		[Description("Contains the constraints used for validation parameter values")]
		public virtual IValidateConstraintCollection	Constraints
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Constraints");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();
				
				try
				{
					// Created on first read, under a reader lock only.
					if (constraints == null)
						constraints = new ValidateConstraintCollection();

					return constraints;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Adds a collection of parameter validations to the ValueDomain.
		/// </summary>
		[Category("Validation")]
		[Description("Adds validations to the parameter")]
		public virtual void		AddValidation(params IParameterValidation[] validations)
		{
			// Empty input returns without events. A veto cancels every validation. Otherwise each
			// validation adds itself, and one ValueDomain change is raised at the end.
			bool			hasWriterLock	= false;
			LockCookie		writerLockCookie	= new LockCookie();

			if (synchronized)
				hasWriterLock = AcquireWriteLock(ref writerLockCookie);

			try
			{
				// Test if no arguments are specified, i.e. abort
				if (validations == null || validations.Length == 0)
					return;

				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("ValueDomain");

				// Make sure the parameter isn't locked
				if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
					throw new InvalidOperationException("Parameter.AddValidation - parameter cannot be changed");

				// Test if event handlers deny the new value
				if (OnBeforeChange(ParameterChange.ValueDomain, null))
					// Cancel the change
					return;

				int				i;
				for (i = 0; i < validations.Length; i++)
					validations[i].CreateAddValidation(this);
			}
			finally
			{
				if (synchronized)
					ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
			}

			OnAfterChange(ParameterChange.ValueDomain);
		}

		/// <summary>
		/// Replaces a collection of parameter validations to the ValueDomain, replacing any existing validations of the same type and for the same argument type.
		/// </summary>
		[Category("Validation")]
		[Description("Replaces validations of the parameter")]
		public virtual void		ReplaceValidation(params IParameterValidation[] validations)
		{
			// Test if no arguments are specified, i.e. abort
			if (validations == null || validations.Length == 0)
				return;

			// Two passes: first every matching old validation is removed, then all are added.
			// Validations of the same kind passed together therefore do not remove each other's
			// new entries.
			bool			hasWriterLock	= false;
			LockCookie		writerLockCookie	= new LockCookie();

			if (synchronized)
				hasWriterLock = AcquireWriteLock(ref writerLockCookie);

			try
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("ValueDomain");

				// Make sure the parameter isn't locked
				if ((this.access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
					throw new InvalidOperationException("Parameter.ReplaceValidation - parameter cannot be changed");

				// Test if event handlers deny the new value
				if (OnBeforeChange(ParameterChange.ValueDomain, null))
					// Cancel the change
					return;

				// First find, and remove, validations
				int					i;
				IParameterValidation	validation;
				for (i = 0; i < validations.Length; i++)
				{
					validation = validations[i];

					// Determine if we should check elements, or validations
					if (validation.IsValueDomainElement)
					{
						// Search list for element with the same validation type
						foreach (IValueDomainElement element in valueDomain.Elements)
						{
							// Test by validation type, and argument type; we want to be able to 'Replace'
							// - a list of specific values        (IValueDomainSteppedList)     - read in '*.COP' as a 'ParameterSteppedListValidation'
							// - a finite number of valid values  (IValueDomainExplicitList)    - read in '*.COP' as a 'ParameterExplicitListValidation'
							// - a range of valid values          (IValueDomainInterval)        - read in '*.COP' as a 'ParameterIntervalValidation'
							bool		matching = false;
							// The validation's class must be generic; GetGenericTypeDefinition
							// throws otherwise.
							Type		validationType = ((object)validation).GetType().GetGenericTypeDefinition();
							// Explicit-list elements match both explicit-list and enum-list
							// validations.
							if (element is IValueDomainSteppedList && validationType == typeof(ParameterSteppedListValidation<>))
								matching = true;
							else if (element is IValueDomainExplicitList &&
								// Allow lists to be matching between '*.COP' and actual usage in code
								(validationType == typeof(ParameterExplicitListValidation<>) ||
								 validationType == typeof(ParameterEnumListValidation<>)))
								matching = true;
							else if (element is IValueDomainInterval && validationType == typeof(ParameterIntervalValidation<>))
								matching = true;

							// If we found a valid match, remove it from the collection
							if (matching)
							{
								valueDomain.Elements.Remove(element);
								// Stop after one removal: the elements are being enumerated, and
								// only one element is replaced per validation.
								break;
							}
						}
					}
					else
					{
						// Remove any existing validations
						validation.RemoveValidation(this);
					}
				}

				// Next, replace them
				for (i = 0; i < validations.Length; i++)
					validations[i].CreateAddValidation(this);
			}
			finally
			{
				if (synchronized)
					ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
			}

			OnAfterChange(ParameterChange.ValueDomain);
		}

		/// <summary>
		/// Use Value Domain and Constraints to check if an arbitrary value is valid as a value
		/// of the parameter.
		/// </summary>
		[Category("Validation")]
		[Description("Checks if a value is a valid value for the current parameter")]
		public virtual bool		Validate(object value)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Validate");

			bool			hasWriterLock = false;

			if (synchronized)
				hasWriterLock = AcquireReadLock();
				
			// The lock is taken and released around the throw; derived classes supply validation.
			try
			{
				// Not supported in Parameter, since it does not know about Value Domain, Undefined etc.
				throw new NotSupportedException(string.Format("{0} - is not supported by the class: {1} used by parameter: '{2}'", "Parameter.Validate(object)", GetType().FullName, Name));
			}
			finally
			{
				if (synchronized)
					ReleaseReadLock(hasWriterLock);
			}
		}

		/// <summary>
		/// Use Value Domain and Constraints to check if an arbitrary value is valid as a value
		/// of the parameter.
		/// </summary>
		[Category("Validation")]
		[Description("Checks if a value is a valid value for the current parameter - returns localized message if validation fails")]
		public virtual bool		Validate(object value, out string message)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Validate");

			bool			hasWriterLock = false;

			if (synchronized)
				hasWriterLock = AcquireReadLock();
				
			try
			{
				// Not supported in Parameter, since it does not know about Value Domain, Undefined etc.
				throw new NotSupportedException(string.Format("{0} - is not supported by the class: {1} used by parameter: '{2}'", "Parameter.Validate(object, out string)", GetType().FullName, Name));
			}
			finally
			{
				if (synchronized)
					ReleaseReadLock(hasWriterLock);
			}
		}

		/// <summary>
		/// Use Value Domain and Constraints to check if an array of values is valid as a collection of valid values
		/// for the parameter.
		/// </summary>
		public virtual bool		Validate(Array value)
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Validate");

			bool			hasWriterLock = false;
			
			if (synchronized)
				hasWriterLock = AcquireReadLock();
				
			// Requires a vector (Rank 1). Each element must pass the domain, then the constraints
			// in OnAssignment mode. The first failure returns false, and an empty array returns
			// true.
			try
			{
				// Arrays are only supported for vectors
				if (Rank != 1)
					throw ErrorUtility.InvalidOperation("{0} - parameter: '{1}' is not a vector, this is required when using 'Array' argument", "Parameter.Validate(Array)", name);

				// Extract used Value type
				int		length = value.Length;
				int		i;

				// If a ValueDomain is defined, use it
				if (valueDomain != null)
				{
					for (i = 0; i < length; i++)
					{
						if (!valueDomain.Validate(value.GetValue(i)))
							return false;
					}
				}

				// If there are constraints, use them too
				if (constraints != null)
				{
					for (i = 0; i < length; i++)
					{
						if (!constraints.Validate(ParameterConstraintMode.Immediate, this, value.GetValue(i)))
							return false;
					}
				}

				return true;
			}
			finally
			{
				if (synchronized)
					ReleaseReadLock(hasWriterLock);
			}
		}
		#endregion

		#endregion

		#endregion
	}
}
