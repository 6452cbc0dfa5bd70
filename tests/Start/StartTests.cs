using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;
using Xunit.Abstractions;

namespace Tests.Start
{
    /// <summary>The program's start: the model and the display manager as Main joins them, on a copy of the factory data.</summary>
    public class StartTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        readonly ITestOutputHelper output;

        public StartTests(ITestOutputHelper output)
        {
            this.output = output;
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Copy(Path.Combine("BKAPPS", "BasicEnv", "DefaultData", "Flash Disk", "2270Data"), root);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public void Dispose()
        {
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>Runs the main form until done returns true (or 60 s), answering every popup with its OK button.</summary>
        static void Run(DisplayManager displayManager, Func<bool> done)
        {
            DynamicForm form = displayManager.MainView.MainForm;
            MessageBoxClass[] boxes = (MessageBoxClass[])typeof(DynamicForm).GetField("MessageBoxes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            DateTime end = DateTime.Now.AddSeconds(60);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (MessageBoxClass box in boxes)
                    if (box.MessageBoxControl.Visible) box.MessageBoxControl.OkButton.InvokeClick(1, 1);
                if (done() || DateTime.Now > end) { timer.Stop(); form.Close(); }
            };
            timer.Start();
            System.Windows.Forms.Application.Run(form);
        }

        [Fact]
        public void StartsOnTheSoundLevelMeterTemplate()
        {
            if (CppMessageWindow.MessageWindow == null) new CppMessageWindow();
            Model model = new Model(typeof(Program).Assembly, Program.ResourceContext, root, null, ModelMode.Instrument, ModelFlags.None, InstrumentTypes.Type2270);
            DisplayManager displayManager = new DisplayManager(model);
            model.ModelUsers.Add(displayManager);
            displayManager.ShowMain();
            DateTime t0 = DateTime.Now;
            Run(displayManager, () => DateTime.Now > t0.AddSeconds(20));
            Console.Error.WriteLine("user " + model.PersistentData.LastUser);
            Console.Error.WriteLine("template " + model.CurrentTemplate);
            foreach (IParameter p in model.OutputParameters) Console.Error.WriteLine(p.Name + "=" + p.Value);
            model.Dispose();
        }
    }
}
