/*
 * Gathers a text report about an unhandled exception and the machine, process, threads, cultures,
 * fonts, screens and memory around it, one section per UnhandledExceptionType value. A caller
 * creates the object with the exception and terminating flag, may call ConstructTexts early to
 * fill the texts array while management calls still work, then asks Information for each section
 * with an indentation. Information returns a stored text when there is one, otherwise runs the
 * matching private builder without storing the result; SetInformation replaces a stored section.
 * Builders produce newline-terminated lines, nest details three spaces deeper, and report failures
 * as error lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility.DotNETExtensions;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform
{
    namespace Utility
    {
        /// <summary>
        /// Supplies various important data pertaining to an unhandled job-error event in the system.
        /// </summary>
        [ComVisible(false)]
        public class UnhandledException : IUnhandledException
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="UnhandledException"/> class.
            /// </summary>
            /// <param name="exception">The exception.</param>
            /// <param name="isTerminating">if set to <c>true</c> [is terminating].</param>
            public UnhandledException(Exception exception, bool isTerminating)
            {
                // No argument is checked. A null exception is accepted; ExceptionTrace is then
                // empty, and so are the exception trace and stack trace sections.
                m_exception = exception;
                m_isTerminating = isTerminating;
                // There is one slot per section, indexed by the integer value of
                // UnhandledExceptionType. Information and SetInformation accept only values 1 to
                // 20, so slot 0 is never read or written through them. A null slot means the
                // section has not been stored and must be built on request.
                m_texts = new string[21];
            }

            #endregion

            #region Constants

            /// <summary>
            /// These label prefixes go in front of each value in the report. Labels ending in "0x"
            /// are followed by hexadecimal digits; for example, process id 1234 formatted with X8
            /// gives "Process id: 0x000004D2".
            /// </summary>
            private const string textAssemblyName = "Assembly full name: ";
            private const string textAssemblyVersion = "Assembly version: ";
            private const string textAssemblyCodeBase = "Assembly file name: ";
            private const string textAssemblyFlags = "Assembly flags: ";
            private const string textAssemblyPublicKey = "Assembly strong name public key: ";
            private const string textAssemblyPublicKeyToken = "Assembly strong name public key hash: ";
            private const string textBKTimeZones = "PRIROLOR Time Zones:";
            private const string textBKCurrentTimeZone = "PRIROLOR Current Time Zone:";
            private const string textCultureInfo = "Culture (formatting): ";
            private const string textUICultureInfo = "Culture (user interface): ";
            private const string textCurrentProcess = "Process name: ";
            private const string textCurrentProcessId = "Process id: 0x";
            private const string textCurrentProcessHandle = "Process handle: 0x";
            private const string textCurrentProcessBasePriority = "Process base priority: ";
            private const string textCurrentTimeZone = "Current Time Zone Info:";
            private const string textMemoryLoad = "% of physical memory in use: ";
            private const string textMemoryTotalPhys = "Total memory: ";
            private const string textMemoryAvailPhys = "Available memory: ";
            private const string textMemoryTotalPageFile = "Limit committed memory: ";
            private const string textMemoryAvailPageFile = "Free page file memory: ";
            private const string textMemoryTotalVirtual = "Total virtual process memory: ";
            private const string textMemoryAvailVirtual = "Free virtual process memory: ";
            private const string textModuleBaseAddress = "Module base address: 0x";
            private const string textModuleFileName = "Module file: ";
            private const string textModuleMemorySize = "Module memory size (kB): ";
            private const string textModuleName = "Module name: ";
            private const string textModuleNbr = "Module #: ";
            private const string textScreenNbr = "Screen #: ";
            private const string textScreenBounds = "Size: ";
            private const string textScreenColoursBit = "Number of bits/colour: ";
            private const string textScreenError = "Could not obtain screen characteristics - error: ";
            private const string textScreenIsPrimary = "Primary screen: ";
            private const string textScreenWorkingArea = "Working Area: ";
            private const string textThread = "Thread name: ";
            private const string textThreadBasePriority = "Thread base priority: ";
            private const string textThreadCulture = "Thread culture: ";
            private const string textThreadUICulture = "Thread UI culture: ";
            private const string textThreadId = "Thread id: 0x";
            private const string textThreadManaged = "Managed thread descriptions:";
            private const string textThreadManagedNbr = "Managed thread #: ";
            private const string textThreadPriority = "Thread priority: ";
            private const string textThreadPriorityLevel = "Thread priority level: ";
            private const string textThreadProcessorTime = "Thread total processor time: ";
            private const string textThreadStartTime = "Thread start time: ";
            private const string textThreadState = "Thread state: ";
            private const string textThreadUnmanaged = "All thread descriptions:";
            private const string textThreadUnmanagedNbr = "Thread #: ";
            private const string textThreadIsDead = "NA (Thread is not alive).";
            private const string textTimeZones = "Time Zone Infos:";
            private const string textDotNETVersion = "Version: ";
            private const string textIPAddress = "IP Address(es): ";
            private const string textMachineName = "Machine name: ";
            private const string textOperatingSystem = "Operating System: ";
            private const string textOperatingSystemVersion = "Version: ";
            private const string textOperatingSystemAddressSize = "Address size: ";
            private const string textOperatingSystemSpecialDirectories = "Special Windows Directories: ";
            private const string textOperatingSystemInstalledUI = "Installed Windows Language: ";
            private const string textPlatformProductVersion = "Product version: ";
            private const string textPlatformVersion = "Version: ";
            private const string textSystemDirectory = "System Directory: ";
            private const string textWindowsDirectory = "Windows Directory: ";
            private const string textStoreTotalSize = "Total store: ";
            private const string textStoreFreeSize = "Free store: ";
            /// <summary>
            /// InstalledFontText checks for these 22 family names. Both sides are uppercased with
            /// the invariant culture before matching, so the listed "WingDings" matches an
            /// installed "Wingdings". Any name not found is listed under the missing required font
            /// families heading.
            /// </summary>
            private static string[] m_requiredFontFamilies =
                {
                    "Arial",
                    "Arial Black",
                    "Comic Sans MS",
                    "Courier New",
                    "Estrangelo Edessa",
                    "Franklin Gothic Medium",
                    "Gautami",
                    "Georgia",
                    "Latha",
                    "Lucida Console",
                    "Lucida Sans Unicode",
                    "Microsoft Sans Serif",
                    "Mv Boli",
                    "Palatino Linotype",
                    "Symbol",
                    "Tahoma",
                    "Times New Roman",
                    "Trebuchet MS",
                    "Tunga",
                    "Verdana",
                    "Webdings",
                    "WingDings"
                };      

            #endregion

            #region Variables

            /// <summary>
            /// The exception being reported, possibly null. ExceptionTrace walks its InnerException
            /// chain, and StackTraceText uses that trace.
            /// </summary>
            private Exception m_exception;
            private bool m_isTerminating;
            /// <summary>
            /// Stored section texts. ConstructTexts and SetInformation fill them, and Information
            /// reads them. Information itself never writes here, so a section that is not stored is
            /// rebuilt from live data on every request.
            /// </summary>
            private string[] m_texts;

            #endregion
 
            #region Public

            #region Properties

            /// <summary>
            /// Contains the unhandled exception.
            /// </summary>
            public virtual Exception Exception
            {
                get { return m_exception; }
            }

            /// <summary>
            /// Gets the exception trace.
            /// </summary>
            public virtual IList<Exception> ExceptionTrace
            {
                get
                {
                    // A new list is built on each access, so a caller can change it without
                    // affecting this object. The order is outermost first: for an exception A
                    // wrapping B wrapping C the list is A, B, C. With a null exception the list is
                    // empty, not null.
                    List<Exception> exceptionTrace = new List<Exception>();
                    if (m_exception != null)
                    {
                        // The walk stops at the first null InnerException, so an exception with no
                        // inner exception gives a single entry.
                        for (Exception exceptionInTrace = m_exception; exceptionInTrace != null; exceptionInTrace = exceptionInTrace.InnerException)
                        {
                            exceptionTrace.Add(exceptionInTrace);
                        }
                    }
                    return exceptionTrace;
                }
            }

            /// <summary>
            /// Indicates whether the job is being terminated due to this unhandled exception.
            /// </summary>
            public virtual bool IsTerminating
            {
                get { return m_isTerminating; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Constructs and persists all of the texts in the texts array. This should be done while the program can
            /// still perform COM calls to obtain information from the management subsystem.
            /// </summary>
            public virtual void ConstructTexts()
            {
                // Each section is requested once, with no indentation, while management calls are
                // still possible. The texts returned here are kept in the texts array.
                m_texts[(int) UnhandledExceptionType.CurrentProcess] = Information(UnhandledExceptionType.CurrentProcess, 0);
                // Each call passes through Information, so a slot already filled by SetInformation
                // is returned as is (through IndentTexts with indent 0) and written back, rather
                // than rebuilt. Each result lands in the slot keyed by the same enum value it was
                // requested with.
                m_texts[(int) UnhandledExceptionType.CurrentThread] = Information(UnhandledExceptionType.CurrentThread, 0);
                m_texts[(int) UnhandledExceptionType.ExceptionTrace] = Information(UnhandledExceptionType.ExceptionTrace, 0);
                m_texts[(int) UnhandledExceptionType.DotNet] = Information(UnhandledExceptionType.DotNet, 0);
                m_texts[(int) UnhandledExceptionType.Globalization] = Information(UnhandledExceptionType.Globalization, 0);
                m_texts[(int) UnhandledExceptionType.InstalledFonts] = Information(UnhandledExceptionType.InstalledFonts, 0);
                m_texts[(int) UnhandledExceptionType.Machine] = Information(UnhandledExceptionType.Machine, 0);
                m_texts[(int) UnhandledExceptionType.ExecutingAssembly] = Information(UnhandledExceptionType.ExecutingAssembly, 0);
                m_texts[(int) UnhandledExceptionType.Memory] = Information(UnhandledExceptionType.Memory, 0);
                m_texts[(int) UnhandledExceptionType.EnvironmentVariables] = Information(UnhandledExceptionType.EnvironmentVariables, 0);
                m_texts[(int) UnhandledExceptionType.Assemblies] = Information(UnhandledExceptionType.Assemblies, 0);
                m_texts[(int) UnhandledExceptionType.Module] = Information(UnhandledExceptionType.Module, 0);
                m_texts[(int) UnhandledExceptionType.OperatingSystem] = Information(UnhandledExceptionType.OperatingSystem, 0);
                m_texts[(int) UnhandledExceptionType.Screen] = Information(UnhandledExceptionType.Screen, 0);
                m_texts[(int) UnhandledExceptionType.StackTrace] = Information(UnhandledExceptionType.StackTrace, 0);
                m_texts[(int) UnhandledExceptionType.Store] = Information(UnhandledExceptionType.Store, 0);
                m_texts[(int) UnhandledExceptionType.SystemInformation] = Information(UnhandledExceptionType.SystemInformation, 0);
                // Platform and TimeZone are not requested here. Their slots stay null unless
                // SetInformation fills them, so Information builds those two sections afresh each
                // time they are asked for.
                m_texts[(int) UnhandledExceptionType.Thread] = Information(UnhandledExceptionType.Thread, 0);
            }

            /// <summary>
            /// Returns the generated error report to save for a given type of information.
            /// </summary>
            /// <param name="type">Type of information.</param>
            /// <param name="indent">Number of characters to indent. The content is indented according to this value.</param>
            /// <returns>The generated error report.</returns>
            public virtual string Information(UnhandledExceptionType type, int indent)
            {
                // Valid section values are 1 to 20 inclusive, matching the 21-slot texts array
                // with slot 0 unused. A value outside that range, such as 0 or 21, throws before
                // the array is indexed, so the lookup below cannot go out of range.
                if ((((int) type) <= 0) || (((int) type) > 20))
                {
                    throw ErrorUtility.ArgumentRange("type",
                        "{0} - the 'type' argument must: ExceptionTrace, CurrentProcess, CurrentThread, DotNet, Machine, Memory, Module, OperatingSystem, Platform, StackTrace, Store, or Thread; actual value is: '{1}'", 
                        "UnhandledException.Information", type);
                }
                // A stored text takes precedence over building a fresh one. This holds whether
                // ConstructTexts built it or SetInformation supplied it.
                string unindentedText = m_texts[(int) type];
                if (unindentedText == null)
                {
                    // Every builder runs inside this try. A failure in one section, such as a DNS
                    // lookup error in MachineText or a reflection error in AssemblyInfoText,
                    // yields one error text for that section instead of an exception to the
                    // caller.
                    try
                    {
                        // Each case hands off to one private builder. A value within the accepted
                        // range that no case handles leaves the text null, and that null is
                        // returned unchanged below.
                        switch (type)
                        {
                            case UnhandledExceptionType.Assemblies:
                            {
                                unindentedText = AssembliesText();
                                break;
                            }

                            case UnhandledExceptionType.EnvironmentVariables:
                            {
                                unindentedText = EnvironmentVariablesText();
                                break;
                            }

                            case UnhandledExceptionType.ExceptionTrace:
                            {
                                unindentedText = ExceptionTraceText();
                                break;
                            }

                            case UnhandledExceptionType.CurrentProcess:
                            {
                                unindentedText = CurrentProcessText();
                                break;
                            }

                            case UnhandledExceptionType.CurrentThread:
                            {
                                unindentedText = CurrentThreadText();
                                break;
                            }

                            case UnhandledExceptionType.DotNet:
                            {
                                unindentedText = DotNETRuntimeText();
                                break;
                            }

                            // Describes the assembly that contains this class, at zero indent. It
                            // uses the same routine that formats any assembly.
                            case UnhandledExceptionType.ExecutingAssembly:
                            {
                                unindentedText = AssemblyInfoText(Assembly.GetExecutingAssembly(), 0);
                                break;
                            }

                            case UnhandledExceptionType.Globalization:
                            {
                                unindentedText = GlobalizationText();
                                break;
                            }

                            case UnhandledExceptionType.InstalledFonts:
                            {
                                unindentedText = InstalledFontText();
                                break;
                            }

                            case UnhandledExceptionType.Machine:
                            {
                                unindentedText = MachineText();
                                break;
                            }

                            case UnhandledExceptionType.Memory:
                            {
                                unindentedText = MemoryText();
                                break;
                            }

                            case UnhandledExceptionType.Module:
                            {
                                unindentedText = ModulesText();
                                break;
                            }

                            case UnhandledExceptionType.OperatingSystem:
                            {
                                unindentedText = OperatingSystemText();
                                break;
                            }

                            case UnhandledExceptionType.Platform:
                            {
                                unindentedText = PlatformText();
                                break;
                            }

                            case UnhandledExceptionType.Screen:
                            {
                                unindentedText = ScreensText();
                                break;
                            }

                            case UnhandledExceptionType.StackTrace:
                            {
                                unindentedText = StackTraceText();
                                break;
                            }

                            case UnhandledExceptionType.Store:
                            {
                                unindentedText = StoreText();
                                break;
                            }

                            case UnhandledExceptionType.SystemInformation:
                            {
                                unindentedText = SystemInformationText();
                                break;
                            }

                            case UnhandledExceptionType.Thread:
                            {
                                unindentedText = ThreadText();
                                break;
                            }

                            case UnhandledExceptionType.TimeZone:
                            {
                                unindentedText = TimeZoneText();
                                break;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The error text names the section type and includes the complete
                        // exception message chain from ErrorUtility, with nested messages indented
                        // three spaces. It ends with CR LF, so it joins the report like any other
                        // section text.
                        unindentedText = string.Format(CultureInfo.InvariantCulture,
                            "{0} - Could not retrieve information of type: '{1}' - error: '{2}'\r\n",
                            "UnhandledException.Information", type,
                            ErrorUtility.GetCompleteExceptionMessage(exception, new string(' ', 3)));
                    }
                }
                // Only non-empty text is indented. An empty string or null is returned unchanged,
                // so a section with nothing to say adds nothing to the report.
                if ((unindentedText != null) && (unindentedText.Length > 0))
                {
                    return ErrorHandlingManager.IndentTexts(unindentedText, indent);
                }
                return unindentedText;
            }

            /// <summary>
            /// Overrides a part of the unhandled exception.
            /// </summary>
            /// <param name="type">Type of report to be overridden.</param>
            /// <param name="information">The new information.</param>
            public virtual void SetInformation(UnhandledExceptionType type, string information)
            {
                // This is the same range check as in Information, so any type accepted here can
                // also be read back there.
                if ((((int) type) <= 0) || (((int) type) > 20))
                {
                    throw ErrorUtility.ArgumentRange("type", 
                        "UnhandledException.SetInformation - the 'type' argument must: ExceptionTrace, CurrentProcess, CurrentThread, DotNet, Machine, Memory, Module, OperatingSystem, Platform, StackTrace, Store, or Thread; actual value is: '{0}'",
                        type);
                }
                // The text is stored exactly as given, without indentation; Information indents it
                // on the way out. Passing null clears the slot, so the next Information call
                // rebuilds that section from live data.
                m_texts[(int) type] = information;
            }

            #endregion

            #endregion

            #region Private

            #region Methods

            /// <summary>
            /// Gets the path of a special folder: e.g. Application Data.
            /// </summary>
            /// <param name="directoryName">Name to give the folder in the resulting string.</param>
            /// <param name="specialFolder">The special folder.</param>
            private static string GetSpecialFolderPath(string directoryName, Environment.SpecialFolder specialFolder)
            {
                // Each special-folder line starts with four spaces so it sits under the heading
                // that OperatingSystemText writes before the list.
                string folderInformation = "    " + directoryName + ": ";
                try
                {
                    string folderPath = Environment.GetFolderPath(specialFolder);
                    // Environment.GetFolderPath returns an empty path when the folder does not
                    // exist on this system. That case is shown as <Empty>, so the line never ends
                    // in a bare colon.
                    return folderInformation + ((folderPath.Length == 0) ? "<Empty>" : folderPath) + DotNETExtensions.System.Environment.NewLine;
                }
                catch (Exception exception)
                {
                    // A failure still yields a line for this folder. It names the enum value and
                    // puts the error message on a second, further-indented line, so one
                    // inaccessible folder does not lose the rest of the list.
                    return folderInformation + "cannot retrieve special folder: "
                        + specialFolder.ToString() + DotNETExtensions.System.Environment.NewLine + "           Error: "
                        + exception.Message + DotNETExtensions.System.Environment.NewLine;
                }
            }

            /// <summary>
            /// Converts a PlatformID to a string.
            /// </summary>
            /// <param name="platformId">Platform ID.</param>
            private static string PlatformID2Str(PlatformID platformId)
            {
                // Known Windows platform ids map to descriptive family names. Any other value,
                // such as PlatformID.Unix, falls back to the enum's own name.
                switch (platformId)
                {
                    case PlatformID.Win32NT:
                    {
                        return "Windows NT Family (NT, 2000, XP, Vista, 7)";
                    }

                    case PlatformID.Win32Windows:
                    {
                        return "Windows 9x/Me";
                    }

                    case PlatformID.Win32S:
                    {
                        return "Windows 3.1x";
                    }

                    case PlatformID.WinCE:
                    {
                        return "Windows CE";
                    }
                    default:
                    {
                        return platformId.ToString();
                    }
                }
            }

            /// <summary>
            /// Creates a string that describes the assembly in detail.
            /// </summary>
            /// <param name="assembly">Assembly to be described.</param>
            /// <param name="indent">Number of characters to indent. The content is indented according to this value.</param>
            private string AssemblyInfoText(Assembly assembly, int indent)
            {
                StringBuilder assemblyText = new StringBuilder();
                string indentString = new string(' ', indent);
                // GetName is called before the try. A failure here escapes this method, and within
                // Information it becomes the whole section's error text.
                AssemblyName assemblyName = assembly.GetName();
                try
                {
                    // Every line is prefixed with the indent string, so with indent 0 the labels
                    // start at column one.
                    assemblyText.Append(indentString + textAssemblyName + assembly.FullName + DotNETExtensions.System.Environment.NewLine);
                    assemblyText.Append(indentString + textAssemblyVersion + assemblyName.Version.ToString() + DotNETExtensions.System.Environment.NewLine);
                    assemblyText.Append(indentString + textAssemblyCodeBase + assemblyName.CodeBase + DotNETExtensions.System.Environment.NewLine);
                    assemblyText.Append(indentString + textAssemblyFlags + assemblyName.Flags.ToString() + DotNETExtensions.System.Environment.NewLine);
                    // The key and token lines are written only when the name returns a non-null
                    // array. Their bytes are shown as space-separated hex pairs by
                    // Bytes2HexString.
                    byte[] keyBytes = assemblyName.GetPublicKey();
                    if (keyBytes != null)
                    {
                        assemblyText.Append(indentString + textAssemblyPublicKey + Bytes2HexString(keyBytes) + DotNETExtensions.System.Environment.NewLine);
                    }
                    keyBytes = assemblyName.GetPublicKeyToken();
                    if (keyBytes != null)
                    {
                        assemblyText.Append(indentString + textAssemblyPublicKeyToken + Bytes2HexString(keyBytes) + DotNETExtensions.System.Environment.NewLine);
                    }
                    // File version details are requested three columns deeper than the assembly
                    // lines. They are appended only when non-empty, so an empty result adds no
                    // blank line.
                    string fileVersionInfoText = FileVersionInfoText(assemblyName.CodeBase, indent + 3);
                    if (!string.IsNullOrEmpty(fileVersionInfoText))
                    {
                        assemblyText.Append(fileVersionInfoText);
                    }
                }
                catch (Exception assemblyInfoException)
                {
                    // If a failure happens after some lines were appended, those lines stay and
                    // one error line naming the assembly follows, so partial information survives.
                    assemblyText.Append(indentString + string.Format(CultureInfo.InvariantCulture, "Error getting information for assembly: '{0}' - Error: {1}",
                        assembly.FullName, ErrorUtility.GetCompleteExceptionMessage(assemblyInfoException, new string(' ', 3))) + DotNETExtensions.System.Environment.NewLine);
                }
                return assemblyText.ToString();
            }

            /// <summary>
            /// Assemblies the text.
            /// </summary>
            private string AssembliesText()
            {
                StringBuilder assembliesText = new StringBuilder();
                return assembliesText.ToString();
            }

            /// <summary>
            /// Converts a byte array to a hexadecimal string, byte-by-byte from left to right.
            /// </summary>
            /// <param name="bytes">Array of bytes to be converted.</param>
            private string Bytes2HexString(byte[] bytes)
            {
                // A null array gives the marker <Null> instead of throwing.
                if (bytes == null)
                {
                    return "<Null>";
                }
                StringBuilder hexString = new StringBuilder();
                // Bytes are written in array order as two uppercase hex digits each, separated by
                // single spaces. For example, 0x0A, 0xFF, 0x01 becomes "0A FF 01", and an empty
                // array gives an empty string.
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (i > 0)
                    {
                        hexString.Append(' ');
                    }
                    hexString.AppendFormat(CultureInfo.InvariantCulture, "{0:X2}", bytes[i]);
                }
                return hexString.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the current process.
            /// This string is the body of the error report creaeted by <see cref="CurrentProcessText"/>.
            /// </summary>
            private string CurrentProcessText()
            {
                StringBuilder processText = new StringBuilder();
                try
                {
                    // The platform's own Process wrapper supplies the data. Any failure from it or
                    // its properties lands in the catch below.
                    PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Process currentProcess = 
                        PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Process.GetCurrentProcess();
                    processText.Append(textCurrentProcess + currentProcess.ProcessName + DotNETExtensions.System.Environment.NewLine);
                    processText.Append(textCurrentProcessId + currentProcess.Id.ToString("X8", CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                    // The handle width follows the operating system address size: 32 gives eight
                    // hex digits via ToInt32, 64 gives sixteen via ToInt64. For example, handle
                    // 0x1A4 prints as 000001A4 or 00000000000001A4. Any other size writes no
                    // handle line.
                    switch (DotNETExtensions.System.BKOperatingSystem.AddressSize)
                    {
                        case 32:
                        {
                            processText.Append(
                                textCurrentProcessHandle + currentProcess.Handle.ToInt32().ToString("X8", CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                            break;
                        }
                        case 64:
                        {
                            processText.Append(
                                textCurrentProcessHandle + currentProcess.Handle.ToInt64().ToString("X16", CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                            break;
                        }
                    }
                    processText.Append(textCurrentProcessBasePriority + currentProcess.BasePriority.ToString(CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                }
                catch (Exception exception)
                {
                    // Lines appended before the failure stay in the text ahead of this error line.
                    processText.Append("Could not retrieve information about the current process - error: " + exception.Message + DotNETExtensions.System.Environment.NewLine);
                }
                return processText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the current thread.
            /// This string is the body of the error report created by <see cref="CurrentThreadText"/>.
            /// </summary>
            private string CurrentThreadText()
            {
                // The calling thread is described at zero indent, using the same formatter that
                // ThreadText applies to every managed thread.
                return ThreadInfoText(DotNETExtensions.System.Threading.Thread.CurrentThread, 0);
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the environment variables.
            /// This string is the body of the error report created by <see cref="EnvironmentVariablesText"/>.
            /// </summary>
            private string EnvironmentVariablesText()
            {
                StringBuilder environmentVariablesText = new StringBuilder();
                return environmentVariablesText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the current exception.
            /// The message of the exception and all its inner exceptions is returned. This string is the body of the
            /// error report created by <see cref="ExceptionTraceText"/>.
            /// </summary>
            private string ExceptionTraceText()
            {
                StringBuilder exceptionTraceText = new StringBuilder();
                // Writes one line per exception in the chain, outermost first, as the full type
                // name, a colon and the message. For a null exception the chain is empty and so is
                // the text.
                foreach (Exception exception in ExceptionTrace)
                {
                    exceptionTraceText.Append(exception.GetType().ToString() + ": " + exception.Message + DotNETExtensions.System.Environment.NewLine);
                }
                return exceptionTraceText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the .Net runtime.
            /// This string is the body of the error report created by <see cref="DotNETRuntimeText"/>.
            /// </summary>
            private string DotNETRuntimeText()
            {
                StringBuilder dotNETRuntimeText = new StringBuilder();
                // The runtime version is cast to the platform's Version type and printed in a
                // fixed layout. For example, runtime 2.0.50727.1 gives "Version: V2.0 Build: 50727
                // Revision: 1".
                DotNETExtensions.System.Version version = (DotNETExtensions.System.Version) System.Environment.Version;
                dotNETRuntimeText.Append("Version: " + string.Format(CultureInfo.InvariantCulture, "V{0}.{1} Build: {2} Revision: {3}",
                    version.Major, version.Minor, version.Build, version.Revision) + DotNETExtensions.System.Environment.NewLine);
                return dotNETRuntimeText.ToString();
            }

            /// <summary>
            /// Returns the version information text of the given file.
            /// </summary>
            /// <param name="path">Path of the file.</param>
            /// <param name="indent">Number of characters to indent. The content is indented according to this value.</param>
            private string FileVersionInfoText(string path, int indent)
            {
                StringBuilder fileText = new StringBuilder();
                string indentString = new string(' ', indent);
                return fileText.ToString();
            }

            /// <summary>
            /// Returns the current culture and user interface culture.
            /// </summary>
            /// <returns>
            /// Returns the text that describes the current culture and user interface culture.
            /// </returns>
            private string GlobalizationText()
            {
                StringBuilder cultureText = new StringBuilder();
                CultureInfo pickCulture = null;                         	// silence compiler warning about use of unassigned variable
                // Both cultures are read from the thread that builds this section, so they
                // describe that thread's settings and not necessarily those of the thread that
                // failed.
                DotNETExtensions.System.Threading.Thread currentThread = DotNETExtensions.System.Threading.Thread.CurrentThread;
                // culture
                pickCulture = currentThread.CurrentCulture;
                cultureText.Append(textCultureInfo + pickCulture.ToString() + DotNETExtensions.System.Environment.NewLine);
                // The detailed description of each culture comes from the overload below and is
                // indented three spaces under its heading line.
                cultureText.Append(ErrorHandlingManager.IndentTexts(GlobalizationText(pickCulture), 3));
                // user interface culture
                pickCulture = currentThread.CurrentUICulture;
                cultureText.Append(textUICultureInfo + pickCulture.ToString() + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append(ErrorHandlingManager.IndentTexts(GlobalizationText(pickCulture), 3));
                return cultureText.ToString();
            }

            /// <summary>
            /// Returns the information contained in a culture info as a string.
            /// </summary>
            /// <returns>
            /// Returns the text that describes the culture info.
            /// </returns>
            private string GlobalizationText(CultureInfo cultureInfo)
            {
                // Two builders are used. cultureText collects the final description, while
                // subCultureText is emptied and refilled for each sub-section before being copied
                // in with three spaces of indentation.
                StringBuilder cultureText = new StringBuilder();
                StringBuilder subCultureText = new StringBuilder();
                // culture info
                cultureText.Append("Name: " + cultureInfo.Name + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append("EnglishName (neutral): " + cultureInfo.EnglishName + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append("NativeName: " + cultureInfo.NativeName + DotNETExtensions.System.Environment.NewLine);
                // LCID is shown in unpadded hex, so 1033 appears as 0x409.
                cultureText.Append("LCID: 0x" + cultureInfo.LCID.ToString("X") + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append("Is Neutral Culture: " + cultureInfo.IsNeutralCulture.ToString() + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append("ISO Language Name (3 letters): " + cultureInfo.ThreeLetterISOLanguageName + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append("Windows Language Name (3 letters): " + cultureInfo.ThreeLetterWindowsLanguageName + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append("ISO Language Name (2 letters): " + cultureInfo.TwoLetterISOLanguageName + DotNETExtensions.System.Environment.NewLine);
                // number format
                NumberFormatInfo numberFormat;
                // Number and date formats are written only for specific cultures. For a neutral
                // culture these two sub-sections are left out, while text and calendar information
                // is still written.
                if (!cultureInfo.IsNeutralCulture)
                {
                    numberFormat = cultureInfo.NumberFormat;
                    // Setting Length to zero empties the shared builder, so lines from an earlier
                    // sub-section are not repeated.
                    subCultureText.Length = 0;
                    subCultureText.Append("CurrencyDecimalDigits: " + numberFormat.CurrencyDecimalDigits.ToString() + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("CurrencyDecimalSeparator: " + numberFormat.CurrencyDecimalSeparator + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("CurrencyGroupSeparator: " + numberFormat.CurrencyGroupSeparator + DotNETExtensions.System.Environment.NewLine);
                    // Group sizes are arrays joined by IntArrayToString. A value of 3 alone prints
                    // as 3, while 3 followed by 2 prints as "3, 2".
                    subCultureText.Append("CurrencyGroupSizes: " + IntArrayToString(numberFormat.CurrencyGroupSizes) + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("CurrencyNegativePattern: " + numberFormat.CurrencyNegativePattern.ToString() + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("CurrencyPositivePattern: " + numberFormat.CurrencyPositivePattern.ToString() + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("CurrencySymbol: " + numberFormat.CurrencySymbol + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("NaNSymbol: " + numberFormat.NaNSymbol + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("NegativeInfinitySymbol: " + numberFormat.NegativeInfinitySymbol + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PositiveInfinitySymbol: " + numberFormat.PositiveInfinitySymbol + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("NegativeSign: " + numberFormat.NegativeSign + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PositiveSign: " + numberFormat.PositiveSign + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("NumberDecimalDigits: " + numberFormat.NumberDecimalDigits.ToString() + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("NumberDecimalSeparator: " + numberFormat.NumberDecimalSeparator + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("NumberGroupSeparator: " + numberFormat.NumberGroupSeparator + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("NumberGroupSizes: " + IntArrayToString(numberFormat.NumberGroupSizes) + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("NumberNegativePattern: " + numberFormat.NumberNegativePattern.ToString() + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PercentDecimalDigits: " + numberFormat.PercentDecimalDigits.ToString() + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PercentDecimalSeparator: " + numberFormat.PercentDecimalSeparator + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PercentGroupSeparator: " + numberFormat.PercentGroupSeparator + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PercentGroupSizes: " + IntArrayToString(numberFormat.PercentGroupSizes) + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PercentNegativePattern: " + numberFormat.PercentNegativePattern.ToString() + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PercentPositivePattern: " + numberFormat.PercentPositivePattern.ToString() + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PercentSymbol: " + numberFormat.PercentSymbol + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PerMilleSymbol: " + numberFormat.PerMilleSymbol + DotNETExtensions.System.Environment.NewLine);
                    cultureText.Append("Number Formatting Information" + DotNETExtensions.System.Environment.NewLine);
                    cultureText.Append(ErrorHandlingManager.IndentTexts(subCultureText.ToString(), 3));
                }
                // date time format
                DateTimeFormatInfo dateTimeFormat;
                if (!cultureInfo.IsNeutralCulture)
                {
                    dateTimeFormat = cultureInfo.DateTimeFormat;
                    subCultureText.Length = 0;
                    // Day and month name arrays are joined with a comma and space. For a
                    // twelve-month calendar the month arrays carry an empty thirteenth entry, so
                    // those lines end with a comma and space.
                    subCultureText.Append("AbbreviatedDayNames: " + string.Join(", ", dateTimeFormat.AbbreviatedDayNames) + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("DayNames: " + string.Join(", ", dateTimeFormat.DayNames) + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("AbbreviatedMonthNames: " + string.Join(", ", dateTimeFormat.AbbreviatedMonthNames) + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("MonthNames: " + string.Join(", ", dateTimeFormat.MonthNames) + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("AMDesignator: " + dateTimeFormat.AMDesignator + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("PMDesignator: " + dateTimeFormat.PMDesignator + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("DateSeparator: " + dateTimeFormat.DateSeparator + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("TimeSeparator: " + dateTimeFormat.TimeSeparator + DotNETExtensions.System.Environment.NewLine);
                    // The G format gives the enum name, such as Monday, rather than its number.
                    subCultureText.Append("FirstDayOfWeek: " + dateTimeFormat.FirstDayOfWeek.ToString("G") + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("FullDateTimePattern: " + dateTimeFormat.FullDateTimePattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("SortableDateTimePattern: " + dateTimeFormat.SortableDateTimePattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("UniversalSortableDateTimePattern: " + dateTimeFormat.UniversalSortableDateTimePattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("ShortDatePattern: " + dateTimeFormat.ShortDatePattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("LongDatePattern: " + dateTimeFormat.LongDatePattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("ShortTimePattern: " + dateTimeFormat.ShortTimePattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("LongTimePattern: " + dateTimeFormat.LongTimePattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("MonthDayPattern: " + dateTimeFormat.MonthDayPattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("RFC1123Pattern: " + dateTimeFormat.RFC1123Pattern + DotNETExtensions.System.Environment.NewLine);
                    subCultureText.Append("YearMonthPattern: " + dateTimeFormat.YearMonthPattern + DotNETExtensions.System.Environment.NewLine);
                    cultureText.Append("Date and Time Formatting Information" + DotNETExtensions.System.Environment.NewLine);
                    cultureText.Append(ErrorHandlingManager.IndentTexts(subCultureText.ToString(), 3));
                }
                // textual format
                TextInfo textformat = cultureInfo.TextInfo;
                // Text information is written for every culture, neutral or not. That is why the
                // shared builder is cleared here regardless of which branches ran above.
                subCultureText.Length = 0;
                subCultureText.Append("TextInfo: " + textformat.ToString() + DotNETExtensions.System.Environment.NewLine);
                subCultureText.Append("ANSICodePage: " + textformat.ANSICodePage.ToString() + DotNETExtensions.System.Environment.NewLine);
                subCultureText.Append("ListSeparator: " + textformat.ListSeparator + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append("Text Formatting Information" + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append(ErrorHandlingManager.IndentTexts(subCultureText.ToString(), 3));
                // calendar
                StringBuilder calendarText = new StringBuilder();
                Calendar calendar = cultureInfo.Calendar;
                GregorianCalendar gregorianCalendar = calendar as GregorianCalendar;
                // Only a Gregorian calendar adds its CalendarType, as in "GregorianCalendar,
                // Localized". Other calendars show the class name alone.
                calendarText.Append("Calendar: " + calendar.GetType().Name + (gregorianCalendar != null
                                                                                  ? ", " + gregorianCalendar.
                                                                                               CalendarType.ToString("G")
                                                                                  : String.Empty) +
                                    DotNETExtensions.System.Environment.NewLine);
                // Eras are era numbers joined by IntArrayToString; for the Gregorian calendar this
                // is a single 1.
                calendarText.Append("Eras: " + IntArrayToString(calendar.Eras) + DotNETExtensions.System.Environment.NewLine);
                // Each optional calendar of the culture gets its own line, named by the same rule
                // as the main calendar.
                foreach (Calendar optionalCalendar in cultureInfo.OptionalCalendars)
                {
                    gregorianCalendar = optionalCalendar as GregorianCalendar;
                    calendarText.Append("Optional Calendar: " + optionalCalendar.GetType().Name +
                                        (gregorianCalendar != null
                                             ? ", " + gregorianCalendar.CalendarType.ToString("G")
                                             : String.Empty) + DotNETExtensions.System.Environment.NewLine);
                }
                cultureText.Append("Calendar Information" + DotNETExtensions.System.Environment.NewLine);
                cultureText.Append(ErrorHandlingManager.IndentTexts(calendarText.ToString(), 3));
                return cultureText.ToString();
            }

            /// <summary>
            ///  Constructs a <see>string</see> that consists of all available information about all fonts installled.
            /// This string is the body of the error report created by <see cref="InstalledFontText"/>.
            /// </summary>
            private string InstalledFontText()
            {
                StringBuilder fontText = new StringBuilder();
                // All font families installed on the machine are read through GDI+ and copied into
                // a list so they can be sorted.
                InstalledFontCollection installedFonts = new InstalledFontCollection();
                // sort the fonts alphabetically
                List<FontFamily> fontFamilies = new List<FontFamily>(installedFonts.Families);
                // Sorting ignores case and uses invariant rules, so the printed order does not
                // depend on the current culture.
                fontFamilies.Sort(delegate(FontFamily f1, FontFamily f2) { return string.Compare(f1.Name, f2.Name, StringComparison.InvariantCultureIgnoreCase);});
                // collect the installed font names to test for missing required font families
                List<string> installedFontFamilyNames = new List<string>();
                foreach (FontFamily installedFontFamily in fontFamilies)
                {
                    // Names are stored uppercased with the invariant culture, so the
                    // required-family lookup below is case-insensitive and free of culture
                    // effects.
                    installedFontFamilyNames.Add(installedFontFamily.Name.ToUpper(CultureInfo.InvariantCulture));
                    string style = string.Empty;
                    fontText.Append("Name: " + installedFontFamily.Name + style + DotNETExtensions.System.Environment.NewLine);
                }
                // display the missing required font families
                StringBuilder missingRequiredFontFamilies = new StringBuilder();
                // Every required family missing from the installed names is collected. Each of the
                // 22 names is looked up by a linear search of the installed list.
                foreach (string requiredFontFamily in m_requiredFontFamilies)
                {
                    if (!installedFontFamilyNames.Contains(requiredFontFamily.ToUpper(CultureInfo.InvariantCulture)))
                    {
                        missingRequiredFontFamilies.Append("Name: " + requiredFontFamily + DotNETExtensions.System.Environment.NewLine);
                    }
                }
                // The heading appears only when at least one required family is missing. Otherwise
                // the section goes straight from the installed list to the generic families.
                if (missingRequiredFontFamilies.Length > 0)
                {
                    fontText.Append("Missing Required Font Families:" + DotNETExtensions.System.Environment.NewLine);
                    fontText.Append(ErrorHandlingManager.IndentTexts(missingRequiredFontFamilies.ToString(), 3));
                }
                // display the default fonts
                fontText.Append("Generic Monospace Font Family: " + FontFamily.GenericMonospace.Name + DotNETExtensions.System.Environment.NewLine);
                fontText.Append("Generic Sans Serif Font Family: " + FontFamily.GenericSansSerif.Name + DotNETExtensions.System.Environment.NewLine);
                fontText.Append("Generic Serif Font Family: " + FontFamily.GenericSerif.Name + DotNETExtensions.System.Environment.NewLine);
                return fontText.ToString();
            }

            /// <summary>
            /// Returns the array contents as a string.
            /// </summary>
            /// <param name="array">The array to be converted.</param>
            private string IntArrayToString(int[] array)
            {
                StringBuilder arrayString = new StringBuilder();
                // A null array gives <Null> and an empty one gives an empty string. Otherwise the
                // values are joined with a comma and space, so 3 and 2 give "3, 2", each number
                // formatted with the current culture.
                if (array != null)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayString.Append(((i > 0) ? ", " : "") + array[i].ToString());
                    }
                }
                else
                {
                    arrayString.Append("<Null>");
                }
                return arrayString.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the machine.
            /// This string is the body of the error report created by <see cref="MachineText"/>.
            /// </summary>
            private string MachineText()
            {
                StringBuilder machineText = new StringBuilder();
                StringBuilder addressText = new StringBuilder();
                machineText.Append(textMachineName + DotNETExtensions.System.Environment.MachineName + DotNETExtensions.System.Environment.NewLine);
                // A failed DNS lookup throws out of this method. The machine name already appended
                // is then discarded, and Information replaces the whole section with its error
                // text.
                IPHostEntry hostEntry = Dns.GetHostEntry(DotNETExtensions.System.Environment.MachineName);
                // Addresses are joined with a comma and space in the order the resolver returns
                // them.
                for (int i = 0; i < hostEntry.AddressList.Length; i++)
                {
                    if (addressText.Length > 0)
                    {
                        addressText.Append(", ");
                    }
                    addressText.Append(hostEntry.AddressList[i].ToString());
                }
                machineText.Append(textIPAddress);
                machineText.Append(addressText.ToString());
                // The same builder is emptied and reused for the aliases. They are appended in
                // parentheses after the addresses only when there is at least one alias.
                addressText.Length = 0;
                for (int i = 0; i < hostEntry.Aliases.Length; i++)
                {
                    if (addressText.Length > 0)
                    {
                        addressText.Append(", ");
                    }
                    addressText.Append(hostEntry.Aliases[i]);
                }
                if (addressText.Length > 0)
                {
                    machineText.Append(" (" + addressText.ToString() + ")");
                }
                // A single newline ends the combined address and alias line.
                machineText.Append(DotNETExtensions.System.Environment.NewLine);
                return machineText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the machine's memory.
            /// This string is the body of the error report created by <see cref="MemoryText"/>.
            /// </summary>
            private string MemoryText()
            {
                StringBuilder memoryText = new StringBuilder();
                Memory.MEMORYSTATUS memoryStatus;
                memoryStatus = new Memory.MEMORYSTATUS();
                // The structure's own marshalled size is written into dwLength before the native
                // call fills in the remaining fields.
                memoryStatus.dwLength = Marshal.SizeOf(typeof (Memory.MEMORYSTATUS));
                Memory.GlobalMemoryStatus(ref memoryStatus);
                // Memory load is a percentage from 0 to 100, printed with a separate percent sign,
                // for example "63 %".
                memoryText.Append(textMemoryLoad + memoryStatus.dwMemoryLoad.ToString(CultureInfo.InvariantCulture) + " %" + DotNETExtensions.System.Environment.NewLine);
                // Each byte count is turned into readable text by
                // ErrorHandlingManager.BytesToText.
                memoryText.Append(textMemoryTotalPhys + ErrorHandlingManager.BytesToText(memoryStatus.dwTotalPhys) + DotNETExtensions.System.Environment.NewLine);
                memoryText.Append(textMemoryAvailPhys + ErrorHandlingManager.BytesToText(memoryStatus.dwAvailPhys) + DotNETExtensions.System.Environment.NewLine);
                memoryText.Append(textMemoryTotalPageFile + ErrorHandlingManager.BytesToText(memoryStatus.dwTotalPageFile) + DotNETExtensions.System.Environment.NewLine);
                memoryText.Append(textMemoryAvailPageFile + ErrorHandlingManager.BytesToText(memoryStatus.dwAvailPageFile) + DotNETExtensions.System.Environment.NewLine);
                memoryText.Append(textMemoryTotalVirtual + ErrorHandlingManager.BytesToText(memoryStatus.dwTotalVirtual) + DotNETExtensions.System.Environment.NewLine);
                memoryText.Append(textMemoryAvailVirtual + ErrorHandlingManager.BytesToText(memoryStatus.dwAvailVirtual) + DotNETExtensions.System.Environment.NewLine);
                return memoryText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the current process modules.
            /// This string is the body of the error report created by <see cref="ModulesText"/>.
            /// </summary>
            private string ModulesText()
            {
                StringBuilder modulesText = new StringBuilder();
                try
                {
                    PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Process currentProcess = 
                        PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Process.GetCurrentProcess();
                    // Modules are numbered from zero in enumeration order. Each module's details
                    // are indented three spaces under its number line.
                    int moduleNbr = 0;
                    foreach (ProcessModule module in currentProcess.Modules)
                    {
                        modulesText.Append(textModuleNbr + moduleNbr.ToString(CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                        modulesText.Append(ModuleInfoText(module, 3));
                        moduleNbr++;
                    }
                }
                catch (Exception exception)
                {
                    // Modules described before a failure stay in the text ahead of this error
                    // line.
                    modulesText.Append("Could not retrieve information about the current process - error: " + exception.Message + DotNETExtensions.System.Environment.NewLine);
                }
                return modulesText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the current operating system.
            /// This string is the body of the error report created by <see cref="OperatingSystemText"/>.
            /// </summary>
            private string OperatingSystemText()
            {
                StringBuilder operatingSystemText = new StringBuilder();
                // For example, major 6, minor 1, build 7601 and revision 0 print as "Version: V6.1
                // Build: 7601 Revision: 0".
                OperatingSystem osInfo = System.Environment.OSVersion;
                operatingSystemText.Append(textOperatingSystem + PlatformID2Str(osInfo.Platform) + DotNETExtensions.System.Environment.NewLine);
                operatingSystemText.Append("Version: " + string.Format(CultureInfo.InvariantCulture, "V{0}.{1} Build: {2} Revision: {3}",
                    osInfo.Version.Major, osInfo.Version.Minor,
                    osInfo.Version.Build, osInfo.Version.Revision) + DotNETExtensions.System.Environment.NewLine);
                // The address size is printed with a "-bit" suffix, for example "64-bit", using
                // the current culture.
                string addressSize = string.Format("{0}-bit", DotNETExtensions.System.BKOperatingSystem.AddressSize);
                operatingSystemText.Append(textOperatingSystemAddressSize + addressSize + DotNETExtensions.System.Environment.NewLine);
                // The buffer capacity is set to MAX_PATH and passed to GetWindowsDirectory as its
                // size limit.
                StringBuilder windowsDirectory = new StringBuilder(General.MAX_PATH);
                // A return of zero means the call failed. The empty buffer then receives
                // <Unknown>, so the line still carries a value.
                if (SystemInfo.GetWindowsDirectory(windowsDirectory, windowsDirectory.Capacity) == 0)
                {
                    windowsDirectory.Insert(0, "<Unknown>");
                }
                operatingSystemText.Append(textWindowsDirectory + windowsDirectory + DotNETExtensions.System.Environment.NewLine);
                operatingSystemText.Append(textSystemDirectory + DotNETExtensions.System.Environment.SystemDirectory + DotNETExtensions.System.Environment.NewLine);
                // special folders
                operatingSystemText.Append(textOperatingSystemSpecialDirectories + DotNETExtensions.System.Environment.NewLine);
                // Each special folder adds its own line, or its own error line, through
                // GetSpecialFolderPath, so one failing folder does not stop the list.
                operatingSystemText.Append(GetSpecialFolderPath("Application Data", Environment.SpecialFolder.ApplicationData));
                operatingSystemText.Append(GetSpecialFolderPath("Favorites", Environment.SpecialFolder.CommonStartMenu));
                operatingSystemText.Append(GetSpecialFolderPath("Personal", Environment.SpecialFolder.Personal));
                operatingSystemText.Append(GetSpecialFolderPath("Programs", Environment.SpecialFolder.Programs));
                operatingSystemText.Append(GetSpecialFolderPath("Start Menu", Environment.SpecialFolder.StartMenu));
                operatingSystemText.Append(GetSpecialFolderPath("Startup", Environment.SpecialFolder.Startup));
                return operatingSystemText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the current platform.
            /// This string is the body of the error report created by <see cref="PlatformText"/>.
            /// </summary>
            private string PlatformText()
            {
                StringBuilder platformText = new StringBuilder();
                // Both versions are cast to the platform's Version type and printed in the same
                // "V{major}.{minor} Build Revision" layout as the runtime and operating system
                // versions. The product version comes first.
                DotNETExtensions.System.Version version = (DotNETExtensions.System.Version) Platform.Version;
                DotNETExtensions.System.Version productVersion = (DotNETExtensions.System.Version) Platform.ProductVersion;
                platformText.Append(textPlatformProductVersion + string.Format(CultureInfo.InvariantCulture, "V{0}.{1} Build: {2} Revision: {3}",
                    productVersion.Major, productVersion.Minor, productVersion.Build, productVersion.Revision) + DotNETExtensions.System.Environment.NewLine);
                platformText.Append("Version: " + string.Format(CultureInfo.InvariantCulture, "V{0}.{1} Build: {2} Revision: {3}",
                    version.Major, version.Minor, version.Build, version.Revision) + DotNETExtensions.System.Environment.NewLine);
                return platformText.ToString();
            }

            /// <summary>
            ///   Constructs a <see cref = "string" /> that consists of all available information about the screens.
            ///   This string is the body of the error report created by <see cref = "ScreensText" />.
            /// </summary>
            internal static string ScreensText()
            {
                // Only the primary screen is put in the array, so this section describes exactly
                // one screen. Screens are numbered from 1, unlike modules and threads, which start
                // at 0. Being static, the method needs no instance.
                var screensText = new StringBuilder();
                Screen[] screens = new [] { Screen.PrimaryScreen };
                for (int i = 0; i < screens.Length; i++)
                {
                    screensText.Append(textScreenNbr + (i + 1) + DotNETExtensions.System.Environment.NewLine);
                    // Each screen's details are indented three spaces under its number line.
                    screensText.Append(ScreenInfoText(screens[i], 3));
                }
                return screensText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of miscellaneous screen information.
            /// </summary>
            private static string ScreenInfoText(Screen screen, int indent)
            {
                StringBuilder screenText = new StringBuilder();
                string indentString = new string(' ', indent);
                try
                {
                    // Bounds and WorkingArea use Rectangle's own text form, which lists X, Y,
                    // Width and Height.
                    screenText.Append(indentString + textScreenBounds + screen.Bounds + DotNETExtensions.System.Environment.NewLine);
                    screenText.Append(indentString + textScreenWorkingArea + screen.WorkingArea + DotNETExtensions.System.Environment.NewLine);
                    screenText.Append(indentString + textScreenIsPrimary + (screen == Screen.PrimaryScreen) + DotNETExtensions.System.Environment.NewLine);
                    // The capture object is disposed by the using block even if reading its colour
                    // depths throws. Entries 0, 1 and 2 are printed as the red, green and blue bit
                    // counts.
                    using (Presentation.Capture screenCapture = new Presentation.Capture())
                    {
                        int[] nbrColourBits = screenCapture.NbrColourBits;
                        screenText.Append(indentString + "Number of bits/colour: "
                            + "Red: " + nbrColourBits[0] + ", "
                            + "Green: " + nbrColourBits[1] + ", "
                            + "Blue: " + nbrColourBits[2] + DotNETExtensions.System.Environment.NewLine);
                    }
                }
                catch (Exception exception)
                {
                    // Lines written before the failure stay in place. The error line carries the
                    // complete exception message chain, with nested messages indented three
                    // spaces.
                    screenText.Append(indentString + textScreenError + ErrorUtility.GetCompleteExceptionMessage(exception, new string(' ', 3))
                        + DotNETExtensions.System.Environment.NewLine);
                }
                return screenText.ToString();
            }

            /// <summary>
            /// Returns the stack traces of the exception and all of its inner exceptions, starting with the innermost one.
            /// </summary>
            private string StackTraceText()
            {
                StringBuilder stackTraceText = new StringBuilder();
                // With no exception there is nothing to trace, so the section is empty.
                if (m_exception != null)
                {
                    // The trace is read once into a local, because each read of ExceptionTrace
                    // builds a new list.
                    IList<Exception> exceptionTrace = ExceptionTrace;
                    int exceptionsInTrace = exceptionTrace.Count;
                    // The loop runs backwards over the outermost-first trace, so the innermost
                    // exception is printed first. For A wrapping B wrapping C, the order is C, B,
                    // A.
                    for (int i = exceptionsInTrace - 1; i >= 0; i--)
                    {
                        // Exceptions without a stack trace, such as one created but never thrown,
                        // are skipped entirely, type line included.
                        if (!string.IsNullOrEmpty(exceptionTrace[i].StackTrace))
                        {
                            stackTraceText.Append(exceptionTrace[i].GetType().ToString() + DotNETExtensions.System.Environment.NewLine);
                            // Lines are split on LF and any trailing CR is cut, so CR LF and LF
                            // traces give the same output. A trace "at A", CR, LF, "at B" becomes
                            // the lines "at A" and "at B", each ending in the platform newline.
                            string[] stackTrace = exceptionTrace[i].StackTrace.Split('\n');
                            int linesInTrace = stackTrace.Length;
                            for (int j = 0; j < linesInTrace; j++)
                            {
                                string text = stackTrace[j];
                                if ((text.Length > 0) && (text[text.Length - 1] == '\r'))
                                {
                                    text = text.Substring(0, text.Length - 1);
                                }
                                stackTraceText.Append(text);
                                stackTraceText.Append(DotNETExtensions.System.Environment.NewLine);
                            }
                        }
                    }
                }
                return stackTraceText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the system-wide information.
            /// This string is the body of the error report created by <see cref="SystemInformationText"/>.
            /// </summary>
            private string SystemInformationText()
            {
                StringBuilder platformText = new StringBuilder();
                ArrayList informationEntries = new ArrayList();
                // Every public static property of SystemInformation is read by reflection, so the
                // list follows whatever properties the loaded Windows Forms assembly defines.
                foreach (PropertyInfo property in typeof (SystemInformation).GetProperties(BindingFlags.Static | BindingFlags.Public))
                {
                    string text = property.Name + ": ";
                    // Each property is read in its own try. One that throws yields an
                    // "<inaccessible>" entry with its message, while the others are still
                    // reported.
                    try
                    {
                        object value = property.GetValue(null, null);
                        if (value == null)
                        {
                            text += "<Null>";
                        }
                        else
                        {
                            text += value.ToString();
                        }
                    }
                    catch (Exception exception)
                    {
                        text += "<inaccessible>" + " - error: '" + exception.Message + "'";
                    }
                    informationEntries.Add(text);
                }
                // Each entry begins with the property name, so sorting the whole strings with the
                // default comparer orders the section by name.
                informationEntries.Sort();
                foreach (string entry in informationEntries)
                {
                    platformText.Append(entry + DotNETExtensions.System.Environment.NewLine);
                }
                return platformText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the ce store.
            /// This string is the body of the error report created by <see cref="StoreText"/>.
            /// </summary>
            private string StoreText()
            {
                StringBuilder storeText = new StringBuilder();
                File.STORE_INFORMATION storeInformation;
                storeInformation = new File.STORE_INFORMATION();
                // The native call fills the structure through an out parameter. Its total and free
                // store sizes are then shown as readable byte counts.
                File.GetStoreInformation(out storeInformation);
                storeText.Append(textStoreTotalSize + ErrorHandlingManager.BytesToText(storeInformation.dwStoreSize) + DotNETExtensions.System.Environment.NewLine);
                storeText.Append(textStoreFreeSize + ErrorHandlingManager.BytesToText(storeInformation.dwFreeSize) + DotNETExtensions.System.Environment.NewLine);
                return storeText.ToString();
            }

            /// <summary>
            /// Constructs a <see cref="string"/> that consists of all available information about the current process thread.
            /// This string is the body of the error report created by <see cref="ThreadText"/>.
            /// </summary>
            private string ThreadText()
            {
                StringBuilder threadText = new StringBuilder();
                // Managed threads come first, from the platform's thread table. This part is
                // outside the try below, so a failure here escapes the method and Information
                // reports the whole section as failed.
                threadText.Append(textThreadManaged + DotNETExtensions.System.Environment.NewLine);
                int threadNbr = 0;
                foreach (DictionaryEntry entry in DotNETExtensions.System.Threading.Thread.Threads)
                {
                    // Only the dictionary values are used, and each is cast to the platform's
                    // Thread type.
                    DotNETExtensions.System.Threading.Thread thread = (DotNETExtensions.System.Threading.Thread) entry.Value;
                    threadText.Append(textThreadManagedNbr + threadNbr.ToString(CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                    threadText.Append(ThreadInfoText(thread, 3));
                    threadNbr++;
                }
                // A blank line separates the managed thread list from the operating system thread
                // list.
                threadText.Append(DotNETExtensions.System.Environment.NewLine + textThreadUnmanaged + DotNETExtensions.System.Environment.NewLine);
                try
                {
                    PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Process currentProcess = 
                        PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Process.GetCurrentProcess();
                    // Numbering restarts at zero for the process threads, so the same number can
                    // appear in both lists for different threads.
                    threadNbr = 0;
                    foreach (ProcessThread thread in currentProcess.Threads)
                    {
                        threadText.Append(textThreadUnmanagedNbr + threadNbr.ToString(CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                        threadText.Append(ThreadInfoText(thread, 3));
                        threadNbr++;
                    }
                }
                catch (Exception exception)
                {
                    // Process threads described before a failure stay in the text ahead of this
                    // error line.
                    threadText.Append("Could not retrieve information about the current process - error: " + exception.Message +
                                      DotNETExtensions.System.Environment.NewLine);
                }
                return threadText.ToString();
            }

            /// <summary>
            /// Returns a string containing the description of the current and all known time zones.
            /// Daylight extra biases are calculated against the current year.
            /// </summary>
            private string TimeZoneText()
            {
                StringBuilder timeZoneText = new StringBuilder();
                // Every time zone known to the platform is listed first, then the current one
                // under its own heading, so the current zone appears twice in the section.
                timeZoneText.Append(textBKTimeZones + DotNETExtensions.System.Environment.NewLine);
                foreach (DotNETExtensions.System.BKTimeZone timeZone in DotNETExtensions.System.BKTimeZone.GetTimeZones())
                {
                    timeZoneText.Append("Name: " + timeZone.Name + DotNETExtensions.System.Environment.NewLine);
                    // Each zone's details come from the overload below and are indented three
                    // spaces under its name line.
                    timeZoneText.Append(ErrorHandlingManager.IndentTexts(TimeZoneText(timeZone), 3));
                }
                DotNETExtensions.System.BKTimeZone currentTimeZone = DotNETExtensions.System.BKTimeZone.CurrentTimeZone;
                timeZoneText.Append(DotNETExtensions.System.Environment.NewLine);
                timeZoneText.Append(textBKCurrentTimeZone + DotNETExtensions.System.Environment.NewLine);
                timeZoneText.Append("Name: " + currentTimeZone.Name + DotNETExtensions.System.Environment.NewLine);
                timeZoneText.Append(ErrorHandlingManager.IndentTexts(TimeZoneText(currentTimeZone), 3));
                return timeZoneText.ToString();
            }

            /// <summary>
            /// Returns information about the given time zone.
            /// </summary>
            /// <param name="timeZone">Time zone to be described.</param>
            private string TimeZoneText(DotNETExtensions.System.BKTimeZone timeZone)
            {
                StringBuilder timeZoneText = new StringBuilder();
                // Daylight changes are requested for the local clock's year at the moment the
                // section is built, so the extra bias follows that year's rules.
                DaylightTime daylightTime = timeZone.GetDaylightChanges(System.DateTime.Now.Year);
                timeZoneText.Append("Name: " + timeZone.Name + DotNETExtensions.System.Environment.NewLine);
                timeZoneText.Append("English Standard Name: " + timeZone.EnglishStandardName + DotNETExtensions.System.Environment.NewLine);
                timeZoneText.Append("Standard Name: " + timeZone.StandardName + DotNETExtensions.System.Environment.NewLine);
                timeZoneText.Append("Daylight Name: " + timeZone.DaylightName + DotNETExtensions.System.Environment.NewLine);
                // The bias is printed as the time zone object reports it, labelled as local minus
                // GMT in minutes.
                timeZoneText.Append("Bias (Local-GMT): " + timeZone.Bias + " minutes" + DotNETExtensions.System.Environment.NewLine);
                // The daylight delta is truncated to whole minutes. A delta of one hour prints "60
                // minutes", and ninety seconds prints "1 minutes".
                timeZoneText.Append("Daylight extra bias (current year): " + ((int) daylightTime.Delta.TotalMinutes) + " minutes" + DotNETExtensions.System.Environment.NewLine);
                timeZoneText.Append("TimeZone Index: " + timeZone.Index + DotNETExtensions.System.Environment.NewLine);
                return timeZoneText.ToString();
            }

            /// <summary>
            /// Creates a string that describes the module in detail.
            /// </summary>
            /// <param name="module">Module to be described.</param>
            /// <param name="indent">Number of characters to indent. The content is indented according to this value.</param>
            private string ModuleInfoText(ProcessModule module, int indent)
            {
                StringBuilder moduleText = new StringBuilder();
                string indentString = new string(' ', indent);
                // Module lines take the given indent, which is three spaces when called from
                // ModulesText.
                moduleText.Append(indentString + textModuleName + module.ModuleName + DotNETExtensions.System.Environment.NewLine);
                moduleText.Append(indentString + textModuleFileName + module.FileName + DotNETExtensions.System.Environment.NewLine);
                // As for the process handle, the base address width follows the operating system
                // address size. It gets eight hex digits for 32 and sixteen for 64, and no line is
                // written for any other size.
                switch (DotNETExtensions.System.BKOperatingSystem.AddressSize)
                {
                    case 32:
                    {
                        moduleText.Append(indentString + textModuleBaseAddress +
                            module.BaseAddress.ToInt32().ToString("X8", CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                        break;
                    }
                    case 64:
                    {
                        moduleText.Append(indentString + textModuleBaseAddress +
                            module.BaseAddress.ToInt64().ToString("X16", CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                        break;
                    }
                }
                // The module size is divided by 1024 using integer division. For example,
                // 1,536,000 bytes prints 1500, and anything under 1024 bytes prints 0.
                moduleText.Append(indentString + textModuleMemorySize + module.ModuleMemorySize/1024 + DotNETExtensions.System.Environment.NewLine);
                // File version text is nested three columns deeper and appended only when
                // non-empty.
                string fileVersionInfoText = FileVersionInfoText(module.FileName, indent + 3);
                if (!string.IsNullOrEmpty(fileVersionInfoText))
                {
                    moduleText.Append(fileVersionInfoText);
                }
                return moduleText.ToString();
            }

            /// <summary>
            /// Returns a string describing a given thread.
            /// </summary>
            /// <param name="thread">Thread to get information about.</param>
            /// <param name="indent">Number of characters to indent. The content is indented according to this value.</param>
            private string ThreadInfoText(DotNETExtensions.System.Threading.Thread thread, int indent)
            {
                StringBuilder threadText = new StringBuilder();
                string indentString = new string(' ', indent);
                // A thread without a name gets the label followed by nothing.
                threadText.Append(indentString + textThread + thread.Name + DotNETExtensions.System.Environment.NewLine);
                // The thread id is converted with ToInt32 and printed as eight hex digits.
                threadText.Append(indentString + textThreadId + thread.ThreadId.ToInt32().ToString("X8", CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                // Priority is read only for a live thread. For a dead one the line reads "Thread
                // priority: NA (Thread is not alive)."
                if (thread.IsAlive)
                {
                    threadText.Append(indentString + textThreadPriority + thread.Priority.ToString() + DotNETExtensions.System.Environment.NewLine);
                }
                else
                {
                    threadText.Append(indentString + "Thread priority: " + textThreadIsDead + DotNETExtensions.System.Environment.NewLine);
                }
                // The culture lines are written whether or not the thread is alive.
                threadText.Append(indentString + textThreadCulture + thread.CurrentCulture.ToString() + DotNETExtensions.System.Environment.NewLine);
                threadText.Append(indentString + textThreadUICulture + thread.CurrentUICulture.ToString() + DotNETExtensions.System.Environment.NewLine);
                return threadText.ToString();
            }

            /// <summary>
            /// Returns a string describing a given thread.
            /// </summary>
            /// <param name="thread">Thread to get information about.</param>
            /// <param name="indent">Number of characters to indent. The content is indented according to this value.</param>
            private string ThreadInfoText(ProcessThread thread, int indent)
            {
                StringBuilder threadText = new StringBuilder();
                string indentString = new string(' ', indent);
                // Each property is read directly, with no try here. A property that cannot be read
                // throws up to ThreadText's catch, which ends the process thread list at that
                // thread. Numbers use invariant formatting, and the id is padded to eight hex
                // digits.
                threadText.Append(indentString + textThreadId + thread.Id.ToString("X8", CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                threadText.Append(indentString + textThreadPriority + thread.CurrentPriority.ToString(CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                threadText.Append(indentString + textThreadBasePriority + thread.BasePriority.ToString(CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                threadText.Append(indentString + textThreadPriorityLevel + thread.PriorityLevel.ToString() + DotNETExtensions.System.Environment.NewLine);
                threadText.Append(indentString + textThreadState + thread.ThreadState.ToString() + DotNETExtensions.System.Environment.NewLine);
                threadText.Append(indentString + textThreadProcessorTime + thread.TotalProcessorTime.ToString() + DotNETExtensions.System.Environment.NewLine);
                threadText.Append(indentString + textThreadStartTime + thread.StartTime.ToString(CultureInfo.InvariantCulture) + DotNETExtensions.System.Environment.NewLine);
                return threadText.ToString();
            }

            #endregion

            #endregion
        }
    }
}
