namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
/// <summary>
/// This class is used by the LEQAverager, filter meters and functions that change the gain of the LEQAverager.
/// Binds the output from several other classes to the LEQAverager
/// The names of the class properties are used
/// as the argument names in the P&R part of BasicEnv.
/// Use "weighting", "filterNo", "spectrum" and "outputNo" as names for arguments controlling indexes.
/// </summary>
    public class LeqAveragerInOut
    {
        // Each field name will be the name on the parameter in the IS text file
        // Each fields value will be the name in the corresponding instrument.
        // - Well, no necessarily, e.g. 'leq' vs 'levLin_t'

        public short[] leq;
        public short[] lim;
        public short[] lE;
        public short[] lav;
        public short[] tWA;
        public short[] tWAv;
        public short[] lepd;
        public short[] lepv;
        public double[] eA;
        public int[] dosePercentage;
        public int[] pROJPercentage;
        public short[] leqden;
        public short[] oLPct;
        public bool[] latchedOverload;
        public bool[] overload; 
        public long[] elapsedTime;
        public long[] measurementTime;
        public int[] timeRemaining;

        /// <summary>
        /// Array lengths follow the counts passed in; a count of zero gives an empty array, and a
        /// negative count throws when the array is created.
        /// </summary>
        public LeqAveragerInOut(int noFrequencyWeights, int noLavOutputs, int noDoseOutputs, int noLdenOutputs)
        {
            leq = new short[noFrequencyWeights];
            lim = new short[noFrequencyWeights];
            lE = new short[noFrequencyWeights];
            // The Lav and TWA arrays share one length, so one outputNo index selects matching
            // elements in all three.
            lav = new short[noLavOutputs];
            tWA = new short[noLavOutputs];
            tWAv = new short[noLavOutputs];
            // Values without a weighting or output index are held in one-element arrays, so
            // callers always read and write element 0.
            lepd = new short[1];
            lepv = new short[1];
            eA = new double[1];
            // The dose and projected dose percentages share the noDoseOutputs length and are
            // indexed together.
            dosePercentage = new int[noDoseOutputs];
            pROJPercentage = new int[noDoseOutputs];
            leqden = new short[noLdenOutputs];
            oLPct = new short[1];
            latchedOverload = new bool[1];
            overload = new bool[1];
            elapsedTime = new long[1];
            measurementTime = new long[1];
            timeRemaining = new int[1];
        }
    }
}
