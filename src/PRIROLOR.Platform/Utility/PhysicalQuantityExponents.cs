/*
 * Records, for a compound unit, each physical quantity together with its exponent and the unit it
 * was given in, kept in Id order through Comparer. Construct fills an instance either from a few
 * fixed unit texts or by parsing a left/right text with the nested Parser. Add and AddRange merge
 * further factors by summing exponents. UnitText renders the entries back to text once and caches
 * it, so all Add calls must come before its first read. Number converts a unit into that text and
 * caches the result until NumberChanged, and static helpers rewrite powers such as ^2 or ^-1 as
 * superscript characters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Utility {
    /// <summary>
    /// Internal helper
    /// </summary>
    internal class Comparer: IComparer<IPhysicalQuantity> {
        /// <summary>
        /// Internal helper
        /// </summary>
        int IComparer<IPhysicalQuantity>.Compare(IPhysicalQuantity x, IPhysicalQuantity y) {
            // Orders by Id alone, so the SortedList keyed with this comparer keeps entries in Id
            // order and treats two quantities with equal Id as the same key.
            return x.Id.CompareTo(y.Id);
        }
    }
    /// <summary>
    /// Internal helper
    /// </summary>
    public class PhysicalQuantityExponents {
        /// <summary>
        /// Passed on to every copy made by Normalize, and used by ConstructUnitText to format
        /// written exponents.
        /// </summary>
        internal readonly CultureInfo m_cultureInfo;
        /// <summary>
        /// Per quantity, First is the exponent and Second is the unit that quantity was given in.
        /// Add sums exponents, so an entry can end up with exponent 0.
        /// </summary>
        internal readonly IDictionary<IPhysicalQuantity, Pair<double, Unit>> m_physicalQuantityExponents = new SortedList<IPhysicalQuantity, Pair<double, Unit>>(new Comparer());

        /// <summary>
        /// Cached result of UnitText. It is built on the first read and not rebuilt when entries
        /// change afterwards.
        /// </summary>
        private string m_unitText;
        /// <summary>
        /// Cached result of Number. Null means the next Number call recomputes it, which
        /// NumberChanged forces.
        /// </summary>
        private double? m_number;
        /// <summary>
        /// Shared regexes and evaluator. They are created on the first call of
        /// TranslatePowersToLabshopUnitString and reused afterwards.
        /// </summary>
        private static Regex m_regexPower2To3;
        private static Regex m_regexPowerMinus1To3;
        private static MatchEvaluator m_replacePowerToLabshop;

        /// <summary>
        /// Constructor
        /// </summary>
        internal PhysicalQuantityExponents(CultureInfo cultureInfo) {
            // Starts with no entries. Fill it with Add or AddRange, or get an already filled
            // instance from Construct.
            m_cultureInfo = cultureInfo;
        }
        
        #region unit text - construction

        // construction algorithm
        // note that we can handle a unit like 
        //      V s/m
        //  or
        //      V s^2/m
        //  or even
        //     mV s/m
        // Case 1: where all exponents are negative: 1 dimension with 
        // simple numeric factor and 1 dimension without numeric factor at all.
        // --> V/m s^-1
        // Case 2: where more than 1 exponents is negative and more than 1 of them are positive. Factors of
        // powers of 10 will be kept in front. The remaining powers are sorted by the sign of its exponents.
        // Positive exponents are listed first, negative exponents follow with a '/'.
        // --> mV s/m
        // Case 3: some exponents are negative and more than 1 exponent is positive and 1 of the unit attribute contains a '/' to separate numerator and denominator. We expect the unit attribute to contain only one '/' for this case - this is ok since unit attributes have been defined that way. We can infer the order from the exponents. The numerator always equals the LHS of the '/'. The denominator always equals the RHS of the '/'.
        // --> V s/m
        // Invalid cases are:
        //  more than 1 exponent is negative and more than 1 of them are positive and no sign '/'
        //  exponent is negative and more than 1 exponent is positive and 1 of the unit attributes contains more than one '/'

        /// <summary>
        /// Internal helper
        /// </summary>
        internal string UnitText {
            // The first read renders the entries present at that moment. Later reads return that
            // same string even if Add has been called since.
            get {
                if(m_unitText == null) {
                    m_unitText = ConstructUnitText(m_physicalQuantityExponents, m_cultureInfo);
                }
                return m_unitText;
            }
        }

        /// <summary>
        /// Renders entries grouped by absolute exponent, in ascending order. Within a group,
        /// positive-exponent units form the numerator and negative-exponent units the denominator;
        /// parentheses are added where a '/' or space would be ambiguous, and then the exponent is
        /// appended. Example: ElectricalPotential^1 in V with Velocity^-1 in m/s form one group of
        /// exponent 1, with numerator V and denominator m/s. The denominator contains '/', so the
        /// result is V/(m/s), provided the created units keep those texts.
        /// </summary>
        private static string ConstructUnitText(IDictionary<IPhysicalQuantity, Pair<double, Unit>> physicalQuantityExponents, CultureInfo cultureInfo) {

            // create a sorted dictionary, where every positive and negative powers are assigned to a list in a Pair
            var orderedPhysicalQuantityExponents = RearrangePhysicalQuantities(physicalQuantityExponents);
            var unitText = "";

            // Assemble the powers
            var first = true;
            // Each entry is one absolute exponent. Its Value.First lists quantities with a
            // positive exponent, and Value.Second those with a negative exponent.
            foreach (var entry in orderedPhysicalQuantityExponents) {
                // assemble the full numerator and denominator strings
                var numerator = ConstructUnitText(entry.Value.First);
                var denominator = ConstructUnitText(entry.Value.Second);

                // encapsulate the numerator and denominator if needed
                var requiresParenthesesAroundNumerator = 
                    numerator.IndexOfAny(new[] {'/', ' '}) != -1 && 
                    denominator != string.Empty;
                // The numerator is bracketed only if it is compound and a denominator follows it.
                // The denominator is bracketed whenever it is compound.
                var requiresParenthesesAroundDenominator = 
                    denominator.IndexOfAny(new[] {'/', ' '}) != -1;
                // encapsulate the entry if needed
                var requiresParenthesesAroundEntry = 
                        numerator.IndexOfAny(new[] {'/', ' '}) != -1 && 
                        (entry.Key != 1 || orderedPhysicalQuantityExponents.Count > 1) || 
                        IsParenthesesRequiredAroundSameAbsoluteExponentEntry(entry);

                // The whole group is bracketed when its numerator is compound and either the
                // exponent is not 1 or other groups exist. It is also bracketed when its exponent
                // covers several quantities or a multi-part unit. A space separates groups that
                // are not bracketed, while a bracketed group is appended directly.
                if(requiresParenthesesAroundEntry) {
                    unitText += "(";
                } else {
                    if(first) {
                        first = false;
                    } else {
                        unitText += " ";
                    }
                }

                // numerator exists
                if(numerator != string.Empty) {
                    unitText += requiresParenthesesAroundNumerator? "(" + numerator + ")" : numerator;
                }

                // denominator exists
                if(denominator != string.Empty) {
                    if(numerator != string.Empty) {
                        unitText += "/";
                    }
                    unitText += requiresParenthesesAroundDenominator ? "(" + denominator + ")" : denominator;
                }

                if(requiresParenthesesAroundEntry) {
                    unitText += ")";
                }

                // exponent
                if(numerator == string.Empty) {
                    // denominator
                    if(denominator != string.Empty) {
                        // When only a denominator exists, the exponent is written as negative.
                        // Example: Velocity^-1 in m/s on its own gives (m/s)^-1.
                        unitText += "^" + (-entry.Key).ToString(cultureInfo);
                    }
                } else {
                    // numerator
                    if(entry.Key != 1 && entry.Key != 0) {
                        // Exponents 1 and 0 are not written after a numerator. Any other exponent
                        // is formatted with the instance's culture.
                        unitText += "^" + entry.Key.ToString(cultureInfo);
                    }
                }
            }

            return unitText;
        }

        /// <summary>
        /// Builds a map from absolute exponent to two lists, positive exponents in First and
        /// negative ones in Second, sorted by ascending exponent. Example: Mass^1, Length^2 and
        /// Time^-2 give key 1 -&gt; ([Mass], []) and key 2 -&gt; ([Length], [Time]).
        /// </summary>
        private static IDictionary<double, Pair<List<Pair<IPhysicalQuantity, Unit>>, List<Pair<IPhysicalQuantity, Unit>>>> RearrangePhysicalQuantities(IDictionary<IPhysicalQuantity, Pair<double, Unit>> physicalQuantityExponents) {

            // create a sorted dictionary, where every positive and negative powers (unit/physical quanttity combination) are assigned to a list in a Pair
            IDictionary<double, Pair<List<Pair<IPhysicalQuantity, Unit>>, List<Pair<IPhysicalQuantity, Unit>>>> ordered
                = new SortedList<double, Pair<List<Pair<IPhysicalQuantity, Unit>>, List<Pair<IPhysicalQuantity, Unit>>>>();
            foreach(var entry in physicalQuantityExponents) {
                // Exponents that are not (almost) whole numbers cannot be rendered, and throw
                // NotSupportedException.
                var exponent = Math.Abs(entry.Value.First);
                if(!exponent.AlmostEquals(Math.Round(exponent))) {
                    throw new NotSupportedException();
                }
                // Zero exponents are dropped unless they are the only entry, in which case that
                // group must still produce some text.
                if(exponent == 0 && physicalQuantityExponents.Count != 1) {
                    continue; // fundamental sort order, skip as we only output the remaining number once 
                }

                Pair<List<Pair<IPhysicalQuantity, Unit>>, List<Pair<IPhysicalQuantity, Unit>>> entries;
                if(!ordered.TryGetValue(exponent, out entries)) {
                    entries = new Pair<List<Pair<IPhysicalQuantity, Unit>>, List<Pair<IPhysicalQuantity, Unit>>>(
                        new List<Pair<IPhysicalQuantity, Unit>>(), new List<Pair<IPhysicalQuantity, Unit>>());
                    ordered.Add(exponent, entries);
                }

                // A lone zero-exponent entry goes into both lists, so it renders as both numerator
                // and denominator, with no exponent written.
                if(exponent == 0) {
                    if(physicalQuantityExponents.Count == 1) {
                        // number
                        entries.First.Add(new Pair<IPhysicalQuantity, Unit>(entry.Key, entry.Value.Second));
                        entries.Second.Add(new Pair<IPhysicalQuantity, Unit>(entry.Key, entry.Value.Second));
                    }
                } else {
                    if(entry.Value.First > 0) {
                        entries.First.Add(new Pair<IPhysicalQuantity, Unit>(entry.Key, entry.Value.Second));
                    } else {
                        entries.Second.Add(new Pair<IPhysicalQuantity, Unit>(entry.Key, entry.Value.Second));
                    }
                }
            }

            return ordered;
        }

        /// <summary>
        /// Returns false for exponents 0 and 1. For other exponents it returns true when the group
        /// holds two or more quantities, so the exponent covers the whole bracketed group. For a
        /// single quantity it returns true only when that quantity's unit has more than one part.
        /// </summary>
        private static bool IsParenthesesRequiredAroundSameAbsoluteExponentEntry(KeyValuePair<double, Pair<List<Pair<IPhysicalQuantity, Unit>>, List<Pair<IPhysicalQuantity, Unit>>>> entry) {
            var exponentNeedsParentheses = 
                entry.Key != 1 &&  entry.Key != 0;
            if(exponentNeedsParentheses) {
                var tooManyPhysicalQuantities =
                    entry.Value.First.Count + entry.Value.Second.Count == 1;
                // With exactly one quantity in the group, its unit is taken from whichever list
                // holds it.
                if(tooManyPhysicalQuantities) {
                    var unit = entry.Value.First.Count == 1?
                        entry.Value.First[0].Second : 
                        entry.Value.Second[0].Second;
                    return unit.UnitParts.Count > 1;
                } else {
                    return true;
                }
            } else {
                return false;
            }
        }

        /// <summary>
        /// Joins the unit texts of one side, numerator or denominator, using spaces. Each unit
        /// comes from the entry's own unit text when that is set, otherwise from
        /// PhysicalQuantityExponentsFactory.PreferredUnits, and otherwise from the quantity's
        /// StandardUnit.
        /// </summary>
        private static string ConstructUnitText(List<Pair<IPhysicalQuantity, Unit>> physicalQuantities) {
            string unitText = "";
            var first = true;
            
            foreach(var entry in physicalQuantities) {
                IUnit preferredUnitForPhysicalQuantity;
                if (!string.IsNullOrEmpty(entry.Second.UnitTextInternal)) {
                    // use the UnitText of the value
                    preferredUnitForPhysicalQuantity = UnitFactory.Factory.CreateUnit(entry.Second.UnitTextInternal);
                } else if (!PhysicalQuantityExponentsFactory.PreferredUnits.TryGetValue(entry.First, out preferredUnitForPhysicalQuantity)) {
                    // use the standard unit for the value
                    preferredUnitForPhysicalQuantity = entry.First.StandardUnit;
                }

                // A unit whose text is empty adds nothing. A side made only of such units renders
                // as empty, and the caller then treats that side as absent.
                var currentUnitText = (preferredUnitForPhysicalQuantity as Unit).UnitTextInternal;
                if(string.IsNullOrEmpty(currentUnitText)) {
                    continue;
                }
                // A non-simple unit in a list of several is bracketed and appended without a
                // leading space. Example: if m/s is not simple, the list m/s, V renders as (m/s)
                // V, while V, m/s renders as V(m/s).
                var isParenthesesRequiredForComplexUnits = !preferredUnitForPhysicalQuantity.IsSimple && physicalQuantities.Count > 1;
                if (isParenthesesRequiredForComplexUnits) {
                    unitText += "(" + currentUnitText + ")";
                } else {
                    unitText += first ? "" : " ";
                    unitText += currentUnitText;
                }
                first = false;
            }
            return unitText;
        }

        #endregion

        /// <summary>
        /// Returns the unit's number expressed in UnitText, computing it once and then caching it.
        /// If UnitText is empty and the unit has no physical quantity, the unit's own number is
        /// used. Otherwise the unit is converted to a unit built from UnitText.
        /// </summary>
        internal double Number(Unit unit) {
            if(!m_number.HasValue) {
                var unitText = UnitText;
                if(unitText == "" && unit.PhysicalQuantity == null) {
                    m_number = unit.NumberInternal;
                    return m_number.Value;
                }
                try {
                    // Any exception from building the target unit or from the conversion is caught
                    // below, so that Number falls back to the unit's own number instead of
                    // failing.
                    var newUnit = unit.Convert(new Unit(unitText));
                    m_number = ((Unit) newUnit).NumberInternal; // if there any factors from m V/Hz/dB they have been extracted already
                }
                catch {
                    // fall back
                    m_number = unit.NumberInternal; // if there any factors from m V/Hz/dB they have been extracted already
                }
            }
            return m_number.Value;
        }

        /// <summary>
        /// Call this after the value's number changes so the next Number call recomputes it. The
        /// cached unit text is kept.
        /// </summary>
        internal void NumberChanged() {
            m_number = null;
        }

        /// <summary>
        /// Writes each entry as Id:exponent:unit text: in Id order, with a trailing colon after
        /// every entry. Example: exponent -1 with unit text m/s gives &lt;Id&gt;:-1:m/s:.
        /// </summary>
        internal string ToSerializedString() {
            var retval = string.Empty;
            foreach(var entry in m_physicalQuantityExponents) {
                // No format provider is passed, so the current culture formats the exponent.
                retval += string.Format("{0}:{1}:{2}:", entry.Key.Id, entry.Value.First, entry.Value.Second.UnitTextInternal);
            }
            return retval;
        }

        /// <summary>
        /// Lazily yields each quantity with its exponent, in Id order, leaving out the units.
        /// </summary>
        internal IEnumerable<Pair<IPhysicalQuantity, double>> PhysicalQuantityExponentsx {
            get {
                foreach(var entry in m_physicalQuantityExponents) {
                    yield return new Pair<IPhysicalQuantity, double>(entry.Key, entry.Value.First);
                }
            }
        }

        /// <summary>
        /// Merges one factor. A new quantity is stored as given, while an existing one gets the
        /// exponent added; if the unit texts differ, the unit is replaced by the quantity's
        /// StandardUnit cast to Unit. Example: Add(Length, 1, m) then Add(Length, 1, mm) leaves
        /// Length with exponent 2 in its standard unit. Add(Length, -1, m) after Add(Length, 1, m)
        /// leaves an entry with exponent 0, which is kept.
        /// </summary>
        internal void Add(IPhysicalQuantity physicalQuantity, double exponent, Unit unit) {
            Pair<double, Unit> physicalQuantityExponent;
            if(!m_physicalQuantityExponents.TryGetValue(physicalQuantity, out physicalQuantityExponent)) {
                m_physicalQuantityExponents.Add(physicalQuantity, new Pair<double, Unit>(exponent, unit));
            } else {
                physicalQuantityExponent.First += exponent;
                if(physicalQuantityExponent.Second.UnitTextInternal != unit.UnitTextInternal) {
                    // in case of different units for the same PhysicalQuantity, we take the standard unit
                    physicalQuantityExponent.Second = physicalQuantity.StandardUnit as Unit;
                }
                // store back in case of struct value
                m_physicalQuantityExponents[physicalQuantity] = physicalQuantityExponent;
            }
        }

        /// <summary>
        /// Merges every entry of another instance through Add, so quantities present in both have
        /// their exponents summed.
        /// </summary>
        internal void AddRange(PhysicalQuantityExponents physicalQuantityExponents) {
            foreach(var entry in physicalQuantityExponents.m_physicalQuantityExponents) {
                Add(entry.Key, entry.Value.First, entry.Value.Second);
            }
        }

        /// <summary>
        /// Normalizes all number factors to its standards
        /// </summary>
        /// <param name="type">unit type</param>
        /// <param name="prefixReduction">Prefix reduction</param>
        /// <param name="prefixesAllowed">Allowed prefixes</param>
        /// <param name="extractExponent">if true extracts exponents from basic units </param>
        internal PhysicalQuantityExponents Normalize(UnitType type, UnitPrefixReduction prefixReduction, string prefixesAllowed, bool extractExponent) {
            // Builds a fresh instance with the same culture and empty caches. Each entry with a
            // non-zero exponent keeps that exponent, while its unit is rebuilt from its text and
            // normalized with the given settings. Entries go straight into the dictionary because
            // the source keys are already unique.
            var normalizedPhysicalQuantityExponents = new PhysicalQuantityExponents(m_cultureInfo);
            foreach(var entry in m_physicalQuantityExponents) {
                // in case of exponents being 1, we have probably normalized eighter mV to V or m/s to mm/µs
                if(entry.Value.First != 0) { // eg. we need this in case the normalized input value is 0 and a standard unit is used eg. dB (re 1V)
                    normalizedPhysicalQuantityExponents.m_physicalQuantityExponents.Add(entry.Key,
                        new Pair<double, Unit>(entry.Value.First,
                            new Unit(entry.Value.Second.UnitTextInternal).Normalize(type, prefixReduction,
                                prefixesAllowed, extractExponent) as Unit));
                }
            }
            return normalizedPhysicalQuantityExponents;
        }

        #region labshop unit conversion

        /// <summary>
        /// Rewrites powers 2 and 3, and -1 to -3, as superscript characters, e.g. m/s^2 becomes
        /// m/s² and V s^-1 becomes V s¯¹. A power followed by a digit, '.' or ',' is left alone, so
        /// m^25 and m^2.5 stay as they are. The character after the power is part of the match, but
        /// the replacement keeps it.
        /// </summary>
        internal static string TranslatePowersToLabshopUnitString(string unitString) {
            // The regexes and evaluator are built only on the first call, and are reused by every
            // later call.
            if(m_replacePowerToLabshop == null) {
                var unitPotentialFollowingChars= @"([^\.,0-9]|$)";
                m_regexPower2To3 = new Regex("(?<Power>" + @"\^+?(2|3)" + ")" + unitPotentialFollowingChars);
                m_regexPowerMinus1To3 = new Regex("(?<Power>" + @"\^-(1|2|3)" + ")" + unitPotentialFollowingChars);
                m_replacePowerToLabshop = TranslatePowerToLabshop;
            }
            unitString = m_regexPower2To3.Replace(unitString, m_replacePowerToLabshop);
            unitString = m_regexPowerMinus1To3.Replace(unitString, m_replacePowerToLabshop);
            return unitString;
        }

        /// <summary>
        /// Maps the matched power to its superscript form. Only the power inside the whole match is
        /// replaced, so the trailing character captured after it survives.
        /// </summary>
        private static string TranslatePowerToLabshop(Match match) {
            var power = match.Groups["Power"].Value;
            switch(power) {
                case "^-1": {
                    return match.Value.Replace("^-1", "¯¹");
                }
                case "^-2": {
                    return match.Value.Replace("^-2", "¯²");
                }
                case "^-3": {
                    return match.Value.Replace("^-3", "¯³");
                }
                case "^2":
                case "^+2": {
                    return match.Value.Replace("^2", "²");
                }
                case "^3":
                case "^+3": {
                    return match.Value.Replace("^3", "³");
                }
                // Reached when the Power group holds text that none of the cases list, and
                // reported as InvalidOperationException.
                default: {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "UnitFactory.TranslatePowerToLabshop - invalid power expression: '{0}'", match.Groups["Power"].Value));
                }
            }
        }
        #endregion

        #region parser - construction

        /// <summary>
        /// Turns a unit's text into exponents. A few fixed texts map to hard-coded entries:
        /// potential in V or mV over velocity or acceleration. Any other text is parsed, and only a
        /// top-level division whose two sides UnitFactory can create with a physical quantity
        /// yields an instance, with exponent 1 on the left and -1 on the right. Every other case
        /// returns null. Example: V/Hz parses to left V and right Hz, giving V's quantity ^1 and
        /// Hz's quantity ^-1, if the factory knows both.
        /// </summary>
        internal static PhysicalQuantityExponents Construct(Unit unit) {
            PhysicalQuantityExponents retval = null;

            // Each fixed text is accepted in its ^ form, its superscript form, and the V/m s¯
            // form. Each adds the potential with exponent 1 and the second quantity with exponent
            // -1.
            if(unit.UnitTextInternal == "V s/m" || unit.UnitTextInternal == "V/m s¯¹") {
                retval = new PhysicalQuantityExponents(unit.CultureInfo);
                retval.Add(PhysicalQuantities.ElectricalPotential, 1, new Unit("V"));
                retval.Add(PhysicalQuantities.Velocity, -1, new Unit("m/s"));
            } else if(unit.UnitTextInternal == "V s^2/m" || unit.UnitTextInternal == "V s²/m" || unit.UnitTextInternal == "V/m s¯²") {
                retval = new PhysicalQuantityExponents(unit.CultureInfo);
                retval.Add(PhysicalQuantities.ElectricalPotential, 1, new Unit("V"));
                retval.Add(PhysicalQuantities.Acceleration, -1, new Unit("m/s^2"));
            } else if(unit.UnitTextInternal == "mV s/m" || unit.UnitTextInternal == "mV/m s¯¹") {
                retval = new PhysicalQuantityExponents(unit.CultureInfo);
                retval.Add(PhysicalQuantities.ElectricalPotential, 1, new Unit("mV"));
                retval.Add(PhysicalQuantities.Velocity, -1, new Unit("m/s"));
            } else if(unit.UnitTextInternal == "mV s^2/m" || unit.UnitTextInternal == "mV s²/m" || unit.UnitTextInternal == "mV/m s¯²") {
                retval = new PhysicalQuantityExponents(unit.CultureInfo);
                retval.Add(PhysicalQuantities.ElectricalPotential, 1, new Unit("mV"));
                retval.Add(PhysicalQuantities.Acceleration, -1, new Unit("m/s^2"));
            } else {
                // Exceptions from the parser, such as ArgumentException for a missing ')', are not
                // caught here and reach the caller.
                var tree = new Parser(unit.UnitTextInternal).Root;
                // The root is a division only when it has both sides and its Content is '/'. A
                // side that is itself a nested expression is passed to the factory as its
                // bracketed text, e.g. (a/b).
                if(tree.Left != null && tree.Right != null && tree.Content == "/") {
                    var leftUnit = UnitFactory.Factory.CreateUnit(tree.Left.ToString(), false);
                    var rightUnit = UnitFactory.Factory.CreateUnit(tree.Right.ToString(), false);
                    if(leftUnit != null && leftUnit.PhysicalQuantity != null && rightUnit != null && rightUnit.PhysicalQuantity != null) {
                        retval = new PhysicalQuantityExponents(unit.CultureInfo);
                        retval.Add(leftUnit.PhysicalQuantity, 1, leftUnit as Unit);
                        retval.Add(rightUnit.PhysicalQuantity, -1, rightUnit as Unit);
                    }
                }
            }
            return retval;
        }

        #region c style parser - for unit text

        /// <summary>
        /// Builds a binary tree from unit text, with '/' as the only operator. Adjacent operands
        /// are joined by an empty Content, and brackets group a sub-expression. Chains associate to
        /// the left. Example: a/b/c gives a Root with Left (a/b), Content '/' and Right c.
        /// </summary>
        internal class Parser {
            internal Parser(string unitText) {
                // MoveNext is called once so that Current holds the first token before Expr
                // starts.
                var lexer = new Lexer(unitText).GetEnumerator();
                lexer.MoveNext();
                Root = new Node(string.Empty);
                Expr(lexer, Root);
            }

            internal Node Root {get; private set;}

            /// <summary>
            /// Fills node from the current token onward: each operand goes into Left, then Right.
            /// Once both are filled, they are pushed down into a new Left child so the node can
            /// take the next operand. It stops at the end marker or at a token that cannot start an
            /// operand, and returns at ')' so the caller can consume it.
            /// </summary>
            private static void Expr(IEnumerator<string> lexer, Node node) {
                while(true) {
                    // An opening bracket starts a child node that is parsed recursively. The
                    // matching ')' must follow it, otherwise ArgumentException is thrown.
                    if(lexer.Current == "(") {
                        lexer.MoveNext();
                        var newNode = new Node(string.Empty);
                        if(node.Left == null) {
                            node.Left = newNode;
                        } else if(node.Right == null) {
                            node.Right = newNode;
                        } else {
                            throw new NotImplementedException();
                        }
                        Expr(lexer, newNode);
                        if(lexer.Current == ")") {
                            lexer.MoveNext();
                        } else {
                            throw new ArgumentException();
                        }
                    }
                    else if(lexer.Current != "(" && lexer.Current != ")" && lexer.Current != "/" && lexer.Current != "") {
                        // Any other non-empty token becomes a leaf, including text with spaces
                        // such as 'V s'.
                        var newNode = new Node(lexer.Current);
                        if(node.Left == null) {
                            node.Left = newNode;
                        } else if (node.Right == null) {
                            node.Right = newNode;
                        } else {
                            throw new ApplicationException();
                        }
                        lexer.MoveNext();
                    } else  {
                        break;
                    }
                    // The empty string is the lexer's end marker.
                    if(lexer.Current == "") {
                        break;
                    }
                    if(lexer.Current == ")") {
                        return;
                    }
                    // With both sides set, they move into a new Left child that carries this
                    // node's operator, freeing Right for the next operand. Example: after a/b, the
                    // node becomes Left = (a/b) and Right = null.
                    if(node.Left != null && node.Right != null) {
                        var parent = new Node(node.Content);
                        parent.Left = node.Left;
                        parent.Right = node.Right;
                        node.Left = parent;
                        node.Right = null;
                    }
                    // A '/' becomes the operator for the next operand. Anything else leaves an
                    // empty operator, meaning the two operands are simply juxtaposed.
                    if(lexer.Current == "/") {
                        node.Content = lexer.Current;
                        lexer.MoveNext();
                    } else {
                        node.Content = string.Empty;
                    }
                }
            }

            internal class Node {
                // node constructor
                internal Node(string content) {Content = content;}
                /// <summary>
                /// Rebuilds text in the order Left, Content, Right, and brackets any node that has
                /// both children. Construct relies on this to hand each side to UnitFactory as
                /// text. Example: node a/b gives (a/b), and a leaf gives its own token.
                /// </summary>
                public override string ToString() {
                    var retval = string.Empty;
                    if(Left != null && Right != null) {
                        retval += "(";
                    }
                    if(Left != null) {
                        retval += Left.ToString();
                    }
                    retval += Content;
                    if(Right != null) {
                        retval += Right.ToString();
                    }
                    if(Left != null && Right != null) {
                        retval += ")";
                    }
                    return retval;
                }
                // node
                internal Node Left {get; set;}
                internal Node Right {get; set;}
                internal string Content {get; set;}
            }

            /// <summary>
            /// Splits unit text at '(', ')' and '/'.
            /// </summary>
            internal class Lexer {
                private readonly string m_unitText;

                internal Lexer(string unitText) {
                    m_unitText = unitText;
                }
          
                /// <summary>
                /// Yields the text between delimiters, skipping empty pieces but keeping spaces.
                /// Each delimiter comes out as its own one-character string, followed by the
                /// remaining tail and finally an empty string as end marker. Example: V/(m s)
                /// yields V, /, (, m s, ), and then the empty string. An empty text yields only the
                /// end marker, which leaves the root without children.
                /// </summary>
                internal IEnumerator<string> GetEnumerator() {
                    var delimiters = new[] {'(', ')', '/'};
                    var prevIndex = 0;
                    while(true) {
                        var nextIndex = m_unitText.IndexOfAny(delimiters, prevIndex);
                        if(nextIndex == -1) {
                            break;
                        }
                        var displacement = nextIndex - prevIndex;
                        if(displacement > 0) {
                            yield return m_unitText.Substring(prevIndex, displacement);
                        }
                        yield return m_unitText[nextIndex].ToString();
                        prevIndex = nextIndex + 1;
                    }
                    if(prevIndex < m_unitText.Length) {
                        yield return m_unitText.Substring(prevIndex);
                    }
                    yield return string.Empty;
                }
            }
        }
        #endregion
        #endregion
    }
}
