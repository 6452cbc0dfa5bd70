/*
 * Shows a Windows Forms dialog for an unhandled exception, whose texts, check boxes and height
 * follow properties that a derived form connects to its own controls. The derived form assigns the
 * protected control properties and then calls InitializeForm. That call measures the layout, finds
 * the application name and loads the remembered Restart and SendMail choices from a per-user
 * registry key. Assigning UnhandledException builds a details text from report sections, which the
 * Details button shows in a separate modal form. Text and size changes go through UpdateUI, which
 * does nothing until the first paint; closing writes changed check box states back through the
 * registry key, which stays open until Dispose.
 */
namespace PRIROLOR.Platform.Utility {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;

    using AppDomain = PRIROLOR.Platform.Utility.DotNETExtensions.System.AppDomain;
    using Environment = PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment;

    /// <summary>
    /// The base constructor creates no controls, so every control-backed property reads false or
    /// null and ignores writes until the derived form assigns the matching protected control
    /// property.
    /// </summary>
    public class UnhandledExceptionFormBase : Form, IUnhandledExceptionForm, ILocalizable {

        /// <summary>
        /// GetRegistrySettings appends the application name directly to this path, so the trailing
        /// backslash makes the application name a subkey under it.
        /// </summary>
        public const string RegistryKeyNamePlatform = @"SOFTWARE\Lorvinia and Drabera\Platform\ErrorHandling\";

        /// <summary>
        /// SaveRegistrySettings stores these values as 1 or 0, and GetRegistrySettings reads them
        /// back through Convert.ToBoolean.
        /// </summary>
        public const string RegistryValueNameRestart = "Restart";
        public const string RegistryValueNameSendMail = "SendMail";

        /// <summary>
        /// The constructor does no setup; InitializeForm does that work once the derived form has
        /// assigned its controls.
        /// </summary>
        public UnhandledExceptionFormBase() {
        }

        /// <summary>
        /// This is plain storage and writing it refreshes nothing. The UnhandledException setter
        /// overwrites it, and the Details button reads the backing field when it is clicked.
        /// </summary>
        public virtual string DetailsText {
            get {
                return m_detailsText;
            }
            set {
                m_detailsText = value;
            }
        }

