/*
 * Declares what the pages and views see of the application model: the setup, output and system
 * parameter collections, the persistent data with its current user, device, template, job and
 * project, the transducer of each channel, and services such as localization, timers, messages,
 * sound playback and the sound recording icon. Controllers keep an IModel and read the model
 * through it, for example to switch CalibrationMode or to choose the job that the Explorer view
 * lists.
 */
#region Using

using System;
using System.Collections;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application.MessageSystem;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Application model as seen by its users: parameters, persistent data, current user,
    /// template, project and transducers.
    /// </summary>
    public interface IModel
    {
        #region Events

        /// <summary>Raised when the current culture is changed.</summary>
        event CultureEventHandler CultureChanged;

        /// <summary>Raised when the sound recording icon is to be shown.</summary>
        event System.EventHandler StartingSoundRecordingIcon;

        /// <summary>Raised when the sound recording icon is to be removed.</summary>
        event System.EventHandler StoppingSoundRecordingIcon;

        #endregion

        #region Properties

        /// <summary>
        /// The Explorer view registers itself with Localize when it is built and removes itself
        /// with RemoveAutoLocalization when it is disposed; pages fetch titles and warnings with
        /// GetString.
        /// </summary>
        ILocalizationManager Localization { get; }

        IParameterCollection SetupParameters { get; }

        IParameterCollection OutputParameters { get; }

        /// <summary>
        /// The calibration page sets the CalibrationMode entry of this collection to true when
        /// entered and to false when left.
        /// </summary>
        IParameterCollection SystemParameters { get; }

        CommandsList Commands { get; }

        IModelUserCollection ModelUsers { get; }

        ITemplateModel TemplateModel { get; set; }

        IPersistentData PersistentData { get; }

        IPersistentDataUser CurrentUser { get; set; }

        /// <summary>
        /// Supplies TopJob, the last fallback job of the Explorer view.
        /// </summary>
        IPersistentDataDevice CurrentDevice { get; set; }

        IPersistentDataTemplate CurrentTemplate { get; set; }

        /// <summary>
        /// The Explorer view uses this job when it is entered without an active node, before
        /// falling back to the device's top job.
        /// </summary>
        IPersistentDataJob CurrentJob { get; set; }

        IPersistentDataProject CurrentProject { get; set; }

        IPersistentDataFunctionProject CurrentFunctionProject { get; set; }

        IPersistentDataAnnotationContainer CurrentAnnotationContainer { get; }

        /// <summary>
        /// Decides which help text key the Explorer view uses.
        /// </summary>
        InstrumentTypes InstrumentType { get; set; }

        /// <summary>
        /// The camera view compares this generation with 4 to choose the form of its camera
        /// control.
        /// </summary>
        SlmGeneration SlmGeneration { get; }

        SoundAnnotationPlayer SoundPlayer { get; }

        TimerControl Timers { get; }

        Hashtable VersionInformation { get; }

        Version Version { get; }

        bool IsLoadingTemplateOrProject { get; }

        IModel CurrentViewModel { get; }

        #endregion

        #region Methods

        IPersistentDataTransducer GetCurrentTransducer(TChannels channel);

        IPersistentDataTransducer GetCurrentTransducer(TChannels channel, InputEnum input);

        void SetCurrentTransducer(TChannels channel, IPersistentDataTransducer transducer);

        void UpdateCurrentTransducer(TChannels channel);

        void CreateTemporaryTransducer(TransducerParameterGroup transducerParameterGroup, InputEnum input, float sensitivity);

        IValueDomainListCollection TransducerValueDomain();

        bool ValidChannelUsed(TChannels channel);

        void CreateEntry(object key, object value);

        object RetriveValue(object key);

        IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, DateTimeZone dateTimeZone);

        void StartSoundRecordingIcon();

        void StopSoundRecordingIcon();

        void AddMessage(MessageBase message);

        void SetSafeMode();

        bool IsTemplateTypeValidForInstrument(string templateTypeName);

        string AlarmInformation(string messageTag, Alarm alarm);

        IParameter ParameterFromMetaData(int number);

        void NewMetaDataValue(IPersistentDataProject project, int index, MetaDataType type, object objValue);

        void SaveMetaData(IPersistentDataProject project);

        void SaveMetaData(IPersistentDataProject project, bool toPreferences);

        void MakeSpeedTest(IPersistentDataDevice currentDevice);

        #endregion
    }
}
