/*
 * Builds, once per prototype class T, a registry of parameter definitions and turns it into
 * parameter collections. The static constructor reads T's id attribute and appends that id to the
 * string constants held in the public static readonly fields of T and its bases. It then renames
 * any definitions registered under the old names and fills the sorted ParameterNames and
 * SavedParameterNames arrays. Definitions are registered through the Add, AddVector and
 * AddInformation overloads, which are accepted only until the first Create call switches the
 * shared m_underConstruction flag off. Create and CreateForEdit build a fresh collection from the
 * stored definitions on each call, passing each new parameter to a ParameterCreated method found
 * on T when one exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{
	/// <seealso cref="IParameterPrototype"/>
	[ComVisible(false)]
	public class ParameterPrototype<T> where T : class
	{
		/// <summary>
		/// The id from T's ParameterPrototypeId attribute, formatted with the "B" specifier and the
		/// invariant culture; it is also the suffix appended to renamed parameter names.
		/// </summary>
		public static readonly string			PrototypeId;
		/// <summary>
		/// All definition names after renaming, sorted with
		/// ParameterPrototypeUtility.DefaultComparer; filled once by the static constructor through
		/// Initialize.
		/// </summary>
		public static readonly string[]			ParameterNames;
		/// <summary>
		/// Only the names whose m_isSavedByName flag is true, sorted the same way as
		/// ParameterNames.
		/// </summary>
		public static readonly string[]			SavedParameterNames;

		/// <summary>
		/// Marks the end of the base-type walk in SetParameterNames.
		/// </summary>
		private static Type						m_typeObject = typeof(object);
		/// <summary>
		/// Keyed by the name given to Add; the key stays unchanged when the static constructor
		/// renames the stored information, so duplicate checks compare against the original names.
		/// </summary>
		private static Dictionary<string, IParameterCreateInformation> m_createParams = new Dictionary<string, IParameterCreateInformation>();
		private static Type						m_typePrototype = typeof(T);
		/// <summary>
		/// Stays null when T has no matching non-public static ParameterCreated(IParameter); Create
		/// then skips the hook.
		/// </summary>
		private static MethodInfo				m_parameterCreatedPrototype;
		/// <summary>
		/// Flipped to false by the first Create call and never set back, which closes registration
		/// for good.
		/// </summary>
		private static bool						m_underConstruction = true;
		/// <summary>
		/// Original string constant to suffixed name; Add throws on a repeated original, so two
		/// scanned fields holding the same string make the static constructor fail.
		/// </summary>
		private static Dictionary<string, string> m_nameMapping = new Dictionary<string, string>();
		/// <summary>
		/// May hold both the original and the suffixed key for one parameter, because the rename
		/// loop copies the flag without removing the old entry.
		/// </summary>
		private static Dictionary<string, bool>	m_isSavedByName = new Dictionary<string, bool>();
		/// <summary>
		/// Remains null unless a scanned field is named "Name" in any casing.
		/// </summary>
		private static string					m_prototypeName;

		public static string					PrototypeName				{ get { return m_prototypeName; } }

		#region Static Constructor
		/// <summary>
		/// Static constructor for the <see cref="ParameterPrototype&lt;T&gt;"/> class.
		/// </summary>
		static ParameterPrototype()
		{
			object[]		tempAttrs;
			
			// Only attributes declared directly on T count, because inherit is false.
			tempAttrs = m_typePrototype.GetCustomAttributes(typeof(ParameterPrototypeIdAttribute), false);
			if (tempAttrs.Length == 0)
			{
				throw new InvalidOperationException(String.Format("{0} - The prototype identification is not defined for class: '{1}' using the 'ParameterPrototypeId' attribute", "ParameterPrototype (static) constructor", m_typePrototype.FullName));
			}

			ParameterPrototypeIdAttribute parameterPrototypeIdAttribute = (ParameterPrototypeIdAttribute)tempAttrs[0];
			PrototypeId = parameterPrototypeIdAttribute.Id.ToString("B", CultureInfo.InvariantCulture);

			// Reading T's static fields through reflection runs T's static initializer first, so
			// registrations made there are already in m_createParams when the rename loop below
			// runs.
			SetParameterNames(m_typePrototype);

			// The lookup has no FlattenHierarchy flag, so it resolves to the ParameterCreated
			// method visible on T under those binding flags, if there is one.
			m_parameterCreatedPrototype = m_typePrototype.GetMethod("ParameterCreated", BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(IParameter)}, null);

			// Definitions whose name was replaced by a suffixed constant take the new name, and
			// their saved flag is copied to the new key so Initialize can find it.
			foreach (IParameterCreateInformation createInformation in m_createParams.Values)
			{
				if (m_nameMapping.ContainsKey(createInformation.Name))
				{
					bool savedFlag;
					if (m_isSavedByName.TryGetValue(createInformation.Name, out savedFlag))
					{
						m_isSavedByName[m_nameMapping[createInformation.Name]] = savedFlag;
					}
					((IParameterCreateInformationInternal)createInformation).Name = m_nameMapping[createInformation.Name];
				}
			}

			// Must run after renaming so both arrays list the final names.
			Initialize(ref ParameterNames, ref SavedParameterNames);
		}
		#endregion

		#region MethodAdd
		#region Overloads
		#region Scalar Value
		/// <summary>
		/// Scalar overloads differ only in which of initial value, unit and validations they
		/// forward to ParameterCreateScalarInformation; each one checks the construction flag and
		/// rejects a name that was already added.
		/// </summary>
		public static void Add<PT>(string name)
		{
			CheckUnderConstruction("ParameterPrototype<T>.Add<PT>(string)");

			// A repeated name throws ArgumentException instead of replacing the earlier
			// definition.
			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.Add<PT>(string)", name);
			}
			m_createParams.Add(name, new ParameterCreateScalarInformation<PT>(name));
		}

		public static void Add<PT>(string name, params IParameterValidation<PT>[] validations)
		{
			CheckUnderConstruction("ParameterPrototype<T>.Add<PT>(string, IParameterValidation<PT>[])");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.Add<PT>(string, IParameterValidation<PT>[])", name);
			}
			m_createParams.Add(name, new ParameterCreateScalarInformation<PT>(name, validations));
		}

		public static void Add<PT>(string name, PT initialValue)
		{
			CheckUnderConstruction("ParameterPrototype<T>.Add<PT>(string, PT)");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.Add<PT>(string, PT)", name);
			}
			m_createParams.Add(name, new ParameterCreateScalarInformation<PT>(name, initialValue));
		}

		public static void Add<PT>(string name, PT initialValue, params IParameterValidation<PT>[] validations)
		{
			CheckUnderConstruction("ParameterPrototype<T>.Add<PT>(string, PT, IParameterValidation<PT>[])");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.Add<PT>(string, PT, IParameterValidation<PT>[])", name);
			}
			m_createParams.Add(name, new ParameterCreateScalarInformation<PT>(name, initialValue, validations));
		}

		public static void Add<PT>(string name, PT initialValue, IUnit unit)
		{
			CheckUnderConstruction("ParameterPrototype<T>.Add<PT>(string, PT, IUnit)");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.Add<PT>(string, PT, IUnit)", name);
			}
			m_createParams.Add(name, new ParameterCreateScalarInformation<PT>(name, initialValue, unit));
		}

		public static void Add<PT>(string name, PT initialValue, IUnit unit, params IParameterValidation<PT>[] validations)
		{
			CheckUnderConstruction("ParameterPrototype<T>.Add<PT>(string, PT, IUnit, IParameterValidation<PT>[])");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.Add<PT>(string, PT, IUnit, IParameterValidation<PT>[])", name);
			}
			m_createParams.Add(name, new ParameterCreateScalarInformation<PT>(name, initialValue, unit, validations));
		}
		#endregion

		#region Create Information
		/// <summary>
		/// Registers a prebuilt definition under its own Name; a null argument is rejected before
		/// the name is read.
		/// </summary>
		public static void AddInformation(IParameterCreateInformation createInformation)
		{
			CheckUnderConstruction("ParameterPrototype<T>.AddInformation(IParameterCreateInformation)");

			if (createInformation == null)
			{
				throw ErrorUtility.NullArgument("createInformation", "ParameterPrototype<T>.AddInformation(IParameterCreateInformation)");
			}
			if (m_createParams.ContainsKey(createInformation.Name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.AddInformation(IParameterCreateInformation)", createInformation.Name);
			}
			m_createParams.Add(createInformation.Name, createInformation);
		}
		#endregion

		#region Vector
		/// <summary>
		/// Vector counterparts of the scalar overloads, storing ParameterCreateVectorInformation
		/// with an array initial value.
		/// </summary>
		public static void AddVector<PT>(string name)
		{
			CheckUnderConstruction("ParameterPrototype<T>.AddVector<PT>(string)");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.AddVector<PT>(string)", name);
			}
			m_createParams.Add(name, new ParameterCreateVectorInformation<PT>(name));
		}

		public static void AddVector<PT>(string name, params IParameterValidation<PT>[] validations)
		{
			CheckUnderConstruction("ParameterPrototype<T>.AddVector<PT>(string, IParameterValidation<PT>[])");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.AddVector<PT>(string, IParameterValidation<PT>[])", name);
			}
			m_createParams.Add(name, new ParameterCreateVectorInformation<PT>(name, validations));
		}

		public static void AddVector<PT>(string name, PT[] initialValue)
		{
			CheckUnderConstruction("ParameterPrototype<T>.AddVector<PT>(string, PT[])");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.AddVector<PT>(string, PT[])", name);
			}
			m_createParams.Add(name, new ParameterCreateVectorInformation<PT>(name, initialValue));
		}

		public static void AddVector<PT>(string name, PT[] initialValue, params IParameterValidation<PT>[] validations)
		{
			CheckUnderConstruction("ParameterPrototype<T>.AddVector<PT>(string, PT[], IParameterValidation<PT>[])");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.AddVector<PT>(string, PT[], IParameterValidation<PT>[])", name);
			}
			m_createParams.Add(name, new ParameterCreateVectorInformation<PT>(name, initialValue, validations));
		}

		public static void AddVector<PT>(string name, PT[] initialValue, IUnit unit)
		{
			CheckUnderConstruction("ParameterPrototype<T>.AddVector<PT>(string, PT[], IUnit)");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.AddVector<PT>(string, PT[], IUnit)", name);
			}
			m_createParams.Add(name, new ParameterCreateVectorInformation<PT>(name, initialValue, unit));
		}

		public static void AddVector<PT>(string name, PT[] initialValue, IUnit unit, params IParameterValidation<PT>[] validations)
		{
			CheckUnderConstruction("ParameterPrototype<T>.AddVector<PT>(string, PT[], IUnit, IParameterValidation<PT>[])");

			if (m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has already been Add'ed", "ParameterPrototype<T>.AddVector<PT>(string, PT[], IUnit, IParameterValidation<PT>[])", name);
			}
			m_createParams.Add(name, new ParameterCreateVectorInformation<PT>(name, initialValue, unit, validations));
		}
		#endregion
		#endregion

		/// <summary>
		/// Flags an already-added name for saving; unlike Add it does not check the construction
		/// flag, and a flag set after the static constructor is not reflected in
		/// SavedParameterNames because Initialize is not rerun.
		/// </summary>
		public static void AddSave(string name)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "{0} - The 'name' argument must not be 'null' or blank", "ParameterPrototype<T>.AddSave(string)"), "name");
			}
			if (!m_createParams.ContainsKey(name))
			{
				throw ErrorUtility.Argument("name", "{0} - The parameter: '{1}' has not previously been 'Add'ed", "ParameterPrototype<T>.AddSave(string)", name);
			}
			m_isSavedByName[name] = true;
		}
		#endregion

		/// <summary>
		/// Empty; Create reaches a ParameterCreated hook only through the MethodInfo resolved on T
		/// by the static constructor.
		/// </summary>
		protected static void ParameterCreated(IParameter param)
		{
		}
		/// <summary>
		/// Prefixes the class name for the error text, then throws once Create has run; before
		/// that, Add calls from anywhere are accepted.
		/// </summary>
		private static void CheckUnderConstruction(string methodName)
		{
			if (!methodName.StartsWith("ParameterPrototype"))
			{
				methodName = "ParameterPrototype<T>." + methodName;
			}
			if (!m_underConstruction)
			{
				throw ErrorUtility.InvalidOperation("{0} - Parameter definitions can only be added to the prototype as part of the static constructor", methodName);
			}
		}

		#region Private Static Methods
		/// <summary>
		/// Suffixes string constants in the public static readonly fields of typePrototype, then
		/// repeats on its base types.
		/// </summary>
		private static void SetParameterNames(Type typePrototype)
		{
			FieldInfo[]			members;
			ParameterPrototypeIdAttribute parameterPrototypeIdAttribute;
			string				prototypeId;
			object[]			attributes;
			
			members = typePrototype.GetFields(BindingFlags.Static | BindingFlags.Public);
			if (members.Length > 0)
			{
				attributes = typePrototype.GetCustomAttributes(typeof(ParameterPrototypeIdAttribute), false);
				if (attributes.Length == 0)
				{
					throw new InvalidOperationException(String.Format("{0} - The prototype identification is not defined for class: '{1}' using the 'ParameterPrototypeId' attribute", "ParameterPrototype.SetParameterNames(Type)", typePrototype.FullName));
				}

				parameterPrototypeIdAttribute = (ParameterPrototypeIdAttribute)attributes[0];
				prototypeId = parameterPrototypeIdAttribute.Id.ToString("B", CultureInfo.InvariantCulture);

				object			fieldObj;
				string			oldName;
				string			newName;

				foreach (FieldInfo member in members)
				{
					// PrototypeId is skipped so the id field itself is not renamed.
					if (member.IsInitOnly && String.Compare(member.Name, "PrototypeId", StringComparison.InvariantCulture) != 0)
					{
						fieldObj = member.GetValue(null);
						// Only non-null string values are handled; fields of other types are
						// ignored.
						if (fieldObj != null && fieldObj.GetType() == typeof(string))
						{
							oldName = (string)member.GetValue(null);
							newName = oldName;
							// A name that already carries an id keeps its value and maps to
							// itself; otherwise a field holding "Width" becomes "Width_" followed
							// by PrototypeId, written back into the field.
							if(!ParameterPrototypeUtility.NameContainsGuid(oldName))
							{
								newName = oldName + "_" + prototypeId;
								member.SetValue(null, newName);
							}
							if(String.Compare(member.Name, "Name", StringComparison.InvariantCultureIgnoreCase) == 0)
							{
								m_prototypeName = newName;
							}
							m_nameMapping.Add(oldName, newName);
						}
					}
				}
			}
			Type			baseType;

			baseType = typePrototype.BaseType;
			// The walk stops at object, and a generic base whose own base is object ends it
			// without being scanned.
			if (baseType == m_typeObject)
			{
				return;
			}
			if (baseType.IsGenericType && baseType.BaseType == m_typeObject)
			{
				return;
			}
			SetParameterNames(baseType);
		}
		#endregion

		#region Static Methods
		/// <summary>
		/// Sizes both arrays first, then fills them in one pass. With three definitions of which
		/// one is flagged saved, savedCount is 3 and nonSavedCount is 1, giving arrays of length 3
		/// and 1.
		/// </summary>
		public static void Initialize(ref string[] parameterNames, ref string[] savedParameterNames)
		{
			int savedCount			= m_createParams.Count;
			int nonSavedCount		= 0;
			bool isSaved;

			foreach (IParameterCreateInformation createInformation in m_createParams.Values)
			{
				if (m_isSavedByName.TryGetValue(createInformation.Name, out isSaved))
				{
					if (isSaved)
					{
						nonSavedCount++;
					}
				}
			}
			parameterNames = new string[savedCount];
			savedParameterNames = new string[nonSavedCount];

			int parameterIndex = 0;
			int savedIndex = 0;
			foreach (IParameterCreateInformation createInformation in m_createParams.Values)
			{
				parameterNames[parameterIndex++] = createInformation.Name;
				if (m_isSavedByName.TryGetValue(createInformation.Name, out isSaved))
				{
					if (isSaved)
					{
						savedParameterNames[savedIndex++] = createInformation.Name;
					}
				}
			}

			// Both arrays are sorted after filling, so their order does not depend on the
			// dictionary's enumeration order.
			Array.Sort(parameterNames, ParameterPrototypeUtility.DefaultComparer);
			Array.Sort(savedParameterNames, ParameterPrototypeUtility.DefaultComparer);
		}

		/// <summary>
		/// Creates this instance.
		/// </summary>
		/// <returns>A collection holding all parameters of this prototype.</returns>
		public static IParameterCollection Create()
		{
			return Create(new string[0], null);
		}

		/// <summary>
		/// Creates this instance.
		/// </summary>
		/// <param name="names">The names.</param>
		/// <returns></returns>
		public static IParameterCollection Create(params string[] names)
		{
			return Create(names, null);
		}

		/// <summary>
		/// Creates the specified names.
		/// </summary>
		/// <param name="names">The names.</param>
		/// <param name="excludeNames">The exclude names.</param>
		/// <returns></returns>
		public static IParameterCollection Create(string[] names, string[] excludeNames)
		{
			return Create(names, excludeNames, ParameterCollectionType.Name);
		}

		/// <summary>
		/// Creates the specified names.
		/// </summary>
		/// <param name="names">The names.</param>
		/// <param name="excludeNames">The exclude names.</param>
		/// <param name="collectionType">Type of the collection.</param>
		/// <returns></returns>
		public static IParameterCollection Create(string[] names, string[] excludeNames, ParameterCollectionType collectionType)
		{
			// From here on, any Add, AddVector or AddInformation call throws
			// InvalidOperationException.
			m_underConstruction = false;
			IParameterCollection parameterCollection = new ParameterCollection(collectionType);

			foreach (IParameterCreateInformation createInformation in m_createParams.Values)
			{
				// The names and excludeNames filters are applied by
				// ParameterPrototypeUtility.CreateParameter against the renamed definition name.
				if (ParameterPrototypeUtility.CreateParameter(names, excludeNames, createInformation.Name))
				{
					IParameter param = createInformation.Create();
					// The hook sees each parameter before it is added to the collection.
					if (m_parameterCreatedPrototype != null)
					{
						m_parameterCreatedPrototype.Invoke(null, new object[] { param });
					}
					parameterCollection.Add(param);
				}
			}
			return parameterCollection;
		}

		/// <summary>
		/// Creates for edit.
		/// </summary>
		/// <returns></returns>
		public static IParameterCollection CreateForEdit()
		{
			return CreateForEdit(new string[0], null);
		}

		/// <summary>
		/// Creates for edit.
		/// </summary>
		/// <param name="names">The names.</param>
		/// <returns></returns>
		public static IParameterCollection CreateForEdit(params string[] names)
		{
			return CreateForEdit(names, null);
		}

		/// <summary>
		/// Creates for edit.
		/// </summary>
		/// <param name="names">The names.</param>
		/// <param name="excludeNames">The exclude names.</param>
		/// <returns></returns>
		public static IParameterCollection CreateForEdit(string[] names, string[] excludeNames)
		{
			IParameterCollection parametersCollection;
			IParameter param;

			// Builds the normal collection first, then enables editing on the parameters that made
			// it through the filters.
			parametersCollection = Create(names, excludeNames);
			foreach (IParameterCreateInformation createInformation in m_createParams.Values)
			{
				param = parametersCollection[createInformation.Name];
				// Definitions the filters left out give null here and are skipped.
				if (param != null)
				{
					createInformation.AllowEdit(param);
				}
			}
			return parametersCollection;
		}
		#endregion
	}
}
