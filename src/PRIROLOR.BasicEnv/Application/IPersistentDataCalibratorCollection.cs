/*
 * A read-only calibrator collection: ICollection supplies the count and untyped enumeration, and
 * five get-only indexers find a calibrator by position, serial number, family, family plus
 * calibrator type, or transducer plus calibrator type.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataCalibratorCollection : ICollection
	{
        IPersistentDataCalibrator this[int index] { get; }
        IPersistentDataCalibrator this[string serialNo] { get; }
        IPersistentDataCalibrator this[PRIROLOR.BasicEnv.Hardware.FamilyEnum family] { get; }
        IPersistentDataCalibrator this[PRIROLOR.BasicEnv.Hardware.FamilyEnum family, 
                                       PersistentDataCalibratorType calibratorType] { get; }
        IPersistentDataCalibrator this[IPersistentDataTransducer transducer, 
            PersistentDataCalibratorType calibratorType] { get; }
    }
} 
