using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Utility {
	#region ILocalizationProviderCollection
	/// <summary>Localization Provider Collection</summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("B628262F-B895-424e-BCD1-9CEEA60405EF")]
	public interface ILocalizationProviderCollection : ICollection {
		/// <summary>Collections change event</summary>
		event EventHandler Changed;
		/// <summary>Add to collection</summary>
		/// <param name="Input">new object to add</param>
		/// <returns>index of new object</returns>
		int Add(ILocalizationProvider Input);
		/// <summary>Remove from collection</summary>
		/// <param name="Input">existing object to remove</param>
		void Remove(ILocalizationProvider Input);
		/// <summary>Get an enumerator</summary>
		ILocalizationProviderEnumerator GetEnumerator();
		/// <summary>Index item</summary>
		/// <param name="index">index to change or retrieve</param>
		/// <returns>object to change or retrieve</returns>
		ILocalizationProvider this[int index] {
			get;
			set;
		}
	}
	#endregion
	#region ILocalizationProviderEnumerator
	/// <summary>Localization Provider Enumerator</summary>
	[Guid("5A0CD7AC-3EB4-424a-87C4-0FD6C0BF2ED1")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ILocalizationProviderEnumerator : IEnumerator {
		/// <summary>
		/// Hides IEnumerator.Current with a typed version.
		/// </summary>
		new ILocalizationProvider Current {
			get;
		}
	}
	#endregion
	#region LocalizationProviderCollection
	/// <summary>Localization Provider Collection</summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("33BCF371-C718-4621-B18F-BF5E9DC8181D")]
	public class LocalizationProviderCollection :
	  CollectionBase,
	  ILocalizationProviderCollection {
		/// <summary>Localization Provider Enumerator</summary>
		/// <remarks>
		///   <para>The localization provider enumerator is designed to iterate
		///   through a LocalizationProviderCollection just as a normal IEnumerator
		///   would.  This means it can be used for recursing through a
		///   LocalizationProviderCollection.</para>
		/// </remarks>
		/// <example>
		///   <para>The following example can be used for enumerating through a
		///   LocalizationProviderCollection named LPC with enumerator E of the proper
		///   type.</para>
		///   <code>
		/// [C#]
		///   for (E = LPC.GetEnumerator(); E.MoveNext();) {
		///    ... access code here ...
		///   }
		///   </code>
		/// </example>
		public class LocalizationProviderEnumerator : ILocalizationProviderEnumerator {
			/// <summary>
			/// Starts before the first item; Current must not be read until MoveNext has returned
			/// true, since index -1 makes the ArrayList indexer throw.
			/// </summary>
			int m_Position = -1;
			LocalizationProviderCollection m_Collection;
			/// <summary>Internal Constructor</summary>
			/// <param name="Collection">Parent Collection</param>
			internal LocalizationProviderEnumerator(LocalizationProviderCollection
			  Collection) {
				m_Collection = Collection;
			}

			#region IEnumerator Members
			/// <summary>Currently enumerated item</summary>
			public object Current {

				get {
					// Reads the live InnerList by position with no change check, so adding or
					// removing items during enumeration shifts or skips items instead of throwing.
					return m_Collection.InnerList[m_Position];
				}
			}
			/// <summary>Moves to next item in list</summary>
			/// <returns>true or false if item exists...</returns>
			public bool MoveNext() {
				// Advances only while another item exists; once the end is reached, m_Position
				// stays on the last index.
				if (m_Position < (m_Collection.InnerList.Count - 1)) {
					m_Position += 1;
					return true;
				}
				return false;
			}
			/// <summary>Resets enumeration back to zero</summary>
			public void Reset() {
				m_Position = -1;
			}
			#endregion
			#region ILocalizationProviderEnumerator Members
			/// <summary>
			/// Explicit implementation gives typed access to the same item as the object Current
			/// above.
			/// </summary>
			ILocalizationProvider ILocalizationProviderEnumerator.Current {
				get {
					return (ILocalizationProvider)m_Collection.InnerList[m_Position];
				}
			}
			#endregion
		}
		#region Events
		/// <summary>Collection changed event</summary>
		public event EventHandler Changed;
		#endregion

		#region Constructors
		/// <summary>Default constructor</summary>
		internal LocalizationProviderCollection() {}

		/// <summary>Create a collection from an array of objects</summary>
		/// <param name="objs">Initial objects to place into collection</param>
		internal LocalizationProviderCollection(ILocalizationProvider[] objs) {
			// Items are copied as given; no Changed event is raised, since no handler can be
			// attached during construction.
			for (int i = 0; i < objs.Length; i++) {
				InnerList.Add(objs[i]);
			}
		}

		/// <summary>Create a collection from an ArrayList of objects</summary>
		/// <param name="objs">Initial objects to place into collection</param>
		internal LocalizationProviderCollection(ArrayList objs) {
			foreach (object o in objs) {
				// A null element also fails this check, so it is rejected along with any
				// non-provider object.
				if (!(o is ILocalizationProvider)) {
					throw new InvalidOperationException("All objects added to " +
					  "LocalizationProviderCollection must implement " +
					  "ILocalizationProvider");
				}
				InnerList.Add((ILocalizationProvider)o);
			}
		}
		#endregion

		#region Methods
		/// <summary>Add to collection</summary>
		/// <param name="obj">new object to add</param>
		/// <returns>index of new object</returns>
		public virtual int Add(ILocalizationProvider obj) {
			if (obj == null) {
				throw new ArgumentNullException("obj", "Object added must not be " +
				  "null");
			}
			// Changed is raised only after the item is in the list, so handlers see the new count
			// and index.
			int i = InnerList.Add(obj);
			// nice to have the event down here.
			OnChanged();
			return i;
		}
		/// <summary>Remove from collection</summary>
		/// <param name="obj">existing object to remove</param>
		public virtual void Remove(ILocalizationProvider obj) {
			// Removing an item that is not in the list changes nothing but still raises Changed.
			InnerList.Remove(obj);
			// nice to have the event down here.
			OnChanged();
		}
		#endregion

		#region Default Implementation Hidden Methods and Properties
		/// <summary>
		/// Reachable only through an ILocalizationProviderCollection reference; the public
		/// GetEnumerator inherited from CollectionBase returns a plain IEnumerator.
		/// </summary>
		ILocalizationProviderEnumerator ILocalizationProviderCollection.
		  GetEnumerator() {
			return new LocalizationProviderEnumerator(this);
		}

		/// <summary>Index item</summary>
		/// <param name="index">index to change or retrieve</param>
		/// <returns>object to change or retrieve</returns>
		public virtual ILocalizationProvider this[int index] {

			get {
				return (ILocalizationProvider)base.InnerList[index];
			}

			set {
				base.InnerList[index] = value;
				// Raised after the assignment; an out-of-range index throws first and raises
				// nothing.
				OnChanged();
			}
		}
		#endregion
		#region Overridables
		/// <summary>Raises the Changed event</summary>
		protected virtual void OnChanged() {
			// Changed is raised only by Add, Remove and the indexer setter; Clear and RemoveAt
			// inherited from CollectionBase do not raise it. The handler is copied to a local so
			// one removed on another thread between the check and the call cannot leave a null
			// delegate to invoke.
			EventHandler eventHandler = Changed;
			if (eventHandler != null) {
				eventHandler(this, EventArgs.Empty);
			}
		}
		#endregion
	}
	#endregion
	#region LocalizedComponent
	/// <summary>
	/// Internal and kept out of COM; outside this assembly it is reached only through
	/// ILocalizedComponent.
	/// </summary>
	[ComVisible(false)]
	internal class LocalizedComponent : ILocalizedComponent {
		private Assembly assembly;
		private ILocalizationManager lm;
		private BKWeakReference component;
		private string contextName;
		private string componentName;
		public virtual Assembly Assembly {

			get {
				if (assembly == null) {
					// A null assembly means the manager's assembly is used, read on every access,
					// so later changes to the manager show through here.
					return lm.Assembly;
				}
				return assembly;
			}
		}
		public virtual ILocalizationManager LocalizationManager {

			get {
				return lm;
			}
		}
		public virtual BKWeakReference Component {

			get {
				return component;
			}
		}
		public virtual string ComponentName {

			get {
				return componentName;
			}
		}
		public virtual string ContextName {

			get {
				if (contextName == null) {
					// Same fallback as Assembly, to the manager's ContextName.
					return lm.ContextName;
				}
				return contextName;
			}
		}
		public LocalizedComponent(ILocalizationManager lm, object component, string componentName) {
			if (lm == null) {
				LocalizationErrorUtility.ThrowNullArgument("lm", "LocalizedComponent constructor");
			}
			if (component == null) {
				LocalizationErrorUtility.ThrowNullArgument("component", "LocalizedComponent constructor");
			}
			if (componentName == null || componentName.Length == 0) {
				LocalizationErrorUtility.ThrowNullBlankString("componentName", "LocalizedComponent constructor");
			}
			if (!(component is ILocalizable)) {
				LocalizationErrorUtility.ThrowArgument("componentName", "{0} - The 'component' must implement ILocalizable", new object[]  {
					"LocalizedComponent constructor"
				});
			}
			this.lm = lm;
			// The BKWeakReference stored here is the key LocalizedComponentCollection indexes by.
			this.component = new BKWeakReference(component);
			this.componentName = componentName;
			this.assembly  = null;
			this.contextName = null;
		}
		/// <summary>
		/// The chained constructor validates first; a null assembly or contextName keeps the
		/// fallback to the manager.
		/// </summary>
		public LocalizedComponent(ILocalizationManager lm, object component, string componentName, Assembly assembly, string contextName) : this(lm, component, componentName) {
			this.assembly = assembly;
			this.contextName = contextName;
		}
	}
	[ComVisible(false)]
	public interface ILocalizedComponent {
		Assembly Assembly {get;}
		ILocalizationManager LocalizationManager {get;}
		BKWeakReference Component {get;}
		string ComponentName {get;}
		string ContextName {get;}
	}
	#endregion
	#region LocalizedComponentCollection
	/// <summary>A collection of LocalizedComponent instances</summary>
	[ComVisible(false)]
	public class LocalizedComponentCollection : CollectionEvents<ILocalizedComponent>, ILocalizedComponentCollection {
		private Dictionary<BKWeakReference, ILocalizedComponent> dictionary = new Dictionary<BKWeakReference, ILocalizedComponent>();
		public virtual ILocalizedComponent this[object obj] {

			get {
				if (obj == null) {
					LocalizationErrorUtility.ThrowNullArgument("obj", "LocalizedComponentCollection.this[object]");
				}
				// A new BKWeakReference is built for every lookup, so finding a registered
				// component depends on it being an equal dictionary key to the one stored at
				// registration for the same object.
				BKWeakReference weakRef = new BKWeakReference(obj);
				if (dictionary.ContainsKey(weakRef)) {
					return dictionary[weakRef];
				}
				// Unregistered objects give null rather than an exception; Unregister relies on
				// this to ignore unknown components.
				return null;
			}
		}
		public virtual ILocalizedComponent Register(ILocalizationManager lm, object component, string componentName) {
			return Register(lm, component, componentName, null, null);
		}
		public virtual ILocalizedComponent Register(ILocalizationManager lm, object component, string componentName, Assembly assembly, string contextName) {
			// lm, component and componentName are checked in the LocalizedComponent constructor,
			// before anything is added.
			ILocalizedComponent LC = new LocalizedComponent(lm, component, componentName, assembly, contextName);
			Add(LC);
			return LC;
		}
		public virtual void Unregister(object component) {
			ILocalizedComponent LC = this[component];
			if (LC == null) {
				return;
			}
			Remove(LC);
		}
		#region Collection<ILocalizedComponent> Overrides
		protected override void ClearItems() {
			// Cleared together with the list, otherwise this[object] would still return components
			// no longer in the collection.
			dictionary.Clear();
			base.ClearItems();
		}
		protected override void InsertItem(int index, ILocalizedComponent item) {
			if (item == null) {
				LocalizationErrorUtility.ThrowNullArgument("item", "LocalizedComponentCollection.InsertItem");
			}
			// The component's BKWeakReference is the dictionary key, so each object can be
			// registered only once; a second registration throws before anything is inserted.
			BKWeakReference key = item.Component;
			if (dictionary.ContainsKey(key)) {
				LocalizationErrorUtility.ThrowArgument("item", "{0} - The Localized Component information already exists for Localized Component: '{1}'", new object[]  {
					"LocalizedComponentCollection.InsertItem",
					((object)key).GetType().FullName
				});
			}
			// The dictionary is filled before the base insert so both stay in step; lookups by
			// object go through the dictionary, not through the list.
			dictionary[key] = item;
			base.InsertItem(index, item);
		}
		protected override void RemoveItem(int index) {
			ILocalizedComponent LC = base[index];
			if (LC == null) {
				return;
			}
			// The dictionary entry goes with the list entry, so a removed component is no longer
			// found by this[object] or Unregister.
			dictionary.Remove(LC.Component);
			base.RemoveItem(index);
		}
		protected override void SetItem(int index, ILocalizedComponent localizedComponent) {
			ILocalizedComponent LC = base[index];
			// Setting the same instance again is a no-op.
			if (LC != localizedComponent) {
				RemoveItem(index);
				InsertItem(index, localizedComponent);
			}
		}
		#endregion
	}
	[ComVisible(false)]
	public interface ILocalizedComponentCollection : ICollectionEvents<ILocalizedComponent> {
		ILocalizedComponent this[object obj] {get;}
		ILocalizedComponent Register(ILocalizationManager lm, object component, string componentName);
		ILocalizedComponent Register(ILocalizationManager lm, object component, string componentName, Assembly assembly, string contextName);
		void Unregister(object component);
	}
	#endregion
	#region LocalizedEventHandler
	public delegate void LocalizedEventHandler(object sender, LocalizedEventArgs e);
	#endregion
	#region INotifyLocalized
	/// <summary>
	/// The Guid fixes the COM interface identity; changing it breaks COM clients built against it.
	/// </summary>
	[Guid("B1671074-A034-45fa-B9D3-B2FE0693DB61")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface INotifyLocalized {
		event LocalizedEventHandler Localized;
	}
	#endregion
	#region IIdentification
	/// <summary>Localized component identification interface</summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("35590C9A-F2E4-4633-BACA-ECF25F5B3A55")]
	public interface ILocalizeIdentification {
		string ComponentName {get;}
		string SimpleComponentName {get;}
	}
	#endregion
		#region ILocalizationWriter
	/// <summary>Localization Writer interface</summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("F58E8791-EFAD-4c3b-9595-946A2CB65BE0")]
	public interface ILocalizationWriter {
		/// <summary>
		/// Save a resource when one is missing
		/// </summary>
		/// <param name="lm">Localization Manager</param>
		/// <param name="assembly">Relevant Assembly</param>
		/// <param name="contextName">Relevant class name</param>
		/// <param name="componentName">resource name</param>
		/// <param name="uiLanguage">Relevant language</param>
		/// <param name="value">Current value</param>
		/// <returns>Whether the resource could be saved</returns>
		bool Save(ILocalizationManager lm, Assembly assembly, string contextName, string componentName, string uiLanguage, object value);
	}
	#endregion
	#region LocalizationUILanguageChangingEventHandler
	/// <summary>Delegate for event when UI language is changing</summary>
	public delegate void LocalizationUILanguageChangingEventHandler(object sender, LocalizationUILanguageChangingEventArgs e);
	#endregion
	#region ILocalizationProvider
	/// <summary>Localization Provider</summary>
	[Guid("774952F3-F284-4c1b-A4EC-CC9C0181CE5E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ILocalizationProvider {
		/// <summary>Programmatic Name of Provider</summary>
		string Name {get; set;}
		/// <summary>Description of Provider</summary>
		string Description {get; set;}
		/// <summary>Clears the provider</summary>
		void Clear();
		/// <summary>Localization Manager object the provider works for</summary>
		ILocalizationManager LocalizationManager {get; set;}
		/// <summary>Identifies the localized resources associated with provider</summary>
		string ResourceIdentification {get; set;}
		/// <summary>The default UI language the resources are being accessed in</summary>
		string UILanguage {get; set;}
		/// <summary>Supported UI languages</summary>
		ILocalizableLanguageInfoCollection SupportedUILanguages {get;}
		/// <summary>Whether resources should automatically save themselves</summary>
		bool AutoSaveUnknown {get; set;}
		bool Caching {get; set;}
		/// <summary>Invoked when the UILanguage property is changing</summary>
		event LocalizationUILanguageChangingEventHandler UILanguageChanging;
		/// <summary>Invoked when the UILanguage property is changed</summary>
		event EventHandler UILanguageChanged;
		// By Assembly
		bool GetString(Assembly assembly, string contextName, string resourceName, out string localizedResource);
		bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageName, out string localizedResource);
		bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource);
		bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource);
		bool GetFont(Assembly assembly, string contextName, string resourceName, out Font font);
		bool GetFont(Assembly assembly, string contextName, string resourceName, string uiLanguageName, out Font font);
	}
	#endregion
	#region LocalizationContext
	[ComVisible(false)]
	public interface ILocalizationContext {
		string ComponentName {get;}
		ILocalizationManager LocalizationManager {get;}
		Font GetFont(string name);
		string GetString(string name);
		bool Localize(object obj, string name);
	}
	#endregion
	#region ILocalizationFactory
	/// <summary>Localization Factory interface</summary>
	[ComVisible(false)]
	public interface ILocalizationFactory : INotifyPropertyChanged {
		bool NoGuidInResourceNames {get; set;}
		ILocalizationManagerCollection LocalizationManagers {get;}
		ILocalizedComponentCollection LocalizedComponents {get;}
	}
	#endregion
}
