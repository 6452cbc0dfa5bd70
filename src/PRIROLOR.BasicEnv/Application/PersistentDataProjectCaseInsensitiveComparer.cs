/*
 * Orders PersistentDataProject objects by Name, ignoring case under the culture given to the
 * constructor. Arguments that are null or are not PersistentDataProject count as equal to each
 * other and sort before any project.
 */
using System;
using System.Collections;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application
{
	public class PersistentDataProjectCaseInsensitiveComparer : System.Collections.IComparer
	{
		private CultureInfo culture;

		public virtual
		int Compare(Object x, Object y) 
		{
			PersistentDataProject xp = x as PersistentDataProject;
			PersistentDataProject yp = y as PersistentDataProject;

			if (xp == null)
			{
				return (yp == null) ? 0 : -1;
			}
			else
			{
				if (yp == null)
				{
					return 1;
				}
				else
				{
					// Example: "alpha" and "Beta" give a negative result here, although an
					// ordinal, case-sensitive compare puts "B" before "a".
					return string.Compare(xp.Name, yp.Name, true, culture);
				}
			}
		}

  
		public
		PersistentDataProjectCaseInsensitiveComparer(CultureInfo culture)
		{
			if (culture == null)
			{
				throw new ArgumentNullException(
					"culture",
					"PersistentDataProjectCaseInsensitiveComparer constructor - a non-null 'culture' argument must be supplied");
			}

			this.culture = culture;
		}      
	}	
}
