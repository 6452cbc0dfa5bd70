using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Data
{
    #region Function block interfaces

    /// <summary>
    /// Contract for building a function block: its inputs, outputs, parameters and the scheduler
    /// that runs the network. Exposed to COM as an IUnknown-based interface, so member order is
    /// part of the binary layout.
    /// </summary>
    [Guid("F93C0D2B-58FD-4073-8B50-BB276D8FA065")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFunctionBlockConfigure
    {
        void Initialize();

        /// <summary>
        /// Index-based access to a single input; the valid range follows InputCount.
        /// </summary>
        IFunctionInput GetInput(int index);
        /// <summary>
        /// Index-based access to a single output; the valid range follows OutputCount.
        /// </summary>
        IFunctionOutput GetOutput(int index);

        // Properties
        /// <summary>
        /// Returns number of inputs in the function block
        /// </summary>
        int InputCount { get; set; }
        /// <summary>
        /// Returns number of outputs in the function block
        /// </summary>
        int OutputCount { get; set; }
        /// <summary>
        /// Returns name of the function block
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Scheduler which schedules the data flow network 
        /// </summary>
        IScheduler Scheduler { get; set; }

        // Functional Blocks' properties
        IFunctionInputCollection Inputs { get; }
        /// <summary>
        /// The collections give indexed, named and enumerated access to the same inputs and outputs
        /// as GetInput and GetOutput.
        /// </summary>
        IFunctionOutputCollection Outputs { get; }

        /// <summary>
        /// Parameters that configure the block itself, kept apart from the per-output signal
        /// parameters.
        /// </summary>
        IParameterCollection SetupParameters { get; }
        IOutputParameters OutputParameters { get; }

        /// <summary>
        /// Sets default event scheduler which asynchronous I/O connections are created if they do not set any
        /// explicit event scheduler.
        /// </summary>
        void SetEventScheduler(IScheduler scheduler);

        /// <summary>
        /// Sets update interval for all the functional block outputs
        /// </summary>
        void SetUpdateInterval(Int32 updateInterval);

        /// <summary>
        /// Sets update interval for all the functional block outputs
        /// </summary>
        void SetUpdateInterval(Int64 updateInterval);

        /// <summary>
        /// Sets update interval for all the functional block outputs
        /// </summary>
        void SetUpdateInterval(TimeSpan updateInterval);
    }

    #endregion


    #region Event interface

    /// <summary>
    /// Separate event interface so clients can subscribe to changes without the configuration
    /// contract; FunctionChanging is paired with FunctionChanged.
    /// </summary>
    [Guid("72D07F7F-0A66-46da-8DB0-80AD7C4C803F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFunctionChange
    {
        event FunctionChangedHandler FunctionChanged;
        event FunctionChangingHandler FunctionChanging;
    }

    #endregion

    #region Function input and output

    [Guid("05BC0803-0FF9-4304-ACD2-B0BDE8FC6C25")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFunctionInput
    {
        /// <summary>
        /// Links this input to an upstream output; the linked output is then read back through
        /// ConnectedFunctionOutput.
        /// </summary>
        void ConnectToPredecessor(IFunctionOutput connectedFunctionOutput);

        /// <summary>
        /// Overload whose flag lets the caller choose whether old data is skipped when connecting.
        /// </summary>
        void ConnectToPredecessor(IFunctionOutput connectedFunctionOutput, Boolean skipOldData);

        IFunctionOutput ConnectedFunctionOutput { get; }
        
        String Name { get; set; }
    }

    [Guid("87CCBC3F-1EA8-408d-842D-DC74F0A53E69")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFunctionOutput : ISignalOutput, IUpdateInterval
    {
        /// <summary>
        /// An output can feed several inputs, which ConnectedFunctionInputs returns as an array.
        /// </summary>
        void AddSuccessor(IFunctionInput successor);

        IFunctionInput[] ConnectedFunctionInputs { get; }

        // Properties
        String Name { get; set; }
    }

    /// <summary>
    /// Output that carries parameters per signal; the indexer selects a signal's parameter by
    /// number.
    /// </summary>
    [Guid("96A81399-5667-4c18-B9F4-19EA3F4DE94C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISignalOutput : IUpdateInterval
    {
        IParameterCollection SignalOutputParameters { get; }

        IParameter this[Int32 signal] { get; }
    }
    #endregion
    
    #region Input & output collections and enumerators

    [Guid("2C348954-8FBC-49d4-A587-7806F161161F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFunctionInputCollection : ICollection
    {
        IFunctionInput this[Int32 index] { get; }

        IFunctionInput this[String name] { get; }

        /// <summary>
        /// Hides the ICollection enumerator with a typed one so COM clients get IFunctionInput
        /// items without casting.
        /// </summary>
        new IFunctionInputEnumerator GetEnumerator();
    }

    [Guid("D0D94840-CAB3-451d-8108-85EC7C9B7845")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFunctionInputEnumerator : IEnumerator
    {
        new IFunctionInput Current { get; }
    }



    [Guid("32ED2AC4-7BEE-4cd3-A260-02EF085B880E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFunctionOutputCollection : ICollection
    {
        IFunctionOutput this[Int32 index] { get; }

        IFunctionOutput this[String name] { get; }

        /// <summary>
        /// Two-key indexers reach a signal parameter directly through the output's index or name.
        /// </summary>
        IParameter this[Int32 output, Int32 signal] { get; }

        IParameter this[String outputName, Int32 signal] { get; }

        new IFunctionOutputEnumerator GetEnumerator();
    }

    [Guid("E12A15ED-B7BC-4b27-AB20-FC8B1EB77869")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFunctionOutputEnumerator : IEnumerator
    {
        new IFunctionOutput Current { get; }
    }
    #endregion

    #region Scheduler
    [Guid("9F07D9E9-2FF8-4c17-A3DC-ED13B0929178")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IScheduler : IDisposable
    {
        /// <summary>
        /// Hands an executable unit to the scheduler; being IDisposable, a scheduler is owned by
        /// whoever creates it.
        /// </summary>
        void Ready(IExecute Execute);
    }

    #endregion
}
