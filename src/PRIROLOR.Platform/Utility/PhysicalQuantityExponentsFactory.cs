/*
 * Tracks, for composed units, which physical quantities they are built from and with what
 * exponents, and rewrites time-related products and quotients into simpler quantities. Multiply,
 * Divide and Power start from a unit's cached exponent set, or from a one-entry set built from its
 * physical quantity, combine those sets, and pass them to Reduce. Reduce hands off to
 * AdvancedReduce only when one operand is time alone. AdvancedReduce then applies the static law
 * table to replace pairs of quantities with a derived quantity and a generated unit. Every entry
 * point except Construct returns null when UnitFactory.CalculateAndUsePhysicalQuantityExponents is
 * off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    static class PhysicalQuantityExponentsFactory 
    {
        /// <summary>
        /// Shared static map from a quantity to a unit. The static constructor requires each key to
        /// equal the PhysicalQuantity of its mapped unit.
        /// </summary>
        internal static readonly Dictionary<IPhysicalQuantity, IUnit> PreferredUnits = new Dictionary<IPhysicalQuantity, IUnit>();

        /// <summary>
        /// Rewrite laws, set once by the static constructor. A law (q1,e1),(q2,e2),(q3,e3) fires
        /// when the set holds q1 and q2 with exponents at least as large as e1 and e2, and with the
        /// same signs. It then takes e1 and e2 away and adds q3 with exponent e3.
        /// </summary>
        private static List<Triple<KeyValuePair<IPhysicalQuantity, double>, KeyValuePair<IPhysicalQuantity, double>, KeyValuePair<IPhysicalQuantity, double>>> m_laws;

        static PhysicalQuantityExponentsFactory()
        {
            var laws = new List<Triple<KeyValuePair<IPhysicalQuantity, double>, KeyValuePair<IPhysicalQuantity, double>, KeyValuePair<IPhysicalQuantity, double>>>();
            laws.Add(CreateLaw(PhysicalQuantities.Acceleration, 1, PhysicalQuantities.Time, 1, PhysicalQuantities.Velocity, 1));
            laws.Add(CreateLaw(PhysicalQuantities.Velocity, 1, PhysicalQuantities.Time, 1, PhysicalQuantities.Displacement, 1));
            laws.Add(CreateLaw(PhysicalQuantities.Displacement, 1, PhysicalQuantities.Time, -1, PhysicalQuantities.Velocity, 1));
            laws.Add(CreateLaw(PhysicalQuantities.Velocity, 1, PhysicalQuantities.Time, -1, PhysicalQuantities.Acceleration, 1));
            laws.Add(CreateLaw(PhysicalQuantities.AngularAcceleration, 1, PhysicalQuantities.Time, 1, PhysicalQuantities.AngularVelocity, 1));
            laws.Add(CreateLaw(PhysicalQuantities.AngularVelocity, 1, PhysicalQuantities.Time, 1, PhysicalQuantities.PlanarAngle, 1));
            laws.Add(CreateLaw(PhysicalQuantities.PlanarAngle, 1, PhysicalQuantities.Time, -1, PhysicalQuantities.AngularVelocity, 1));
            laws.Add(CreateLaw(PhysicalQuantities.AngularVelocity, 1, PhysicalQuantities.Time, -1, PhysicalQuantities.AngularAcceleration, 1));
            laws.Add(CreateLaw(PhysicalQuantities.Acceleration, -1, PhysicalQuantities.Time, -1, PhysicalQuantities.Velocity, -1));
            laws.Add(CreateLaw(PhysicalQuantities.Velocity, -1, PhysicalQuantities.Time, -1, PhysicalQuantities.Displacement, -1));
            laws.Add(CreateLaw(PhysicalQuantities.Displacement, -1, PhysicalQuantities.Time, 1, PhysicalQuantities.Velocity, -1));
            laws.Add(CreateLaw(PhysicalQuantities.Velocity, -1, PhysicalQuantities.Time, 1, PhysicalQuantities.Acceleration, -1));
            laws.Add(CreateLaw(PhysicalQuantities.AngularAcceleration, -1, PhysicalQuantities.Time, -1, PhysicalQuantities.AngularVelocity, -1));
            laws.Add(CreateLaw(PhysicalQuantities.AngularVelocity, -1, PhysicalQuantities.Time, -1, PhysicalQuantities.PlanarAngle, -1));
            laws.Add(CreateLaw(PhysicalQuantities.PlanarAngle, -1, PhysicalQuantities.Time, 1, PhysicalQuantities.AngularVelocity, -1));
            laws.Add(CreateLaw(PhysicalQuantities.AngularVelocity, -1, PhysicalQuantities.Time, 1, PhysicalQuantities.AngularAcceleration, -1));
            m_laws = laws;

            // An exception thrown here fails type initialization, so no member of this class can
            // be used afterwards.
            foreach (var item in PreferredUnits)
            {
                if (item.Key != item.Value.PhysicalQuantity)
                {
                    throw new ApplicationException();
                }
            }
        }

        /// <summary>
        /// Packs three quantity/exponent pairs into one law in the order first, second, third that
        /// AdvancedReduce relies on.
        /// </summary>
        private static Triple<KeyValuePair<IPhysicalQuantity, double>, KeyValuePair<IPhysicalQuantity, double>, KeyValuePair<IPhysicalQuantity, double>> CreateLaw(IPhysicalQuantity first, double firstExponent, IPhysicalQuantity second, double secondExponent, IPhysicalQuantity third, double thirdExponent)
        {
            return new Triple<KeyValuePair<IPhysicalQuantity, double>, KeyValuePair<IPhysicalQuantity, double>, KeyValuePair<IPhysicalQuantity, double>>(
                new KeyValuePair<IPhysicalQuantity, double>(first, firstExponent),
                new KeyValuePair<IPhysicalQuantity, double>(second, secondExponent),
                new KeyValuePair<IPhysicalQuantity, double>(third, thirdExponent));
        }

        #region PhysicalQuantityExponents:

        /// <summary>
        /// Gives up with null when either operand has no exponent set and Construct cannot build
        /// one from its quantity.
        /// </summary>
        internal static PhysicalQuantityExponents Divide(Unit left, IUnit _right, Unit resultUnit)
        {
            if (!UnitFactory.CalculateAndUsePhysicalQuantityExponents) return null;

            var right = _right as Unit;
            var l = left.m_physicalQuantityExponents ?? Construct(left);
            if (l == null) return null;
            var r = right.m_physicalQuantityExponents ?? Construct(right);
            if (r == null) return null;
            // Negated exponents go into a fresh set, because r may be the right unit's own cached
            // set and must not be changed.
            var rn= new PhysicalQuantityExponents(r.m_cultureInfo);
            foreach (var item in r.m_physicalQuantityExponents)
            {
                rn.m_physicalQuantityExponents.Add(item.Key, new Pair<double, Unit>(-item.Value.First, item.Value.Second));
            }
            return Reduce(l, rn, resultUnit);
        }

        /// <summary>
        /// Merges both sets, then tries law rewriting only if an operand is time alone. The
        /// absolute time exponent caps how many rewrites may happen. Example: Displacement divided
        /// by Time^2 allows two.
        /// </summary>
        private static PhysicalQuantityExponents Reduce(PhysicalQuantityExponents x, PhysicalQuantityExponents y, Unit resultUnit)
        {
            var result = new PhysicalQuantityExponents(x.m_cultureInfo);
            result.AddRange(x);
            result.AddRange(y);

            // x is checked first, so when both operands are time alone, x's exponent sets the cap.
            if (x.m_physicalQuantityExponents.Count == 1 && x.m_physicalQuantityExponents.ContainsKey(PhysicalQuantities.Time) != false)
            {
                return AdvancedReduce(result, resultUnit, Math.Abs(x.m_physicalQuantityExponents[PhysicalQuantities.Time].First));
            }

            if (y.m_physicalQuantityExponents.Count == 1 && y.m_physicalQuantityExponents.ContainsKey(PhysicalQuantities.Time) != false)
            {
                return AdvancedReduce(result, resultUnit, Math.Abs(y.m_physicalQuantityExponents[PhysicalQuantities.Time].First)); 
            }
            return result;
        }

        /// <summary>
        /// Repeats passes until a pass applies no law or absTimeExponent falls below 1. Example:
        /// {Displacement 1, Time -2} matches the Displacement/Time law and becomes Velocity 1, Time
        /// -1 with a cap of 1. The Velocity/Time law then gives Acceleration 1 and a cap of 0.
        /// </summary>
        private static PhysicalQuantityExponents AdvancedReduce(PhysicalQuantityExponents x, Unit resultUnit, double absTimeExponent)
        {
            var result = new PhysicalQuantityExponents(x.m_cultureInfo);
            result.AddRange(x);
            var loopAgain = false;
            do
            {
                loopAgain = false;
                foreach (var law in m_laws)
                {
                    bool leftMatch = false;
                    bool rightMatch = false;
                    Unit leftLocalUnit = null;
                    Unit rightLocalUnit = null;

                    // Each entry is tested against the law's first quantity, and against the
                    // second only if it did not match the first.
                    foreach (var item in result.m_physicalQuantityExponents)
                    {
                        if (item.Key == law.First.Key)
                        {
                            if (Math.Abs(item.Value.First) >= Math.Abs(law.First.Value))
                            {
                                // True when both exponents are positive or both are not. A zero
                                // entry never matches, because the magnitude check above already
                                // failed against the law exponents of 1.
                                if (!((item.Value.First > 0) ^ (law.First.Value > 0)))
                                {
                                    leftMatch = true;
                                    leftLocalUnit = item.Value.Second;
                                    continue;
                                }
                            }
                        }
                        if(item.Key == law.Second.Key)
                        {
                            if (Math.Abs(item.Value.First) >= Math.Abs(law.Second.Value))
                            {
                                if (!((item.Value.First > 0) ^ (law.Second.Value > 0)))
                                {
                                    rightMatch = true;
                                    rightLocalUnit = item.Value.Second;
                                    continue;
                                }
                            }
                        }
                    }

                    if (leftMatch)
                    {
                        if (rightMatch)
                        {
                            result.Add(law.First.Key, -law.First.Value, leftLocalUnit);//Remove the left side.
                            result.Add(law.Second.Key, -law.Second.Value, rightLocalUnit);//Remove the right side.

                            //Compute the new unit
                            var name = string.Format("({0})", resultUnit.Text);

                            // The name begins with the result unit's text. It then appends, for
                            // each remaining nonzero entry, its unit text (or the quantity's
                            // standard unit text when that is empty) raised to the negated
                            // exponent. The third quantity is added only after this loop, so it is
                            // left out of the name.
                            foreach (var item in result.m_physicalQuantityExponents)
                            {
                                if (item.Value.First != 0)
                                {
                                    var unitText = !string.IsNullOrEmpty(item.Value.Second.UnitTextInternal) ? item.Value.Second.UnitTextInternal : (item.Key.StandardUnit as Unit).UnitTextInternal;
                                    name += string.Format("({0})^{1} ", unitText, -item.Value.First);
                                }
                            }
                            var newLocalUnit = new Unit(name);
                            result.Add(law.Third.Key, law.Third.Value, newLocalUnit.Normalize(UnitType.Other) as Unit);
                            loopAgain = true;
                            absTimeExponent--;
                            // Breaking out restarts the law scan from the beginning on the updated
                            // set.
                            break;
                        }
                    }
                }
            }
            while (loopAgain && absTimeExponent >= 1);

            return result;
        }


        /// <summary>
        /// Same as Divide but without negation: both sets are merged as they stand before
        /// reduction.
        /// </summary>
        internal static PhysicalQuantityExponents Multiply(Unit left, IUnit _right, Unit resultUnit)
        {
            if (!UnitFactory.CalculateAndUsePhysicalQuantityExponents) return null;

            var right = _right as Unit;
            var l = left.m_physicalQuantityExponents ?? Construct(left); if (l == null) return null;
            var r = right.m_physicalQuantityExponents ?? Construct(right); if (r == null) return null;
            return Reduce(l, r, resultUnit);
        }

        /// <summary>
        /// Returns an empty set, not null, when the unit has no cached exponents, no quantity and
        /// not exactly one unit part.
        /// </summary>
        internal static PhysicalQuantityExponents Power(Unit unit, double exponent)
        {
            if (!UnitFactory.CalculateAndUsePhysicalQuantityExponents) return null;

            var result = new PhysicalQuantityExponents(unit.CultureInfo);
            if (unit.m_physicalQuantityExponents == null)
            {
                if (unit.PhysicalQuantity != null)
                {
                    result.m_physicalQuantityExponents.Add(unit.PhysicalQuantity, new Pair<double, Unit>(exponent, unit));
                }
                else if (unit.UnitParts.Count == 1)
                {
                    // A unit with a single part but no quantity is resolved by creating a unit
                    // from the part's name. The part's exponent is then multiplied by the
                    // requested one, e.g. a part squared and raised to 3 gives 6.
                    var u = UnitFactory.Factory.CreateUnit(((UnitPart)unit.Parts[0]).Name, false);
                    if (u != null && u.PhysicalQuantity != null) result.Add(u.PhysicalQuantity, ((UnitPart)unit.Parts[0]).Exponent*exponent, u as Unit);
                }
            }
            else
            {
                // A cached set is scaled entry by entry and keeps each entry's unit. Example:
                // Velocity 1 raised to -1 gives Velocity -1.
                foreach (var item in unit.m_physicalQuantityExponents.m_physicalQuantityExponents)
                {
                    result.m_physicalQuantityExponents.Add(item.Key, new Pair<double, Unit>(item.Value.First * exponent, item.Value.Second));
                }
            }
            return result;
        }

        /// <summary>
        /// Reads colon-separated triples of quantity key, exponent and unit text. The exponent is
        /// parsed with the invariant culture whatever cultureInfo says.
        /// </summary>
        internal static PhysicalQuantityExponents FromSerializedString(string str, CultureInfo cultureInfo)
        {
            if (!UnitFactory.CalculateAndUsePhysicalQuantityExponents) return null;

            var result = new PhysicalQuantityExponents(cultureInfo);
            var items = str.Split(':');
            // The bound Length - 1 ignores a single trailing element, e.g. the empty piece after a
            // final colon. With four pieces, only i = 0 runs.
            for (var i = 0; i < items.Length - 1; i += 3)
            {
                var x = UnitFactory.PhysicalQuantityTableStatic[items[i]];
                result.Add(x, double.Parse(items[i + 1], CultureInfo.InvariantCulture), new Unit(items[i + 2]));
            }
            return result;
        }
        #endregion PhysicalQuantityExponents.
        /// <summary>
        /// Returns the unit's own set object itself, so caller and unit share it, or null when the
        /// unit has none.
        /// </summary>
        internal static PhysicalQuantityExponents Clone(Unit unit)
        {
            if (!UnitFactory.CalculateAndUsePhysicalQuantityExponents) return null;
            return unit.m_physicalQuantityExponents;
        }

        #region Helper methods
        /// <summary>
        /// Builds a one-entry set of the unit's quantity with exponent 1. Returns null for a unit
        /// that has a Reference or no PhysicalQuantity, which makes Divide and Multiply give up.
        /// </summary>
        internal static PhysicalQuantityExponents Construct(Unit unit)
        {
            if (unit.Reference != null)
            {
                return null;
            }
            PhysicalQuantityExponents result = null;
            if (unit.PhysicalQuantity != null)
            {
                result = new PhysicalQuantityExponents(unit.CultureInfo);
                result.Add(unit.PhysicalQuantity, 1, unit);
            }
            return result;
        }

        #endregion Helper methods.
    }
}
