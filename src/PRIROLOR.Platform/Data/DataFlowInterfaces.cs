using System;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;
using System.Collections.Generic;

namespace PRIROLOR.Platform.Data
{
    #region event handling
	/// <summary>
	/// Argument to function changed event handler delegate.
	/// </summary>
	[Guid("1E287CA5-1157-44ea-ADAA-A37E949AF2A4")]
	public class FunctionChangedEventArgs:EventArgs
	{
		private FunctionChange change;
		private object obj;

		/// <summary>
		/// Get function change. Quality, gap or reset.
		/// </summary>
		public virtual FunctionChange Change
		{
			get { return change; }
		}

        /// <summary>
        /// The object that would replace the current one.
        /// </summary>
		public virtual object Object
		{
			get { return obj; }
		}

		/// <summary>
		/// Initializes a new instance of the FunctionChangedEventArgs class.
		/// </summary>
		public FunctionChangedEventArgs(FunctionChange change,object obj)
		{
			this.change=change;
			this.obj=obj;
		}
	}
	
	/// <summary>
	/// Delegate for handling function changed event.
	/// </summary>
	[Guid("F09C4529-CE78-46c1-858A-4C3648D53455")]
	public delegate void FunctionChangedHandler(object sender,FunctionChangedEventArgs e);
	
	/// <summary>
	/// Argument to function changing event handler delegate.
	/// </summary>
	[Guid("463FC170-EB84-446b-A0B2-D96BD09FA93B")]
	public class FunctionChangingEventArgs:FunctionChangedEventArgs
	{
		private bool cancel;

		public bool Cancel
		{
			get { return cancel; }
			set { cancel=value; }
		}

		/// <summary>
		/// Initializes a new instance of the FunctionChangingEventArgs class.
		/// </summary>
		public FunctionChangingEventArgs(FunctionChange change,object obj):base(change,obj)
		{
			this.cancel=false;
		}
	}

	/// <summary>
	/// Delegate for handling function changing event.
	/// </summary>
	[Guid("C3A031AE-27BC-4044-BD64-8951FBB1333B")]
	public delegate void FunctionChangingHandler(object sender,FunctionChangingEventArgs e);
	#endregion

