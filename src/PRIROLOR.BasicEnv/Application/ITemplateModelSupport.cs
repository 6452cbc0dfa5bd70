#region Using

using System;
using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Application interface for the current measurement template model.
    /// </summary>
    public interface ITemplateModelSupport : IModel
    {
        #region Public Properties

        /// <summary>
        /// Temporary project in use; TemporaryProjects gets one by index and
        /// CurrentTemporaryProject selects which one is current.
        /// </summary>
        IPersistentDataProject TemporaryProject { get; }
        IPersistentDataProject TemporaryProjects(Int32 index);
        Int32 CurrentTemporaryProject { get; set; }
        /// <summary>
        /// Project recovered at startup.
        /// </summary>
        IPersistentDataProject RecoveredProject { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Deletes all temporary projects; DeleteTemporaryProject deletes only one, by index.
        /// </summary>
        void DeleteTemporaryProjects();

        void DeleteTemporaryProject(Int32 index);

        /// <summary>
        /// Save model parameters to a project
        /// </summary>
        void SaveModelToProject();

        /// <summary>
        /// Indicates if temporary Projects exist.
        /// </summary>
        bool AnyTemporaryProjects { get; }

        #endregion

        #region PopUp handling and forwarding to platformtemplate.

        /// <summary>
        /// Show a message box to the user with no response.
        /// </summary>
        /// <param name="text">The translatable text which shall be shown.</param>
        void ShowMessage(string text, PopUpSeverity severity);

        /// <summary>
        /// Show a message box to the user with no response.
        /// </summary>
        /// <param name="text">The translatable text which shall be shown.</param>
        void ShowMessage(string text, PopUpSeverity severity, int seconds);

        /// <summary>
        /// Show a message box to the user with a response.
        /// </summary>
        /// <param name="text">The translatable text which shall be shown.</param>
        PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity);

        /// <summary>
        /// Show a message box to the user with a response.
        /// </summary>
        /// <param name="text">The translatable text which shall be shown.</param>
        /// <param name="checkBoxText">Text to show byside an optional checkbox</param>
        PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity, string checkBoxText);
        #endregion

        #region Public properties

        /// <summary>
        /// SystemSaveParameterGroup object
        /// </summary>
        SystemSaveParameterGroup SystemSaveParameterGroup { get; }

        /// <summary>
        /// Get reference to TransducerParameterGroup for the default input channel
        /// </summary>
        TransducerParameterGroup TransducerParameterGroup { get; }

        /// <summary>
        /// Get reference to TransducerParameterGroup for the secondary input channel
        /// </summary>
        TransducerParameterGroup TransducerParameterGroupCh2 { get; }

        /// <summary>
        /// Get/Set reference to Frontendbase for the current instrument
        /// </summary>
        IFrontendBase FrontendBase { get; set; }
        /// <summary>
        /// Upgrade component, passed untyped.
        /// </summary>
        object UpgradeComponent { get; }
        /// <summary>
        /// Saves the project. 
        /// 
        /// If the project currently is "temporary", it's updated starting with its name,
        /// and thereafter will be saved (if not autoShutdown).
        /// 
        /// If project is NOT temporary
        /// the project is updated instead of saved (if not autoshutdown)
        /// </summary>
        /// <param name="autoShutdown">Set to true if save is to save automatically when a user
        /// forcibly (shut down instrument, etc) exit project without explicit asking user.</param>
        /// <returns>
        /// Returns true, except when User have chosen to cancel. (will only happend in autoShutdown false)
        /// Returns false also when the save failed for unknown reasons.
        /// </returns>
        /// <remarks>
        /// Consider: There seems to be no real difference between autoShutdown==false and
        /// if it was the "Save Project" Menu/Softkey that was activated here. 
        /// 
        /// From the developers perspective, the shutdown case is really something completely different.
        /// </remarks>
        bool SaveProject(bool autoShutdown);
        #endregion
        #region Public methods

        /// <summary>
        /// Resets the project; temporary tells whether the new project is temporary.
        /// </summary>
        void ResetProject(bool temporary);

        #endregion
    };

}
