#region Using directives

using System;
using System.Collections;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// A function block built of other function blocks (functionBlocks), connected by the derived
    /// class. Its inputs pass the data of their predecessors on to the inner blocks connected to
    /// them, and its outputs pass on the data of the inner outputs they are connected to.
    /// </summary>
    public abstract class ComplexFunctionBlock : FunctionBlock, IComplexFunctionBlockConfigure
    {
        protected ComplexFunctionBlock(string name, IScheduler scheduler, int nInputs, int nOutputs)
        {
            // Inputs and outputs are named "Input0", "Output0" and so on, in index order.
            functionBlockName = name;
            theScheduler = scheduler;
            for (int i = 0; i < nInputs; i++)
                functionBlockInputs.Add("Input" + i.ToString(), new ComplexFunctionInput());
            for (int i = 0; i < nOutputs; i++)
                functionBlockOutputs.Add("Output" + i.ToString(), new ComplexFunctionOutput());
        }

        /// <summary>
        /// Initializes the inner blocks, in the order they were added.
        /// </summary>
        public override void Initialize()
        {
            foreach (IFunctionBlockConfigure functionBlock in functionBlocks)
                functionBlock.Initialize();
        }

        public override IScheduler Scheduler
        {
            get { return theScheduler; }

            set
            {
                theScheduler = value;
                foreach (IFunctionBlockConfigure functionBlock in functionBlocks)
                    functionBlock.Scheduler = value;
            }
        }

        /// <summary>
        /// The time of the first inner block.
        /// </summary>
        public override long Time
        {
            get
            {
                if (functionBlocks.Count == 0)
                    throw new InvalidOperationException(functionBlockName + ": No function blocks");

                return ((IFunctionBlock)functionBlocks[0]).Time;
            }
        }

        /// <summary>
        /// The command is scheduled on every inner block.
        /// </summary>
        public override void ScheduleCommand(long time, string command, object argument)
        {
            foreach (IFunctionBlock functionBlock in functionBlocks)
                functionBlock.ScheduleCommand(time, command, argument);
        }

        public new IComplexFunctionInput GetInput(int index)
        {
            return functionBlockInputs[index] as IComplexFunctionInput;
        }

        public new IComplexFunctionOutput GetOutput(int index)
        {
            return functionBlockOutputs[index] as IComplexFunctionOutput;
        }

        public IFunctionBlock GetFunctionBlock(int index)
        {
            return (IFunctionBlock)functionBlocks[index];
        }

        public int FunctionBlockCount
        {
            get { return functionBlocks.Count; }
        }

        protected ArrayList functionBlocks = new ArrayList();
        protected IScheduler theScheduler = null;
    }

} // End of namespace