	#region enums
	/// <summary>
	/// Which function change event happened.
	/// </summary>
	[Guid("71768BDD-9106-46b2-A9F3-9C3EBE4A8CBA")]
	public enum FunctionChange
	{
		None,
		Quality,
		Gap,
		Reset,
		Impossible
	}
	#endregion
    #region interfaces
    [Guid("05EFF1D8-7095-49cb-8B25-42EAE6C4C0F5")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataBufferTimeAxis : ITimeAxis
    {
        /// <summary>
        /// Number of time axis entries
        /// </summary>
        int NumberOfEntries { get;}

        /// <summary>
        /// Limit index to range
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Normalized index</returns>
        int NormalizeIndex(int index);
        /// <summary>
        /// Get the index nearest to a time value
        /// </summary>
        /// <param name="time">Time in 10ns units</param>
        /// <returns>Nearest index</returns>
        int TimeToIndex(long time);

        /// <summary>
        /// Calculate time value from index.
		/// input Index assumed to be in [0,numberOfEntries-1]
		/// output time in 10ns units
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Time in 10ns units</returns>
        long IndexToTime(int index);

        /// <summary>
        /// Advance time. Timestamps are recalculated from _firstTime and number of samples.
        /// Values fixed with FixTime or SetTime are unchanged.
		/// input deltaIndex amount to advance time axis in samples. time shifts right if deltaIndex>0
        /// </summary>
        /// <param name="deltaIndex">Number of samples to advance the time axis</param>
        void AdvanceTime(int deltaIndex);

        /// <summary>
        /// Set the time value of a sample.
		/// input Index assumed to be in [0,numberOfEntries-1]. Time in 10ns units.
        /// </summary>
        /// <param name="index">Sample index</param>
        /// <param name="time">Time value</param>
        void FixTime(int index, long time);

        /// <summary>
        /// Find fixed time index following a specified index
        /// </summary>
        /// <param name="index">Index at which to start the search</param>
        /// <returns>Next fixed index greater than or equal to index</returns>
        int GetNextFixedTimeIndex(int index);

        /// <summary>
        /// Any fixed time indices?
        /// </summary>
        bool AnyFixedTimeIndices { get;}

		/// <summary>
		/// Initialize the time axis
		/// </summary>
		void Initialize(DataBufferTimeAxisParams timeAxisParams);

    }
    #endregion

    #region class DataBufferFactory
    /// <summary>
    /// Factory for creating data buffers
    /// </summary>
    [Guid("F75455D4-020A-4df6-93C0-8D1D0589747E")]
    [ProgId("BKPlatform.DataBufferFactory")]
    [ClassInterface(ClassInterfaceType.None)]
    [Description("Factory for creating databuffers")]
    public class DataBufferFactory
    {
		private const string SignalGroupFactoryName="DataBufferSignalGroupFactory";
		/// <summary>
		/// Assembly-qualified type name ("Type, Assembly") used when the factory configuration file
		/// names no other implementation for DataBufferSignalGroupFactory; the created object is
		/// cast to SignalGroupFactory, so any configured replacement must derive from it.
		/// </summary>
		private const string DefaultSignalGroupImplementation="PRIROLOR.Platform.Data.SignalGroupFactory, PRIROLOR.Platform";
		private const string DataBufferName="DataBuffer";
		/// <summary>
		/// Default implementation for the data buffer; whatever is configured must implement
		/// IDataInitialize, because Create casts to it before initializing.
		/// </summary>
		private const string DefaultDataBufferImplementation="PRIROLOR.Platform.Data.DataBuffer, PRIROLOR.Platform";

		/// <summary>
		/// Created lazily by TheFactory on first access and kept for the life of the process.
		/// </summary>
		private static DataBufferFactory theFactory;
		
		/// <summary>
		/// Create data buffer
		/// </summary>
		/// <param name="bufferParams">Buffer initialization parameters</param>
		/// <returns>Data buffer connection interface</returns>
		public IDataConnect Create(DataBufferParams bufferParams)
		{
			// The signal group, time axis and signal parameters are filled from the same
			// bufferParams fields; copying NumberOfEntries into all three keeps the equality check
			// in SignalGroupFactory.Create from throwing.
			SignalGroupParams signalGroupParams=new SignalGroupParams();
			signalGroupParams.NumberOfEntries=bufferParams.NumberOfEntries;
            signalGroupParams.NumberOfSignals = bufferParams.NumberOfSignals;
            // Reading NumberOfExtraEntries from bufferParams yields NumberOfEntries when it was
            // never set (the field starts at -1), so the signal group and signal parameters
            // receive a concrete count and never the -1 marker.
            signalGroupParams.NumberOfExtraEntries = bufferParams.NumberOfExtraEntries;
			signalGroupParams.Name = bufferParams.Name;
			signalGroupParams.DataType=bufferParams.DataType;
			// Cloned so that later changes to bufferParams.Dimensions do not reach the signal
			// group; a null Dimensions throws NullReferenceException here.
			signalGroupParams.Dimensions=(int[])bufferParams.Dimensions.Clone();
			DataBufferTimeAxisParams timeAxisParams=new DataBufferTimeAxisParams();
			timeAxisParams.NumberOfEntries=bufferParams.NumberOfEntries;
			// Only NumberOfEntries and PeriodTime are passed to the time axis; StartTime stays at
			// the DataBufferTimeAxisParams default of DateTime.Now at construction.
			timeAxisParams.PeriodTime=bufferParams.PeriodTime;
			DataBufferSignalParams signalParams=new DataBufferSignalParams();
			signalParams.NumberOfEntries=bufferParams.NumberOfEntries;
            signalParams.NumberOfExtraEntries = bufferParams.NumberOfExtraEntries;
			// The signal group factory is resolved through the configuration file on every call
			// rather than through SignalGroupFactory.TheFactory, so a configured replacement takes
			// effect.
			SignalGroupFactory signalGroupFactory=
				(SignalGroupFactory)FactoryPlatform.FactoryConfigurationFile.CreateInstance(SignalGroupFactoryName,DefaultSignalGroupImplementation);
			IDataBufferSignalGroup dataBufferSignalGroup=signalGroupFactory.Create(signalGroupParams,timeAxisParams,signalParams);
			IDataInitialize dataBuffer=
				(IDataInitialize)FactoryPlatform.FactoryConfigurationFile.CreateInstance(DataBufferName,DefaultDataBufferImplementation);
			// The buffer must be initialized with the signal group before it is handed out as
			// IDataConnect.
			dataBuffer.Initialize(dataBufferSignalGroup);
			// The returned value is null if the configured buffer implements IDataInitialize but
			// not IDataConnect, since "as" yields null instead of throwing.
			return dataBuffer as IDataConnect; // not very nice
		}
		
		/// <summary>
		/// Provides singleton access to factory.
		/// </summary>
		public static DataBufferFactory TheFactory
		{
			get
			{
				// The first access creates the instance; every later access returns the same one.
				if (theFactory==null)
				{
					theFactory=new DataBufferFactory();
				}
				return theFactory;
			}
		}
	}
	#endregion

	#region class SignalGroupFactory
	/// <summary>
	/// Factory for creating data buffer signal groups
	/// </summary>
	[Guid("90207F29-5460-4d98-A2A7-48F9209E2991")]
	[ProgId("BKPlatform.SignalGroupFactory")]
	[ClassInterface(ClassInterfaceType.None)]
    [Description("Factory for creating data buffer signal groups")]
	public class SignalGroupFactory
	{
		private const string TimeAxisFactoryName="TimeAxisFactory";
		/// <summary>
		/// Default used when the configuration file names no TimeAxisFactory; the result is cast to
		/// TimeAxisFactory.
		/// </summary>
		private const string DefaultTimeAxisImplementation="PRIROLOR.Platform.Data.TimeAxisFactory, PRIROLOR.Platform";
		private const string SignalFactoryName="SignalFactory";
		private const string DefaultSignalImplementation="PRIROLOR.Platform.Data.SignalFactory, PRIROLOR.Platform";
		private const string SignalGroupName="DataBufferSignalGroup";
		/// <summary>
		/// Default signal group implementation; the result is cast to IDataBufferSignalGroup.
		/// </summary>
		private const string DefaultDataBufferSignalGroupImplementation="PRIROLOR.Platform.Data.SignalGroup, DataBufferSignalGroup";
		/// <summary>
		/// Created lazily by TheFactory on first access.
		/// </summary>
		private static SignalGroupFactory theFactory;

		/// <summary>
		/// Create a data buffer signal group.
		/// </summary>
		/// <param name="signalGroupParams">Initialization parameters</param>
		/// <param name="timeAxisParams">Initialization parameters</param>
		/// <param name="signalParams">Initialization parameters</param>
		/// <returns>Signal group with signal collection initialized</returns>
		public IDataBufferSignalGroup Create(SignalGroupParams signalGroupParams,
			DataBufferTimeAxisParams timeAxisParams,DataBufferSignalParams signalParams)
		{
			// All three parameter objects must agree on NumberOfEntries, for example 1024, 1024
			// and 1024; any mismatch throws before anything is created.
			if (signalGroupParams.NumberOfEntries!=timeAxisParams.NumberOfEntries
				||timeAxisParams.NumberOfEntries!=signalParams.NumberOfEntries)
			{ 
				throw new ArgumentOutOfRangeException("numberOfEntries","NumberOfEntries specified in " +
					"parameter objects must be equal");
			}
            TimeAxisFactory timeAxisFactory =
				(TimeAxisFactory)FactoryPlatform.FactoryConfigurationFile.CreateInstance(TimeAxisFactoryName,DefaultTimeAxisImplementation);
			// The time axis is built first but attached to the group only after the signals exist,
			// through the second Initialize call.
			IDataBufferTimeAxis dataBufferTimeAxis=timeAxisFactory.Create(timeAxisParams);
			IDataBufferSignalGroup dataBufferSignalGroup=
				(IDataBufferSignalGroup)FactoryPlatform.FactoryConfigurationFile.CreateInstance(
				SignalGroupName,DefaultDataBufferSignalGroupImplementation);
			// First initialization: TimeAxis and Signals in signalGroupParams may still be null
			// here, but the group's dimensions become available to SignalFactory.Create, which
			// reads signalParams.SignalGroup.Dimensions.Length.
			dataBufferSignalGroup.Initialize(signalGroupParams);
			// Every signal is created with a reference to this group, which decides its rank; this
			// assignment changes the caller's signalParams object.
			signalParams.SignalGroup=dataBufferSignalGroup;
			SignalFactory signalFactory=
				(SignalFactory)FactoryPlatform.FactoryConfigurationFile.CreateInstance(SignalFactoryName,DefaultSignalImplementation);
			ISignalCollection signalCollection=new SignalCollection();
			// NumberOfSignals of zero or less produces an empty collection; every signal is
			// created from the same signalParams instance.
			for (int index=0;index<signalGroupParams.NumberOfSignals;index++)
			{
				IDataBufferSignal dataBufferSignal=signalFactory.Create(signalParams);
				signalCollection.Add(dataBufferSignal);
			}
			// These assignments change the caller's signalGroupParams; the second Initialize call
			// below is what hands the time axis and signals to the group.
			signalGroupParams.TimeAxis=dataBufferTimeAxis;
			signalGroupParams.Signals=signalCollection;
			// Second initialization with the complete parameters, so the implementation must
			// accept being initialized more than once.
			dataBufferSignalGroup.Initialize(signalGroupParams);
			return dataBufferSignalGroup;
		}

		/// <summary>
		/// Provides singleton access to factory.
		/// </summary>
		public static SignalGroupFactory TheFactory
		{
			get
			{
				// The first access creates the instance; every later access returns the same one.
				if (theFactory==null)
				{
					theFactory=new SignalGroupFactory();
				}
				return theFactory;
			}
		}
	}
	#endregion
    #region interface IDataBufferSignalGroup
    /// <summary>
    /// Interface for functionblock to provide access to signal value line method
    /// </summary>
    [Guid("746178B0-9E8D-4345-87FC-4C9AC4405B14")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataBufferSignalGroup : ISignalGroup
    {
        /// <summary>
        /// Number of entries in all signals in group
        /// </summary>
        int NumberOfEntries { get;}

        /// <summary>
        /// Number of extra entries for all signals in the group; the parameter classes report
        /// NumberOfEntries when no explicit value was set.
        /// </summary>
        int NumberOfExtraEntries { get; }

        /// <summary>
        /// Initialize signal group
        /// </summary>
        /// <param name="signalGroupParams">Initialization information</param>
        void Initialize(SignalGroupParams signalGroupParams);

        /// <summary>
        /// Access data buffer time axis
        /// </summary>
        IDataBufferTimeAxis DataBufferTimeAxis { get;}
    }
    #endregion
	
    #region class SignalFactory
	/// <summary>
	/// Factory for creating data buffer signals
	/// </summary>
	[Guid("A92E457F-F588-4c38-B583-CD1563A14BD7")]
	[ProgId("BKPlatform.SignalFactory")]
	[ClassInterface(ClassInterfaceType.None)]
    [Description("Factory for creating data buffer signals")]
	public class SignalFactory
	{
		private const string ScalarSignalName="ScalarSignal";
		private const string DefaultScalarSignalImplementation="PRIROLOR.Platform.Data.ScalarSignal, DataBufferSignalGroup";
		private const string VectorSignalName="VectorSignal";
		private const string DefaultVectorSignalImplementation="PRIROLOR.Platform.Data.VectorSignal, DataBufferSignalGroup";
		/// <summary>
		/// Create a data buffer signal
		/// </summary>
		/// <param name="signalParams">Signal initialization parameters</param>
		/// <returns>Data buffer signal</returns>
		public IDataBufferSignal Create(DataBufferSignalParams signalParams)
		{
			// A null signalParams throws ArgumentNullException; a null SignalGroup on non-null
			// params fails with NullReferenceException on the Dimensions access below.
			if (signalParams==null)
			{
				throw new ArgumentNullException("signalParams","argument was null");
			}
			IDataBufferSignal signal=null;
			// Dimensions.Length is the rank; an empty array, the SignalGroupParams default, means
			// a scalar signal.
			switch (signalParams.SignalGroup.Dimensions.Length)
			{
				case 0:
					signal=(IDataBufferSignal)FactoryPlatform.FactoryConfigurationFile.CreateInstance(
						ScalarSignalName,DefaultScalarSignalImplementation);
					break;
				case 1:
					signal=(IDataBufferSignal)FactoryPlatform.FactoryConfigurationFile.CreateInstance(
						VectorSignalName,DefaultVectorSignalImplementation);
					break;
				default:
					throw new NotImplementedException("Only signals of rank 0 and 1 implemented");
			}
			// Reached only if the configured factory returns null for the selected name.
			if (signal==null)
			{
				throw new NotImplementedException("Attempt to instantiate a kind of IDataBufferSignal not yet " +
					"implemented");
			}
			// The signal is initialized with the same shared parameter object for every signal in
			// the group.
			signal.Initialize(signalParams);
			return signal;
		}
	}
    #endregion

    #region class TimeAxisFactory
	/// <summary>
	/// Factory for creating data buffer time axes
	/// </summary>
	[Guid("65CB0B83-98C0-4324-B711-14CFD0ADDDF6")]
	[ProgId("BKPlatform.TimeAxisFactory")]
	[ClassInterface(ClassInterfaceType.None)]
    [Description("Factory for creating data buffer time axis")]
	public class TimeAxisFactory
	{
		private const string EquidistantTimeAxisName="EquidistantTimeAxis";
		private const string DefaultEquidistantTimeAxisImplementation="PRIROLOR.Platform.Data.EquidistantTimeAxis, DataBufferSignalGroup";
		/// <summary>
		/// Shared default instance, created once; its StartTime is fixed at the time the class is
		/// first used, not at the time Create is called.
		/// </summary>
		private static readonly DataBufferTimeAxisParams defaultTimeAxisParams=new DataBufferTimeAxisParams();

		/// <summary>
		/// Create a data buffer time axis
		/// </summary>
		/// <param name="timeAxisParams">Time axis initialization parameters, defaults are used if null</param>
		/// <returns>Data buffer time axis</returns>
		public IDataBufferTimeAxis Create(DataBufferTimeAxisParams timeAxisParams)
		{
			if (timeAxisParams==null)
			{
				// The shared default parameters are passed by reference, so every axis created
				// without parameters receives the same object.
				timeAxisParams=defaultTimeAxisParams;
			}
			IDataBufferTimeAxis timeAxis=(IDataBufferTimeAxis)FactoryPlatform.FactoryConfigurationFile.CreateInstance(
				EquidistantTimeAxisName,DefaultEquidistantTimeAxisImplementation);
			timeAxis.Initialize(timeAxisParams);
			return timeAxis;
		}
	}
    #endregion
	
    #region class DataBufferTimeAxisParams
	/// <summary>
	/// Time Axis creation parameters
	/// </summary>
	[Guid("4C01255C-7F51-4b4a-9C62-7639FEB9C15D")]
	[ProgId("BKPlatform.DataBufferTimeAxisParams")]
	[ClassInterface(ClassInterfaceType.None)]
    [Description("Time Axis creation parameters")]
    public class DataBufferTimeAxisParams
	{
		private IDataBufferSignalGroup signalGroup;
		private long periodTime;
		private int numberOfEntries;
		private DateTime startTime;

		/// <summary>
		/// Initializes a new instance of the DataBufferTimeAxisParams class.
		/// </summary>
		public DataBufferTimeAxisParams()
		{
			signalGroup=null;
			// Integer division: 231211008000/65536 = 3528000 exactly, the default interval between
			// samples.
			periodTime=BKDateTime.OneSecondAsTimeSpan/65536;
			numberOfEntries=1024;
			// Captured when the parameter object is built, not when the time axis is created.
			startTime=DateTime.Now;
		}

		/// <summary>
		/// Access underlying signal group
		/// </summary>
		public IDataBufferSignalGroup SignalGroup
		{
			get { return signalGroup; }
			set { signalGroup=value; }
		}

		/// <summary>
		/// Access time interval between samples
		/// </summary>
		public long PeriodTime
		{
			get { return periodTime; }
			set { periodTime=value; }
		}

		/// <summary>
		/// Number of time axis entries
		/// </summary>
		public int NumberOfEntries
		{
			get { return numberOfEntries; }
			set { numberOfEntries=value; }
		}

		public DateTime StartTime
		{
			get {return startTime;}
			set {startTime=value;}
		}
	}
    #endregion

    #region class DataBufferSignalParams
    /// <summary>
    /// Signal creation parameters
    /// </summary>
    [Guid("9103398D-8FE4-4265-9ECD-80BE5017D206")]
	[ProgId("BKPlatform.DataBufferSignalParams")]
	[ClassInterface(ClassInterfaceType.None)]
    [Description("Signal creation parameters")]
    public class DataBufferSignalParams
	{
		private IDataBufferSignalGroup signalGroup;
		private int numberOfEntries;
		private string name;
        private int numberOfExtraEntries;

		/// <summary>
		/// NumberOfExtraEntries is not set here, so its field stays 0; only an explicit -1 makes
		/// the getter fall back to NumberOfEntries.
		/// </summary>
		public DataBufferSignalParams()
		{
			signalGroup=null;
			numberOfEntries=1024;
			name="(no name)";
		}

		/// <summary>
		/// Must be set to an initialized signal group before SignalFactory.Create is called;
		/// SignalGroupFactory.Create assigns it.
		/// </summary>
		public IDataBufferSignalGroup SignalGroup
		{
			get { return signalGroup; }
			set { signalGroup=value; }
		}

		public string Name
		{
			get {return name;}
			set {name=value;}
		}

		public int NumberOfEntries
		{
			get {return numberOfEntries;}
			set {numberOfEntries=value;}
		}

        /// <summary>
        /// A stored value of -1 means "same as NumberOfEntries": with NumberOfEntries 1024 the
        /// getter returns 1024. Any other value, including 0, is returned as stored.
        /// </summary>
        public int NumberOfExtraEntries
        {
            get { 
                if (numberOfExtraEntries == -1)
                {
                    return NumberOfEntries;
                }
                return numberOfExtraEntries; 
            }
            set { numberOfExtraEntries = value; }
        }
    }
    #endregion

    #region class SignalGroupParams
	[Guid("2FD92DF8-928C-44f3-B828-4481F43BAD45")]
	[ProgId("BKPlatform.SignalGroupParams")]
	[ClassInterface(ClassInterfaceType.None)]
    [Description("Signal Group creation parameters")]
    public class SignalGroupParams
	{
		private int numberOfSignals;
		private int numberOfEntries;
        /// <summary>
        /// While this stays at -1, NumberOfExtraEntries reports NumberOfEntries.
        /// </summary>
        private int numberOfExtraEntries = -1; // Magic constant means no extra entries. 
		private string name;
		private IDataBufferTimeAxis timeAxis;
		private ISignalCollection signals;
		private DataType dataType;
		private int[] dimensions;

		/// <summary>
		/// The defaults are one signal of 1024 entries, Float data and rank 0 dimensions, which
		/// gives a scalar signal.
		/// </summary>
		public SignalGroupParams()
		{
			NumberOfSignals=1;
			NumberOfEntries=1024;
			Name="(no name)";
			TimeAxis=null;
			Signals=null;
			dataType=DataType.Float;
			dimensions=new int[0];
		}

		public int NumberOfSignals
		{
			get { return numberOfSignals; }
			set { numberOfSignals=value; }
		}

		public int NumberOfEntries
		{
			get {return numberOfEntries;}
			set {numberOfEntries=value;}
		}

        /// <summary>
        /// The -1 marker makes the getter return NumberOfEntries; for example, the default gives
        /// 1024. Set an explicit value to decouple the two.
        /// </summary>
        public int NumberOfExtraEntries
        {
            get { 
                if (this.numberOfExtraEntries == -1)
                {
                    return NumberOfEntries;
                }
                return this.numberOfExtraEntries; 
            }
            set { this.numberOfExtraEntries = value; }
        }

		public string Name
		{
			get {return name;}
			set {name=value;}
		}

		/// <summary>
		/// Null until SignalGroupFactory.Create assigns it just before the second Initialize of the
		/// group.
		/// </summary>
		public IDataBufferTimeAxis TimeAxis
		{
			get { return timeAxis; }
			set { timeAxis=value; }
		}

		/// <summary>
		/// Null until SignalGroupFactory.Create fills it with one signal per NumberOfSignals.
		/// </summary>
		public ISignalCollection Signals
		{
			get { return signals; }
			set { signals=value; }
		}

		public DataType DataType
		{
			get { return dataType; }
			set { dataType=value; }
		}

		/// <summary>
		/// The getter returns a copy, so callers cannot change the stored array through it; the
		/// setter stores the caller's array without copying, so later changes to that array are
		/// seen here.
		/// </summary>
		public int[] Dimensions
		{
			get 
			{ 
				// A null stored array throws NullReferenceException here.
				return((int[])dimensions.Clone());
			}
			set 
			{ 
				dimensions=value;
			}
		}
	}
    #endregion

    #region interface IBasicFunctionInput
    /// <summary>
    /// Input of a basic function block
    /// </summary>
    [Guid("7A13243E-C314-4e07-AE92-D8B25959A13F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicFunctionInput: IFunctionInput
    {
        /// <summary>
        /// Provide access to event handler instance
        /// </summary>
        void Initialize(IEventHandler eventHandler);

        /// <summary>
        /// Provide access to input data
        /// </summary>
        IDataAccess DataAccess { get;}

        /// <summary>
        /// Provide access to data control utilities
        /// </summary>
        IDataControl DataControl { get;}
    }
    #endregion

    #region interface IBasicFunctionOutput
    [Guid("3324CCD2-9BBA-4987-B5B7-200C19C6734E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicFunctionOutput: IFunctionOutput, ISignalOutput, IUpdateInterval
    {

        /// <summary>
        /// Provide access to event handler instance
        /// </summary>
        void Initialize(IEventHandler eventHandler);

        /// <summary>
        /// Provide access to input data
        /// </summary>
        IDataAccess DataAccess { get;}

        /// <summary>
        /// Provide access to data control utilities
        /// </summary>
        IDataControl DataControl { get;}

        /// <summary>
        /// Connection interface of the data buffer that this output writes to.
        /// </summary>
        IDataConnect DataConnect { get; set; }

    }
    #endregion

    [Guid("371EE76F-C81A-43ab-BF0E-6A73808F8FAB")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEventHandler:IEventHandlerConfigure
	{
		/// <summary>
		/// consumed specified number of entries from specified input
		/// </summary>
		/// <param name="Input">Specified input</param>
		/// <param name="NoOfEntries">Number of consumed entries</param>
		void ConsumedData(IDataAccess Input,int NoOfEntries);

        /// <summary>
        /// A marked version, eg. for MCLs
        /// </summary>
        void ConsumedData(IDataAccess Input, int NoOfEntries, long time);
		
		/// <summary>
		/// produced specified number of entries on specified output
		/// </summary>
		/// <param name="Output">Specified output</param>
		/// <param name="NoOfEntries">Number of produced entries</param>
		void ProducedData(IDataAccess Output,int NoOfEntries);

        /// <summary>
        /// A marked version, eg. for MCLs
        /// </summary>
        void ProducedData(IDataAccess Output, int NoOfEntries, long time);

		/// <summary>
		/// Notification to the event handler that new data is available.
		/// </summary>
		void NewData();
		
		/// <summary>
		/// Notification to the event handler that buffer space has become free.
		/// </summary>
		void SpaceAvailable();
	}

    #region interface IDataConnect
    /// <summary>
    /// Data buffer connection interface
    /// </summary>
    [Guid("08D5B750-7680-49b9-ACF3-73866E9E3329")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataConnect: IDisposable
    {
        /// <summary>
        /// Connect producer to buffer
        /// </summary>
        /// <param name="eventHandler">Producer event handler</param>
        /// <returns>Data control interface</returns>
        IDataControl ConnectProducer(IEventHandler eventHandler);

        /// <summary>
        /// Connect consumer to buffer
        /// </summary>
        /// <param name="eventHandler">Consumer event handler</param>
        /// <returns>Consumer data control interface</returns>
        IDataControl ConnectConsumer(IEventHandler eventHandler);

        /// <summary>
        /// Connect consumer to buffer
        /// </summary>
        /// <param name="eventHandler">Consumer event handler</param>
        /// <param name="skipOldData">If true the consumer does not read old data in the buffer</param>
        /// <returns>Consumer data control interface</returns>
        IDataControl ConnectConsumer(IEventHandler eventHandler, bool skipOldData);

        /// <summary>
        /// Substitute consumer. Used when changing network structure online.
        /// Warning, the data buffer might not be connect to a event handler
        /// </summary>
        /// <param name="clientEventsOld">Old event handler</param>
        /// <param name="clientEventsNew">New event handler</param>
        /// <returns>New data control interface</returns>
        IDataControl SubstituteConsumer(IEventHandler clientEventsOld,IEventHandler clientEventsNew);
        /// <summary>
        /// Disconnect consumer or producer from buffer
        /// </summary>
        /// <param name="dataControl">Data buffer connection control interface</param>
        void Disconnect(IDataControl dataControl);
    }
    #endregion

	#region class DataBufferParams
	/// <summary>
	/// Data buffer creation parameters
	/// </summary>
	[Guid("B8532E89-6304-49af-A0F0-9980093C2DAC")]
	[ProgId("BKPlatform.DataBufferParams")]
	[ClassInterface(ClassInterfaceType.None)]
    [Description("Data buffer creation parameters")]
    public class DataBufferParams
	{
		private int numberOfSignals;
		private int numberOfEntries;
        /// <summary>
        /// While this stays at -1, NumberOfExtraEntries reports NumberOfEntries.
        /// </summary>
        private int numberOfExtraEntries = -1; // magic constant means no extra entries
		private DataType dataType;
		private int[] dimensions;
		private long periodTime;
		private string name;

		/// <summary>
		/// Name is not set here and stays null unless assigned; DataBufferFactory.Create copies it
		/// as is.
		/// </summary>
		public DataBufferParams()
		{
			numberOfSignals=1;
			numberOfEntries=1024;
			dataType=DataType.Float;
			dimensions=new int[0];
			// Integer division: 231211008000/65536 = 3528000, which makes SamplingFrequency report
			// 65536.
			periodTime=BKDateTime.OneSecondAsTimeSpan/65536;
		}
		
		/// <summary>
		/// Derived from PeriodTime with integer division, so values round down. With the default,
		/// 231211008000/3528000 = 65536. A PeriodTime of 0 makes the getter throw
		/// DivideByZeroException.
		/// </summary>
		public int SamplingFrequency
		{
			get 
			{
				return (int)(BKDateTime.OneSecondAsTimeSpan/periodTime);
			}
			set
			{
				// Setting 0 throws DivideByZeroException. Rates that do not divide 231211008000
				// evenly lose the remainder, so reading SamplingFrequency back may not give the
				// value that was set.
				periodTime=BKDateTime.OneSecondAsTimeSpan/value;
			}
		}

		public long PeriodTime
		{
			get {return periodTime;}
			set {periodTime=value;}
		}

		public int NumberOfSignals
		{
			get { return numberOfSignals; }
			set { numberOfSignals=value; }
		}

		public int NumberOfEntries
		{
			get {return numberOfEntries;}
			set {numberOfEntries=value;}
		}

        /// <summary>
        /// A stored value of -1 means "same as NumberOfEntries": with the default 1024 the getter
        /// returns 1024.
        /// </summary>
        public int NumberOfExtraEntries
        {
            get { 
                if (numberOfExtraEntries == -1)
                {
                    return NumberOfEntries;
                }
                return numberOfExtraEntries; 
            }
            set { numberOfExtraEntries = value; }
        }

		public DataType DataType
		{
			get { return dataType; }
			set { dataType=value; }
		}

		/// <summary>
		/// Returned and stored without copying; DataBufferFactory.Create clones it when building
		/// the signal group parameters.
		/// </summary>
		public int[] Dimensions
		{
			get { return dimensions; }
			set { dimensions=value; }
		}

		public string Name
		{
			get {return name;}
			set {name=value;}
		}
	}
	#endregion

    #region interface IFunctionBlock
    /// <summary>
    /// Function block
    /// </summary>
    [Guid("EB78A725-10FC-48dd-BFD5-E85BB08FE2D7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFunctionBlock : IFunctionBlockConfigure
    {
        /// <summary>
        /// Current time of the function block
        /// </summary>
        long Time { get; }

        /// <summary>
        /// Schedule a command to be carried out at a specified time
        /// </summary>
        /// <param name="time">Time at which to carry out the command</param>
        /// <param name="commandString">Command</param>
        /// <param name="argument">Command argument</param>
        void ScheduleCommand(long time, string commandString, object argument);
    }
    #endregion

    #region class TimeWindow
	/// <summary>
	/// Defines a 'time window' of data entries
	/// </summary>
	[Guid("899BB979-0E43-414d-AB01-FACE1E379486")]
	[ProgId("BKPlatform.TimeWindow")]
	[ClassInterface(ClassInterfaceType.None)]
	[Description("Defines a 'time window' of data entries")]
	public class TimeWindow
	{
		private long start;
		private long end;
		private int numberOfEntries;

		/// <summary>
		/// Initializes a new instance of the TimeWindow class.
		/// </summary>
		/// <param name="start">Start of window</param>
		/// <param name="end">End of window</param>
		/// <param name="numberOfEntries">Number of data entries</param>
		public TimeWindow(long start,long end,int numberOfEntries)
		{
			// No check is made that start is before end or that numberOfEntries matches the span.
			this.start=start;
			this.end=end;
			this.numberOfEntries=numberOfEntries;
		}

		public long Start
		{
			get { return start; }
			set { start=value; }
		}

		public long End
		{
			get { return end; }
			set { end=value; }
		}

		public int NumberOfEntries
		{
			get { return numberOfEntries; }
			set { numberOfEntries=value; }
		}
	}
    #endregion

    #region enum ConditionFlags
	/// <summary>
	/// Set of conditions active
	/// </summary>
	[Guid("CF122177-BD99-4a6c-88F8-64E325A39F4C")]
    [Description("Set of conditions active")]
    [Flags]
	public enum ConditionFlags
	{
        /// <summary>
        /// None
        /// </summary>
        None=0,

        /// <summary>
        /// Use entries counted relative to entry 0 as condition
        /// </summary>
        Entries=1,

		/// <summary>
		/// Time counted relative to stream of simulated samples, that is no skips 
		/// if no samples.
		/// </summary>
		Time=2,

		/// <summary>
		/// Time threshold is triggered by assigning a simulated time to the data in
		/// the stream. Skips make time jump.
		/// </summary>
		FixedTime=4,

        /// <summary>
        /// Enables a condition based on data descriptors.
        /// </summary>
        Descriptor = 8
	}
    #endregion

    #region interface ICondition
    /// <summary>
    /// Condition tested by the scheduler
    /// </summary>
    [Guid("0DF905FA-C1F8-4793-ACB0-BDC1652067B6")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICondition
    {
        /// <summary>
        /// Test the condition
        /// </summary>
        /// <returns>True if the condition is fulfilled</returns>
        bool TestCondition();
    }
    #endregion

    #region interface IDataControl
	/// <summary>
	/// Contains access and control methods for the conditions used by the scheduler
	/// </summary>
	[Guid("E622E923-4237-4e9c-BC5A-35C35D6CECB2")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataControl: ICondition
	{
		/// <summary>
		/// Invoked by the FunctionBlock when All data in entry with specified number has been read or written.
		/// The connectees call NewResult(number) just after they are read, and may also do 
        /// NewResult(number, long), to mark e.g. transitions.
		/// Calling NewResult(number) sets time for entries when they can be consumed or reused. 
		/// </summary>
		/// <param name="number">Entry number</param>
		void NewResult(int number);

        /// <summary>
        /// Adds a time mark to entry
        /// </summary>
        /// <param name="number">Entry number</param>
        /// <param name="time">time</param>
        void NewResult(int number, long time);
		
		/// <summary>
		/// specified number has been processed by conneectee
		/// </summary>
		/// <param name="number">Entry number</param>
		void ReleaseData(int number);

        /// <summary>
        /// specified number has been processed by connectee
        /// </summary>
        /// <param name="number">Entry number</param>
        /// <param name="time">Time that connectee consumed</param>
        void ReleaseData(int number, long time);
			
		/// <summary>
		/// Number of entries in all signals in group
		/// </summary>
		int NumberOfEntries{get;}

		/// <summary>
		/// Number of entries that conditions may request consumption of
		/// </summary>
		int WindowLength { get; }

		/// <summary>
		/// Enabled conditions
		/// </summary>
		ConditionFlags ConditionFlags { get; set; }

		/// <summary>
		/// Threshold for accessing samples
		/// </summary>
		int EntriesThreshold { get; set; }
		
		/// <summary>
		/// Threshold for accessing samples
		/// </summary>
		long TimeThreshold { get; set; }

		/// <summary>
		/// Data access threshold for downstream client.
		/// </summary>
		IDataAccess IDataAccess { get; }
		
		/// <summary>
		/// port name.
		/// </summary>
		string Name { get; }
	}
    #endregion

    #region interface IDataAccess
	/// <summary>
	/// Contains access methods to access data.
	/// </summary>
	[Guid("E796AD4D-3812-48a3-B85C-F2F66003F007")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataAccess
	{
		/// <summary>
		/// Set entries threshold value
		/// </summary>
		int EntriesThreshold
		{
			// Threshold of entries for accessing samples.
			get;
			set;
		}
		
		/// <summary>
		/// Set time threshold value
		/// </summary>
		long TimeThreshold
		{
			// Threshold of time for accessing samples.
			get;
			set;
		}
		
		/// <summary>
		/// Size of data window.
		/// </summary>
		int WindowLength
		{
			// Number of entries in the accessible data window.
			get;
		}

        /// <summary>
        /// Similar to GetTime(0)
        /// </summary>
        long ActualTime { get; }

        /// <summary>
        /// get the window size and time stamp at index 0.
        /// </summary>
        /// <param name="length">Window size</param>
        /// <param name="time">Actual time</param>
        void GetActualWindow(out int length, out long time);

		/// <summary>
		/// Provide possibility to get dimensions for testing purposes.
		/// </summary>
        int[] Dimensions { get;}
	
		/// <summary>
		/// Provide possibility to get sample period for testing purposes.
		/// </summary>
		long PeriodTime { get; }
	
		/// <summary>
		/// Provide possibility to get number of signals for testing purposes.
		/// </summary>
		int NumberOfSignals { get;}
	
		/// <summary>
		/// Port name
		/// </summary>
		string Name { get;}

		/// <summary>
		/// Value type
		/// </summary>
		DataType DataType { get;}
	
		/// <summary>
		/// Get pointer to specified signal and number of entries and specified time.
		/// </summary>
		/// <param name="signalNumber">Specified signal number</param>
		/// <param name="number">Entry number relative to time</param>
		/// <param name="time">Specified time</param>
		/// <returns>Value pointer</returns>
		IntPtr GetValuePointer(int signalNumber,int number,long time);
		
		/// <summary>
		/// Get pointer to specified signal and number of entries and specified connection number.
		/// </summary>
		/// <param name="signalNumber">Specified signal number</param>
		/// <param name="number">Entry number relative to connectee index</param>
		/// <param name="connecteeIndex">Specified connection number</param>
		/// <returns>Value pointer</returns>
		IntPtr GetValuePointer(int signalNumber,int number,int connecteeIndex);
		
		/// <summary>
		/// Get pointer to specified signal and number of entries and non-updated connection number.
		/// </summary>
		/// <param name="signalNumber">Specified signal number</param>
		/// <param name="number">Entry number</param>
		/// <returns>Value pointer</returns>
		IntPtr GetValuePointer(int signalNumber,int number);
		
		/// <summary>
		/// Get pointers to all signals and number of entries and specified time.
		/// </summary>
		/// <param name="number">Entry number</param>
		/// <param name="time">Specified time</param>
		/// <returns>Value pointers</returns>
		IntPtr[] GetValuePointers(int number,long time);
		
		/// <summary>
		/// Get pointers to all signals and number of entries and specified connection number.
		/// </summary>
		/// <param name="number">Entry number</param>
		/// <param name="connecteeIndex">Specified connection number</param>
		/// <returns>Value pointers</returns>
		IntPtr[] GetValuePointers(int number,int connecteeIndex);
		
		/// <summary>
		/// Get pointers to all signals and number of entries and non-updated connection number.
		/// </summary>
		/// <param name="number">Entry number</param>
		/// <returns>Value pointers</returns>
		IntPtr[] GetValuePointers(int number);

        /// <summary>
        /// GTDR
        /// </summary>
        long GetTime(int connecteeIndex);
        
        /// <summary>
        /// STDR
        /// </summary>
        void SetTime(int connecteeIndex, long timeValue);

        /// <summary>
        /// Get or set time (GTDR/STDR)
        /// </summary>
        long Time { get; set; }

        /// <summary>
        /// Get the index corresponding to a specified time
        /// </summary>
        /// <param name="time">Time</param>
        /// <returns>Nearest index</returns>
        int GetIndex(long time);

        /// <summary>
        /// Get the first index following a specified index that has a fixed time
        /// </summary>
        /// <param name="connecteeIndex">The connectee asking for the index</param>
        /// <returns>Next index</returns>
        int GetNextFixedTimeIndex(int connecteeIndex);

        /// <summary>
        /// Associate the initial index with a data descriptor.
        /// </summary>
        /// <param name="descriptor">Data descriptor</param>
        void SetInitialDataDescriptor(IDataDescriptor descriptor);
        /// <summary>
        /// Associate specified connectee's current index with a data descriptor.
        /// </summary>
        /// <param name="connecteeIndex">Specified connectee</param>
        /// <param name="descriptor">Data descriptor</param>
        void SetDataDescriptor(int connecteeIndex, IDataDescriptor descriptor);

        /// <summary>
        /// Any data descriptors associated with this port by any connectee?
        /// </summary>
        bool AnyDataDescriptors { get; }

        /// <summary>
        /// Return all changed data descriptors encountered since last call. Used by event
        /// handlers to invoke their handlers.
        /// </summary>
        /// <param name="connecteeIndex">Specified connectee</param>
        IDataDescriptor[] GetChangedDataDescriptors(int connecteeIndex);

        /// <summary>
        /// Get a data descriptor by type and category
        /// </summary>
        IDataDescriptor GetDataDescriptor(int connecteeIndex, long descriptorType, DataDescriptorCategory descriptorCategory, int descriptorIndex);

        /// <summary>
        /// Get the first index after currentIndex at which a descriptor is associated
        /// </summary>
        int GetNextDataDescriptorIndex(int connecteeIndex);

        /// <summary>
        /// Get the first index at which a descriptor of given type/category is associated after
        /// </summary>
        /// <param name="connecteeIndex">The connectee whos state we interrogate</param>
        /// <param name="type">The type of Descriptor let's denote it T</param>
        /// <param name="category">The category of Descriptors let's denote it C</param>
        /// <param name="dataDescriptorIndex">the last index we allready have identified as T,C</param>
        /// <param name="foundDescriptor">the next descriptor of type T and category C out of all</param>
        /// <returns>the index of the next index after last with T,C, if -1 found descriptor will be NULL</returns>
        int GetNextDataDescriptorIndex(int connecteeIndex, long type, DataDescriptorCategory category, int dataDescriptorIndex, out IDataDescriptor foundDescriptor);

        /// <summary>
        /// Specify delegate that will be called when a data descriptor is encountered in data buffer traversal
        /// </summary>
        /// <param name="type">Descriptor type</param>
        /// <param name="handler">Descriptor handler delegate</param>
        void SetDescriptorChangedHandler(long type, DescriptorChangedHandler handler);
        /// <summary>
        /// Retrieve descriptors from buffer
        /// </summary>
        /// <param name="connecteeIndex">Specified connection number</param>
        /// <param name="count">Minimum number of indices to test (all data descriptors within this count will be parsed)</param>
        void ParseDescriptors(int connecteeIndex, int count);
	}
    #endregion

	#region interface IBasicFunctionBlockConfigure
	/// <summary>
	/// Configuration of a basic function block
	/// </summary>
	[Guid("D8CEA627-013E-43b5-9F40-456ACCD4B0AA")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicFunctionBlockConfigure : IFunctionBlockConfigure
	{
		/// <summary>
		/// Get input by index
		/// </summary>
		IBasicFunctionInput GetInput(int index);

		/// <summary>
		/// Get output by index
		/// </summary>
		IBasicFunctionOutput GetOutput(int index);

		/// <summary>
		/// Event handler of the function block
		/// </summary>
		IEventHandler EventHandler { get; set; }

		/// <summary>
		/// Computer of the function block
		/// </summary>
		IComputer Computer { get; set; }
	}
    #endregion

	#region interface IComplexFunctionBlockConfigure
	/// <summary>
	/// Configuration of a function block composed of other function blocks
	/// </summary>
	[Guid("F3A54DBA-12A3-4f3f-8F8D-BBA7F0F22CA0")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComplexFunctionBlockConfigure : IFunctionBlockConfigure
	{
		/// <summary>
		/// Get input by index
		/// </summary>
		IComplexFunctionInput GetInput(int index);

		/// <summary>
		/// Get output by index
		/// </summary>
		IComplexFunctionOutput GetOutput(int index);

		/// <summary>
		/// Get contained function block by index
		/// </summary>
		IFunctionBlock GetFunctionBlock(int index);

		/// <summary>
		/// Number of contained function blocks
		/// </summary>
		int FunctionBlockCount { get; }
	}
    #endregion

	#region interface IExecute
	/// <summary>
	/// Execute function
	/// </summary>
	[Guid("67106392-A9F4-4d3f-BC09-79B9C6F1335C")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IExecute
	{
		/// <summary>
		/// Execute function
		/// </summary>
		/// <returns>True if execution was complete</returns>
		bool Execute();
	}
    #endregion

    #region interface IComputer
    /// <summary>
    /// Computation part of a basic function block.
    /// </summary>
    [Guid("50C8C908-13DB-43d0-8B60-B6ECE637F0AB")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComputer : IComputerConfigure
    {
        /// <summary>
        /// provide possibility to cause computada method to be invoked
        /// (Needed for TS and other function blocks that don't need to evaluate things at 
        /// event handler conditions or method calls.)
        /// </summary>
        void Compute();
    }
    #endregion

    #region interface IComputerConfigure
    /// <summary>
    /// Configuration part of a computer: its initialization and the function block it serves.
    /// </summary>
    [Guid("84C0DDE9-1DDD-42a5-8096-30BF33FC8917")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComputerConfigure
    {
        /// <summary>
        /// Initializes the computer.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Function block that this computer serves.
        /// </summary>
        IBasicFunctionBlock FunctionBlock { get; set; }
    }
    #endregion

    #region DataDescriptorChanged
    /// <summary>
    /// Handler invoked by data buffers when data descriptors change
    /// </summary>
    /// <param name="connecteeIndex">Connectee encountering the descriptor</param>
    /// <param name="descriptor">Data descriptor</param>
    [Guid("BD1EC8DB-99A9-4802-8EEC-DC3C854A57BA")]
    [Description("Signature for events raised by data buffers when data descriptors change")]
    public delegate void DescriptorChangedHandler(int connecteeIndex, IDataDescriptor descriptor);
    #endregion
    #region interface IEventHandlerConfigure
    /// <summary>
    /// Configuration of an event handler
    /// </summary>
    [Guid("30A4DC60-5674-42d1-8715-2FE5D6430530")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEventHandlerConfigure
    {
        /// <summary>
        /// Initialize the event handler
        /// </summary>
        void Initialize();

        /// <summary>
        /// Function block served by the event handler
        /// </summary>
        IBasicFunctionBlock FunctionBlock { get; set; }

        /// <summary>
        /// Conditions tested by the scheduler
        /// </summary>
        ICondition[] Conditions { get; set; }

        /// <summary>
        /// Event handler name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Scheduler of the event handler
        /// </summary>
        IScheduler Scheduler { get; set; }
    }
    #endregion
    #region interface IDataInitialize
    /// <summary>
    /// Lets the data buffer factory hand the signal group to a newly created buffer before it is
    /// used through IDataConnect.
    /// </summary>
    [Guid("CC29CEC2-906D-4a30-85B5-9656AD3DDAC7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataInitialize
    {
        /// <summary>
        /// Called once by DataBufferFactory.Create with a fully built signal group, after the time
        /// axis and signals are attached.
        /// </summary>
        void Initialize(IDataBufferSignalGroup signalGroup);
    }
    #endregion

    #region interface IDataBufferDebug
    /// <summary>
    /// Textual description of data buffer connections for debugging
    /// </summary>
    [Guid("24C7A761-61A4-4f8d-8364-C05163CD3FA7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataBufferDebug
    {
        /// <summary>
        /// Describe the producer
        /// </summary>
        string ProducerAsString();

        /// <summary>
        /// Describe the consumers
        /// </summary>
        string ConsumersAsString();
    }
    #endregion

    #region interface IDataBufferSignal
    /// <summary>
    /// Signal held in a data buffer
    /// </summary>
    [Guid("EF8C5D66-3D41-4409-98AC-7C1F8D601069")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataBufferSignal : ISignal, IDisposable
    {
        /// <summary>
        /// Get pointer for reading entries
        /// </summary>
        /// <param name="index">Entry index</param>
        /// <param name="number">Number of entries</param>
        IntPtr GetReadPointer(int index, int number);

        /// <summary>
        /// Get pointer for writing entries
        /// </summary>
        /// <param name="index">Entry index</param>
        /// <param name="number">Number of entries</param>
        IntPtr GetWritePointer(int index, int number);

        /// <summary>
        /// Report entries read
        /// </summary>
        void HasRead(int index, int n);

        /// <summary>
        /// Report entries written
        /// </summary>
        void HasWritten(int index, int n);

        /// <summary>
        /// Initialize the signal
        /// </summary>
        /// <param name="signalParams">Signal initialization parameters</param>
        void Initialize(DataBufferSignalParams signalParams);
    }
    #endregion

    #region interface IDataBufferStatus
    /// <summary>
    /// Status of a data buffer
    /// </summary>
    [Guid("1DAB2534-9B06-476d-845F-74C011B57909")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataBufferStatus
    {
        /// <summary>
        /// Number of entries in the buffer
        /// </summary>
        int NumberOfEntries { get; }
    }
    #endregion

	#region interface IFunctionBlockCollection
	/// <summary>
	/// Collection of function blocks
	/// </summary>
	[Guid("2084D88F-9886-48cc-865E-80AE12974081")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFunctionBlockCollection:ICollection, System.ComponentModel.ICollectionChange, System.ComponentModel.ICollectionChanging
	{
		/// <summary>
		/// Access function block collection elements with array accesses
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Function block at specified index</returns>
		IFunctionBlock this[int index] {get;}

		/// <summary>
		/// Access function block collection elements by name with array accesses
		/// </summary>
		/// <param name="name">Function block name</param>
		/// <returns>Function block with specified name</returns>
		IFunctionBlock this[string name] {get;}
		
		/// <summary>
		/// Add function block
		/// </summary>
		/// <param name="functionBlock">Function block to add</param>
		/// <returns>Index of added function block</returns>
		int Add(IFunctionBlock functionBlock);
	
		/// <summary>
		/// Remove all function blocks in collection
		/// </summary>
		void Clear();
	
		/// <summary>
		/// Returns true if collection contains specified function block
		/// </summary>
		/// <param name="functionBlock">Specified function block</param>
		/// <returns>
		/// true if collection contains specified function block
		/// </returns>
		bool Contains(IFunctionBlock functionBlock);
	
		/// <summary>
		/// Returns the function blocks in the collection that match the given type.
		/// </summary>
		IFunctionBlockCollection Find(Type type);
	
		/// <summary>
		/// Find index of function block
		/// </summary>
		/// <param name="functionBlock">Function block to seek for</param>
		/// <returns>Index of specified function block</returns>
		int IndexOf(IFunctionBlock functionBlock);
	
		/// <summary>
		/// Remove specified function block from collection
		/// </summary>
		/// <param name="functionBlock">Specified function block</param>
		void Remove(IFunctionBlock functionBlock);
	}
    #endregion

}
