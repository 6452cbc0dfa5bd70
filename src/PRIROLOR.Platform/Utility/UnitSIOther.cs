using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Contains the names of the other SI units and also
	/// several bordering values like first and last for retrieving the others.
	/// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("D915887F-199A-4bbb-A122-B3D3790576AA")]
	public enum UnitSIOther : int
	{
		/// <summary>
		/// The other units start at 2000 and run to Last, which is 2019. A new unit must also move
		/// Last.
		/// </summary>
		First = 2000,
		min = 2000,
		h = 2001,
		d = 2002,
		deg = 2003,
		arcmin = 2004,
		arcsec = 2005,
		l = 2006,
		t = 2007,
		eV = 2008,
		u = 2009,
		Aangstrom = 2010,
		ar = 2011,
		ha = 2012,
		bar = 2013,
		b = 2014,
		Ci = 2015,
		R = 2016, 
		rpm = 2017, 
		order = 2018, 
		dec = 2019, 
		Last = 2019
	}
}
