namespace PRIROLOR.Platform.Utility
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.InteropServices;
	
	#endregion


	/// <summary>
	/// Utility class for creating, accessing and sorting the parameter names of IParameter prototypes
	/// </summary>
	[ComVisible(false)]
	public static class ParameterPrototypeUtility
	{
		#region State

		/// <summary>
		/// Comparison ignores case and uses the invariant culture, so the sort order of names does
		/// not depend on the machine's culture.
		/// </summary>
		private static IComparer m_defaultComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);		// Compares Parameter Names	

		/// Length in characters of a Guid in "B" format
		private static readonly int m_guidTextLength = System.Guid.NewGuid().ToString("B", System.Globalization.CultureInfo.InvariantCulture).Length;

		/// <summary>
		/// List of boolean values to pass to 'DiscreteConstrainTo' - thereby prohibiting added elements which are not 'false' or 'true'
		/// </summary>
		public static readonly object[] BooleanList = new object[]
		{
			/* [0] */  false, 
			/* [1] */  true,
		};
		#endregion
		

		#region Public Properties

		/// <summary>
		/// The default comparer class used to compare parameter names
		/// </summary>
		public static IComparer DefaultComparer
		{
			// Both MergeSort methods use this comparer, so their output is ordered
			// case-insensitively.
			get { return m_defaultComparer; }
		}
		#endregion


		#region Public Methods

		/// <summary>
		/// Whether to create a parameter with the given name locally - given that a prospective parent has:
		/// 1)	the given include- and exclude-name-lists (which may be 'null')
		/// 2)  the given name
		/// </summary>
		/// <param name="names"> The include-name-list </param>
		/// <param name="excludeNames"> The exclude-name-list </param>
		/// <param name="name"> The parameter name </param>
		/// <returns> Whether to create a parameter with the given name locally </returns>
		public static bool CreateParameter(System.Collections.IList names, System.Collections.IList excludeNames, string name)
		{
			// Initially create all parameters
			bool create = true;

			// If any names are supplied ...
			if (names != null && names.Count > 0)
			{
				// ... create this one only if included in the list
				create = names.Contains(name);
			}

			// If we still intend to create this parameter
			if (create && excludeNames != null && excludeNames.Count > 0)
			{
				// ... don't create it if this name is excluded
				create = ! excludeNames.Contains(name);
			}

			// An empty or null include list means every name passes, and the exclude list wins
			// over the include list. Matching uses the list's Contains, so for strings it is
			// case-sensitive. For example, with names {"A","B"} and excludeNames {"B"}, "A" is
			// created while "B" and "C" are not.
			return create;
		}


		/// <summary>
		/// Gets the 'CreatePrototype' static method for the given IParameter prototype type - used by the 'Create' method of the 
		/// ParameterPrototypeFactory
		/// </summary>
		/// <param name="typePrototype"> The IParameter prototype type </param>
		/// <returns> The 'CreatePrototype' static method for the given IParameter prototype type </returns>
		public static MethodInfo GetPrototypeCreate(Type typePrototype)
		{
			if (typePrototype == null)
			{
				throw new ArgumentNullException("typePrototype", string.Format(CultureInfo.InvariantCulture, "{0} - the 'typePrototype' argument must not be 'null'", "ParameterPrototypeUtility.GetPrototypeCreate"));
			}

			// The lookup only matches a public static CreatePrototype that takes exactly one
			// string[] argument; overloads with other signatures are ignored.
			MethodInfo method = typePrototype.GetMethod("CreatePrototype", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string[]) }, null);
			if (method == null)
			{
				// A missing factory method is reported here by name, rather than surfacing later
				// as a null MethodInfo.
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} - Cannot create Framework Object using Prototype of type: '{1}' - this doesn't provide a 'CreatePrototype' static method", "ParameterPrototypeUtility.GetPrototypeCreate", typePrototype.FullName));
			}

			return method;
		}


		/// <summary>
		/// Gets the Parameter Name for the given IParameter prototype - used by the 'Create' method of the ParameterPrototypeFactory
		/// </summary>
		/// <param name="typePrototype"> The IParameter prototype type </param>
		/// <returns> The Parameter Name for the given IParameter prototype </returns>
		public static string GetPrototypeName(Type typePrototype)
		{
			if (typePrototype == null)
			{
				throw new ArgumentNullException("typePrototype", string.Format(CultureInfo.InvariantCulture, "{0} - the 'typePrototype' argument must not be 'null'", "ParameterPrototypeUtility.GetPrototypeName"));
			}

			Type      typePrototypeLoop = typePrototype;
			FieldInfo field             = null;

			// Public static fields are not found on base classes without FlattenHierarchy, so the
			// walk follows the ParameterPrototypeDerived chain instead of .NET inheritance.
			while (typePrototypeLoop != null && field == null)
			{
				field = typePrototypeLoop.GetField("Name", BindingFlags.Public | BindingFlags.Static);
				if (field == null)
				{
					object[] attribs = typePrototypeLoop.GetCustomAttributes(typeof(ParameterPrototypeDerivedAttribute), false);
					// The walk stops at the first type that has neither a Name field nor a
					// derivation attribute, and the code then falls through to the throw.
					if (attribs.Length == 0)
					{
						break;
					}

					ParameterPrototypeDerivedAttribute derived  = (ParameterPrototypeDerivedAttribute)attribs[0];
					// DerivedFrom is never null, because the attribute rejects null; the loop
					// condition still guards the next pass.
					typePrototypeLoop = derived.DerivedFrom;
				}
			}

			if (field == null)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} - Cannot create Framework Object using Prototype of type: '{1}' - this doesn't provide a 'Name' field", "ParameterPrototypeUtility.GetPrototypeName", typePrototype.FullName));
			}

			// The cast throws InvalidCastException if Name is a public static field of a type
			// other than string.
			string name = (string)field.GetValue(null);

			return name;
		}


		/// <summary>
		/// Gets the Parameter Names for the given IParameter prototype - used by the ParameterPrototypeFactory and the CreatePrototype static method
		/// </summary>
		/// <param name="typePrototype"> The IParameter prototype type </param>
		/// <returns> The Parameter Name for the given IParameter prototype </returns>
		public static string[] GetPrototypeParameterNames(Type typePrototype)
		{
			if (typePrototype == null)
			{
				throw new ArgumentNullException("typePrototype", string.Format(CultureInfo.InvariantCulture, "{0} - the 'typePrototype' argument must not be 'null'", "ParameterPrototypeUtility.GetPrototypeParameterNames"));
			}

			Type typePrototypeLoop = typePrototype;
			FieldInfo field = null;
			// Unlike GetPrototypeName, only the given type is searched. The derivation chain is
			// not followed, because the stored ParameterNames are expected to be already merged.
			field = typePrototypeLoop.GetField("ParameterNames", BindingFlags.Public | BindingFlags.Static);

			if (field == null)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} - Cannot create Framework Object using Prototype of type: '{1}' - this doesn't provide a 'ParameterNames' field", "ParameterPrototypeUtility.GetPrototypeParameterNames", typePrototype.FullName));
			}

			// The cast throws InvalidCastException if ParameterNames is not a string[]. The array
			// returned is the field's own instance, not a copy.
			string[] names = (string[])field.GetValue(null);

			return names;
		}
		

		/// <summary>
		/// Whether the given name contains any Guids
		/// </summary>
		/// <param name="name"> The name </param>
		/// <returns> Whether the given name contains any Guids </returns>
		public static bool NameContainsGuid(string name)
		{
			// A null or empty name comes back unchanged, so it gives false. Any stripped prefix or
			// suffix makes the strings differ, so it gives true.
			return (name != NameRemoveGuids(name));
		}
		

		/// <summary>
		/// Removes a Guid from the beginning - and/or the end, of the given name
		/// </summary>
		/// <param name="name"> The full name possibly containing beginning and/or end guids </param>
		/// <returns> The name without the beginning and/or end guids </returns>
		public static string NameRemoveGuids(string name)
		{
			// Remove any end Guid
			if (string.IsNullOrEmpty(name))
			{
				return name;
			}
			
			int length = name.Length;
			// m_guidTextLength is the length of a braced "B"-format Guid, 38 characters. For
			// "Speed_{…}" the length is 44, so index = 44 - 38 - 1 = 5, which is where the '_'
			// must be.
			int index  = length - m_guidTextLength - 1;

			// Only the underscore, the braces and their positions are checked, not the hex digits,
			// so any 38-character text in braces after '_' is stripped.
			if (index >= 0 && name[length - 1] == '}' && name[index] == '_' && name[index + 1] == '{')
			{
				if (index > 0)
				{
					name = name.Substring(0, index);
				}
				else
				{
					// A name that is just "_{…}" has its separator at index 0 and becomes empty.
					name = string.Empty;
				}
			}

			// Remove any start Guid
			length = name.Length;
			// For a start Guid, "{…}" fills positions 0 to 37, so the '_' separator must sit at
			// position 38.
			index = m_guidTextLength;

			// This runs on the result of the end strip, so "{…}_Speed_{…}" loses both affixes and
			// becomes "Speed".
			if (index < length && name[0] == '{' && name[index] == '_' && name[index - 1] == '}')
			{
				if (index < length - 1)
				{
					name = name.Substring(index + 1);
				}
				else
				{
					// A name that is just "{…}_" becomes empty.
					name = string.Empty;
				}
			}
			return name;
		}


		/// <summary>
		/// Merges the given parameter names
		/// </summary>
		/// <param name="names1"> The first list of names </param>
		/// <param name="names2"> The second list of names </param>
		/// <returns> The merged string[] of parameter names </returns>
		public static string[] ParameterNamesMerge(string[] names1, string[] names2)
		{
			// A null array counts as zero names, so two nulls give an empty array, not null.
			int length = (names1 != null ? names1.Length : 0) + (names2 != null ? names2.Length : 0);
			string[] names = new string[length];

			if (names1 != null)
			{
				names1.CopyTo(names, 0);
			}

			if (names2 != null)
			{
				// names2 is placed after names1 without removing duplicates or sorting; for
				// example {"A","B"} and {"B"} give {"A","B","B"}.
				names2.CopyTo(names, names1 != null ? names1.Length : 0);
			}

			return names;
		}


		/// <summary>
		/// Gets the merged and sorted 'ParameterNames' for an IParameter obtained from a prototype
		/// </summary>
		/// <param name="typePrototype"> The IParameter prototype type </param>
		/// <param name="names"> The new Parameter Names to merge with the prototype's Parameter Names </param>
		/// <returns> The merged and sorted 'ParameterNames' for an IParameter obtained from a prototype </returns>
		public static string[] ParameterNamesMergeSort(Type typePrototype, string[] names)
		{
			// Get the type from which the new prototype is derived
			if (typePrototype == null)
			{
				throw new ArgumentNullException("typePrototype", string.Format(CultureInfo.InvariantCulture, "{0} - the 'typePrototype' argument must not be 'null'", "ParameterPrototypeUtility.ParameterNamesMergeSort"));
			}

			Type derivedFrom = null;
			// Inherited = false in this lookup too, so only the attribute declared directly on
			// typePrototype is used.
			object[] derivedAttribs = typePrototype.GetCustomAttributes(typeof(ParameterPrototypeDerivedAttribute), false);

			if (derivedAttribs.Length > 0)
			{
				ParameterPrototypeDerivedAttribute derivedAttrib = (ParameterPrototypeDerivedAttribute)derivedAttribs[0];
				derivedFrom = derivedAttrib.DerivedFrom;
			}

			// Get the names from the parent prototype - which is also cached and persisted
			string[] namesDerivedFrom = null;

			// Only the direct parent's ParameterNames is read. Because that field already holds
			// its own merged list, the names accumulate down the derivation chain.
			if (derivedFrom != null)
			{
				FieldInfo derivedConstructorMetadata = derivedFrom.GetField("ParameterNames", BindingFlags.Public | BindingFlags.Static);
				if (derivedConstructorMetadata == null)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} - The Parameter Prototype: '{1}' has parent Parameter Prototype: '{2}' that does not contain a 'ParameterNames' public static field", "ParameterPrototypeUtility.ParameterNamesMergeSort", typePrototype.FullName, derivedFrom.FullName));
				}
				else if (derivedConstructorMetadata.FieldType != typeof(string[]))
				{
					// The exact type is checked before the cast, so a wrongly typed field is
					// reported with its type name instead of failing as InvalidCastException.
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} - The Parameter Prototype: '{1}' has parent Parameter Prototype: '{2}' containing a 'ParameterNames' public static field of wrong type: '{3}' (expected type is 'string[]')", "ParameterPrototypeUtility.ParameterNamesMergeSort", typePrototype.FullName, derivedFrom.FullName, derivedConstructorMetadata.FieldType.FullName));
				}
				else
				{
					namesDerivedFrom = (string[])derivedConstructorMetadata.GetValue(null);
				}
			}

			// Merge the two sets
			string[] namesMerged = ParameterNamesMerge(namesDerivedFrom, names);

			// Now sort the merged names
			Array.Sort(namesMerged, DefaultComparer);

			return namesMerged;
		}


		/// <summary>
		/// Gets the merged and sorted 'SavedParameterNames' for an IParameter obtained from a prototype
		/// </summary>
		/// <param name="typePrototype"> The IParameter prototype type </param>
		/// <param name="names"> The new Parameter Names to merge with the prototype's Parameter Names </param>
		/// <returns> The merged and sorted 'SavedParameterNames' for an IParameter obtained from a prototype </returns>
		public static string[] SavedParameterNamesMergeSort(Type typePrototype, string[] names)
		{
			// Get the type from which the new prototype is derived
			if (typePrototype == null)
			{
				throw new ArgumentNullException("typePrototype", string.Format(CultureInfo.InvariantCulture, "{0} - the 'typePrototype' argument must not be 'null'", "ParameterPrototypeUtility.SavedParameterNamesMergeSort"));
			}

			Type derivedFrom = null;
			// This mirrors ParameterNamesMergeSort but reads the parent's SavedParameterNames, so
			// the two lists are merged independently of each other.
			object[] derivedAttribs = typePrototype.GetCustomAttributes(typeof(ParameterPrototypeDerivedAttribute), false);

			if (derivedAttribs.Length > 0)
			{
				ParameterPrototypeDerivedAttribute derivedAttrib = (ParameterPrototypeDerivedAttribute)derivedAttribs[0];
				derivedFrom = derivedAttrib.DerivedFrom;
			}

			// Get the names from the parent prototype - which is also cached and persisted
			string[] namesDerivedFrom = null;

			if (derivedFrom != null)
			{
				// A parent that has ParameterNames but no SavedParameterNames fails here, even if
				// the other merge succeeds.
				FieldInfo derivedConstructorMetadata = derivedFrom.GetField("SavedParameterNames", BindingFlags.Public | BindingFlags.Static);
				if (derivedConstructorMetadata == null)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} - The Parameter Prototype: '{1}' has parent Parameter Prototype: '{2}' that does not contain a 'SavedParameterNames' public static field", "ParameterPrototypeUtility.SavedParameterNamesMergeSort", typePrototype.FullName, derivedFrom.FullName));
				}
				else if (derivedConstructorMetadata.FieldType != typeof(string[]))
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} - The Parameter Prototype: '{1}' has parent Parameter Prototype: '{2}' containing a 'SavedParameterNames' public static field of wrong type: '{3}' (expected type is 'string[]')", "ParameterPrototypeUtility.SavedParameterNamesMergeSort", typePrototype.FullName, derivedFrom.FullName, derivedConstructorMetadata.FieldType.FullName));
				}
				else
				{
					namesDerivedFrom = (string[])derivedConstructorMetadata.GetValue(null);
				}
			}

			// Merge the two sets
			string[] namesMerged = ParameterNamesMerge(namesDerivedFrom, names);

			// Now sort the merged names
			Array.Sort(namesMerged, DefaultComparer);

			return namesMerged;
		}

		#endregion
	}
}
