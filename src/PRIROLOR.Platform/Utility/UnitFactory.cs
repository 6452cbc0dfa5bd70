/*
 * Serves as the process-wide source of units, unit infos, parsers and prefixes; the
 * physical-quantity, unit and prefix tables and the mode flags sit in static fields that the
 * static constructor fills once from the optional PlatformUnit configuration section. Instances
 * have no fields, so every instance, including its COM-facing explicit members, shares that state.
 * Concrete types come from FactoryPlatform.FactoryConfigurationFile by class key and default type
 * name. The Modes setter keeps the GIsAcceleration flag and the 'g' unit entry in step through
 * SetgDefinition. Static helpers rewrite unit strings, turning caret powers into superscripts and
 * rebuilding fractions or references through Normalize and a parser.
 */
using System; 
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the explicitly listed interfaces, and
    /// IUnitFactoryCOM is the default one.
    /// </summary>
    [ComVisible(true)]
    [ProgId("BKPlatform.UnitFactory")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A2FEB72C-4AFF-4000-ADA0-0EC436C6B124")]
    [ComDefaultInterface(typeof(IUnitFactoryCOM))]
    public class UnitFactory : IUnitFactory, IUnitFactoryCOM, IUnitFactory2COM
    {
        #region Public Fields

        /// <summary>
        /// Each ClassName constant is passed together with its matching Default type name to
        /// FactoryPlatform.FactoryConfigurationFile.CreateInstance or GetType, which picks the
        /// concrete type to build.
        /// </summary>
        public const string UnitClassName = "Unit";
        public const string DefaultUnitImplementation = "PRIROLOR.Platform.Utility.Unit, PRIROLOR.Platform";

        public const string UnitInfoClassName = "UnitInfo";
        public const string DefaultUnitInfoImplementation = "PRIROLOR.Platform.Utility.UnitInfo, PRIROLOR.Platform";

        public const string UnitParserClassName = "UnitParser";
        public const string DefaultUnitParserImplementation = "PRIROLOR.Platform.Utility.UnitParser, PRIROLOR.Platform";

        public const string UnitPrefixClassName = "UnitPrefix";
        public const string DefaultUnitPrefixImplementation = "PRIROLOR.Platform.Utility.UnitPrefix, PRIROLOR.Platform";

        /// <summary>
        /// A section under this name is optional; when it is absent, every load flag below stays
        /// true.
        /// </summary>
        public const string ConfigurationSectionNameUnit = "PlatformUnit";

        /// <summary>
        /// Keys inside the PlatformUnit section whose string values are parsed with bool.Parse to
        /// decide whether each table is created with its known entries.
        /// </summary>
        public const string LoadKnownPhysicalQuantitiesName = "LoadKnownPhysicalQuantities";
        public const string LoadKnownUnitsName = "LoadKnownUnits";
        public const string LoadKnownPrefixesName = "LoadKnownPrefixes";

        public const string PhysicalQuantityTableName = "PhysicalQuantityTable";
        public const string UnitTableName = "UnitTable";
        public const string PrefixTableName = "PrefixTable";

        #endregion // Public Fields 

        #region Private Static Fields

        /// <summary>
        /// Runs once, before the first use of UnitFactory; any exception thrown here, such as a bad
        /// section type or a non-boolean value, surfaces as a TypeInitializationException and
        /// leaves the class unusable.
        /// </summary>
        static UnitFactory()
        {
            // Make the unit factory.

            m_unitFactory = new UnitFactory();
            // Modes start empty and change only through the Modes setter, SetgDefinition or
            // CalculateAndUsePhysicalQuantityExponents.
            m_unitModes = UnitModes.None;

            IDictionary dictionary = null;
            object sectionObject = ConfigurationManager.GetSection(ConfigurationSectionNameUnit);
            if (sectionObject != null)
            {
                dictionary = sectionObject as IDictionary;
                // The section must yield an IDictionary (a DictionarySectionHandler); any other
                // section type is rejected rather than ignored.
                if (dictionary == null)
                {
                    throw new ConfigurationErrorsException("Configuration section: '" + ConfigurationSectionNameUnit + "' of application configuration file is not declared as a 'DictionarySectionHandler'. The current type is: '" + sectionObject.GetType().ToString() + "'.");
                }
            }
            bool loadKnownPhysicalQuantities = true;
            bool loadKnownUnits = true;
            bool loadKnownPrefixes = true;
            if (dictionary != null)
            {
                if (dictionary[LoadKnownPhysicalQuantitiesName] != null)
                {
                    // bool.Parse accepts "true" or "false" in any letter case and throws
                    // FormatException for other text; a non-string value fails the cast with
                    // InvalidCastException.
                    loadKnownPhysicalQuantities = bool.Parse((string)dictionary[LoadKnownPhysicalQuantitiesName]);
                }
                if (dictionary[LoadKnownUnitsName] != null)
                {
                    loadKnownUnits = bool.Parse((string)dictionary[LoadKnownUnitsName]);
                }
                if (dictionary[LoadKnownPrefixesName] != null)
                {
                    loadKnownPrefixes = bool.Parse((string)dictionary[LoadKnownPrefixesName]);
                }
            }

            // The tables are built only after all three flags are known, and each constructor gets
            // its own flag.
            m_physicalQuantityTable = new PhysicalQuantityTable(loadKnownPhysicalQuantities);
            m_unitTable = new UnitInfoTable(loadKnownUnits);
            m_prefixTable = new UnitPrefixTable(loadKnownPrefixes);

            if (m_initialUnitTable == null)
            {
                // InitialUnitTable exposes this clone, taken at startup and marked ReadOnly, while
                // UnitTable keeps the table that SetgDefinition and CreateAddUnitInfo edit later.
                m_initialUnitTable = (UnitInfoTable)m_unitTable.Clone();
                m_initialUnitTable.ReadOnly = true;
            }

            if (dictionary != null)
            {
                object p = dictionary[PhysicalQuantityTableName];
                object u = dictionary[UnitTableName];
                object pr = dictionary[PrefixTableName];
            }
        }

        /// <summary>
        /// Shared by every instance; the instance Modes and the COM Modes members both end up
        /// reading or writing this field.
        /// </summary>
        static UnitModes m_unitModes;

        /// <summary>
        /// Null means not built yet; TranslatePowersToLabshopUnitString creates the regexes and the
        /// evaluator together on its first call.
        /// </summary>
        static System.Text.RegularExpressions.Regex m_regexPower2To3 = null;
        static System.Text.RegularExpressions.Regex m_regexPowerMinus1To3 = null;
        static System.Text.RegularExpressions.Regex m_regexPowerHalf = null;
        static System.Text.RegularExpressions.MatchEvaluator m_replacePowerToLabshop;

        #endregion // Private Static Fields 

        #region Public Static Fields

        /// <summary>
        /// The instance built by the static constructor; the class has no explicit constructor, so
        /// other instances can be made, but they share the same static tables and modes.
        /// </summary>
        public static UnitFactory Factory
        {
            get
            {
                return m_unitFactory;
            }
        }

        public static UnitModes Modes
        {
            get
            {
                return m_unitModes;
            }
            // Checks run in order: unknown bits, the sticky DisallowGIsAcceleration flag, the
            // GIsAcceleration conflicts, then the 'g' table update, and only then is the new value
            // stored.
            set
            {
                // Verify no invalid flags were set
                if ((value & ~UnitModes.All) != 0)
                {
                    throw ErrorUtility.Argument("Modes", "{0} - 'Modes' contains unknown flags: '{1:G}'", "UnitFactory.Modes (set)", value);
                }

                // Once DisallowGIsAcceleration is on, it is put back into every later value, so it
                // can never be cleared.
                if ((m_unitModes & UnitModes.DisallowGIsAcceleration) != 0)
                {
                    // If DisallowGIsAcceleration previously, is set, we must keep this flag
                    value |= UnitModes.DisallowGIsAcceleration;
                }
                if ((value & UnitModes.DisallowGIsAcceleration) != 0) 
                {
                    // DisallowGIsAcceleration is being set
                    if (((m_unitModes & UnitModes.GIsAcceleration) != 0) && ((value & UnitModes.GIsAcceleration) != 0))
                    {
                        // Set DisallowGIsAcceleration but current and new GIsAcceleration are both true
                        throw ErrorUtility.InvalidOperation("{0} - It is not possible to set 'UnitModes.DisallowGIsAcceleration' as 'UnitModes.GIsAcceleration' is already active", "UnitFactory.Modes (set)");
                    }
                    // With DisallowGIsAcceleration in effect, any value carrying GIsAcceleration
                    // is refused, whether or not the flag was already on.
                    if ((value & UnitModes.GIsAcceleration) != 0)
                    {
                        // This flag therefor cannot be changed
                        throw ErrorUtility.InvalidOperation("{0} - It is not allowed to use 'UnitModes.GIsAcceleration' (or equivalently 'UnitFactory.SetgDefinition(false)')", "UnitFactory.Modes (set)");
                    }
                }

                // Check for changes in GIsAcceleration which warrant a change in the g definition
                // This has an impact on the 'g' unit definition (unit table).
                if ((m_unitModes & UnitModes.GIsAcceleration) != (value & UnitModes.GIsAcceleration))
                {
                    // For example, going from None to GIsAcceleration calls SetgDefinition(false),
                    // which makes 'g' mean 9.81 m s^-2; clearing the flag again calls
                    // SetgDefinition(true), which makes 'g' mean 0.001 kg.
                    m_unitFactory.SetgDefinition((value & UnitModes.GIsAcceleration) == 0);
                }

                // SetgDefinition has already adjusted the GIsAcceleration bit; this stores the
                // whole value, including any flag kept sticky above.
                m_unitModes = value;
            }
        }

        /// <summary>
        /// These return the concrete table classes, while the instance properties return the same
        /// objects typed as interfaces.
        /// </summary>
        public static PhysicalQuantityTable PhysicalQuantityTableStatic
        {
            get
            {
                return m_physicalQuantityTable;
            }
        }

        public static UnitPrefixTable PrefixTableStatic
        {
            get
            {
                return m_prefixTable;
            }
        }

        public static UnitInfoTable UnitTableStatic
        {
            get
            {
                return m_unitTable;
            }
        }

        /// <summary>
        /// Rewrites integer powers 2 and 3 (with or without '+') and -1 to -3 as superscripts, for
        /// example "kg m^-3" becomes "kg m¯³" and "m^2" becomes "m²"; other powers such as "^4" or
        /// "^-4" are left as they are.
        /// </summary>
        public static string TranslatePowersToLabshopUnitString(string unitString)
        {
            if (m_regexPower2To3 == null)
            {
                // A power counts only when the next character is not '.', ',', '/' or a digit, or
                // when the string ends, so "^2.5" or "^23" are not treated as powers 2.
                string terminator = @"([^\.,/0-9]|$)";

                m_regexPower2To3 = new System.Text.RegularExpressions.Regex(@"(?<Power>\^\+?(2|3))" + terminator);
                m_regexPowerMinus1To3 = new System.Text.RegularExpressions.Regex(@"(?<Power>\^-(1|2|3))" + terminator);
                m_regexPowerHalf = new System.Text.RegularExpressions.Regex(@"(?<Power>\^-?(0?\.,/5))" + terminator);

                m_replacePowerToLabshop = new System.Text.RegularExpressions.MatchEvaluator(TranslatePowerToLabshop);
            }

            // The first pattern only allows an optional '+', so negative powers such as "^-2" pass
            // through it untouched and are handled by the second pattern.
            unitString = m_regexPower2To3.Replace(unitString, m_replacePowerToLabshop);
            unitString = m_regexPowerMinus1To3.Replace(unitString, m_replacePowerToLabshop);
            
            return unitString;
        }

        /// <summary>
        /// Even with both options off, a string that contains '(' is still rebuilt before its
        /// powers are translated.
        /// </summary>
        public static string TranslateToLabshopUnitString(string unitString)
        {
            return TranslateToLabshopUnitString(unitString, false, false);
        }

        public static string TranslateToLabshopUnitString(string unitString, 
            bool removeFractions, bool useSpecialNotation)
        {
            // Null or empty input is returned unchanged, with no power translation.
            if (string.IsNullOrEmpty(unitString))
            {
                // No need to translate
                return unitString;
            }

            // 1) Test if the unit string include fractions that can be converted into one full unit

            bool translateToMainUnitAndLabshopFormat = removeFractions && unitString.Contains("/");

            // A '(' always forces the rebuild, whereas '/' does so only when removeFractions is
            // true.
            translateToMainUnitAndLabshopFormat = translateToMainUnitAndLabshopFormat || unitString.Contains("(");

            if(translateToMainUnitAndLabshopFormat)
            {
                string original = unitString;

                // This unit string includes a fraction, translate into full unit
                // Normalize will normalize to main SI unit (in case this unit string was chosen - not likely, but still)
                IUnit unit = Factory.CreateUnit(unitString, true);

                // Passing null for prefixesAllowed is described by IUnit as allowing no prefixes;
                // CreateUnit above is called with throwException true, so unparsable text throws
                // instead of yielding null.
                unit = unit.Normalize(UnitType.Other, UnitPrefixReduction.NoChange, null);

                // Get the unit parser
                IUnitParser parser = Factory.CreateUnitParser(CultureInfo.InvariantCulture);

                // Construct unit string (using Labshop specific exponent notation).
                // Must do manually - has no effect on normalized units
                double factor = 0;
                // A zero factor and null parts are passed to Construct when the unit has no
                // Reference.
                ArrayList unitParts = null;
                if(unit.Reference != null)
                {
                    factor = unit.Reference.Number;
                    unitParts = unit.Reference.UnitParts;
                }

                // The second argument is true only when fractions are kept, so removeFractions
                // decides whether Construct may write a fraction.
                unitString = parser.Construct(false, !removeFractions, unit.Number, unit.UnitParts, factor, unitParts, false);
                // When fractions are kept and the output still contains '(', the shorter Construct
                // overload rebuilds the string from the unit's own number and parts only, without
                // the reference.
                if(!removeFractions && unitString.Contains("("))
                {
                    // There is a reference - test because otherwise we have (1)
                    unitString = parser.Construct(false, false, unit.Number, unit.UnitParts);
                }

                // Joins the space-separated metre-second forms back into "ms^-2" and "ms^-1"; the
                // later power translation then turns them into "ms¯²" and "ms¯¹".
                if(useSpecialNotation)
                {
                    // Replace normalized acceleration and velocity, ms^-1 and ms^-2
                    unitString = unitString.Replace("m s^-2", "ms^-2");
                    unitString = unitString.Replace("m s^-1", "ms^-1");
                }

                // For example, if the input "m/s" yields "1 m s^-1", the leading "1 " is dropped
                // to give "m s^-1"; input that itself began with "1" keeps its number.
                if((unit.Number == 1) && !original.Trim().StartsWith("1"))
                {
                    // This is a bit of a hack...
                    // Remove leading "1" when there is no reference (no factor or offset etc)
                    unitString = unitString.Trim();
                    if(unitString.StartsWith("1 "))
                    {
                        unitString = unitString.Substring(2).Trim();
                    }
                }
            }

            // Replace all "^n" with corresponding superscript
            unitString = TranslatePowersToLabshopUnitString(unitString);

            // The power translation runs on every non-empty input, rebuilt or not.
            return unitString;
        }
        #endregion // Public Static Fields 

        #region Public Properties

        /// <summary>
        /// This snapshot is taken by the static constructor and does not follow later edits made
        /// through UnitTable.
        /// </summary>
        public virtual IUnitInfoTable InitialUnitTable
        {
            get
            {
                return m_initialUnitTable;
            }
        }

        /// <summary>
        /// Gets or sets the unit modes.
        /// </summary>
        UnitModes IUnitFactory.Modes
        {
            get
            {
                return m_unitModes;
            }
            // Goes through the static Modes setter, so the flag checks and the 'g' update apply
            // here too.
            set
            {
                Modes = value;
            }
        }

        /// <summary>
        /// Gets the physical quantities table.
        /// </summary>
        public IPhysicalQuantityTable PhysicalQuantityTable
        {
            // Every instance returns the same static tables, so edits made through one factory are
            // seen through all of them.
            get
            {
                return m_physicalQuantityTable;
            }
        }

        /// <summary>
        /// Gets the unit table.
        /// </summary>
        public IUnitInfoTable UnitTable
        {
            get
            {
                return m_unitTable;
            }
        }

        /// <summary>
        /// Gets the prefixes table.
        /// </summary>
        public IUnitPrefixTable PrefixTable
        {
            get
            {
                return m_prefixTable;
            }
        }

        #endregion // Public Properties

        #region Public Methods

        /// <summary>
        /// Creates a unit.
        /// </summary>
        /// <returns>An instance of the unit.</returns>
        public IUnit CreateUnit()
        {
            // The unit is returned without text; the configured type name under the "Unit" key
            // decides the concrete class.
            return (IUnit)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitClassName, DefaultUnitImplementation);
        }

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        public IUnit CreateUnit(string text)
        {
            // This overload throws on invalid text rather than returning null.
            return CreateUnit(text, true);
        }

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        public IUnit CreateUnit(string text, bool throwException)
        {

            // Only ArgumentException and InvalidOperationException from creating the unit or
            // setting Text become null when throwException is false; any other exception still
            // propagates.
            try
            {
                IUnit unit = (IUnit)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitClassName, DefaultUnitImplementation);
                unit.Text = text;
                return unit;
            }
            catch (ArgumentException)
            {
                if (throwException)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }
            catch (InvalidOperationException)
            {
                if (throwException)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        public IUnit CreateUnit(string text, IPhysicalQuantity physicalQuantity)
        {
            return CreateUnit(text, physicalQuantity, true);
        }

        /// <summary>
        /// Creates a unit that supports fractions and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        public IUnit CreateFractionUnit(string text)
        {
            return CreateFractionUnit(text, true);
        }

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        public IUnit CreateFractionUnit(string text, bool throwException)
        {
            // TryFindFraction runs after the text is set, so the fraction search works on the
            // parsed unit.
            try
            {
                IUnit unit = (IUnit)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitClassName, DefaultUnitImplementation);
                unit.Text = text;
                unit.TryFindFraction();
                return unit;
            }
            catch (ArgumentException)
            {
                if (throwException)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }
            catch (InvalidOperationException)
            {
                if (throwException)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // This general catch makes any other failure also return null when throwException
                // is false, unlike CreateUnit, which lets other exception types through.
                if (throwException)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a unit from a serialized string.
        /// </summary>
        /// <param name="serializedString"></param>
        /// <returns>The created unit</returns>
        public IUnit CreateUnitFromSerializedString(string serializedString)
        {
            // No exception is caught here, so a malformed serialized string fails in
            // FromSerializedString.
            IUnit unit = (IUnit)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitClassName, DefaultUnitImplementation);

            unit.FromSerializedString(serializedString);

            return unit;
        }

        public IUnit CreateUnitFromSerializedString(string serializedString, IPhysicalQuantity physicalQuantity)
        {
            IUnit unit = (IUnit)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitClassName, DefaultUnitImplementation);

            unit.FromSerializedString(serializedString);
            // The given quantity is only a fallback: it is used when deserialization left
            // PhysicalQuantity null and never replaces a quantity that came from the string.
            if (unit.PhysicalQuantity == null && physicalQuantity != null)
            {
                unit.PhysicalQuantity = physicalQuantity;
            }

            return unit;
        }

        /// <summary>
        /// Tests if passed in string is serialized using the (current) Labshop default serialization.
        /// </summary>
        /// <param name="serializedString">String to be tested.</param>
        /// <returns>True if the string is in Labshop Deep format.</returns>
        public bool IsSerializedUnitString(string serializedString)
        {
            // A throwaway unit instance is created only to call its instance test method.
            IUnit unit = (IUnit)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitClassName, DefaultUnitImplementation);
            return unit.IsSerializedString(serializedString);
        }

        /// <summary>
        /// Creates a unit and sets the unit text.
        /// </summary>
        /// <returns>A unit instance.</returns>
        public IUnit CreateUnit(string text, IPhysicalQuantity physicalQuantity, bool throwException)
        {
            try
            {
                IUnit unit = (IUnit)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitClassName, DefaultUnitImplementation);
                // The quantity is assigned before Text, so it is already set when the text is
                // applied.
                unit.PhysicalQuantity = physicalQuantity;
                unit.Text = text;
                return unit;
            }
            catch (ArgumentException)
            {
                if (throwException)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }
            catch (InvalidOperationException)
            {
                if (throwException)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a unit parser.
        /// </summary>
        /// <returns>An instance of the unit parser.</returns>
        public IUnitParser CreateUnitParser()
        {
            return CreateUnitParser(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Creates a unit parser.
        /// </summary>
        /// <returns>An instance of the unit parser.</returns>
        public virtual IUnitParser CreateUnitParser(CultureInfo cultureInfo)
        {
            // A null culture falls back to the current culture, the same one the parameterless
            // overload passes.
            if (cultureInfo == null)
            {
                cultureInfo = CultureInfo.CurrentCulture;
            }

            Type type = FactoryPlatform.FactoryConfigurationFile.GetType(UnitParserClassName, DefaultUnitParserImplementation);
            if (type == null)
            {
                throw ErrorUtility.InvalidOperation("{0} - Could not get Type for Unit Parser class: '{1}'", "UnitFactory.CreateUnitParser", DefaultUnitParserImplementation);
            }
            // The configured parser type must have a public constructor taking a CultureInfo; each
            // missing piece (type, constructor, instance) raises its own
            // InvalidOperationException.
            ConstructorInfo constructorInfo = type.GetConstructor(new Type[] { typeof(CultureInfo) });
            if (constructorInfo == null)
            {
                throw ErrorUtility.InvalidOperation("{0} - No public UnitParser(CultureInfo) constructor found in type: '{1}'", "UnitFactory.CreateUnitParser", type.FullName);
            }

            object instance = 
                constructorInfo.Invoke(new object[] { cultureInfo });
            if (instance == null)
            {
                throw ErrorUtility.InvalidOperation("{0} - Could not create an instance of type: '{1}'", "UnitFactory.CreateUnitParser", type.FullName);
            }

            return (IUnitParser)instance;
        }

        /// <summary>
        /// Creates unit prefix.
        /// </summary>
        /// <returns>An instance of the unit prefix.</returns>
        public IUnitPrefix CreateUnitPrefix(string name, int index, int scale, bool notPrefix, string description)
        {
            // The result is cast to the concrete UnitPrefix class, so a configured prefix type not
            // derived from it fails with InvalidCastException.
            UnitPrefix prefixUnit = (UnitPrefix)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitPrefixClassName, DefaultUnitPrefixImplementation);

            prefixUnit.Name = name;
            prefixUnit.Scale = scale;
            prefixUnit.NotPrefix = notPrefix;
            prefixUnit.Description = description;

            return prefixUnit;
        }

        #endregion // Public Methods 

        #region IUnitFactory Members

        /// <summary>
        /// Toggles between using 'g' for acceleration or mass
        /// </summary>
        /// <param name="gIsMass">if true 'g' is treated as &apos;gram&apos; otherwise it is acceleration.</param>
        public void SetgDefinition(bool gIsMass)
        {
            // Verify this change is allowed
            if (!gIsMass && ((Modes & UnitModes.DisallowGIsAcceleration) != 0))
            {
                // This check reads the static Modes, so when called from the Modes setter it still
                // sees the previous flags.
                throw ErrorUtility.InvalidOperation("{0} - It is not allowed to use 'UnitModes.GIsAcceleration' (or equivalently 'UnitFactory.SetgDefinition(false)')", "UnitFactory.SetgDefinition");
            }
            // The existing 'g' entry is removed before Create builds the replacement.
            IUnitInfo infoG = m_unitTable["g"];
            if (infoG != null)
            {
                m_unitTable.Remove(infoG);
            }
            if (gIsMass)
            {
                // Mass definition: 1 g equals 0.001 times kg.
                m_unitTable.Create("g", "Mass", UnitType.SIDerived, true, false, 0.001, "kg", null, "Mass and weight (kilogram)");
                // The GIsAcceleration bit is kept in step with the table entry, so a direct call
                // agrees with the Modes property.
                m_unitModes &= ~UnitModes.GIsAcceleration;
            }
            else
            {
                // Acceleration definition: 1 g equals 9.81 times m s^-2.
                m_unitTable.Create("g", "Acceleration", UnitType.SIDerived, true, false, 9.81, "m s^-2", null, "Acceleration (g)");
                m_unitModes |= UnitModes.GIsAcceleration;
            }
        }
        #endregion IUnitFactory Members

        #region IUnitFactory Members

        /// <summary>
        /// Forwards to the explicit interface member on the shared Factory instance, which edits
        /// the same static flags.
        /// </summary>
        public static bool CalculateAndUsePhysicalQuantityExponents
        {
            get
            {
                return ((IUnitFactory)Factory).CalculateAndUsePhysicalQuantityExponents;
            }
            set
            {
                ((IUnitFactory)Factory).CalculateAndUsePhysicalQuantityExponents = value;
            }
        }

        bool IUnitFactory.CalculateAndUsePhysicalQuantityExponents
        {
            get
            {
                return (m_unitModes & UnitModes.CalculateAndUsePhysicalQuantityExponents) != 0;
            }
            // Sets or clears only this one bit directly in m_unitModes, without going through the
            // Modes setter checks or the 'g' update.
            set
            {
                // Notice we need to turn values ON as well as OFF...
                if (value)
                {
                    m_unitModes |= UnitModes.CalculateAndUsePhysicalQuantityExponents;
                }
                else
                {
                    m_unitModes &= ~UnitModes.CalculateAndUsePhysicalQuantityExponents;
                }
            }
        }

        #endregion // IUnitFactory Members

        #region Public Methods

        /// <summary>
        /// Turns dash and superscript exponent forms back into the caret notation, for example
        /// "ms–2" first becomes "ms^-2" after the dash step and then "m s^-2" after the split step.
        /// </summary>
        public string TranslateLabshopUnitString(string unitString)
        {
            // Convert from Labshop (CRecipe specific) exponents to proper exponents
            string newUnitString = unitString;

            // Three different dash characters are treated alike, but only when they directly
            // follow 's'.
            const char NumbDash = '‒';
            newUnitString = newUnitString.Replace("s" + NumbDash, "s^-");

            const char hyphenDash = '–';
            newUnitString = newUnitString.Replace("s" + hyphenDash, "s^-");

            const char emDash = '—';
            newUnitString = newUnitString.Replace("s" + emDash, "s^-");

            // Compact "ms" forms with powers 1 to 3, in caret or superscript form, are split into
            // separate "m" and "s" parts.
            newUnitString = newUnitString.Replace("ms^-1", "m s^-1");
            newUnitString = newUnitString.Replace("ms^-2", "m s^-2");
            newUnitString = newUnitString.Replace("ms^-3", "m s^-3");
            newUnitString = newUnitString.Replace("ms¯¹", "m s¯¹");
            newUnitString = newUnitString.Replace("ms¯²", "m s¯²");
            newUnitString = newUnitString.Replace("ms¯³", "m s¯³");

            // Covers the slash form of the acceleration unit, which the earlier steps leave
            // unchanged.
            newUnitString = newUnitString.Replace("m/s2", "m s^-2");

            return newUnitString;
        }

        /// <summary>
        /// Creates a unit prefix.
        /// </summary>
        /// <returns>An instance of the unit prefix.</returns>
        public IUnitPrefix CreateUnitPrefix()
        {
            // Cast to the concrete UnitPrefix, so a configured type must derive from it.
            return (UnitPrefix)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitPrefixClassName, DefaultUnitPrefixImplementation);
        }
        #endregion // Public Methods 

        #region Private Static Methods

        /// <summary>
        /// Match evaluator for the two power regexes; the Power group holds just the exponent text,
        /// while match.Value also holds the terminator character.
        /// </summary>
        private static string TranslatePowerToLabshop(Match match)
        {
            string power = match.Groups["Power"].Value;
            switch (power)
            {
                case "^-1":
                    // Only the power text is replaced inside match.Value, so the matched
                    // terminator character, such as a space, is kept.
                    return match.Value.Replace("^-1", "¯¹");
                case "^-2":
                    return match.Value.Replace("^-2", "¯²");
                case "^-3":
                    return match.Value.Replace("^-3", "¯³");

                case "^2":
                case "^+2":
                    return match.Value.Replace(power, "²");
                case "^3":
                case "^+3":
                    return match.Value.Replace(power, "³");
                // Reached only if a pattern matches power text not listed above.
                default:
                    // Should not happen since it matched the regEx
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "UnitFactory.TranslatePowerToLabshop - invalid power expression: '{0}'", match.Groups["Power"].Value));
            }
        }
        #endregion // Private Static Methods

        #region Private Static Fields

        /// <summary>
        /// The static constructor sets this before building the tables; Factory and the static
        /// Modes setter use it.
        /// </summary>
        static UnitFactory m_unitFactory;

        /// <summary>
        /// Built once by the static constructor and shared by every instance and every COM
        /// interface member.
        /// </summary>
        static PhysicalQuantityTable m_physicalQuantityTable;
        static UnitInfoTable m_unitTable;
        /// <summary>
        /// Read-only clone of m_unitTable taken at startup; it is not rebuilt later.
        /// </summary>
        static UnitInfoTable m_initialUnitTable;
        static UnitPrefixTable m_prefixTable;


        #endregion // Private Static Fields 

        #region IUnitFactoryCOM Members

        #region IUnitFactoryCOM Members

        /// <summary>
        /// The unit returned by CreateUnit is cast to IUnitCOM, so the configured unit type must
        /// implement it; invalid text throws, because this calls the throwing overload.
        /// </summary>
        IUnitCOM IUnitFactoryCOM.CreateUnit(string text)
        {
            return (IUnitCOM)CreateUnit(text);
        }

        IUnitCOM IUnitFactoryCOM.CreateUnitWithPhysicalQuantity(string text, IPhysicalQuantityCOM physicalQuantity)
        {
            return (IUnitCOM)CreateUnit(text, (IPhysicalQuantity)physicalQuantity);
        }

        IUnitInfoCOM IUnitFactoryCOM.CreateUnitInfo()
        {
            return (IUnitInfoCOM)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitInfoClassName, DefaultUnitInfoImplementation);
        }

        IUnitInfoCOM IUnitFactoryCOM.CreateUnitInfoInitialized(string name, int index, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description)
        {
            // The unit info is made with no physical quantity.
            return (IUnitInfoCOM)m_unitTable.Create(name, (IPhysicalQuantity)null, type, caseSensitive, noPrefix, number, definition, representations, description);
        }

        [DispId(1610743815)]
        void IUnitFactoryCOM.CreateAddUnitInfo(string name, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string description)
        {
            // An existing entry with the same name is removed first, so this call replaces a unit
            // definition rather than adding a second one.
            IUnitInfo info = m_unitTable[name];
            if (info != null)
            {
                m_unitTable.Remove(info);
            }
            m_unitTable.Create(name, (IPhysicalQuantity)null, type, caseSensitive, noPrefix, number, definition, null, description);
        }

        IUnitParserCOM IUnitFactoryCOM.CreateUnitParser()
        {
            // Unlike the managed CreateUnitParser, this creates the parser through CreateInstance
            // without passing a culture.
            return (IUnitParserCOM)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitParserClassName, DefaultUnitParserImplementation);
        }

        IUnitPrefixCOM IUnitFactoryCOM.CreateUnitPrefix()
        {
            return (IUnitPrefixCOM)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitPrefixClassName, DefaultUnitPrefixImplementation);
        }

        IUnitPrefixCOM IUnitFactoryCOM.CreateUnitPrefixInitialized(string name, int index, int scale, bool notPrefix, string description)
        {
            return (IUnitPrefixCOM)CreateUnitPrefix(name, index, scale, notPrefix, description);
        }
        #endregion // IUnitFactoryCOM Members

        #endregion // IUnitFactoryCOM Members

        #region IUnitFactory2COM Members

        #region IUnitFactory2COM Members

        IUnitCOM IUnitFactory2COM.CreateUnit(string text)
        {
            return (IUnitCOM)CreateUnit(text);
        }

        IUnitCOM IUnitFactory2COM.CreateUnitWithPhysicalQuantity(string text, IPhysicalQuantityCOM physicalQuantity)
        {
            return (IUnitCOM)CreateUnit(text, (IPhysicalQuantity)physicalQuantity);
        }

        IUnitInfoCOM IUnitFactory2COM.CreateUnitInfo()
        {
            return (IUnitInfoCOM)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitInfoClassName, DefaultUnitInfoImplementation);
        }

        IUnitInfoCOM IUnitFactory2COM.CreateUnitInfoInitialized(string name, int index, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description)
        {
            return (IUnitInfoCOM)m_unitTable.Create(name, (IPhysicalQuantity)null, type, caseSensitive, noPrefix, number, definition, representations, description);
        }

        [DispId(1610743815)]
        void IUnitFactory2COM.CreateAddUnitInfo(string name, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string description)
        {
            ((IUnitFactoryCOM)this).CreateAddUnitInfo(name, type, caseSensitive, noPrefix, number, definition, description);
        }

        IUnitParserCOM IUnitFactory2COM.CreateUnitParser()
        {
            return (IUnitParserCOM)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitParserClassName, DefaultUnitParserImplementation);
        }

        IUnitPrefixCOM IUnitFactory2COM.CreateUnitPrefix()
        {
            return (IUnitPrefixCOM)FactoryPlatform.FactoryConfigurationFile.CreateInstance(UnitPrefixClassName, DefaultUnitPrefixImplementation);
        }

        IUnitPrefixCOM IUnitFactory2COM.CreateUnitPrefixInitialized(string name, int index, int scale, bool notPrefix, string description)
        {
            return (IUnitPrefixCOM)CreateUnitPrefix(name, index, scale, notPrefix, description);
        }
        /// <summary>
        /// Both accessors go through IUnitFactory.Modes, so COM writes get the same flag checks and
        /// 'g' update.
        /// </summary>
        UnitModes IUnitFactory2COM.Modes { get { return ((IUnitFactory)this).Modes; } set { ((IUnitFactory)this).Modes = value; } }
        #endregion // IUnitFactory2COM Members

        #endregion // IUnitFactory2COM Members
    }
}
