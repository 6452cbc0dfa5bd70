/*
 * Defines the settings a report form takes: details text, mail address, application picture and
 * the exception, an enable flag and a visible flag for each of details, send mail and restart, and
 * the SendMail and RestartApplication flags.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// ComVisible(false) keeps the interface out of COM type-library export, even though a fixed
    /// Guid and IUnknown interface type are also declared.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("93A594DF-248D-48c0-A8E0-F02147C4F220")]
    public interface IUnhandledExceptionForm
    {
        string DetailsText { get; set; }
        bool EnableDetails { get; set; }
        bool EnableSendMail { get; set; }
        bool EnableRestart { get; set; }
        string MailAddress { get; set; }
        Image PictureApplication { get; set; }
        bool RestartApplication { get; set; }
        bool SendMail { get; set; }
        /// <summary>
        /// This property uses the concrete UnhandledException class instead of IUnhandledException,
        /// which the other interfaces use.
        /// </summary>
        UnhandledException UnhandledException { get; set; }
        bool VisibleDetails { get; set; }
        bool VisibleSendMail { get; set; }
        bool VisibleRestart { get; set; }
    }
}
