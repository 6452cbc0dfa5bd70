/*
 * Holds one shared Unit instance for each named unit and builds it lazily on first access, from a
 * text such as "1 kg" and, for most units, a physical quantity tag. Each getter follows the same
 * double-checked pattern: it reads the backing static field without locking, and only when the
 * field is null does it take the single shared m_lock, test again and construct. Some getters
 * write this pattern inline; others delegate to GetCreateUnit, which does the same through a ref
 * to the field. Once created, a field is not reassigned, so repeated reads return the same object.
 * The exception is g, whose cached unit is discarded and rebuilt when UnitFactory.Modes toggles
 * the GIsAcceleration flag. Bq, rpm and R are built from text alone, without a quantity.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
#pragma warning disable RCS1102  //-V3018 // Make class static
    // ReSharper disable once InconsistentNaming
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public static class Units
    {
        #region private fields
        /// <summary>
        /// This one lock guards the creation of every unit in the class, rather than one lock per
        /// unit. Two threads creating different units for the first time therefore wait on each
        /// other. Once a field is set, its getter returns the value from the unlocked first check
        /// and does not touch the lock again.
        /// </summary>
        private static readonly object m_lock = new object();
        /// <summary>
        /// Each backing field starts null and is filled once by its matching getter. The names do
        /// not always match the property: m_unit_S backs Siemens, m_unit_h backs hour, m_unit_t
        /// backs tonne, m_unit_AA backs Å and m_unit_RPM backs rpm.
        /// </summary>
        private static Unit m_unitOne = null;
        private static Unit m_unitPercent = null;
        private static Unit m_unit_A = null;
        private static Unit m_unit_AA = null;
        private static Unit m_unit_ar = null;
        private static Unit m_unit_arcmin = null;
        private static Unit m_unit_arcsec = null;
        private static Unit m_unit_Bq = null;
        private static Unit m_unit_b = null;
        private static Unit m_unit_bar = null;
        private static Unit m_unit_C = null;
        private static Unit m_unit_Ci = null;
        private static Unit m_unit_Celsius = null;
        private static Unit m_unit_cd = null;
        private static Unit m_unit_d = null;
        private static Unit m_unit_deg = null;
        private static Unit m_unit_eV = null;
        private static Unit m_unit_F = null;
        private static Unit m_unit_Farhenheit = null;
        /// <summary>
        /// Unlike the other fields, m_unit_g can be set back to null by the g getter when the mode
        /// flag no longer matches the cached unit's quantity. Over the program's run it may
        /// therefore hold a Mass-tagged unit at one time and an Acceleration-tagged unit at
        /// another.
        /// </summary>
        private static Unit m_unit_g = null;
        private static Unit m_unit_H = null;
        private static Unit m_unit_Hz = null;
        private static Unit m_unit_ha = null;
        private static Unit m_unit_h = null;
        private static Unit m_unit_J = null;
        private static Unit m_unit_K = null;
        private static Unit m_unit_kg = null;
        private static Unit m_unit_l = null;
        private static Unit m_unit_m = null;
        private static Unit m_unit_min = null;
        private static Unit m_unit_mol = null;
        private static Unit m_unit_N = null;
        private static Unit m_unit_Ohm = null;
        private static Unit m_unit_Pa = null;
        private static Unit m_unit_R = null;
        private static Unit m_unit_rad = null;
        /// <summary>
        /// Lower-case m_unit_s holds the seconds unit, while upper-case m_unit_S on the next line
        /// holds the Siemens unit. The two names differ only in case, so a rename that ignores case
        /// would mix them up.
        /// </summary>
        private static Unit m_unit_s = null;
        private static Unit m_unit_S = null;
        private static Unit m_unit_T = null;
        private static Unit m_unit_t = null;
        private static Unit m_unit_u = null;
        private static Unit m_unit_V = null;
        private static Unit m_unit_W = null;
        private static Unit m_unit_Wb = null;
        private static Unit m_unit_RPM = null;
        #endregion

        #region Get instance
        #region order

        /// <summary>
        /// Declared next to its property rather than with the fields above. It is filled through
        /// GetCreateUnit rather than an inline double check.
        /// </summary>
        private static Unit m_unit_order = null;

        public static Unit order
        {
            get
            {
                // GetCreateUnit receives the field by reference, so the unit it constructs is
                // written straight into m_unit_order, and the following return reads that same
                // field.
                GetCreateUnit(ref m_unit_order, "1 order", PhysicalQuantities.Order);

                return m_unit_order;
            }
        }

        #endregion

        #region Continuum quantities like a % 

        private static Unit m_unit_rev = null;
        public static Unit rev
        {
            get
            {
                // Tagged PlanarAngle, the same quantity as rad, deg, arcmin and arcsec further
                // down. The cycle unit below gets its own Cycle quantity instead.
                GetCreateUnit(ref m_unit_rev, "1 rev", PhysicalQuantities.PlanarAngle);

                return m_unit_rev;
            }
        }


        private static Unit m_unit_cycle = null;
        public static Unit cycle
        {
            get
            {
                // First, unlocked check: on the common path the unit already exists and is
                // returned without waiting on m_lock.
                if (m_unit_cycle == null)
                {
                    lock (m_lock)
                    {
                        // Checked again under the lock because another thread may have created the
                        // unit between the first check and acquiring the lock. Without this second
                        // test, two Unit objects could be built, and callers could end up holding
                        // different instances for the same unit.
                        if (m_unit_cycle == null)
                            m_unit_cycle = new Unit("1 cycle", PhysicalQuantities.Cycle);
                    }
                }
                return m_unit_cycle;
            }
        }


        /// <summary>
        /// Unit with the Fahrenheit(°F) as the numerator and one as the denominator.
        /// </summary>
        public static Unit Farhenheit
        {
            get
            {
                if (m_unit_Farhenheit == null)
                {
                    lock (m_lock)
                    {
                        // Farhenheit, Celsius and K all carry the Temperature quantity, so the
                        // quantity tag alone does not tell these three apart.
                        if (m_unit_Farhenheit == null)
                            m_unit_Farhenheit = new Unit("1 °F", PhysicalQuantities.Temperature);
                    }
                }
                return m_unit_Farhenheit;
            }
        }


        private static Unit m_unit_phon = null;

        public static Unit phon
        {
            get
            {
                // phon, sone, acum, asper, vacil, impetus and bark all go through GetCreateUnit
                // with PhysicalQuantities.Number, the same tag that One and Percent receive.
                GetCreateUnit(ref m_unit_phon, "1 phon", PhysicalQuantities.Number);

                return m_unit_phon;
            }
        }


        private static Unit m_unit_sone = null;

        public static Unit sone
        {
            get
            {

                // The unit text "1 sone" follows the same form as the other units here: a leading
                // 1, a space and the symbol.
                GetCreateUnit(ref m_unit_sone, "1 sone", PhysicalQuantities.Number);
                return m_unit_sone;
            }
        }


        private static Unit m_unit_acum = null;

        public static Unit acum
        {
            get
            {
                // As with the other GetCreateUnit callers, the helper returns nothing; the result
                // reaches the caller only through the field it was given.
                GetCreateUnit(ref m_unit_acum, "1 acum", PhysicalQuantities.Number);

                return m_unit_acum;
            }
        }


        private static Unit m_unit_asper = null;

        public static Unit asper
        {
            get
            {
                // A non-null field passed to GetCreateUnit is left unchanged, so the asper unit is
                // built at most once by this getter.
                GetCreateUnit(ref m_unit_asper, "1 asper", PhysicalQuantities.Number);

                return m_unit_asper;
            }
        }


        private static Unit m_unit_vacil = null;

        public static Unit vacil
        {
            get
            {
                // Worked example: on the first read m_unit_vacil is null, so GetCreateUnit locks,
                // finds it still null and builds the unit from "1 vacil". A second read finds the
                // field non-null, and GetCreateUnit returns at once without locking.
                GetCreateUnit(ref m_unit_vacil, "1 vacil", PhysicalQuantities.Number);

                return m_unit_vacil;
            }
        }


        private static Unit m_unit_impetus = null;

        public static Unit impetus
        {
            get
            {
                // Same Number tag as the other units in this region, so the quantity alone does
                // not distinguish impetus from phon or sone.
                GetCreateUnit(ref m_unit_impetus, "1 impetus", PhysicalQuantities.Number);

                return m_unit_impetus;
            }
        }
        /// <summary>
        /// Declared directly after impetus with no blank line, but it follows the same lazy pattern
        /// and is reachable only through bark.
        /// </summary>
        private static Unit m_unit_bark = null;

        public static Unit bark
        {
            get
            {
                GetCreateUnit(ref m_unit_bark, "1 bark", PhysicalQuantities.Number);

                return m_unit_bark;
            }
        }
        #endregion
        #region Property implementation

        #region One

        /// <summary>
        /// One
        /// </summary>
        public static Unit One()
        {
            // One is a method rather than a property, so callers write Units.One(). It still
            // returns the same cached instance on every call after the first.
            if (m_unitOne == null)
            {
                lock (m_lock)
                {
                    // The text "1" has no symbol after the number, which separates it from every
                    // other unit in the class.
                    if (m_unitOne == null)
                        m_unitOne = new Unit("1", PhysicalQuantities.Number);
                }
            }
            return m_unitOne;
        }

        #endregion
        #region Percent
        /// <summary>
        /// Percent
        /// </summary>
        public static Unit Percent
        {
            get
            {
                if (m_unitPercent == null)
                {
                    lock (m_lock)
                    {
                        // Percent is tagged Number, like One, so the two share a quantity and
                        // differ only in their text: "1 %" versus "1".
                        if (m_unitPercent == null)
                            m_unitPercent = new Unit("1 %", PhysicalQuantities.Number);
                    }
                }
                return m_unitPercent;
            }
        }

        #endregion
        #region m

        /// <summary>
        /// m
        /// </summary>
        public static Unit m
        {
            get
            {
                if (m_unit_m == null)
                {
                    lock (m_lock)
                    {
                        // The metre is tagged Displacement, a quantity the Å unit further down
                        // shares.
                        if (m_unit_m == null)
                            m_unit_m = new Unit("1 m", PhysicalQuantities.Displacement);
                    }
                }
                return m_unit_m;
            }
        }
        #endregion
        #region kg

        /// <summary>
        /// kg
        /// </summary>
        public static Unit kg
        {
            get
            {
                if (m_unit_kg == null)
                {
                    lock (m_lock)
                    {
                        // kg, tonne and u all carry Mass. The g unit also carries Mass unless the
                        // acceleration mode is set.
                        if (m_unit_kg == null)
                            m_unit_kg = new Unit("1 kg", PhysicalQuantities.Mass);
                    }
                }
                return m_unit_kg;
            }
        }
        #endregion
        #region s

        /// <summary>
        /// s
        /// </summary>
        public static Unit s
        {
            get
            {
                if (m_unit_s == null)
                {
                    lock (m_lock)
                    {
                        // Seconds share the Time quantity with min, hour and d.
                        if (m_unit_s == null)
                            m_unit_s = new Unit("1 s", PhysicalQuantities.Time);
                    }
                }
                return m_unit_s;
            }
        }
        #endregion
        #region A

        /// <summary>
        /// A
        /// </summary>
        public static Unit A
        {
            get
            {
                if (m_unit_A == null)
                {
                    lock (m_lock)
                    {
                        // The ampere gets ElectricalCurrent; no other unit in this class uses that
                        // tag.
                        if (m_unit_A == null)
                            m_unit_A = new Unit("1 A", PhysicalQuantities.ElectricalCurrent);
                    }
                }
                return m_unit_A;
            }
        }
        #endregion
        #region K

        /// <summary>
        /// K
        /// </summary>
        public static Unit K
        {
            get
            {
                if (m_unit_K == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_K == null)
                            m_unit_K = new Unit("1 K", PhysicalQuantities.Temperature);
                    }
                }
                return m_unit_K;
            }
        }
        #endregion
        #region mol

        /// <summary>
        /// mol
        /// </summary>
        public static Unit mol
        {
            get
            {
                if (m_unit_mol == null)
                {
                    lock (m_lock)
                    {
                        // The mole is tagged AmountOfSubstance, and cd below is tagged
                        // LuminousIntensity; both tags are unique within this class.
                        if (m_unit_mol == null)
                            m_unit_mol = new Unit("1 mol", PhysicalQuantities.AmountOfSubstance);
                    }
                }
                return m_unit_mol;
            }
        }
        #endregion
        #region cd

        /// <summary>
        /// cd
        /// </summary>
        public static Unit cd
        {
            get
            {
                if (m_unit_cd == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_cd == null)
                            m_unit_cd = new Unit("1 cd", PhysicalQuantities.LuminousIntensity);
                    }
                }
                return m_unit_cd;
            }
        }
        #endregion
        #region g

        /// <summary>
        /// g
        /// </summary>
        public static Unit g
        {
            // The cached unit is discarded when UnitFactory.Modes no longer matches its physical quantity,
            // so a mode change after the first call is honoured.
            get
            {
                // This check runs on every read, not only the first, so the cached unit is
                // re-examined against the current mode each time. When the field is still null,
                // the check is skipped and control goes straight to creation.
                if (m_unit_g != null)
                {
                    // A zero result from the AND means the GIsAcceleration flag is clear, which
                    // calls for Mass; any non-zero result calls for Acceleration. For example, a
                    // first read with the flag clear builds a Mass unit. A later read after the
                    // flag is set sees that Mass does not equal Acceleration, nulls the field and
                    // falls through to rebuild the unit as Acceleration.
                    if ((UnitFactory.Modes & UnitModes.GIsAcceleration) == 0)
                    {
                        if (m_unit_g.PhysicalQuantity != PhysicalQuantities.Mass)
                            m_unit_g = null;
                    }
                    else
                    {
                        if (m_unit_g.PhysicalQuantity != PhysicalQuantities.Acceleration)
                            m_unit_g = null;
                    }
                }

                // After a reset this block behaves like a first read: it takes the lock and
                // constructs the unit again. Callers who kept the earlier instance still hold the
                // old Mass or Acceleration unit, while new reads get the new one.
                if (m_unit_g == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_g == null)
                        {
                            // UnitFactory.Modes is read again here inside the lock rather than
                            // reusing the earlier result, so the choice of quantity reflects the
                            // mode at the moment of construction.
                            if ((UnitFactory.Modes & UnitModes.GIsAcceleration) == 0)
                                m_unit_g = new Unit("1 g", PhysicalQuantities.Mass);
                            else
                                m_unit_g = new Unit("1 g", PhysicalQuantities.Acceleration);
                        }
                    }
                }

                return m_unit_g;
            }
        }
        #endregion
        #region Bq

        /// <summary>
        /// Bq
        /// </summary>
        public static Unit Bq
        {
            get
            {
                if (m_unit_Bq == null)
                {
                    lock (m_lock)
                    {
                        // No quantity argument is passed here, unlike for C or Ci; rpm and R are
                        // created the same way.
                        if (m_unit_Bq == null)
                            m_unit_Bq = new Unit("1 Bq");
                    }
                }
                return m_unit_Bq;
            }
        }
        #endregion
        #region C

        /// <summary>
        /// C
        /// </summary>
        public static Unit C
        {
            get
            {
                if (m_unit_C == null)
                {
                    lock (m_lock)
                    {
                        // The coulomb gets ElectricalCharge.
                        if (m_unit_C == null)
                            m_unit_C = new Unit("1 C", PhysicalQuantities.ElectricalCharge);
                    }
                }
                return m_unit_C;
            }
        }
        #endregion
        #region Celsius

        /// <summary>
        /// Unit with the Celsius(°C) as the numerator and one as the denominator.
        /// </summary>
        public static Unit Celsius
        {
            get
            {
                if (m_unit_Celsius == null)
                {
                    lock (m_lock)
                    {
                        // Celsius uses the same Temperature tag as K and Farhenheit; only its text
                        // "1 °C" differs.
                        if (m_unit_Celsius == null)
                            m_unit_Celsius = new Unit("1 °C", PhysicalQuantities.Temperature);
                    }
                }
                return m_unit_Celsius;
            }
        }
        #endregion
        #region F

        /// <summary>
        /// F
        /// </summary>
        public static Unit F
        {
            get
            {
                if (m_unit_F == null)
                {
                    lock (m_lock)
                    {
                        // Property F is the farad with Capacitance. The Fahrenheit unit is under
                        // the separate Farhenheit property, so F is not a temperature.
                        if (m_unit_F == null)
                            m_unit_F = new Unit("1 F", PhysicalQuantities.Capacitance);
                    }
                }
                return m_unit_F;
            }
        }
        #endregion
        #region H

        /// <summary>
        /// H
        /// </summary>
        public static Unit H
        {
            get
            {
                if (m_unit_H == null)
                {
                    lock (m_lock)
                    {
                        // H is the henry with Inductance. The hour is a different property named
                        // hour, backed by m_unit_h.
                        if (m_unit_H == null)
                            m_unit_H = new Unit("1 H", PhysicalQuantities.Inductance);
                    }
                }
                return m_unit_H;
            }
        }
        #endregion
        #region Hz

        /// <summary>
        /// Hz
        /// </summary>
        public static Unit Hz
        {
            get
            {
                if (m_unit_Hz == null)
                {
                    lock (m_lock)
                    {
                        // Hz is tagged Frequency, not Cycle, so it does not share a quantity with
                        // the cycle unit above.
                        if (m_unit_Hz == null)
                            m_unit_Hz = new Unit("1 Hz", PhysicalQuantities.Frequency);
                    }
                }
                return m_unit_Hz;
            }
        }
        #endregion
        #region J

        /// <summary>
        /// J
        /// </summary>
        public static Unit J
        {
            get
            {
                if (m_unit_J == null)
                {
                    lock (m_lock)
                    {
                        // J carries Energy, as eV further down does.
                        if (m_unit_J == null)
                            m_unit_J = new Unit("1 J", PhysicalQuantities.Energy);
                    }
                }
                return m_unit_J;
            }
        }
        #endregion
        #region N

        /// <summary>
        /// N
        /// </summary>
        public static Unit N
        {
            get
            {
                if (m_unit_N == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_N == null)
                            m_unit_N = new Unit("1 N", PhysicalQuantities.Force);
                    }
                }
                return m_unit_N;
            }
        }
        #endregion
        #region Ohm

        /// <summary>
        /// Ohm
        /// </summary>
        public static Unit Ohm
        {
            get
            {
                if (m_unit_Ohm == null)
                {
                    lock (m_lock)
                    {
                        // The text uses the spelled-out "Ohm" after the number rather than a Greek
                        // symbol.
                        if (m_unit_Ohm == null)
                            m_unit_Ohm = new Unit("1 Ohm", PhysicalQuantities.ElectricalResistance);
                    }
                }
                return m_unit_Ohm;
            }
        }
        #endregion
        #region Pa

        /// <summary>
        /// Pa
        /// </summary>
        public static Unit Pa
        {
            get
            {
                if (m_unit_Pa == null)
                {
                    lock (m_lock)
                    {
                        // Pa is tagged SoundPressure rather than the Pressure tag that bar
                        // receives, so these two pressure units do not share a quantity.
                        if (m_unit_Pa == null)
                            m_unit_Pa = new Unit("1 Pa", PhysicalQuantities.SoundPressure);
                    }
                }
                return m_unit_Pa;
            }
        }
        #endregion
        #region rad

        /// <summary>
        /// rad
        /// </summary>
        public static Unit rad
        {
            get
            {
                if (m_unit_rad == null)
                {
                    lock (m_lock)
                    {
                        // rad carries PlanarAngle, as rev, deg, arcmin and arcsec do.
                        if (m_unit_rad == null)
                            m_unit_rad = new Unit("1 rad", PhysicalQuantities.PlanarAngle);
                    }
                }
                return m_unit_rad;
            }
        }
        #endregion
        #region S

        /// <summary>
        /// S
        /// </summary>
        public static Unit Siemens
        {
            // The property is named Siemens, while the region, summary and field use S. The text
            // passed is "1 S" in upper case, distinct from "1 s" for seconds.
            get
            {
                if (m_unit_S == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_S == null)
                            m_unit_S = new Unit("1 S", PhysicalQuantities.ElectricalConductance);
                    }
                }
                return m_unit_S;
            }
        }
        #endregion
        #region T

        /// <summary>
        /// T
        /// </summary>
        public static Unit T
        {
            get
            {
                if (m_unit_T == null)
                {
                    lock (m_lock)
                    {
                        // T is built with MagneticFluxDensity, and Wb below is built with
                        // MagneticFlux, so the two magnetic units carry different tags.
                        if (m_unit_T == null)
                            m_unit_T = new Unit("1 T", PhysicalQuantities.MagneticFluxDensity);
                    }
                }
                return m_unit_T;
            }
        }
        #endregion
        #region V

        /// <summary>
        /// V
        /// </summary>
        public static Unit V
        {
            get
            {
                if (m_unit_V == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_V == null)
                            m_unit_V = new Unit("1 V", PhysicalQuantities.ElectricalPotential);
                    }
                }
                return m_unit_V;
            }
        }
        #endregion
        #region W

        /// <summary>
        /// W
        /// </summary>
        public static Unit W
        {
            get
            {
                if (m_unit_W == null)
                {
                    lock (m_lock)
                    {
                        // W carries Power; no other unit here uses that tag.
                        if (m_unit_W == null)
                            m_unit_W = new Unit("1 W", PhysicalQuantities.Power);
                    }
                }
                return m_unit_W;
            }
        }
        #endregion
        #region Wb

        /// <summary>
        /// Wb
        /// </summary>
        public static Unit Wb
        {
            get
            {
                if (m_unit_Wb == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_Wb == null)
                            m_unit_Wb = new Unit("1 Wb", PhysicalQuantities.MagneticFlux);
                    }
                }
                return m_unit_Wb;
            }
        }
        #endregion
        #region RPM
        /// <summary>
        /// RPM (1/min)
        /// </summary>
        public static Unit rpm
        {
            get
            {
                if (m_unit_RPM == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_RPM == null)
                        {
                                // No quantity argument is passed, and the text is upper-case "1
                                // RPM", even though the property is lower-case rpm.
                                m_unit_RPM = new Unit("1 RPM");
                        }
                    }
                }

                return m_unit_RPM;
            }
        }
        #endregion

        #region min
        public static Unit min
        {
            get
            {
                if (m_unit_min == null)
                {
                    lock (m_lock)
                    {
                        // min carries Time, alongside s, hour and d.
                        if (m_unit_min == null)
                            m_unit_min = new Unit("1 min", PhysicalQuantities.Time);
                    }
                }
                return m_unit_min;
            }
        }
        #endregion

        #region h
        /// <summary>
        /// h
        /// </summary>
        public static Unit hour
        {
            get
            {
                if (m_unit_h == null)
                {
                    lock (m_lock)
                    {
                        // The property is called hour, but the text passed is "1 h" and the value
                        // is stored in m_unit_h.
                        if (m_unit_h == null)
                            m_unit_h = new Unit("1 h", PhysicalQuantities.Time);
                    }
                }
                return m_unit_h;
            }
        }
        #endregion

        #region d
        /// <summary>
        /// d
        /// </summary>
        public static Unit d
        {
            get
            {
                if (m_unit_d == null)
                {
                    lock (m_lock)
                    {
                        // The day is built from "1 d" with the Time tag.
                        if (m_unit_d == null)
                            m_unit_d = new Unit("1 d", PhysicalQuantities.Time);
                    }
                }
                return m_unit_d;
            }
        }
        #endregion

        #region deg
        public static Unit deg
        {
            get
            {
                if (m_unit_deg == null)
                {
                    lock (m_lock)
                    {
                        // deg, arcmin and arcsec all carry PlanarAngle, the same tag as rad and
                        // rev.
                        if (m_unit_deg == null)
                            m_unit_deg = new Unit("1 deg", PhysicalQuantities.PlanarAngle);
                    }
                }
                return m_unit_deg;
            }
        }
        #endregion

        #region arcmin
        /// <summary>
        /// 1 arcmin
        /// </summary>
        public static Unit arcmin
        {
            get
            {
                if (m_unit_arcmin == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_arcmin == null)
                            m_unit_arcmin = new Unit("1 arcmin", PhysicalQuantities.PlanarAngle);
                    }
                }
                return m_unit_arcmin;
            }
        }
        #endregion

        #region arcsec
        /// <summary>
        /// arc second
        /// </summary>
        public static Unit arcsec
        {
            get
            {
                if (m_unit_arcsec == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_arcsec == null)
                            m_unit_arcsec = new Unit("1 arcsec", PhysicalQuantities.PlanarAngle);
                    }
                }
                return m_unit_arcsec;
            }
        }
        #endregion

        #region l
        /// <summary>
        /// l
        /// </summary>
        public static Unit l
        {
            get
            {
                if (m_unit_l == null)
                {
                    lock (m_lock)
                    {
                        // The litre is tagged Volume; no other unit in this class uses that tag.
                        if (m_unit_l == null)
                            m_unit_l = new Unit("1 l", PhysicalQuantities.Volume);
                    }
                }
                return m_unit_l;
            }
        }
        #endregion

        #region t
        /// <summary>
        /// tonne
        /// </summary>
        public static Unit tonne
        {
            get
            {
                if (m_unit_t == null)
                {
                    lock (m_lock)
                    {
                        // The property is tonne, the field is m_unit_t and the text is "1 t". All
                        // three names differ while referring to the same unit.
                        if (m_unit_t == null)
                            m_unit_t = new Unit("1 t", PhysicalQuantities.Mass);
                    }
                }
                return m_unit_t;
            }
        }
        #endregion

        #region eV
        /// <summary>
        /// eV
        /// </summary>
        public static Unit eV
        {
            get
            {
                if (m_unit_eV == null)
                {
                    lock (m_lock)
                    {
                        // eV shares Energy with J.
                        if (m_unit_eV == null)
                            m_unit_eV = new Unit("1 eV", PhysicalQuantities.Energy);
                    }
                }
                return m_unit_eV;
            }
        }
        #endregion
        #region u

        /// <summary>
        /// Atomic mass unit
        /// </summary>
        public static Unit u
        {
            get
            {
                if (m_unit_u == null)
                {
                    lock (m_lock)
                    {
                        // The u unit is tagged Mass, alongside kg and tonne.
                        if (m_unit_u == null)
                            m_unit_u = new Unit("1 u", PhysicalQuantities.Mass);
                    }
                }
                return m_unit_u;
            }
        }
        #endregion
        #region AA

        /// <summary>
        /// &#8490;ngstr&#246;m &#8491;
        /// </summary>
        public static Unit Å
        {
            get
            {
                if (m_unit_AA == null)
                {
                    lock (m_lock)
                    {
                        // The property name itself is the non-ASCII letter Å, so C# callers must
                        // type that character. The field uses AA instead, and the text passes "1
                        // Å" to the constructor.
                        if (m_unit_AA == null)
                            m_unit_AA = new Unit("1 Å", PhysicalQuantities.Displacement);
                    }
                }
                return m_unit_AA;
            }
        }
        #endregion
        #region ar

        /// <summary>
        /// ar
        /// </summary>
        public static Unit ar
        {
            get
            {
                if (m_unit_ar == null)
                {
                    lock (m_lock)
                    {
                        // ar and ha both carry Area, as b further down does.
                        if (m_unit_ar == null)
                            m_unit_ar = new Unit("1 ar", PhysicalQuantities.Area);
                    }
                }
                return m_unit_ar;
            }
        }
        #endregion
        #region ha

        /// <summary>
        /// ha
        /// </summary>
        public static Unit ha
        {
            get
            {
                if (m_unit_ha == null)
                {
                    lock (m_lock)
                    {
                        if (m_unit_ha == null)
                            m_unit_ha = new Unit("1 ha", PhysicalQuantities.Area);
                    }
                }
                return m_unit_ha;
            }
        }
        #endregion
        #region bar

        /// <summary>
        /// bar
        /// </summary>
        public static Unit bar
        {
            get
            {
                if (m_unit_bar == null)
                {
                    lock (m_lock)
                    {
                        // bar carries Pressure, a different tag from the SoundPressure given to
                        // Pa.
                        if (m_unit_bar == null)
                            m_unit_bar = new Unit("1 bar", PhysicalQuantities.Pressure);
                    }
                }
                return m_unit_bar;
            }
        }
        #endregion
        #region b

        /// <summary>
        /// Barn (1e-28 m2)
        /// </summary>
        public static Unit b
        {
            get
            {
                // Unlike its neighbours ar and ha, this getter uses the GetCreateUnit helper, but
                // it shares their Area tag.
                GetCreateUnit(ref m_unit_b, "1 b", PhysicalQuantities.Area);

                return m_unit_b;
            }
        } // b

        #endregion
        #region Ci

        /// <summary>
        /// Curie
        /// </summary>
        public static Unit Ci
        {
            get
            {
                if (m_unit_Ci == null)
                {
                    lock (m_lock)
                    {
                        // Ci carries Activity, while Bq above is built without a quantity.
                        if (m_unit_Ci == null)
                            m_unit_Ci = new Unit("1 Ci", PhysicalQuantities.Activity);
                    }
                }
                return m_unit_Ci;
            }
        }
        #region R

        /// <summary>
        /// Roentgen
        /// </summary>
        public static Unit R
        {
            get
            {
                if (m_unit_R == null)
                {
                    lock (m_lock)
                    {
                        // Built without a quantity, like Bq and rpm.
                        if (m_unit_R == null)
                            m_unit_R = new Unit("1 R");
                    }
                }
                return m_unit_R;
            }
        } // R
        #endregion
        #endregion

        #endregion
        #endregion

#pragma warning restore RCS1102    // //-V3018 // Make class static

        #region private functions

        /// <summary>
        /// Holds the double-checked creation for the getters that call it. Because unit is a ref to
        /// the caller's static field, both null tests read the shared field itself, so the test
        /// inside the lock sees a unit another thread stored while this one waited.
        /// </summary>
        private static void GetCreateUnit(ref Unit unit, string unitText, IPhysicalQuantity physicalQuantity)
        {
            // Fast path: when the field is already set, the method returns without locking and
            // leaves the field untouched.
            if (unit == null)
            {
                lock (m_lock)
                {
                    // When physicalQuantity is null, the single-argument Unit constructor is used,
                    // matching how Bq, rpm and R are built inline; otherwise the quantity is
                    // passed along. Every caller in this class passes a PhysicalQuantities member,
                    // so which branch runs depends on whether that member is null.
                    if (unit == null)
                        if (physicalQuantity == null)
                            unit = new Unit(unitText);
                        else
                            unit = new Unit(unitText, physicalQuantity);
                }
            }
        }
        #endregion
    }
}
