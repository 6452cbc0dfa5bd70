using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start: the model and the display manager as Main joins them, on a copy of the factory data.</summary>
    public class StartTests : MarshalByRefObject
    {
        [Fact]
        public void StartsOnTheSoundLevelMeterAndMeasuresBehindTheLicenceCheck()
        {
            // The program ends by power-off, never by disposing its model: it runs in an application domain that
            // stays (test.sh gives this class a process of its own).
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            string root = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine("BKAPPS", "BasicEnv", "DefaultData", "Flash Disk", "2270Data"), root);
            AppDomain domain = AppDomain.CreateDomain("instrument", null, AppDomain.CurrentDomain.SetupInformation);
            StartTests host = (StartTests)domain.CreateInstanceAndUnwrap(typeof(StartTests).Assembly.FullName, typeof(StartTests).FullName);
            short[] levels = host.Measure(root);
            Assert.Equal(short.MinValue, levels[0]);
            Assert.InRange(levels[1], (short)7000, (short)9000);
            Assert.Equal(1, levels[2]);
            Assert.Equal(short.MinValue, levels[3]);
        }

        internal static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>Runs the main form until done returns true (or 60 s), answering every popup with its OK button.</summary>
        static void Run(DisplayManager displayManager, Func<bool> done)
        {
            DynamicForm form = displayManager.MainView.MainForm;
            MessageBoxClass[] boxes = (MessageBoxClass[])typeof(DynamicForm).GetField("MessageBoxes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            DateTime end = DateTime.Now.AddSeconds(60);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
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

        static object Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(o);
            }
            return null;
        }

        /// <summary>Starts, is refused at the licence check, measures behind it, pauses, saves and resets: LACeq refused, LACeq measured, projects added, LACeq reset.</summary>
        public short[] Measure(string root)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            if (CppMessageWindow.MessageWindow == null) new CppMessageWindow();
            Model model = new Model(typeof(Program).Assembly, Program.ResourceContext, root, null, ModelMode.Instrument, ModelFlags.None, InstrumentTypes.Type2270);
            DisplayManager displayManager = new DisplayManager(model);
            model.ModelUsers.Add(displayManager);
            displayManager.ShowMain();
            CommandDispatcher keys = displayManager.MainView.MainForm.Dispatcher;
            int step = 0, projects = 0;
            object refused = null, measured = null, reset = null;
            DateTime t = DateTime.MaxValue;
            Run(displayManager, delegate
                {
                    if (((ModelStateMachine)Field(model, "stateMachine")).CurrentState != ModelState.Running) return false;
                    IParameter leq = model.OutputParameters["LACeq"];
                    TimeSpan elapsed = (TimeSpan)model.OutputParameters["ElapsedTime"].Value;
                    switch (step)
                    {
                        case 0: keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            refused = leq.Value;
                            // What PauseContinue does after its checks: the licence check refuses here.
                            object machine = Field(model.TemplateModel, "measurementMachine");
                            machine.GetType().GetMethod("Enter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
                            ((MeasurementStateMachine)Field(machine, "stateMachine")).DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                            machine.GetType().GetMethod("Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
                            step++; break;
                        case 2: if (elapsed.TotalSeconds >= 3) { keys.PutCommand("PauseContinue"); measured = leq.Value; step++; t = DateTime.Now; } break;
                        case 3: if (DateTime.Now > t.AddSeconds(1)) { projects = model.CurrentJob.Projects.Count; keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 4: if (DateTime.Now > t.AddSeconds(3)) { keys.PutCommand("Reset"); step++; t = DateTime.Now; } break;
                        case 5: if (DateTime.Now > t.AddSeconds(2)) { reset = leq.Value; return true; } break;
                    }
                    return false;
                });
            return new short[] { (short)refused, (short)measured, (short)(model.CurrentJob.Projects.Count - projects), (short)reset };
        }
    }
}
