/*
 * Implements the transducer database interface on top of a persistent data facade, but in this
 * remote form every get and set of a top or rear socket transducer throws, so callers must be
 * ready for an exception from each of them.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	public class PersistentDataTransducerDatabaseRemote : IPersistentDataTransducerDatabase
	{
		private PersistentDataFacade persistentDataFacade;

		/// <summary>
		/// Only stores the facade; the argument is not checked, so a null facade is kept as is.
		/// </summary>
		public PersistentDataTransducerDatabaseRemote(PersistentDataFacade persistentDataFacade)
		{
			this.persistentDataFacade = persistentDataFacade;
		}

		#region IPersistentDataTransducerDatabase Members

		/// <summary>
		/// Throws the base Exception type, not NotImplementedException, so a catch for
		/// NotImplementedException will not catch it.
		/// </summary>
		public IPersistentDataTransducer GetTopSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel, bool probe)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void SetTopSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel, IPersistentDataTransducer transducer, bool probe)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public IPersistentDataTransducer GetRearSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel, bool probe)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void SetRearSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel, IPersistentDataTransducer transducer, bool probe)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion
	}
}
