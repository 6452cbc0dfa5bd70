/*
 * Describes a calibrator record: its hardware family and calibrator type, serial number and
 * reference level, selection and validity flags, and the persistent data object that owns it.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataCalibrator : PRIROLOR.Platform.Utility.IBKXmlSerializable
    {
        PRIROLOR.BasicEnv.Hardware.FamilyEnum Family { get; }
        PersistentDataCalibratorType CalibratorType { get; }
        string CalibratorTypeString { get; }
        bool UseAutoDetect { get; }
        string SerialNo { get; set;}
        double ReferenceLevel { get; set;}
        bool IsSelected { get; }
        bool IsValid { get; }
        bool IsPart { get;}
        IPersistentData PersistentData { get; }
        object UserObject { get; set; }
    }
} // PRIROLOR.BasicEnv.Application
