using System;
using System.Reflection;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A factory class for creating parameters, given only the base data type.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("48AADE76-D435-4baa-A645-6F4A5B4D7E72")]
    [ProgId("BKPlatform.ParameterFactory")]
    [ComVisible(true)]
    public class ParameterFactory : IParameterFactory, IParameterFactory2
    {
        #region Generic factory methods

        // This field is lazily initialized
        // - we mustn't do this in a class constructor
        // - because if we do, some commercial products that use this factory crash when used inside DTMs.
        private static MethodInfo m_genericCreateMethod;
        // Cache of open version of create method
        // - this field is lazilly initialized along with 'm_genericCreateMethod' above
        private static Dictionary<Type, MethodInfo> m_createMethods;

        // This field is lazily initialized
        // - we mustn't do this in a class constructor
        // - because if we do, some commercial products that use this factory crash when used inside DTMs.
        private static MethodInfo m_genericCreateVectorMethod;
        // Cache of open version of create method
        // - this field is lazilly initialized along with 'm_genericCreateVectorMethod' above
        private static Dictionary<Type, MethodInfo> m_createVectorMethods;
        /// <summary>
        /// Generates a scalar parameter of type mapped from the specified data type.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="type">The type of the parameter to create</param>
        public static IParameter Create(string name, Type type)
        {
            // Scalar entry point for callers that only know the element type at run time;
            // reflection closes Create<T>(string) over it and invokes it, so the result is the
            // same as calling the generic overload directly.
            if (type == null)
              throw ErrorUtility.NullArgument("type", "ParameterFactory.Create");

            // The open method and its cache are created together on first use, so a non-null
            // m_genericCreateMethod implies m_createMethods is ready; this lazy path and the
            // Dictionary take no lock, so concurrent first calls may race.
            if (m_genericCreateMethod == null)
            {
              // The lookup asks for a public static "Create" taking exactly one String, which
              // selects the generic Create<T>(string) overload; adding another public static
              // Create(string) would make this lookup ambiguous or pick the wrong method.
              m_genericCreateMethod = typeof(ParameterFactory).GetMethod("Create",
                BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(String) }, null);
              m_createMethods = new Dictionary<Type, MethodInfo>();
            }

            MethodInfo closedCreateMethod;
            // Each closed generic method is built once per element type and reused on later calls
            // with the same type.
            if (!m_createMethods.TryGetValue(type, out closedCreateMethod))
            {
                // MakeGenericMethod fails for a type that cannot stand as a generic argument; an
                // array type gets through here and is then rejected inside Create<T> itself.
                closedCreateMethod = m_genericCreateMethod.MakeGenericMethod(type);
                m_createMethods.Add(type, closedCreateMethod);
            }

            // Exceptions thrown inside Create<T> reach the caller wrapped in the reflection
            // invocation exception rather than as the original type.
            return (IParameter)closedCreateMethod.Invoke(null, new object[] {name});
        }

        /// <summary>
        /// Generates a scalar parameter of a given generic type name with no constraint checking.
        /// </summary>
        /// <typeparam name="T">The generic type name of the parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        public static IParameter Create<T>(string name)
        {
            // An empty validation array gives a parameter whose value domain comes only from the
            // no-validation rule.
            return Create<T>(name, new IParameterValidation<T>[]{});
        }

        /// <summary>
        /// Generates a scalar parameter of a given generic type name, with the supplied generic type constraint checking.
        /// </summary>
        /// <typeparam name="T">The generic type name of the parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="validation">A validation object specifying which values are accepted by this parameter</param>
        public static IParameter Create<T>(string name, IParameterValidation<T> validation)
        {
            // A single null validation is rejected here, whereas the params overload accepts a
            // null array and simply skips it.
            if (validation == null)
              throw ErrorUtility.NullArgument("validation", "ParameterFactory.Create<T>(string, IParameterValidation<T>)");

            return Create<T>(name, new IParameterValidation<T>[]{validation});
        }

        /// <summary>
        /// Generates a scalar parameter of a given generic type name, with option of specifying generic type constraint checking.
        /// </summary>
        /// <typeparam name="T">The generic type name of the parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="validations">Validation objects specifying which values are accepted by this parameter</param>
        public static IParameter Create<T>(string name, params IParameterValidation<T>[] validations)
        {
            // Check preconditions
            if ((name == null) || (name.Length == 0))
              throw ErrorUtility.NullBlankString("name", "ParameterFactory.Create<T>(string, params IParameterValidation<T>[])");

            // Check that the 'T' template argument does not specify an array type
            Type type = typeof(T);
            // Arrays are refused so that rank 0 always means a scalar; element arrays go through
            // CreateVector<T>, which builds rank 1.
            if (type.IsArray)
              throw ErrorUtility.Argument("T", "{0} - This method creates scalar parameters; using an array type argument: '{1}' is not allowed. Use CreateVector<T> instead",
                              "ParameterFactory.Create<T>(string, params IParameterValidation<T>[])", type.Name);

            // Create parameter
            IParameterValidation<T> rule = ParameterValidation.NoValidation<T>();
            // Rank 0 requests a scalar parameter from the no-validation rule; the validations are
            // applied to this parameter afterwards.
            IParameter retVal = rule.CreateParameter(name, 0);
            
            
                // Add validation rules if present
                if (validations != null)
                {
                    // Each validation adds its own element to the parameter's value domain, so the
                    // order here is the order the elements appear in ValueDomain.Elements.
                    foreach (IParameterValidation<T> validation in validations)
                        validation.CreateAddValidation(retVal);
                }
                
                // Ensure default value is valid, otherwise find from valid elements
                if (!retVal.Validate(retVal.DefaultValue))
                {
                    // Try to find a valid value, preferring 'Min' values in valid elements...
                    ArrayList minValues = new ArrayList();
                    // Continuous intervals are held back and used only when no discrete list or
                    // closed interval supplied a candidate, so an explicit or stepped value wins
                    // over an interval end.
                    ArrayList intervalValues = new ArrayList();

                    // Only the first candidate is used in the end, but every element is visited so
                    // the candidates can be sorted and the smallest chosen.
                    foreach (IValueDomainElement element in retVal.ValueDomain.Elements)
                    {
                        // This test comes before the other branches, so a continuous interval
                        // never reaches the interval branch below and never feeds a bound into
                        // minValues.
                        if ((element.Continuous) && (element is IValueDomainInterval))
                            intervalValues.Add(element);
                        else if (element is IValueDomainExplicitList)
                        {
                            // The smallest entry of an explicit list is an allowed value, so it is
                            // a valid default candidate.
                            IValueDomainExplicitList explicitList = (IValueDomainExplicitList)element;
                            minValues.Add(explicitList.Min);
                        }
                        else if (element is IValueDomainSteppedList)
                        {
                            // The stepped list's Min is its first generated value and is taken as
                            // a candidate.
                            IValueDomainSteppedList steppedList = (IValueDomainSteppedList)element;
                            minValues.Add(steppedList.Min);
                        }
                        else if (element is IValueDomainInterval)
                        {
                            // A non-continuous interval contributes one boundary only when that
                            // boundary is inclusive; an interval open at both ends adds nothing.
                            IValueDomainInterval interval = (IValueDomainInterval)element;
                            // For intervals we prefer those with an inclusive min - if that does not exist an inclusive max
                            if (interval.MinInclusive)
                                minValues.Add(interval.Min);
                            else if (interval.MaxInclusive)
                                minValues.Add(interval.Max);
                        }
                        else
                        {
                            // Do nothing - this means the parameter has a value domain this method has no explicit
                            // knowledge about.
                            // I.e. it is a future extensibilty mechanism, that might partially work even if the method 
                            // hasn't been updated to deal with it - although the result may not be what was expected
                            // by the caller
                        }
                    }

                    // Make sure those 'Min' values that are IComparable are sorted 
                    if (typeof(IComparable).IsAssignableFrom(retVal.Type))
                        minValues.Sort();

                    // If there are any 'Min' values, use the first one of these
                    if (minValues.Count > 0)
                        retVal.DefaultValue = minValues[0];
                    else if (intervalValues.Count > 0)
                    {
                        // Sort the interval values (from those that have a type that is IComparable)
                        // in ascending order (using 'Min' or 'Max' if 'Min' is not specified)
                        if (typeof(IComparable).IsAssignableFrom(retVal.Type))
                            intervalValues.Sort(new ValueDomainElementIntervalComparer());

                        // Locate the first interval that has a specified minimum or maximum that is inclusive
                        foreach (IValueDomainInterval interval in intervalValues)
                        {
                            // Pick a suitable value from the interval (based on what limits are inclusive of the
                            // boundary values)
                            if (interval.MinInclusive)
                            {
                                // An inclusive minimum is itself a member of the interval, so it
                                // is a valid default; with both ends inclusive the lower end is
                                // preferred.
                                retVal.DefaultValue = interval.Min;
                                // Intervals are in ascending order when the type is IComparable,
                                // so the first usable one gives the lowest reachable bound.
                                break;
                            }
                            else if (interval.MaxInclusive)
                            {
                                // Only the upper bound is inclusive here, so it is the one
                                // boundary value known to pass validation.
                                retVal.DefaultValue = interval.Max;
                                break;
                            }
                        }
                    }
                }

                // If no element offered an inclusive boundary, the default stays as the rule
                // created it, even though it failed validation.
                return retVal;
        }

        /// <summary>
        /// Generates a scalar parameter of a given generic type name, with option of specifying generic type constraint checking and setting.
        /// </summary>
        /// <typeparam name="T">The generic type name of the parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="initialValue">Parameter initial value</param>
        /// <param name="validations">Validation objects specifying which values are accepted by this parameter</param>
        public static IParameter Create<T>(string name, T initialValue, params IParameterValidation<T>[] validations)
        {
            // Create the parameter
            IParameter retVal = Create<T>(name, validations);

            // Ensure initial value is valid
            if (!retVal.Validate(initialValue))
            {
                // For value types, initialValue is passed boxed to the message; for reference
                // types a null is shown as "<Null>" rather than formatted directly.
                if (typeof(T).IsValueType)
                    throw ErrorUtility.Argument("initialValue", "{0} - initial value: '{1}' is not valid for parameter: '{2}'",
                        "ParameterFactory.Create<T>(string, T, params IParameterValidation<T>[])", initialValue, name);
                else
                    throw ErrorUtility.Argument("initialValue", "{0} - initial value: '{1}' is not valid for parameter: '{2}'",
                        "ParameterFactory.Create<T>(string, T, params IParameterValidation<T>[])", initialValue != null ? initialValue.ToString() : "<Null>", name);
            }
            // Value is set only after the Validate check has passed, so a rejected initial value
            // never reaches the parameter.
            retVal.Value = initialValue;

            return retVal;
        }

        /// <summary>
        /// Generates a scalar parameter of a given generic type name, with option of specifying generic type constraint checking and setting.
        /// </summary>
        /// <typeparam name="T">The generic type name of the parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="initialValue">Parameter initial value</param>
        /// <param name="unit">Parameter unit</param>
        /// <param name="validations">Validation objects specifying which values are accepted by this parameter</param>
        public static IParameter<T> Create<T>(string name, T initialValue, IUnit unit, params IParameterValidation<T>[] validations)
        {
            // Create the parameter
            IParameter retVal = Create<T>(name, initialValue, validations);

            // Unit for date or time parameter will be set by unit conversion
            if (unit != null && !ParameterUtil.IsDateOrTimeDataType(retVal.DataType))
            {
                // For date or time data types the unit argument is ignored, even when it is not
                // null.
                retVal.Unit = unit;
            }

            // The cast relies on Create<T> building its parameter through the rule, whose concrete
            // type implements IParameter<T>.
            return (IParameter<T>)retVal;
        }

        #endregion

        #region Vector Generic factory methods

        /// <summary>
        /// Generates a vector parameter of type mapped from the specified data type.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="type">The type of the elements of the vector parameter to create</param>
        public static IParameter CreateVector(string name, Type type)
        {
            // Vector counterpart of Create(string, Type): reflection closes
            // CreateVector<T>(string) over the element type, not an array type.
            if (type == null)
                throw ErrorUtility.NullArgument("type", "ParameterFactory.Create");

            // Shares the same lazy, lock-free setup as the scalar path, but uses its own method
            // and cache fields.
            if (m_genericCreateVectorMethod == null)
            {
                // Selects the public static CreateVector overload that takes exactly one String,
                // that is CreateVector<T>(string).
                m_genericCreateVectorMethod = typeof(ParameterFactory).GetMethod("CreateVector", 
                  BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(String) }, null);
                m_createVectorMethods = new Dictionary<Type, MethodInfo>();
            }

            MethodInfo closedCreateVectorMethod;
            // Closed methods are cached per element type, separately from the scalar cache.
            if (!m_createVectorMethods.TryGetValue(type, out closedCreateVectorMethod))
            {
                closedCreateVectorMethod = m_genericCreateVectorMethod.MakeGenericMethod(type);
                m_createVectorMethods.Add(type, closedCreateVectorMethod);
            }

            // The parameter name is the only argument passed to the closed method.
            return (IParameter)closedCreateVectorMethod.Invoke(null, new object[] { name });
        }

        /// <summary>
        /// Generates a vector parameter of a given generic type name with no constraint checking.
        /// </summary>
        /// <typeparam name="T">The generic type name of the elements of the vector parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        public static IParameter CreateVector<T>(string name)
        {
            // An empty validation array leaves only the vector domain produced by the
            // no-validation rule.
            return CreateVector<T>(name, new IParameterValidation<T>[] { });
        }

        /// <summary>
        /// Generates a vector parameter of a given generic type name, with the supplied generic type constraint checking.
        /// </summary>
        /// <typeparam name="T">The generic type name of the vector parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="validation">A validation object specifying which values are accepted by this parameter</param>
        public static IParameter CreateVector<T>(string name, IParameterValidation<T> validation)
        {
            // A single null validation is rejected; the params overload treats a null array as "no
            // validations".
            if (validation == null)
                throw ErrorUtility.NullArgument("validation", "ParameterFactory.CreateVector<T>(string, IParameterValidation<T>)");

            // Wraps the single validation so that the params overload does all of the work.
            return CreateVector<T>(name, new IParameterValidation<T>[] { validation });
        }

        /// <summary>
        /// Generates a vector parameter of a given generic type name, with option of specifying generic type constraint checking.
        /// </summary>
        /// <typeparam name="T">The generic type name of the vector parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="validations">Validation objects specifying which values are accepted by this parameter</param>
        public static IParameter CreateVector<T>(string name, params IParameterValidation<T>[] validations)
        {
            // Check preconditions
            if ((name == null) || (name.Length == 0))
                throw ErrorUtility.NullBlankString("name", "ParameterFactory.CreateVector<T>(string, params IParameterValidation<T>[])");

            // Create parameter
            IParameterValidation<T> rule = ParameterValidation.NoValidation<T>();
            // Rank 1 asks the rule for a vector parameter; unlike Create<T>, T itself is not
            // checked for being an array.
            IParameter retVal = rule.CreateParameter(name, 1);


            // Add validation rules if present
            if (validations != null)
            {
                // Validations add elements to the vector's value domain in the order given.
                foreach (IParameterValidation<T> validation in validations)
                    validation.CreateAddValidation(retVal);
            }

            // Ensure default value is valid, otherwise find from valid elements
            if (!retVal.Validate(retVal.DefaultValue))
            {
                // Try to find a valid value, preferring 'Min' values in valid elements...
                ArrayList minValues = new ArrayList();
                // As in the scalar path, continuous intervals are consulted only when no discrete
                // candidate exists.
                ArrayList intervalValues = new ArrayList();

                // The candidates are element values; the chosen one is later wrapped in a
                // one-element array.
                foreach (IValueDomainElement element in retVal.ValueDomain.Elements)
                {
                    // Continuous intervals are kept aside so their boundaries are not mixed with
                    // the discrete Min values.
                    if ((element.Continuous) && (element is IValueDomainInterval))
                        intervalValues.Add(element);
                    else if (element is IValueDomainExplicitList)
                    {
                        // The smallest explicit-list value is taken as a candidate.
                        IValueDomainExplicitList explicitList = (IValueDomainExplicitList)element;
                        minValues.Add(explicitList.Min);
                    }
                    else if (element is IValueDomainSteppedList)
                    {
                        // The first stepped value is taken as a candidate.
                        IValueDomainSteppedList steppedList = (IValueDomainSteppedList)element;
                        minValues.Add(steppedList.Min);
                    }
                    else if (element is IValueDomainInterval)
                    {
                        // A non-continuous interval contributes only an inclusive boundary, with
                        // the lower bound preferred.
                        IValueDomainInterval interval = (IValueDomainInterval)element;
                        // For intervals we prefer those with an inclusive min - if that does not exist an inclusive max
                        if (interval.MinInclusive)
                            minValues.Add(interval.Min);
                        else if (interval.MaxInclusive)
                            minValues.Add(interval.Max);
                    }
                    else
                    {
                        // Do nothing - this means the parameter has a value domain this method has no explicit
                        // knowledge about.
                        // I.e. it is a future extensibilty mechanism, that might partially work even if the method 
                        // hasn't been updated to deal with it - although the result may not be what was expected
                        // by the caller
                    }
                }

                // Make sure those 'Min' values that are IComparable are sorted 
                if (typeof(IComparable).IsAssignableFrom(retVal.Type))
                    minValues.Sort();

                // If there are any 'Min' values, use the first one of these
                if (minValues.Count > 0)
                    retVal.DefaultValue = new T[] { (T)minValues[0] };
                else if (intervalValues.Count > 0)
                {
                    // Sort the interval values (from those that have a type that is IComparable)
                    // in ascending order (using 'Min' or 'Max' if 'Min' is not specified)
                    if (typeof(IComparable).IsAssignableFrom(retVal.Type))
                        intervalValues.Sort(new ValueDomainElementIntervalComparer());

                    // Locate the first interval that has a specified minimum or maximum that is inclusive
                    foreach (IValueDomainInterval interval in intervalValues)
                    {
                        // Pick a suitable value from the interval (based on what limits are inclusive of the
                        // boundary values)
                        if (interval.MinInclusive)
                        {
                            // The vector default is a one-element array holding the inclusive
                            // minimum; the cast to T fails if the domain stores a different boxed
                            // type.
                            retVal.DefaultValue = new T[] { (T)interval.Min };
                            // Only the first suitable interval is used.
                            break;
                        }
                        else if (interval.MaxInclusive)
                        {
                            // Falls back to the inclusive maximum when the minimum is open.
                            retVal.DefaultValue = new T[] { (T)interval.Max };
                            // As with the minimum, the search stops at the first usable interval.
                            break;
                        }
                    }
                }
            }

            // If no usable boundary was found, the vector keeps whatever default the rule gave it.
            return retVal;
        }

        /// <summary>
        /// Generates a vector parameter of a given generic type name, with option of specifying generic type constraint checking and setting.
        /// </summary>
        /// <typeparam name="T">The generic type name of the vector parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="initialValue">Parameter initial value</param>
        /// <param name="validations">Validation objects specifying which values are accepted by this parameter</param>
        public static IParameter CreateVector<T>(string name, T[] initialValue, params IParameterValidation<T>[] validations)
        {
            // Create the parameter
            IParameter retVal = CreateVector<T>(name, validations);

            // Ensure initial value is valid
            if (!retVal.Validate(initialValue))
            {
                // A null array is shown as "<Null>" in the message only for reference-type T; for
                // value types the array is passed through as an object.
                if (typeof(T).IsValueType)
                    throw ErrorUtility.Argument("initialValue", "{0} - initial value: '{1}' is not valid for parameter: '{2}'",
                        "ParameterFactory.CreateVector<T>(string, T[], params IParameterValidation<T>[])", (object)initialValue, name);
                else
                    throw ErrorUtility.Argument("initialValue", "{0} - initial value: '{1}' is not valid for parameter: '{2}'",
                                "ParameterFactory.CreateVector<T>(string, T[], params IParameterValidation<T>[])", initialValue != null ? initialValue.ToString() : "<Null>", name);
            }
            // The whole array is assigned only after Validate has accepted it.
            retVal.Value = initialValue;

            // The returned parameter holds the caller's validated array as its current value.
            return retVal;
        }
        
        /// <summary>
        /// Generates a vector parameter of a given generic type name, with option of specifying generic type constraint checking and setting.
        /// </summary>
        /// <typeparam name="T">The generic type name of the vector parameter to create</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="initialValue">Parameter initial value</param>
        /// <param name="unit">Parameter unit</param>
        /// <param name="validations">Validation objects specifying which values are accepted by this parameter</param>
        public static IParameterVector<T> CreateVector<T>(string name, T[] initialValue, IUnit unit, params IParameterValidation<T>[] validations)
        {
            // Create the parameter
            IParameter retVal = CreateVector<T>(name, initialValue, validations);

            // Unit for date or time parameter will be set by unit conversion
            if (unit != null && !ParameterUtil.IsDateOrTimeDataType(retVal.DataType))
            {
                // Date and time vectors ignore the unit argument.
                retVal.Unit = unit;
            }

            // The cast expects the rule-built vector to implement IParameterVector<T>.
            return (IParameterVector<T>)retVal;
        }

        #endregion
        #region Generic Enumeration factory methods

        /// <summary>
        /// Generates an empty parameter of the specified 'Enum' type and rank
        /// </summary>
        /// <typeparam name="T">The (System.Type) type of elements contained in the parameter (only 'Enum' types allowed)</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        public static IParameter CreateEnumParameter<T>(string name, int rank)
        {
            // Rank selects scalar (0) or vector (1); any other rank throws before the type is
            // looked at.
            switch (rank)
            {
                case 0:
                    // The enum check happens in the scalar method, after the rank has already been
                    // accepted.
                    return CreateScalarEnumParameter<T>(name);
                case 1:
                    // The enum check happens in the vector method, after the rank has already been
                    // accepted.
                    return CreateVectorEnumParameter<T>(name);
                default:
                    // Negative ranks and ranks above 1 both end up here.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates an empty scalar parameter of the specified 'Enum' type
        /// </summary>
        /// <typeparam name="T">The (System.Type) type of elements contained in the parameter (only 'Enum' types allowed)</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        public static IParameterEnum<T> CreateScalarEnumParameter<T>(string name)
        {
            // C# generics at this point cannot constrain T to Enum, so T is checked at run time
            // below.
            Type type = typeof(T);

            //Type cannot go through constraints, so check here
            if (!type.IsEnum)
            {
                // Thrown before any value domain is built.
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,
                    "ParameterFactory.CreateScalarEnumParameter<T> - the 'type' argument must be an 'Enum' type - actual type is: '{0}'",
                    type.Name));
            }

            // Obtain the distinct set of values the enum type may represent
            object[] values = GetDistinctEnumValues(type);

            //The enum type can be user defined, so just copy the code in CreateScalarEnumParameter
            //To avoid a boxing call inside CreateScalarEnumParameter(string, ParameterDataType, params object[])
            IValueDomain valueDomain = new ValueDomain(ParameterDataType.Enum);
            // The enum list holds every distinct value, including generated flag combinations for
            // [Flags] enums.
            valueDomain.Elements.Add(new ValueDomainEnumList(valueDomain, "Enum", values));
            // Enum parameters always get one standard format plus FormatOutput "G".
            IValueFormat valueFormat = new ValueFormatStandard(valueDomain, "Standard Format");
            valueDomain.ValueFormats.Add(valueFormat);
            // With "G", enum values print by name.
            valueDomain.FormatOutput = "G";
            // The default is the first distinct value; an enum with no members leaves values
            // empty, and indexing it throws.
            return new ParameterEnum<T>(name, valueDomain, (T)ParameterUtil.ValueToEnum(values[0]));
        }

        /// <summary>
        /// Generates an empty vector parameter of the specified 'Enum' type
        /// </summary>
        /// <typeparam name="T">The (System.Type) type of elements contained in the parameter (only 'Enum' types allowed)</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        public static IParameterVectorEnum<T> CreateVectorEnumParameter<T>(string name)
        {
            // T is checked for being an enum at run time.
            Type type = typeof(T);

            //Type cannot go through constraints, so check here
            if (!type.IsEnum)
            {
                // Rejects non-enum T before any domain work is done.
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,
                    "ParameterFactory.CreateVectorEnumParameter<T> - the 'type' argument must be an 'Enum' type - actual type is: '{0}'",
                    type.Name));
            }

            // Obtain the distinct set of values the enum type may represent
            object[] values = GetDistinctEnumValues(type);

            //The enum type can be user defined, so just copy the code in CreateVectorEnumParameter(string, ParameterDataType, params object[])
            //To avoid a boxing call inside CreateVectorEnumParameter(string, ParameterDataType, params object[])
            IValueDomain valueDomain = new ValueDomain(ParameterDataType.Enum);
            // The vector shares the same distinct-value enum list as the scalar form.
            valueDomain.Elements.Add(new ValueDomainEnumList(valueDomain, "Enum", values));
            // The format setup is identical to the scalar enum case.
            IValueFormat valueFormat = new ValueFormatStandard(valueDomain, "Standard Format");
            valueDomain.ValueFormats.Add(valueFormat);
            // Values format by name through "G".
            valueDomain.FormatOutput = "G";
            // The vector is built first and its default assigned separately, because its
            // constructor takes no default.
            IParameterVectorEnum<T> retVal = new ParameterVectorEnum<T>(name, valueDomain);
            // The default is a one-element array holding the first distinct value, which throws
            // when the enum has no members.
            retVal.DefaultValue = new T[] { (T)ParameterUtil.ValueToEnum(values[0]) };

            // Returned with the default set but no value assigned here.
            return retVal;
        }

        #endregion

        #region Generic Object factory methods

        /// <summary>
        /// Generates an empty parameter of the specified 'System.Type reference' type and rank
        /// </summary>
        /// <typeparam name="T">The (System.Type) type of elements contained in the parameter (only 'Class', 'Interface' and 'general struct' types allowed)</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        public static IParameter CreateObjectParameter<T>(string name, int rank)
        {
            // Only ranks 0 and 1 are supported for object parameters.
            switch (rank)
            {
                case 0:
                    // Type checking happens inside the scalar creator.
                    return CreateScalarObjectParameter<T>(name);
                case 1:
                    // Type checking happens inside the vector creator.
                    return CreateVectorObjectParameter<T>(name);
                default:
                    // Every other rank is refused.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates an empty scalar parameter of the specified 'System.Type reference' type
        /// </summary>
        /// <typeparam name="T">The (System.Type) type of elements contained in the parameter (only 'Class', 'Interface' and 'general struct' types allowed)</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        public static IParameterObject<T> CreateScalarObjectParameter<T>(string name)
        {
            // This check rejects standard value types that DataTypeOfType maps to a dedicated
            // parameter type.
            Type type = typeof(T);

            // Type should (nearly always) be a Class or an Interface - we specifically DO allow a *general* struct here
            // - but that will generally be a 'user defined' struct
            //(We don't check for System.ValueType in the constraint because users may define their
            //own structs anyway, and so we'd really need a struct constraint)
            if (!type.IsClass && !type.IsInterface)
            {
                //But we disallow for example, System.Int32 (and all the standard structs), because
                //they get a better Parameter type
                if (!type.IsValueType || ParameterUtil.DataTypeOfType(type) != ParameterDataType.Object)
                {
                    // Reached for value types that map to a data type other than Object, such as
                    // Int32.
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,
                        "ParameterFactory.CreateScalarObjectParameter<T> - the 'type' argument must be a 'Class', 'Interface' (or a general 'struct') type - actual type is: '{0}'",
                        type.Name));
                }
            }

            // Create Value Domain
            IValueDomain valueDomain = new ValueDomain(ParameterDataType.Object);
            // The object domain has no elements, so the domain itself places no limit on values.
            IValueFormat valueFormat = new ValueFormatStandard(valueDomain, "Standard Format");
            valueDomain.ValueFormats.Add(valueFormat);
            // The output format is "G", as for every other domain here.
            valueDomain.FormatOutput = "G";

            // Create parameter (Note: System.Object types can hold or refer to anything!)
            ParameterObject<T> result = new ParameterObject<T>(name, valueDomain);

            // Override default type with user type
            ((IParameter)result).Type = type;

            // Type now reports T rather than the default type the constructor set.
            return result;
        }

        /// <summary>
        /// Generates an empty vector parameter of the specified 'System.Type reference' type
        /// </summary>
        /// <typeparam name="T">The (System.Type) type of elements contained in the parameter (only 'Class', 'Interface' and 'general struct' types allowed)</typeparam>
        /// <param name="name">Name of the parameter to create</param>
        public static IParameterVector<T> CreateVectorObjectParameter<T>(string name)
        {
            // Same rule as the scalar form: classes, interfaces and structs that map to Object are
            // allowed.
            Type type = typeof(T);

            // Type should (nearly always) be a Class or an Interface - we specifically DO allow a *general* struct here
            // - but that will generally be a 'user defined' struct
            //(We don't check for System.ValueType in the constraint because users may define their
            //own structs anyway, and so we'd really need a struct constraint)
            if (!type.IsClass && !type.IsInterface)
            {
                //But we disallow for example, System.Int32 (and all the standard structs), because
                //they get a better Parameter type
                if (!type.IsValueType || ParameterUtil.DataTypeOfType(type) != ParameterDataType.Object)
                {
                    // Rejects standard value types, which have dedicated vector parameter types.
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,
                        "ParameterFactory.CreateVectorObjectParameter<T> - the 'type' argument must be a 'Class', 'Interface' (or a general 'struct') type - actual type is: '{0}'",
                        type.Name));
                }
            }

            // Create Value Domain
            IValueDomain valueDomain = new ValueDomain(ParameterDataType.Object);
            // Has no domain elements, so any value of T is accepted.
            IValueFormat valueFormat = new ValueFormatStandard(valueDomain, "Standard Format");
            valueDomain.ValueFormats.Add(valueFormat);
            // Uses "G" output, as the other domains do.
            valueDomain.FormatOutput = "G";

            // Create parameter (Note: System.Object types can hold or refer to anything!)
            ParameterVectorObject<T> result = new ParameterVectorObject<T>(name, valueDomain);

            // Override default type with user type
            ((IParameter)result).Type = type;

            // Returned with Type set to T.
            return result;
        }
        #endregion
        #region Single element factory methods
        /// <summary>
        /// Generates a parameter of the specified data type and rank (with no constraint checking or initial value set)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        public static IParameter CreateParameter(string name, ParameterDataType dataType, int rank)
        {
            // Rank dispatch: 0 builds a scalar, 1 builds a vector, anything else throws.
            switch (rank)
            {
                case 0:
                    // Builds an unconstrained scalar.
                    return CreateScalarParameter(name, dataType);
                case 1:
                    // Builds an unconstrained vector.
                    return CreateVectorParameter(name, dataType);
                default:
                    // Every rank other than 0 or 1 fails.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' of parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type (with no constraint checking or initial value set)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        public static IParameter CreateScalarParameter(string name, ParameterDataType dataType)
        {
            // Create actual parameter
            IParameter parameter = null;

            // Create value domain
            IValueDomain valueDomain = new ValueDomain(dataType);
            // The domain gets no elements, so any value of the data type is valid.
            IValueFormat valueFormat = new ValueFormatStandard(valueDomain, "Standard Format");
            valueDomain.ValueFormats.Add(valueFormat);
            // "G" is the output format for every parameter built here.
            valueDomain.FormatOutput = "G";

            //Create parameter
            switch (dataType)
            {
                ///////////////////
                // Object types
                ///////////////////
                case ParameterDataType.Object:
                    // No default is passed, so each parameter type's constructor supplies its own.
                    parameter = new ParameterObject(name, valueDomain);
                    // Boolean is next.
                    break;
                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                    // Uses the constructor without a default.
                    parameter = new ParameterBoolean(name, valueDomain);
                    // The integer types follow.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Byte:
                    // Byte is supported here as a scalar, but not in the range, stepped or list
                    // creators.
                    parameter = new ParameterByte(name, valueDomain);
                    // Int16 is next.
                    break;

                case ParameterDataType.Int16:
                    // Signed 16-bit.
                    parameter = new ParameterInt16(name, valueDomain);
                    // UInt16 is next.
                    break;

                case ParameterDataType.UInt16:
                    // The unsigned types appear only in this unconstrained scalar creator.
                    parameter = new ParameterUInt16(name, valueDomain);
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                    // Signed 32-bit.
                    parameter = new ParameterInt32(name, valueDomain);
                    // UInt32 is next.
                    break;

                case ParameterDataType.UInt32:
                    // Unsigned 32-bit, present only here.
                    parameter = new ParameterUInt32(name, valueDomain);
                    // Int64 is next.
                    break;

                case ParameterDataType.Int64:
                    // Signed 64-bit.
                    parameter = new ParameterInt64(name, valueDomain);
                    // UInt64 is next.
                    break;

                case ParameterDataType.UInt64:
                    // Unsigned 64-bit, present only here.
                    parameter = new ParameterUInt64(name, valueDomain);
                    // The real types follow.
                    break;

                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                    // Single precision.
                    parameter = new ParameterSingle(name, valueDomain);
                    // Double is next.
                    break;

                case ParameterDataType.Double:
                    // Double precision.
                    parameter = new ParameterDouble(name, valueDomain);
                    // The date and time types follow.
                    break;
 
                ///////////////////
                // Date and time types
                ///////////////////
                case ParameterDataType.DateTime:
                    // Date and time with no zone.
                    parameter = new ParameterDateTime(name, valueDomain);
                    // DateTimeZone is next.
                    break;

                case ParameterDataType.DateTimeZone:
                    // Date and time together with a zone.
                    parameter = new ParameterDateTimeZone(name, valueDomain);
                    // TimeSpan is next.
                    break;

                case ParameterDataType.TimeSpan:
                    // A duration.
                    parameter = new ParameterTimeSpan(name, valueDomain);
                    // String is next.
                    break;
 
                ///////////////////
                // Character
                ///////////////////
                case ParameterDataType.String:
                    // A text scalar.
                    parameter = new ParameterString(name, valueDomain);
                    // The unsupported types follow.
                    break;

                // These recognised types leave parameter null and are refused with
                // NotSupportedException below.
                case ParameterDataType.Char:
                case ParameterDataType.Decimal:
                case ParameterDataType.Enum:
                case ParameterDataType.Array:
                case ParameterDataType.Marker:
                case ParameterDataType.Parameter:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown enum values throw ArgumentOutOfRangeException rather than
                    // NotSupportedException.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Separates a recognised but unsupported type from a successful build.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateParameter'", dataType));

            // Returned without any value set here.
            return parameter;
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type (with no constraint checking or initial value set)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        public static IParameter CreateVectorParameter(string name, ParameterDataType dataType)
        {
            // Create actual parameter
            IParameter parameter = null;

            // Create value domain
            IValueDomain valueDomain = new ValueDomain(dataType);
            // The vector domain has no elements, so it is unconstrained.
            IValueFormat valueFormat = new ValueFormatStandard(valueDomain, "Standard Format");
            valueDomain.ValueFormats.Add(valueFormat);
            // Uses "G" output.
            valueDomain.FormatOutput = "G";

            //Create parameter
            switch (dataType)
            {
                ///////////////////
                // Object types
                ///////////////////
                case ParameterDataType.Object:
                    // A vector of objects.
                    parameter = new ParameterVectorObject(name, valueDomain);
                    // Boolean is next.
                    break;
                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                    // A vector of Booleans.
                    parameter = new ParameterVectorBoolean(name, valueDomain);
                    // The integer types follow.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Byte:
                    // Byte vectors are supported only in this unconstrained creator.
                    parameter = new ParameterVectorByte(name, valueDomain);
                    // Int16 is next.
                    break;

                case ParameterDataType.Int16:
                    // A vector of Int16.
                    parameter = new ParameterVectorInt16(name, valueDomain);
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                    // A vector of Int32.
                    parameter = new ParameterVectorInt32(name, valueDomain);
                    // Int64 is next.
                    break;

                case ParameterDataType.Int64:
                    // A vector of Int64.
                    parameter = new ParameterVectorInt64(name, valueDomain);
                    // The real types follow.
                    break;

                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                    // A vector of Single.
                    parameter = new ParameterVectorSingle(name, valueDomain);
                    // Double is next.
                    break;

                case ParameterDataType.Double:
                    // A vector of Double.
                    parameter = new ParameterVectorDouble(name, valueDomain);
                    // String is next.
                    break;
 
                ///////////////////
                // Character
                ///////////////////
                case ParameterDataType.String:
                    // A vector of String.
                    parameter = new ParameterVectorString(name, valueDomain);
                    // Array is next.
                    break;

                ///////////////////
                // General Array
                ///////////////////
                case ParameterDataType.Array:
                    // Array is accepted as rank 1 only; in the scalar creator it is refused.
                    parameter = new ParameterArray(name, valueDomain);
                    // The unsupported types follow.
                    break;

                // Unlike the scalar creator, date and time types have no vector form, and Parameter is
                // not listed so it reaches the default case.
                case ParameterDataType.Char:
                case ParameterDataType.Decimal:
                case ParameterDataType.Enum:
                case ParameterDataType.DateTime:
                case ParameterDataType.TimeSpan:
                case ParameterDataType.DateTimeZone:
                case ParameterDataType.Marker:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown data types, Parameter among them, throw here.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Recognised types with no vector form are refused here.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateParameter'", dataType));

            // Returned unconstrained.
            return parameter;
        }

        /// <summary>
        /// Generates a parameter of the specified data type and rank, using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration (with no constraint checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        public static IParameter CreateParameter(string name, DataType dataType, int rank)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateParameter(name, paramDataType, rank);
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type, using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration (with no constraint checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        public static IParameter CreateScalarParameter(string name, DataType dataType)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateScalarParameter(name, paramDataType);
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type, using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration (with no constraint checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        public static IParameter CreateVectorParameter(string name, DataType dataType)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateVectorParameter(name, paramDataType);
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank, and default value (with no constraint
        /// checking, but with initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="defaultValue">The default value to give the new parameter</param>
        public static IParameter CreateParameter(string name, ParameterDataType dataType, int rank, object defaultValue)
        {
            // Rank dispatch for the overload that takes a default value.
            switch (rank)
            {
                case 0:
                    // The scalar creator assigns both the default and the current value.
                    return CreateScalarParameter(name, dataType, defaultValue);
                case 1:
                    // The vector creator assigns both the default and the current value.
                    return CreateVectorParameter(name, dataType, defaultValue);
                default:
                    // Unsupported rank.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and default value (with no constraint
        /// checking, but with initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="defaultValue">The default value to give the new parameter</param>
        public static IParameter CreateScalarParameter(string name, ParameterDataType dataType, object defaultValue)
        {
            // Create parameter without parameter range checking
            // note: default value must match the parameter type
            IParameter parameter = CreateScalarParameter(name, dataType);
            // The domain is unconstrained, so the only check is whatever the parameter's
            // DefaultValue setter performs on the supplied type.
            parameter.DefaultValue = defaultValue;
            // Value is also set, so the new parameter starts out at its default.
            parameter.Value = defaultValue;

            // Returned with both values set.
            return parameter;
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and default value (with no constraint
        /// checking, but with initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="defaultValue">The default value to give the new parameter</param>
        public static IParameter CreateVectorParameter(string name, ParameterDataType dataType, object defaultValue)
        {
            // Create parameter without parameter range checking
            // note: default value must match the parameter type
            IParameter parameter = CreateVectorParameter(name, dataType);
            // For vectors, defaultValue is expected in the vector's value shape.
            parameter.DefaultValue = defaultValue;
            // The current value mirrors the default.
            parameter.Value = defaultValue;

            // Returned with both values set.
            return parameter;
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and undefined status (with no constraint
        /// checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="undefined">Indicates whether the new parameter is to be undefined rather than have a value</param>
        public static IParameter CreateParameter(string name, ParameterDataType dataType, int rank, bool undefined)
        {
            // Rank dispatch for the overload that takes an undefined flag.
            switch (rank)
            {
                case 0:
                    // Scalar with the undefined flag.
                    return CreateScalarParameter(name, dataType, undefined);
                case 1:
                    // Vector with the undefined flag.
                    return CreateVectorParameter(name, dataType, undefined);
                default:
                    // Unsupported rank.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and undefined indicator (with no constraint
        /// checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="undefined">Indicates whether the new parameter is to be undefined rather than have a value</param>
        public static IParameter CreateScalarParameter(string name, ParameterDataType dataType, bool undefined)
        {
            // Create parameter without parameter range checking
            IParameter parameter = CreateScalarParameter(name, dataType);
            // Only the Undefined flag is changed; the default stays as the constructor set it.
            parameter.Undefined = undefined;

            // Returned with the flag applied.
            return parameter;
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and undefined indicator (with no constraint
        /// checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="undefined">Indicates whether the new parameter is to be undefined rather than have a value</param>
        public static IParameter CreateVectorParameter(string name, ParameterDataType dataType, bool undefined)
        {
            // Create parameter without parameter range checking
            IParameter parameter = CreateVectorParameter(name, dataType);
            // Same as the scalar form, but for a vector.
            parameter.Undefined = undefined;

            // Returned with the flag applied.
            return parameter;
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and default value (with no constraint
        /// checking, but with initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="defaultValue">The default value to give the new parameter</param>
        public static IParameter CreateParameter(string name, DataType dataType, int rank, object defaultValue)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateParameter(name, paramDataType, rank, defaultValue);
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and default value (with no constraint
        /// checking, but with initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="defaultValue">The default value to give the new parameter</param>
        public static IParameter CreateScalarParameter(string name, DataType dataType, object defaultValue)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateScalarParameter(name, paramDataType, defaultValue);
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and default value (with no constraint
        /// checking, but with initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="defaultValue">The default value to give the new parameter</param>
        public static IParameter CreateVectorParameter(string name, DataType dataType, object defaultValue)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateVectorParameter(name, paramDataType, defaultValue);
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and undefined indicator (with no constraint
        /// checking or initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="undefined">Indicates whether the new parameter is to be undefined rather than have a value</param>
        public static IParameter CreateParameter(string name, DataType dataType, int rank, bool undefined)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateParameter(name, paramDataType, rank, undefined);
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and undefined indicator (with no constraint
        /// checking or initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="undefined">Indicates whether the new parameter is to be undefined rather than have a value</param>
        public static IParameter CreateScalarParameter(string name, DataType dataType, bool undefined)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateScalarParameter(name, paramDataType, undefined);
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and undefined indicator (with no constraint
        /// checking or initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="undefined">Indicates whether the new parameter is to be undefined rather than have a value</param>
        public static IParameter CreateVectorParameter(string name, DataType dataType, bool undefined)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateVectorParameter(name, paramDataType, undefined);
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and format (with no constraint
        /// checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="format">The parameter format to use for outputting the value of the parameter</param>
        public static IParameter CreateParameter(string name, ParameterDataType dataType, int rank, string format)
        {
            // Rank dispatch for the overload that takes an output format.
            switch (rank)
            {
                case 0:
                    // Scalar with a format.
                    return CreateScalarParameter(name, dataType, format);
                case 1:
                    // Vector with a format.
                    return CreateVectorParameter(name, dataType, format);
                default:
                    // Unsupported rank.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and format (with no constraint
        /// checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="format">The parameter format to use for outputting the value of the parameter</param>
        public static IParameter CreateScalarParameter(string name, ParameterDataType dataType, string format)
        {
            // Create parameter without parameter range checking
            IParameter parameter = CreateScalarParameter(name, dataType);
            // Replaces the "G" format set on the domain; the format string is not checked here.
            parameter.FormatOutput = format;

            // Returned with the format applied.
            return parameter;
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and format (with no constraint
        /// checking or initial value set) 
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="format">The parameter format to use for outputting the value of the parameter</param>
        public static IParameter CreateVectorParameter(string name, ParameterDataType dataType, string format)
        {
            // Create parameter without parameter range checking
            IParameter parameter = CreateVectorParameter(name, dataType);
            // Overrides "G" for the vector.
            parameter.FormatOutput = format;

            // Returned with the format applied.
            return parameter;
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and format (with no constraint
        /// checking or initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="format">The parameter format to use for outputting the value of the parameter</param>        
        public static IParameter CreateParameter(string name, DataType dataType, int rank, string format)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateParameter(name, paramDataType, rank, format);
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and format (with no constraint
        /// checking or initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="format">The parameter format to use for outputting the value of the parameter</param>
        public static IParameter CreateScalarParameter(string name, DataType dataType, string format)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateScalarParameter(name, paramDataType, format);
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and format (with no constraint
        /// checking or initial value set), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="format">The parameter format to use for outputting the value of the parameter</param>
        public static IParameter CreateVectorParameter(string name, DataType dataType, string format)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateVectorParameter(name, paramDataType, format);
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and range limits (with 'interval' constraint checking)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="minValue">The constraint interval minimum value</param>
        /// <param name="maxValue">The constraint interval maximum value</param>
        public static IParameter CreateParameter(string name, ParameterDataType dataType, int rank, object minValue, object maxValue)
        {
            // Rank dispatch for range-limited parameters.
            switch (rank)
            {
                case 0:
                    // Scalar with an inclusive interval.
                    return CreateScalarParameter(name, dataType, minValue, maxValue);
                case 1:
                    // Vector with an inclusive interval.
                    return CreateVectorParameter(name, dataType, minValue, maxValue);
                default:
                    // Unsupported rank.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and range limits (with 'interval' constraint checking)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="minValue">The constraint interval minimum value</param>
        /// <param name="maxValue">The constraint interval maximum value</param>
        public static IParameter CreateScalarParameter(string name, ParameterDataType dataType, object minValue, object maxValue)
        {
            // Create actual parameter
            IParameter parameter = null;

            // Create value domain
            switch (dataType)
            {
                ///////////////////
                // Object types
                ///////////////////
                case ParameterDataType.Object:
                    // Every branch builds its own domain with a single interval that includes both
                    // ends.
                    IValueDomain valueDomain1 = new ValueDomain(dataType);
                    // minValue and maxValue are stored as given; this method does not check that
                    // min is not above max.
                    valueDomain1.Elements.Add(new ValueDomainInterval(valueDomain1, "Interval", minValue, true, maxValue, true));
                    // Standard format.
                    IValueFormat valueFormat1 = new ValueFormatStandard(valueDomain1, "Standard Format");
                    valueDomain1.ValueFormats.Add(valueFormat1);
                    // "G" output.
                    valueDomain1.FormatOutput = "G";
                    // Object types have a special constructor to allow default value to be set
                    parameter = new ParameterObject(name, valueDomain1, minValue);
                    // Object has no zero to aim for, so minValue becomes the default.
                    break;
                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                    // Boolean domain with an interval.
                    IValueDomain valueDomain2 = new ValueDomain(dataType);
                    // Both Boolean ends are included.
                    valueDomain2.Elements.Add(new ValueDomainInterval(valueDomain2, "Interval", minValue, true, maxValue, true));
                    IValueFormat valueFormat2 = new ValueFormatStandard(valueDomain2, "Standard Format");
                    valueDomain2.ValueFormats.Add(valueFormat2);
                    // "G" output.
                    valueDomain2.FormatOutput = "G";

                    // It doesn't make much sense to minValue = True and maxValue = False, so just use minValue directly here
                    // Any constraint checking will be performed by the value domain during
                    //  parameter creation
                    bool defaultValue = false;
                    // Only minValue affects the default; the converted maxValue is not used.
                    bool minValueBool = ParameterUtil.ValueToBoolean(minValue);
                    // The converted maxValue is not read below.
                    bool maxValueBool = ParameterUtil.ValueToBoolean(maxValue);
                    // For an interval from true to true the default must be true; every other case
                    // keeps false.
                    if (minValueBool == true)
                    {
                        // Takes the true lower bound.
                        defaultValue = minValueBool;
                    }

                    // Any clash between the default and the interval is left to the value domain.
                    parameter = new ParameterBoolean(name, valueDomain2, defaultValue);
                    // Int16 is next.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Int16:
                    // An Int16 interval.
                    IValueDomain valueDomain5 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    valueDomain5.Elements.Add(new ValueDomainInterval(valueDomain5, "Interval", minValue, true, maxValue, true));
                    IValueFormat valueFormat5 = new ValueFormatStandard(valueDomain5, "Standard Format");
                    valueDomain5.ValueFormats.Add(valueFormat5);
                    // "G" output.
                    valueDomain5.FormatOutput = "G";

                    // Give default value a positive value where possible
                    Int16 defValue5 = 0;
                    // Conversion happens here, so values outside the Int16 range fail inside
                    // ParameterUtil.
                    Int16 minValue5 = ParameterUtil.ValueToInt16(minValue);
                    // The upper bound is converted.
                    Int16 maxValue5 = ParameterUtil.ValueToInt16(maxValue);
                    // The default is the in-range value closest to zero: [5,10] gives 5, [-10,-3]
                    // gives -3 and [-4,7] gives 0.
                    if (0 < minValue5)
                        defValue5 = minValue5;
                    else if (maxValue5 < 0)
                        defValue5 = maxValue5;

                    // Built with the computed default.
                    parameter = new ParameterInt16(name, valueDomain5, defValue5);
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                    // An Int32 interval.
                    IValueDomain valueDomain7 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    valueDomain7.Elements.Add(new ValueDomainInterval(valueDomain7, "Interval", minValue, true, maxValue, true));
                    IValueFormat valueFormat7 = new ValueFormatStandard(valueDomain7, "Standard Format");
                    valueDomain7.ValueFormats.Add(valueFormat7);
                    // "G" output.
                    valueDomain7.FormatOutput = "G";

                    // Give default value a positive value where possible
                    Int32 defValue7 = 0;
                    // The lower bound is converted.
                    Int32 minValue7 = ParameterUtil.ValueToInt32(minValue);
                    // The upper bound is converted.
                    Int32 maxValue7 = ParameterUtil.ValueToInt32(maxValue);
                    // Closest to zero: [5,10] gives 5, [-10,-3] gives -3 and a range containing 0
                    // gives 0.
                    if (0 < minValue7)
                        defValue7 = minValue7;
                    else if (maxValue7 < 0)
                        defValue7 = maxValue7;

                    // Built with the computed default.
                    parameter = new ParameterInt32(name, valueDomain7, defValue7);
                    // Int64 is next.
                    break;

                case ParameterDataType.Int64:
                    // An Int64 interval.
                    IValueDomain valueDomain8 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    valueDomain8.Elements.Add(new ValueDomainInterval(valueDomain8, "Interval", minValue, true, maxValue, true));
                    IValueFormat valueFormat8 = new ValueFormatStandard(valueDomain8, "Standard Format");
                    valueDomain8.ValueFormats.Add(valueFormat8);
                    // "G" output.
                    valueDomain8.FormatOutput = "G";

                    // Give default value a positive value where possible
                    Int64 defValue8 = 0;
                    // The lower bound is converted.
                    Int64 minValue8 = ParameterUtil.ValueToInt64(minValue);
                    // The upper bound is converted.
                    Int64 maxValue8 = ParameterUtil.ValueToInt64(maxValue);
                    // The same closest-to-zero rule as Int32.
                    if (0 < minValue8)
                        defValue8 = minValue8;
                    else if (maxValue8 < 0)
                        defValue8 = maxValue8;

                    // Built with the computed default.
                    parameter = new ParameterInt64(name, valueDomain8, defValue8);
                    // The real types follow.
                    break;

                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                    // A Single interval.
                    IValueDomain valueDomain11 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    IValueDomainInterval interval11 = new ValueDomainInterval(valueDomain11, "Interval", minValue, true, maxValue, true);
                    // Float ranges are continuous
                    interval11.Continuous = true;
                    // Marked continuous, so Create<T>'s fallback treats it as an interval rather
                    // than a discrete list.
                    valueDomain11.Elements.Add(interval11);
                    // Standard format.
                    IValueFormat valueFormat11 = new ValueFormatStandard(valueDomain11, "Standard Format");
                    valueDomain11.ValueFormats.Add(valueFormat11);
                    // "G" output.
                    valueDomain11.FormatOutput = "G";

                    // Give default value a positive value where possible
                    float defValue11 = 0F;
                    // The lower bound is converted.
                    float minValue11 = ParameterUtil.ValueToSingle(minValue);
                    // The upper bound is converted.
                    float maxValue11 = ParameterUtil.ValueToSingle(maxValue);
                    // Closest to zero: [2.5,9] gives 2.5 and [-9,-2.5] gives -2.5. A NaN bound
                    // fails both tests and leaves 0.
                    if (0F < minValue11)
                        defValue11 = minValue11;
                    else if (maxValue11 < 0F)
                        defValue11 = maxValue11;

                    // Built with the computed default.
                    parameter = new ParameterSingle(name, valueDomain11, defValue11);
                    // Double is next.
                    break;

                case ParameterDataType.Double:
                    // A Double interval.
                    IValueDomain valueDomain12 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    IValueDomainInterval interval12 = new ValueDomainInterval(valueDomain12, "Interval", minValue, true, maxValue, true);
                    // Real ranges are continuous
                    interval12.Continuous = true;
                    // Marked continuous.
                    valueDomain12.Elements.Add(interval12);
                    // Standard format.
                    IValueFormat valueFormat12 = new ValueFormatStandard(valueDomain12, "Standard Format");
                    valueDomain12.ValueFormats.Add(valueFormat12);
                    // "G" output.
                    valueDomain12.FormatOutput = "G";

                    // Give default value a positive value where possible
                    double defValue12 = 0F;
                    // The lower bound is converted.
                    double minValue12 = ParameterUtil.ValueToDouble(minValue);
                    // The upper bound is converted.
                    double maxValue12 = ParameterUtil.ValueToDouble(maxValue);
                    // The float literal widens to 0.0 double, so the rule is closest to zero as
                    // with Single.
                    if (0F < minValue12)
                        defValue12 = minValue12;
                    else if (maxValue12 < 0F)
                        defValue12 = maxValue12;

                    // Built with the computed default.
                    parameter = new ParameterDouble(name, valueDomain12, defValue12);
                    // The date and time types follow.
                    break;

                ///////////////////
                // Date and time types
                ///////////////////
                case ParameterDataType.DateTime:
                    // A DateTime interval.
                    IValueDomain valueDomain13 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    IValueDomainInterval interval13 = new ValueDomainInterval(valueDomain13, "Interval", minValue, true, maxValue, true);
                    // ranges are continuous
                    interval13.Continuous = true;
                    // Marked continuous.
                    valueDomain13.Elements.Add(interval13);
                    // Standard format.
                    IValueFormat valueFormat13 = new ValueFormatStandard(valueDomain13, "Standard Format");
                    valueDomain13.ValueFormats.Add(valueFormat13);
                    // "G" output.
                    valueDomain13.FormatOutput = "G";

                    // Give default value a positive value where possible
                    DateTime defValue13 = DateTime.MinValue;
                    // The lower bound is converted.
                    DateTime minValue13 = ParameterUtil.ValueToDateTime(minValue);
                    // The upper bound is converted.
                    DateTime maxValue13 = ParameterUtil.ValueToDateTime(maxValue);
                    // DateTime.MinValue plays the part of zero: any later min becomes the default,
                    // otherwise MinValue stays. The max test can never be true.
                    if (DateTime.MinValue < minValue13)
                        defValue13 = minValue13;
                    else if (maxValue13 < DateTime.MinValue)
                        defValue13 = maxValue13;

                    // Built with the computed default.
                    parameter = new ParameterDateTime(name, valueDomain13, defValue13);
                    // DateTimeZone is next.
                    break;

                case ParameterDataType.DateTimeZone:
                    // A DateTimeZone interval.
                    IValueDomain valueDomain16 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    IValueDomainInterval interval16 = new ValueDomainInterval(valueDomain16, "Interval", minValue, true, maxValue, true);
                    // ranges are continuous
                    interval16.Continuous = true;
                    // Marked continuous.
                    valueDomain16.Elements.Add(interval16);
                    // Standard format.
                    IValueFormat valueFormat16 = new ValueFormatStandard(valueDomain16, "Standard Format");
                    valueDomain16.ValueFormats.Add(valueFormat16);
                    // "G" output.
                    valueDomain16.FormatOutput = "G";

                    // The default is minValue; if it is not a DateTimeZone, "as" passes null to
                    // the constructor.
                    parameter = new ParameterDateTimeZone(name, valueDomain16, minValue as DateTimeZone);
                    // TimeSpan is next.
                    break;

                case ParameterDataType.TimeSpan:
                    // A TimeSpan interval.
                    IValueDomain valueDomain14 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    IValueDomainInterval interval14 = new ValueDomainInterval(valueDomain14, "Interval", minValue, true, maxValue, true);
                    // ranges are continuous
                    interval14.Continuous = true;
                    // Marked continuous.
                    valueDomain14.Elements.Add(interval14);
                    // Standard format.
                    IValueFormat valueFormat14 = new ValueFormatStandard(valueDomain14, "Standard Format");
                    valueDomain14.ValueFormats.Add(valueFormat14);
                    // "G" output.
                    valueDomain14.FormatOutput = "G";

                    // Give default value a positive value where possible
                    TimeSpan defValue14 = TimeSpan.MinValue;
                    // The lower bound is converted.
                    TimeSpan minValue14 = ParameterUtil.ValueToTimeSpan(minValue);
                    // The upper bound is converted.
                    TimeSpan maxValue14 = ParameterUtil.ValueToTimeSpan(maxValue);
                    // TimeSpan.MinValue plays the part of zero: a larger min becomes the default.
                    // The max test can never be true.
                    if (TimeSpan.MinValue < minValue14)
                        defValue14 = minValue14;
                    else if (maxValue14 < TimeSpan.MinValue)
                        defValue14 = maxValue14;

                    // Built with the computed default.
                    parameter = new ParameterTimeSpan(name, valueDomain14, defValue14);
                    // String is next.
                    break;

                ///////////////////
                // Character
                ///////////////////
                case ParameterDataType.String:
                    // A String interval.
                    IValueDomain valueDomain15 = new ValueDomain(dataType);
                    // Both ends inclusive, compared as strings.
                    valueDomain15.Elements.Add(new ValueDomainInterval(valueDomain15, "Interval", minValue, true, maxValue, true));
                    IValueFormat valueFormat15 = new ValueFormatStandard(valueDomain15, "Standard Format");
                    valueDomain15.ValueFormats.Add(valueFormat15);
                    // "G" output.
                    valueDomain15.FormatOutput = "G";

                    // Give default value a positive value where possible
                    string defValue15 = "";
                    // The lower bound is converted.
                    string minValue15 = ParameterUtil.ValueToString(minValue);
                    // The upper bound is converted.
                    string maxValue15 = ParameterUtil.ValueToString(maxValue);
                    // A non-empty min sorts after "" and becomes the default; otherwise the
                    // default stays "". The max branch only fires if max sorts before "".
                    if (string.Compare("", minValue15) < 0)
                        defValue15 = minValue15;
                    else if (string.Compare(maxValue15, "") < 0)
                        defValue15 = maxValue15;

                    // Built with the computed default.
                    parameter = new ParameterString(name, valueDomain15, defValue15);
                    // The unsupported types follow.
                    break;

                // Enum: the enum values from one bound to the other (either order) make the enum list
                // of the list creator; the first bound is the default.
                case ParameterDataType.Enum:
                    long low = Convert.ToInt64(minValue), high = Convert.ToInt64(maxValue);
                    List<object> enumValues = new List<object> { minValue };
                    foreach (object v in Enum.GetValues(minValue.GetType()))
                        if (!v.Equals(minValue) && (Convert.ToInt64(v) - low) * (Convert.ToInt64(v) - high) <= 0)
                            enumValues.Add(v);
                    return CreateScalarParameter(name, dataType, enumValues.ToArray());

                // Byte, along with these others, has no range-limited scalar and Parameter reaches the
                // default case.
                case ParameterDataType.Char:
                case ParameterDataType.Byte:
                case ParameterDataType.Decimal:
                case ParameterDataType.Array:
                case ParameterDataType.Marker:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown types throw.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Recognised but unsupported types are refused here.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateParameter'", dataType));

            // Returned with its interval domain.
            return parameter;
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and range limits (with 'interval' constraint checking)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="minValue">The constraint interval minimum value</param>
        /// <param name="maxValue">The constraint interval maximum value</param>
        public static IParameter CreateVectorParameter(string name, ParameterDataType dataType, object minValue, object maxValue)
        {
            // Create actual parameter
            IParameter parameter = null;

            // Create value domain
            switch (dataType)
            {
                ///////////////////
                // Object types
                ///////////////////
                case ParameterDataType.Object:
                    // An object vector with an interval.
                    IValueDomain valueDomain1 = new ValueDomain(dataType);
                    // Both ends inclusive.
                    valueDomain1.Elements.Add(new ValueDomainInterval(valueDomain1, "Interval", minValue, true, maxValue, true));
                    IValueFormat valueFormat1 = new ValueFormatStandard(valueDomain1, "Standard Format");
                    valueDomain1.ValueFormats.Add(valueFormat1);
                    // "G" output.
                    valueDomain1.FormatOutput = "G";
                    // No default is supplied for object vectors.
                    parameter = new ParameterVectorObject(name, valueDomain1);
                    // Boolean is next.
                    break;
                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                        // The Boolean and later vector domains get no ValueFormats or FormatOutput
                        // here, unlike the object case above.
                        IValueDomain valueDomain2 = new ValueDomain(dataType);
                        // Both ends inclusive.
                        valueDomain2.Elements.Add(new ValueDomainInterval(valueDomain2, "Interval", minValue, true, maxValue, true));
                        // No default.
                        parameter = new ParameterVectorBoolean(name, valueDomain2);   
                    // The integer types follow.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Int16:
                        // An Int16 vector with an interval.
                        IValueDomain valueDomain5 = new ValueDomain(dataType);
                        // Both ends inclusive.
                        valueDomain5.Elements.Add(new ValueDomainInterval(valueDomain5, "Interval", minValue, true, maxValue, true));
                        // No default.
                        parameter = new ParameterVectorInt16(name, valueDomain5);
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                        // An Int32 vector with an interval.
                        IValueDomain valueDomain7 = new ValueDomain(dataType);
                        // Both ends inclusive.
                        valueDomain7.Elements.Add(new ValueDomainInterval(valueDomain7, "Interval", minValue, true, maxValue, true));
                        // No default.
                        parameter = new ParameterVectorInt32(name, valueDomain7);
                    // Int64 is next.
                    break;

                case ParameterDataType.Int64:
                        // An Int64 vector with an interval.
                        IValueDomain valueDomain8 = new ValueDomain(dataType);
                        // Both ends inclusive.
                        valueDomain8.Elements.Add(new ValueDomainInterval(valueDomain8, "Interval", minValue, true, maxValue, true));
                        // No default.
                        parameter = new ParameterVectorInt64(name, valueDomain8);
                    // The real types follow.
                    break;

                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                        // A Single vector with an interval.
                        IValueDomain valueDomain11 = new ValueDomain(dataType);
                        // Both ends inclusive.
                        IValueDomainInterval interval11 = new ValueDomainInterval(valueDomain11, "Interval", minValue, true, maxValue, true);
                        // Float ranges are continuous
                        interval11.Continuous = true;
                        // Marked continuous, as in the scalar case.
                        valueDomain11.Elements.Add(interval11);
                        // No default.
                        parameter = new ParameterVectorSingle(name, valueDomain11);
                    // Double is next.
                    break;

                case ParameterDataType.Double:
                        // A Double vector with an interval.
                        IValueDomain valueDomain12 = new ValueDomain(dataType);
                        // Both ends inclusive.
                        IValueDomainInterval interval12 = new ValueDomainInterval(valueDomain12, "Interval", minValue, true, maxValue, true);
                        // Real ranges are continuous
                        interval12.Continuous = true;
                        // Marked continuous.
                        valueDomain12.Elements.Add(interval12);
                        // No default.
                        parameter = new ParameterVectorDouble(name, valueDomain12);
                    // String is next.
                    break;

                ///////////////////
                // Character
                ///////////////////
                case ParameterDataType.String:
                        // A String vector with an interval.
                        IValueDomain valueDomain15 = new ValueDomain(dataType);
                        // Both ends inclusive.
                        valueDomain15.Elements.Add(new ValueDomainInterval(valueDomain15, "Interval", minValue, true, maxValue, true));
                        // No default.
                        parameter = new ParameterVectorString(name, valueDomain15);
                    // The unsupported types follow.
                    break;

                // No range-limited vector exists for these types, date and time included.
                case ParameterDataType.Char:
                case ParameterDataType.Byte:
                case ParameterDataType.Decimal:
                case ParameterDataType.Enum:
                case ParameterDataType.DateTime:
                case ParameterDataType.DateTimeZone:
                case ParameterDataType.TimeSpan:
                case ParameterDataType.Array:
                case ParameterDataType.Marker:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown types throw.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Unsupported types are refused.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateParameter'", dataType));

            // Returned without a default set.
            return parameter;
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and range limits (with 'interval' constraint checking), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="minValue">The constraint interval minimum value</param>
        /// <param name="maxValue">The constraint interval maximum value</param>
        public static IParameter CreateParameter(string name, DataType dataType, int rank, object minValue, object maxValue)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateParameter(name, paramDataType, rank, minValue, maxValue);
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and range limits (with 'interval' constraint checking)
        /// using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="minValue">The constraint interval minimum value</param>
        /// <param name="maxValue">The constraint interval maximum value</param>
        public static IParameter CreateScalarParameter(string name, DataType dataType, object minValue, object maxValue)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateScalarParameter(name, paramDataType, minValue, maxValue);
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and range limits (with 'interval' constraint checking)
        /// using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="minValue">The constraint interval minimum value</param>
        /// <param name="maxValue">The constraint interval maximum value</param>
        public static IParameter CreateVectorParameter(string name, DataType dataType, object minValue, object maxValue)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateVectorParameter(name, paramDataType, minValue, maxValue);
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and stepped list limits (with 'stepped list' constraint)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="listType">The stepped list type</param>
        /// <param name="minValue">The constraint stepped list minimum value</param>
        /// <param name="maxValue">The constraint stepped list maximum value (note: the 'maximum value' is not guaranteed to be included in the sequence of valid list values, depending upon the interval)</param>
        /// <param name="step">The constraint stepped list interval; the step applied to the 'minValue' to generate subsequent list values</param>
        public static IParameter CreateParameter(string name, ParameterDataType dataType, int rank, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Rank dispatch for stepped-list parameters.
            switch (rank)
            {
                case 0:
                    // Scalar stepped list.
                    return CreateScalarParameter(name, dataType, listType, minValue, maxValue, step);
                case 1:
                    // Vector stepped list.
                    return CreateVectorParameter(name, dataType, listType, minValue, maxValue, step);
                default:
                    // Unsupported rank.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and stepped list limits (with 'stepped list' constraint)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="listType">The stepped list type</param>
        /// <param name="minValue">The constraint stepped list minimum value</param>
        /// <param name="maxValue">The constraint stepped list maximum value (note: the 'maximum value' is not guaranteed to be included in the sequence of valid list values, depending upon the interval)</param>
        /// <param name="step">The constraint stepped list interval; the step applied to the 'minValue' to generate subsequent list values</param>
        public static IParameter CreateScalarParameter(string name, ParameterDataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Create actual parameter
            IParameter parameter = null;

            // Create value domain
            switch (dataType)
            {
                ///////////////////
                // Object types
                ///////////////////
                case ParameterDataType.Object:
                    // Each stepped branch builds its list from min, max, step and listType.
                    IValueDomain valueDomain1 = new ValueDomain(dataType);
                    // maxValue need not be one of the generated values.
                    valueDomain1.Elements.Add(new ValueDomainSteppedList(valueDomain1, "Stepped", listType, minValue, maxValue, step));
                    // Standard format.
                    IValueFormat valueFormat1 = new ValueFormatStandard(valueDomain1, "Standard Format");
                    valueDomain1.ValueFormats.Add(valueFormat1);
                    // "G" output.
                    valueDomain1.FormatOutput = "G";
                    // Object types have a special constructor to allow default value to be set
                    parameter = new ParameterObject(name, valueDomain1, minValue);
                    // Boolean is next.
                    break;
                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                    // A Boolean stepped list.
                    IValueDomain valueDomain2 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain2.Elements.Add(new ValueDomainSteppedList(valueDomain2, "Stepped", listType, minValue, maxValue, step));
                    IValueFormat valueFormat2 = new ValueFormatStandard(valueDomain2, "Standard Format");
                    valueDomain2.ValueFormats.Add(valueFormat2);
                    // "G" output.
                    valueDomain2.FormatOutput = "G";

                    // Give default value a positive value where possible
                    bool defaultValue = false;
                    // Only minValue is used for the default; maxValue is converted but never read.
                    bool minValueBool = ParameterUtil.ValueToBoolean(minValue);
                    // The converted maxValue is not used.
                    bool maxValueBool = ParameterUtil.ValueToBoolean(maxValue);
                    // Makes the default true only when the list starts at true.
                    if (minValueBool == true)
                    {
                        // Takes the true start.
                        defaultValue = minValueBool;
                    }

                    // Built with the chosen default.
                    parameter = new ParameterBoolean(name, valueDomain2, defaultValue);
                    // The integer types follow.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Int16:
                    {
                        // An Int16 stepped list.
                        IValueDomain valueDomain5 = new ValueDomain(dataType);
                        // The list is kept in a local so it can be searched below.
                        ValueDomainSteppedList steppedList5 = new ValueDomainSteppedList(valueDomain5, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain before the search.
                        valueDomain5.Elements.Add(steppedList5);
                        // Standard format.
                        IValueFormat valueFormat5 = new ValueFormatStandard(valueDomain5, "Standard Format");
                        valueDomain5.ValueFormats.Add(valueFormat5);
                        // "G" output.
                        valueDomain5.FormatOutput = "G";
                        // Nearest to find default nearest value to zero, choosing one of the end values
                        // if the single element is outside the interval.
                        object actual5 = steppedList5.Find((short)0, ParameterAdjust.Nearest);
                        // The search key is a short 0 so that it compares with the list's Int16
                        // values.
                        short value5 = ParameterUtil.ValueToInt16(actual5);
                        // Built with the value found.
                        parameter = new ParameterInt16(name, valueDomain5, value5);
                        // Int32 is next.
                        break; 
                    }
                // Int32 uses the same search for the value nearest zero.
                case ParameterDataType.Int32:
                    {
                        // An Int32 stepped list.
                        IValueDomain valueDomain7 = new ValueDomain(dataType);
                        // Kept in a local for the search.
                        ValueDomainSteppedList steppedList7 = new ValueDomainSteppedList(valueDomain7, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain.
                        valueDomain7.Elements.Add(steppedList7);
                        // Standard format.
                        IValueFormat valueFormat7 = new ValueFormatStandard(valueDomain7, "Standard Format");
                        valueDomain7.ValueFormats.Add(valueFormat7);
                        // "G" output.
                        valueDomain7.FormatOutput = "G";
                        // Nearest to find default nearest value to zero, choosing one of the end values
                        // if the single element is outside the interval.
                        object actual7 = steppedList7.Find(0, ParameterAdjust.Nearest);
                        // The found object is converted to Int32.
                        int value7 = ParameterUtil.ValueToInt32(actual7);
                        // Built with the value found.
                        parameter = new ParameterInt32(name, valueDomain7, value7);
                        // Int64 is next.
                        break; 
                    }
                // Int64 uses the same search.
                case ParameterDataType.Int64:
                    {
                        // An Int64 stepped list.
                        IValueDomain valueDomain8 = new ValueDomain(dataType);
                        // Kept in a local for the search.
                        ValueDomainSteppedList steppedList8 = new ValueDomainSteppedList(valueDomain8, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain.
                        valueDomain8.Elements.Add(steppedList8);
                        // Standard format.
                        IValueFormat valueFormat8 = new ValueFormatStandard(valueDomain8, "Standard Format");
                        valueDomain8.ValueFormats.Add(valueFormat8);
                        // "G" output.
                        valueDomain8.FormatOutput = "G";
                        // Nearest to find default nearest value to zero, choosing one of the end values
                        // if the single element is outside the interval.
                        object actual8 = steppedList8.Find(0L, ParameterAdjust.Nearest);
                        // The search key 0L matches the list's Int64 values.
                        Int64 value8 = ParameterUtil.ValueToInt64(actual8);
                        // Built with the value found.
                        parameter = new ParameterInt64(name, valueDomain8, value8);
                        // The real types follow.
                        break; 
                    }
                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                    {
                        // A Single stepped list.
                        IValueDomain valueDomain11 = new ValueDomain(dataType);
                        // Kept in a local for the search.
                        ValueDomainSteppedList steppedList11 = new ValueDomainSteppedList(valueDomain11, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain.
                        valueDomain11.Elements.Add(steppedList11);
                        // Standard format.
                        IValueFormat valueFormat11 = new ValueFormatStandard(valueDomain11, "Standard Format");
                        valueDomain11.ValueFormats.Add(valueFormat11);
                        // "G" output.
                        valueDomain11.FormatOutput = "G";
                        // Nearest to find default nearest value to zero, choosing one of the end values
                        // if the single element is outside the interval.
                        object actual11 = steppedList11.Find(0f, ParameterAdjust.Nearest);
                        // The search key 0f matches Single values.
                        float value11 = ParameterUtil.ValueToSingle(actual11);
                        // Built with the value found.
                        parameter = new ParameterSingle(name, valueDomain11, value11);
                        // Double is next.
                        break; 
                    }
                // Double uses the same search.
                case ParameterDataType.Double:
                    {
                        // A Double stepped list.
                        IValueDomain valueDomain12 = new ValueDomain(dataType);
                        // Kept in a local for the search.
                        ValueDomainSteppedList steppedList12 = new ValueDomainSteppedList(valueDomain12, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain.
                        valueDomain12.Elements.Add(steppedList12);
                        // Standard format.
                        IValueFormat valueFormat12 = new ValueFormatStandard(valueDomain12, "Standard Format");
                        valueDomain12.ValueFormats.Add(valueFormat12);
                        // "G" output.
                        valueDomain12.FormatOutput = "G";
                        // Nearest to find default nearest value to zero, choosing one of the end values
                        // if the single element is outside the interval.
                        object actual12 = steppedList12.Find(0d, ParameterAdjust.Nearest);
                        // The search key 0d matches Double values.
                        double value12 = ParameterUtil.ValueToDouble(actual12);
                        // Built with the value found.
                        parameter = new ParameterDouble(name, valueDomain12, value12);
                        // The date and time types follow.
                        break;
                    }
                ///////////////////
                // Date and time types
                ///////////////////
                case ParameterDataType.DateTime:
                    {
                        // A DateTime stepped list.
                        IValueDomain valueDomain13 = new ValueDomain(dataType);
                        // Kept in a local so it can be scanned.
                        ValueDomainSteppedList steppedList13 = new ValueDomainSteppedList(valueDomain13, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain.
                        valueDomain13.Elements.Add(steppedList13);
                        // Standard format.
                        IValueFormat valueFormat13 = new ValueFormatStandard(valueDomain13, "Standard Format");
                        valueDomain13.ValueFormats.Add(valueFormat13);
                        // "G" output.
                        valueDomain13.FormatOutput = "G";
                        // DateTime.MinValue is the starting target, playing the part of zero.
                        DateTime defaultDateTimeValue = DateTime.MinValue;
                        // The scan runs only when MinValue is not itself in the list.
                        if (!steppedList13.Exist(defaultDateTimeValue))
                        {
                            //Need same code as IValueDomainSteppedList.Find(), but with 'Nearest' option
                            IValueDomainListCollection coll = steppedList13.List;
                            // The scan assumes the list is in ascending order.
                            int collCount = coll.Count;
                            // -1 means no element has been passed yet.
                            int returnIndex = -1;
                            // Tracks the last element below the target, or stops at the first one
                            // above it.
                            for (int index = 0; index < collCount; index++)
                            {
                                int boolComp;
                                // Compares each list element with the target for this data type.
                                boolComp = ParameterUtil.Compare(dataType, coll[index].Value, defaultDateTimeValue,
                                                                 "ParameterFactory.CreateScalarParameter");
                                // Element below the target: remember it and keep going.
                                if (boolComp < 0)
                                {
                                    // The last smaller element seen so far.
                                    returnIndex = index;
                                    // Continues to the next element.
                                    continue;
                                }
                                // The first element above the target.
                                if (boolComp > 0)
                                {
                                    // Break out, as all remaining elements are greater than the search argument    
                                    if (returnIndex >= 0)
                                        break;
                                    // With no smaller element yet, this first larger one becomes
                                    // the result. For MinValue every element is larger, so the
                                    // result is the first element.
                                    returnIndex = index;
                                    // Stops the scan.
                                    break;
                                }
                            }
                            //If exact not found then we've found the nearest
                            defaultDateTimeValue = ParameterUtil.ValueToDateTime(coll[returnIndex].Value);
                        }
                        // Built with MinValue or the list element that was found; an empty list
                        // leaves returnIndex at -1, and the indexer call above then fails.
                        parameter = new ParameterDateTime(name, valueDomain13, defaultDateTimeValue);
                        // DateTimeZone is next.
                        break;
                    }

                // DateTimeZone uses the same scan.
                case ParameterDataType.DateTimeZone:
                    {
                        // A DateTimeZone stepped list.
                        IValueDomain valueDomain16 = new ValueDomain(dataType);
                        // Kept in a local for the scan.
                        ValueDomainSteppedList steppedList16 = new ValueDomainSteppedList(valueDomain16, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain.
                        valueDomain16.Elements.Add(steppedList16);
                        // Standard format.
                        IValueFormat valueFormat16 = new ValueFormatStandard(valueDomain16, "Standard Format");
                        valueDomain16.ValueFormats.Add(valueFormat16);
                        // "G" output.
                        valueDomain16.FormatOutput = "G";
                        // The target is MinValue in the current zone, with the current
                        // daylight-saving state.
                        DateTimeZone defaultDateTimeZoneValue = new DateTimeZone(DateTime.MinValue, BKTimeZone.CurrentTimeZone, BKTimeZone.DaylightSavingsActive);
                        // The scan runs only when the target is not in the list.
                        if (!steppedList16.Exist(defaultDateTimeZoneValue))
                        {
                            //Need same code as IValueDomainSteppedList.Find(), but with 'Nearest' option
                            IValueDomainListCollection coll = steppedList16.List;
                            // Assumes ascending order.
                            int collCount = coll.Count;
                            // -1 means no element has been passed yet.
                            int returnIndex = -1;
                            // Looks for the last element below the target or the first one above
                            // it.
                            for (int index = 0; index < collCount; index++)
                            {
                                int boolComp;
                                // Compares using DateTimeZone ordering.
                                boolComp = ParameterUtil.Compare(dataType, coll[index].Value, defaultDateTimeZoneValue,
                                                                 "ParameterFactory.CreateScalarParameter");
                                // Element below the target.
                                if (boolComp < 0)
                                {
                                    // Remembered.
                                    returnIndex = index;
                                    // Continues.
                                    continue;
                                }
                                // Element above the target.
                                if (boolComp > 0)
                                {
                                    // Break out, as all remaining elements are greater than the search argument    
                                    if (returnIndex >= 0)
                                        break;
                                    // With no smaller element yet, this one is taken.
                                    returnIndex = index;
                                    // Stops the scan.
                                    break;
                                }
                            }
                            //If exact not found then we've found the nearest
                            defaultDateTimeZoneValue = coll[returnIndex].Value as DateTimeZone;
                        }
                        // "as" on the element may pass null if it is not a DateTimeZone.
                        parameter = new ParameterDateTimeZone(name, valueDomain16, defaultDateTimeZoneValue);
                        // TimeSpan is next.
                        break;
                    }

                // TimeSpan uses the same scan.
                case ParameterDataType.TimeSpan:
                    {
                        // A TimeSpan stepped list.
                        IValueDomain valueDomain14 = new ValueDomain(dataType);
                        // Kept in a local for the scan.
                        ValueDomainSteppedList steppedList14 = new ValueDomainSteppedList(valueDomain14, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain.
                        valueDomain14.Elements.Add(steppedList14);
                        // Standard format.
                        IValueFormat valueFormat14 = new ValueFormatStandard(valueDomain14, "Standard Format");
                        valueDomain14.ValueFormats.Add(valueFormat14);
                        // "G" output.
                        valueDomain14.FormatOutput = "G";
                        // TimeSpan.MinValue is the target.
                        TimeSpan defaultTSValue = TimeSpan.MinValue;
                        // The scan runs only when the target is missing from the list.
                        if (!steppedList14.Exist(defaultTSValue))
                        {
                            //Need same code as IValueDomainSteppedList.Find(), but with 'Nearest' option
                            IValueDomainListCollection coll = steppedList14.List;
                            // Assumes ascending order.
                            int collCount = coll.Count;
                            // -1 means no element has been passed yet.
                            int returnIndex = -1;
                            // The same nearest-element scan as above.
                            for (int index = 0; index < collCount; index++)
                            {
                                int boolComp;
                                // Compares TimeSpan values.
                                boolComp = ParameterUtil.Compare(dataType, coll[index].Value, defaultTSValue,
                                                                 "ParameterFactory.CreateScalarParameter");
                                // Element below the target.
                                if (boolComp < 0)
                                {
                                    // Remembered.
                                    returnIndex = index;
                                    // Continues.
                                    continue;
                                }
                                // Element above the target.
                                if (boolComp > 0)
                                {
                                    // Break out, as all remaining elements are greater than the search argument    
                                    if (returnIndex >= 0)
                                        break;
                                    // With no smaller element yet, this one is taken.
                                    returnIndex = index;
                                    // Stops the scan.
                                    break;
                                }
                            }
                            //If exact not found then we've found the nearest
                            defaultTSValue = ParameterUtil.ValueToTimeSpan(coll[returnIndex].Value);
                        }
                        // An empty list fails at the indexer before this point is reached.
                        parameter = new ParameterTimeSpan(name, valueDomain14, defaultTSValue);
                        // String is next.
                        break;
                    }

                ///////////////////
                // Character
                ///////////////////
                case ParameterDataType.String:
                    {
                        // A String stepped list.
                        IValueDomain valueDomain15 = new ValueDomain(dataType);
                        // Kept in a local for the scan.
                        ValueDomainSteppedList steppedList15 = new ValueDomainSteppedList(valueDomain15, "Stepped", listType, minValue, maxValue, step);
                        // Added to the domain.
                        valueDomain15.Elements.Add(steppedList15);
                        // Standard format.
                        IValueFormat valueFormat15 = new ValueFormatStandard(valueDomain15, "Standard Format");
                        valueDomain15.ValueFormats.Add(valueFormat15);
                        // "G" output.
                        valueDomain15.FormatOutput = "G";
                        // Nearest to find default nearest value to "", choosing one of the end values
                        // if the single element is outside the interval.
                        string defaultStringValue = "";
                        // The scan runs only when the empty string is not a list member.
                        if (!steppedList15.Exist(defaultStringValue))
                        {
                            //Need same code as IValueDomainSteppedList.Find(), but with 'Nearest' option
                            IValueDomainListCollection coll = steppedList15.List;
                            // Assumes ascending order.
                            int collCount = coll.Count;
                            // -1 means no element has been passed yet.
                            int returnIndex = -1;
                            // Looks for the nearest element around "".
                            for (int index = 0; index < collCount; index++)
                            {
                                int boolComp;
                                // Compares strings for this data type.
                                boolComp = ParameterUtil.Compare(dataType, coll[index].Value, defaultStringValue,
                                                                 "ParameterFactory.CreateScalarParameter");
                                // Element below "".
                                if (boolComp < 0)
                                {
                                    // Remembered.
                                    returnIndex = index;
                                    // Continues.
                                    continue;
                                }
                                // Element above "".
                                if (boolComp > 0)
                                {
                                    // Break out, as all remaining elements are greater than the search argument    
                                    if (returnIndex >= 0)
                                        break;
                                    // With no smaller element yet, this one is taken.
                                    returnIndex = index;
                                    // Stops the scan.
                                    break;
                                }
                            }
                            //If exact not found then we've found the nearest
                            defaultStringValue = ParameterUtil.ValueToString(coll[returnIndex].Value);
                        }
                        // Built with "" or the element that was found.
                        parameter = new ParameterString(name, valueDomain15, defaultStringValue);
                        // The unsupported types follow.
                        break;
                    }
                // No stepped-list scalar exists for these types.
                case ParameterDataType.Char:
                case ParameterDataType.Byte:
                case ParameterDataType.Decimal:
                case ParameterDataType.Enum:
                case ParameterDataType.Array:
                case ParameterDataType.Marker:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown types throw.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Unsupported types are refused.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateParameter'", dataType));

            // Returned with its stepped domain.
            return parameter;
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and stepped list limits (with 'stepped list' constraint)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="listType">The stepped list type</param>
        /// <param name="minValue">The constraint stepped list minimum value</param>
        /// <param name="maxValue">The constraint stepped list maximum value (note: the 'maximum value' is not guaranteed to be included in the sequence of valid list values, depending upon the interval)</param>
        /// <param name="step">The constraint stepped list interval; the step applied to the 'minValue' to generate subsequent list values</param>
        public static IParameter CreateVectorParameter(string name, ParameterDataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Create actual parameter
            IParameter parameter = null;

            // Create value domain
            switch (dataType)
            {
                ///////////////////
                // Object types
                ///////////////////
                case ParameterDataType.Object:
                    // An object vector with a stepped list.
                    IValueDomain valueDomain1 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain1.Elements.Add(new ValueDomainSteppedList(valueDomain1, "Stepped", listType, minValue, maxValue, step));
                    IValueFormat valueFormat1 = new ValueFormatStandard(valueDomain1, "Standard Format");
                    valueDomain1.ValueFormats.Add(valueFormat1);
                    // "G" output.
                    valueDomain1.FormatOutput = "G";
                    // No default.
                    parameter = new ParameterVectorObject(name, valueDomain1);
                    // Boolean is next.
                    break;
                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                    // The Boolean and later vector branches get no format and no default.
                    IValueDomain valueDomain2 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain2.Elements.Add(new ValueDomainSteppedList(valueDomain2, "Stepped", listType, minValue, maxValue, step));
                    // A Boolean vector.
                    parameter = new ParameterVectorBoolean(name, valueDomain2);
                    // The integer types follow.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Int16:
                    // An Int16 stepped vector.
                    IValueDomain valueDomain5 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain5.Elements.Add(new ValueDomainSteppedList(valueDomain5, "Stepped", listType, minValue, maxValue, step));
                    // No default.
                    parameter = new ParameterVectorInt16(name, valueDomain5);
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                    // An Int32 stepped vector.
                    IValueDomain valueDomain7 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain7.Elements.Add(new ValueDomainSteppedList(valueDomain7, "Stepped", listType, minValue, maxValue, step));
                    // No default.
                    parameter = new ParameterVectorInt32(name, valueDomain7);
                    // Int64 is next.
                    break;

                case ParameterDataType.Int64:
                    // An Int64 stepped vector.
                    IValueDomain valueDomain8 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain8.Elements.Add(new ValueDomainSteppedList(valueDomain8, "Stepped", listType, minValue, maxValue, step));
                    // No default.
                    parameter = new ParameterVectorInt64(name, valueDomain8);
                    // The real types follow.
                    break;

                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                    // A Single stepped vector.
                    IValueDomain valueDomain11 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain11.Elements.Add(new ValueDomainSteppedList(valueDomain11, "Stepped", listType, minValue, maxValue, step));
                    // No default.
                    parameter = new ParameterVectorSingle(name, valueDomain11);
                    // Double is next.
                    break;

                case ParameterDataType.Double:
                    // A Double stepped vector.
                    IValueDomain valueDomain12 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain12.Elements.Add(new ValueDomainSteppedList(valueDomain12, "Stepped", listType, minValue, maxValue, step));
                    // No default.
                    parameter = new ParameterVectorDouble(name, valueDomain12);
                    // String is next.
                    break;
 
                ///////////////////
                // Character
                ///////////////////
                case ParameterDataType.String:
                    // A String stepped vector.
                    IValueDomain valueDomain15 = new ValueDomain(dataType);
                    // The stepped list is built from the given bounds.
                    valueDomain15.Elements.Add(new ValueDomainSteppedList(valueDomain15, "Stepped", listType, minValue, maxValue, step));
                    // No default.
                    parameter = new ParameterVectorString(name, valueDomain15);
                    // The unsupported types follow.
                    break;

                // No stepped vector exists for these types.
                case ParameterDataType.Char:
                case ParameterDataType.Byte:
                case ParameterDataType.Decimal:
                case ParameterDataType.Enum:
                case ParameterDataType.DateTime:
                case ParameterDataType.DateTimeZone:
                case ParameterDataType.TimeSpan:
                case ParameterDataType.Array:
                case ParameterDataType.Marker:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown types throw.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Unsupported types are refused.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateParameter'", dataType));

            // Returned without a default set.
            return parameter;
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and stepped list limits (with 'stepped list' constraint), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="listType">The stepped list type</param>
        /// <param name="minValue">The constraint stepped list minimum value</param>
        /// <param name="maxValue">The constraint stepped list maximum value (note: the 'maximum value' is not guaranteed to be included in the sequence of valid list values, depending upon the interval)</param>
        /// <param name="step">The constraint stepped list interval; the step applied to the 'minValue' to generate subsequent list values</param>
        public static IParameter CreateParameter(string name, DataType dataType, int rank, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateParameter(name, paramDataType, rank, listType, minValue, maxValue, step);
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and stepped list limits (with 'stepped list' constraint), using the old 
        /// '<see>PRIROLOR.Platform.Data.DataType</see>
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="listType">The stepped list type</param>
        /// <param name="minValue">The constraint stepped list minimum value</param>
        /// <param name="maxValue">The constraint stepped list maximum value (note: the 'maximum value' is not guaranteed to be included in the sequence of valid list values, depending upon the interval)</param>
        /// <param name="step">The constraint stepped list interval; the step applied to the 'minValue' to generate subsequent list values</param>
        public static IParameter CreateScalarParameter(string name, DataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateScalarParameter(name, paramDataType, listType, minValue, maxValue, step);
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and stepped list limits (with 'stepped list' constraint), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="listType">The stepped list type</param>
        /// <param name="minValue">The constraint stepped list minimum value</param>
        /// <param name="maxValue">The constraint stepped list maximum value (note: the 'maximum value' is not guaranteed to be included in the sequence of valid list values, depending upon the interval)</param>
        /// <param name="step">The constraint stepped list interval; the step applied to the 'minValue' to generate subsequent list values</param>
        public static IParameter CreateVectorParameter(string name, DataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateVectorParameter(name, paramDataType, listType, minValue, maxValue, step);
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and constant values list (with 'explicit list' constraint checking)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="values">The constraint list of allowable values</param>
        public static IParameter CreateParameter(string name, ParameterDataType dataType, int rank, params object[] values)
        {
            // Rank dispatch for explicit-list parameters.
            switch (rank)
            {
                case 0:
                    // Scalar list.
                    return CreateScalarParameter(name, dataType, values);
                case 1:
                    // Vector list.
                    return CreateVectorParameter(name, dataType, values);
                default:
                    // Unsupported rank.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and constant values list (with 'explicit list' constraint checking)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="values">The constraint list of allowable values</param>
        public static IParameter CreateScalarParameter(string name, ParameterDataType dataType, params object[] values)
        {
            // Create actual parameter
            IParameter parameter = null;

            // A null list is refused; an empty list gets through, and indexing values[0] below
            // then throws.
            if (values == null)
                throw new ArgumentNullException("values", "ParameterFactory.CreateScalarParameter(string, ParameterDataType, params object[]) - the list of values must not be 'null'");
            

            // Create value domain
            switch (dataType)
            {
                ///////////////////
                // Object types
                ///////////////////
                case ParameterDataType.Object:
                    // An object explicit list.
                    IValueDomain valueDomain_1 = new ValueDomain(dataType);
                    // The list holds exactly the values supplied.
                    valueDomain_1.Elements.Add(new ValueDomainExplicitList(valueDomain_1, "List", values));
                    // Standard format.
                    IValueFormat valueFormat_1 = new ValueFormatStandard(valueDomain_1, "Standard Format");
                    valueDomain_1.ValueFormats.Add(valueFormat_1);
                    // "G" output.
                    valueDomain_1.FormatOutput = "G";
                    // The first supplied value is the default, so the caller's order decides it.
                    parameter = new ParameterObject(name,valueDomain_1, values[0]);
                    // Boolean is next.
                    break;
                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                    // A Boolean explicit list.
                    IValueDomain valueDomain = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain.Elements.Add(new ValueDomainExplicitList(valueDomain, "List", values));
                    // Standard format.
                    IValueFormat valueFormat = new ValueFormatStandard(valueDomain, "Standard Format");
                    valueDomain.ValueFormats.Add(valueFormat);
                    // "G" output.
                    valueDomain.FormatOutput = "G";
                    // The default is the first value converted to Boolean.
                    parameter = new ParameterBoolean(name, valueDomain, ParameterUtil.ValueToBoolean(values[0]));
                    // The integer types follow.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Int16:
                    // An Int16 explicit list.
                    IValueDomain valueDomain1 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain1.Elements.Add(new ValueDomainExplicitList(valueDomain1, "List", values));
                    // Standard format.
                    IValueFormat valueFormat1 = new ValueFormatStandard(valueDomain1, "Standard Format");
                    valueDomain1.ValueFormats.Add(valueFormat1);
                    // "G" output.
                    valueDomain1.FormatOutput = "G";
                    // The first value converted to Int16.
                    parameter = new ParameterInt16(name, valueDomain1, ParameterUtil.ValueToInt16(values[0]));
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                    // An Int32 explicit list.
                    IValueDomain valueDomain2 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain2.Elements.Add(new ValueDomainExplicitList(valueDomain2, "List", values));
                    // Standard format.
                    IValueFormat valueFormat2 = new ValueFormatStandard(valueDomain2, "Standard Format");
                    valueDomain2.ValueFormats.Add(valueFormat2);
                    // "G" output.
                    valueDomain2.FormatOutput = "G";
                    // The first value converted to Int32.
                    parameter = new ParameterInt32(name, valueDomain2, ParameterUtil.ValueToInt32(values[0]));
                    // Int64 is next.
                    break;

                case ParameterDataType.Int64:
                    // An Int64 explicit list.
                    IValueDomain valueDomain3 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain3.Elements.Add(new ValueDomainExplicitList(valueDomain3, "List", values));
                    // Standard format.
                    IValueFormat valueFormat3 = new ValueFormatStandard(valueDomain3, "Standard Format");
                    valueDomain3.ValueFormats.Add(valueFormat3);
                    // "G" output.
                    valueDomain3.FormatOutput = "G";
                    // The first value converted to Int64.
                    parameter = new ParameterInt64(name, valueDomain3, ParameterUtil.ValueToInt64(values[0]));
                    // Enum is next.
                    break;

                // Enum is supported through explicit lists only; CreateScalarEnumParameter(string,
                // Type) ends up here.
                case ParameterDataType.Enum:
                    // An enum domain.
                    IValueDomain valueDomain4 = new ValueDomain(dataType);
                    // Enum values go in an enum list, not a plain explicit list.
                    valueDomain4.Elements.Add(new ValueDomainEnumList(valueDomain4, "Enum", values));
                    // Standard format.
                    IValueFormat valueFormat4 = new ValueFormatStandard(valueDomain4, "Standard Format");
                    valueDomain4.ValueFormats.Add(valueFormat4);
                    // "G" prints names.
                    valueDomain4.FormatOutput = "G";
                    // The first value is the default.
                    parameter = new ParameterEnum(name, valueDomain4, ParameterUtil.ValueToEnum(values[0]));
                    // The real types follow.
                    break;

                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                    // A Single explicit list.
                    IValueDomain valueDomain5 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain5.Elements.Add(new ValueDomainExplicitList(valueDomain5, "List", values));
                    // Standard format.
                    IValueFormat valueFormat5 = new ValueFormatStandard(valueDomain5, "Standard Format");
                    valueDomain5.ValueFormats.Add(valueFormat5);
                    // "G" output.
                    valueDomain5.FormatOutput = "G";
                    // The first value converted to Single.
                    parameter = new ParameterSingle(name, valueDomain5, ParameterUtil.ValueToSingle(values[0]));
                    // Double is next.
                    break;

                case ParameterDataType.Double:
                    // A Double explicit list.
                    IValueDomain valueDomain6 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain6.Elements.Add(new ValueDomainExplicitList(valueDomain6, "List", values));
                    // Standard format.
                    IValueFormat valueFormat6 = new ValueFormatStandard(valueDomain6, "Standard Format");
                    valueDomain6.ValueFormats.Add(valueFormat6);
                    // "G" output.
                    valueDomain6.FormatOutput = "G";
                    // The first value converted to Double.
                    parameter = new ParameterDouble(name, valueDomain6, ParameterUtil.ValueToDouble(values[0]));
                    // The date and time types follow.
                    break;

                ///////////////////
                // Date and time types
                ///////////////////
                case ParameterDataType.DateTime:
                    // A DateTime explicit list.
                    IValueDomain valueDomain7 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain7.Elements.Add(new ValueDomainExplicitList(valueDomain7, "List", values));
                    // Standard format.
                    IValueFormat valueFormat7 = new ValueFormatStandard(valueDomain7, "Standard Format");
                    valueDomain7.ValueFormats.Add(valueFormat7);
                    // "G" output.
                    valueDomain7.FormatOutput = "G";
                    // The first value converted to DateTime.
                    parameter = new ParameterDateTime(name, valueDomain7, ParameterUtil.ValueToDateTime(values[0]));
                    // DateTimeZone is next.
                    break;

                case ParameterDataType.DateTimeZone:
                    // A DateTimeZone explicit list.
                    IValueDomain valueDomain10 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain10.Elements.Add(new ValueDomainExplicitList(valueDomain10, "List", values));
                    // Standard format.
                    IValueFormat valueFormat10 = new ValueFormatStandard(valueDomain10, "Standard Format");
                    valueDomain10.ValueFormats.Add(valueFormat10);
                    // "G" output.
                    valueDomain10.FormatOutput = "G";
                    // The first value cast with "as", so a non-DateTimeZone passes null.
                    parameter = new ParameterDateTimeZone(name, valueDomain10, values[0] as DateTimeZone);
                    // TimeSpan is next.
                    break;

                case ParameterDataType.TimeSpan:
                    // A TimeSpan explicit list.
                    IValueDomain valueDomain8 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain8.Elements.Add(new ValueDomainExplicitList(valueDomain8, "List", values));
                    // Standard format.
                    IValueFormat valueFormat8 = new ValueFormatStandard(valueDomain8, "Standard Format");
                    valueDomain8.ValueFormats.Add(valueFormat8);
                    // "G" output.
                    valueDomain8.FormatOutput = "G";
                    // The first value converted to TimeSpan.
                    parameter = new ParameterTimeSpan(name, valueDomain8, ParameterUtil.ValueToTimeSpan(values[0]));
                    // String is next.
                    break;

                ///////////////////
                // Character
                ///////////////////
                case ParameterDataType.String:
                    // A String explicit list.
                    IValueDomain valueDomain9 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain9.Elements.Add(new ValueDomainExplicitList(valueDomain9, "List", values));
                    // Standard format.
                    IValueFormat valueFormat9 = new ValueFormatStandard(valueDomain9, "Standard Format");
                    valueDomain9.ValueFormats.Add(valueFormat9);
                    // "G" output.
                    valueDomain9.FormatOutput = "G";
                    // The first value converted to String.
                    parameter = new ParameterString(name, valueDomain9, ParameterUtil.ValueToString(values[0]));
                    // The unsupported types follow.
                    break;

                // No explicit-list scalar exists for these types.
                case ParameterDataType.Char:
                case ParameterDataType.Byte:
                case ParameterDataType.Decimal:
                case ParameterDataType.Array:
                case ParameterDataType.Marker:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown types, Parameter among them, throw.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Unsupported types are refused.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateParameter'", dataType));

            // Returned with the first listed value as its default.
            return parameter;
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and constant values list (with 'explicit list' constraint checking)
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="values">The constraint list of allowable values</param>
        public static IParameter CreateVectorParameter(string name, ParameterDataType dataType, params object[] values)
        {
            // Create actual parameter
            IParameter parameter = null;

            // Null is refused; an empty list gives a domain that no element can satisfy.
            if (values == null)
                throw new ArgumentNullException("values", "ParameterFactory.CreateVectorParameter(string, ParameterDataType, params object[]) - the list of values must not be 'null'");
   
            // Create value valueDomain
            switch (dataType)
            {
                ///////////////////
                // Object types
                ///////////////////
                case ParameterDataType.Object:
                    // An object vector list; only the Enum branch below gets a format.
                    IValueDomain valueDomain = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain.Elements.Add(new ValueDomainExplicitList(valueDomain, "List", values));
                    // No default.
                    parameter = new ParameterVectorObject(name, valueDomain);
                    // Boolean is next.
                    break;
                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                    // A Boolean vector list.
                    IValueDomain valueDomain1 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain1.Elements.Add(new ValueDomainExplicitList(valueDomain1, "List", values));
                    // No default.
                    parameter = new ParameterVectorBoolean(name, valueDomain1);
                    // The integer types follow.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Int16:
                    // An Int16 vector list.
                    IValueDomain valueDomain2 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain2.Elements.Add(new ValueDomainExplicitList(valueDomain2, "List", values));
                    // No default.
                    parameter = new ParameterVectorInt16(name, valueDomain2);
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                    // An Int32 vector list.
                    IValueDomain valueDomain3 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain3.Elements.Add(new ValueDomainExplicitList(valueDomain3, "List", values));
                    // No default.
                    parameter = new ParameterVectorInt32(name, valueDomain3);
                    // Int64 is next.
                    break;

                case ParameterDataType.Int64:
                    // An Int64 vector list.
                    IValueDomain valueDomain4 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain4.Elements.Add(new ValueDomainExplicitList(valueDomain4, "List", values));
                    // No default.
                    parameter = new ParameterVectorInt64(name, valueDomain4);
                    // Enum is next.
                    break;

                // Enum vectors use an enum list and are the only vector branch here given a
                // format.
                case ParameterDataType.Enum:
                    // An enum domain.
                    IValueDomain valueDomain5 = new ValueDomain(dataType);
                    // An enum list.
                    valueDomain5.Elements.Add(new ValueDomainEnumList(valueDomain5, "Enum", values));
                    // Standard format.
                    IValueFormat valueFormat5 = new ValueFormatStandard(valueDomain5, "Standard Format");
                    valueDomain5.ValueFormats.Add(valueFormat5);
                    // "G" prints names.
                    valueDomain5.FormatOutput = "G";
                    // No default; the generic enum creator sets one itself.
                    parameter = new ParameterVectorEnum(name, valueDomain5);
                    // The real types follow.
                    break;

                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                    // A Single vector list.
                    IValueDomain valueDomain6 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain6.Elements.Add(new ValueDomainExplicitList(valueDomain6, "List", values));
                    // No default.
                    parameter = new ParameterVectorSingle(name, valueDomain6);
                    // Double is next.
                    break;

                case ParameterDataType.Double:
                    // A Double vector list.
                    IValueDomain valueDomain7 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain7.Elements.Add(new ValueDomainExplicitList(valueDomain7, "List", values));
                    // No default.
                    parameter = new ParameterVectorDouble(name, valueDomain7);
                    // String is next.
                    break;
 
                ///////////////////
                // Character
                ///////////////////
                case ParameterDataType.String:
                    // A String vector list.
                    IValueDomain valueDomain8 = new ValueDomain(dataType);
                    // The listed values.
                    valueDomain8.Elements.Add(new ValueDomainExplicitList(valueDomain8, "List", values));
                    // No default.
                    parameter = new ParameterVectorString(name, valueDomain8);
                    // The unsupported types follow.
                    break;

                // No explicit-list vector exists for these types, date and time included.
                case ParameterDataType.Char:
                case ParameterDataType.Byte:
                case ParameterDataType.Decimal:
                case ParameterDataType.DateTime:
                case ParameterDataType.DateTimeZone:
                case ParameterDataType.TimeSpan:
                case ParameterDataType.Array:
                case ParameterDataType.Marker:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown types throw.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Unsupported types are refused.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateParameter'", dataType));

            // Returned without a default set.
            return parameter;
        }

        /// <summary>
        /// Generates a parameter of the specified data type, rank and constant values list (with 'explicit list' constraint checking), using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="values">The constraint list of allowable values</param>
        public static IParameter CreateParameter(string name, DataType dataType, int rank, params object[] values)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateParameter(name, paramDataType, rank, values);
        }

        /// <summary>
        /// Generates a scalar parameter of the specified data type and constant values list (with 'explicit list' constraint checking),
        /// using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="values">The constraint list of allowable values</param>
        public static IParameter CreateScalarParameter(string name, DataType dataType, params object[] values)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateScalarParameter(name, paramDataType, values);
        }

        /// <summary>
        /// Generates a vector parameter of the specified data type and constant values list (with 'explicit list' constraint checking),
        /// using the old '<see>PRIROLOR.Platform.Data.DataType</see>'
        /// enumeration.
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="dataType">The 'elemental' data type of the parameter to create - only standard elemental 'value-types' are allowed for this method</param>
        /// <param name="values">The constraint list of allowable values</param>
        public static IParameter CreateVectorParameter(string name, DataType dataType, params object[] values)
        {
            // We don't have the value format associated with a DataType (in fact the implementation
            // of a class that implements this interface can return 0) so we cannot use a <see>PRIROLOR.Platform.Data.DataType</see>
            // to determine the type of a parameter...
            ParameterDataType paramDataType = ParameterUtil.DataFormatDataType2DataType(dataType);

            // ... so instead we convert the old '<see>PRIROLOR.Platform.Data.DataType</bk>' to a '<see>ParameterDataType</see>' and call
            // that method instead, which uses the ParameterDataType exactly:
            return CreateVectorParameter(name, paramDataType, values);
        }
        #endregion
        #region Enumeration factory methods

        /// <summary>
        /// Generates an empty parameter of the specified '<see>System.Type</see>' type and rank
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="rank">The rank of the parameter (number of dimensions) - currently only scalar and vector types are supported</param>
        /// <param name="type">The (System.Type) type of elements contained in the parameter (only '<see>System.Enum</see>' types allowed, which can be queried by '<see langword="Type.IsEnum" /></param>
        public static IParameter CreateEnumParameter(string name, int rank, Type type)
        {
            // Rank dispatch for enum parameters given as a Type.
            switch (rank)
            {
                case 0:
                    // Null and non-enum checks happen in the scalar creator.
                    return CreateScalarEnumParameter(name, type);
                case 1:
                    // Null and non-enum checks happen in the vector creator.
                    return CreateVectorEnumParameter(name, type);
                default:
                    // Unsupported rank.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }

        /// <summary>
        /// Generates an empty scalar parameter of the specified '<see>System.Type</see>' type
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="type">The (System.Type) type of elements contained in the parameter (only '<see>System.Enum</see>' types allowed, which can be queried by '<see langword="Type.IsEnum" /></param>
        public static IParameter CreateScalarEnumParameter(string name, Type type)
        {
            // Check preconditions
            if (type == null)
                throw new ArgumentNullException("type", "ParameterFactory.CreateScalarEnumParameter - the 'type' argument must not be 'null'");

            // Only enum types get past this point.
            if (!type.IsEnum)
            {
                // Thrown before any values are read.
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, 
                    "ParameterFactory.CreateScalarEnumParameter - the 'type' argument must be an 'Enum' type - actual type is: '{0}'",
                    type.Name));
            }
           
            // Obtain the distinct set of values the enum type may represent
            object[] values = GetDistinctEnumValues(type);

            // Create explicit (discrete, non-conitinuous) value list from all possible distinct enumeration values
            return CreateScalarParameter(name, ParameterDataType.Enum, values);
        }

        /// <summary>
        /// Generates an empty vector parameter of the specified '<see>System.Type</see>' type
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="type">The (System.Type) type of elements contained in the parameter (only '<see>System.Enum</see>' types allowed, which can be queried by '<see langword="Type.IsEnum" /></param>
        public static IParameter CreateVectorEnumParameter(string name, Type type)
        {
            // Check preconditions
            if (type == null)
                throw new ArgumentNullException("type", "ParameterFactory.CreateVectorEnumParameter - the 'type' argument must not be 'null'");

            // Only enum types get past this point.
            if (!type.IsEnum)
            {
                // Thrown before any values are read.
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, 
                    "ParameterFactory.CreateVectorEnumParameter - the 'type' argument must be an 'Enum' type - actual type is: '{0}'",
                    type.Name));
            }
           
            // Obtain the distinct set of values the enum type may represent
            object[] values = GetDistinctEnumValues(type);

            // Create explicit (discrete, non-conitinuous) value list from all possible distinct enumeration values
            return CreateVectorParameter(name, ParameterDataType.Enum, values);
        }
        #endregion
        #region Grouping factory methods

        /// <summary>
        /// Generates an empty 'intersection' group parameter
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        public static IParameterGroup CreateGroupIntersectionParameter(string name)
        {
            // A group with no default value.
            return new ParameterGroupIntersection(name);
        }

        /// <summary>
        /// Generates an 'intersection' group parameter with default value set
        /// </summary>
        /// <param name="name">Name of the parameter to create</param>
        /// <param name="defaultValue">An instance of a class that implements the <see>IGroupIntersection</see> interface that is to be
        /// set as the default value of this parameter</param>
        public static IParameterGroup CreateGroupIntersectionParameter(string name, object defaultValue)
        {
            // defaultValue is passed on unchecked; what it must implement is up to the group's
            // constructor.
            return new ParameterGroupIntersection(name, defaultValue);
        }

        #endregion

        #region Time history factory methods
        /// <summary>
        /// Time-history parameters also support only rank 0 and rank 1; capacity is passed through
        /// unchecked.
        /// </summary>
        public static IParameterTimeHistory CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity)
        {
            // Dispatches on rank.
            switch (rank)
            {
                case 0:
                    // Scalar history.
                    return CreateScalarTimeHistoryParameter(name, dataType, capacity);
                case 1:
                    // Vector history.
                    return CreateVectorTimeHistoryParameter(name, dataType, capacity);
                default:
                    // Unsupported rank.
                    throw new ArgumentOutOfRangeException("rank", string.Format("Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", rank));
            }
        }
        
        /// <summary>
        /// Builds a scalar history for a limited set of types, with no domain elements.
        /// </summary>
        public static IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity)
        {
            // Create actual parameter
            IParameterTimeHistory parameter = null;

            // Create value domain
            switch (dataType)
            {

                ///////////////////
                // Boolean
                ///////////////////
                case ParameterDataType.Boolean:
                    // A Boolean history.
                    IValueDomain valueDomain2 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat2 = new ValueFormatStandard(valueDomain2, "Standard Format");
                    valueDomain2.ValueFormats.Add(valueFormat2);
                    // "G" output.
                    valueDomain2.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryBoolean(name, valueDomain2, capacity);
                    // The integer types follow.
                    break;
                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Int16:
                    // An Int16 history.
                    IValueDomain valueDomain5 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat5 = new ValueFormatStandard(valueDomain5, "Standard Format");
                    valueDomain5.ValueFormats.Add(valueFormat5);
                    // "G" output.
                    valueDomain5.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryInt16(name, valueDomain5, capacity);
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                    // An Int32 history.
                    IValueDomain valueDomain7 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat7 = new ValueFormatStandard(valueDomain7, "Standard Format");
                    valueDomain7.ValueFormats.Add(valueFormat7);
                    // "G" output.
                    valueDomain7.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryInt32(name, valueDomain7, capacity);
                    // The real types follow.
                    break;

                ///////////////////
                // Real types
                ///////////////////
                case ParameterDataType.Single:
                    // A Single history.
                    IValueDomain valueDomain11 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat11 = new ValueFormatStandard(valueDomain11, "Standard Format");
                    valueDomain11.ValueFormats.Add(valueFormat11);
                    // "G" output.
                    valueDomain11.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistorySingle(name, valueDomain11, capacity);
                    // Double is next.
                    break;

                case ParameterDataType.Double:
                    // A Double history.
                    IValueDomain valueDomain12 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat12 = new ValueFormatStandard(valueDomain12, "Standard Format");
                    valueDomain12.ValueFormats.Add(valueFormat12);
                    // "G" output.
                    valueDomain12.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryDouble(name, valueDomain12, capacity);
                    // The date and time types follow.
                    break;

                ///////////////////
                // Date and time types
                ///////////////////
                case ParameterDataType.DateTime:
                    // A DateTime history.
                    IValueDomain valueDomain13 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat13 = new ValueFormatStandard(valueDomain13, "Standard Format");
                    valueDomain13.ValueFormats.Add(valueFormat13);
                    // "G" output.
                    valueDomain13.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryDateTime(name, valueDomain13, capacity);
                    // DateTimeZone is next.
                    break;

                case ParameterDataType.DateTimeZone:
                    // A DateTimeZone history.
                    IValueDomain valueDomain16 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat16 = new ValueFormatStandard(valueDomain16, "Standard Format");
                    valueDomain16.ValueFormats.Add(valueFormat16);
                    // "G" output.
                    valueDomain16.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryDateTimeZone(name, valueDomain16, capacity);
                    // TimeSpan is next.
                    break;

                case ParameterDataType.TimeSpan:
                    // A TimeSpan history.
                    IValueDomain valueDomain14 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat14 = new ValueFormatStandard(valueDomain14, "Standard Format");
                    valueDomain14.ValueFormats.Add(valueFormat14);
                    // "G" output.
                    valueDomain14.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryTimeSpan(name, valueDomain14, capacity);
                    // Marker is next.
                    break;

                ///////////////////
                // Marker
                ///////////////////
                case ParameterDataType.Marker:
                    // Marker is supported only as a scalar history.
                    IValueDomain valueDomain18 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat18 = new ValueFormatStandard(valueDomain18, "Standard Format");
                    valueDomain18.ValueFormats.Add(valueFormat18);
                    // "G" output.
                    valueDomain18.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryMarker(name, valueDomain18, capacity);
                    // The unsupported types follow.
                    break;

                // No scalar history exists for these types, Int64 and String included.
                case ParameterDataType.Object:
                case ParameterDataType.Char:
                case ParameterDataType.Byte:
                case ParameterDataType.Int64:
                case ParameterDataType.Decimal:
                case ParameterDataType.String:
                case ParameterDataType.Array:
                    // Falls through to the null check that follows.
                    break;
                    
                default:
                    // Unknown types, Enum and Group among them, throw.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Unsupported types are refused.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateScalarTimeHistoryParameter'", dataType));

            // Returned empty.
            return parameter;
        }

        /// <summary>
        /// Vector histories exist only for Int16 and Int32.
        /// </summary>
        public static IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity)
        {
            // Create actual parameter
            IParameterTimeHistory parameter = null;

            // Create value domain
            switch (dataType)
            {

                ///////////////////
                // Integer types
                ///////////////////
                case ParameterDataType.Int16:
                    // An Int16 vector history.
                    IValueDomain valueDomain5 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat5 = new ValueFormatStandard(valueDomain5, "Standard Format");
                    valueDomain5.ValueFormats.Add(valueFormat5);
                    // "G" output.
                    valueDomain5.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryVectorInt16(name, valueDomain5, capacity);
                    // Int32 is next.
                    break;

                case ParameterDataType.Int32:
                    // An Int32 vector history.
                    IValueDomain valueDomain7 = new ValueDomain(dataType);
                    // Standard format.
                    IValueFormat valueFormat7 = new ValueFormatStandard(valueDomain7, "Standard Format");
                    valueDomain7.ValueFormats.Add(valueFormat7);
                    // "G" output.
                    valueDomain7.FormatOutput = "G";
                    // Capacity is handed to the history.
                    parameter = new ParameterTimeHistoryVectorInt32(name, valueDomain7, capacity);
                    // Every other type is refused.
                    break;

                // No vector history exists for these types.
                case ParameterDataType.Object:
                case ParameterDataType.Boolean:
                case ParameterDataType.Char:
                case ParameterDataType.Byte:
                case ParameterDataType.Int64:
                case ParameterDataType.Decimal:
                case ParameterDataType.Single:
                case ParameterDataType.Double:
                case ParameterDataType.DateTime:
                case ParameterDataType.TimeSpan:
                case ParameterDataType.String:
                case ParameterDataType.DateTimeZone:
                case ParameterDataType.Array:
                case ParameterDataType.Marker:
                    // Falls through to the null check that follows.
                    break;

                default:
                    // Unknown types, Enum and Group among them, throw.
                    throw new ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: '{0}' supplied to 'CreateParameter'", dataType.ToString()));
            }

            // Unsupported types are refused.
            if (parameter == null)
                throw new NotSupportedException(string.Format("Parameter data type: {0} is not supported by 'CreateVectorTimeHistoryParameter'", dataType));

            // Returned empty.
            return parameter;
        }
        #endregion
        #region IParameterFactory Members
        /// <summary>
        /// The interface members below forward to the static methods with the same signature, so
        /// COM callers get identical behaviour.
        /// </summary>
        IParameter IParameterFactory.CreateParameter(string name, ParameterDataType dataType, int rank)
        {
            // Forwards to the static method.
            return CreateParameter(name, dataType, rank);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, ParameterDataType dataType)
        {
            return CreateScalarParameter(name, dataType);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, ParameterDataType dataType)
        {
            return CreateVectorParameter(name, dataType);
        }

        /// <summary>
        /// DataType overloads convert to ParameterDataType inside the static methods they forward
        /// to.
        /// </summary>
        IParameter IParameterFactory.CreateParameter(string name, DataType dataType, int rank)
        {
            // Forwards to the static method.
            return CreateParameter(name, dataType, rank);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, DataType dataType)
        {
            return CreateScalarParameter(name, dataType);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, DataType dataType)
        {
            return CreateVectorParameter(name, dataType);
        }

        IParameter IParameterFactory.CreateParameter(string name, ParameterDataType dataType, int rank, object defaultValue)
        {
            return CreateParameter(name, dataType, rank, defaultValue);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, ParameterDataType dataType, object defaultValue)
        {
            return CreateScalarParameter(name, dataType, defaultValue);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, ParameterDataType dataType, object defaultValue)
        {
            return CreateVectorParameter(name, dataType, defaultValue);
        }

        IParameter IParameterFactory.CreateParameter(string name, ParameterDataType dataType, int rank, bool undefined)
        {
            return CreateParameter(name, dataType, rank, undefined);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, ParameterDataType dataType, bool undefined)
        {
            return CreateScalarParameter(name, dataType, undefined);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, ParameterDataType dataType, bool undefined)
        {
            return CreateVectorParameter(name, dataType, undefined);
        }

        IParameter IParameterFactory.CreateParameter(string name, DataType dataType, int rank, object defaultValue)
        {
            return CreateParameter(name, dataType, rank, defaultValue);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, DataType dataType, object defaultValue)
        {
            return CreateScalarParameter(name, dataType, defaultValue);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, DataType dataType, object defaultValue)
        {
            return CreateVectorParameter(name, dataType, defaultValue);
        }

        IParameter IParameterFactory.CreateParameter(string name, DataType dataType, int rank, bool undefined)
        {
            return CreateParameter(name, dataType, rank, undefined);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, DataType dataType, bool undefined)
        {
            return CreateScalarParameter(name, dataType, undefined);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, DataType dataType, bool undefined)
        {
            return CreateVectorParameter(name, dataType, undefined);
        }

        IParameter IParameterFactory.CreateParameter(string name, ParameterDataType dataType, int rank, string format)
        {
            return CreateParameter(name, dataType, rank, format);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, ParameterDataType dataType, string format)
        {
            return CreateScalarParameter(name, dataType, format);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, ParameterDataType dataType, string format)
        {
            return CreateVectorParameter(name, dataType, format);
        }

        IParameter IParameterFactory.CreateParameter(string name, DataType dataType, int rank, string format)
        {
            return CreateParameter(name, dataType, rank, format);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, DataType dataType, string format)
        {
            return CreateScalarParameter(name, dataType, format);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, DataType dataType, string format)
        {
            return CreateVectorParameter(name, dataType, format);
        }

        IParameter IParameterFactory.CreateParameter(string name, ParameterDataType dataType, int rank, object minValue, object maxValue)
        {
            return CreateParameter(name, dataType, rank, minValue, maxValue);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, ParameterDataType dataType, object minValue, object maxValue)
        {
            return CreateScalarParameter(name, dataType, minValue, maxValue);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, ParameterDataType dataType, object minValue, object maxValue)
        {
            return CreateVectorParameter(name, dataType, minValue, maxValue);
        }

        IParameter IParameterFactory.CreateParameter(string name, DataType dataType, int rank, object minValue, object maxValue)
        {
            return CreateParameter(name, dataType, rank, minValue, maxValue);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, DataType dataType, object minValue, object maxValue)
        {
            return CreateScalarParameter(name, dataType, minValue, maxValue);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, DataType dataType, object minValue, object maxValue)
        {
            return CreateVectorParameter(name, dataType, minValue, maxValue);
        }

        IParameter IParameterFactory.CreateParameter(string name, ParameterDataType dataType, int rank, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            return CreateParameter(name, dataType, rank, listType, minValue, maxValue, step);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, ParameterDataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            return CreateScalarParameter(name, dataType, listType, minValue, maxValue, step);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, ParameterDataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            return CreateVectorParameter(name, dataType, listType, minValue, maxValue, step);
        }

        IParameter IParameterFactory.CreateParameter(string name, DataType dataType, int rank, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            return CreateParameter(name, dataType, rank, listType, minValue, maxValue, step);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, DataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            return CreateScalarParameter(name, dataType, listType, minValue, maxValue, step);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, DataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            return CreateVectorParameter(name, dataType, listType, minValue, maxValue, step);
        }

        IParameter IParameterFactory.CreateParameter(string name, ParameterDataType dataType, int rank, params object[] values)
        {
            return CreateParameter(name, dataType, rank, values);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, ParameterDataType dataType, params object[] values)
        {
            return CreateScalarParameter(name, dataType, values);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, ParameterDataType dataType, params object[] values)
        {
            return CreateVectorParameter(name, dataType, values);
        }

        IParameter IParameterFactory.CreateParameter(string name, DataType dataType, int rank, params object[] values)
        {
            return CreateParameter(name, dataType, rank, values);
        }

        IParameter IParameterFactory.CreateScalarParameter(string name, DataType dataType, params object[] values)
        {
            return CreateScalarParameter(name, dataType, values);
        }

        IParameter IParameterFactory.CreateVectorParameter(string name, DataType dataType, params object[] values)
        {
            return CreateVectorParameter(name, dataType, values);
        }

        /// <summary>
        /// Builds the group directly, the same as the static method does.
        /// </summary>
        IParameterGroup IParameterFactory.CreateGroupIntersectionParameter(string name)
        {
            // A group with no default.
            return new ParameterGroupIntersection(name);
        }

        /// <summary>
        /// Builds the group with a default value.
        /// </summary>
        IParameterGroup IParameterFactory.CreateGroupIntersectionParameter(string name, object defaultValue)
        {
            // The default is passed on unchecked.
            return new ParameterGroupIntersection(name, defaultValue);
        }
        #endregion

        #region IParameterFactory2 Members
        /// <summary>
        /// Only these three IParameterFactory2 members build anything; the others return null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity)
        {
            // Forwards to the static method.
            return CreateTimeHistoryParameter(name, dataType, rank, capacity);
        }

        /// <summary>
        /// Forwards to the static method.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity)
        {
            // Scalar history.
            return CreateScalarTimeHistoryParameter(name, dataType, capacity);
        }

        /// <summary>
        /// Forwards to the static method.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity)
        {
            // Vector history.
            return CreateVectorTimeHistoryParameter(name, dataType, capacity);
        }

        /// <summary>
        /// Callers of this overload always receive null and must check for it.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Public and virtual, so a subclass can override it; the base version always returns null.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity, object defaultValue)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, object defaultValue)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null unless overridden.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, object defaultValue)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity, object defaultValue)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity, object defaultValue)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null unless overridden.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity, object defaultValue)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity, object minValue, object maxValue)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, object minValue, object maxValue)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null unless overridden.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, object minValue, object maxValue)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity, object minValue, object maxValue)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity, object minValue, object maxValue)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null unless overridden.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity, object minValue, object maxValue)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null unless overridden.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null unless overridden.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity, params object[] values)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, params object[] values)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null unless overridden.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, params object[] values)
        {
            // Not implemented - use another version instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity, params object[] values)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        IParameterTimeHistory IParameterFactory2.CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity, params object[] values)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }

        /// <summary>
        /// Always null unless overridden.
        /// </summary>
        public virtual IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity, params object[] values)
        {
            // Not implemented - use ParameterDataType equivalent instead
            return null;
        }
        #endregion

        #region Internal Utility Methods
        /// <summary>
        /// Enumerated values are allowed to have multiple values that map to a single name, e.g.:
        /// 
        ///    enum MyAccessor
        ///    {
        ///      None,
        ///      Get,
        ///      Set,
        ///      GetSet = Get | Set
        ///    }
        ///    
        /// Where GetSet is a combination of bitfields: Get | Set
        /// 
        /// This method returns the distinct set of underlying values - in effect removing the 'combination'
        /// enumerated values (computing them only if the enum type has the [Flags] attribute)
        /// </summary>
        /// <param name="type">The base 'Enum' type to obtain values for</param>
        internal static object[] GetDistinctEnumValues(Type type)
        {
            // Obtain all possible values that may be represented by the enumeration type type.
            System.Array allValues = BKEnum.GetValues(type);
            // Declared values come first, so the first entry of the result is the first value
            // BKEnum returns; the enum defaults rely on that.
            ArrayList mixedValues = new ArrayList(allValues);

            // Determine if the [Flags] attribute is present, indicating bit-field enum values
            Object[] attributes = type.GetCustomAttributes(typeof(FlagsAttribute), false);
            // Combinations are generated only for [Flags] enums; other enums only have duplicates
            // removed.
            if (attributes != null && attributes.Length > 0)
            {
                // Determine number of possible values
                int valLength  = allValues.Length; 
               
                // Convert generic Values array into an array of numbers
                long[] numberValues = new long[valLength];
                // Widening to Int64 lets the values be ORed together whatever the enum's
                // underlying type; a ulong value above Int64.MaxValue would not fit.
                for (int i = 0 ; i < valLength ; i++)
                    numberValues[i] = Convert.ToInt64(allValues.GetValue(i));
   
                // Create a indices array that will point to all the possible
                // combinations of numValues
                int[] indices = new int[valLength];
               
               // Loop thru all combinations (from 2 bits combinations to 
               // n bits combinations...which makes it an 2^n combinations)
                for (int size = 2 ; size <= valLength ; size++)
                {
                    // i is shared between the reset, OR and advance loops.
                    int i;

                  // Just reset the indices array so it has the right combinations
                  // E.g. The first combination is always 0 and 1 so where size is 3
                  // the values will range in order from 0 to 2
                    for (i = 0 ; i < valLength ; i++)   
                        indices[i] = (i < size)? i : -1;
   
                    // The advance loop sets indices[0] to -1 once every size-element subset has
                    // been visited, which ends this size.
                    while (indices[0] >= 0)
                    {                                              
                        // The for loop enumerates thru a single combination depending 
                        // on the number of bits chosen - 
                        // e.g.  indices[] = {0, 1}
                        //     1. comb = numValues[0] | numValues[1]  ( i = 0 )
                        //     2. comb = numValues[0] | numValues[2]  ( i = 0, 1 )
                        //     3. comb = numValues[1] | numValues[2]  ( i = 0, 1 )   
                        long comb = 0;  
                        // ORs the chosen members: for {1,2,4} and indices {0,2} the combination is
                        // 1|4 = 5.
                        for (i = 0 ; i < size; i++)
                            comb |= numberValues[indices[i]];
                      
                        // Add to the arrayList
                        mixedValues.Add(Enum.Parse(type, comb.ToString(), true));                                  

                        // Recycle in the indices array so we will be able to 
                        // go to the next possible combination
                        // check for last possible index (every array item 
                        // should have been checked)
                        for (i = size - 1; i >= 0; i--)
                        {
                            // Check if a recycle is needed
                            // E.g If indices = {1, 2, 4} where (#items in the indices array) 
                            // is equal to the (size) =3 and the #items in the available values = 4 
                            // we need to make the indices {1, 2, 3} 
                            if (indices[i] < (valLength -  (size - i)))
                            {
                                // Moves this position up by one; the positions after it restart
                                // directly behind it.
                                indices[i]++;
                               // Make all the indices after i+1 and so on the same index after 
                               // incrementing this current indices element     
                               // E.g.  Making the indices {1, 2, 4} where size = 3 and valLength = 4 
                               // to {1, 3, 4} if 1+1 --> 
                               //               {1, 2, 4} to {1, 3, 4}
                                for (int j = (i+1); j < size; j++)
                                    indices[j] = indices[j-1] + 1;

                                // Stops at the first position that could still advance.
                                break;
                            }
                                
                            // Reset indice to -1 if there is no more recycling to do
                            indices[i] = -1;
                        }
                    }  // while
                } // for 
            }


            // Remove duplicates - using select non-duplicate method
            ArrayList setValues = new ArrayList();
            // Duplicates come from aliased members and combinations equal to existing members,
            // such as 1|2 = 3 when GetSet = 3 is declared.
            int countValues = mixedValues.Count;

            // Scans in order, so the first occurrence is kept and the declared order is preserved.
            for (int j = 0; j < countValues; j++)
            {
                object valueToCompare = mixedValues[j];
                // Contains uses Equals, so boxed enums with the same value count as duplicates.
                // The scan is O(n²), and 2^n combinations are generated.
                if (!setValues.Contains(valueToCompare))
                {
                    // The first occurrence of each distinct value.
                    setValues.Add(valueToCompare);
                }
            }

            // Convert array list into array of objects and return
            object[] returnValues = new object[setValues.Count];
            // Copies into a plain object array for the value-list constructors.
            setValues.CopyTo(returnValues, 0);

            // An enum with no members gives an empty array, and callers that read values[0] then
            // throw.
            return returnValues;
        }

        /// <summary>
        /// Orders intervals by Min so that the interval fallback in Create&lt;T&gt; and
        /// CreateVector&lt;T&gt; sees lower ranges first.
        /// </summary>
        internal class ValueDomainElementIntervalComparer : IComparer
        {
            /// <summary>
            /// A non-interval comes before an interval. Two non-intervals give -1 and an interval
            /// against a non-interval gives 0, so the ordering is not symmetric.
            /// </summary>
            public int Compare(object x, object y)
            {
                // "as" lets elements that are not intervals through without throwing.
                IValueDomainInterval intervalElemX = x as IValueDomainInterval;
                // The second element is treated the same way.
                IValueDomainInterval intervalElemY = y as IValueDomainInterval;
                // Handles the non-interval cases first.
                if (intervalElemX == null)
                {
                    // Both elements are non-intervals.
                    if (intervalElemY == null)
                        return -1;
                    // Only x is a non-interval.
                    return 0;
                }
                // Only y is a non-interval.
                if (intervalElemY == null)
                    return 1;

                // Min must be IComparable, or null is dereferenced; the comment at the call site
                // says to use Max when Min is missing, but this code compares Min only.
                IComparable comparableVal = intervalElemX.Min as IComparable;
                // CompareTo has to accept y's Min, which normally means the same boxed type.
                return comparableVal.CompareTo(intervalElemY.Min);
            }
        }

        #endregion
    }
}
