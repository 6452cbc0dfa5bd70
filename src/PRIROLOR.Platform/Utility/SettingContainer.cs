using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{
	/// <seealso cref="ISettingCollection"/>
	[ComVisible(false)]
	internal class SettingContainer : ParameterVectorSetting, ISettingContainer
	{
		#region Private classes
		/// <seealso cref="IEnumerator"/>
		[ComVisible(false)]
		public class SettingEnumerator : ISettingEnumerator
		{
			/// <summary>
			/// Starts before the first element. Elements are read through the
			/// IParameterVectorSetting indexer on each access, so additions or removals during
			/// enumeration are seen directly.
			/// </summary>
			private int				position = -1;
			private SettingContainer	collection;

			internal SettingEnumerator(SettingContainer collection)
			{
				this.collection = collection;
			}
			public object Current					{ get { return ((IParameterVectorSetting)this.collection)[this.position]; } }
			public bool MoveNext()
			{
				if (this.position < this.collection.Count - 1)
				{
					this.position++;
					return true;
				}
				else
				{
					return false;
				}
			}
			public void Reset()						{ this.position = -1; }
			ISetting ISettingEnumerator.Current	{ get { return ((IParameterVectorSetting)this.collection)[this.position]; } }
		}
		#endregion

		#region Local variables
		private string[]					names;
		private string[]					savedNames;
		#endregion

		#region IParameterVectorSetting Interface overrides
		/// <summary>
		/// Gets the number of arrayElements contained in the Vector
		/// </summary>
		public virtual int Count
		{
			get
			{
				// A container with no value array counts as empty.
				if (this.val == null)
				{
					return 0;
				}
				return this.val.Length;
			}
		}

		/// <summary>
		/// Gets a value indicating whether access to the <see cref="T:System.Collections.ICollection"></see> is 
		/// synchronized (thread-safe).
		/// </summary>
		/// <returns><b>false</b>; access to this instance is not synchronized (thread safe).</returns>
		public virtual bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"></see>.
		/// </summary>
		/// <returns>An object that can be used to synchronize access to the
		/// instance.</returns>
		public virtual object SyncRoot
		{
			get
			{
				// SyncRoot is null, so it cannot be passed to lock; when synchronized, SetIsDirty
				// uses the class's own write lock instead.
				return null;
			}
		}

		/// <summary>
		/// Copies the Vector elements to an existing one-dimensional Vector, starting at the specified Vector index.
		/// </summary>
		/// <param name="array">The one-dimensional Vector that is the destination of the elements copied from 
		/// Vector. The Vector must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in <i>array</i> at which copying begins.</param>
		public virtual void CopyTo(Array array, int index)
		{
			// Nothing is copied when there is no value array; otherwise array needs room for Count
			// elements from index, or Array.Copy throws.
			if (this.val != null)
			{
				Array.Copy(this.val, 0, array, index, this.val.Length);
			}
		}

		/// <summary>
		/// Returns an enumerator that can iterate through the contained Array object properties
		/// </summary>
		/// <returns>An <see cref="SettingEnumerator"/> object encapsulating this instance.</returns>
		public virtual IEnumerator GetEnumerator()
		{
			return new SettingEnumerator(this);
		}

		// ISettingContainer cast is used when the reference to the container should not have access to the properties and methods of Add()
		/// <summary>
		/// Returns an enumerator that can iterate through the contained Array object properties
		/// </summary>
		/// <returns>An <see cref="ISettingEnumerator"/> object encapsulating this instance.</returns>
		ISettingEnumerator ISettingContainer.GetEnumerator()
		{
			return new SettingEnumerator(this);
		}

		/// <summary>
		/// Gets an Array of settings names
		/// </summary>
		/// <returns>A <b>string[]</b> containing the names of the properties of this object</returns>
		string[] ISettingContainer.Names
		{
			get
			{
				// Built lazily from each setting's Name and cached until AddSetting or RemoveSetting clears it; a
				// copy is returned so callers cannot alter the cache.
				if (this.names == null)
				{
					if (this.val == null)
					{
						this.names = new string[0];
					}
					else
					{
						int count		= this.val.Length;
						this.names		= new string[count];
						for (int j = 0; j < count; j++)
						{
							this.names[j] = this.val[j].Name;
						}
					}
				}
				return (string[])this.names.Clone();
			}
		}
		string[] ISettingContainer.SavedNames
		{
			get
			{
				// Dynamically load settings container if setting and the SavedNames is requested
				if (IsSetting && !settingIsLoaded)
				{
					((ISetting)this).Load();
				}
				// null means no saved names were set, or Unload cleared them, which differs from
				// an empty array.
				if (this.savedNames == null)
				{
					return null;
				}
				return (string[])this.savedNames.Clone();
			}
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <returns>The Setting object at the designated index location</returns>
		/// <param name="name">The index in the array object</param>
		public ISetting this[string name]
		{
			get
			{
				if (this.val == null)
				{
					return null;
				}
				int count = this.val.Length;
				for (int j = 0; j < count; j++)
				{
					ISetting setting = this.val[j];
					// Matches SimpleName, not the Name used by Names, case-sensitively with the
					// invariant culture; the first match wins and no match gives null.
					if (String.Compare(setting.SimpleName, name, false, CultureInfo.InvariantCulture) == 0)
					{
						return setting;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Returns a container in a Vector that contains the given <b>object</b> as the <b>Content</b> field<br/>
		/// </summary>
		/// <returns>The <see cref="ISettingContainer"/> that contains the <i>obj</i> parameter.</returns>
		/// <param name="obj">The <b>object</b> to test for being in the <b>Content</b> field</param>
		/// <exception cref="ArgumentNullException">
		/// <i>obj</i> -  The <i>obj</i> argument must not be <b>null</b>
		/// </exception>
		public virtual ISettingContainer this[object obj]
		{
			get
			{
				if (obj == null)
				{
					throw new ArgumentNullException("obj", "SettingContainer[object] - the 'obj' argument must not be 'null'");
				}
				return ((ISettingsService)settingsService)[obj];
			}
		}
		#endregion

		#region Shared methods
		/// <summary>
		/// Adds a <see cref="ISetting"/> to the ArrayObject
		/// </summary>
		/// <param name="setting">The <i>Setting</i> object to be added</param>
		/// <exception cref="ArgumentNullException"><i>setting</i> - The <i>setting</i> object must not be <b>null</b></exception>
		protected internal void AddSetting(ISetting setting)
		{
			if (setting == null)
			{
				throw new ArgumentNullException("setting", "SettingContainer.AddSetting - the 'setting' argument must not be 'null'");
			}
			// Requires an existing value array. The setting goes at the end of a new array one
			// longer: 3 items give 4, with the new one at index 3. Duplicates are not checked.
			int count = this.val.Length;
			ISetting[] items = new ISetting[count + 1];
			Array.Copy(this.val, 0, items, 0, count);
			items[count] = setting;
			// The cached names must be rebuilt to include the new entry.
			this.names = null;
			InternalSetValue(items);
		}

		/// <summary>
		/// Checks run in this order: null names, disposed, not a setting. A copy is stored so later
		/// changes to the caller's array have no effect.
		/// </summary>
		protected internal virtual void InternalSetSavedNames(string[] names)
		{
			if (names == null)
			{
				throw new ArgumentNullException("names", "ParameterVectorSetting.InternalSetSavedNames - the 'names' argument must not be 'null'");
			}
			if (disposed)
			{
				ObjectDisposed("InternalSetSavedNames");
			}
			if (settingType == SettingType.None)
			{
				NotSetting("InternalSetSavedNames");
			}
			this.savedNames = (string[])names.Clone();
		}

		/// <summary>
		/// Removes a <see cref="ISetting"/> from the Vector
		/// </summary>
		/// <param name="setting">The <i>Setting</i> object to be removed</param>
		/// <exception cref="ArgumentNullException"><i>setting</i> - The <i>setting</i> object must not be <b>null</b></exception>
		protected internal void RemoveSetting(ISetting setting)
		{
			if (setting == null)
			{
				throw new ArgumentNullException("setting", "SettingContainer.RemoveSetting - the 'setting' argument must not be 'null'");
			}
			// Matching is by reference and only the first occurrence is removed; a setting that is
			// not present leaves the container unchanged.
			int count = this.val.Length;
			int removeIndex = -1;
			for (int j = 0; j < count; j++)
			{
				if (setting == this.val[j])
				{
					removeIndex = j;
					break;
				}
			}
			if (removeIndex < 0)
			{
				return;
			}
			int newCount = this.val.Length;
			ISetting[] items = new ISetting[newCount - 1];
			// Example: removing index 1 of 4 copies item 0, then items 2 and 3 into positions 1
			// and 2 of a 3-item array.
			Array.Copy(this.val, 0, items, 0, removeIndex);
			Array.Copy(this.val, removeIndex + 1, items, removeIndex, newCount - removeIndex - 1);
			// The cached names must be rebuilt without the removed entry.
			this.names = null;
			InternalSetValue(items);
		}

		/// <summary>
		/// Sets the ParameterVectorSetting IsDirty status.
		/// </summary>
		/// <value>A <see cref="bool"/> containing the IsDirty status.</value>
		protected override void SetIsDirty(bool value)
		{
			if (disposed)
			{
				ObjectDisposed("SetIsDirty");
			}
			if (settingType == SettingType.None)
			{
				NotSetting("SetIsDirty");
			}
			// The write lock is taken only when synchronized and released in finally, so every
			// early return below releases it.
			bool writeLockHeld = false;
			LockCookie lockCookie = new LockCookie();
			if (synchronized)
			{
				writeLockHeld = AcquireWriteLock(ref lockCookie);
			}
			bool changed = false;
			bool isContained = false;
			try
			{
				// The constructor sets AlwaysUpdate, so for containers this shortcut is skipped
				// and the state is always re-evaluated.
				if (!alwaysUpdate && settingIsDirty == value)
				{
					return;
				}
				// OnBeforeChange may re-entrantly modify value field.
				if (OnBeforeChange(ParameterSettingChange.IsDirty, value))
				{
					return; // cancelled
				}
				// A request to clear is overruled while any child is still dirty: asking for false
				// with one dirty child leaves the container dirty.
				changed = value;
				// If (false == value), we confirm that others are false since we were not already aware of that.
				if (!changed)
				{
					// Verify the other settings - this should not get called very often
					foreach (ISetting setting in this)
					{
						if (setting.IsDirty)
						{
							changed = true;
							break;
						}
					}
				}
				// OnBeforeChange may have re-entrantly changed it
				if (settingIsDirty == changed)
				{
					return;
				}
				settingIsDirty = changed;
				// Read under the lock so the propagation below uses the parent present at the
				// moment of the change.
				isContained = (settingContainer != null);
			}
			finally
			{
				if (synchronized)
				{
					ReleaseWriteLock(writeLockHeld, ref lockCookie);
				}
			}
			// OnAfterChange and propagation run after the lock is released. A contained container
			// passes the new state to its parent's IsDirty, and a top-level one reports it to
			// settingsService.
			OnAfterChange(ParameterSettingChange.IsDirty);
			if (isContained)
			{
				settingContainer.IsDirty = changed;
			}
			else
			{
				settingsService.InternalSetDirty(changed);
			}
		}

		protected override void Unload()
		{
			// Saved names belong to the loaded state and are cleared with it, before base.Unload
			// runs.
			this.savedNames = null;
			base.Unload();
		}
		#endregion

		#region Local static methods
		/// <summary>
		/// Creates the default <see cref="ValueDomain"/>.
		/// </summary>
		/// <returns>A default <see cref="ValueDomain"/>, and associated <see cref="ValueFormat"/>.</returns>
		private static IValueDomain CreateValueDomain()
		{
			// Array data type with one standard format and output format "G".
			IValueDomain valueDomain = new ValueDomain(ParameterDataType.Array);
			IValueFormat valueFormat = new ValueFormatStandard(valueDomain, "Standard Format");
			valueDomain.ValueFormats.Add(valueFormat);
			valueDomain.FormatOutput = "G";
			return valueDomain;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new <see cref="SettingContainer"/>, with the given <i>name</i> and <i>parentContainer</i>
		/// </summary>
		/// <param name="name">The name of the <see cref="ISettingContainer"/>, <b>null</b> is accepted</param>
		/// <param name="parentContainer">The container holding this container.</param>
		internal SettingContainer(string name, ISettingContainer parentContainer)
			: base(name, CreateValueDomain())
		{
			// A null parentContainer makes this a top-level container whose dirty state goes to
			// settingsService.
			settingContainer = parentContainer;
			AlwaysUpdate = true;
		}
		#endregion
	}
}
