/*
 * Passes data out of a complex block. An output inside the block connects to this object as an
 * input, and blocks outside connect to it as an output. All data members forward through
 * Predecessor to that inner output, so outside successors read the buffer held by the basic output
 * at the end of the chain. That basic output's own Initialize connects the producer, which is why
 * Initialize here does nothing. Predecessor must be set by ConnectToPredecessor before any data
 * member is used.
 */
#region Using directives

using System;
using System.Collections;
using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Output of a complex function block. Inside the block it is the input that an inner output
    /// connects to; outside, successors consume the data buffer of that inner output.
    /// </summary>
    public class ComplexFunctionOutput : IComplexFunctionOutput, IFunctionInput, IBasicFunctionOutput
    {
        #region Input side

        public void ConnectToPredecessor(IFunctionOutput connectedFunctionOutput)
        {
            ConnectToPredecessor(connectedFunctionOutput, false);
        }

        public void ConnectToPredecessor(IFunctionOutput connectedFunctionOutput, bool skipOldData)
        {
            this.connectedFunctionOutput = connectedFunctionOutput;
            // Registers this object with the inner output, so that output's
            // ConnectedFunctionInputs lists it as its only link to the outside.
            connectedFunctionOutput.AddSuccessor(this);
        }

        public IFunctionOutput ConnectedFunctionOutput
        {
            get { return connectedFunctionOutput; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        #endregion

        #region Output side, for the successors outside the block

        public void AddSuccessor(IFunctionInput successor)
        {
            // Collects the inputs of blocks outside the complex block; the inner output never sees
            // them directly.
            successors.Add(successor);
        }

        public IFunctionInput[] ConnectedFunctionInputs
        {
            get { return (IFunctionInput[])successors.ToArray(typeof(IFunctionInput)); }
        }

        /// <summary>
        /// The producer is the connected inner output; nothing to connect here.
        /// </summary>
        public void Initialize(IEventHandler eventHandler)
        {
        }

        public IDataAccess DataAccess
        {
            get { return Predecessor.DataAccess; }
        }

        public IDataControl DataControl
        {
            get { return Predecessor.DataControl; }
        }

        public IDataConnect DataConnect
        {
            get { return Predecessor.DataConnect; }
            // Assigns the buffer of the inner output, so the basic output at the end of the chain
            // receives it.
            set { Predecessor.DataConnect = value; }
        }

        public IParameterCollection SignalOutputParameters
        {
            get { return Predecessor.SignalOutputParameters; }
        }

        public IParameter this[int signal]
        {
            get { return Predecessor[signal]; }
        }

        public int UpdateInterval
        {
            get { return Predecessor.UpdateInterval; }
            set { Predecessor.UpdateInterval = value; }
        }

        public void SetUpdateInterval(int updateInterval)
        {
            Predecessor.SetUpdateInterval(updateInterval);
        }

        public void SetUpdateInterval(long updateInterval)
        {
            Predecessor.SetUpdateInterval(updateInterval);
        }

        public void SetUpdateInterval(TimeSpan updateInterval)
        {
            Predecessor.SetUpdateInterval(updateInterval);
        }

        #endregion

        private IBasicFunctionOutput Predecessor
        {
            get
            {
                // Any forwarded member used before an inner output is connected fails here, and
                // the message names the output.
                if (connectedFunctionOutput == null)
                    throw new InvalidOperationException(name + ": The output is not connected");
                // The inner output must implement IBasicFunctionOutput; otherwise this cast throws
                // InvalidCastException.
                return (IBasicFunctionOutput)connectedFunctionOutput;
            }
        }

        private string name;
        private IFunctionOutput connectedFunctionOutput = null;
        private ArrayList successors = new ArrayList();
    }

} // End of namespace
