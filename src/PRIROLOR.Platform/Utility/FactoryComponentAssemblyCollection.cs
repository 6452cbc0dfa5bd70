/*
 * Holds the assemblies registered for one category and derives filtered collections from them.
 * Equal keeps entries whose component version matches exactly. LessEqual and Max keep one entry
 * per assembly display name, choosing the highest qualifying version. Each of these returns a new
 * collection bound to the same category and leaves this one unchanged. The two-key indexer finds
 * an entry by component version and display name, and the Create overloads build an entry for this
 * category and add it in one step.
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
internal class FactoryComponentAssemblyCollection : CollectionEvents<IFactoryComponentAssembly>, IFactoryComponentAssemblyCollection, IListReadonly<IFactoryComponentAssembly>, ICollectionReadonly<IFactoryComponentAssembly>, IListReadonly, ICollectionReadonly, IEnumerable<IFactoryComponentAssembly>, IEnumerable
{
	/// <summary>
	/// Set once in the constructor; every derived collection and every created entry shares it.
	/// </summary>
	private IFactoryComponentCategory m_category;
	public virtual IFactoryComponentCategory Category
	{
		get
		{
			return this.m_category;
		}
	}

	public virtual IFactoryComponentAssemblyCollection Equal(Version version)
	{
		FactoryComponentAssemblyCollection factoryComponentAssemblyCollection = new FactoryComponentAssemblyCollection(this.Category);
		using (IEnumerator<IFactoryComponentAssembly> enumerator = this.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				IFactoryComponentAssembly current = enumerator.Current;
				// Version overloads == and !=, so this compares values; for example, 1.2 equals a
				// separate 1.2 instance.
				if (current.Version != version)
				{
					continue;
				}
				factoryComponentAssemblyCollection.Add(current);
			}
		}
		return factoryComponentAssemblyCollection;
	}

	public virtual IFactoryComponentAssemblyCollection LessEqual(Version version)
	{
		Dictionary<string, IFactoryComponentAssembly> dictionary = new Dictionary<string, IFactoryComponentAssembly>();
		using (IEnumerator<IFactoryComponentAssembly> enumerator = this.GetEnumerator())
		{
			IFactoryComponentAssembly other;
			while (enumerator.MoveNext())
			{
				IFactoryComponentAssembly current = enumerator.Current;
				// Entries above the cap are skipped. For example, with a cap of 2.0 and versions
				// 1.0, 1.5 and 3.0 of one assembly, 1.5 is kept.
				if (!(current.Version > version))
				{
					if (dictionary.TryGetValue(current.AssemblyName, out other))
					{
						// The comparison is strict less-than, so among equal versions the first
						// one enumerated is kept.
						if (other.Version < current.Version)
						{
							dictionary[current.AssemblyName] = current;
						}
					}
					else
					{
						dictionary.Add(current.AssemblyName, current);
					}
				}
			}
		}
		FactoryComponentAssemblyCollection factoryComponentAssemblyCollection = new FactoryComponentAssemblyCollection(this.Category);
		foreach (IFactoryComponentAssembly value in dictionary.Values)
		{
			factoryComponentAssemblyCollection.Add(value);
		}
		return factoryComponentAssemblyCollection;
	}

	/// <summary>
	/// Same selection as LessEqual but with no cap: for each display name, the entry with the
	/// highest component version.
	/// </summary>
	public virtual IFactoryComponentAssemblyCollection Max()
	{
		Dictionary<string, IFactoryComponentAssembly> dictionary = new Dictionary<string, IFactoryComponentAssembly>();
		using (IEnumerator<IFactoryComponentAssembly> enumerator = this.GetEnumerator())
		{
			IFactoryComponentAssembly other;
			while (enumerator.MoveNext())
			{
				IFactoryComponentAssembly current = enumerator.Current;
				if (dictionary.TryGetValue(current.AssemblyName, out other))
				{
					if (other.Version < current.Version)
					{
						dictionary[current.AssemblyName] = current;
					}
				}
				else
				{
					dictionary.Add(current.AssemblyName, current);
				}
			}
		}
		FactoryComponentAssemblyCollection factoryComponentAssemblyCollection = new FactoryComponentAssemblyCollection(this.Category);
		foreach (IFactoryComponentAssembly value in dictionary.Values)
		{
			factoryComponentAssemblyCollection.Add(value);
		}
		return factoryComponentAssemblyCollection;
	}

	public virtual IFactoryComponentAssembly? this[Version version, string assemblyName]
	{
		get
		{
			// Null keys return null instead of throwing, so callers treat them like a missing
			// entry.
			if (version == null)
			{
				return null;
			}
			if (assemblyName == null)
			{
				return null;
			}
			using (IEnumerator<IFactoryComponentAssembly> enumerator = this.GetEnumerator())
			{
				IFactoryComponentAssembly current;
				while (true)
				{
					if (enumerator.MoveNext())
					{
						current = enumerator.Current;
						if (current.Version != version)
						{
							continue;
						}
						// Names are compared under the invariant culture, which is case-sensitive.
						// The first entry matching both version and name is returned, or null if
						// none does.
						if (string.Compare(current.AssemblyName, assemblyName, StringComparison.InvariantCulture) == 0)
						{
							break;
						}
						continue;
					}
					return null;
				}
				return current;
			}
		}
	}

	public virtual IFactoryComponentAssembly Create(Version version, Assembly assembly)
	{
		IFactoryComponentAssembly factoryComponentAssembly = new FactoryComponentAssembly(this.Category, version, assembly);
		// Add comes from the base collection and performs no duplicate check here. The Register
		// methods in the category collection look the key up before calling Create.
		this.Add(factoryComponentAssembly);
		return factoryComponentAssembly;
	}

	public virtual IFactoryComponentAssembly Create(Version version, string name, string assemblyName, Version assemblyVersion, string? assemblyFileName)
	{
		FactoryComponentAssembly factoryComponentAssembly = new FactoryComponentAssembly(this.Category, version, name, assemblyName, assemblyVersion, assemblyFileName);
		this.Add(factoryComponentAssembly);
		return factoryComponentAssembly;
	}

	public FactoryComponentAssemblyCollection(IFactoryComponentCategory category)
	{
		if (category == null)
		{
			throw new ArgumentNullException("category", string.Format(CultureInfo.InvariantCulture, "{0} - The category must not be 'null'", new object[] { "FactoryComponentAssemblyCollection constructor" }));
		}
		this.m_category = category;
	}
}