        /// <summary>
        /// Like the other Enable and Visible properties, this reads false and ignores writes while
        /// no control is assigned. Each write calls UpdateUI because the report label wording and
        /// the form height depend on which controls are visible and enabled.
        /// </summary>
        public virtual bool EnableDetails {
            get {
                if (buttonDetails == null) {
                    return false;
                }

                return buttonDetails.Enabled;
            }
            set {
                if (buttonDetails == null) {
                    return;
                }

                buttonDetails.Enabled = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Enabling and showing the send mail box switches the report label to the send wording in
        /// UpdateUI; otherwise the log wording is used.
        /// </summary>
        public virtual bool EnableSendMail {
            get {
                if (checkSendMail == null) {
                    return false;
                }

                return checkSendMail.Enabled;
            }
            set {
                if (checkSendMail == null) {
                    return;
                }

                checkSendMail.Enabled = value;
                UpdateUI();
            }
        }

        public virtual bool EnableRestart {
            get {
                if (checkRestart == null) {
                    return false;
                }

                return checkRestart.Enabled;
            }
            set {
                if (checkRestart == null) {
                    return;
                }

                checkRestart.Enabled = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// A non-empty address enables and shows the send mail box, and a null or empty one
        /// disables and hides it. For example, "" gives false, so UpdateUI picks textLogErrorReport
        /// and textLogWarning for the report label.
        /// </summary>
        public virtual string MailAddress {
            get {
                return m_mailAddress;
            }
            set {
                m_mailAddress = value;
                EnableSendMail = VisibleSendMail = (m_mailAddress != null && m_mailAddress.Length > 0);
                UpdateUI();
            }
        }

        /// <summary>
        /// Unlike the other control-backed setters, this one does not call UpdateUI, because the
        /// image has no effect on texts or height.
        /// </summary>
        public virtual Image PictureApplication {
            get {
                if (pictureBoxApplication == null) {
                    return null;
                }

                return pictureBoxApplication.Image;
            }
            set {
                if (pictureBoxApplication == null) {
                    return;
                }

                pictureBoxApplication.Image = value;
            }
        }

        /// <summary>
        /// InitializeForm seeds this from the registry. SaveRegistrySettings later compares the
        /// check state against the loaded value to decide whether to write.
        /// </summary>
        public virtual bool RestartApplication {
            get {
                if (checkRestart == null) {
                    return false;
                }

                return checkRestart.Checked;
            }
            set {
                if (checkRestart == null) {
                    return;
                }

                checkRestart.Checked = value;
                UpdateUI();
            }
        }

        public virtual bool SendMail {
            get {
                if (checkSendMail == null) {
                    return false;
                }

                return checkSendMail.Checked;
            }
            set {
                if (checkSendMail == null) {
                    return;
                }

                checkSendMail.Checked = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Setting this rebuilds DetailsText at once with the section headings current at that
        /// moment. Call Localize first if the headings should be localized, because a later
        /// Localize does not rebuild the text.
        /// </summary>
        public virtual UnhandledException UnhandledException {
            get {
                return m_unhandledException;
            }
            set {
                m_unhandledException = value;
                DetailsText = ConstructDetailsText();
            }
        }

        public virtual bool VisibleDetails {
            get {
                if (buttonDetails == null) {
                    return false;
                }

                return buttonDetails.Visible;
            }
            set {
                if (buttonDetails == null) {
                    return;
                }

                buttonDetails.Visible = value;
                UpdateUI();
            }
        }

        public virtual bool VisibleSendMail {
            get {
                if (checkSendMail == null) {
                    return false;
                }

                return checkSendMail.Visible;
            }
            set {
                if (checkSendMail == null) {
                    return;
                }

                checkSendMail.Visible = value;
                UpdateUI();
            }
        }

        public virtual bool VisibleRestart {
            get {
                if (checkRestart == null) {
                    return false;
                }

                return checkRestart.Visible;
            }
            set {
                if (checkRestart == null) {
                    return;
                }

                checkRestart.Visible = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Replaces the default texts with strings from the manager and then refreshes the
        /// controls; a null manager throws before any text changes.
        /// </summary>
        public virtual bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName) {
            if (lm == null) {
                throw ErrorUtility.NullArgument("lm", "UnhandledExceptionFormBase.Localize");
            }

            // Each key is the component name plus a fixed suffix; for example, a component name of
            // "ErrorForm" looks up "ErrorForm.CheckRestart".
            textCheckRestart = lm.GetString(assembly, contextName, componentName + ".CheckRestart");

            textClose = lm.GetString(assembly, contextName, componentName + ".Close");

            textCurrentProcess = lm.GetString(assembly, contextName, componentName + ".CurrentProcess");
            textCurrentThread = lm.GetString(assembly, contextName, componentName + ".CurrentThread");

            textDetails = lm.GetString(assembly, contextName, componentName + ".Details");
            textDotNETRuntime = lm.GetString(assembly, contextName, componentName + ".DotNETRuntime");

            textLogErrorReport = lm.GetString(assembly, contextName, componentName + ".LogErrorReport");
            textLogWarning = lm.GetString(assembly, contextName, componentName + ".LogWarning");
            textLost = lm.GetString(assembly, contextName, componentName + ".Lost");

            textMachine = lm.GetString(assembly, contextName, componentName + ".Machine");
            textMemory = lm.GetString(assembly, contextName, componentName + ".Memory");
            textModules = lm.GetString(assembly, contextName, componentName + ".Modules");
            textMustClose = lm.GetString(assembly, contextName, componentName + ".MustClose");

            textOperatingSystem = lm.GetString(assembly, contextName, componentName + ".OperatingSystem");

            textPlatform = lm.GetString(assembly, contextName, componentName + ".Platform");

            textRestart = lm.GetString(assembly, contextName, componentName + ".Restart");

            textSeeContent = lm.GetString(assembly, contextName, componentName + ".SeeContent");
            textSendErrorReport = lm.GetString(assembly, contextName, componentName + ".SendErrorReport");
            textSendMail = lm.GetString(assembly, contextName, componentName + ".SendMail");
            textSendWarning = lm.GetString(assembly, contextName, componentName + ".SendWarning");
            textStackTrace = lm.GetString(assembly, contextName, componentName + ".StackTrace");
            textStore = lm.GetString(assembly, contextName, componentName + ".Store");
            textTellBK = lm.GetString(assembly, contextName, componentName + ".TellBK");
            textThreads = lm.GetString(assembly, contextName, componentName + ".Threads");
            textTitle = lm.GetString(assembly, contextName, componentName + ".Title");

            textUnhandledException = lm.GetString(assembly, contextName, componentName + ".UnhandledException");

            // Before the first paint this call returns early, and the new texts are applied when
            // OnPaint runs UpdateUI for the first time.
            UpdateUI();

            // Every path that does not throw returns true.
            return true;
        }

        // ILocalizable localized text

        private string textCheckRestart = "Restart the {0}";

        /// <summary>
        /// These defaults stay in use until Localize replaces them. A "{0}" placeholder is filled
        /// with the application name by string.Format in UpdateUI, and "&amp;" marks the access key
        /// in button texts.
        /// </summary>
        private string textClose = "&Close";

        private string textCurrentProcess = "Process information:";
        private string textCurrentThread = "Current thread information:";

        private string textDetails = "&Details";
        private string textDotNETRuntime = ".NET Runtime:";

        private string textGlobalization = "Globalization:";

        private string textInstalledFonts = "Installed Font Families:";

        private string textLogErrorReport = "An error report is saved that can help us understand the problem and that can help us improve {0}. We will treat this report as confidential.";
        private string textLost = "If you were in the middle of something, the information you were working on might be lost.";
        private string textLogWarning = "The error report may contain information that you may not want to reveal to others.";

        private string textMachine = "Computer:";
        private string textMemory = "Memory:";
        private string textModules = "Loaded modules (DLL's):";
        private string textMustClose = "{0} has encountered a problem and needs to close. We are sorry for the inconvenience.";

        private string textOperatingSystem = "Operating System:";

        private string textPlatform = "EVRILIX Platform:";

        private string textRestart = "Restart the application";

        private string textSeeContent = "To see what data the error report contains, click the Details button.";
        private string textSendErrorReport = "We have created an error report that you can send by e-mail to help us improve {0}. We will treat this report as confidential.";
        private string textSendMail = "Send report to SOLNETO";
        private string textSendWarning = "The error report may contain information that you may not want to reveal to others, or that you may not want to be transmitted across the Internet.\r\nIn that case, do not send the error report.";
        private string textStackTrace = "Stack trace:";
        private string textStore = "Store:";

        private string textSystemInformation = "System Information:";

        /// <summary>
        /// In a label the doubled ampersand shows as a single character instead of marking an
        /// access key.
        /// </summary>
        private string textTellBK = "You may tell Torvodor && Zenremex about the problem.";
        private string textThreads = "Running threads:";
        private string textTitle = "Torvodor & Zenremex Error Report";

        private string textUnhandledException = "Unhandled Exception:";

        /// <summary>
        /// The setter moves the Click subscription from the old button to the new one, so whichever
        /// button is assigned reaches the overridable ButtonDetails_Click. The equality check stops
        /// the same button from being subscribed twice.
        /// </summary>
        protected virtual Button ButtonDetails {
            get {
                return buttonDetails;
            }
            set {
                if (buttonDetails == value) {
                    return;
                }

                // remove the delegate which calls the overriden method from the old control.
                if (buttonDetails != null) {
                    buttonDetails.Click -= ButtonDetails_Click;
                }

                // set buttonDetails to new control, or null
                buttonDetails = value;

                // add delegate to original method of new control
                if (buttonDetails != null) {
                    buttonDetails.Click += ButtonDetails_Click;
                }
            }
        }

        /// <summary>
        /// This follows the same handler-moving pattern as ButtonDetails, so the assigned button
        /// reaches ButtonClose_Click.
        /// </summary>
        protected virtual Button ButtonClose {
            get {
                return buttonClose;
            }
            set {
                if (buttonClose == value) {
                    return;
                }

                // remove the delegate which calls the overriden method from the old control.
                if (buttonClose != null) {
                    buttonClose.Click -= ButtonClose_Click;
                }

                // set buttonClose to new control, or null
                buttonClose = value;

                // add delegate to original method of new control
                if (buttonClose != null) {
                    buttonClose.Click += ButtonClose_Click;
                }
            }
        }

        /// <summary>
        /// This and the following control properties only store the reference. They wire no events
        /// and do not call UpdateUI.
        /// </summary>
        protected virtual CheckBox CheckSendMail {
            get {
                return checkSendMail;
            }
            set {
                checkSendMail = value;
            }
        }

        protected virtual CheckBox CheckRestart {
            get {
                return checkRestart;
            }
            set {
                checkRestart = value;
            }
        }

        protected virtual Label LabelTop {
            get {
                return labelTop;
            }
            set {
                labelTop = value;
            }
        }

        protected virtual Label LabelLost {
            get {
                return labelLost;
            }
            set {
                labelLost = value;
            }
        }

        protected virtual Label LabelTellBK {
            get {
                return labelTellBK;
            }
            set {
                labelTellBK = value;
            }
        }

        protected virtual Label LabelErrorReport {
            get {
                return labelErrorReport;
            }
            set {
                labelErrorReport = value;
            }
        }

        protected virtual Panel PanelTop {
            get {
                return panelTop;
            }
            set {
                panelTop = value;
            }
        }

        protected virtual PictureBox PictureBoxApplication {
            get {
                return pictureBoxApplication;
            }
            set {
                pictureBoxApplication = value;
            }
        }

        /// <summary>
        /// Returns an empty string when no exception is set. Otherwise it concatenates a heading
        /// line and a body line for each section, in a fixed order.
        /// </summary>
        protected string ConstructDetailsText() {
            if (m_unhandledException == null) {
                return string.Empty;
            }

            StringBuilder stringBuilder = new StringBuilder();

            // Each block asks for one section with the same second argument, 3. A section is
            // appended only when its text is non-empty; for example, if only ExceptionTrace and
            // StackTrace return text, the result is heading, trace, heading, stack, each followed
            // by a newline.
            string s = m_unhandledException.Information(UnhandledExceptionType.ExceptionTrace, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textUnhandledException + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.StackTrace, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textStackTrace + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.CurrentProcess, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textCurrentProcess + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.CurrentThread, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textCurrentThread + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.Machine, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textMachine + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.OperatingSystem, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textOperatingSystem + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.DotNet, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textDotNETRuntime + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.Store, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textStore + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.Memory, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textMemory + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.SystemInformation, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textSystemInformation + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.Globalization, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textGlobalization + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.InstalledFonts, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textInstalledFonts + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.Platform, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textPlatform + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.Thread, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textThreads + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            s = m_unhandledException.Information(UnhandledExceptionType.Module, 3);
            if ((s != null) && (s.Length > 0)) {
                stringBuilder.Append(textModules + Environment.NewLine);
                stringBuilder.Append(s + Environment.NewLine);
            }

            // A non-empty result always ends with a newline, because each body is appended with
            // one.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Loads both remembered choices and keeps the key handle open so SaveRegistrySettings can
        /// write through it later.
        /// </summary>
        protected void GetRegistrySettings() {
            // Both values default to true, so a missing key, a missing value or a failed read
            // leaves both boxes checked.
            m_registryRestartApplication = true;
            m_registrySendMail = true;

            // This needs m_applicationName, which InitializeForm sets before calling this method.
            m_registryKeyNameApplication = RegistryKeyNamePlatform + m_applicationName;

            RegistryKey registryKeyCurrentUser = Registry.CurrentUser;

            // The key is opened writable because SaveRegistrySettings writes through this same
            // handle.
            m_registryKeyApplication = registryKeyCurrentUser.OpenSubKey(m_registryKeyNameApplication, true);
            if (m_registryKeyApplication == null) {
                // CreateSubKey creates any missing parts of the path, so the first run leaves a
                // key for the next save.
                m_registryKeyApplication = registryKeyCurrentUser.CreateSubKey(m_registryKeyNameApplication);
            }

            // If neither call gives a key, the defaults stay, and SaveRegistrySettings returns
            // early because the handle is null.
            if (m_registryKeyApplication == null) {
                return;
            }

            try {
                // GetValue returns the stored value or the current default, and Convert.ToBoolean
                // turns a stored 0 into false and any other number into true. If a read fails, the
                // exception is swallowed; a failure on the second read keeps the first value
                // already loaded.
                m_registryRestartApplication = Convert.ToBoolean(m_registryKeyApplication.GetValue(RegistryValueNameRestart, m_registryRestartApplication), CultureInfo.InvariantCulture);
                m_registrySendMail = Convert.ToBoolean(m_registryKeyApplication.GetValue(RegistryValueNameSendMail, m_registrySendMail), CultureInfo.InvariantCulture);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Call this after the controls are assigned, because it measures their positions and sets
        /// their initial state.
        /// </summary>
        protected void InitializeForm() {
            m_unhandledException = null;

            if ((checkRestart != null) && (checkSendMail != null)) {
                // This spacing acts as one check box row height in UpdateUI; for example, tops of
                // 200 and 224 give 24. It stays 0 unless both check boxes exist.
                m_heightDifferenceCheckBoxes = this.checkRestart.Top - this.checkSendMail.Top;
            }
            // This is the space from the top of the buttons to the bottom of the client area.
            // UpdateUI keeps that space below the check box rows when it resizes the form.
            m_heightDifferenceButtons = ClientSize.Height - buttonDetails.Top;

            AppDomain appDomain = AppDomain.CurrentDomain;
            m_applicationName = appDomain.SetupInformation.ApplicationName;
            // An empty application name falls back to the domain's friendly name, which is then
            // used in the title, the labels and the registry path.
            if ((m_applicationName == null) || (m_applicationName.Length == 0)) {
                m_applicationName = appDomain.FriendlyName;
            }

            // Through its setter, the empty address first hides and disables the send mail box;
            // the later EnableSendMail and VisibleSendMail calls show it again. Assigning
            // MailAddress after InitializeForm decides the final state.
            MailAddress = string.Empty;
            DetailsText = string.Empty;

            // This must run before the RestartApplication and SendMail assignments below, which
            // use the loaded values.
            GetRegistrySettings();

            // These setters call UpdateUI, which returns early before the first paint, so the
            // layout is computed on that paint.
            EnableDetails = true;
            VisibleDetails = true;

            EnableRestart = true;
            VisibleRestart = true;
            RestartApplication = m_registryRestartApplication;

            EnableSendMail = true;
            VisibleSendMail = true;
            SendMail = m_registrySendMail;
        }

        /// <summary>
        /// Writes a value only when the user changed its check box from the loaded value; for
        /// example, loaded true and now unchecked writes 0. Errors are swallowed, so a registry
        /// failure cannot stop the form from closing.
        /// </summary>
        protected void SaveRegistrySettings() {
            if (m_registryKeyApplication == null) {
                return;
            }

            try {
                if (checkRestart.Checked != m_registryRestartApplication) {
                    // Convert.ToInt32 turns the bool into 1 or 0, which GetRegistrySettings reads
                    // back as a bool.
                    m_registryKeyApplication.SetValue(RegistryValueNameRestart, Convert.ToInt32(checkRestart.Checked));
                }
                if (checkSendMail.Checked != m_registrySendMail) {
                    m_registryKeyApplication.SetValue(RegistryValueNameSendMail, Convert.ToInt32(checkSendMail.Checked));
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Reapplies all texts and recomputes the client height from which check boxes are visible.
        /// </summary>
        protected void UpdateUI() {
            // Until the first paint, nothing is applied; OnPaint clears the flag and makes the
            // first real call.
            if (m_firstPaint) {
                return;
            }

            // With an application name of MyApp, the caption becomes "MyApp - " followed by
            // textTitle.
            Text = m_applicationName + " - " + textTitle;

            if (checkSendMail != null) {
                checkSendMail.Text = textSendMail;
            }
            if (checkRestart != null) {
                checkRestart.Text = textRestart;
            }
            if (buttonDetails != null) {
                buttonDetails.Text = textDetails;
            }
            if (buttonClose != null) {
                buttonClose.Text = textClose;
            }
            if (labelTop != null) {
                labelTop.Text = string.Format(CultureInfo.CurrentCulture, textMustClose, m_applicationName);
            }
            if (labelLost != null) {
                labelLost.Text = textLost;
            }
            if (labelTellBK != null) {
                labelTellBK.Text = textTellBK;
            }
            if (checkRestart != null) {
                // This overwrites the text set from textRestart above, so the box ends up showing
                // textCheckRestart with the application name inserted.
                checkRestart.Text = string.Format(CultureInfo.CurrentCulture, textCheckRestart, m_applicationName);
            }

            // the next thing depends on what is displayed.
            string s1 = null;
            string s2 = null;

            // The send wording is used only when the send mail box exists and is both visible and
            // enabled; in every other case the log wording is used.
            if ((checkSendMail != null) && (checkSendMail.Visible) && (checkSendMail.Enabled)) {
                s1 = textSendErrorReport;
                s2 = textSendWarning;
            }
            else {
                s1 = textLogErrorReport;
                s2 = textLogWarning;
            }

            // Only the first paragraph is formatted with the application name; the warning is used
            // as it stands.
            s1 = string.Format(CultureInfo.CurrentCulture, s1, m_applicationName);

            if (labelErrorReport != null) {
                // This builds the warning paragraphs separated by blank lines, and the hint about
                // the Details button is added only when that button is visible and enabled.
                labelErrorReport.Text = s1 + Environment.NewLine + Environment.NewLine +
                    s2 + Environment.NewLine + Environment.NewLine +
                    ((buttonDetails.Visible) && (buttonDetails.Enabled) ? textSeeContent : string.Empty);
            }

            // The height starts at the top of the first check box, gains one row for the space
            // under the rows, and gains one more row per visible box. With a top of 200, a spacing
            // of 24, both boxes visible and a button margin of 40, the height is 200+24+24+24+40 =
            // 312; hiding the send box gives 288.
            int height = 0;

            if (checkSendMail != null) {
                height = checkSendMail.Top;
            }
            else if (checkRestart != null) {
                height = checkRestart.Top;
            }

            height += m_heightDifferenceCheckBoxes;

            if ((checkSendMail != null) && (checkSendMail.Visible)) {
                height += m_heightDifferenceCheckBoxes;
            }
            if ((checkRestart != null) && (checkRestart.Visible)) {
                height += m_heightDifferenceCheckBoxes;
            }

            // Only the height changes, and the width stays as it is.
            ClientSize = new Size(ClientSize.Width, height + m_heightDifferenceButtons);
        }

        // Overrides

        protected override void OnClosing(CancelEventArgs e) {
            // The base call runs the Closing handlers first. The settings are saved afterward,
            // even when a handler has set e.Cancel.
            base.OnClosing(e);

            SaveRegistrySettings();
        }

        protected override void OnPaint(PaintEventArgs e) {
            // The flag is cleared before UpdateUI because UpdateUI returns at once while the flag
            // is set; after this point every property change updates the form immediately.
            base.OnPaint(e);

            if (m_firstPaint) {
                m_firstPaint = false;
                UpdateUI();
            }

            Graphics graphics = e.Graphics;

            // Without a top panel, the first separator is drawn at the top edge of the form.
            int y = 0;
            if (panelTop != null) {
                y = panelTop.Bottom + 1;
            }
            int right = Right;

            // A black line with a white line one pixel below it gives a two-tone separator, drawn
            // under the top panel and again under the report label.
            graphics.DrawLine(m_blackPen, 0, y, right, y);
            graphics.DrawLine(m_whitePen, 0, y + 1, right, y + 1);
            if (labelErrorReport != null) {
                // The second separator sits a third of a check box row below the report label; for
                // example, a spacing of 24 puts it 8 pixels lower.
                y = labelErrorReport.Bottom + m_heightDifferenceCheckBoxes / 3;
            }
            graphics.DrawLine(m_blackPen, 0, y, right, y);
            graphics.DrawLine(m_whitePen, 0, y + 1, right, y + 1);
        }

        // Event handlers

        protected virtual void ButtonDetails_Click(object sender, EventArgs e) {
            // The details form is shown modally and disposed in finally, so it is released even if
            // setting it up or ShowDialog throws.
            UnhandledExceptionDetailsForm detailsForm = null;

            try {
                detailsForm = new UnhandledExceptionDetailsForm();
                // This reads the backing field directly, so an override of the DetailsText getter
                // has no effect on what is shown here.
                detailsForm.DetailsText = m_detailsText;
                detailsForm.ShowDialog();
            }
            finally {
                if (detailsForm != null) {
                    detailsForm.Dispose();
                }
            }
        }

        protected virtual void ButtonClose_Click(object sender, EventArgs e) { // This event handler is for ButtonClose.
            // Close raises OnClosing, which saves any changed check box states to the registry.
            Close();
        }

        /// <summary>
        /// Releases the registry handle that GetRegistrySettings kept open, and the two pens. Each
        /// field is set to null, so a repeated Dispose skips them.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (m_registryKeyApplication != null) {
                    m_registryKeyApplication.Close();
                    m_registryKeyApplication = null;
                }

                if (m_blackPen != null) {
                    m_blackPen.Dispose();
                    m_blackPen = null;
                }
                if (m_whitePen != null) {
                    m_whitePen.Dispose();
                    m_whitePen = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// These are supplied by the derived form through the protected properties, and code across
        /// the class checks them for null before use.
        /// </summary>
        private Panel panelTop;
        private PictureBox pictureBoxApplication;
        private Label labelTop;
        private Label labelLost;
        private Label labelTellBK;
        private Label labelErrorReport;
        private CheckBox checkSendMail;
        private CheckBox checkRestart;
        private Button buttonDetails;
        private Button buttonClose;

        /// <summary>
        /// This comes from the application domain in InitializeForm and feeds the caption, the
        /// placeholder texts and the registry subkey name.
        /// </summary>
        private string m_applicationName;
        private string m_mailAddress;
        private string m_detailsText;

        /// <summary>
        /// This is set only through the UnhandledException property, so that DetailsText is rebuilt
        /// whenever it changes.
        /// </summary>
        private UnhandledException m_unhandledException;

        /// <summary>
        /// This handle is opened or created by GetRegistrySettings, used by SaveRegistrySettings
        /// and closed by Dispose.
        /// </summary>
        private string m_registryKeyNameApplication;
        private RegistryKey m_registryKeyApplication;
        /// <summary>
        /// These hold the values loaded at start-up; SaveRegistrySettings compares the check boxes
        /// against them to skip unchanged writes.
        /// </summary>
        private bool m_registryRestartApplication;
        private bool m_registrySendMail;

        /// <summary>
        /// Both are measured once in InitializeForm, so UpdateUI can resize the form from fixed
        /// spacings rather than the current size.
        /// </summary>
        private int m_heightDifferenceCheckBoxes;
        private int m_heightDifferenceButtons;

        /// <summary>
        /// These are created with the form, used by OnPaint for the separators and disposed in
        /// Dispose.
        /// </summary>
        private Pen m_blackPen = new Pen(Color.Black);
        private Pen m_whitePen = new Pen(Color.White);
        /// <summary>
        /// While this is true, UpdateUI does nothing; OnPaint clears it on the first paint.
        /// </summary>
        private bool m_firstPaint = true;
    }
}
