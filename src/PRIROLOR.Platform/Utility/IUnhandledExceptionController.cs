/*
 * Exposes read-only state for showing an unhandled exception report. It holds the application
 * name, text and icon, a mail address, a picture, screen captures, text blocks for details, failed
 * loads, special events and traces, and the exception itself. Active, Enabled and Visible each
 * answer for one UnhandledExceptionElement. Save persists the report either with or without a
 * path.
 */
using System.ComponentModel;
using System.Drawing;

namespace PRIROLOR.Platform.Utility
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IUnhandledExceptionController : INotifyPropertyChanged
    {
        string ApplicationName { get; }
        string ApplicationText { get; }
        string DetailsText { get; }
        string FailedLoadsText { get; }
        Icon Icon { get; }
        bool IsTopLevel { get; }
        string MailAddress { get; }
        Image Picture { get; }
        Bitmap[] ScreenCaptures { get; }
        string SpecialEventsText { get; }
        string TracesText { get; }
        IUnhandledException UnhandledException { get; }

        bool Active(UnhandledExceptionElement element);
        bool Enabled(UnhandledExceptionElement element);
        void Save();
        void Save(string path);
        bool Visible(UnhandledExceptionElement element);
    }
}
