/*
 * Declares the settable model behind unhandled exception reporting. It holds the application name,
 * text, icon and picture, the mail address, the text blocks and an AutoSave flag. For each
 * UnhandledExceptionElement it offers a getter and a setter for the active, enabled and visible
 * state. Register and Unregister pair up, and IsRegistered reports which one last applied.
 * SetException supplies the exception and its terminating flag, and ShowDialog displays the report
 * over an owner window. Reporting is announced through the UnhandledExceptionReporting and
 * UnhandledExceptionReported events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.Platform.Utility
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IUnhandledExceptionModel : INotifyPropertyChanged
    {
        event EventHandler UnhandledExceptionReporting;
        event EventHandler UnhandledExceptionReported;

        string ApplicationName { get; set; }
        string ApplicationText { get; set; }
        bool AutoSave { get; set; }
        string DetailsText { get; set; }
        /// <summary>
        /// FailedLoadsText and SpecialEventsText are read-only here, while DetailsText and
        /// TracesText can also be set.
        /// </summary>
        string FailedLoadsText { get; }
        bool HandlingException { get; }
        Icon Icon { get; set; }
        bool IsRegistered { get; }
        string MailAddress { get; set; }
        Image Picture { get; set; }
        string SpecialEventsText { get; }
        string TracesText { get; set; }
        IUnhandledException UnhandledException { get; }

        bool Active(UnhandledExceptionElement element);
        bool Enabled(UnhandledExceptionElement element);
        bool Register();
        void Save();
        [Obsolete("Cannot save error information to a specific path - method has never been implemented, and shouldn't be used")]
        void Save(string path);
        void SetActive(UnhandledExceptionElement element, bool active);
        void SetEnabled(UnhandledExceptionElement element, bool enabled);
        void SetException(Exception exception, bool isTerminating);
        void SetVisible(UnhandledExceptionElement element, bool visible);
        void ShowDialog(IWin32Window owner);
        void Unregister();
        bool Visible(UnhandledExceptionElement element);
    }
}
