using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A units prefix table contains all the prefixes, plus some additions like 'ac' and 'C'.
	/// This table has 2 ways to retrieve the prefixes: by name or by scale. You can <code>Create</code>
	/// a new <code>IUnitPrefix</code> with the prefix parameters as parameters.
	/// </summary>
    [ComVisibleAttribute(false)]
	public interface IUnitPrefixTable : IListReadonly<IUnitPrefix>
	{
		/// <summary>
		/// Returns an element by name. If that name does not exist, then <code>null</code> is returned.
		/// The prefix table's ranking is 1 and in that way no lower tables exist for this table.
		/// </summary>
		new IUnitPrefix this[string name] {get;}
		/// <summary>
		/// Returns an element by scale. If that scale does not exist, then <code>null</code> is returned.
		/// The prefix table's ranking is 1 and in that way no lower tables exist for this table.
		/// This method uses the <code>UnitSIPrefix</code> enumeration.
		/// </summary>
		IUnitPrefix this[UnitSIPrefix scale] {get;}
		/// <summary>
		/// Builds a standalone prefix with the given fields. The shown interface has no member that
		/// adds it to this table.
		/// </summary>
		IUnitPrefix Create(string name, int scale, bool notPrefix, string description);
	}
}
