using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Per individual unit a number of prefixes is associated. A prefix is specified by the name
	/// of the prefix, the number of powers of 10 associated with the unit, a boolean which is
	/// <code>false</code> normally but mostly <code>true</code> in case a unit is specially a reciprocal 
	/// value. Also there is a short description field.
	/// <br/> E. g. the name of the prefix might be <code>kilo</code> accompanied by
	/// the scale <code>3</code> or <code>p</code> (for pico) accompanied by the scale <code>-12</code>.
	/// The boolean indicates that it isn't a reciprocal. This is the normal case.
	/// Only in cases of <code>1/s</code>
	/// the boolean must be set to <code>true</code>. 
	/// <br/>
	/// The <code>IUnitPrefix</code> is used by the <code>IUnitPrefixTable</code>.
	/// </summary>
    [ComVisibleAttribute(false)]
	public interface IUnitPrefix : ICloneable
	{
		/// <summary>
		/// The prefix name, such as kilo, or a short form such as p for pico.
		/// </summary>
		string Name {get;}
		/// <summary>
		/// Contains the property <code>Scale</code>, which is an <code>Int32</code>
		/// and represents the number of powers of 10
		/// for the prefix. The power of 10 reaches from -24 to +24.
		/// </summary>
		int Scale {get;}
		/// <summary>
		/// False for a normal prefix such as kilo. True only for special entries, such as the
		/// reciprocal case 1/s.
		/// </summary>
		bool NotPrefix {get;}
		/// <summary>
		/// Free text that is only shown to people and never used in lookups.
		/// </summary>
		string Description {get;}
	}
}
