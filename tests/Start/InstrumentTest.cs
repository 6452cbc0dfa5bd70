using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Application.BasicEnv;

namespace Tests.Start
{
    /// <summary>
    /// The program's start as Main joins it (model, display manager, main form), on a copy of the factory data. The
    /// program ends by power-off, never by disposing its model: each test class of this folder runs in a process of
    /// its own (test.sh), its instrument in an application domain that stays.
    /// </summary>
    public abstract class InstrumentTest : MarshalByRefObject
    {
        protected Model Model;
        protected DisplayManager DisplayManager;

        /// <summary>Copies the factory data, its user starting on the template of the given name (e.g. "FFT"; null: the user's own), and calls the named method of this class with the data folder in the instrument's domain.</summary>
        protected object InInstrument(string template, string method)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            string root = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine("BKAPPS", "BasicEnv", "DefaultData", "Flash Disk", "2270Data"), root);
            if (template != null)
                File.WriteAllText(Path.Combine(root, "Users", "User", "User.xml"),
                    "<Settings><Value Name=\"LastTemplate\">User@Templates:\\" + template + "</Value></Settings>");
            AppDomain domain = AppDomain.CreateDomain("instrument", null, AppDomain.CurrentDomain.SetupInformation);
            InstrumentTest host = (InstrumentTest)domain.CreateInstanceAndUnwrap(GetType().Assembly.FullName, GetType().FullName);
            return host.Call(method, root);
        }

        public object Call(string method, string root)
        {
            try { return GetType().GetMethod(method).Invoke(this, new object[] { root }); }
            catch (TargetInvocationException e) { throw new Exception(e.InnerException.ToString()); }
        }

        internal static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>Powers on as Main does; with remote, remote access on its RemotePort too.</summary>
        protected void PowerOn(string root, bool remote = false)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            if (CppMessageWindow.MessageWindow == null) new CppMessageWindow();
            Model = new Model(typeof(Program).Assembly, Program.ResourceContext, root, null, ModelMode.Instrument, ModelFlags.None, InstrumentTypes.Type2270);
            DisplayManager = new DisplayManager(Model);
            Model.ModelUsers.Add(DisplayManager);
            if (remote)
                Model.ModelUsers.Add(new Remote(Model, int.Parse(ConfigurationManager.AppSettings["RemotePort"])));
            DisplayManager.ShowMain();
        }

        protected CommandDispatcher Keys { get { return DisplayManager.MainView.MainForm.Dispatcher; } }

        protected bool Running { get { return ((ModelStateMachine)Field(Model, "stateMachine")).CurrentState == ModelState.Running; } }

        /// <summary>Runs the main form until done returns true (or the seconds pass), answering every popup with its OK button.</summary>
        protected void Run(Func<bool> done, int seconds = 60)
        {
            DynamicForm form = DisplayManager.MainView.MainForm;
            MessageBoxClass[] boxes = (MessageBoxClass[])typeof(DynamicForm).GetField("MessageBoxes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            DateTime end = DateTime.Now.AddSeconds(seconds);
            Timer timer = new Timer { Interval = 200 };
            Exception failure = null;
            timer.Tick += delegate
            {
                foreach (MessageBoxClass box in boxes)
                    if (box.MessageBoxControl.Visible) box.MessageBoxControl.OkButton.InvokeClick(1, 1);
                bool finished = true;
                try { finished = done() || DateTime.Now > end; }
                catch (Exception e) { failure = e; }
                if (finished) { timer.Stop(); form.Close(); }
            };
            timer.Start();
            System.Windows.Forms.Application.Run(form);
            if (failure != null) throw new Exception("while running", failure);
        }

        /// <summary>Picks an entry of the main menu as a tap on its line does.</summary>
        protected void Menu(string key)
        {
            DisplayManager.MainView.MainForm.BottomPanel.MenuButton.InvokeClick(1, 1);
            Pick(Model.Localization.GetString(key));
        }

        /// <summary>Taps the line of the open drop-down list that shows the text.</summary>
        protected void Pick(string text)
        {
            DynamicForm form = DisplayManager.MainView.MainForm;
            foreach (CppLabel label in (CppLabel[])Field(form.DropDownLists[form.ActiveDropDown], "myLabels"))
                if (label.Text == text) { label.InvokeClick(1, 1); return; }
            throw new Exception("no line " + text);
        }

        /// <summary>Taps New on the Transducers page and picks the family of that text key, e.g. "GUI.Transducers.Microphone".</summary>
        protected void NewTransducer(string family)
        {
            ((CppTransducerStatusPanel)Field(PageController.CurrentPageController.CurrentViewController, "myStatusPanel")).newButton.InvokeClick(1, 1);
            Pick(Model.Localization.GetString(family));
        }

        /// <summary>Enters a setting of that transducer on the Transducers page, e.g. "TransducerNominalSensitivity".</summary>
        protected void EnterTransducer(IPersistentDataTransducer transducer, string setting, object value)
        {
            Keys.PutParameter((PRIROLOR.Platform.Utility.IParameter)((System.Collections.Hashtable)Field(PageController.CurrentPageController.CurrentViewController, "myParameters"))[transducer.Id + setting], value);
        }

        protected static object Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(o);
            }
            return null;
        }

        /// <summary>Taps the measurement page's tab of the view of that index.</summary>
        protected void Tab(int view) { ((CppLabel[])Field(DisplayManager.MainView.MainForm.ViewTabPanel, "myLabels"))[view].InvokeClick(1, 1); }

        /// <summary>The first controller of the view that the measurement page shows.</summary>
        protected static object Panel() { return ((System.Collections.IList)Field(PageController.CurrentPageController.CurrentViewController, "controllers"))[0]; }

        /// <summary>The room overview's value of the position just measured (SxRy), at the selected band.</summary>
        protected static short Overview(object overview)
        {
            return (short)overview.GetType().GetMethod("GetValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(overview, new object[] { "SxRy" });
        }

        /// <summary>The profile view's graph: the number of its points at the recording's 80 dB (7000 to 9000) within first..last, and its first level.</summary>
        protected static int ProfilePoints(DateTime first, DateTime last, out int firstLevel)
        {
            object graph = ((System.Collections.IList)Field(Panel(), "graphs"))[0];
            short[] y = (short[])Field(graph, "yValues");
            DateTime[] x = (DateTime[])Field(graph, "xValues");
            firstLevel = y[0];
            return Enumerable.Range(0, y.Length).Count(i => y[i] >= 7000 && y[i] <= 9000 && x[i] >= first && x[i] <= last);
        }

        /// <summary>Taps the line of that name in the Explorer page's file list, as the user does.</summary>
        protected void TapInExplorer(string name)
        {
            CppFileList list = (CppFileList)Field(((System.Collections.IList)Field(Field(DisplayManager.MainView.ApplicationController, "explorerPageController"), "viewList"))[0], "fileExplorer");
            list.InvokeClick(30, Array.IndexOf((string[])Field(list, "fileNames"), name) * CppControlStyle.LineHeight);
        }

        protected object Machine { get { return Field(Model.TemplateModel, "measurementMachine"); } }

        /// <summary>What a start (PauseContinue) does after its checks: the step after the licence check.</summary>
        protected void StartBehindLicenceCheck()
        {
            object machine = Machine;
            machine.GetType().GetMethod("Enter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
            ((MeasurementStateMachine)Field(machine, "stateMachine")).DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
            machine.GetType().GetMethod("Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
        }
    }
}
