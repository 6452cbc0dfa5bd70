/*
 * Carries two counts from a sound-card thread to event handlers: WaveIn passes the released count
 * and received samples, and WaveOut passes zero for received.
 */
using System;

namespace PRIROLOR.Platform.Hardware
{
	public class SoundCardEventArgs : EventArgs
	{
        #region Constructors and Destructors
		public SoundCardEventArgs(int released, int received)
		{
			this.released = released;
			this.received = received;
		}
        #endregion

		#region Properties
		public int Released { get { return released; } }
		public int Received { get { return received; } }
        #endregion

		#region Members
		private int released;
		private int received;
		#endregion
	}
}
