/*
 * Holds the data buffer that a basic block writes to, along with the list of inputs that read from
 * it. The block sets DataConnect first. Initialize must come next, because it registers this
 * output as the buffer's producer and keeps the control object that DataAccess and DataControl
 * hand out. Successors arrive through the inputs' ConnectToPredecessor calls. Signal parameters
 * and the update interval are read and written directly on the buffer.
 */
#region Using directives

using System;
using System.Collections;
using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Output of a basic function block. Its data buffer (DataConnect) is set by the block; on
    /// Initialize the output becomes the producer of that buffer. Signal parameters and update
    /// interval are those of the data buffer.
    /// </summary>
    public class BasicFunctionOutput : IBasicFunctionOutput
    {
        public void AddSuccessor(IFunctionInput successor)
        {
            // There is no check for null or duplicates, so an input that connects twice is listed
            // twice.
            successors.Add(successor);
        }

        public IFunctionInput[] ConnectedFunctionInputs
        {
            // Copies the list into a new array on every call, so a caller can keep or change the
            // array without touching the successors.
            get { return (IFunctionInput[])successors.ToArray(typeof(IFunctionInput)); }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public void Initialize(IEventHandler eventHandler)
        {
            // Calling Initialize before DataConnect is set fails here, and the message carries the
            // output's name.
            if (dataConnect == null)
                throw new InvalidOperationException(name + ": No data buffer");

            dataControl = dataConnect.ConnectProducer(eventHandler);
        }

        public IDataAccess DataAccess
        {
            // Null until Initialize has run, because the control object only exists after
            // ConnectProducer.
            get { return dataControl == null ? null : dataControl.IDataAccess; }
        }

        public IDataControl DataControl
        {
            get { return dataControl; }
        }

        public IDataConnect DataConnect
        {
            get { return dataConnect; }
            set { dataConnect = value; }
        }

        public IParameterCollection SignalOutputParameters
        {
            // These buffer members need DataConnect to be set and to implement ISignalOutput or
            // IUpdateInterval; otherwise the cast or the member access throws.
            get { return ((ISignalOutput)dataConnect).SignalOutputParameters; }
        }

        public IParameter this[int signal]
        {
            get { return ((ISignalOutput)dataConnect)[signal]; }
        }

        public int UpdateInterval
        {
            get { return ((IUpdateInterval)dataConnect).UpdateInterval; }
            set { ((IUpdateInterval)dataConnect).UpdateInterval = value; }
        }

        public void SetUpdateInterval(int updateInterval)
        {
            ((IUpdateInterval)dataConnect).SetUpdateInterval(updateInterval);
        }

        public void SetUpdateInterval(long updateInterval)
        {
            ((IUpdateInterval)dataConnect).SetUpdateInterval(updateInterval);
        }

        public void SetUpdateInterval(TimeSpan updateInterval)
        {
            ((IUpdateInterval)dataConnect).SetUpdateInterval(updateInterval);
        }

        private string name;
        private ArrayList successors = new ArrayList();
        private IDataConnect dataConnect = null;
        private IDataControl dataControl = null;
    }

} // End of namespace
