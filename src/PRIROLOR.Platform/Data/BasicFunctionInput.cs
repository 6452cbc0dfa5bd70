#region Using directives

using System;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Input of a basic function block. It is connected to the output of a predecessor block and,
    /// on Initialize, becomes a consumer of that output's data buffer.
    /// </summary>
    public class BasicFunctionInput : IBasicFunctionInput
    {
        public void ConnectToPredecessor(IFunctionOutput connectedFunctionOutput)
        {
            ConnectToPredecessor(connectedFunctionOutput, false);
        }

        public void ConnectToPredecessor(IFunctionOutput connectedFunctionOutput, bool skipOldData)
        {
            this.connectedFunctionOutput = connectedFunctionOutput;
            this.skipOldData = skipOldData;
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

        /// <summary>
        /// Connects to the data buffer of the predecessor output. An unconnected input keeps no
        /// data access.
        /// </summary>
        public void Initialize(IEventHandler eventHandler)
        {
            if (connectedFunctionOutput == null)
                return;

            IDataConnect dataConnect = ((IBasicFunctionOutput)connectedFunctionOutput).DataConnect;
            if (dataConnect == null)
                throw new InvalidOperationException(name + ": The connected output has no data buffer");

            dataControl = dataConnect.ConnectConsumer(eventHandler, skipOldData);
        }

        public IDataAccess DataAccess
        {
            get { return dataControl == null ? null : dataControl.IDataAccess; }
        }

        public IDataControl DataControl
        {
            get { return dataControl; }
        }

        private string name;
        private IFunctionOutput connectedFunctionOutput = null;
        private bool skipOldData = false;
        private IDataControl dataControl = null;
    }

} // End of namespace
