/*
 * A stored transducer record: family, nominal sensitivity with its unit, serial number and names,
 * calibration history, the database it belongs to, and temporary-record flags.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataTransducer
	{
        bool IsCCLDPowered
        {
            get; set;
        }

        IPersistentDataCalibrationHistory CalibrationHistory { get; }

        PRIROLOR.BasicEnv.Hardware.FamilyEnum Family
		{
			get;  set;
		}
		
        double NominalSensitivity
		{
			get;  set;
		}

        SensitivityUnitEnum SensitivityUnit
		{
			get;  set;
		}
				
        string SerialNo
		{
			get;  set;
		}

		string Name
		{
			get;  set;
		}

        /// <summary>
        /// FriendlyName is read-only while Name is settable; Id and Filename are read-only too.
        /// </summary>
        string FriendlyName
		{
			get;
		}
		
        string Description
		{
			get;  set;
		}
		
        DateTimeZone CreationTimeZone
		{
			get;  set;
		}
		
        string Filename
		{			get;
		}
		
        string Id
		{
			get;
		}
		
        bool IsValid
		{			get;
			set;
		}
		
        IPersistentDataTransducerDatabase TransducerDatabase
		{
			get;set;
		}
				
        IPersistentData PersistentData
		{
			get;
		}
				
        object UserObject
		{
			get;  set;
		}
        
        /// <summary>
        /// A temporary transducer can carry NotTemporaryTransducerId, a string of the same type as
        /// Id.
        /// </summary>
        bool IsTemporaryTransducer
        {
            get; set;
        }

        string NotTemporaryTransducerId
        {
            get; set;
        }
	}
} // PRIROLOR.BasicEnv.Application
