/*
 * Wraps a pop-up panel placed on a form's main panel so that other code can show notices and ask
 * questions, with optional check boxes and an optional minimized view. Each ShowMessageBox
 * overload stores the text, buttons, severity and parameter in fields, then uses form.Invoke to
 * run InvokeShowMessageBox on the form's thread. That method wires click handlers for the chosen
 * buttons and shows the panel modally. A click sets the answer field and calls Cancel, which runs
 * the answer callbacks and closes the panel. MessageBoxClosed, hooked to the panel's Closing
 * event, removes every handler that was wired and sets the free flag again. QueryMessage makes the
 * calling thread wait on an AutoResetEvent until an answer callback signals it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRIROLOR.BasicEnv.Presentation;
using System.Threading;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;
using System.Reflection;
using System.Globalization;
using System.Drawing;


namespace PRIROLOR.BasicEnv.Application
{
    public class MessageBoxClass : IDisplayMessage,ILocalizable
    {
        /// <summary>
        /// Callback that receives the chosen answer; it is used both by the Answered event and by
        /// the one-shot AnswerCallBack.
        /// </summary>
        public delegate void OnAnswered(PopUpAnswer theAnswer);
        /// <summary>
        /// Like OnAnswered, but it also receives one state value per check box.
        /// </summary>
        public delegate void OnChkBoxAnswered(PopUpAnswer theAnswer, bool[] checkBoxes);
        /// <summary>
        /// Backing list for Answered; AnswerCallBack and Cancel also add and remove the one-shot
        /// callback here.
        /// </summary>
        private OnAnswered answeredHandlers;
        private OnChkBoxAnswered chkBoxAnsweredHandlers;
        /// <summary>
        /// Adding and removing subscribers takes a lock on this instance; subscribers stay until
        /// removed and are called on every answer.
        /// </summary>
        public event OnAnswered Answered
        {
            add
            {
                lock (this) { answeredHandlers+= value; }
            }
            remove
            {
                lock (this) { answeredHandlers -= value; }
            }
        }
        public event OnChkBoxAnswered ChkBoxAnswered
        {
          add { lock (this) { chkBoxAnsweredHandlers += value; } }
          remove { lock (this) { chkBoxAnsweredHandlers -= value; } }    
        }
        /// <summary>
        /// The single panel shared by all calls; the check box constructors create a
        /// CppCheckBoxPopUpPanel here.
        /// </summary>
        private CppPopUpPanel messageBox;
        private ActiveElementManager messageBoxActiveElementManager;
        /// <summary>
        /// Optional minimized view supplied from outside through MinimizedInstance; its PopUpPanel
        /// shows whether this box is currently minimized into it.
        /// </summary>
        private CppPopUpMinimized minimizedInst;
        private ActiveElementManager miniPlayBackMsgActElemManager;
        /// <summary>
        /// Cleared by Reserve and set again only at the end of MessageBoxClosed, so it marks a box
        /// that is claimed or still showing.
        /// </summary>
        bool free = true;
        /// <summary>
        /// Set when the box closed while minimized, so the next show goes straight to the minimized
        /// view.
        /// </summary>
        private bool closedFromMinimized;
        /// <summary>
        /// Last answer set by a button or ClearMessage; QueryMessage returns it after the wait
        /// ends.
        /// </summary>
        private PopUpAnswer answer;
        private PopUpButtons buttons;
        private PopUpSeverity severity;
        /// <summary>
        /// Handed over from the caller's thread to the form's thread; form.Invoke waits until the
        /// delegate has run, so the values stay stable.
        /// </summary>
        private string messageText, valueText;
        private DynamicForm form;
        private IModel model;
        private IParameter parameter;
        private ILocalizationManager lm;
        /// <summary>
        /// One-shot answer callback; Cancel removes it after one call.
        /// </summary>
        private OnAnswered onAnsweredMethod;
        private OnChkBoxAnswered chkBoxAnswMethod;
        private CppPopUpPanel.OnApplying onApplyingMethod;
        private CppPopUpMinimized.OnApplying onApplyingMethodMini;
        /// <summary>
        /// Signalled by MessageBoxAnswered to release the thread that is waiting in QueryMessage.
        /// </summary>
        private AutoResetEvent messageBoxAnsweredEvent = new AutoResetEvent(false);
        /// <summary>
        /// Format used for the value shown after maximizing; if it stays null, ToString uses the
        /// current culture.
        /// </summary>
        private NumberFormatInfo numberFormatInfo;

        /// <summary>
        /// Constructor for the MessageBoxClass
        /// </summary>
        public MessageBoxClass()
        {
        }
        /// <summary>
        /// Builds a hidden plain panel on the form's main panel, together with its own active
        /// element manager.
        /// </summary>
        public MessageBoxClass(DynamicForm form, IModel model)
        {
            this.form = form;
            this.model = model;
            messageBox = new CppPopUpPanel(form.MainPanel);
            messageBox.ElementClass = ElementClass.MessageBox;
            messageBox.Visible = false;
            form.MainPanel.CppControls.Add(messageBox);
            messageBoxActiveElementManager = new ActiveElementManager(messageBox.CppControls, form, 6, 2);
            lm = model.Localization;
        }

        /// <summary>
        /// Builds a hidden check box panel using that panel's own default check box count.
        /// </summary>
        public MessageBoxClass(DynamicForm form, IModel model,bool displayCheckBox)
        {
            this.form = form;
            this.model = model;
            messageBox = new CppCheckBoxPopUpPanel(form.MainPanel);
            messageBox.ElementClass = ElementClass.MessageBox;
            messageBox.Visible = false;
            form.MainPanel.CppControls.Add(messageBox);
            messageBoxActiveElementManager = new ActiveElementManager(messageBox.CppControls, form, 6, 2);
            lm = model.Localization;
        }
        /// <summary>
        /// Builds a check box panel with the given number of boxes; messageBox is assigned before
        /// lm.Localize, because Localize below reads messageBox.NoOfCheckBoxes.
        /// </summary>
        public MessageBoxClass(DynamicForm form, IModel model, int noOfChkBoxes)
        {
            this.form = form;
            this.model = model;
            CppCheckBoxPopUpPanel cppForm = new CppCheckBoxPopUpPanel(form.MainPanel,noOfChkBoxes);
            cppForm.ElementClass = ElementClass.MessageBox;
            cppForm.Visible = false;
            form.MainPanel.CppControls.Add(cppForm);
            messageBoxActiveElementManager = new ActiveElementManager(cppForm.CppControls, form, 6, 2);

            messageBox = cppForm;
            lm = model.Localization;
            lm.Localize(this, "");
        }


        /// <summary>
        /// Takes the panel off the form and disposes it; every other member uses messageBox, so the
        /// instance must not be used afterwards.
        /// </summary>
        public void Remove()
        {
            form.MainPanel.CppControls.Remove(messageBox);
            messageBox.Dispose();
        }
        #region IDisplayMessage Members

        /// <summary>
        /// Closes the box only while it is reserved or showing, reporting PopUpAnswer.None to the
        /// answer callbacks.
        /// </summary>
        public virtual void ClearMessage()
        {
            if (!free)
            {
                answer = PopUpAnswer.None;
                Cancel();
            }
        }
        /// <summary>
        /// Same as ClearMessage(), but the given answer goes to the callbacks and is also what
        /// QueryMessage returns.
        /// </summary>
        public virtual void ClearMessage(PopUpAnswer answer)
        {
            if (!free)
            {
                this.answer = answer;
                Cancel();
            }
        }
        /// <summary>
        /// Cancels a message shown by DisplayMessage; it does not check the free flag.
        /// </summary>
        public virtual void ClearTimedMessage()
        {
            messageBox.CancelMessage();
        }
        /// <summary>
        /// Shows a notice with no buttons and no reservation, on the calling thread and without
        /// form.Invoke; localization runs before the panel is shown.
        /// </summary>
        public virtual void DisplayMessage(string text, PopUpSeverity severity, int seconds)
        {
            SetSeverity(severity);
            if (lm != null)
            {
                lm.Localize(messageBox, "GUI.General");
            }
            messageBox.ShowMessage(text, seconds);
        }
        public virtual void DisplayMessage(string text, PopUpSeverity severity)
        {
            SetSeverity(severity);
            if (lm != null)
            {
                lm.Localize(messageBox, "GUI.General");
            }
            messageBox.ShowMessage(text);
        }
        /// <summary>
        /// Keeps whatever severity was set last and does not localize.
        /// </summary>
        public virtual void DisplayMessage(string text)
        {
            messageBox.ShowMessage(text);
        }
        /// <summary>
        /// Replaces the text of the box already on screen; the change is made on the form's thread.
        /// </summary>
        public virtual void NewMessage(string text)
        {
            messageText = text;
            form.Invoke(new EventHandler(InvokeNewMessage));
        }
        private void InvokeNewMessage(object o, EventArgs e)
        {
            messageBox.MessageText = messageText;
        }
        /// <summary>
        /// Must not be called on the form's thread: WaitOne blocks until a click handler, which
        /// runs on that thread, calls Cancel and so MessageBoxAnswered. With PopUpButtons.None
        /// nothing waits, and the method returns whatever answer holds from an earlier answer.
        /// </summary>
        public virtual PopUpAnswer QueryMessage(string text, PopUpButtons buttons, PopUpSeverity severity)
        {
            if (buttons != PopUpButtons.None)
            {
                AnswerCallBack = MessageBoxAnswered;
                // Clears any earlier signal so that the wait ends only on this box's answer.
                messageBoxAnsweredEvent.Reset();
                ShowMessageBox(text, buttons, severity);
                messageBoxAnsweredEvent.WaitOne();
            }
            else
            {
                DisplayMessage(text, severity);
            }
            return answer;
        }
        /// <summary>
        /// Same as the overload above, but it also sets the check box prompt through the matching
        /// ShowMessageBox overload.
        /// </summary>
        public virtual PopUpAnswer QueryMessage(string text, PopUpButtons buttons, PopUpSeverity severity, string checkBoxText)
        {
            if (buttons != PopUpButtons.None)
            {
                AnswerCallBack = MessageBoxAnswered;
                messageBoxAnsweredEvent.Reset();
                ShowMessageBox(text, buttons, severity, checkBoxText);
                messageBoxAnsweredEvent.WaitOne();
            }
            else
            {
                DisplayMessage(text, severity);
            }
            return answer;
        }

        /// <summary>
        /// Ignores its argument, because the click handler has already stored the answer field that
        /// QueryMessage returns.
        /// </summary>
        private void MessageBoxAnswered(PopUpAnswer theAnswer)
        {
            messageBoxAnsweredEvent.Set();
        }

        #endregion

        public CppPopUpPanel MessageBoxControl
        {
            get { return messageBox; }
        }

        /// <summary>
        /// The first non-null value sticks and later non-null values are ignored; setting null
        /// disposes the minimized view's manager and clears both fields.
        /// </summary>
        public CppPopUpMinimized MinimizedInstance
        {
            get { return minimizedInst; }
            set
            {
                if (value != null && minimizedInst == null)
                {
                    minimizedInst = value;
                    miniPlayBackMsgActElemManager = new ActiveElementManager(minimizedInst.CppControls, form, 1, 2, true);
                    closedFromMinimized = false;
                }
                if (value == null)
                {
                    minimizedInst = null;
                    if (miniPlayBackMsgActElemManager != null)
                    {
                        miniPlayBackMsgActElemManager.Dispose();
                    }
                    miniPlayBackMsgActElemManager = null;
                    closedFromMinimized = false;
                }
            }
        }
        public NumberFormatInfo UsedNumberFormatInfo
        {
            set { numberFormatInfo = value;}
        }
        /// <summary>
        /// One-shot: the value is ignored while an earlier callback is still pending; Cancel clears
        /// it after calling it once.
        /// </summary>
        public OnAnswered AnswerCallBack
        {
            set 
            {
                if (onAnsweredMethod == null)
                {
                    onAnsweredMethod = value;
                    answeredHandlers += onAnsweredMethod;
                }
            }
        }
        /// <summary>
        /// One-shot check box callback; it is cleared by Cancel(bool[]).
        /// </summary>
        public OnChkBoxAnswered ChkBoxAnswerCallBack
        {
            set
            {
                if (chkBoxAnswMethod == null)
                {
                    chkBoxAnswMethod = value;
                    chkBoxAnsweredHandlers += chkBoxAnswMethod;
                }
            }
        }
        /// <summary>
        /// Hooked to the panel's Applying event until MessageBoxClosed removes it; it is ignored
        /// while another one is hooked.
        /// </summary>
        public CppPopUpPanel.OnApplying ApplyingCallBack
        {
            set 
            {
                if (onApplyingMethod == null)
                {
                    onApplyingMethod = value;
                    messageBox.Applying += onApplyingMethod;
                }
                }
        }
        /// <summary>
        /// Only stored here; MinimizeButton_Click hooks it to the minimized view, and
        /// RemoveMinimized unhooks it.
        /// </summary>
        public CppPopUpMinimized.OnApplying ApplyingCallBackMini
        {
            set
            {
                onApplyingMethodMini = value;
            }
        }
        public void Relocate(Point location)
        {
            messageBox.Relocate(location);
        }
        /// <summary>
        /// Returns true for one caller only; later calls return false until MessageBoxClosed sets
        /// free again.
        /// </summary>
        public bool Reserve()
        {
            if (free == true)
            {
                free = false;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Sets the check box prompt before switching threads; clearing parameter makes
        /// InvokeShowMessageBox show plain text.
        /// </summary>
        public void ShowMessageBox(string messageText, PopUpButtons buttons, PopUpSeverity severity, string checkBoxText)
        {
            this.buttons = buttons;
            this.severity = severity;
            this.messageText = messageText;
            valueText = "";
            parameter = null;
            messageBox.MsgBoxPrompt = checkBoxText;
            form.Invoke(new EventHandler(InvokeShowMessageBox));
        }
        public void ShowMessageBox(string messageText, PopUpButtons buttons, PopUpSeverity severity)
        {
            this.buttons = buttons;
            this.severity = severity;
            this.messageText = messageText;
            valueText = "";
            parameter = null;
            form.Invoke(new EventHandler(InvokeShowMessageBox));
        }
        /// <summary>
        /// With a parameter, the panel shows updatable value text, and maximizing later reads
        /// parameter.Value.
        /// </summary>
        public void ShowMessageBox(string messageText, string valueText, PopUpButtons buttons, PopUpSeverity severity, IParameter parameter)
        {
            this.buttons = buttons;
            this.severity = severity;
            this.messageText = messageText;
            this.valueText = valueText;
            this.parameter = parameter;
            form.Invoke(new EventHandler(InvokeShowMessageBox));
        }
        /// <summary>
        /// The panel must be a CppCheckBoxPopUpPanel; otherwise the `as` cast yields null and the
        /// call throws.
        /// </summary>
        public void ShowMessageBox(string messageText, PopUpButtons buttons, PopUpSeverity severity, bool[] chkBoxes)
        {
            this.buttons = buttons;
            this.severity = severity;
            this.messageText = messageText;
            valueText = "";
            parameter = null;
            (messageBox as CppCheckBoxPopUpPanel).InitializeCheckBoxes(chkBoxes);
            form.Invoke(new EventHandler(InvokeShowMessageBox));
        }

        /// <summary>
        /// Runs on the form's thread. Handlers are added on every show and removed by the matching
        /// switch in MessageBoxClosed, so the two switches must list the same handlers for each
        /// button set.
        /// </summary>
        private void InvokeShowMessageBox(object o, EventArgs e)
        {
            switch (buttons)
            {
                // YesAndNo shares the OK/Cancel wiring; the YesNoButtons flag further below
                // changes only how the panel presents it.
                case PopUpButtons.None:
                    messageBox.Buttons = 0;
                    break;
                case PopUpButtons.Ok:
                    messageBox.Buttons = 1;
                    messageBox.SingleOk = true;
                    messageBox.OkButton.Click += new EventHandler(OkButton_Click);
                    break;
                case PopUpButtons.OkAndCancel:
                case PopUpButtons.YesAndNo:
                    messageBox.Buttons = 2;
                    messageBox.CancelButton.Click += new EventHandler(CancelButton_Click);
                    messageBox.OkButton.Click += new EventHandler(OkButton_Click);
                    break;
                case PopUpButtons.Cancel:
                    messageBox.Buttons = 1;
                    messageBox.SingleOk = false;
                    messageBox.CancelButton.Click += new EventHandler(CancelButton_Click);
                    break;
                // Here the panel's OK button acts as Minimize.
                case PopUpButtons.CancelAndMinimize:
                    messageBox.Buttons = 2;
                    messageBox.CancelButton.Click += new EventHandler(CancelButton_Click);
                    messageBox.OkButton.Click += new EventHandler(MinimizeButton_Click);
                    break;
                case PopUpButtons.OkAndCancelCheckBox:
                    messageBox.Buttons = 2;
                    messageBox.CancelButton.Click += new EventHandler(CheckBoxCancelButton_Click);
                    messageBox.OkButton.Click += new EventHandler(CheckBoxOkButton_Click);
                    break;
                case PopUpButtons.OkAndCheckBox:
                    messageBox.Buttons = 1;
                    messageBox.OkButton.Click += new EventHandler(CheckBoxOkButton_Click);
                    break;
            }

            if (parameter == null)
            {
                messageBox.MessageText = messageText;
            }
            else
            {
                messageBox.UpdateableText(messageText, valueText);
            }
            // The manager is started before ForceActive. Only the Cancel-only box gives focus to
            // Cancel; all other sets focus the OK button, which is Minimize for CancelAndMinimize.
            messageBoxActiveElementManager.Start();
            if (buttons != PopUpButtons.None)
            {
                if (buttons == PopUpButtons.Cancel)
                {
                    messageBoxActiveElementManager.ForceActive(messageBox.CancelButton);
                }
                else
                {
                    messageBoxActiveElementManager.ForceActive(messageBox.OkButton);
                }
                
            }
            messageBox.CancelMinimizeButtons = buttons == PopUpButtons.CancelAndMinimize;
            messageBox.YesNoButtons = buttons == PopUpButtons.YesAndNo;

            SetSeverity(severity);
            if (lm != null)
            {
                lm.Localize(messageBox, "GUI.General");
            }

            // Subscribed on each show and removed in MessageBoxClosed, so the panel holds one
            // subscription per open box.
            messageBox.Closing +=new OnClosing(MessageBoxClosed);
            form.AddModalControl(messageBox);
            if (parameter != null)
            {
                messageBox.ShowPanel(parameter);
            }
            else
            {
                messageBox.ShowPanel();
            }
            // If the previous box was closed while minimized, the new box is minimized at once by
            // running the Minimize handler.
            if (minimizedInst != null && closedFromMinimized)
            {
                MinimizeButton_Click(messageBox.OkButton, null);
            }
        }

        /// <summary>
        /// Reports only through Answered, because it calls plain Cancel(); ChkBoxAnswered
        /// subscribers are not called.
        /// </summary>
        private void CheckBoxCancelButton_Click(object sender, EventArgs e)
        {
            messageBoxActiveElementManager.SetActive(sender);
            if (messageBox.DisplayMsgBox)
            {
                answer = PopUpAnswer.Cancel;
            }
            else
            {
                answer = PopUpAnswer.Cancel;
            }
            Cancel();
        }
        /// <summary>
        /// On a check box panel the answer goes through ChkBoxAnswered with new bool[1], which is a
        /// single false value, whatever the boxes show.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            messageBoxActiveElementManager.SetActive(sender);
            if (buttons == PopUpButtons.YesAndNo)
            {
                answer = PopUpAnswer.Cancel;
            }
            else
            {
                answer = PopUpAnswer.Cancel;
            }
            if (messageBox is CppCheckBoxPopUpPanel)
                Cancel(new bool[1]);
            else
                Cancel();
        }
        private void CheckBoxOkButton_Click(object sender, EventArgs e)
        {
            messageBoxActiveElementManager.SetActive(sender);
            if (messageBox.DisplayMsgBox)
            {
                answer = PopUpAnswer.Ok;
            }
            else
            {
                answer = PopUpAnswer.Ok;
            }
            Cancel();
        }
        /// <summary>
        /// On a check box panel, the states from GetExcludedStatus go to ChkBoxAnswered instead of
        /// Answered.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            messageBoxActiveElementManager.SetActive(sender);
            if (buttons == PopUpButtons.YesAndNo)
            {
                answer = PopUpAnswer.Ok; //this answer is also used for YES, there are no different answer values
            }
            else
            {
                answer = PopUpAnswer.Ok;
            }
            if (messageBox is CppCheckBoxPopUpPanel)
            {
                bool[] exclStatuses = (messageBox as CppCheckBoxPopUpPanel).GetExcludedStatus();
                Cancel(exclStatuses);
            }
            else
                Cancel();
        }
        /// <summary>
        /// Acts only if a minimized view exists and is not already holding a panel. The lock on
        /// minimizedInst is shared with Maximize, Return and MessageBoxClosed. The parameter and
        /// the mini applying callback move to the view while this box is hidden.
        /// </summary>
        private void MinimizeButton_Click(object sender, EventArgs e)
        {
            if (minimizedInst != null)
            {
                messageBoxActiveElementManager.SetActive(sender);
                messageBoxActiveElementManager.Stop();
                lock (minimizedInst)
                {
                    if (minimizedInst.PopUpPanel == null)
                    {
                        miniPlayBackMsgActElemManager.Start();
                        miniPlayBackMsgActElemManager.ForceActive(minimizedInst.MaximizeButton);
                        form.AddModalControl(minimizedInst);
                        minimizedInst.Applying += onApplyingMethodMini;
                        minimizedInst.MaximizeButton.Click += new EventHandler(MaximizeButton_Click);
                        minimizedInst.ReturnButton.Click += new EventHandler(ReturnButton_Click);
                        minimizedInst.Parameter = parameter;
                        minimizedInst.PopUpPanel = messageBox;
                        messageBox.Visible = false;
                        minimizedInst.Visible = true; 
                        minimizedInst.BringToFront();
                    }
                }
            }
        }
        /// <summary>
        /// Acts only if the minimized view holds this box. parameter must be set, which only the
        /// parameter overload of ShowMessageBox does. "f" formats with the format's decimal digit
        /// count, so for example 3.14159 becomes "3.14" when that count is 2.
        /// </summary>
        private void MaximizeButton_Click(object sender, EventArgs e)
        {
            if (minimizedInst != null)
            {
                lock (minimizedInst)
                {
                    if (minimizedInst.PopUpPanel == messageBox)
                    {
                        miniPlayBackMsgActElemManager.SetActive(sender);
                        RemoveMinimized();
                        float number = (float)parameter.Value;
                        messageBox.UpdateValueText(number.ToString("f",numberFormatInfo));
                        messageBox.Visible = true;
                        messageBoxActiveElementManager.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Cancels from the minimized view; the view still holds this panel, so MessageBoxClosed
        /// removes it if the panel's Closing event follows.
        /// </summary>
        private void ReturnButton_Click(object sender, EventArgs e)
        {
            if (minimizedInst != null)
            {
                lock (minimizedInst)
                {
                    if (minimizedInst.PopUpPanel == messageBox)
                    {
                        miniPlayBackMsgActElemManager.SetActive(sender);
                        if (buttons == PopUpButtons.YesAndNo)
                        {
                            answer = PopUpAnswer.Cancel;
                        }
                        else
                        {
                            answer = PopUpAnswer.Cancel;
                        }
                        Cancel();
                    }
                }
            }
        }
        /// <summary>
        /// Undoes what MinimizeButton_Click set up; callers hold the lock on minimizedInst.
        /// </summary>
        private void RemoveMinimized()
        {
            form.RemoveModalControl(minimizedInst);
            miniPlayBackMsgActElemManager.Stop();
            minimizedInst.Applying -= onApplyingMethodMini;
            minimizedInst.MaximizeButton.Click -= new EventHandler(MaximizeButton_Click);
            minimizedInst.ReturnButton.Click -= new EventHandler(ReturnButton_Click);
            minimizedInst.Parameter = null;
            minimizedInst.PopUpPanel = null;
            minimizedInst.Visible = false;
        }
        /// <summary>
        /// Calls every Answered subscriber and the one-shot callback with answer, then removes only
        /// the one-shot callback; event subscribers remain. With no handlers, it only closes the
        /// panel.
        /// </summary>
        private void Cancel()
        {
            if(answeredHandlers != null)
            {
                answeredHandlers(answer);
                answeredHandlers-=onAnsweredMethod;
                onAnsweredMethod = null;
            }
            messageBox.Cancel();
        }
        /// <summary>
        /// Check box counterpart of Cancel(); it passes the state array unchanged to every
        /// ChkBoxAnswered handler.
        /// </summary>
        private void Cancel(bool[] chkBoxes)
        {
            if (chkBoxAnsweredHandlers != null)
            {
                chkBoxAnsweredHandlers(answer,chkBoxes);
                chkBoxAnsweredHandlers -= chkBoxAnswMethod;
                chkBoxAnswMethod = null;
            }
            messageBox.Cancel();
        }
    
        /// <summary>
        /// Handler for the panel's Closing event. It removes exactly the click handlers that
        /// InvokeShowMessageBox added for the current buttons value, then releases the modal hold.
        /// </summary>
        private void MessageBoxClosed(bool ok)
        {
            switch (buttons)
            {
                case PopUpButtons.None:
                    break;
                case PopUpButtons.Ok:
                    messageBox.OkButton.Click -= OkButton_Click;
                    break;
                case PopUpButtons.OkAndCancel:
                    messageBox.CancelButton.Click -= CancelButton_Click;
                    messageBox.OkButton.Click -= OkButton_Click;
                    break;
                case PopUpButtons.YesAndNo:
                    messageBox.CancelButton.Click -= CancelButton_Click;
                    messageBox.OkButton.Click -= OkButton_Click;
                    break;
                case PopUpButtons.Cancel:
                    messageBox.CancelButton.Click -= CancelButton_Click;
                    break;
                case PopUpButtons.CancelAndMinimize:
                    messageBox.CancelButton.Click -= CancelButton_Click;
                    messageBox.OkButton.Click -= MinimizeButton_Click;
                    break;
                case PopUpButtons.OkAndCancelCheckBox:
                    messageBox.CancelButton.Click -= CheckBoxCancelButton_Click;
                    messageBox.OkButton.Click -= CheckBoxOkButton_Click;
                    break;
                case PopUpButtons.OkAndCheckBox:
                    messageBox.OkButton.Click -= CheckBoxOkButton_Click;
                    break;
            }
            if (minimizedInst != null)
            {
                lock (minimizedInst)
                {
                    // A box closed while minimized sets closedFromMinimized, so the next box opens
                    // minimized; it also drops the mini applying callback.
                    if (minimizedInst.PopUpPanel == messageBox)
                    {
                        RemoveMinimized();
                        onApplyingMethodMini = null;
                        closedFromMinimized = true;
                    }
                    else
                    {
                        closedFromMinimized = false;
                    }
                }
            }
            if (onApplyingMethod != null)
            {
                messageBox.Applying -= onApplyingMethod;
                onApplyingMethod = null;
            }
            messageBox.Closing -= new OnClosing(MessageBoxClosed); 
            messageBox.Visible = false;
            form.RemoveModalControl(messageBox);
            messageBoxActiveElementManager.Stop();
            // Set last, so Reserve succeeds again only after every handler has been removed.
            free = true;
        }

        /// <summary>
        /// Values other than these three leave the panel's current severity unchanged.
        /// </summary>
        private void SetSeverity(PopUpSeverity severity)
        {
          switch (severity)
          {
            case PopUpSeverity.Information:
              messageBox.Severity = (int)PopUpSeverity.Information;
              break;
            case PopUpSeverity.Warning:
              messageBox.Severity = (int)PopUpSeverity.Warning;
              break;
            case PopUpSeverity.Error:
              messageBox.Severity = (int)PopUpSeverity.Error;
              break;
          }
        }
        #region ILocalizable Members

        /// <summary>
        /// Counts of 0 or 1 leave the panel's check boxes unchanged; for larger counts messageBox
        /// must be a CppCheckBoxPopUpPanel. The method returns true in all cases.
        /// </summary>
        public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            int noOfChkBoxes = messageBox.NoOfCheckBoxes;
            // The texts are written to indexes 0 to 2, as far as the count allows. Counts above 3
            // leave the extra labels null.
            if (noOfChkBoxes > 1)
            {
                string[] chkBoxTexts = new string[noOfChkBoxes];
                chkBoxTexts[0] = lm.GetString("GUI.SI.AdjustSettings");
                chkBoxTexts[1] = lm.GetString("GUI.SI.DoubleNumberOfRows");
                if (noOfChkBoxes > 2)
                    chkBoxTexts[2] = lm.GetString("GUI.SI.DoubleNumberOfCols");
                (messageBox as CppCheckBoxPopUpPanel).InitializeCheckBoxes(chkBoxTexts);
            }
            return true;
        }
        #endregion
    }
}
