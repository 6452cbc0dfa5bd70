using System;

using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Utility;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform;


using System.Collections.Generic;
using PRIROLOR.Platform.Hardware;


namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// This interface has to be implemented by objects that want to be working
	/// as a user for the model.
	/// </summary>
	public interface IModelUser
	{
		#region User state machine transision and action methods

		/// <summary>
		/// Method to tell the view to show a login dialog and to check for the users login.
		/// </summary>
		/// <param name="currentUser">The name of the current user.</param>
		/// <param name="lastUser">The name of the last user. This might be null.</param>
		/// <param name="newUser">The name of the new user. This is null if the user login was canceled.</param>
		void ShowLogin( IPersistentDataUser currentUser, IPersistentDataUser lastUser, out IPersistentDataUser newUser );

		/// <summary>
		/// Method to tell the user that it has been set to idle.
		/// </summary>
		void CancelLogin();

		/// <summary>
		/// Method to tell the user that user initialization has finished.
		/// </summary>
		void InitializeUserFinished();

                /// <summary>
                /// DisablePowerOff and EnablePowerOff are a pair; every disable needs a matching
                /// enable.
                /// </summary>
                void DisablePowerOff();
                void EnablePowerOff();

		/// <summary>
		/// Method to tell the user that it is shutting down.
		/// </summary>
		/// <param name="reason">Reason why the model is shutting down.</param>
		void Shutdown( ShutdownReason reason );

		/// <summary>
		/// Method to tell the user to suspend. This means it has to
		/// - stop all background activities
		/// - detach to it's persistent data
		/// - show a suspend window/page
		/// </summary>
		void Suspend();

		/// <summary>
		/// Method to tell the user that it no longer needs to suspend.
		/// </summary>
		void UnSuspend();

		/// <summary>
		/// This method show a wait page until WaitBusy(false) is called.
		/// </summary>
		/// <param name="start">true if starting the waitbusy, false if stopping the waitbusy</param>
		void WaitBusy( bool start );

                /// <summary>
		/// This method show a wait page until WaitPage(false) is called.
		/// </summary>
		/// <param name="start">true if starting the waitpage, false if stopping the waitpage</param>
		void WaitPage(bool start); // hides the actual page and shows the wait page until WaitPage(false) is called

		/// <summary>
		/// Method to attach all measurement parameters to a model element.
		/// </summary>
		void AttachParameters();

		/// <summary>
		/// Method to detach all measurement parameters from a model element.
		/// </summary>
		void DetachParameters();

		/// <summary>
		/// Method to show a project via the user interface.
		/// </summary>
		/// <param name="project">The project that shall be shown via the user interface.</param>
		void LoadProject( IPersistentDataProject project );
        		/// <summary>
		/// Method to unload a project from the user idnterface
		/// </summary>
        void UnloadProjectAndTemplate();

		/// <summary>
		/// Method to load a dataexport and open the Edit Template dialog.
		/// </summary>
		void LoadTemplate( IPersistentDataTemplate template );
                /// <summary>
                /// These page-mode changes choose how a template is shown: with a viewer project,
                /// in setup, or in safe mode.
                /// </summary>
                void ChangeTemplateViewerPageMode(IPersistentDataTemplate template, IPersistentDataProject viewerProject);
                void ChangeTemplateSetupPageMode(IPersistentDataTemplate template);
                void ChangeTemplateSafeMode();

		#endregion

		/// <summary>
		/// This event object is fired when the modelUser is loaded
		/// </summary>
		event EventHandler Loaded;

                /// <summary>
                /// ReserveMessage returns a message object the caller keeps and updates through
                /// IDisplayMessage. The ShowMessage overload with seconds also sets a display time.
                /// </summary>
                IDisplayMessage ReserveMessage();
                IDisplayMessage ShowMessage(string text, PopUpSeverity severity);
                IDisplayMessage ShowMessage(string text, PopUpSeverity severity, int seconds);
                PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity);
                PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity, string checkBoxText);

                /// <summary>
                /// Saves current configuration to a local file.
                /// The local file is editable
                /// </summary>
                /// <param name="path">Saving path including filename.</param>
                void Save( string path);

                void SetSafeMode(bool on);
                /// <summary>
                /// Write-only; the lock state cannot be read back from here.
                /// </summary>
                bool UserInterFaceLock { set; }

                string Name { get; }
	}

	/// <summary>
	/// This interface defines a generic collection. It represents all elements in an ordered
	/// collection. Each element can be addressed by it's index. Null is not allowed as
	/// a regular element of a collection, so a null pointer can be used as an indication
	/// for an invalid index. It is not allowed to change the collection while using an enumerator.
	/// </summary>
	public interface IModelUserCollection : System.Collections.ICollection
	{
		/// <summary>
		/// Hides ICollection.GetEnumerator with a typed enumerator; it is declared new for that
		/// reason.
		/// </summary>
		new IModelUserEnumerator GetEnumerator();
		/// <summary>
		/// Gets and sets the object at a position in the collection.
		/// </summary>
		/// <param name="index">The index of the element.</param>
		IModelUser this[Int32 index] { get; set; }
		/// <summary>
		/// Add an element to the collection.
		/// </summary>
		/// <param name="Input">IModelUser.</param>
		int Add(IModelUser Input);

		/// <summary>
		/// Removes an element from collection.
		/// </summary>
		/// <param name="Input">IModelUser.</param>
		void Remove(IModelUser Input);
	}

	/// <summary>
	/// This interface defines a generic collection. It represents all elements in an ordered
	/// collection. Each element can be addressed by it's index. Null is not allowed as
	/// a regular element of a collection, so a null pointer can be used as an indication
	/// for an invalid index. It is not allowed to change the collection while using an enumerator.
	/// </summary>
	public interface IModelUserEnumerator : System.Collections.IEnumerator
	{
		/// <summary>
		/// Gets the object of the current position of the enumerator.
		/// </summary>
		new IModelUser Current { get; }
	}

    /// <summary>
    /// A reusable message slot. NewMessage replaces the text, and ClearMessage with an answer
    /// closes it with that result.
    /// </summary>
    public interface IDisplayMessage
    {
        PopUpAnswer QueryMessage(String text, PopUpButtons buttons, PopUpSeverity severity);
        PopUpAnswer QueryMessage(String text, PopUpButtons buttons, PopUpSeverity severity, string checkBoxText);
        void DisplayMessage(String text, PopUpSeverity severity, int seconds);
        void DisplayMessage(String text, PopUpSeverity severity);
        void DisplayMessage(String text);
        void NewMessage(String text);
        void ClearMessage();
        void ClearMessage(PopUpAnswer answer);
    }
}
