using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;
using Registry = Microsoft.Win32.Registry;
using File = System.IO.File;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.DotNETExtensions;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform.Utility {

	/// <summary>
	/// <para>The <see cref="UnhandledExceptionModel"/> implements the <see cref="IUnhandledExceptionModel"/> interface.</para>
	/// <para><see cref="UnhandledExceptionModel"/> implements the <see cref="INotifyPropertyChanged"/> interface.</para>
	/// <para><see cref="UnhandledExceptionModel"/> implements the <see cref="ILocalizable"/> interface.</para>
	/// </summary>
	/// <seealso cref="IUnhandledExceptionModel"/>
	/// <seealso cref="ILocalizable"/>
	/// <seealso cref="INotifyPropertyChanged"/>
	[ComVisible(false)]
	public class UnhandledExceptionModel
		: IUnhandledExceptionModel, IUnhandledExceptionController, ILocalizable, INotifyPropertyChanged {
		/// <summary>
		/// <para>The path of the key in the Windows registry that is used to store settings of the <see cref="UnhandledExceptionView"/>.</para>
		/// </summary>
		public const string RegistryKeyNamePlatform = @"SOFTWARE\Lorvinia and Drabera\Platform\ErrorHandling\";
		/// <summary>
		/// <para>The name of the value in the Windows registry that is used to store the restart application setting of the <see cref="UnhandledExceptionView"/>.</para>
		/// </summary>
		public const string RegistryValueNameRestart = "Restart";
		/// <summary>
		/// <para>The name of the value in the Windows registry that is used to store the send error report setting of the <see cref="UnhandledExceptionView"/>.</para>
		/// </summary>
		public const string RegistryValueNameSendMail = "SendMail";
		#region Text Constants
		private const string textApplication = "Application information:";
		private const string textAssemblies = "Loaded .NET assemblies (DLL's and EXE's):";
		private const string textCurrentProcess = "Process information:";
		private const string textCurrentThread = "Current thread information:";
		private const string textDotNETRuntime = ".NET Runtime:";
		private readonly string textDivider = new string('-', 80);
		private const string textEnvironmentVariables = "Environment variables:";
		private const string textFailedLoads = "Failed Assembly, Type, or Resource loads:";
		private const string textGlobalization = "Globalization:";
		private const string textInstalledFonts = "Installed Font Families:";
		private const string textMachine = "Computer:";
		private const string textExecutingAssembly = "Main assembly:";
		private const string textMemory = "Memory:";
		private const string textModules = "Loaded modules (DLL's):";
		private const string textOperatingSystem = "Operating System:";
		private const string textPlatform = "EVRILIX Platform:";
		private const string textScreens = "Screens:";
		private const string textSpecialEvents = "Special Events:";
		private const string textStackTrace = "Stack trace:";
		private const string textStore = "Store:";
		private const string textSystemInformation = "System Information:";
		private const string textThreads = "Running threads:";
		private const string textTimeZone = "Time Zones:";
		private const string textTraces = "Trace information:";
		private const string textUnhandledException = "Unhandled Exception:";
		#endregion
		private EventHandler m_unhandledExceptionReporting;
		private EventHandler m_unhandledExceptionReported;
		private PropertyChangedEventHandler m_propertyChanged;
		private static Logger m_logger = Logger.Create(typeof(UnhandledExceptionModel));
		/// <summary>
		/// Static, so one list is shared by every model in the AppDomain; nothing in this class
		/// adds to them.
		/// </summary>
		private static List<string> m_failedLoads = new List<string>();
		private static List<string> m_specialEvents = new List<string>();
		private string m_mailAddress = string.Empty;
		private ILocalizationContext m_lCtx;
		private bool m_autoSave;
		private string m_applicationText;
		private string m_detailsText;
		private bool m_handlingException;
		private Image m_picture;
		private Icon m_icon;
		private bool m_registered;
		private IUnhandledException m_unhandledException;
		private UnhandledExceptionView m_view;
		private Bitmap[] m_screenCaptures;
		private byte[][] m_screenCapturesPng;
		private string m_tracesText;
		private bool m_isTopLevel;
		private bool[] m_active;
		private bool[] m_enabled;
		private bool[] m_visible;

		/// <summary>
		/// <para>Raised by the <see cref="UnhandledExceptionModel"/> when a report needs to be sent of an application termination due to an unhandled exception.</para>
		/// </summary>
		public virtual event EventHandler UnhandledExceptionReporting {
			// Synchronized accessors lock on this instance, so handlers added and removed from
			// several threads are not lost.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_unhandledExceptionReporting += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_unhandledExceptionReporting -= value; }
		}
		/// <summary>
		/// <para>Raised by the <see cref="UnhandledExceptionModel"/> after the report has been sent of an application termination due to an unhandled exception.</para>
		/// </summary>
		public virtual event EventHandler UnhandledExceptionReported {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_unhandledExceptionReported += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_unhandledExceptionReported -= value; }
		}
		/// <summary>
		/// <para>Gets and sets the name of the application that raised the exception.</para>
		/// <para>The <see cref="ApplicationName"/> property can be used to determine if a <see cref="ErrorLogFile"/> in a <see cref="ErrorLogDirectory"/> needs to be used or create.</para>
		/// </summary>
		/// <value>The name of the application that raised the exception.</value>
		public virtual string ApplicationName {
			get {
				return ErrorHandlingManager.Manager.ApplicationName;
			}
			set {
				// The name is kept in the shared ErrorHandlingManager, so setting it on one model
				// changes it for every model and for the registry key they use.
				if (ErrorHandlingManager.Manager.ApplicationName == value) {
					return;
				}
				ErrorHandlingManager.Manager.ApplicationName = value;
				this.OnPropertyChanged("ApplicationName");
			}
		}
		/// <summary>
		/// <para>Gets and sets an application header text that will automatically be included at the top of all error reports sent.</para>
		/// <para>The <see cref="ApplicationText"/> can be used to add application specific information that may be usefull in determining and/or fixing the exception.</para>
		/// </summary>
		/// <value>A text that will automatically be included at the top of all error reports sent.</value>
		public virtual string ApplicationText {
			get {
				return this.m_applicationText;
			}
			set {
				if (this.m_applicationText == value) {
					return;
				}
				this.m_applicationText = value;
				this.OnPropertyChanged("ApplicationText");
			}
		}
		/// <summary>
		/// <para>Gets and sets a value indicating whether to automatically save all error reports to the <see cref="ErrorLogDirectory"/> determined by the <see cref="ApplicationName"/> imidiately upon an unhandled exception being thrown.</para>
		/// </summary>
		/// <value>
		/// <para><b>True</b> when to automatically save error reports upon an unhanded exception.</para>
		/// <para><b>False</b> when not to automatically save error reports upon an unhanded exception.</para>
		/// </value>
		public virtual bool AutoSave {
			get {
				return this.m_autoSave;
			}
			set {
				if (this.m_autoSave == value) {
					return;
				}
				this.m_autoSave = value;
				this.OnPropertyChanged("AutoSave");
			}
		}
		/// <summary>
		/// <para>Gets and sets the <see cref="UnhandledExceptionModel"/> details text that is to be reported as an error log.</para>
		/// <para>The <see cref="DetailsText"/> is a text report of the <see cref="UnhandledException"/> and is automatically constructed from the properties of all information tags of the <see cref="UnhandledException"/>.</para>
		/// <para>If the <see cref="UnhandledException"/> has not yet been set and the <see cref="DetailsText"/> has not been set - using the <see cref="DetailsText"/> property - the <see cref="DetailsText"/> property will return <see cref="String.Empty"/>.</para>
		/// </summary>
		/// <value>The <see cref="UnhandledExceptionModel"/> details text that is to be reported as an error log.</value>
		/// <exception cref="ArgumentNullException">The value in a set operation is a null reference.</exception>
		public virtual string DetailsText {
			get {
				// Built once on first read and cached. An empty result from a model without an
				// exception is cached too, so later reads stay empty until the setter assigns a
				// text.
				if (this.m_detailsText == null) {
					this.m_detailsText = this.ConstructDetailsText();
				}
				return this.m_detailsText;
			}
			set {
				// The equality test runs before the null test, so assigning null while nothing is
				// cached returns here without throwing.
				if (this.m_detailsText == value) {
					return;
				}
				if (value == null) {
					throw ErrorUtility.NullArgument("DetailsText", "UnhandledExceptionModel.DetailsText");
				}
				this.m_detailsText = value;
				this.OnPropertyChanged("DetailsText");
			}
		}
		/// <summary>
		/// <para>Gets the failed loads information text that should be reported as an error log.</para>
		/// </summary>
		/// <value>The failed loads information text that should be reported as an error log.</value>
		public virtual string FailedLoadsText {
			get {
				StringBuilder builder = new StringBuilder();
				// Each entry becomes one line. An empty list gives an empty string, which
				// CreateErrorLogText treats as no section.
				foreach (string text in m_failedLoads) {
					builder.Append(text + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
				}
				return ((object)builder).ToString();
			}
		}
		/// <summary>
		/// <para>Gets and sets a value indicating whether the error is already being handled.</para>
		/// <para>The <see cref="HandlingException"/> can be used to determine if another error is being handled while the <see cref="UnhandledExceptionView"/> is bieng shown.</para>
		/// </summary>
		/// <value>
		/// <para><b>True</b> when the error (exception) is already being handled.</para>
		/// <para><b>False</b> when the error (exception) is not being handled.</para>
		/// </value>
		public virtual bool HandlingException {
			get {
				return this.m_handlingException;
			}
			internal set {
				if (this.m_handlingException == value) {
					return;
				}
				this.m_handlingException = value;
				this.OnPropertyChanged("HandlingException");
			}
		}
		/// <summary>
		/// <para>Gets and sets a value indicating whether the <see cref="UnhandledExceptionModel"/> is registered to handle an unhandled exception.</para>
		/// <para>The <see cref="IsRegistered"/> can be used to check if the <see cref="UnhandledExceptionModel"/> has been previously registered using the <see cref="Register()"/> method.</para>
		/// </summary>
		/// <value>
		/// <para><b>True</b> when the <see cref="UnhandledExceptionModel"/> is registered to handle an unhanded exception.</para>
		/// <para><b>False</b> when the <see cref="UnhandledExceptionModel"/> is not registered to handle an unhandled exception.</para>
		/// </value>
		public virtual bool IsRegistered {
			get {
				return this.m_registered;
			}
			internal set {
				if (this.m_registered == value) {
					return;
				}
				this.m_registered = value;
				this.OnPropertyChanged("IsRegistered");
			}
		}
		/// <summary>
		/// <para>Gets and sets the <see cref="Icon"/> that is to be associated with the <see cref="UnhandledExceptionView"/> and <see cref="UnhandledExceptionModel"/>.</para>
		/// <para>The <see cref="Icon"/> is the <see cref="System.Drawing.Icon"/> that is to be associated with the <see cref="UnhandledExceptionView"/> and <see cref="UnhandledExceptionModel"/>.</para>
		/// </summary>
		/// <value>The <see cref="Icon"/> that is to be associated with the <see cref="UnhandledExceptionView"/> and <see cref="UnhandledExceptionModel"/>.</value>
		public virtual Icon Icon {
			get {
				return this.m_icon;
			}
			set {
				if (this.m_icon == value) {
					return;
				}
				this.m_icon = value;
				this.OnPropertyChanged("Icon");
			}
		}
		/// <summary>
		/// <para>Gets and sets the destination email address where the error report will be sent.</para>
		/// </summary>
		/// <value>The destination email address where the error report will be sent.</value>
		public virtual string MailAddress {
			get {
				return this.m_mailAddress;
			}
			set {
				if (this.m_mailAddress == value) {
					return;
				}
				// m_mailAddress starts empty and can never become null, so a null value always
				// throws.
				if (value == null) {
					throw ErrorUtility.NullArgument("MailAddress", "UnhandledExceptionModel.MailAddress");
				}
				this.m_mailAddress = value;
				this.OnPropertyChanged("MailAddress");
			}
		}
		/// <summary>
		/// <para>Gets and sets the <see cref="Picture"/> that is to be associated with the <see cref="UnhandledExceptionView"/> and <see cref="UnhandledExceptionModel"/>.</para>
		/// <para>The <see cref="Picture"/> is the <see cref="System.Drawing.Image"/> that is to be associated with the <see cref="UnhandledExceptionView"/> and <see cref="UnhandledExceptionModel"/>.</para>
		/// </summary>
		/// <value>The <see cref="Picture"/> that is to be associated with the <see cref="UnhandledExceptionView"/> and <see cref="UnhandledExceptionModel"/>.</value>
		public virtual Image Picture {
			get {
				return this.m_picture;
			}
			set {
				if (this.m_picture == value) {
					return;
				}
				this.m_picture = value;
				this.OnPropertyChanged("Picture");
			}
		}
		/// <summary>
		/// <para>Gets the special events information text that should be reported as an error log.</para>
		/// </summary>
		/// <value>The special events information text that should be reported as an error log.</value>
		public virtual string SpecialEventsText {
			get {
				StringBuilder builder = new StringBuilder();
				// Built the same way as FailedLoadsText from the shared static list.
				foreach (string text in m_specialEvents) {
					builder.Append(text + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
				}
				return ((object)builder).ToString();
			}
		}
		/// <summary>
		/// <para>Gets and sets the traces information text that that is to be reported as an error log.</para>
		/// </summary>
		/// <value>The traces information text that that is to be reported as an error log.</value>
		public virtual string TracesText {
			get {
				return this.m_tracesText;
			}
			set {
				if (this.m_tracesText == value) {
					return;
				}
				this.m_tracesText = value;
				this.OnPropertyChanged("TracesText");
			}
		}
		/// <summary>
		/// <para>Gets the <see cref="IUnhandledException"/> that this model represents.</para>
		/// <para>The <see cref="UnhandledException"/> can be used to get information about the unhandled exception that is to be reported.</para>
		/// </summary>
		/// <value>The <see cref="IUnhandledException"/> that this model represents.</value>
		public virtual IUnhandledException UnhandledException {
			get {
				return this.m_unhandledException;
			}
		}
		/// <summary>
		/// <para>Gets a value indicating if the specified <see cref="UnhandledExceptionElement"/> on the <see cref="UnhandledExceptionView"/> is active.</para>
		/// <para>The <see cref="Active(UnhandledExceptionElement)"/> can be used to determine if an element on the <see cref="UnhandledExceptionView"/> is active - available to the user for selection.</para>
		/// </summary>
		/// <param name="element">The <see cref="UnhandledExceptionElement"/> to get the state of.</param>
		/// <returns>
		/// <para><b>True</b> when the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> is active.</para>
		/// <para><b>False</b> when the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> is not active.</para>
		/// </returns>
		public virtual bool Active(UnhandledExceptionElement element) {
			// Only SendMail, Restart and Details, the values above None up to Details, are
			// accepted; anything else throws an argument range error.
			if ((element <= UnhandledExceptionElement.None) || (element > UnhandledExceptionElement.Details)) {
				throw ErrorUtility.ArgumentRange("element", "UnhandledExceptionModel.Active - the 'element' argument must: SendMail, Restart, or Details; actual value is: '{0}'", element);
			}
			return this.m_active[(int)element];
		}
		/// <summary>
		/// <para>Gets a value indicating if the specified <see cref="UnhandledExceptionElement"/> on the <see cref="UnhandledExceptionView"/> is enabled.</para>
		/// <para>The <see cref="Enabled(UnhandledExceptionElement)"/> can be used to determine if an element on the <see cref="UnhandledExceptionView"/> is enabled, and thereby allow the user to activate it visually on the form.</para>
		/// <para>Enabling an element causes its check button to show a border around it, and allow the user to click it to select it.</para>
		/// </summary>
		/// <param name="element">The <see cref="UnhandledExceptionElement"/> to get the state of.</param>
		/// <returns>
		/// <para><b>True</b> when the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> is enabled.</para>
		/// <para><b>False</b> when the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> is not enabled.</para>
		/// </returns>
		public virtual bool Enabled(UnhandledExceptionElement element) {
			if ((element <= UnhandledExceptionElement.None) || (element > UnhandledExceptionElement.Details)) {
				throw ErrorUtility.ArgumentRange("element", "UnhandledExceptionModel.Enabled - the 'element' argument must: SendMail, Restart, or Details; actual value is: '{0}'", element);
			}
			return this.m_enabled[(int)element];
		}
		public virtual bool Register(

			) {
			// A second call returns false and does not attach the handler again.
			// LoadRegistrySettings derives its key from ApplicationName, so the name must be set
			// before registering.
			if (this.m_registered) {
				return false;
			}
			PRIROLOR.Platform.Utility.DotNETExtensions.System.AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
			this.LoadRegistrySettings();
			ErrorHandlingManager.AddUnhandledExceptionModel(this);
			// Set last, after the handler is attached, the settings are loaded and the manager
			// knows the model.
			this.IsRegistered = true;
			return true;
		}
		public virtual void Save() {
			// With no current error log directory nothing is written and no error is raised. The
			// result of CreateErrorLogText is not passed on to the caller.
			IErrorLogDirectory directory = ErrorHandlingManager.Manager.CurrentDirectory;
			if (directory == null) {
				return;
			}
			this.CreateErrorLogText(directory);
		}
		[Obsolete("Cannot save error information to a specific path - method has never been implemented, and shouldn't be used", false)]
		public virtual void Save(
			string path) {
		}
		/// <summary>
		/// <para>Sets a value indicating if the specified <see cref="UnhandledExceptionElement"/> on the <see cref="UnhandledExceptionView"/> is active.</para>
		/// <para>The <see cref="SetActive(UnhandledExceptionElement,Boolean)"/> can be used to set if an element on the <see cref="UnhandledExceptionView"/> is active - available to the user for selection.</para>
		/// </summary>
		/// <param name="element">The <see cref="UnhandledExceptionElement"/> to set the state of.</param>
		/// <param name="active">
		/// <para><b>True</b> to make the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> active.</para>
		/// <para><b>False</b> to make the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> inactive.</para>
		/// </param>
		public virtual void SetActive(UnhandledExceptionElement element, bool active) {
			if ((element <= UnhandledExceptionElement.None) || (element > UnhandledExceptionElement.Details)) {
				throw ErrorUtility.ArgumentRange("element", "UnhandledExceptionModel.SetActive - the 'element' argument must: SendMail, Restart, or Details; actual value is: '{0}'", element);
			}
			// Unchanged values raise no event. A change raises PropertyChanged with the name
			// "Active" whatever the element, so listeners must query the element they care about.
			if (this.m_active[(int)element] == active) {
				return;
			}
			this.m_active[(int)element] = active;
			this.OnPropertyChanged("Active");
		}
		/// <summary>
		/// <para>Sets a value indicating if the specified <see cref="UnhandledExceptionElement"/> on the <see cref="UnhandledExceptionView"/> is enabled.</para>
		/// <para>The <see cref="SetEnabled(UnhandledExceptionElement,Boolean)"/> can be used to set if an element on the <see cref="UnhandledExceptionView"/> is enabled, and thereby allow the user to activate it visually on the form.</para>
		/// <para>Enabling an element causes its check button to show a border around it, and allow the user to click it to select it.</para>
		/// </summary>
		/// <param name="element">The <see cref="UnhandledExceptionElement"/> to set the state of.</param>
		/// <param name="enabled">
		/// <para><b>True</b> to make the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> enabled.</para>
		/// <para><b>False</b> to make the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> disabled.</para>
		/// </param>
		public virtual void SetEnabled(UnhandledExceptionElement element, bool enabled) {
			if ((element <= UnhandledExceptionElement.None) || (element > UnhandledExceptionElement.Details)) {
				throw ErrorUtility.ArgumentRange("element", "UnhandledExceptionModel.SetEnabled - the 'element' argument must: SendMail, Restart, or Details; actual value is: '{0}'", element);
			}
			// Raises "Enabled" for any element, in the same way as SetActive.
			if (this.m_enabled[(int)element] == enabled) {
				return;
			}
			this.m_enabled[(int)element] = enabled;
			this.OnPropertyChanged("Enabled");
		}
		public virtual void SetException(Exception exception, bool isTerminating) {
			// A model holds one exception at a time; ShowErrorReport clears it once the report is
			// done.
			if (this.m_unhandledException != null) {
				throw ErrorUtility.InvalidOperation("UnhandledExceptionModel.SetException - an unhandled exception has already been registered");
			}
			this.m_unhandledException = new UnhandledException(exception, isTerminating);
		}
		/// <summary>
		/// <para>Sets a value indicating if the specified <see cref="UnhandledExceptionElement"/> on the <see cref="UnhandledExceptionView"/> is visible.</para>
		/// <para>The <see cref="SetVisible(UnhandledExceptionElement, bool)"/> can be used to set if an element on the <see cref="UnhandledExceptionView"/> is visible.</para>
		/// </summary>
		/// <param name="element">The <see cref="UnhandledExceptionElement"/> to set the state of.</param>
		/// <param name="visible">
		/// <para><b>True</b> to make the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> visible.</para>
		/// <para><b>False</b> to make the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> invisible.</para>
		/// </param>
		public virtual void SetVisible(UnhandledExceptionElement element, bool visible) {
			if ((element <= UnhandledExceptionElement.None) || (element > UnhandledExceptionElement.Details)) {
				throw ErrorUtility.ArgumentRange("element", "UnhandledExceptionModel.SetVisible - the 'element' argument must: SendMail, Restart, or Details; actual value is: '{0}'", element);
			}
			// Raises "Visible" for any element, in the same way as SetActive.
			if (this.m_visible[(int)element] == visible) {
				return;
			}
			this.m_visible[(int)element] = visible;
			this.OnPropertyChanged("Visible");
		}
		public virtual void ShowDialog(
			IWin32Window owner) {

			// The Reporting event comes first, then the optional auto-save, then the modal view.
			// Any exception from these is swallowed, so the Reported event, the registry save and
			// the manager save below always run.
			this.OnUnhandledExceptionReporting();
			try {
				if (this.AutoSave) {
					this.Save();
				}
				// m_view holds the view while it is open so Localize can reach it. The using block
				// disposes the view when the dialog closes, and the field is cleared only at the
				// end.
				using (UnhandledExceptionView view = this.m_view = new UnhandledExceptionView(this)) {
					if (this.m_lCtx != null) {
						// Uses the same ComponentName + ".View" name as Localize, so a view opened
						// after localization gets the same texts.
						this.m_lCtx.Localize(this.m_view, this.m_lCtx.ComponentName + ".View");
					}
					this.m_view.ShowDialog();
				}
			} catch (Exception) {
			}
			this.OnUnhandledExceptionReported();
			// Saved after the dialog has closed, so the choices the user made in the view are the
			// ones stored for the next run.
			this.SaveRegistrySettings();
			ErrorHandlingManager.Manager.Save();
			this.m_view = null;
		}
		public virtual void Unregister() {
			if (this.m_registered == false) {
				return;
			}
			// Reverses Register by detaching the handler and removing the model from the manager;
			// the flags loaded from the registry stay as they are.
			PRIROLOR.Platform.Utility.DotNETExtensions.System.AppDomain.CurrentDomain.UnhandledException -= this.CurrentDomain_UnhandledException;
			ErrorHandlingManager.RemoveUnhandledExceptionModel(this);
			this.IsRegistered = false;
		}
		/// <summary>
		/// <para>Gets a value indicating if the specified <see cref="UnhandledExceptionElement"/> on the <see cref="UnhandledExceptionView"/> is visible.</para>
		/// <para>The <see cref="Visible(UnhandledExceptionElement)"/> can be used to determine if an element on the <see cref="UnhandledExceptionView"/> is visible.</para>
		/// </summary>
		/// <param name="element">The <see cref="UnhandledExceptionElement"/> to get the state of.</param>
		/// <returns>
		/// <para><b>True</b> when the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> is visible.</para>
		/// <para><b>False</b> when the specified <paramref name="element"/> on the <see cref="UnhandledExceptionView"/> is not visible.</para>
		/// </returns>
		public virtual bool Visible(UnhandledExceptionElement element) {
			if ((element <= UnhandledExceptionElement.None) || (element > UnhandledExceptionElement.Details)) {
				throw ErrorUtility.ArgumentRange("element", "UnhandledExceptionModel.Visible - the 'element' argument must: SendMail, Restart, or Details; actual value is: '{0}'", element);
			}
			return this.m_visible[(int)element];
		}
		public virtual bool IsTopLevel {
			get {
				return this.m_isTopLevel;
			}
		}
		public virtual Bitmap[] ScreenCaptures {
			get {
				return this.m_screenCaptures;
			}
		}
		public virtual bool Localize(
			ILocalizationManager lm,
			Assembly assembly,
			String contextName,
			String componentName) {
			if (lm == null) {
				throw ErrorUtility.NullArgument("lm", "UnhandledExceptionModel.Localize");
			}
			// The context is kept for views created later by ShowDialog; a view that is already
			// open is localized immediately.
			this.m_lCtx = lm.CreateContext(componentName);
			if (this.m_view != null) {
				lm.Localize(this.m_view, assembly, contextName, componentName + ".View");
			}
			return true;
		}
		public virtual event PropertyChangedEventHandler PropertyChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_propertyChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_propertyChanged -= value; }
		}

		public UnhandledExceptionModel() {
			// The three flag arrays are indexed by (int)UnhandledExceptionElement, so the Details
			// value must stay below 4. The element checks admit only values above None up to
			// Details.
			this.m_active = new bool[4];
			this.m_enabled = new bool[4];
			this.m_visible = new bool[4];
			// Only Details starts active, enabled and visible. Restart and SendMail start false
			// until the view or LoadRegistrySettings changes them.
			this.m_active[(int)UnhandledExceptionElement.Details] = true;
			this.m_enabled[(int)UnhandledExceptionElement.Details] = true;
			this.m_visible[(int)UnhandledExceptionElement.Details] = true;
			// AutoSave defaults to true only when the platform ID carries the DevelopmentMachine
			// flag.
			this.m_autoSave = ((PRIROLOR.Platform.Utility.DotNETExtensions.System.BKOperatingSystem.BKPlatformID & BKPlatformID.DevelopmentMachine) != 0);
		}

		public UnhandledExceptionModel(
			Exception exception,
			bool isTerminating)
			: this() {
			this.m_unhandledException = new UnhandledException(exception, isTerminating);
		}

		/// <summary>
		/// Subscriber exceptions are swallowed so that a failing handler cannot stop the report or
		/// the shutdown.
		/// </summary>
		protected virtual void OnUnhandledExceptionReporting() {
			EventHandler handler = this.m_unhandledExceptionReporting;
			if (handler != null) {
				try {
					handler(this, EventArgs.Empty);
				} catch (Exception) {
				}
			}
		}
		protected virtual void OnUnhandledExceptionReported() {
			EventHandler handler = this.m_unhandledExceptionReported;
			if (handler != null) {
				try {
					handler(this, EventArgs.Empty);
				} catch (Exception) {
				}
			}
		}
		/// <summary>
		/// Unlike the report events, this does not catch, so an exception from a handler reaches
		/// the caller of the setter.
		/// </summary>
		protected virtual void OnPropertyChanged(string name) {
			PropertyChangedEventHandler handler = this.m_propertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
			// Only the first exception is reported. One raised while it is still being handled
			// returns here and never reaches SetException, which would throw because an exception
			// is already stored.
			if (this.HandlingException) {
				return;
			}
			// Set before anything else that can throw, so a second event arriving while this one
			// runs takes the early return above.
			this.HandlingException = true;
			this.SetException((Exception)e.ExceptionObject, e.IsTerminating);
			this.ShowErrorReport(sender);
		}
		protected string ConstructDetailsText(

			) {
			// Without an exception the text is empty. Sections follow a fixed order, and a section
			// whose information is null or empty is left out together with its heading, so the
			// text can also be empty when every section is.
			if (this.m_unhandledException == null) {
				return string.Empty;
			}
			string text = string.Empty;
			string head = this.m_unhandledException.Information(UnhandledExceptionType.ExceptionTrace, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textUnhandledException + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.StackTrace, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textStackTrace + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.CurrentProcess, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textCurrentProcess + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.CurrentThread, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textCurrentThread + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Machine, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textMachine + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.OperatingSystem, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textOperatingSystem + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.DotNet, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textDotNETRuntime + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Platform, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textPlatform + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Store, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textStore + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Memory, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textMemory + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.SystemInformation, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textSystemInformation + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Globalization, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textGlobalization + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.TimeZone, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textTimeZone + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.InstalledFonts, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textInstalledFonts + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.EnvironmentVariables, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textEnvironmentVariables + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Screen, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textScreens + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.ExecutingAssembly, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textExecutingAssembly + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Thread, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textThreads + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Assemblies, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textAssemblies + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			head = this.m_unhandledException.Information(UnhandledExceptionType.Module, 3);
			if (string.IsNullOrEmpty(head) == false) {
				text += UnhandledExceptionModel.textModules + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
				text += head + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine;
			}
			return text;
		}
		private bool CreateErrorLogZip(
			IErrorLogDirectory directory) {
			return false;
		}
		private bool CreateErrorLogText(
			IErrorLogDirectory directory) {
			// A null name means no log can be made, and false is returned before anything is
			// created.
			string logName = directory.ConstructNewErrorLogName(ErrorLogType.Text, String.Empty);
			if (logName == null) {
				return false;
			}
			// Any failure while creating or writing the log is sent to the logger and reported as
			// false. A log already made by Create is left in place.
			IErrorLog log = null;
			try {
				log = directory.Logs.Create(logName);
				StringBuilder builder = new StringBuilder();
				// The details text comes first. Then come the application text, failed loads,
				// special events and traces, each preceded by the divider and a heading and
				// skipped when empty.
				builder.Append(this.DetailsText + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
				string text = this.ApplicationText;
				if (string.IsNullOrEmpty(text) == false) {
					builder.Append(this.textDivider + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(UnhandledExceptionModel.textApplication + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(ErrorHandlingManager.IndentTexts(text, 3) + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
				}
				text = this.FailedLoadsText;
				if (string.IsNullOrEmpty(text) == false) {
					builder.Append(this.textDivider + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(UnhandledExceptionModel.textFailedLoads + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(ErrorHandlingManager.IndentTexts(text, 3) + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
				}
				text = this.SpecialEventsText;
				if (string.IsNullOrEmpty(text) == false) {
					builder.Append(this.textDivider + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(UnhandledExceptionModel.textSpecialEvents + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(ErrorHandlingManager.IndentTexts(text, 3) + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
				}
				text = this.TracesText;
				if (string.IsNullOrEmpty(text) == false) {
					builder.Append(this.textDivider + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(UnhandledExceptionModel.textTraces + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(ErrorHandlingManager.IndentTexts(text, 3) + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
					builder.Append(PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.NewLine);
				}
				log.Files.Primary.Text = ((object)builder).ToString();
			} catch (Exception e) {
				m_logger.LogIf(TraceLevel.Error, "{0} - cannot write error log file: '{1}' - error: \r\n{2}", "UnhandledExceptionModel.CreateErrorLogText(IErrorLogDirectory)", logName, ErrorUtility.GetCompleteExceptionMessage(e, new string(' ', 4)));
				return false;
			}
			return true;
		}
		private ImageFormat GetImageFormat(
			string format) {
			if (format == null) {
				throw ErrorUtility.NullArgument("format", "UnhandledExceptionModel.GetImageFormat(string)");
			}
			format = format.ToUpper(CultureInfo.InvariantCulture);
			switch (format) {
				case "BMP":
				return ImageFormat.Bmp;
				case "GIF":
				return ImageFormat.Gif;
				case "JPG":
				case "JPEG":
				return ImageFormat.Jpeg;
				case "PNG":
				return ImageFormat.Png;
			}
			throw ErrorUtility.Argument("format", "{0} - unrecognized image format: '{1}'", "UnhandledExceptionModel.GetImageFormat(string)", format);
		}
		private void LoadRegistrySettings(
			) {
			string keyName = UnhandledExceptionModel.RegistryKeyNamePlatform + this.ApplicationName;
			bool deletedKeyName = false;
			// When ApplicationName has no extension, settings are first looked for under the name
			// plus the extension of the AppDomain application name. For ApplicationName "Viewer"
			// and a domain name "Viewer.exe", that is the key ending in "Viewer.exe". A key found
			// there is read and then deleted, and the key without extension is not read.
			if (Path.GetExtension(this.ApplicationName).Length == 0) {
				string extension = Path.GetExtension(PRIROLOR.Platform.Utility.DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation.ApplicationName);
				// If the domain name has no extension either, this reads and then deletes the very
				// key that SaveRegistrySettings writes.
				deletedKeyName = this.LoadRegistrySettings(keyName + extension, true);
			}
			// The plain key is read only when the extended key was missing. A failure inside the
			// extended read also counts as handled and skips it.
			if (deletedKeyName == false) {
				this.LoadRegistrySettings(keyName, false);
			}
		}
		private bool LoadRegistrySettings(
			string keyName,
			bool delete) {
			// Every failure, including access errors, returns true, so the caller treats the key
			// as handled and does not fall back to the plain key.
			try {
				bool registryKeyLoaded = false;
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, false)) {
					if (key == null) {
						return false;
					}
					registryKeyLoaded = true;
					// The current flag is the default, so a missing value leaves it unchanged. A
					// value stored as anything other than a DWORD makes the cast throw, and the
					// catch then leaves this flag and the following one as they were.
					object value = (int)key.GetValue(UnhandledExceptionModel.RegistryValueNameRestart, Convert.ToInt32(this.m_active[(int)UnhandledExceptionElement.Restart]));
					this.m_active[(int)UnhandledExceptionElement.Restart] = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
					value = (int)key.GetValue(UnhandledExceptionModel.RegistryValueNameSendMail, Convert.ToInt32(this.m_active[(int)UnhandledExceptionElement.SendMail]));
					this.m_active[(int)UnhandledExceptionElement.SendMail] = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
				}
				// The subkey is deleted only after the using block has closed the handle, and only
				// when it existed.
				if ((registryKeyLoaded) && (delete)) {
					Registry.CurrentUser.DeleteSubKeyTree(keyName);
				}
				return true;
			} catch (Exception) {
				// Never fail!
				return true;
			}
		}
		private void SaveRegistrySettings(
			) {
			// Writes always go to the key without the extension, as DWORD values 0 or 1 for the
			// active state of Restart and SendMail. Any registry error is ignored, and the key is
			// closed in finally.
			string keyName = UnhandledExceptionModel.RegistryKeyNamePlatform + this.ApplicationName;
			RegistryKey key = null;
			try {
				key = Registry.CurrentUser.OpenSubKey(keyName, true);
				// OpenSubKey returns null when the key does not exist, so the key is created on
				// the first save.
				if (key == null) {
					key = Registry.CurrentUser.CreateSubKey(keyName);
				}
				if (key == null) {
					return;
				}
				key.SetValue(UnhandledExceptionModel.RegistryValueNameRestart, Convert.ToInt32(this.m_active[(int)UnhandledExceptionElement.Restart]));
				key.SetValue(UnhandledExceptionModel.RegistryValueNameSendMail, Convert.ToInt32(this.m_active[(int)UnhandledExceptionElement.SendMail]));
			} catch (Exception) {
			} finally {
				if (key != null) {
					key.Close();
					key = null;
				}
			}
		}
		private void ScreenCapture(

			) {
			this.m_screenCapturesPng = new byte[0][];
			this.m_screenCaptures = new Bitmap[0];
			return;
		}
		private void ShowErrorReport(
			object sender) {
			if (this.m_unhandledException == null) {
				throw ErrorUtility.InvalidOperation("UnhandledExceptionModel.ShowErrorReport - an unhandled exception has not been registered");
			}
			// The exception texts are built here, on the thread that raised the event, before the
			// report reads them.
			this.m_unhandledException.ConstructTexts();
			// Read before any thread switch, because the termination path below depends on the
			// kind of thread that raised the exception, not on the thread that shows the report.
			bool isBackgroundThread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.IsBackground;
			try {
				// Without a sender the message box is shown on a new STA thread, which Windows
				// Forms dialogs need. Join blocks the caller until the box is closed, and
				// m_isTopLevel records that this path was taken.
				if (sender == null) {
					this.m_isTopLevel = true;
					PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(this.ThreadUnhandledExceptionReport);
					thread.ApartmentState = System.Threading.ApartmentState.STA;
					thread.Name = "Unhandled Exception Reporting";
					thread.Start();
					// The caller waits here, so Application.Exit below runs only after the user
					// has closed the box.
					thread.Join();
				} else {
					this.ThreadUnhandledExceptionReport();
				}
			} catch (Exception) {
			} finally {
				// Cleared whether or not the report succeeded, so SetException would accept a new
				// exception. HandlingException is not reset here, so the AppDomain handler keeps
				// ignoring every later exception.
				this.m_unhandledException = null;
			}

			try {
				Application.Exit();
				// On a background thread the caller returns after Application.Exit, so a thread of
				// highest priority is started that ends the process after 10 seconds. Being a
				// background thread itself, it does not keep the process alive if every foreground
				// thread exits first.
				if (isBackgroundThread/*<the ShowErrorReport was called from a thread that is a background thread>*/) {
					PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(this.ThreadTerminateProcess) {
						ApartmentState = System.Threading.ApartmentState.STA,
						Name = "Unhandled Exception Process Termination",
						IsBackground = true,
						Priority = System.Threading.ThreadPriority.Highest
					};
					thread.Start();
				}
			} catch (Exception) {
			} finally {
				// A foreground caller ends the process as soon as Application.Exit returns. This
				// runs in finally, so it also happens when Application.Exit or the thread start
				// throws.
				if (isBackgroundThread == false) {
					Win32.Process.TerminateProcess(Win32.Process.GetCurrentProcess(), 1067);
				}
			}
		}
		private void ThreadUnhandledExceptionReport(

			) {
			try {
				// The message shows the exception trace and the thread information. Any failure,
				// including failure to show the box, is swallowed so the shutdown that follows
				// still runs.
				string message = string.Format(CultureInfo.InvariantCulture, "Unexpected exception: {0}\r\nThread: {1}", this.m_unhandledException.Information(UnhandledExceptionType.ExceptionTrace, 0), this.m_unhandledException.Information(UnhandledExceptionType.CurrentThread, 0));
				MessageBox.Show(message, "Error");
			} catch (Exception) {
			}
		}
		private void ThreadTerminateProcess(

			) {
			// Gives Application.Exit ten seconds to close the message loops before the process is
			// ended.
			PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(10000);
			Win32.Process.TerminateProcess(Win32.Process.GetCurrentProcess(), 1067);
		}
		private void TracesCapture(

			) {
			try {
				string fileName = LogWriter.TracesPath;
				if (File.Exists(fileName) == false) {
					return;
				}
				using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					using (StreamReader reader = new StreamReader(fileStream, Encoding.UTF8)) {
						long length = reader.BaseStream.Length;
						if (length == 0) {
							return;
						}
						long position = 0;
						if (length > (1000 * 1000) /*<the trace file is too big to read completely>*/) {
							position = length - (1000 * 1000);
						}
						if (position > 0/*<there is a position to seek for the reading of the trace file>*/) {
							reader.BaseStream.Position = position;
						}
						this.m_tracesText = reader.ReadToEnd();
					}
				}
			} catch (Exception e) {
				m_logger.LogIf(TraceLevel.Error, "{0} - could not get content of the trace file - error:\r\n{1}", "UnhandledExceptionModel.TracesCapture", ErrorUtility.GetCompleteExceptionMessage(e, new string(' ', 3)));
			}
		}
	}
}
