/*
 * Buffers values for one parameter of a parameter collection and later moves them into that
 * parameter, into its time history, or into an open recording. When measurements are supported,
 * the main constructor resolves the parameter, which may be a member of a parameter array, and
 * links itself and an optional result parameter through the parameter's UserObject. It then
 * allocates a fixed array of typed records, whose record class follows the parameter's data type
 * and vector length. The Set methods fill records through CheckDataRecordIndex, which holds
 * dataRecordIndex at -1 while empty and advances it only for time-stamped values. UpdateParameter,
 * or UpdateFastParameters in fast mode, applies records 0 through dataRecordIndex and resets the
 * index to -1, while Write sends the record at saveIndex to the recording given through
 * SetOpenRecording and SetSignal.
 */
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using System;
using System.Linq;
using System.Diagnostics;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Holds everything for one output: the resolved parameter, the record buffer and its write
    /// cursor, the index of the last record written, and flags computed once from the constructor
    /// arguments.
    /// </summary>
    public class MeasurementOutput
    {     
        /// <summary>
        /// Stored from the constructor and exposed through Channel; no logic in this class reads
        /// it.
        /// </summary>
        private TChannels channel;

        /// <summary>
        /// Recording that Write sends values to; it is null until SetOpenRecording is called, so
        /// Write needs that call first.
        /// </summary>
        private IStorageOpenRecording openRecording;
        /// <summary>
        /// Signal handle passed along with every value in Write; set through SetSignal or the
        /// SaveSignal property.
        /// </summary>
        private IStorageSignal saveSignal;
        /// <summary>
        /// Starts as the parameter's DataFormatDataType and can be replaced through SaveDataType;
        /// this class only stores it.
        /// </summary>
        private DataType saveDataType;

        /// <summary>
        /// Collection that the constructors look up the parameter and the optional result parameter
        /// in.
        /// </summary>
        private IParameterCollection parameters;
        /// <summary>
        /// The parameter that receives flushed values. When a group index is given, it is the
        /// member of the parameter array at that index, not the array itself.
        /// </summary>
        private IParameter parameter;
        //For parameters with History
        private IParameterTimeHistory parameterTimeHistory;             
        /// <summary>
        /// count is the vector length per record, 0 for a scalar. It selects scalar or vector
        /// record classes at construction, and the scalar or vector path in UpdateParameter and
        /// Write.
        /// </summary>
        private int signalGroup, signal, count;

        //Record buffer
        private int dataRecordIndex;
        /// <summary>
        /// Fixed-size buffer of bufferSize records, all of one subclass chosen from the parameter's
        /// data type and count. Records are reused across flushes and never reset to their initial
        /// values.
        /// </summary>
        private DataRecordBase[] dataRecords;

        /// <summary>
        /// Set once from count &gt; 0; VectorCount refuses to resize when this is false.
        /// </summary>
        private bool isVector;
        /// <summary>
        /// This flag and the three below only mirror analysisType for the Is properties.
        /// </summary>
        private bool isCpb;
        private bool isStatisticsCpb;
        private bool isReverberation;
        private bool isBuildingAcoustics;
        //For records
        private int bufferSize;     //Buffer Size
        /// <summary>
        /// Index of the record the most recent setter wrote, and the one Write reads.
        /// UpdateParameter does not reset it, so Write still finds the last value after a flush.
        /// </summary>
        private int saveIndex;
        //For save recordings
        private bool save;
        /// <summary>
        /// Chooses UpdateFastParameters over the per-record loop in UpdateParameter; only the
        /// constructor taking a DataType can leave it true.
        /// </summary>
        private bool fastUpdate;
        /// <summary>
        /// Reusable batch handed to the time history's Insert in fast mode. It has one entry per
        /// buffer record, so a batch never holds more entries than the buffer.
        /// </summary>
        private ITimeHistoryRecord[] fastHistoryRecord;
        /// <summary>
        /// Selects the concrete ITimeHistoryRecord class and the value property used in fast mode.
        /// </summary>
        private DataType dataType;

        /// <summary>
        /// Stored from the constructor and only exposed through DetectorType.
        /// </summary>
        private DetectorType detectorType;
        private AnalysisType analysisType;

        /// <summary>
        /// Group passed to AddBasicEnvUserObjectInfo; its low 24 bits also form the result
        /// parameter's group.
        /// </summary>
        private EParameterGroup group;
        /// <summary>
        /// When not None, the constructor casts the named parameter to IParameterArray and uses
        /// this value as the member index.
        /// </summary>
        private OutputParameterGroupIndex groupIndex;

        /// <summary>
        /// Record count used by the constructors without an explicit size; the fast-update
        /// constructor uses ten times this, which is 200 while the field stays 20. Because the
        /// field is static and writable, a change affects only objects created afterwards.
        /// </summary>
        public static int DefaultBufferSize = 20;
        /// <summary>
        /// Set from outside and combined with ParameterInUse in InUse.
        /// </summary>
        private bool resultParameterInUse;

        //Input is parameter collection so that we can find the parameter objects which hold the parameter values.
        public MeasurementOutput(IParameterCollection parameters, string name, string resultParameterName, OutputParameterGroupIndex groupIndex,
                                    int signalGroup, int signal, int count, AnalysisType analysisType, DetectorType detectorType, EParameterType type,
                                    EParameterGroup group, EDisplayType displayType, DataType dataType, bool fastUpdate, bool measurementsSupported, TChannels channel) 
                                    : this(parameters, name, resultParameterName, groupIndex,
                                            signalGroup, signal, count, analysisType, detectorType, type,
                                            group, displayType, null, null, null, dataType, fastUpdate, measurementsSupported, channel)
        {
        }
        /// <summary>
        /// Fast-update constructor. The chained call runs first with a buffer ten times
        /// DefaultBufferSize and ends by setting fastUpdate to false. This body runs after it and
        /// stores the caller's fastUpdate and dataType, so the value passed in is the one that
        /// stays.
        /// </summary>
        public MeasurementOutput(IParameterCollection parameters, string name, string resultParameterName, OutputParameterGroupIndex groupIndex,
                                    int signalGroup, int signal, int count, AnalysisType analysisType, DetectorType detectorType, EParameterType type,
                                    EParameterGroup group, EDisplayType displayType, 
                                    string CursorParameter, string BroadBandParameterAC, string BroadBandParameterCZ, 
                                    DataType dataType, bool fastUpdate, bool measurementsSupported, TChannels channel)
            : this(parameters, name, resultParameterName, groupIndex,
                signalGroup, signal, count, analysisType, detectorType, type,
                group, displayType, CursorParameter, BroadBandParameterAC, BroadBandParameterCZ, 10 * DefaultBufferSize, measurementsSupported, channel)
        {
            this.fastUpdate = fastUpdate;
            this.dataType = dataType;
            this.parameters = parameters;
            this.channel = channel;

            // In fast mode, one ITimeHistoryRecord per buffer slot is created here, of the class
            // matching dataType; UpdateFastParameters only refills these objects.
            if (fastUpdate)
            {
                fastHistoryRecord = new ITimeHistoryRecord[bufferSize];
                switch (dataType)
                {
                    case DataType.DateTimeZone:
                        for (int i = 0; i < bufferSize; i++)
                        {
                            fastHistoryRecord[i] = new TimeHistoryRecordDateTimeZoneUser();
                        }
                        break;
                    case DataType.Boolean:
                        for (int i = 0; i < bufferSize; i++)
                        {
                            fastHistoryRecord[i] = new TimeHistoryRecordBooleanUser();
                        }
                        break;
                    case DataType.TimeSpan:
                        for (int i = 0; i < bufferSize; i++)
                        {
                            fastHistoryRecord[i] = new TimeHistoryRecordTimeSpanUser();
                        }
                        break;
                    case DataType.Short:
                        for (int i = 0; i < bufferSize; i++)
                        {
                            fastHistoryRecord[i] = new TimeHistoryRecordInt16User();
                        }
                        break;
                    // Fast mode supports DateTimeZone, Boolean, TimeSpan and Short; any other
                    // DataType makes construction fail.
                    default:
                        throw new NotImplementedException("Fast Logging Data Type " + dataType.ToString());
                }
            }
        }
        /// <summary>
        /// Convenience overload with no cursor or broadband names and the default buffer size.
        /// </summary>
        public MeasurementOutput(IParameterCollection parameters, string name, string resultParameterName, OutputParameterGroupIndex groupIndex,
                                    int signalGroup, int signal, int count, AnalysisType analysisType, DetectorType detectorType, EParameterType type,
                                    EParameterGroup group, EDisplayType displayType, bool measurementsSupported, TChannels channel)
            : this(parameters, name, resultParameterName, groupIndex,
                signalGroup, signal, count, analysisType, detectorType, type,
                group, displayType, null, null, null, measurementsSupported, channel)
        {
        }
        /// <summary>
        /// Passes only the cursor parameter name; both broadband names become null.
        /// </summary>
        public MeasurementOutput(IParameterCollection parameters, string name, string resultParameterName, OutputParameterGroupIndex groupIndex,
                                    int signalGroup, int signal, int count, AnalysisType analysisType, DetectorType detectorType, EParameterType type,
                                    EParameterGroup group, EDisplayType displayType, string CursorParameter, bool measurementsSupported, TChannels channel)
            : this(parameters, name, resultParameterName, groupIndex,
                signalGroup, signal, count, analysisType, detectorType, type,
                group, displayType, CursorParameter, null, null, measurementsSupported, channel)
        {
        }
        /// <summary>
        /// Uses DefaultBufferSize records. Every constructor except the fast-update one reaches the
        /// main constructor through this overload or directly.
        /// </summary>
        public MeasurementOutput(IParameterCollection parameters, string name, string resultParameterName, OutputParameterGroupIndex groupIndex,
                                    int signalGroup, int signal, int count, AnalysisType analysisType, DetectorType detectorType, EParameterType type,
                                    EParameterGroup group, EDisplayType displayType,
            string CursorParameter, string BroadBandParameterAC, string BroadBandParameterCZ, bool measurementsSupported, TChannels channel)
            : this(parameters, name, resultParameterName, groupIndex,
                signalGroup, signal, count, analysisType, detectorType, type,
                group, displayType, CursorParameter, BroadBandParameterAC, BroadBandParameterCZ, DefaultBufferSize, measurementsSupported, channel)
        {

        }
        /// <summary>
        /// Main constructor: resolves and links the parameter, then allocates and pre-fills the
        /// record buffer. bufferSize must be at least 1, or the setters have no record to write.
        /// </summary>
        public MeasurementOutput(IParameterCollection parameters, string name, string resultParameterName, OutputParameterGroupIndex groupIndex,
                                    int signalGroup, int signal, int count, AnalysisType analysisType, DetectorType detectorType, EParameterType type,
                                    EParameterGroup group, EDisplayType displayType, string CursorParameter, string BroadBandParameterAC, string BroadBandParameterCZ,
                                    int bufferSize, bool measurementsSupported, TChannels channel)
        {
            //Find data point
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "A non-null parameter collection must be specified");
            }

            this.groupIndex = groupIndex;
            this.bufferSize = bufferSize;
            this.parameters = parameters;
            this.channel = channel;

            IParameterArray groupParameter = null;
            // With a group index, the named parameter must be an IParameterArray, because its
            // member at that index replaces it.
            parameter = parameters[name];
            if (groupIndex != OutputParameterGroupIndex.None)
            {
                groupParameter = parameter as IParameterArray;
                parameter = groupParameter[(int)groupIndex];
            }

            // Thrown when neither the name nor the group member yields a parameter.
            if (parameter == null)
            {
                throw new System.ArgumentOutOfRangeException(String.Format("Parameter: {0} not found in collection when creating MeasurementOutput", name));              
            }

            parameterTimeHistory = parameter as IParameterTimeHistory;

            IParameter resultParameter = null;
            if (resultParameterName != null)
            {
                resultParameter = parameters[resultParameterName]; 
            }

            // The parameter's UserObject must be a UserObject, or the cast throws. Storing this
            // output there lets code that holds only the parameter reach it.
            UserObject userObject = (UserObject)parameter.UserObject;
            userObject.CursorParameter = CursorParameter;
            userObject.BroadBandParameterAC = BroadBandParameterAC;
            userObject.BroadBandParameterCZ = BroadBandParameterCZ;
            userObject.ResultParameter = resultParameter;
            userObject.MeasurementOutput = this;

            if (groupParameter != null)
            {
                userObject.GroupParameter = groupParameter;
            }

            // A result parameter is registered with the same type and display type, in the group
            // with its top 8 bits cleared and ResultMask set; for example, a group of 0x12000345
            // becomes 0x00000345 combined with ResultMask.
            if (resultParameter != null)
            {
                EParameterGroup resultGroup = (group & (EParameterGroup)0x00ffffff) | EParameterGroup.ResultMask;
                BasicEnvModel.AddBasicEnvUserObjectInfo(resultParameter, type, resultGroup, displayType);

                // For a grouped parameter, the result link is also set on the array and on every
                // non-null member, not only on the selected one.
                if (groupParameter != null)
                {
                    ((UserObject)groupParameter.UserObject).ResultParameter = resultParameter;
                    int numGroups = ((IParameter[])groupParameter.Value).Length;
                    for (int i = 0; i < numGroups; ++ i)
                    {
                        IParameter parameterGroupMember = groupParameter[i];
                        if (parameterGroupMember != null)
                        {
                            ((UserObject)parameterGroupMember.UserObject).ResultParameter = resultParameter;
                        }
                    }
                }
            }

            // Vectors are recognised by count alone; a count of 0 or less gives a scalar.
            this.isVector = (count > 0);
            this.isCpb = (analysisType == AnalysisType.CPB);
            this.isStatisticsCpb = (analysisType == AnalysisType.StatisticsCpb);
            this.isReverberation = (analysisType == AnalysisType.Reverberation);
            this.isBuildingAcoustics = (analysisType == AnalysisType.BuildingAcoustics);
            this.saveDataType = parameter.DataFormatDataType;
            // Template for the record DateTimeZone values. Each record gets its own new instance
            // built from it, because the setters overwrite the fields of rec.dateTimeZoneValue in
            // place, and a shared instance would change every record at once.
            DateTimeZone dummyDateTimeZone = new DateTimeZone();

            // Without measurement support, no buffer is built and the index fields keep their
            // defaults; only the registration after this block runs.
            if (measurementsSupported == false)
            {
                ;   //Display Parameters for Measurements not currently supported by measurement view
            }
            else
            {
                //Create Buffer of correct type
                switch (parameter.DataType)
                {
                    // Each type is pre-filled with the value UpdateParameter treats as undefined:
                    // short.MinValue and int.MinValue for integers, NaN for Double, null for
                    // String.
                    case ParameterDataType.Int16:
                        if (count > 0)
                        {
                            // Vector records get an array of exactly count elements each. The
                            // vector setters write into it by position, so their size argument
                            // must not exceed count.
                            dataRecords = new DataRecordShortVector[bufferSize];
                            for (int i = 0; i < bufferSize; i++)
                            {
                                dataRecords[i] = new MeasurementOutput.DataRecordShortVector();
                                ((DataRecordShortVector)dataRecords[i]).shortVectorValue = new short[count];
                                for (int j = 0; j < count; j++)
                                {
                                    ((DataRecordShortVector)dataRecords[i]).shortVectorValue[j] = short.MinValue;
                                }
                                ((DataRecordShortVector)dataRecords[i]).timeHistoryDateTimeZone = null;
                                ((DataRecordShortVector)dataRecords[i]).dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                            }
                        }
                        else
                        {
                            dataRecords = new DataRecordShort[bufferSize];
                            for (int i = 0; i < bufferSize; i++)
                            {
                                dataRecords[i] = new MeasurementOutput.DataRecordShort();
                                ((DataRecordShort)dataRecords[i]).shortScalarValue = short.MinValue;
                                ((DataRecordShort)dataRecords[i]).timeHistoryDateTimeZone = null;
                                ((DataRecordShort)dataRecords[i]).dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                            }
                        }
                        break;                  
                    case ParameterDataType.Int32:
                        if (count > 0)
                        {
                            dataRecords = new DataRecordIntVector[bufferSize];
                            for (int i = 0; i < bufferSize; i++)
                            {
                                dataRecords[i] = new MeasurementOutput.DataRecordIntVector();
                                ((DataRecordIntVector)dataRecords[i]).intVectorValue = new int[count];
                                for (int j = 0; j < count; j++)
                                {
                                    ((DataRecordIntVector)dataRecords[i]).intVectorValue[j] = int.MinValue;
                                }
                                ((DataRecordIntVector)dataRecords[i]).timeHistoryDateTimeZone = null;
                                ((DataRecordIntVector)dataRecords[i]).dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                            }
                        }
                        else
                        {
                            dataRecords = new DataRecordInt[bufferSize];
                            for (int i = 0; i < bufferSize; i++)
                            {
                                dataRecords[i] = new MeasurementOutput.DataRecordInt();
                                ((DataRecordInt)dataRecords[i]).timeHistoryDateTimeZone = null;
                                ((DataRecordInt)dataRecords[i]).dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                                ((DataRecordInt)dataRecords[i]).intScalarValue = int.MinValue;
                            }
                        }
                        break;
                    case ParameterDataType.Double:
                        dataRecords = new DataRecordDouble[bufferSize];
                        for (int i = 0; i < bufferSize; i++)
                        {
                            dataRecords[i] = new MeasurementOutput.DataRecordDouble();
                            ((DataRecordDouble)dataRecords[i]).timeHistoryDateTimeZone = null;
                            ((DataRecordDouble)dataRecords[i]).dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                            ((DataRecordDouble)dataRecords[i]).doubleScalarValue = Double.NaN;
                        }
                        break;          
                    case ParameterDataType.DateTimeZone:
                        // DateTimeZone values need no extra field, so the base record class is
                        // used.
                        dataRecords = new DataRecordBase[bufferSize];
                        for (int i = 0; i < bufferSize; i++)
                        {
                            dataRecords[i] = new MeasurementOutput.DataRecordBase();
                            dataRecords[i].timeHistoryDateTimeZone = null;
                            dataRecords[i].dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                        }
                        break;
                    case ParameterDataType.String:
                        dataRecords = new DataRecordString[bufferSize];
                        for (int i = 0; i < bufferSize; i++)
                        {
                            dataRecords[i] = new MeasurementOutput.DataRecordString();
                            dataRecords[i].timeHistoryDateTimeZone = null;
                            dataRecords[i].dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                            ((DataRecordString)dataRecords[i]).stringScalarValue = null ;
                        }
                        break;
                    case ParameterDataType.TimeSpan:
                        // TimeSpan starts at zero and has no undefined marker.
                        dataRecords = new DataRecordTimeSpan[bufferSize];
                        for (int i = 0; i < bufferSize; i++)
                        {
                            dataRecords[i] = new MeasurementOutput.DataRecordTimeSpan();                           
                            dataRecords[i].timeHistoryDateTimeZone = null;
                            dataRecords[i].dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                            ((DataRecordTimeSpan)dataRecords[i]).timeSpanValue = new TimeSpan();                          
                        }
                        break;
                    // Boolean values are kept as shorts; UpdateParameter and UpdateFastParameters
                    // read 0 as false and any other value as true.
                    case ParameterDataType.Boolean:
                        dataRecords = new DataRecordShort[bufferSize];
                        for (int i = 0; i < bufferSize; i++)
                        {
                            dataRecords[i] = new MeasurementOutput.DataRecordShort();
                            dataRecords[i].timeHistoryDateTimeZone = null;
                            dataRecords[i].dateTimeZoneValue = new DateTimeZone(dummyDateTimeZone);
                            ((DataRecordShort)dataRecords[i]).shortScalarValue = short.MinValue;
                        }
                        break;
                    // Single, UInt16, Array and any other data type not listed above reach this
                    // throw, so construction fails for them when measurements are supported.
                    default:
                        throw new System.Exception("Unknown data type in measurementoutput");
                }

                // -1 marks the buffer as empty; the first setter call moves to record 0.
                dataRecordIndex = -1;
                saveIndex = 0;
            }
          
            // Registration runs whether or not a buffer was built.
            BasicEnvModel.AddBasicEnvUserObjectInfo(parameter, type, group, displayType);
            this.detectorType = detectorType;
            this.analysisType = analysisType;
            this.group = group;

            this.signalGroup = signalGroup;
            this.signal = signal;
            this.count = count;
            // Fast mode stays off unless the fast-update constructor, whose body runs after this
            // one, turns it on.
            this.fastUpdate = false;
        }

        /// <summary>
        /// Drops the references to both buffers when disposing is true; with false it does nothing.
        /// Setters and flushes must not be called afterwards, since they index dataRecords.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.dataRecords = null;
                this.fastHistoryRecord = null;
            }
        }

        //Member functions
        public int DataRecordIndex
        {
            // -1 while empty, otherwise the index of the last record written; entries 0 through
            // this index are what the next flush applies.
            get { return this.dataRecordIndex; }
        }
        /// <summary>
        /// Returns the buffer array itself, so callers see, and can change, the records the next
        /// flush will apply.
        /// </summary>
        public DataRecordBase[] DataRecords
        {
            get { return this.dataRecords; }
        }
        //For saving parameters to recording manager
        public int SaveIndex
        {
            // Index of the last record a setter wrote; Write sends this record.
            get { return this.saveIndex; }
        }
        
        public IStorageSignal SaveSignal
        {
            get { return this.saveSignal; }
            set { this.saveSignal = value; }
        }

        /// <summary>
        /// Uses add=false, so repeated calls between flushes keep replacing one string in the same
        /// slot. The record must be a DataRecordString, or the cast throws InvalidCastException.
        /// </summary>
        public void SetString(string val)
        {
            DataRecordString rec = ((DataRecordString)CheckDataRecordIndex(false));
            rec.stringScalarValue = val;
            this.saveIndex = this.dataRecordIndex;
            return;
        }

        /// <summary>
        /// Stores the value in the current slot without a time stamp; a second call before the next
        /// flush replaces it. Fits Int16 scalar and Boolean parameters, whose records are
        /// DataRecordShort.
        /// </summary>
        public void SetDB100(short val)
        {
            DataRecordShort rec = ((DataRecordShort)CheckDataRecordIndex(false));
            rec.shortScalarValue = val;
            this.saveIndex = this.dataRecordIndex;
            return;
        }
        /// <summary>
        /// Time-stamped overload: add=true moves to a fresh record after the first one of a batch,
        /// and the stamp is then written to that same record. The order matters, because
        /// UpdateTimeHistoryDateTimeZone writes to dataRecords[dataRecordIndex].
        /// </summary>
        public void SetDB100(short val, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordShort rec = ((DataRecordShort)CheckDataRecordIndex(true));
            rec.shortScalarValue = val;
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
            return;
        }
        /// <summary>
        /// Writes into a DataRecordSingle. For Single scalars without a time history,
        /// UpdateParameter treats NaN as undefined.
        /// </summary>
        public void SetSingle(float val)
        {
            DataRecordSingle rec = ((DataRecordSingle)CheckDataRecordIndex(false));
            rec.singleScalarValue = val;
            this.saveIndex = this.dataRecordIndex;
            return;
        }
        /// <summary>
        /// There is no sentinel check on input. A NaN stored here becomes Undefined when flushed to
        /// a parameter without a time history.
        /// </summary>
        public void SetDouble(double val)
        {
            DataRecordDouble rec = ((DataRecordDouble)CheckDataRecordIndex(false));
            rec.doubleScalarValue = val;
            this.saveIndex = this.dataRecordIndex;
            return;
        }
        /// <summary>
        /// Follows the same cursor rules as the other time-stamped setters: each call after the
        /// first in a batch takes a new record until the buffer is full.
        /// </summary>
        public void SetDouble(double val, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordDouble rec = ((DataRecordDouble)CheckDataRecordIndex(true));
            rec.doubleScalarValue = val;
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
            return;
        }
        /// <summary>
        /// Copies the three fields into the record's own DateTimeZone rather than storing val, so
        /// later changes the caller makes to val do not reach the buffer. val must not be null.
        /// </summary>
        public void SetDateTimeZoneValue(DateTimeZone val)
        {
            DataRecordBase rec = CheckDataRecordIndex(false);
            rec.dateTimeZoneValue.TimeZone = val.TimeZone;
            rec.dateTimeZoneValue.DateTime = val.DateTime;
            rec.dateTimeZoneValue.UseDaylightSaving = val.UseDaylightSaving;
            this.saveIndex = this.dataRecordIndex;
        }
        public void SetDateTimeZoneValue(DateTimeZone val, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordBase rec = CheckDataRecordIndex(true);
            rec.dateTimeZoneValue.TimeZone = val.TimeZone;
            rec.dateTimeZoneValue.DateTime = val.DateTime;
            rec.dateTimeZoneValue.UseDaylightSaving = val.UseDaylightSaving;
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
            return;
        }

        /// <summary>
        /// Untimed TimeSpan setter; the current record is overwritten in place.
        /// </summary>
        public void SetDateTimeSpanValue(TimeSpan val)
        {
            DataRecordTimeSpan rec = ((DataRecordTimeSpan)CheckDataRecordIndex(false));
            rec.timeSpanValue = val;
            this.saveIndex = this.dataRecordIndex;
            return;
        }

        /// <summary>
        /// On the time-history path of UpdateParameter, TimeSpan records are appended only when
        /// count is non-zero; the scalar branch passes over them, while fast mode handles them.
        /// </summary>
        public void SetTimeSpanValue(TimeSpan val, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordTimeSpan rec = ((DataRecordTimeSpan)CheckDataRecordIndex(true));
            rec.timeSpanValue = val;
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
            return;
        }

        /// <summary>
        /// Copies val[0] through val[size-1] into the record's vector. size must not exceed val's
        /// length or count; otherwise IndexOutOfRangeException is thrown partway, and the elements
        /// before it stay written.
        /// </summary>
        public void SetDB100(short[] val, int size)
        {
            DataRecordShortVector rec = ((DataRecordShortVector)CheckDataRecordIndex(false));
            for (int i=0; i<size; i++)
            {
                rec.shortVectorValue[i] = val[i];
            }
            this.saveIndex = this.dataRecordIndex;
            return;
        }

        /// <summary>
        /// Copies one row of a two-dimensional array; for example, index 2 and size 3 copy
        /// val[2,0], val[2,1] and val[2,2] into positions 0 to 2.
        /// </summary>
        public void SetDB100(short[,] val, int index, int size)
        {
            DataRecordShortVector rec = ((DataRecordShortVector)CheckDataRecordIndex(false));
            for (int i = 0; i < size; i++)
            {
                rec.shortVectorValue[i] = val[index, i];
            }
            this.saveIndex = this.dataRecordIndex;
            return;
        }

        /// <summary>
        /// Time-stamped vector copy; the same size limits apply, and the stamp is written after the
        /// values.
        /// </summary>
        public void SetDB100(short[] val, int size, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordShortVector rec = ((DataRecordShortVector)CheckDataRecordIndex(true));
            for (int i = 0; i < size; i++)
            {
                rec.shortVectorValue[i] = val[i];
            }
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
            return;
        }
        public void SetDB100(short[,] val, int index, int size, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordShortVector rec = ((DataRecordShortVector)CheckDataRecordIndex(true));
            for (int i = 0; i < size; i++)
            {
                rec.shortVectorValue[i] = val[index, i];
            }
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
            return;
        }

        /// <summary>
        /// Int32 scalar; an int.MinValue written here is flushed as undefined.
        /// </summary>
        public void SetInt32(int val)
        {
            DataRecordInt rec = ((DataRecordInt)CheckDataRecordIndex(false));
            rec.intScalarValue = val;
            this.saveIndex = this.dataRecordIndex;
        }
        public void SetInt32(int val, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordInt rec = ((DataRecordInt)CheckDataRecordIndex(true));
            rec.intScalarValue = val;
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
        }

        /// <summary>
        /// Int32 vector copy. Elements from position size onward keep their previous values, since
        /// the record array is reused.
        /// </summary>
        public void SetInt32(int[] val, int size)
        {
            DataRecordIntVector rec = ((DataRecordIntVector)CheckDataRecordIndex(false));
            for (int i = 0; i < size; i++)
            {
                rec.intVectorValue[i]=val[i];
            }
            this.saveIndex = this.dataRecordIndex;
        }

		/// <summary>
		/// Each uint is reinterpreted as Int32 by the cast. In an unchecked context, values above
		/// int.MaxValue turn negative; for example, 4294967295 becomes -1.
		/// </summary>
		[CLSCompliant(false)]
        public void SetUint32(uint[] val, int size)
        {
            DataRecordIntVector rec = ((DataRecordIntVector)CheckDataRecordIndex(false));
            for (int i = 0; i < size; i++)
            {
                rec.intVectorValue[i] = (Int32)val[i];
            }
            this.saveIndex = this.dataRecordIndex;
        }

        /// <summary>
        /// Writes to the same kind of record as SetDB100(short): an Int16 scalar or Boolean slot.
        /// </summary>
        public void SetInt16(short val)
        {
            DataRecordShort rec = ((DataRecordShort)CheckDataRecordIndex(false));
            rec.shortScalarValue = val;
            this.saveIndex = this.dataRecordIndex;
        }

        /// <summary>
        /// Despite taking shorts, this writes into an Int32 vector record, widening each value, so
        /// it suits Int32 vector parameters.
        /// </summary>
        public void SetInt16(short[,] val, int index, int size)
        {
            DataRecordIntVector rec = ((DataRecordIntVector)CheckDataRecordIndex(false));
            for (int i = 0; i < size; i++)
            {
                rec.intVectorValue[i] = val[index, i];
            }
            this.saveIndex = this.dataRecordIndex;
        }

        public void SetInt16(short val, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordShort rec = ((DataRecordShort)CheckDataRecordIndex(true));
            rec.shortScalarValue = val;
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
        }
        
        /// <summary>
        /// Also widens shorts into an Int32 vector record, then stamps that record.
        /// </summary>
        public void SetInt16(short[] val, int size, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordIntVector rec = ((DataRecordIntVector)CheckDataRecordIndex(true));
            for (int i = 0; i < size; i++)
            {
                rec.intVectorValue[i] = val[i];
            }
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
        }

        public void SetInt32(int[] val, int size, DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordIntVector rec = ((DataRecordIntVector)CheckDataRecordIndex(true));
            for (int i = 0; i < size; i++)
            {
                rec.intVectorValue[i] = val[i];
            }
            this.UpdateTimeHistoryDateTimeZone(timeHistoryDateTimeZone);
            this.saveIndex = this.dataRecordIndex;
        }

        /// <summary>
        /// True when at least one after-change handler is attached to the parameter.
        /// </summary>
        public bool ParameterInUse
        {
            get
            {
                if (parameter.NumberAfterChangeEventHandlers > 0)
                    return true;
                else
                    return false;
            }
            
        }

        public bool ResultParameterInUse
        {
            get { return resultParameterInUse; }
            set { resultParameterInUse = value; }
        }

        /// <summary>
        /// True if the parameter has handlers or the result parameter was flagged in use.
        /// </summary>
        public bool InUse
        {
            get
            {
                if (ParameterInUse || ResultParameterInUse)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Flushes with DateTime.MinValue as the cutoff, so only records stamped exactly at
        /// DateTime.MinValue are skipped. The cutoff is only consulted on the time-history and fast
        /// paths.
        /// </summary>
        public void UpdateParameter(bool updateValues)
        {
            this.UpdateParameter(updateValues, DateTime.MinValue);
        }
        /// <summary>
        /// Returned values from device drivers are added in the DataRecord buffer.
        /// Now add that data to the timeHistory or the parameter.
        /// Add only new values.
        /// Clear DataRecordIndex after all values are added.
        /// </summary>
        /// <param name="updateValues"></param>
        /// <param name="maxTimeNotAdd">Records with a time at or before this value are not added</param>
        public void UpdateParameter(bool updateValues, DateTime maxTimeNotAdd)
        {
            // Nothing has been buffered since the last flush.
            if (this.dataRecordIndex < 0)
                return;

            // Fast mode is checked before updateValues; UpdateFastParameters repeats that test
            // itself.
            if (this.fastUpdate)
            {
                UpdateFastParameters(updateValues, maxTimeNotAdd);
                return;
            }

            //Not updating values because these parameters are not used.           
            if (!updateValues)
            {
                // Discarding only resets the cursor, and the next batch overwrites the buffered
                // records.
                this.dataRecordIndex = -1;
                return;
            }

            // Records are applied in write order, 0 through dataRecordIndex inclusive; with an
            // index of 2, that is three records.
            for (int i = 0; i <= this.dataRecordIndex; i++)
            {
                // Time-history path. Each record must carry a time stamp, which only the overloads
                // taking a DateTimeZone set; an untimed record still has its initial null stamp.
                if (parameterTimeHistory != null)
                {
                    // Records at or before the cutoff are dropped; for example, with a cutoff of
                    // 10:00:00, a record stamped 10:00:00 is skipped and one stamped 10:00:01 is
                    // kept.
                    if (this.dataRecords[i].timeHistoryDateTimeZone.DateTime <= maxTimeNotAdd)
                        continue;

                    // Compares with the history's last entry. An empty history or a different time
                    // appends a new entry; the same time updates the current value instead of
                    // adding a second entry for that time.
                    DateTimeZone endTime = parameterTimeHistory.EndTime;
                    if (endTime == null || endTime.DateTime != this.dataRecords[i].timeHistoryDateTimeZone.DateTime)
                    {
                        // Scalar append. Every case ends in continue, so the vector switch below
                        // is reached only when count is non-zero.
                        if (this.count == 0)
                        {
                            switch (parameter.DataType)
                            {
                                case ParameterDataType.String: 
                                    continue;
                                // The sentinel short.MinValue appends an entry through the Add
                                // overload that takes no value.
                                case ParameterDataType.Int16:
                                    if (((DataRecordShort)this.dataRecords[i]).shortScalarValue == short.MinValue)
                                    {
                                        parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, false);
                                    }
                                    else
                                    {
                                        parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, ((DataRecordShort)this.dataRecords[i]).shortScalarValue, false);
                                    }
                                    continue;
                                case ParameterDataType.Int32:
                                    if (((DataRecordInt)this.dataRecords[i]).intScalarValue == int.MinValue)
                                    {
                                        parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, false);
                                    }
                                    else
                                    {
                                        parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, ((DataRecordInt)this.dataRecords[i]).intScalarValue, false);                             
                                    }
                                    continue;
                                // Double values are appended as they are, with no undefined check.
                                case ParameterDataType.Double:
                                    parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, ((DataRecordDouble)this.dataRecords[i]).doubleScalarValue, false);
                                    continue;
                                // A date equal to DateTime.MinValue is appended through the
                                // overload without a value.
                                case ParameterDataType.DateTimeZone:
                                    if (this.dataRecords[i].dateTimeZoneValue.DateTime == DateTime.MinValue)
                                    {
                                        parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, false);
                                    }
                                    else
                                    {
                                        parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, (object)this.dataRecords[i].dateTimeZoneValue, false);
                                    }
                                    continue;
                                // Scalar TimeSpan and Boolean records end up here and are not
                                // appended on this path.
                                default:
                                    continue;
                            }    
                        }
                        
                        // Vector append. Double, DateTimeZone, TimeSpan and Boolean read their
                        // scalar record class even when count is non-zero, because the constructor
                        // allocates the same class for them regardless of count.
                        switch (this.parameter.DataType)
                        {
                            case ParameterDataType.String:
                                continue;
                            case ParameterDataType.Array:
                                continue;                                
                            case ParameterDataType.Int16:
                                parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, ((DataRecordShortVector)this.dataRecords[i]).shortVectorValue, false);
                                continue;                               
                            case ParameterDataType.Int32:
                                parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, ((DataRecordIntVector)this.dataRecords[i]).intVectorValue, false);
                                continue;
                            case ParameterDataType.Double:
                                parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, ((DataRecordDouble)this.dataRecords[i]).doubleScalarValue, false);
                                continue;
                            case ParameterDataType.DateTimeZone:
                                parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, (object)this.dataRecords[i].dateTimeZoneValue, false);
                                continue;
                            case ParameterDataType.TimeSpan:
                                parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, ((DataRecordTimeSpan)this.dataRecords[i]).timeSpanValue, false);
                                continue;
                            // A short of 0 appends false; any other value appends true.
                            case ParameterDataType.Boolean:
                                if (((DataRecordShort)this.dataRecords[i]).shortScalarValue == 0)
                                {
                                    parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, false, false, null);
                                }
                                else
                                {
                                    parameterTimeHistory.Add(dataRecords[i].timeHistoryDateTimeZone, true, false, null);
                                }
                                continue;                              
                            default:
                                continue;
                        }
                        
                    }
                    else
                    {
                        // Same time stamp as the history's end: the current value is replaced
                        // under Lock and Unlock rather than appended.
                        if (this.count == 0)
                        {
                            switch (this.parameter.DataType)
                            {
                                case ParameterDataType.String: 
                                    continue;
                                case ParameterDataType.Int16:
                                    if (((DataRecordShort)this.dataRecords[i]).shortScalarValue == short.MinValue)
                                    {
                                        parameterTimeHistory.Lock(true);
                                        parameterTimeHistory.Undefined = true;
                                        parameterTimeHistory.Unlock(true);
                                    }
                                    else
                                    {
                                        parameterTimeHistory.Lock(true);
                                        parameterTimeHistory.SetValue(((DataRecordShort)this.dataRecords[i]).shortScalarValue);
                                        parameterTimeHistory.Unlock(true);
                                    }
                                    continue;
                                case ParameterDataType.Int32:
                                    if (((DataRecordInt)this.dataRecords[i]).intScalarValue == int.MinValue)
                                    {
                                        parameterTimeHistory.Lock(true);
                                        parameterTimeHistory.Undefined = true;
                                        parameterTimeHistory.Unlock(true);
                                    }
                                    else
                                    {
                                        parameterTimeHistory.Lock(true);
                                        parameterTimeHistory.SetValue(((DataRecordInt)this.dataRecords[i]).intScalarValue);
                                        parameterTimeHistory.Unlock(true);
                                    }
                                    continue;
                                // In this branch, a Double counts as undefined when it equals
                                // Double.MinValue.
                                case ParameterDataType.Double:
                                    if (((DataRecordDouble)this.dataRecords[i]).doubleScalarValue == Double.MinValue)
                                    {
                                        parameterTimeHistory.Lock(true);
                                        parameterTimeHistory.Undefined = true;
                                        parameterTimeHistory.Unlock(true);
                                    }
                                    else
                                    {
                                        parameterTimeHistory.Lock(true);
                                        parameterTimeHistory.SetValue(((DataRecordDouble)this.dataRecords[i]).doubleScalarValue);
                                        parameterTimeHistory.Unlock(true);
                                    }
                                    continue;
                                case ParameterDataType.DateTimeZone:
                                    if (this.dataRecords[i].dateTimeZoneValue.DateTime == DateTime.MinValue)
                                    {
                                        parameterTimeHistory.Lock(true);
                                        parameterTimeHistory.Undefined = true;
                                        parameterTimeHistory.Unlock(true);
                                    }
                                    else
                                    {
                                        parameterTimeHistory.Lock(true);
                                        // The record's DateTimeZone is converted to DateTime for
                                        // SetValue.
                                        parameterTimeHistory.SetValue((DateTime)this.dataRecords[i].dateTimeZoneValue);
                                        parameterTimeHistory.Unlock(true);
                                    }
                                    continue;
                                default:
                                    continue;
                            }
                        }
                        else
                        {
                            // A single Lock and Unlock pair brackets the whole vector update.
                            parameterTimeHistory.Lock(true);
                            switch (this.parameter.DataType)
                            {
                                case ParameterDataType.Int16:
                                    parameterTimeHistory.SetValue(((DataRecordShortVector)this.dataRecords[i]).shortVectorValue);
                                    break;
                                case ParameterDataType.Int32:
                                    parameterTimeHistory.SetValue(((DataRecordIntVector)this.dataRecords[i]).intVectorValue);
                                    break;
                                case ParameterDataType.Double:
                                    parameterTimeHistory.SetValue(((DataRecordDouble)this.dataRecords[i]).doubleScalarValue);
                                    break;
                                case ParameterDataType.DateTimeZone:
                                    parameterTimeHistory.SetValue((DateTime)this.dataRecords[i].dateTimeZoneValue);
                                    break;
                                case ParameterDataType.TimeSpan:
                                    parameterTimeHistory.SetValue(((DataRecordTimeSpan)this.dataRecords[i]).timeSpanValue);
                                    break;
                                case ParameterDataType.Boolean:
                                    if (((DataRecordShort)this.dataRecords[i]).shortScalarValue == 0)
                                    {
                                        parameterTimeHistory.SetValue(false);
                                    }
                                    else
                                    {
                                        parameterTimeHistory.SetValue(true);
                                    }
                                    break;
                                case ParameterDataType.String: ;
                                    break;
                                case ParameterDataType.Array: ;
                                    break;
                            }
                            parameterTimeHistory.Unlock(true);
                        }
                    }
                } 
                else
                {
                    // No time history: values go straight to the parameter, and each later record
                    // in the batch sets it again, so the last record is applied last.
                    if (this.count == 0)
                    {
                        switch (this.parameter.DataType)
                        {
                            // Scalar Array and TimeSpan records are skipped; a scalar Boolean
                            // falls through to default and is skipped too.
                            case ParameterDataType.Array:
                            case ParameterDataType.TimeSpan:
                                continue;
                            case ParameterDataType.Int16:
                                if (((DataRecordShort)this.dataRecords[i]).shortScalarValue == short.MinValue)
                                {
                                    parameter.Undefined = true;
                                }
                                else
                                {
                                    parameter.SetValue(((DataRecordShort)this.dataRecords[i]).shortScalarValue);
                                }
                                continue;
                            case ParameterDataType.Int32:
                                if (((DataRecordInt)this.dataRecords[i]).intScalarValue == int.MinValue)
                                {
                                    parameter.Undefined = true;
                                }
                                else
                                {
                                    parameter.SetValue(((DataRecordInt)this.dataRecords[i]).intScalarValue);
                                }
                                continue;
                            case ParameterDataType.Single:
                                if (Single.IsNaN(((DataRecordSingle)this.dataRecords[i]).singleScalarValue))
                                {
                                    parameter.Undefined = true;
                                }
                                else
                                {
                                    parameter.SetValue(((DataRecordSingle)this.dataRecords[i]).singleScalarValue);
                                }
                                continue;
                            case ParameterDataType.Double:
                                if (Double.IsNaN(((DataRecordDouble)this.dataRecords[i]).doubleScalarValue))
                                {
                                    parameter.Undefined = true;
                                }
                                else
                                {
                                    parameter.SetValue(((DataRecordDouble)this.dataRecords[i]).doubleScalarValue);
                                }
                                continue;
                            case ParameterDataType.DateTimeZone:
                                if (this.dataRecords[i].dateTimeZoneValue.DateTime == DateTime.MinValue)
                                {
                                    parameter.Undefined = true;
                                }
                                else
                                {
                                    // The record's own DateTimeZone object is assigned as the
                                    // parameter value.
                                    parameter.Value = this.dataRecords[i].dateTimeZoneValue;
                                }
                                continue;                                
                            // A null string, which is the initial state, is sent as an empty
                            // string rather than as undefined.
                            case ParameterDataType.String:
                                if (((DataRecordString)this.dataRecords[i]).stringScalarValue == null)
                                {
                                    parameter.SetValue("");
                                }
                                else
                                {
                                    parameter.SetValue(((DataRecordString)this.dataRecords[i]).stringScalarValue);
                                }
                                continue;
                            default :
                                continue;
                        }
                    }
                    else
                    {
                        // Vector parameters without a history. Boolean, UInt16, Single and Double
                        // read their scalar record here too.
                        switch (this.parameter.DataType)
                        {                               
                            case ParameterDataType.Int16:
                                parameter.SetValue(((DataRecordShortVector)this.dataRecords[i]).shortVectorValue);
                                continue;                              
                            case ParameterDataType.Int32:
                                parameter.SetValue(((DataRecordIntVector)this.dataRecords[i]).intVectorValue);
                                continue;                           
                            case ParameterDataType.DateTimeZone:
                                parameter.Value = this.dataRecords[i].dateTimeZoneValue;
                                continue;
                            case ParameterDataType.TimeSpan:
                                parameter.SetValue(((DataRecordTimeSpan)this.dataRecords[i]).timeSpanValue);
                                continue;
                            case ParameterDataType.Boolean:
                                if (((DataRecordShort)this.dataRecords[i]).shortScalarValue == 0)
                                {
                                    parameter.SetValue(false);
                                }
                                else
                                {
                                    parameter.SetValue(true);
                                }
                                continue;
                            case ParameterDataType.UInt16 :
                                parameter.SetValue(((DataRecordShort)this.dataRecords[i]).shortScalarValue);
                                continue;
                            case ParameterDataType.Single :
                                parameter.SetValue(((DataRecordSingle)this.dataRecords[i]).singleScalarValue);
                                continue;
                            case ParameterDataType.Double :
                                parameter.SetValue(((DataRecordDouble)this.dataRecords[i]).doubleScalarValue);
                                continue;
                            default :
                                continue;
                        }
                    }
                }
            }
            // Empties the buffer. The records keep their old contents until later setters
            // overwrite them.
            this.dataRecordIndex = -1;

        }
        /// <summary>
        /// Batch version for fast mode: copies new records into fastHistoryRecord and hands them to
        /// the time history in one Insert call. The parameter must implement IParameterTimeHistory,
        /// since Capacity and Insert are called on it directly.
        /// </summary>
        private void UpdateFastParameters(bool updateValues, DateTime maxTimeNotAdd)
        {
            // -1 means no record has been copied yet; otherwise it is the last filled slot, so the
            // batch length is actualCount + 1.
            int actualCount = -1;
            //Not updating values because these parameters are not used.           
            if (!updateValues)
            {
                this.dataRecordIndex = -1;
                return;
            }

            int start = 0;
            //Restart temporary array if record index wraps around
            if (this.dataRecordIndex >= this.parameterTimeHistory.Capacity)
            {
                // Keeps only the newest Capacity records; for example, a Capacity of 50 and a
                // dataRecordIndex of 119 give a start of 70, so the fifty records 70 to 119 are
                // copied.
                start = this.dataRecordIndex + 1 - this.parameterTimeHistory.Capacity;
            } 

            for (int i = start; i <= this.dataRecordIndex; i++)
            {
                // Skipped records leave no gap, because the kept ones are packed from slot 0
                // upward.
                if (this.dataRecords[i].timeHistoryDateTimeZone.DateTime <= maxTimeNotAdd)
                    continue;

                if (actualCount == -1)
                {
                    actualCount = 0;
                }
                else
                {
                    actualCount++;
                }

                // Only the value property matching dataType is set; the slot object was created
                // for that type in the constructor.
                switch (this.dataType)
                {
                    case DataType.DateTimeZone:
                        fastHistoryRecord[actualCount].ValueDateTimeZone = this.dataRecords[i].dateTimeZoneValue;
                        break;
                    case DataType.Boolean:
                        // A short of 0 maps to false and any other value to true.
                        fastHistoryRecord[actualCount].ValueBoolean = ((DataRecordShort)this.dataRecords[i]).shortScalarValue == 0 ? false : true;
                        break;
                    case DataType.TimeSpan:
                        fastHistoryRecord[actualCount].ValueTimeSpan = ((DataRecordTimeSpan)this.dataRecords[i]).timeSpanValue;
                        break;
                    case DataType.Short:
                        fastHistoryRecord[actualCount].ValueInt16 = ((DataRecordShort)this.dataRecords[i]).shortScalarValue;
                        break;
                }

                // The stamp comes from the record, so every kept record must have been written
                // through a time-stamped setter.
                fastHistoryRecord[actualCount].Time = this.dataRecords[i].timeHistoryDateTimeZone;
            }
            if (actualCount != -1)
            {
                // For example, three kept records leave actualCount at 2, so Insert receives a
                // length of 3; slots past that length may still hold entries from an earlier
                // batch.
                parameterTimeHistory.Insert(fastHistoryRecord, actualCount + 1);
            }
            this.dataRecordIndex = -1;
        }
        //Cannot change the size of scalar 
        //Change the size of all items in the data record buffer
        public int VectorCount
        {
            // Reallocates the vector of every record to the new length and refills it with the
            // type's undefined value, discarding anything buffered. The index is left unchanged,
            // so resizing right after a flush keeps the cursor and the contents in step. Only
            // Int16 and Int32 vectors are resized.
            set
            {
                if (this.isVector)
                {
                    this.count = value;
                    if (this.count > 0)
                    {
                        for (int i = 0; i < bufferSize; i++)
                        {
                            if (this.parameter.DataType == ParameterDataType.Int16)
                            {
                                ((DataRecordShortVector)this.dataRecords[i]).shortVectorValue = new short[this.count];
                                for (int j = 0; j < this.count; j++)
                                {
                                    ((DataRecordShortVector)this.dataRecords[i]).shortVectorValue[j] = short.MinValue;
                                }
                            }
                            else if (this.parameter.DataType == ParameterDataType.Int32)
                            {
                                ((DataRecordIntVector)this.dataRecords[i]).intVectorValue = new int[this.count];
                                for (int j = 0; j < this.count; j++)
                                {
                                    ((DataRecordIntVector)this.dataRecords[i]).intVectorValue[j] = int.MinValue;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new System.ArgumentOutOfRangeException("Cannot set size of a vector < 1");                        
                    }
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException("Cannot change the size of a scalar");
                }
            }
        }
        /// <summary>
        /// This property and the three below expose flags computed once from analysisType in the
        /// constructor.
        /// </summary>
        public bool IsCpb
        {
            get { return this.isCpb; }
        }
        public bool IsStatisticsCpb
        {
            get { return this.isStatisticsCpb; }
        }
        public bool IsReverberation
        {
            get { return this.isReverberation; }
        }
        public bool IsBuildingAcoustics
        {
            get { return this.isBuildingAcoustics; }
        }
        public bool IsVector
        {
            get { return this.isVector; }
        }
        public bool Enabled
        {
            // We want to enable the TimeHistory since that is what is sampled by the measurements
            get
            {
                return parameterTimeHistory != null ? parameterTimeHistory.Enabled : parameter.Enabled;
            }

            set
            {
                if (parameterTimeHistory != null)
                {
                    parameterTimeHistory.Enabled = value;
                }
                else
                {
                    parameter.Enabled = value;
                }
            }
        }
        /// <summary>
        /// For a time history, Clear empties its entries before Undefined is set; a plain parameter
        /// is only marked undefined. The record buffer is left as it is.
        /// </summary>
        public void Undefined()
        {
            if (parameterTimeHistory != null)
            {
                parameterTimeHistory.Clear();
                parameterTimeHistory.Undefined = true;
            }
            else
            {
                this.parameter.Undefined = true;
            }
        }
        /// <summary>
        /// Acts only on time-history parameters: it sets Period and discards the buffered records,
        /// so values gathered before the change are never flushed. For other parameters the call
        /// does nothing.
        /// </summary>
        public void PeriodTime(TimeSpan timeSpan)
        {
            if (parameterTimeHistory != null)
            {
                parameterTimeHistory.Period = timeSpan;
                this.dataRecordIndex = -1;
            }
        }
        /// <summary>
        /// Stored for other code to read; nothing in this class acts on it.
        /// </summary>
        public bool Save
        {
            set { this.save = value; }
            get { return this.save; }
        }

        /// <summary>
        /// Stamps the record at the current index, so it must run after CheckDataRecordIndex;
        /// timeHistoryDateTimeZone must not be null.
        /// </summary>
        private void UpdateTimeHistoryDateTimeZone(DateTimeZone timeHistoryDateTimeZone)
        {
            DataRecordBase recordBase;

            recordBase = this.dataRecords[this.dataRecordIndex];

            // The first stamp creates the record's own instance; later stamps reuse that instance
            // and overwrite its three fields.
            if (recordBase.timeHistoryDateTimeZone == null)
            {
                recordBase.timeHistoryDateTimeZone = new DateTimeZone(timeHistoryDateTimeZone);
            }
            else
            {
                recordBase.timeHistoryDateTimeZone.DateTime = timeHistoryDateTimeZone.DateTime;
                recordBase.timeHistoryDateTimeZone.TimeZone = timeHistoryDateTimeZone.TimeZone;
                recordBase.timeHistoryDateTimeZone.UseDaylightSaving = timeHistoryDateTimeZone.UseDaylightSaving;
            }
        }
        /// <summary>
        /// Advances the buffer cursor and returns the record to write into. An index of -1 means
        /// the buffer is empty, so the first call of a batch always moves to record 0. After that,
        /// add=false returns the current record again, so later scalar setters overwrite the same
        /// slot. Only add=true, used by the overloads that take a time stamp, moves on to a fresh
        /// record. Example with bufferSize 20: at index 19 an add=true call throws and the index
        /// stays at 19, so at most 20 time-stamped values fit between two UpdateParameter calls.
        /// </summary>
        private DataRecordBase CheckDataRecordIndex(bool add)
        {
            DataRecordBase dataRecord;
            try
            {
                // Non-empty buffer: the index must already lie within range before it is used or
                // advanced.
                if (this.dataRecordIndex != -1)
                {
                    if ((this.dataRecordIndex < 0) || (this.dataRecordIndex >= this.bufferSize))
                    {
                        throw new System.IndexOutOfRangeException(" dataRecordIndex != -1 : dataRecordIndex < 0 ) || (dataRecordIndex >= bufferSizedataRecordIndex : " + this.dataRecordIndex.ToString() + "bufferSize : " + this.bufferSize.ToString());
                    }
                    dataRecord = this.dataRecords[this.dataRecordIndex];
                    if (add) 
                    {
                        // Refuses to step past the last slot and leaves the index where it was, so
                        // a caller can flush and then write again.
                        if (this.dataRecordIndex + 1 >= this.bufferSize)
                        {
                            throw new System.IndexOutOfRangeException("dataRecordIndex + 1 >= bufferSize dataRecordIndex : " + this.dataRecordIndex.ToString() + "bufferSize : " + this.bufferSize.ToString());
                        }
                        this.dataRecordIndex++;
                    }
                }
                else
                {
                    // Empty buffer: any call, with add true or false, lands on record 0.
                    this.dataRecordIndex++;
                }
                // This final range check also catches a buffer of size 0.
                if ((this.dataRecordIndex < 0) || (this.dataRecordIndex >= this.bufferSize))
                {
                    throw new System.IndexOutOfRangeException("dataRecordIndex < 0 ) || (dataRecordIndex >= bufferSizedataRecordIndex : " + this.dataRecordIndex.ToString() + "bufferSize : " + this.bufferSize.ToString());
                }
                dataRecord = this.dataRecords[this.dataRecordIndex];
                return dataRecord;
            }
            catch(Exception e)
            {
                // Every failure is traced and rethrown as a plain System.Exception that carries
                // only the message, so callers cannot catch IndexOutOfRangeException by its type.
                DebugPrint.Trace("Measurement Output CheckDataRecordIndex " + e.Message);
                throw new System.Exception("Measurement Output CheckDataRecordIndex " + e.Message);
            }
        }

        /// <summary>
        /// Must be set before Write is called.
        /// </summary>
        public void SetOpenRecording(IStorageOpenRecording openRecording)    
        {
            this.openRecording = openRecording;
        }

        public void SetSignal(IStorageSignal saveSignal)    
        {
            this.saveSignal = saveSignal;
        }

        public DataType SaveDataType
        {
            set { this.saveDataType = value; }
            get { return this.saveDataType; }
        }

        /// <summary>
        /// Sends the record at saveIndex to the recording without touching the parameter or the
        /// cursor. Int16, Int32, Single (widened to double), Double and DateTimeZone scalars, and
        /// Int16 and Int32 vectors are written; other types send nothing.
        /// </summary>
        public void Write()
        {
            DataRecordBase dataRecordBase;
            //Updates record only not parameter
            dataRecordBase = this.dataRecords[this.saveIndex];

            // Both branches send the same values, so whether a time history exists does not change
            // what is written.
            if (this.parameterTimeHistory == null)
            {
                if (this.count == 0)
                {
                    if (this.parameter.DataType == ParameterDataType.Int16)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordShort)dataRecordBase).shortScalarValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.Int32)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordInt)dataRecordBase).intScalarValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.Single)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, (double)((DataRecordSingle)dataRecordBase).singleScalarValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.Double)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordDouble)dataRecordBase).doubleScalarValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.DateTimeZone)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, dataRecordBase.dateTimeZoneValue);
                    }
                    
                }
                else
                {
                    if (this.parameter.DataType == ParameterDataType.Int16)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordShortVector)dataRecordBase).shortVectorValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.Int32)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordIntVector)dataRecordBase).intVectorValue);
                    }
                }
            }
            else
            {
                if (this.count == 0)
                {
                    if (this.parameter.DataType == ParameterDataType.Int16)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordShort)dataRecordBase).shortScalarValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.Int32)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordInt)dataRecordBase).intScalarValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.Single)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, (double)((DataRecordSingle)dataRecordBase).singleScalarValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.Double)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordDouble)dataRecordBase).doubleScalarValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.DateTimeZone)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, dataRecordBase.dateTimeZoneValue);
                    }
                    
                }
                else
                {
                    if (this.parameter.DataType == ParameterDataType.Int16)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordShortVector)dataRecordBase).shortVectorValue);
                    }
                    else if (this.parameter.DataType == ParameterDataType.Int32)
                    {
                        this.openRecording.SetSignalValue(this.saveSignal, ((DataRecordIntVector)dataRecordBase).intVectorValue);
                    }
                }
            }
        }

        // FreeBufferSize returns True if there is free DataRecords in the DataRecords!!!
        public bool FreeBufferSize()
        {
            // With a bufferSize of 20, an index of 18 gives true, since one more time-stamped
            // record fits at 19, and an index of 19 gives false. An empty buffer at -1 gives true.
            if (this.dataRecordIndex >= this.bufferSize - 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public AnalysisType AnalysisType
        {
             get { return this.analysisType; }       
        }

        public DetectorType DetectorType
        {
            get { return this.detectorType; }        
        }

        public EParameterGroup Group
        {
            get { return this.group; }
        }

        public IParameter Parameter
        {
            get { return this.parameter; }
        }

        public IParameterTimeHistory ParameterTimeHistory
        {
            get { return this.parameterTimeHistory;}
        }
        /// <summary>
        /// Writable, unlike SignalGroup; the value is only stored here.
        /// </summary>
        public int Signal
        {
            get { return this.signal; }
            set { this.signal = value; } 
        }
        public int SignalGroup
        {
            get { return this.signalGroup; }
        }

        public TChannels Channel
        {
            get { return this.channel; }
            set { this.channel = value; }
        }
        /// <summary>
        /// Vector length, updated by VectorCount.
        /// </summary>
        public int Count
        {
            get { return this.count; }
        }
        /// <summary>
        /// True when more than two thirds of the data record buffer is in use.
        /// </summary>
        public bool NearLimit
        {
            get 
            {
                // Uses integer division: a bufferSize of 20 gives 40 / 3 = 13, so this turns true
                // at index 14, with 15 records in use; a bufferSize of 200 turns true at index
                // 134.
                if (this.dataRecordIndex > this.bufferSize * 2/3)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Generalised DataRecors used for the buffer used for collecting the measure data in a buffer.
        /// </summary>
        public class DataRecordBase
        {
            /// <summary>
            /// Time stamp used by the time-history and fast paths; it stays null until a
            /// time-stamped setter first writes this record.
            /// </summary>
            public DateTimeZone timeHistoryDateTimeZone;
            /// <summary>
            /// Value slot for DateTimeZone parameters. Each record gets its own instance at
            /// construction, so the setters can overwrite its fields.
            /// </summary>
            public DateTimeZone dateTimeZoneValue;

            public DataRecordBase()
            {
            }
        }
        /// <summary>
        /// Holds Int16 scalars and Boolean values alike.
        /// </summary>
        public class DataRecordShort : DataRecordBase
        {
            public Int16 shortScalarValue;
        }
        /// <summary>
        /// The array length equals count; it is set at construction and by VectorCount.
        /// </summary>
        public class DataRecordShortVector : DataRecordBase
        {
            public Int16[] shortVectorValue;
        }
        public class DataRecordInt : DataRecordBase
        {
            public Int32 intScalarValue;
        }

        /// <summary>
        /// Also filled from short and uint sources by SetInt16 and SetUint32.
        /// </summary>
        public class DataRecordIntVector : DataRecordBase
        {
            public Int32[] intVectorValue;
        }

        public class DataRecordTimeSpan : DataRecordBase
        {
            public TimeSpan timeSpanValue;
        }

        public class DataRecordUIntVector : DataRecordBase
        {
            [CLSCompliant(false)]
            public UInt32[] uintVectorValue;
        }
        public class DataRecordSingle : DataRecordBase
        {
            public Single singleScalarValue;
        }
        public class DataRecordDouble : DataRecordBase
        {
            public Double doubleScalarValue;
        }
        /// <summary>
        /// null is the initial state and is flushed to a parameter without history as an empty
        /// string.
        /// </summary>
        public class DataRecordString : DataRecordBase
        {
            public string stringScalarValue;
        }
    }


}
