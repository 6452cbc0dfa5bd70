#region Using directives

using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Descriptor for storing information about the measurement state of the logger.
    /// For information sources in time dimension.
    /// </summary>
    [Serializable]
    public class MeasurementStateDescriptor : DataDescriptorBase, ISerializable, IBKXmlSerializable
    {
        #region Member variables

        /// <summary>
        /// Type signature for measurement state descriptors.
        /// </summary>
        public const Int64 DescriptorType = 0x000C;

        /// <summary>
        /// Byte count of the record body written by Write. It must follow any change to the fields
        /// written there and read in Read.
        /// </summary>
        private const Int16 descriptorDataLength = 35;

        protected const Int16 version = 1;

        /// <summary>
        /// Times are raw long values in the caller's time base. elapstimeOffset collects the pause
        /// time plus any back-erase adjustment, and is subtracted from the running time to give
        /// elapsed measurement time.
        /// </summary>
        private bool measurementRunning;
        private long elapstimeOffset;
        private long lastStartTime;
        private long lastStopTime;

        /// <summary>
        /// Starts at DateTime.MinValue until MeasurementStart sets it. MeasurementReset leaves it
        /// unchanged.
        /// </summary>
        private DateTime absoluteStartTime = System.DateTime.MinValue;
        #endregion

        #region Clone methods

        /// <summary>
        /// Returns a clone of this <see cref="MeasurementStateDescriptor"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="MeasurementStateDescriptor"/>
        /// </returns>
        public override object Clone()
        {
            // The parameterless constructor applies the fixed category and indexes, so a clone
            // cannot differ from the original in these.
            return new MeasurementStateDescriptor(measurementRunning, elapstimeOffset, lastStartTime, lastStopTime, absoluteStartTime);
        }

        #endregion

        #region .NET ISerializable interface methods.
        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize. 
        /// Required to implement the ISerializable interface.
        /// </summary>
        /// <seealso cref="ISerializable"/>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // first get members from base class
            base.GetObjectData(info, context);

            // version
            info.AddValue("Version", version);

            // add defining members
            info.AddValue("MeasurementRunning", measurementRunning);
            info.AddValue("ElapstimeOffset", elapstimeOffset);
            info.AddValue("LastStartTime", lastStartTime);
            info.AddValue("LastStopTime", lastStopTime);
            // Stored as a DateTime here, but as ticks in the XML and the binary record. Rebuilding
            // from ticks gives a DateTime whose Kind is Unspecified.
            info.AddValue("AbsoluteStartTime", absoluteStartTime);
        }
        #endregion

        #region BKXmlSerialization methods.

        /// <summary>
        /// Serializes this descriptor.
        /// </summary>
        /// <param name="xmlTextWriter"></param>
        /// <returns></returns>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // first serialize base class
            base.BKXmlSerialize(xmlTextWriter);

            // version
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);

            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "MeasurementRunning", measurementRunning);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "ElapstimeOffset", elapstimeOffset);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "LastStartTime",   lastStartTime);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "LastStopTime",    lastStopTime);
            // Ticks keep the exact instant but not the DateTime Kind. The XML constructor rebuilds
            // it with new DateTime(ticks).
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "AbsoluteStartTime", absoluteStartTime.Ticks);
        }
        #endregion

        #region Equals and GetHashcode methods

        /// <summary>
        /// Returns true if argument object has same content.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // first let base class test
            if (!base.Equals(obj))
            {
                return false;
            }
            // The cast relies on base.Equals having already rejected objects of another type.
            MeasurementStateDescriptor o = (MeasurementStateDescriptor)obj;

            if (measurementRunning != o.measurementRunning)
            {
                return false;
            }
            if (elapstimeOffset != o.elapstimeOffset)
            {
                return false;
            }
            if (lastStartTime != o.lastStartTime)
            {
                return false;
            }
            if (lastStopTime != o.lastStopTime)
            {
                return false;
            }
            if (absoluteStartTime != o.absoluteStartTime)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns content based hashcode value for object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash comes only from the base class, which stays consistent with Equals because
            // Equals compares more fields.
            return base.GetHashCode();
        }

        #endregion

        #region Accessor properties

        /// <summary>
        /// Gets the type signature for this type of descriptor.
        /// </summary>
        public override Int64 Type
        {
            get
            {
                return DescriptorType;
            }
        }
        /// <summary>
        /// Gets/sets the descriptor type category for a descriptor, which humans deals with (user scope descriptors).
        /// </summary>
        public override DataDescriptorCategory Category
        {
            get { return base.Category; } // allow reading
            // The category is fixed by the parameterless constructor. Any attempt to set it
            // throws, including from generic code that sets it on every descriptor.
            set { throw new InvalidOperationException("MeasurementStateDescriptor category is fixed"); }
        }

        /// <summary>
        /// Gets/sets index to descriptor within group - normally only used, where descriptor types are repeated (Parameters and Signals).
        /// For Parameters this can serve as a key value, while for sources this can be used for marking multiple sources within a category.
        /// </summary>
        public override int GroupIndex
        {
            get { return base.GroupIndex; } // allow reading
            // The group index is always 0 for this descriptor, and setting it throws.
            set { throw new InvalidOperationException("MeasurementStateDescriptor group index is fixed"); }
        }

        /// <summary>
        /// Gets/sets index to Parameter (and Signal) descriptor within category - normally only used, where descriptor types are repeated.
        /// For Parameters this can serve as a key value.
        /// </summary>
        public override int Index
        {
            get { return base.Index; } // allow reading
            // The index is always 0 for this descriptor, and setting it throws.
            set { throw new InvalidOperationException("MeasurementStateDescriptor signal index is fixed"); }
        }

        #endregion

        #region File handling methods

        /// <summary>
        /// Reads a string of data into the descriptor.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="byteArray"></param>
        /// <returns>True if data not valid anymore</returns>
        public override bool Read(Stream stream, byte[] byteArray)
        {
            Int16 dataVersion = 0;
            this.stream = stream;
            this.byteArray = byteArray;
            Read();
            try
            {
                // version 
                dataVersion = GetInt16();

                // On a version mismatch nothing is assigned, and the exception is thrown after the
                // try block.
                if (dataVersion == version)
                {
                    measurementRunning = GetBoolean();
                    elapstimeOffset =    GetInt64();
                    lastStartTime =      GetInt64();
                    lastStopTime =       GetInt64();
                    // Ticks must lie within the DateTime range, or the constructor throws
                    // ArgumentOutOfRangeException, which is not caught here.
                    absoluteStartTime =  new DateTime(GetInt64());
                }
            }
            catch (InvalidOperationException)
            {
                // Running out of record data is reported as "no more entries" (true), not as an
                // error.
                return true; // no more entries
            }
            if (dataVersion != version)
            {
                throw new SerializationException(string.Format("Cannot .NET de-serialize 'MeasurementStateDescriptor' object - expected version: {0}, serialized data has version: {1}",
                                                               version, dataVersion));
            }
            CalculateCheckSum();
            CheckSumCheck();

            // descriptors are permanent - but MeasurementStateDescriptor does not follow a point in time and does not have backward erase!
            return false; 
        }

        /// <summary>
        /// Writes this descriptor to a file stream.
        /// </summary>
        /// <param name="stream"></param>
        public override void Write(Stream stream, Int64 time, Int64 entryNumber)
        {
            this.stream = stream; // to have the 'private address'
            Write(time, entryNumber);

            // "proprietary" record
            // version
            PutInt16(version);

            // The write order must match Read: flag, offset, start, stop, start ticks.
            PutBoolean(measurementRunning);
            PutInt64(elapstimeOffset);
            PutInt64(lastStartTime);
            PutInt64(lastStopTime);
            PutInt64(absoluteStartTime.Ticks);

            WriteRecord();
        }

        #endregion

        #region Measurement methods

        /// <summary>
        /// Gets the measurementRunning value.
        /// </summary>
        public bool MeasurementRunning
        {
            get
            {
                return measurementRunning;
            }
        }

        /// <summary>
        /// Gets the elapstimeOffset value.
        /// </summary>
        public long ElapstimeOffset
        {
            get
            {
                return elapstimeOffset;
            }
        }

        /// <summary>
        /// Gets the lastStartTime value.
        /// </summary>
        public long LastStartTime
        {
            get
            {
                return lastStartTime;
            }
        }

        /// <summary>
        /// Gets the LastStopTime value.
        /// </summary>
        public long LastStopTime
        {
            get
            {
                return lastStopTime;
            }
        }

        /// <summary>
        /// Gets the AbsoluteStartTime value.
        /// </summary>
        public DateTime AbsoluteStartTime
        {
            get
            {
                return absoluteStartTime;
            }
        }

        /// <summary>
        /// Gets the Absolute Stop Time based on the argument. 
        /// </summary>
        public DateTime AbsoluteStopTime(long time)
        {
            if (measurementRunning)
            {
                // Both branches convert a time difference to seconds with the same divisor, so
                // keep them in step. While running, the argument is used as "now"; after a stop,
                // the argument is ignored and lastStopTime is used.
                return absoluteStartTime.AddSeconds((time - lastStartTime) / 2.31211008e+11);
            }
            else
            {
                return absoluteStartTime.AddSeconds((lastStopTime - lastStartTime) / 2.31211008e+11);
            }
        }


        /// <summary>
        /// Starts measurement.
        /// </summary>
        public void MeasurementStart(long time, DateTime absoluteTime)
        {
            // Starting always opens a new time span. Previous pause offsets and the stop time are
            // discarded, even if a measurement was already running.
            lastStartTime = time;

            // must be same lastStartTime too
            absoluteStartTime = absoluteTime; 

            // new time span
            elapstimeOffset = 0; 
            lastStopTime = 0;    
            measurementRunning = true;
        }

        /// <summary>
        /// Starts measurement.
        /// </summary>
        public void MeasurementStart(long time)
        {
            // Uses UTC wall-clock time, so AbsoluteStartTime is then a UTC instant.
            MeasurementStart(time, DateTime.UtcNow);
        }

        /// <summary>
        /// Stops measurement.
        /// </summary>
        /// <param name="time"></param>
        public void MeasurementStop(long time)
        {
            // Stopping twice is ignored, so the first stop time is kept.
            if (measurementRunning)
            {
                lastStopTime = time;
                measurementRunning = false;
            }
        }

        /// <summary>
        /// Continue measurement.
        /// </summary>
        public void MeasurementContinue(long time)
        {
            if (!measurementRunning)
            {
                // The pause length since the last stop is added to the offset. Example: a stop at
                // 300 and a continue at 350 add 50. Continuing while already running changes
                // nothing.
                elapstimeOffset += (time - lastStopTime);
                measurementRunning = true;
            }
        }

        /// <summary>
        /// Resets measurement times to default - as if never started before (by for example a MeasureRestart or MeasurePartialRestart).
        /// </summary>
        public void MeasurementReset()
        {
            // absoluteStartTime is kept as it is; only the relative times and the running flag are
            // cleared.
            lastStartTime = 0;
            elapstimeOffset = 0;
            lastStopTime = 0;
            measurementRunning = false;
        }
        #endregion

        #region Auxiliary methods

        /// <summary>
        /// Adjust for back erase - where elapsed time no longer is exactly (real time - lastStartTime).
        /// </summary>
        /// <param name="deltaTime"></param>
        public void AdjustForBackErase(long deltaTime)
        {
            // deltaTime is added directly, so a positive value shortens the elapsed time and a
            // negative value lengthens it.
            elapstimeOffset += deltaTime;
        }

        /// <summary>
        /// Gets the elapsed measurement time.
        /// </summary>
        public long GetElapsedMeasurementTime(long time)
        {
            if (measurementRunning)
            {
                // Elapsed time excludes pauses. Example: start 100, paused for 50, now 500 gives
                // 500 - 100 - 50 = 350.
                return time - lastStartTime - elapstimeOffset;
            }
            else
            {
                // While stopped, the argument is ignored and the result stays at its value at the
                // stop.
                return lastStopTime - lastStartTime - elapstimeOffset;
            }
        }

        /// <summary>
        /// Gets the real measurement time (not taking into account pauses e.g. MeasureStopFor).
        /// </summary>
        public long GetRealMeasurementTime(long time)
        {
            if (measurementRunning)
            {
                // Wall time since the start, including pauses. With the same example as above this
                // gives 400.
                return time - lastStartTime;
            }
            else
            {
                return lastStopTime - lastStartTime;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MeasurementStateDescriptor class with the given measurement state.
        /// </summary>
        /// <param name="measurementRunning"></param>
        /// <param name="elapstimeOffset"></param>
        /// <param name="lastStartTime"></param>
        /// <param name="lastStopTime"></param>
        /// <param name="absoluteStartTime"></param>
        public MeasurementStateDescriptor(bool measurementRunning, long elapstimeOffset, long lastStartTime, long lastStopTime, DateTime absoluteStartTime)
            : this()
        {
            this.measurementRunning = measurementRunning;
            this.elapstimeOffset = elapstimeOffset;
            this.lastStartTime = lastStartTime;
            this.lastStopTime = lastStopTime;
            this.absoluteStartTime = absoluteStartTime;
        }

        /// <summary>
        /// Initializes a new instance of the MeasurementStateDescriptor class that is empty.
        /// </summary>
        public MeasurementStateDescriptor()   
            : base("MeasurementStateDescriptor", DataDescriptorCategory.Recording, 0, 0)
        {
        }

        /// <summary>
        /// Constructor used for .NET Serialization. See <see cref="ISerializable"/>
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public MeasurementStateDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The base class has already consumed its entries. A version mismatch throws, so no
            // partly filled object is produced.
            Int16 dataVersion = info.GetInt16("Version");

            if (dataVersion == version)
            {
                measurementRunning = info.GetBoolean("MeasurementRunning");
                elapstimeOffset = info.GetInt64("ElapstimeOffset");
                lastStartTime = info.GetInt64("LastStartTime");
                lastStopTime = info.GetInt64("LastStopTime");
                absoluteStartTime = info.GetDateTime("AbsoluteStartTime");
            }
            else
            {
                throw new SerializationException(string.Format("Cannot .NET de-serialize 'MeasurementStateDescriptor' object - expected version: {0}, serialized data has version: {1}",
                                                               version, dataVersion));
            }
        }

        /// <summary>
        /// Constructs MeasurementStateDescriptor from a XMLTextReader
        /// </summary>
        /// <param name="xmlReader"></param>
        public MeasurementStateDescriptor(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            Int16 dataVersion = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");

            if (dataVersion == version)
            {
                measurementRunning = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "MeasurementRunning");
                elapstimeOffset =    BKXmlSerializationUtil.ReadElementInt64(xmlReader, "ElapstimeOffset");
                lastStartTime =      BKXmlSerializationUtil.ReadElementInt64(xmlReader, "LastStartTime");
                lastStopTime =       BKXmlSerializationUtil.ReadElementInt64(xmlReader, "LastStopTime");
                // AbsoluteStartTime was written as ticks, so it is rebuilt from ticks. Its Kind
                // comes back as Unspecified.
                absoluteStartTime =  new DateTime(BKXmlSerializationUtil.ReadElementInt64(xmlReader, "AbsoluteStartTime"));
            }
            else
            {
                throw new SerializationException(string.Format("Cannot BKXmlSerialize de-serialize 'MeasurementStateDescriptor' object - expected version: {0}, serialized data has version: {1}",
                                                               version, dataVersion));
            }
        }
        #endregion

        #region DataLength property

        /// <summary>
        /// Size of the part in descriptor, which is descriptor specific (excluding base class length).
        /// Used to write length in file as bytes to follow.
        /// </summary>
        protected override short DataLength
        {
            // The value is written to the file as the number of bytes that follow the base header.
            get { return descriptorDataLength; }
        }

        #endregion
    }
}
