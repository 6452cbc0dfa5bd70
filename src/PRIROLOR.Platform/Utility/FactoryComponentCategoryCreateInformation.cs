/*
 * Carries a category name and a version cap. The category and its version-filtered component types
 * are resolved from FactoryPlatform's registered categories on every read, so later registrations
 * and removals are reflected.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility;

[ComVisible(false)]
public class FactoryComponentCategoryCreateInformation : IFactoryComponentCategoryCreateInformation
{
	private string m_categoryName;
	private Version m_version;
	public virtual IFactoryComponentCategory Category
	{
		get
		{
			// Looked up by name on each read; the ! only affects compiler checks, so an
			// unregistered name still returns null at run time.
			return FactoryPlatform.ComponentCategories[this.m_categoryName]!;
		}
	}

	public virtual string CategoryName
	{
		get
		{
			return this.m_categoryName;
		}
	}

	public virtual IFactoryComponentTypeCollection ComponentTypes
	{
		get
		{
			// Builds a new collection on each access by calling LessEqual with the stored version
			// as the cap.
			return this.Category.ComponentTypes.LessEqual(this.m_version);
		}
	}

	public virtual Version Version
	{
		get
		{
			return this.m_version;
		}
	}

	public FactoryComponentCategoryCreateInformation(string categoryName, Version version)
	{
		if (string.IsNullOrEmpty(categoryName))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - The categoryName must not be 'null'", new object[] { "FactoryComponentCategoryCreateInformation constructor" }), "name");
		}
		if (version == null)
		{
			throw new ArgumentNullException("version ", string.Format(CultureInfo.InvariantCulture, "{0} - The version must not be 'null'", new object[] { "FactoryComponentCategoryCreateInformation constructor" }));
		}
		this.m_categoryName = categoryName;
		this.m_version = version;
	}
}
