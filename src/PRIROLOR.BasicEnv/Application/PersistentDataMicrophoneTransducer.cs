/*
 * Adds microphone values to a transducer record: five fields with their own properties, saved and
 * read as extra XML elements of the transducer file through overrides the base class calls. Each
 * setter that changes a value goes through Change, which takes the shared PersistentData lock,
 * applies the change and saves the whole transducer. It then raises a Transducer Changed event
 * outside the lock. On reading, ExtraReadTransducerData claims the five element names and uses
 * ReadText to step over each element's text.
 */
using System;
using System.Globalization;
using System.Xml;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A microphone in the transducer database. Its own values are kept as extra elements of the
    /// transducer file.
    /// </summary>
    public class PersistentDataMicrophoneTransducer : PersistentDataTransducer, IPersistentDataMicrophoneTransducer
    {
        private string preampSerialNo = "";
        private MicrophoneType microphoneType;
        private bool usePolarizationVoltage;
        /// <summary>
        /// A microphone never read or set counts as free field; the other values start at their
        /// type defaults, and the serial number starts as empty text.
        /// </summary>
        private bool isFreeField = true;
        private double capacitance;

        internal PersistentDataMicrophoneTransducer(PersistentDataTransducerDatabase transducerDatabase, string fileName)
            : base(transducerDatabase, fileName)
        {
            // Only this constructor sets the family here; the one taking a storage file does not.
            this.family = FamilyEnum.Microphone;
        }

        internal PersistentDataMicrophoneTransducer(PersistentDataTransducerDatabase transducerDatabase, IStorageFile file)
            : base(transducerDatabase, file)
        {
        }

        /// <summary>
        /// Stores a changed value and tells the listeners, as the setters of the base class do.
        /// </summary>
        protected void Change(Action change)
        {
            // The change and its save run under the same lock, so code that takes that lock never
            // sees one without the other.
            lock (this.PersistentData.LockObject)
            {
                change();
                this.SaveTransducer();
            }
            // Raised after the lock is released, with this transducer as sender and its
            // UserObject.
            this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed, null, this.UserObject);
        }

        public string PreampSerialNo
        {
            get { return preampSerialNo; }
            // Assigning the current value does nothing: no save and no event.
            set { if (preampSerialNo != value) Change(delegate { preampSerialNo = value; }); }
        }

        public MicrophoneType MicrophoneType
        {
            get { return microphoneType; }
            set { if (microphoneType != value) Change(delegate { microphoneType = value; }); }
        }

        public bool UsePolarizationVoltage
        {
            get { return usePolarizationVoltage; }
            set { if (usePolarizationVoltage != value) Change(delegate { usePolarizationVoltage = value; }); }
        }

        public bool IsFreeField
        {
            get { return isFreeField; }
            set { if (isFreeField != value) Change(delegate { isFreeField = value; }); }
        }

        public double Capacitance
        {
            get { return capacitance; }
            // NaN never compares equal to itself, so assigning NaN saves and raises the event
            // every time.
            set { if (capacitance != value) Change(delegate { capacitance = value; }); }
        }

        internal override void ExtraSaveTransducerData(XmlTextWriter writer, bool instrumentIsFull)
        {
            writer.WriteElementString("PreampSerialNo", preampSerialNo ?? "");
            writer.WriteElementString("MicrophoneType", microphoneType.ToString());
            // Booleans are written as 1 or 0 and read back by comparing with "1", so any other
            // text reads as false.
            writer.WriteElementString("UsePolarizationVoltage", usePolarizationVoltage ? "1" : "0");
            writer.WriteElementString("IsFreeField", isFreeField ? "1" : "0");
            // The "R" round-trip format with the invariant culture lets double.Parse in
            // ExtraReadTransducerData give back the same value.
            writer.WriteElementString("Capacitance", capacitance.ToString("R", CultureInfo.InvariantCulture));
        }

        internal override bool ExtraReadTransducerData(BKXmlTextReader reader, string nodeName)
        {
            // Returns true for the elements it reads itself and false for any other name, leaving
            // that node to the caller; an element missing from the file leaves its field
            // unchanged.
            switch (nodeName)
            {
                case "PreampSerialNo":
                    preampSerialNo = ReadText(reader);
                    return true;
                case "MicrophoneType":
                    // An element with no text gives "" from ReadText, which Enum.Parse here and
                    // double.Parse below reject with an exception.
                    microphoneType = (MicrophoneType)Enum.Parse(typeof(MicrophoneType), ReadText(reader));
                    return true;
                case "UsePolarizationVoltage":
                    usePolarizationVoltage = ReadText(reader) == "1";
                    return true;
                case "IsFreeField":
                    isFreeField = ReadText(reader) == "1";
                    return true;
                case "Capacitance":
                    capacitance = double.Parse(ReadText(reader), CultureInfo.InvariantCulture);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Text of the element the reader stands on; the reader is left on its end tag, as the
        /// base class reads its own elements.
        /// </summary>
        internal static string ReadText(BKXmlTextReader reader)
        {
            // On <IsFreeField>1</IsFreeField> the first Read reaches the text 1 and the second the
            // end tag. On an element with no text, the first Read already lands on the following
            // node, and "" is returned without a second Read.
            reader.Read();
            if (reader.NodeType != XmlNodeType.Text)
                return "";
            string text = reader.Value;
            reader.Read();
            return text;
        }
    }
}
