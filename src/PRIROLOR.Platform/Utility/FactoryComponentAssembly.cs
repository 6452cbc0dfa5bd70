/*
 * Describes one assembly registered under a component category at a given component version. It is
 * built either from an already-loaded Assembly or from stored names and a path, in which case the
 * Assembly is loaded by name on first use. Both constructors reject a null category or version.
 * The category, names and versions are fixed at construction; only the Assembly reference can be
 * replaced later, through its internal setter.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility;

[ComVisible(false)]
internal class FactoryComponentAssembly : IFactoryComponentAssembly
{
	private IFactoryComponentCategory m_category;
	private string? m_assemblyFileName;
	private string m_assemblyName;
	private Version? m_assemblyVersion;
	/// <summary>
	/// Null after the name-based constructor until the Assembly getter loads it; the Assembly-based
	/// constructor sets it at once.
	/// </summary>
	private Assembly? m_assembly;
	private string m_name;
	private Version m_version;
	public virtual IFactoryComponentCategory Category
	{
		get
		{
			return this.m_category;
		}
	}

	public virtual string? AssemblyFileName
	{
		get
		{
			return this.m_assemblyFileName;
		}
	}

	public virtual string AssemblyName
	{
		get
		{
			return this.m_assemblyName;
		}
	}

	public virtual Version? AssemblyVersion
	{
		get
		{
			return this.m_assemblyVersion;
		}
	}

	public virtual Assembly Assembly
	{
		get
		{
			// Double-checked lock. The outer read avoids locking once the assembly is loaded, and
			// the inner read stops two threads that both saw null from each calling Assembly.Load.
			// Loading uses the full display name in m_assemblyName, so a load failure shows up on
			// first access, not at construction.
			if (this.m_assembly == null)
			{
				lock (this.m_lock)
				{
					if (this.m_assembly == null)
					{
						this.m_assembly = Assembly.Load(this.m_assemblyName);
					}
				}
			}
			return this.m_assembly;
		}
		internal set
		{
			// Compares references only, so assigning the same instance does nothing.
			if ((object?)this.m_assembly == (object)value)
			{
				return;
			}
			this.m_assembly = value;
		}
	}

	public virtual string Name
	{
		get
		{
			return this.m_name;
		}
	}

	public virtual Version Version
	{
		get
		{
			return this.m_version;
		}
	}

	/// <summary>
	/// Field initializers run before either constructor body, so the lock exists even though it is
	/// declared after the properties that use it.
	/// </summary>
	private object m_lock = new object();

	public FactoryComponentAssembly(IFactoryComponentCategory category, Version version, Assembly assembly)
	{
		if (category == null)
		{
			throw new ArgumentNullException("category ", string.Format(CultureInfo.InvariantCulture, "{0} - The category must not be 'null'", new object[] { "FactoryComponentAssembly constructor" }));
		}
		if (version == null)
		{
			throw new ArgumentNullException("version ", string.Format(CultureInfo.InvariantCulture, "{0} - The version must not be 'null'", new object[] { "FactoryComponentAssembly constructor" }));
		}
		if (assembly == null)
		{
			throw new ArgumentNullException("assembly", string.Format(CultureInfo.InvariantCulture, "{0} - The assembly must not be 'null'", new object[] { "FactoryComponentAssembly constructor" }));
		}
		this.m_category = category;
		this.m_version = version;
		this.m_name = assembly.GetName().Name;
		string uriString = assembly.GetName().CodeBase;
		Uri uri = new Uri(uriString);
		if (uri.IsFile)
		{
			uriString = uri.LocalPath;
		}
		this.m_assemblyFileName = uriString;
		// FullName is the display name that collection lookups match against and that
		// Assembly.Load later uses.
		this.m_assemblyName = assembly.FullName;
		this.m_assemblyVersion = assembly.GetName().Version;
		this.m_assembly = assembly;
	}

	public FactoryComponentAssembly(IFactoryComponentCategory category, Version version, string name, string assemblyName, Version assemblyVersion, string assemblyFileName)
	{
		if (category == null)
		{
			throw new ArgumentNullException("category ", string.Format(CultureInfo.InvariantCulture, "{0} - The category must not be 'null'", new object[] { "FactoryComponentAssembly constructor" }));
		}
		if (version == null)
		{
			throw new ArgumentNullException("version", string.Format(CultureInfo.InvariantCulture, "{0} - The version must not be 'null'", new object[] { "FactoryComponentAssembly constructor" }));
		}
		if (assemblyVersion == null)
		{
			throw new ArgumentNullException("assemblyVersion", string.Format(CultureInfo.InvariantCulture, "{0} - The assemblyVersion must not be 'null'", new object[] { "FactoryComponentAssembly constructor" }));
		}
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The name must not be 'null'", new object[] { "FactoryComponentAssembly constructor" }), "name");
		}
		if (string.IsNullOrEmpty(assemblyName))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The assemblyName must not be 'null'", new object[] { "FactoryComponentAssembly constructor" }), "assemblyName");
		}
		this.m_category = category;
		this.m_version = version;
		this.m_name = name;
		// Not validated, so the file name may be null; the assembly itself is not loaded here.
		this.m_assemblyFileName = assemblyFileName;
		this.m_assemblyName = assemblyName;
		this.m_assemblyVersion = assemblyVersion;
	}
}
