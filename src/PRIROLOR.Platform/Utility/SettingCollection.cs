using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.Platform.Utility
{
	/// <seealso cref="ISettingCollection"/>
	[ComVisible(false)]
	[Serializable]
	public class SettingCollection : ParameterCollection, ISettingCollection, ISettingReadonlyCollection
	{
		#region Local Variables
		/// <summary>
		/// Written by GetObjectData and BKXmlSerialize and required by both deserializing
		/// constructors; any other stored value is rejected, so changing it makes data written with
		/// the old value unreadable.
		/// </summary>
		protected const string versionSettingCollection = "1";
		#endregion

		#region .NET Serializable Interface
		/// <summary>
		/// The copy keeps this collection's CollectionType and is filled through Add, so
		/// OnBeforeAdd runs for every setting.
		/// </summary>
		public override object Clone()
		{
			return new SettingCollection(this, CollectionType);
		}

		/// <summary>
		/// Gets the object data to serialize this instance into the serialization stream.
		/// </summary>
		/// <param name="info">The serialization information to which to append the serialized representation of this object.</param>
		/// <param name="context">The streaming context for this serialization operation.</param>
		/// <exception cref="ArgumentNullException">This argument must not be <i>null</i>.</exception>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data goes first and the version entry is added after it.
			base.GetObjectData(info, context);
			info.AddValue("VersionSettingCollection", versionSettingCollection);
		}
		#endregion

		#region IBKXmlSerializable Interface
		/// <summary>
		/// Serializes this instance to the specified <i>xmlTextWriter</i> using BKXmlSerialization.
		/// </summary>
		/// <param name="xmlTextWriter">[in] The XML writer.</param>
		/// <exception cref="ArgumentNullException">The <i>xmlTextWriter</i> parameter must not be the nullptr.</exception>
		/// <exception cref="InvalidOperationException">The addResult result for <i>xmlTextWriter</i> must not have the value
		/// <i>XmlWriteState.Error</i>.</exception>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			base.BKXmlSerialize(xmlTextWriter);
			// The version element must follow the base XML, because the XML constructor reads it
			// right after base(xmlReader) has consumed the base content.
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "VersionSettingCollection", versionSettingCollection);
		}
		#endregion

		#region ILocalizable Interface
		/// <summary>
		/// Localizes the specified lm.
		/// </summary>
		/// <param name="lm">The lm.</param>
		/// <param name="assembly">The assembly.</param>
		/// <param name="contextName">Name of the context.</param>
		/// <param name="componentName">Name of the component.</param>
		/// <returns></returns>
		public override bool Localize(PRIROLOR.Platform.Utility.ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
		{
			return base.Localize(lm, assembly, contextName, componentName);
		}
		#endregion

		#region ISettingReadonlyCollection Interface
		public virtual bool Exist(ISetting setting)
		{
			return base.Exist(setting);
		}
		#endregion

		#region ISettingCollection Interface
		public virtual int Add(ISetting setting)
		{
			return base.Add((IParameter)setting);
		}

		public virtual void Add(ISettingCollection collection)
		{
			base.Add((IParameterCollection)collection);
		}

		public virtual void Remove(ISetting setting)
		{
			base.Remove(setting);
		}

		ISettingEnumerator ISettingCollection.GetEnumerator()
		{
			return new SettingEnumerator(this);
		}

		ISettingEnumerator ISettingReadonlyCollection.GetEnumerator()
		{
			return new SettingEnumerator(this);
		}

		#region Code to protect the external Setting collection
		/// <seealso cref="ISettingCollection"/>
		[ComVisible(false)]
		public class SettingEnumerator : ISettingEnumerator
		{
			/// <summary>
			/// Starts before the first element; reading Current before MoveNext indexes -1.
			/// InnerList is read live, so changes made during enumeration are seen and nothing
			/// detects them.
			/// </summary>
			private int m_Position = -1;
			private SettingCollection m_Collection;
			internal SettingEnumerator(SettingCollection Collection)
			{
				m_Collection = Collection;
			}

			public object Current				{ get { return m_Collection.InnerList[m_Position]; } }
			public bool MoveNext()
			{
				// With 3 entries MoveNext succeeds for positions 0, 1 and 2, then returns false.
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
			public void Reset()					{ m_Position = -1; }
			ISetting ISettingEnumerator.Current	{ get { return (ISetting)m_Collection.InnerList[m_Position]; } }
		}
		#endregion

		public new ISetting this[int index]
		{
			// The cast throws InvalidCastException if the stored parameter is not an ISetting.
			get { return (ISetting)base[index]; }
			set { base[index] = value; }
		}

		public new ISetting this[string name]
		{
			get { return (ISetting)base[name]; }
			set { base[name] = value; }
		}

		public new ISetting this[Guid id]
		{
			get { return (ISetting)base[id]; }
			set { base[id] = value; }
		}
		#endregion

		#region Constructors
		public SettingCollection()
			: base(ParameterCollectionType.Name)
		{
		}

		/// <seealso cref="ParameterCollectionType"/>
		public SettingCollection(ParameterCollectionType collectionType)
			: base(collectionType)
		{
		}

		public SettingCollection(ISettingCollection settings, ParameterCollectionType collectionType)
			: this(collectionType)
		{
			// Count is read once and settings must not be null. Add is virtual, so a derived
			// override receives each setting.
			for (int i = settings.Count, j = 0; j < i; j++)
			{
				Add(settings[j]);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingCollection"/> class.
		/// </summary>
		/// <param name="info">[in] The .NET serialization info.</param>
		/// <param name="context">[in] The .NET serialization context.</param>
		/// <exception cref="ArgumentNullException">The <i>info</i> parameter must not be the nullptr.</exception>
		public SettingCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Runs after base(info, context) has restored the base data.
			if (info.GetString("VersionSettingCollection") != versionSettingCollection)
			{
				throw new SerializationException(String.Format("Cannot .NET de-serialize 'SettingCollection' object - expected version: {0}, serialized data has version: {1}", versionSettingCollection, info.GetString("VersionSettingCollection")));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingCollection"/> class.
		/// </summary>
		/// <param name="xmlReader">[in] The XML reader.</param>
		/// <exception cref="ArgumentNullException">This parameter must not be the nullptr.</exception>
		public SettingCollection(BKXmlTextReader xmlReader)
			: base(xmlReader)
		{
			string			value;

			value = BKXmlSerializationUtil.ReadElementString(xmlReader, "VersionSettingCollection");
			if (value != versionSettingCollection)
			{
				throw new SerializationException(String.Format("Cannot IBKXmlSerializable de-serialize 'SettingCollection' object - expected version: {0}, serialized data has version: {1}", versionSettingCollection, value));
			}
		}
		#endregion

		#region Destructor
		/// <summary>
		/// Finalizes an instance of the <see cref="SettingCollection"/> class.
		/// </summary>
		~SettingCollection()
		{
			Dispose(false);
		}
		#endregion

		#region IDisposable Interface
		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
		}
		#endregion

		protected override bool OnBeforeAdd(IParameter parameter)
		{
			// Parameters that are not ISetting return true without the base check; ISetting ones
			// get the base class decision.
			if (!(parameter is ISetting))
			{
				return true;
			}
			return base.OnBeforeAdd(parameter);
		}
	}
}
