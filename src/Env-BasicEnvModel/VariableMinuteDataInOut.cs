/*
 * Result record of one VariableMinuteData period; endOfData marks it complete for one Compute
 * cycle.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region using

    using System;

	#endregion

	/// <summary>
	/// VariableMinuteDataInOut
	/// </summary>
	public class VariableMinuteDataInOut
	{
		public short leq;

        public short leq2;

		public short lieq;

		public short lmax;

		public short lmin;

		public short[] lnValues;

		public float[] lnPercentages;

		public DateTime startTime;

        public DateTime stopTime;

		public bool endOfData;

        public NMTSoundRecording.SoundTriggerType[] soundTrigger;

        /// <summary>
		/// Initializes a new instance of the VariableMinuteDataInOut class.
		/// </summary>
		public VariableMinuteDataInOut()
		{
			// Five entries each, so lnValues[i] is the level for lnPercentages[i]. soundTrigger
			// holds a single state.
			this.lnValues = new short[5];
			this.lnPercentages = new float[5];
            this.soundTrigger = new NMTSoundRecording.SoundTriggerType[1];
        }
	} 
}
