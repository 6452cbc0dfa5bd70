/*
 * Adds an accelerometer type and a weight to a transducer of the database. Each setter that
 * changes a value updates it under the persistent data lock, saves the transducer and then raises
 * Changed. The Extra hooks write the two values to the transducer's XML and read them back.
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
    /// An accelerometer in the transducer database.
    /// </summary>
    public class PersistentDataAccelerometerTransducer : PersistentDataTransducer, IPersistentDataAccelerometerTransducer
    {
        private AccelerometerType accelerometerType;
        private double weight;

        internal PersistentDataAccelerometerTransducer(PersistentDataTransducerDatabase transducerDatabase, string fileName)
            : base(transducerDatabase, fileName)
        {
            // Only this constructor sets the family; the other one is given an existing file.
            this.family = FamilyEnum.Accelerometer;
        }

        internal PersistentDataAccelerometerTransducer(PersistentDataTransducerDatabase transducerDatabase, IStorageFile file)
            : base(transducerDatabase, file)
        {
        }

        /// <summary>
        /// The value changes and the transducer is saved under the lock, in that order; the event
        /// is raised after the lock is released.
        /// </summary>
        private void Change(Action change)
        {
            lock (this.PersistentData.LockObject)
            {
                change();
                this.SaveTransducer();
            }
            this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed, null, this.UserObject);
        }

        public AccelerometerType AccelerometerType
        {
            get { return accelerometerType; }
            // An equal value skips both the save and the event.
            set { if (accelerometerType != value) Change(delegate { accelerometerType = value; }); }
        }

        public double Weight
        {
            get { return weight; }
            set { if (weight != value) Change(delegate { weight = value; }); }
        }

        internal override void ExtraSaveTransducerData(XmlTextWriter writer, bool instrumentIsFull)
        {
            writer.WriteElementString("AccelerometerType", accelerometerType.ToString());
            // The R format round-trips the double, so reading it back gives the same value.
            writer.WriteElementString("Weight", weight.ToString("R", CultureInfo.InvariantCulture));
        }

        internal override bool ExtraReadTransducerData(BKXmlTextReader reader, string nodeName)
        {
            switch (nodeName)
            {
                case "AccelerometerType":
                    // Enum.Parse throws on a name that is not an AccelerometerType member.
                    accelerometerType = (AccelerometerType)Enum.Parse(typeof(AccelerometerType), PersistentDataMicrophoneTransducer.ReadText(reader));
                    return true;
                case "Weight":
                    weight = double.Parse(PersistentDataMicrophoneTransducer.ReadText(reader), CultureInfo.InvariantCulture);
                    return true;
            }
            // Other nodes are left for the caller to handle.
            return false;
        }
    }
}
