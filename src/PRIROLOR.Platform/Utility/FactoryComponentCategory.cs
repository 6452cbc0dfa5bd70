/*
 * Holds one named category, the component types and assemblies registered in it, and the versions
 * they use. The constructor binds both child collections to this category, so entries are added
 * through ComponentTypes and ComponentAssemblies rather than here. Description is never null: both
 * the constructor and the setter turn null into an empty string.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility;

[ComVisible(false)]
internal class FactoryComponentCategory : IFactoryComponentCategory
{
	private string m_name;
	private string m_description;
	private FactoryComponentTypeCollection m_componentTypes;
	private FactoryComponentAssemblyCollection m_componentAssemblies;
	public virtual IFactoryComponentAssemblyCollection ComponentAssemblies
	{
		get
		{
			return this.m_componentAssemblies;
		}
	}

	public virtual IFactoryComponentTypeCollection ComponentTypes
	{
		get
		{
			return this.m_componentTypes;
		}
	}

	public virtual string Description
	{
		get
		{
			return this.m_description;
		}
		set
		{
			this.m_description = value ?? string.Empty;
		}
	}

	public virtual string Name
	{
		get
		{
			return this.m_name;
		}
	}

	/// <summary>
	/// Union of versions used by types and assemblies, without duplicates, in ascending order.
	/// Rebuilt on every read.
	/// </summary>
	public virtual IListReadonly<Version> Versions
	{
		get
		{
			List<Version> list = new List<Version>();
			foreach (IFactoryComponentType componentType in this.ComponentTypes)
			{
				// Contains uses Version equality, which compares every component, so 1.0 and 1.0.0
				// are kept as separate entries.
				if (!list.Contains(componentType.Version))
				{
					list.Add(componentType.Version);
				}
			}
			foreach (IFactoryComponentAssembly componentAssembly in this.ComponentAssemblies)
			{
				if (!list.Contains(componentAssembly.Version))
				{
					list.Add(componentAssembly.Version);
				}
			}
			// Version sorts by major, minor, build and then revision, and an unset component is
			// -1, so 1.0 sorts before 1.0.0.
			list.Sort();
			CollectionEvents<Version> collectionEvents = new CollectionEvents<Version>();
			foreach (Version version in list)
			{
				// Each read returns a new collection, so edits to it never reach this category.
				collectionEvents.Add(version);
			}
			return collectionEvents;
		}
	}

	public FactoryComponentCategory(string name, string description)
	{
		// The name must be non-empty because the category collection looks categories up by it.
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The category name must not be 'null' or blank", new object[] { "FactoryComponentCategory constructor" }), "name");
		}
		this.m_name = name;
		this.m_description = description ?? string.Empty;
		// Both child collections hold this category, so entries created through them point back
		// here.
		this.m_componentTypes = new FactoryComponentTypeCollection(this);
		this.m_componentAssemblies = new FactoryComponentAssemblyCollection(this);
	}
}
