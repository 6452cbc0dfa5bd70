namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;

    /// <summary>
    /// The differences of the averaged levels against the Leq of the first broadband weighting:
    /// LIeq - Leq (impulsiveness), Leq of the second weighting - Leq (e.g. LCeq - LAeq) and the
    /// takt-maximal level - Leq. Levels are in hundredths of a dB; a difference with an undefined
    /// operand is undefined (short.MinValue). The outputs follow the inputs at every compute tick.
    /// </summary>
    public class LeqDifferences : IDisposable
    {
        private short[] leqInput;
        private short[] lIeqInput;
        private short[] lTeqInput;

        private short[] lAIeq_LAeqOutput = new short[] { short.MinValue };
        private short[] lCeq_LAeqOutput = new short[] { short.MinValue };
        private short[] lTeq_LAeqOutput = new short[] { short.MinValue };

        public LeqAveragerInOut LeqAveragerInputs
        {
            set
            {
                this.leqInput = value.leq;
                this.lIeqInput = value.lim;
            }
        }

        public short[] LeqInput { set { this.leqInput = value; } }
        public short[] LIeqInput { set { this.lIeqInput = value; } }
        public short[] LTeqInput { set { this.lTeqInput = value; } }

        public short[] LAIeq_LAeqOutput { get { return this.lAIeq_LAeqOutput; } }
        public short[] LCeq_LAeqOutput { get { return this.lCeq_LAeqOutput; } }
        public short[] LTeq_LAeqOutput { get { return this.lTeq_LAeqOutput; } }

        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Compute:
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                    {
                        this.Compute();
                    }
                    break;
                case CommandType.Start:
                case CommandType.Reset:
                case CommandType.BackErase:
                    this.Compute();
                    break;
                default:
                    break;
            }
        }

        public void Compute()
        {
            if (this.leqInput == null)
            {
                return;
            }
            short leq = this.leqInput[0];
            this.lAIeq_LAeqOutput[0] = Difference(this.lIeqInput == null ? short.MinValue : this.lIeqInput[0], leq);
            this.lCeq_LAeqOutput[0] = Difference(this.leqInput.Length > 1 ? this.leqInput[1] : short.MinValue, leq);
            this.lTeq_LAeqOutput[0] = Difference(this.lTeqInput == null ? short.MinValue : this.lTeqInput[0], leq);
        }

        private static short Difference(short level, short reference)
        {
            if (level == short.MinValue || reference == short.MinValue)
            {
                return short.MinValue;
            }
            return (short)(level - reference);
        }

        public void Dispose()
        {
        }
    }
}
