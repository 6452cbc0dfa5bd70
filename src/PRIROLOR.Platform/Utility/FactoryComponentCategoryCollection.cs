/*
 * Holds the registered component categories and keeps them in step with the XML registration store
 * exposed by FactoryPlatform. Register finds or creates, in order, the category by name, then the
 * assembly entry by version and assembly display name, then (for types) the type entry by version
 * and type full name. It adds an XML fragment for each new piece. The full registration set is
 * written once at the end, and only if something changed, so repeating an identical registration
 * triggers no write. Unregister removes a category, an assembly entry or a type entry and writes
 * the registrations after each removal; nothing is written when the target is absent.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility;

[ComVisible(false)]
internal class FactoryComponentCategoryCollection : CollectionEvents<IFactoryComponentCategory>, IFactoryComponentCategoryCollection, IListReadonly<IFactoryComponentCategory>, ICollectionReadonly<IFactoryComponentCategory>, IListReadonly, ICollectionReadonly, IEnumerable<IFactoryComponentCategory>, IEnumerable
{
	public virtual IFactoryComponentCategory this[string name]
	{
		get
		{
			// Null yields null rather than an exception; Register relies on a null result to mean
			// the category must be created.
			if (name == null)
			{
				return null;
			}
			using (IEnumerator<IFactoryComponentCategory> enumerator = this.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IFactoryComponentCategory current = enumerator.Current;
					// Invariant-culture, case-sensitive match; the first category with that name
					// wins.
					if (string.Compare(name, current.Name, StringComparison.InvariantCulture) == 0)
					{
						return current;
					}
				}
			}
			return null;
		}
	}

	public virtual IFactoryComponentAssembly Register(string name, Version version, Assembly assembly)
	{
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The name must not be 'null' or blank", new object[] { "FactoryComponentCategoryCollection.Register" }), "name");
		}
		if (version == null)
		{
			throw new ArgumentNullException("version", string.Format(CultureInfo.InvariantCulture, "{0} - The version must not be 'null'", new object[] { "FactoryComponentCategoryCollection.Register" }));
		}
		if (assembly == null)
		{
			throw new ArgumentNullException("assembly", string.Format(CultureInfo.InvariantCulture, "{0} - The type must not be 'null'", new object[] { "FactoryComponentCategoryCollection.Register" }));
		}
		// Set by any in-memory or XML addition, so the registration file is written at most once
		// per call.
		bool registrationChanged = false;
		IFactoryComponentCategory factoryComponentCategory = this[name];
		if (factoryComponentCategory == null)
		{
			// A missing category is created on demand, so registering under a new name never fails
			// for lack of a category.
			factoryComponentCategory = new FactoryComponentCategory(name, string.Empty);
			this.Add(factoryComponentCategory);
			FactoryPlatform.RegistrationXml.AddCategoryXml(factoryComponentCategory);
			registrationChanged = true;
		}
		// The cast assumes the category's assembly collection is this concrete type; any other
		// implementation throws InvalidCastException here.
		FactoryComponentAssemblyCollection factoryComponentAssemblyCollection = (FactoryComponentAssemblyCollection)factoryComponentCategory.ComponentAssemblies;
		// The key is the component version plus the assembly display name, so one assembly
		// registered under two component versions produces two entries.
		IFactoryComponentAssembly factoryComponentAssembly = factoryComponentAssemblyCollection[version, assembly.FullName];
		if (factoryComponentAssembly == null)
		{
			factoryComponentAssembly = factoryComponentAssemblyCollection.Create(version, assembly);
			FactoryPlatform.RegistrationXml.AddAssemblyXml(factoryComponentAssembly);
			registrationChanged = true;
		}
		// For example, calling Register twice with the same arguments writes on the first call if
		// it created anything, and skips the write on the second.
		if (registrationChanged)
		{
			FactoryPlatform.RegistrationXml.WriteComponentRegistrations(FactoryPlatform.ComponentCategories);
		}
		return factoryComponentAssembly;
	}

	public virtual IFactoryComponentType Register(string name, Version version, Type type)
	{
		return this.Register(name, version, type, null);
	}

	/// <summary>
	/// When info is given, it is converted to a persistence name and text before anything is added.
	/// An unsupported info object therefore throws without leaving a partial registration behind.
	/// </summary>
	public virtual IFactoryComponentType Register(string name, Version version, Type type, object? info)
	{
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The name must not be 'null' or blank", new object[] { "FactoryComponentCategoryCollection.Register" }), "name");
		}
		if (version == null)
		{
			throw new ArgumentNullException("version", string.Format(CultureInfo.InvariantCulture, "{0} - The version must not be 'null'", new object[] { "FactoryComponentCategoryCollection.Register" }));
		}
		if (type == null)
		{
			throw new ArgumentNullException("type", string.Format(CultureInfo.InvariantCulture, "{0} - The type must not be 'null'", new object[] { "FactoryComponentCategoryCollection.Register" }));
		}
		string? persistName = null;
		string? persistText = null;
		if (info != null)
		{
			// FactoryPlatform chooses the persistence support for this info object; null means no
			// registered support can handle it.
			IFactoryComponentPersistSupport? persistenceSupportToUse = FactoryPlatform.GetPersistenceSupportToUse(info);
			if (persistenceSupportToUse == null)
			{
				throw ErrorUtility.Argument("info", "{0} - No 'IFactoryComponentPersistSupport' has been registered that can support the supplied 'info' object", "FactoryComponentCategoryCollection.Register");
			}
			persistName = persistenceSupportToUse.Name;
			persistText = persistenceSupportToUse.SaveToText(info);
		}
		bool registrationChanged = false;
		IFactoryComponentCategory factoryComponentCategory = this[name];
		if (factoryComponentCategory == null)
		{
			factoryComponentCategory = new FactoryComponentCategory(name, string.Empty);
			this.Add(factoryComponentCategory);
			FactoryPlatform.RegistrationXml.AddCategoryXml(factoryComponentCategory);
			registrationChanged = true;
		}
		FactoryComponentAssemblyCollection factoryComponentAssemblyCollection = (FactoryComponentAssemblyCollection)factoryComponentCategory.ComponentAssemblies;
		// The type's own assembly is found or registered first, so the type entry created below
		// can refer to it.
		IFactoryComponentAssembly factoryComponentAssembly = factoryComponentAssemblyCollection[version, type.Assembly.FullName];
		if (factoryComponentAssembly == null)
		{
			factoryComponentAssembly = factoryComponentAssemblyCollection.Create(version, type.Assembly);
			FactoryPlatform.RegistrationXml.AddAssemblyXml(factoryComponentAssembly);
			registrationChanged = true;
		}
		FactoryComponentTypeCollection factoryComponentTypeCollection = (FactoryComponentTypeCollection)factoryComponentCategory.ComponentTypes;
		// Looked up by version and type full name across the whole category, not within the
		// assembly entry.
		IFactoryComponentType factoryComponentType = factoryComponentTypeCollection[version, type.FullName];
		if (factoryComponentType == null)
		{
			factoryComponentType = factoryComponentTypeCollection.Create(factoryComponentAssembly, version, type, persistName, persistText);
			FactoryPlatform.RegistrationXml.AddTypeXml(factoryComponentType);
			registrationChanged = true;
		}
		else
		{
			FactoryComponentType factoryComponentType2 = (FactoryComponentType)factoryComponentType;
			// Re-registering an existing type with different persistence data overwrites it and
			// re-adds its XML. This includes adding info where there was none, or dropping it.
			// Identical data leaves the flag unchanged.
			if (factoryComponentType2.PersistName != persistName || factoryComponentType2.PersistText != persistText)
			{
				factoryComponentType2.PersistName = persistName;
				factoryComponentType2.PersistText = persistText;
				FactoryPlatform.RegistrationXml.AddTypeXml(factoryComponentType);
				registrationChanged = true;
			}
		}
		if (registrationChanged)
		{
			FactoryPlatform.RegistrationXml.WriteComponentRegistrations(FactoryPlatform.ComponentCategories);
		}
		return factoryComponentType;
	}

	/// <summary>
	/// The generic forms pass typeof(T) and behave exactly like the Type overloads.
	/// </summary>
	public virtual IFactoryComponentType Register<T>(string name, Version version)
	{
		return this.Register(name, version, typeof(T));
	}

	public virtual IFactoryComponentType Register<T>(string name, Version version, object? info)
	{
		return this.Register(name, version, typeof(T), info);
	}

	/// <summary>
	/// Removes the whole category along with whatever it holds; an unknown name returns silently
	/// without writing.
	/// </summary>
	public virtual void Unregister(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The name must not be 'null' or blank", new object[] { "FactoryComponentCategoryCollection.Unregister" }), "name");
		}
		IFactoryComponentCategory factoryComponentCategory = this[name];
		if (factoryComponentCategory == null)
		{
			return;
		}
		this.Remove(factoryComponentCategory);
		FactoryPlatform.RegistrationXml.RemoveCategoryXml(factoryComponentCategory);
		FactoryPlatform.RegistrationXml.WriteComponentRegistrations(FactoryPlatform.ComponentCategories);
	}

	public virtual void Unregister(string name, Version version, Assembly assembly)
	{
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The name must not be 'null' or blank", new object[] { "FactoryComponentCategoryCollection.Unregister" }), "name");
		}
		if (version == null)
		{
			throw new ArgumentNullException("version", string.Format(CultureInfo.InvariantCulture, "{0} - The version must not be 'null'", new object[] { "FactoryComponentCategoryCollection.Unregister" }));
		}
		if (assembly == null)
		{
			throw new ArgumentNullException("assembly", string.Format(CultureInfo.InvariantCulture, "{0} - The type must not be 'null'", new object[] { "FactoryComponentCategoryCollection.Unregister" }));
		}
		IFactoryComponentCategory factoryComponentCategory = this[name];
		if (factoryComponentCategory == null)
		{
			return;
		}
		// Only the assembly entry is removed; this method does not touch the category's
		// ComponentTypes.
		FactoryComponentAssemblyCollection item = (FactoryComponentAssemblyCollection)factoryComponentCategory.ComponentAssemblies;
		IFactoryComponentAssembly factoryComponentAssembly = item[version, assembly.FullName];
		if (factoryComponentAssembly == null)
		{
			return;
		}
		item.Remove(factoryComponentAssembly);
		FactoryPlatform.RegistrationXml.RemoveAssemblyXml(factoryComponentAssembly);
		FactoryPlatform.RegistrationXml.WriteComponentRegistrations(FactoryPlatform.ComponentCategories);
	}

	public virtual void Unregister(string name, Version version, Type type)
	{
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The name must not be 'null' or blank", new object[] { "FactoryComponentCategoryCollection.Unregister" }), "name");
		}
		if (version == null)
		{
			throw new ArgumentNullException("version", string.Format(CultureInfo.InvariantCulture, "{0} - The version must not be 'null'", new object[] { "FactoryComponentCategoryCollection.Unregister" }));
		}
		if (type == null)
		{
			throw new ArgumentNullException("type", string.Format(CultureInfo.InvariantCulture, "{0} - The type must not be 'null'", new object[] { "FactoryComponentCategoryCollection.Unregister" }));
		}
		IFactoryComponentCategory factoryComponentCategory = this[name];
		if (factoryComponentCategory == null)
		{
			return;
		}
		FactoryComponentAssemblyCollection factoryComponentAssemblyCollection = (FactoryComponentAssemblyCollection)factoryComponentCategory.ComponentAssemblies;
		// The type's assembly entry must still be registered under this version. If it is not, the
		// method returns without looking for the type.
		IFactoryComponentAssembly factoryComponentAssembly = factoryComponentAssemblyCollection[version, type.Assembly.FullName];
		if (factoryComponentAssembly == null)
		{
			return;
		}
		FactoryComponentTypeCollection factoryComponentTypeCollection = (FactoryComponentTypeCollection)factoryComponentCategory.ComponentTypes;
		IFactoryComponentType factoryComponentType = factoryComponentTypeCollection[version, type.FullName];
		if (factoryComponentType == null)
		{
			return;
		}
		factoryComponentTypeCollection.Remove(factoryComponentType);
		FactoryPlatform.RegistrationXml.RemoveTypeXml(factoryComponentType);
		FactoryPlatform.RegistrationXml.WriteComponentRegistrations(FactoryPlatform.ComponentCategories);
	}

	public virtual void Unregister<T>(string name, Version version)
	{
		this.Unregister(name, version, typeof(T));
	}

	/// <summary>
	/// Unlike Register, this adds the category in memory only. It does not check for an existing
	/// category of that name, touch the XML store or write the registrations.
	/// </summary>
	public virtual IFactoryComponentCategory Create(string name)
	{
		IFactoryComponentCategory factoryComponentCategory = new FactoryComponentCategory(name, string.Empty);
		this.Add(factoryComponentCategory);
		return factoryComponentCategory;
	}
}
