/*
 * Builds the model's shared unit objects and keeps a table of units looked up by text, each given
 * a conversion from dB. InitializeUnits first registers the inch, foot, mil and mph definitions
 * that the unit parser needs. It then creates every static unit and fills the text table,
 * attaching the dB and dB100 conversions. GetUnit depends on that table and on UnitdB, so it can
 * only be used after InitializeUnits has run.
 */
using System.Collections;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The units of the model parameters. A parameter keeps its value in Unit and shows it in
    /// UnitOutput; the "100" units are the stored hundredths (a value 9000 in UnitdB100 is
    /// 90.00 dB). InitializeUnits makes them in the current culture; ReInitializeUnits makes them
    /// again, which also resets UnitScaling to plain dB.
    /// </summary>
    public static class ModelUnits
    {
        /// <summary>
        /// All of these fields are null until InitializeUnits runs, and every call replaces them
        /// with new instances. Code that kept an earlier reference still holds the old object.
        /// </summary>
        public static IUnit UnitNoUnit;
        public static IUnit UnitNumber100;
        public static IUnit UnitPercent;
        public static IUnit UnitPercent100;
        public static IUnit UnitdB;
        public static IUnit UnitdB100;
        /// <summary>
        /// The same "1 dB" text as UnitdB, but created as a plain Unit, so no linear conversions
        /// are attached to it.
        /// </summary>
        public static IUnit UnitScaling;
        public static IUnit Units;
        public static IUnit Units100;
        public static IUnit UnitSecond;
        public static IUnit Unitms;
        public static IUnit Unitµs;
        public static IUnit Unitd;
        public static IUnit UnitHz;
        public static IUnit UnitRPM;
        public static IUnit UnitV;
        public static IUnit UnitVPerV;
        public static IUnit UnitVPerPa;
        public static IUnit UnitmVPerPa;
        public static IUnit UnitVPermPers2;
        public static IUnit UnitmVPermPers2;
        public static IUnit UnitVPerg;
        public static IUnit UnitmVPerg;
        public static IUnit UnitPa;
        public static IUnit UnithPa;
        public static IUnit UnitPa2h;
        public static IUnit Unitm;
        public static IUnit UnitMilliMeter;
        public static IUnit UnitFt;
        public static IUnit Unitin;
        public static IUnit UnitMil;
        public static IUnit UnitmPers;
        public static IUnit UnitinPers;
        public static IUnit UnitmilesPerh;
        public static IUnit UnitmPers2;
        public static IUnit Unitg;
        public static IUnit UnitDeg;
        public static IUnit UnitCelsius;
        public static IUnit UnitFahrenheit;
        public static IUnit UnitKelvin;
        public static IUnit UnitF;
        public static IUnit UnitpF;
        public static IUnit UnitmAh;
        public static IUnit UnitPhon;
        public static IUnit UnitSone;
        /// <summary>
        /// Maps a unit text to its IUnit. Each entry has a matching conversion on UnitdB. It is
        /// null until InitializeUnits runs.
        /// </summary>
        private static Hashtable units;

        /// <summary>
        /// Adds a unit to the unit table unless it is known already.
        /// </summary>
        private static void DefineUnit(string name, string physicalQuantity, double number, string definition, string description)
        {
            // The null check means a repeated InitializeUnits leaves an existing definition as it
            // is rather than creating it twice.
            if (UnitFactory.UnitTableStatic[name] == null)
                UnitFactory.UnitTableStatic.Create(name, physicalQuantity, UnitType.Other, true, true, number, definition, null, description);
        }

        /// <summary>
        /// Order matters here: the custom definitions come before any Unit text that uses them, and
        /// UnitdB comes before the GetUnit loop, which casts it.
        /// </summary>
        public static void InitializeUnits()
        {
            // In the model "g" is the standard acceleration of gravity (accelerometers in mV/g),
            // not the gram. Unit texts keep their powers as superscripts ("m/s²", not "m/s^2"),
            // the texts that the dB conversions compare.
            UnitFactory.Modes |= UnitModes.GIsAcceleration | UnitModes.CalculateAndUsePhysicalQuantityExponents;
            // The US/UK units of length and speed are not in the table of known units.
            DefineUnit("in", "Displacement", 0.0254, "m", "Displacement (inch)");
            // Each factor gives metres per unit: 1 ft = 12 × 0.0254 = 0.3048 m.
            DefineUnit("ft", "Displacement", 0.3048, "m", "Displacement (foot)");
            // 0.0254 m / 1000 = 2.54e-5 m.
            DefineUnit("mil", "Displacement", 2.54e-5, "m", "Displacement (mil, a thousandth of an inch)");
            // 1609.344 m per mile / 3600 s per hour = 0.44704 m/s.
            DefineUnit("mph", "Velocity", 0.44704, "m/s", "Velocity (mile per hour)");

            // The number part of the text is the scale: a stored 250 in UnitNumber100 reads as
            // 2.50, and 1234 in UnitPercent100 reads as 12.34 %.
            UnitNoUnit = new PRIROLOR.Platform.Utility.Unit("1", PhysicalQuantities.Number);
            UnitNumber100 = new PRIROLOR.Platform.Utility.Unit("0.01", PhysicalQuantities.Number);
            UnitPercent = new PRIROLOR.Platform.Utility.Unit("1 %", PhysicalQuantities.Number);
            UnitPercent100 = new PRIROLOR.Platform.Utility.Unit("0.01 %", PhysicalQuantities.Number);
            // Wrapped so that conversions to linear units can be attached later: the vibration
            // ones through GetUnit, and the dB100 ones for UnitdB100.
            UnitdB = new UnitWithCustomConversion(new PRIROLOR.Platform.Utility.Unit("1 dB"));
            UnitdB100 = new UnitWithCustomConversion(new PRIROLOR.Platform.Utility.Unit("0.01 dB"));
            UnitScaling = new PRIROLOR.Platform.Utility.Unit("1 dB");
            Units = new PRIROLOR.Platform.Utility.Unit("1 s", PhysicalQuantities.Time);
            Units100 = new PRIROLOR.Platform.Utility.Unit("0.01 s", PhysicalQuantities.Time);
            UnitSecond = new PRIROLOR.Platform.Utility.Unit("1 s", PhysicalQuantities.Time);
            Unitms = new PRIROLOR.Platform.Utility.Unit("1 ms", PhysicalQuantities.Time);
            Unitµs = new PRIROLOR.Platform.Utility.Unit("1 µs", PhysicalQuantities.Time);
            Unitd = new PRIROLOR.Platform.Utility.Unit("1 d", PhysicalQuantities.Time);
            UnitHz = new PRIROLOR.Platform.Utility.Unit("1 Hz", PhysicalQuantities.Frequency);
            UnitRPM = new PRIROLOR.Platform.Utility.Unit("1 RPM", PhysicalQuantities.RotationalFrequency);
            UnitV = new PRIROLOR.Platform.Utility.Unit("1 V", PhysicalQuantities.ElectricalPotential);
            UnitVPerV = new PRIROLOR.Platform.Utility.Unit("1 V/V");
            UnitVPerPa = new PRIROLOR.Platform.Utility.Unit("1 V/Pa");
            UnitmVPerPa = new PRIROLOR.Platform.Utility.Unit("1 mV/Pa");
            UnitVPermPers2 = new PRIROLOR.Platform.Utility.Unit("1 V/(m/s²)");
            UnitmVPermPers2 = new PRIROLOR.Platform.Utility.Unit("1 mV/(m/s²)");
            UnitVPerg = new PRIROLOR.Platform.Utility.Unit("1 V/g");
            UnitmVPerg = new PRIROLOR.Platform.Utility.Unit("1 mV/g");
            UnitPa = new PRIROLOR.Platform.Utility.Unit("1 Pa", PhysicalQuantities.SoundPressure);
            UnithPa = new PRIROLOR.Platform.Utility.Unit("1 hPa", PhysicalQuantities.Pressure);
            UnitPa2h = new PRIROLOR.Platform.Utility.Unit("1 Pa²h");
            Unitm = new PRIROLOR.Platform.Utility.Unit("1 m", PhysicalQuantities.Displacement);
            UnitMilliMeter = new PRIROLOR.Platform.Utility.Unit("1 mm", PhysicalQuantities.Displacement);
            UnitFt = new PRIROLOR.Platform.Utility.Unit("1 ft", PhysicalQuantities.Displacement);
            Unitin = new PRIROLOR.Platform.Utility.Unit("1 in", PhysicalQuantities.Displacement);
            UnitMil = new PRIROLOR.Platform.Utility.Unit("1 mil", PhysicalQuantities.Displacement);
            UnitmPers = new PRIROLOR.Platform.Utility.Unit("1 m/s", PhysicalQuantities.Velocity);
            UnitinPers = new PRIROLOR.Platform.Utility.Unit("1 in/s", PhysicalQuantities.Velocity);
            UnitmilesPerh = new PRIROLOR.Platform.Utility.Unit("1 mph", PhysicalQuantities.Velocity);
            UnitmPers2 = new PRIROLOR.Platform.Utility.Unit("1 m/s²", PhysicalQuantities.Acceleration);
            Unitg = new PRIROLOR.Platform.Utility.Unit("1 g", PhysicalQuantities.Acceleration);
            // A new table drops every text added by earlier GetUnit calls. Its conversions were
            // attached to the previous UnitdB, which is also replaced, so they are rebuilt on
            // demand.
            units = new Hashtable();
            // texts and linearUnits are parallel by index, and both must keep the same length and
            // order. The loop makes GetUnit("Pa") return UnitPa itself, not a second Unit("1 Pa").
            string[] texts = { "Pa", "V", "m/s²", "g", "m/s", "in/s", "m", "Mil" };
            IUnit[] linearUnits = { UnitPa, UnitV, UnitmPers2, Unitg, UnitmPers, UnitinPers, Unitm, UnitMil };
            for (int i = 0; i < texts.Length; i++)
                GetUnit(texts[i], linearUnits[i]);
            ((UnitWithCustomConversion)UnitdB100).AddCustomCoversion(UnitmPers2, new dB100UnitCustomConversion(UnitdB100, UnitmPers2));
            ((UnitWithCustomConversion)UnitdB100).AddCustomCoversion(Unitg, new dB100UnitCustomConversion(UnitdB100, Unitg));
            // These later units are created after the table is filled, so neither dB nor dB100
            // conversions are attached to them.
            UnitDeg = new PRIROLOR.Platform.Utility.Unit("1 deg", PhysicalQuantities.PlanarAngle);
            UnitCelsius = new PRIROLOR.Platform.Utility.Unit("1 °C", PhysicalQuantities.Temperature);
            UnitFahrenheit = new PRIROLOR.Platform.Utility.Unit("1 °F", PhysicalQuantities.Temperature);
            UnitKelvin = new PRIROLOR.Platform.Utility.Unit("1 K", PhysicalQuantities.Temperature);
            UnitF = new PRIROLOR.Platform.Utility.Unit("1 F", PhysicalQuantities.Capacitance);
            UnitpF = new PRIROLOR.Platform.Utility.Unit("1 pF", PhysicalQuantities.Capacitance);
            UnitmAh = new PRIROLOR.Platform.Utility.Unit("1 mAh");
            UnitPhon = new PRIROLOR.Platform.Utility.Unit("1 phon");
            UnitSone = new PRIROLOR.Platform.Utility.Unit("1 sone");
        }

        public static void ReInitializeUnits()
        {
            // Runs the whole initialization again, giving every field, the text table and all
            // conversions new instances.
            InitializeUnits();
        }

        /// <summary>
        /// The unit of that text, e.g. "(m/s)² s/Hz", made once with its conversion from dB.
        /// </summary>
        public static IUnit GetUnit(string unitText)
        {
            // The Hashtable indexer returns null for a missing key, so "??" builds and registers a
            // new unit. For example, a first call with "(m/s)² s/Hz" creates Unit("1 (m/s)²
            // s/Hz"), and a later call returns that same object. A null unitText makes the
            // Hashtable throw.
            return (IUnit)units[unitText] ?? GetUnit(unitText, new PRIROLOR.Platform.Utility.Unit("1 " + unitText));
        }

        /// <summary>
        /// Also used by InitializeUnits to register predefined units under their texts. The
        /// assignment overwrites any earlier entry for the same text.
        /// </summary>
        private static IUnit GetUnit(string unitText, IUnit unit)
        {
            units[unitText] = unit;
            ((UnitWithCustomConversion)UnitdB).AddCustomCoversion(unit, new VibrationUnitCustomConversion(UnitdB, unit));
            // The caller gets the same instance that is stored, so a later GetUnit(unitText)
            // returns it unchanged.
            return unit;
        }
    }
}
