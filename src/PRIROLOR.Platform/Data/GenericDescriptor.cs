using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.Platform.Data
{
  #region Enumerations

  /// <summary>
  /// Detector types determining spectral averaging
  /// </summary>
  public enum DetectorType : int
  {
    /// <summary>
    /// Last marks the top of the valid range and is meant for range checks; it aliases Peak rather
    /// than adding a new value.
    /// </summary>
    None = 0, Fast, Slow, Impulse, Leq, ILeq, Peak, Last = Peak
  };

  /// <summary>
  /// Acoustical weightings available
  /// </summary>
  public enum AcousticWeighting : int
  {
    /// <summary>
    /// Last is B, the highest value, so range checks using Last accept every weighting.
    /// </summary>
    None = 0, A, C, Z, B, Last = B
  };

  /// <summary>
  /// Conversion types applied on calibration dependent unit
  /// </summary>
  public enum ConversionType : int
  {
    Unknown = -1, Linear = 0, Logarithmic = 1, dB100 = 2, Power = 3, Last = Power
  };

  /// <summary>
  /// Hold types available for display
  /// </summary>
  public enum HoldType : int
  {
    None = 0, Max = 1, Min = 2, Last = Min
  };


  /// <summary>
  /// Type of analysis based on source
  /// </summary>
  public enum AnalysisType : int
  {
    Unknown = -1, BroadBand, CPB, StatisticsCpb, Reverberation, BuildingAcoustics, IntensityBroadBand, IntensityCpb, Last = IntensityCpb
  }

  /// <summary>
  /// Types of function based on source
  /// </summary>
  public enum FunctionType : int
  {
    Unknown = -1, NoPostProcessing = 0, Percentile, Statistics, Last = Statistics
  }

  /// <summary>
  /// Types of axis based on source
  /// </summary>
  public enum AxisType : int
  {
    /// <summary>
    /// Value 2 is skipped: CPB2 is 3 and CPB10 follows as 4.
    /// </summary>
    Unknown = -1, Linear = 0, Logarithmic = 1, CPB2 = 3, CPB10, Last = CPB10
  }

  /// <summary>
  /// The physical quantity types
  /// </summary>
  public enum PhysicalQuantityType : int
  {
    Unknown = -1, Pressure = 0, Frequency, Time, SoundPressure, Acceleration, Velocity,
    Displacement, RotationalFrequency, Temperature, Force, Voltage, Strain, Stress,
    Mass, Length, ElectricalCurrent, AmountOfSubstance, LuminousIntensity,
    ElectricalConductance, Capacitance, Ionisation, AngularVelocity, Activity, PlanarAngle,
    SolidAngle, ElectricalCharge, Area, Volume, MassDensity, EnergyDensity, MagneticFluxDensity,
    ElectricalResistance, ElectricalPotential, Power, Energy, Inductance, MagneticFlux, MomentOfForce, Number, Last = Number
  }

  /// <summary>
  /// Possible quality descriptor reasons.
  /// </summary>
  [Flags]
  public enum QualityDescriptorReasons : int
  {
    /// <summary>
    /// The values are single bits so reasons can be combined; None = 0 means no reason is set.
    /// </summary>
    None = 0, Unknown = 1, AnalogOverload = 2, CCLDOverload = 4, PreampCableBreak = 8, CommonModeOverload = 16,
    Settling = 32, Overrun = 64, SyncFault = 128
  }


  #endregion // Enumerations


  #region TimeDomainDescriptor

  /// <summary>
  /// This class contains the acoustic weighting descriptor of time domain data. 
  /// </summary>
  [Serializable]
  public class TimeDomainDescriptor : DataDescriptorBase, ISerializable
  {
    public const long DescriptorType = 7;             // Must never be changed!!! It is a globally registered type.
    /// <summary>
    /// The 4 bytes are the version (Int16) plus the weighting (Int16) that Write puts after the
    /// base header; if this length disagrees with what Write emits, readers that skip by length
    /// lose their place in the stream.
    /// </summary>
    const short descriptorDataLength = 4;             // Must never be changed!!! It must be constant over time and versions as the length is needed to skip unknown descriptors.
    protected const short version = 1;
    AcousticWeighting weighting;

    #region ICloneable Members

    /// <summary>
    /// IMPLEMENTS: ICloneable
    /// </summary>
    /// <returns></returns>
    public override object Clone()
    {
      return new TimeDomainDescriptor(category, groupIndex, index, weighting);
    }
    #endregion

    #region ISerializable Members

    /// <summary>
    /// IMPLEMENTS: ISerializable
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("Version", version);
      // Weighting is stored as Int16 to match the two-byte binary field and the Int16 read in the
      // deserialization constructors.
      info.AddValue("Weighting", (Int16)weighting);
    }

    #endregion

    #region IBKXmlSerializable Members

    /// <summary>
    /// IMPLEMENTS: IBKXmlSerialization
    /// </summary>
    public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
    {
      base.BKXmlSerialize(xmlTextWriter);
      BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
      BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Weighting", (Int16)weighting);
    }

    #endregion

    #region Overriden Object
    public override bool Equals(object obj)
    {
      if (false == base.Equals(obj))
      {
        return false;
      }
      // Reaching this cast relies on base.Equals having returned false for any object of another
      // type; GetHashCode keeps the base hash, so descriptors that differ only in weighting share
      // a hash, which is still consistent with this Equals.
      TimeDomainDescriptor tdd = (TimeDomainDescriptor)obj;

      if (weighting != tdd.weighting)
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    #endregion

    #region IDataDescriptor Members
    /// <summary>
    /// Description IMPLEMENTS: IDataDescriptor
    /// </summary>
    public override long Type { get { return DescriptorType; } }

    /// <summary>
    /// Read the descriptor from the Stream supplied.
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>True if end of stream reached otherwise False.</returns>
    public override bool Read(Stream stream, byte[] byteArray)
    {
      this.stream = stream;
      this.byteArray = byteArray;
      // Read loads the base header and record into byteArray; the Get calls below then consume the
      // payload in the order Write put it, version first.
      Read();

      // check if have reached end-of-scroll
      Int16 currentVersion;
      try
      {
        // Running out of data surfaces here as InvalidOperationException, which the catch turns
        // into a true end-of-stream result rather than an error.
        currentVersion = GetInt16();
        if (currentVersion == version)
        {
          Int32 w = GetInt16();
          // Values outside None..Last fall back to None rather than failing, so an unexpected
          // weighting code never aborts a read.
          if (w >= (int)AcousticWeighting.None && w <= (int)AcousticWeighting.Last)
          {
            weighting = (AcousticWeighting)w;
          }
          else
            weighting = AcousticWeighting.None;
        }
      }
      catch (InvalidOperationException)
      {
        return true;
      }

      // An unreadable version is rejected only after the end-of-stream check, so a clean end still
      // returns true while a real version mismatch throws.
      if (currentVersion != version)
      {
        throw new SerializationException(String.Format("Cannot .NET de-serialize 'TimeDomainDescriptor' object - expected version: {0}, serialized data has version: {1}", version, currentVersion));
      }

      // calculate the checksum from the read data
      CalculateCheckSum();
      CheckSumCheck();

      // False means a complete record was read and more data may follow.
      return false;
    }

    /// <summary>
    /// Write the descriptor to the Stream supplied.
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="time">The time associated with the descriptor.</param>
    /// <param name="entryNumber">The zero based entry number.</param>
    public override void Write(Stream stream, long time, long entryNumber)
    {
      this.stream = stream;
      Write(time, entryNumber);

      // write scroll data
      PutInt16(version);

      // write the time record data
      PutInt16((short)weighting);

      // Must always be last, to ensure correct checksum!
      WriteRecord();
    }

    #endregion

    #region Overrides DataDescriptorBase
    protected override short DataLength { get { return descriptorDataLength; } }
    #endregion // Overrides DataDescriptorBase

    #region Public properties
    public AcousticWeighting Weighting
    {
      get
      {
        return weighting;
      }
      set
      {
        weighting = value;
      }
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Calls the default constructor first so the base name and defaults are set before category,
    /// group and index are overwritten.
    /// </summary>
    public TimeDomainDescriptor(DataDescriptorCategory category, int groupIndex, int index, AcousticWeighting weighting)
      : this()
    {
      this.category = category;
      this.groupIndex = groupIndex;
      this.index = index;
      this.weighting = weighting;
    }

    /// <summary>
    /// Default Timedomain
    /// </summary>
    public TimeDomainDescriptor()
      : base("TimeDomainDescriptor", DataDescriptorCategory.Signal, 0, 0)
    {
    }

    #endregion // Constructors

    #region Deserialization constructors
    /// <summary>
    /// Deserialization constructor
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public TimeDomainDescriptor(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Only an exact version match is accepted; any other version throws, so adding a field
      // requires bumping version and handling older values here.
      Int16 currentVersion = info.GetInt16("Version");
      if (currentVersion == version)
      {
        // Same range rule as the stream reader: codes outside None..Last become None instead of
        // throwing.
        Int32 w = info.GetInt16("Weighting");
        if (w >= (int)AcousticWeighting.None && w <= (int)AcousticWeighting.Last)
        {
          weighting = (AcousticWeighting)w;
        }
        else
          weighting = AcousticWeighting.None;
      }
      else
      {
        throw new SerializationException(String.Format("Cannot .NET de-serialize 'TimeDomainDescriptor' object - expected version: {0}, serialized data has version: {1}", version, currentVersion));
      }
    }

    /// <summary>
    /// Deserialization constructor
    /// </summary>
    /// <param name="xmlReader"></param>
    public TimeDomainDescriptor(BKXmlTextReader xmlReader)
      : base(xmlReader)
    {
      // The XML elements are read in the order BKXmlSerialize writes them, Version before
      // Weighting.
      Int16 currentVersion = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");
      if (currentVersion == version)
      {
        Int32 w = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Weighting");
        if (w >= (int)AcousticWeighting.None && w <= (int)AcousticWeighting.Last)
        {
          weighting = (AcousticWeighting)w;
        }
        else
          weighting = AcousticWeighting.None;
      }
      else
      {
        throw new SerializationException(String.Format("Cannot BKXmlSerialize de-serialize 'TimeDomainDescriptor' object - expected version: {0}, serialized data has version: {1}", version, currentVersion));
      }
    }
    #endregion // Deserialization constructors

  }

  #endregion //TimeDomainDescriptor


  #region UnknownDescriptor

  /// <summary>
  /// This structure contains unknown Descriptors.
  /// </summary>
  [Serializable]
  public class UnknownDescriptor : DataDescriptorBase, ISerializable
  {
    /// <summary>
    /// -1 stands for a descriptor kind that was not recognised; the kind that was actually read is
    /// kept in unknownDescriptorType.
    /// </summary>
    public const long DescriptorType = -1;             // Must never be changed!!! It is a globally registered type.
    /// <summary>
    /// The 10 bytes are the version (Int16, 2 bytes) plus the stored type (Int64, 8 bytes), so 2 +
    /// 8 = 10; keep this in step with Write if a field is ever added.
    /// </summary>
    const short descriptorDataLength = 10;            // Must never be changed!!! Must be constant over time and versions as the length is needed to skip unknown descriptors.
    protected const short version = 1;
    Int64 unknownDescriptorType;

    #region ICloneable Members

    /// <summary>
    /// IMPLEMENTS: ICloneable
    /// </summary>
    /// <returns></returns>
    public override object Clone()
    {
      return new UnknownDescriptor(category, groupIndex, index, unknownDescriptorType);
    }
    #endregion

    #region ISerializable Members

    /// <summary>
    /// IMPLEMENTS: ISerializable
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("Version", version);
      info.AddValue("UnknownDescriptorType", unknownDescriptorType);
    }

    #endregion

    #region IBKXmlSerializable Members

    /// <summary>
    /// IMPLEMENTS: IBKXmlSerialization
    /// </summary>
    public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
    {
      base.BKXmlSerialize(xmlTextWriter);
      BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
      BKXmlSerializationUtil.WriteElement(xmlTextWriter, "UnknownDescriptorType", unknownDescriptorType);
    }

    #endregion

    #region Overriden Object
    public override bool Equals(object obj)
    {
      if (false == base.Equals(obj))
      {
        return false;
      }
      UnknownDescriptor ud = (UnknownDescriptor)obj;

      // Two unknown descriptors are equal only if the base fields match and they hold the same
      // unrecognised type number.
      if (unknownDescriptorType != ud.UnknownDescriptorType)
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    #endregion

    #region IDataDescriptor Members
    /// <summary>
    /// Description IMPLEMENTS: IDataDescriptor
    /// </summary>
    public override long Type { get { return DescriptorType; } }

    /// <summary>
    /// Read the descriptor from the Stream supplied.
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>True if end of stream reached otherwise False.</returns>
    public override bool Read(Stream stream, byte[] byteArray)
    {
      this.stream = stream;
      this.byteArray = byteArray;
      Read();

      // check if have reached end-of-scroll
      Int16 currentVersion;
      try
      {
        currentVersion = GetInt16();
        if (currentVersion == version)
        {
          // The stored type is read as 8 bytes, matching PutInt64 in Write and the 10-byte data
          // length.
          unknownDescriptorType = GetInt64();
        }
      }
      catch (InvalidOperationException)
      {
        return true;
      }

      if (currentVersion != version)
      {
        throw new SerializationException(String.Format("Cannot .NET de-serialize 'UnknownDescriptor' object - expected version: {0}, serialized data has version: {1}", version, currentVersion));
      }

      // calculate the checksum from the read data
      CalculateCheckSum();
      CheckSumCheck();

      return false;
    }

    /// <summary>
    /// Write the descriptor to the Stream supplied.
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="time">The time associated with the descriptor.</param>
    /// <param name="entryNumber">The zero based entry number.</param>
    public override void Write(Stream stream, long time, long entryNumber)
    {
      this.stream = stream;
      Write(time, entryNumber);

      // write scroll data
      PutInt16(version);

      PutInt64(unknownDescriptorType);

      // Must always be last, to ensure correct checksum!
      WriteRecord();
    }

    #endregion

    #region Overrides DataDescriptorBase
    protected override short DataLength { get { return descriptorDataLength; } }
    #endregion // Overrides DataDescriptorBase

    #region Public properties
    /// <summary>
    /// Public property to get the unknown type
    /// </summary>
    public Int64 UnknownDescriptorType
    {
      get
      {
        return unknownDescriptorType;
      }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public UnknownDescriptor(DataDescriptorCategory category, int groupIndex, int index, Int64 unknownDescriptorType)
      : this()
    {
      this.category = category;
      this.groupIndex = groupIndex;
      this.index = index;
      this.unknownDescriptorType = unknownDescriptorType;
    }

    /// <summary>
    /// Default constructor
    /// </summary>
    public UnknownDescriptor()
      : base("UnknownDescriptor", DataDescriptorCategory.Signal, 0, 0)
    {
    }

    /// <summary>
    /// Constructor for specified unknown type
    /// </summary>
    public UnknownDescriptor(Int64 unknownDescriptorType)
      : this()
    {
      this.unknownDescriptorType = unknownDescriptorType;
    }
    #endregion // Constructors

    #region Deserialization constructors
    /// <summary>
    /// Deserialization constructor
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public UnknownDescriptor(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      Int16 currentVersion = info.GetInt16("Version");
      if (currentVersion == version)
      {
        unknownDescriptorType = info.GetInt64("UnknownDescriptorType");
      }
      else
      {
        throw new SerializationException(String.Format("Cannot .NET de-serialize 'UnknownDescriptor' object - expected version: {0}, serialized data has version: {1}", version, currentVersion));
      }
    }

    /// <summary>
    /// Deserialization constructor
    /// </summary>
    /// <param name="xmlReader"></param>
    public UnknownDescriptor(BKXmlTextReader xmlReader)
      : base(xmlReader)
    {
      Int16 currentVersion = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");
      if (currentVersion == version)
      {
        unknownDescriptorType = BKXmlSerializationUtil.ReadElementInt64(xmlReader, "UnknownDescriptorType");
      }
      else
      {
        throw new SerializationException(String.Format("Cannot BKXmlSerialize de-serialize 'UnknownDescriptor' object - expected version: {0}, serialized data has version: {1}", version, currentVersion));
      }
    }
    #endregion // Deserialization constructors
  }

  #endregion //UnknownDescriptor
}
