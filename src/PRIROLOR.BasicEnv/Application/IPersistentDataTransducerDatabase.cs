/*
 * The transducer store lists transducers, finds one by Id, creates single transducers or
 * microphone pairs, and deletes them. It also assigns a transducer to a top or rear socket for
 * each channel.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataTransducerDatabase
	{
        /// <summary>
        /// Top and rear sockets each have a getter and a setter keyed by a channel and a probe
        /// flag.
        /// </summary>
        IPersistentDataTransducer GetTopSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel, bool probe);
        void SetTopSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel, 
                                    IPersistentDataTransducer transducer, bool probe);
                                          
        IPersistentDataTransducer GetRearSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel, bool probe);
        void SetRearSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel, 
                                     IPersistentDataTransducer transducer, bool probe);

        PRIROLOR.BasicEnv.Storage.IStorageFolder StorageFolder { get; }

        IPersistentDataTransducerCollection Transducers { get; }
        IPersistentDataTransducer GetTransducerById(string id);

        IPersistentDataTransducer CreateTransducer(MicrophoneType microphoneType, MicrophonePartType part);
        /// <summary>
        /// The pair is handed back through two out parameters rather than a return value.
        /// </summary>
        void CreateTransducerPair(MicrophoneType microphoneType, 
                                  out IPersistentDataTransducer transducer1, 
                                  out IPersistentDataTransducer transducer2);

        IPersistentDataTransducer CreateTransducer(AccelerometerType accelerometerType);
        IPersistentDataTransducer CreateTransducer();

        /// <summary>
        /// Deletion takes the same probe flag as the socket methods.
        /// </summary>
        void DeleteTransducer(IPersistentDataTransducer transducer, bool probe);

        IPersistentDataCalibrationSetup CalibrationSetup { get; }

        IPersistentData PersistentData
		{
			get;
		}
				
        object UserObject
		{
			get; set;
		}
		
        PhysicalUnit CurrentPhysicalUnit
        {
            set; get;
        }

	}
} // PRIROLOR.BasicEnv.Application
