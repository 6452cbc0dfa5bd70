using System;
using System.IO;
using System.Linq;
using System.Threading;
using PRIROLOR.BasicEnv.Application;
using Xunit;

namespace Tests.Start
{
    /// <summary>The model's persistence from the program's start: a job, the template's setup, a timer and a saved project (its UI.xml and setup), found on disk again as the next power-on reads them.</summary>
    public class ModelPersistenceStartTests : InstrumentTest
    {
        [Fact]
        public void JobSetupTimerAndProjectAreWrittenAndReadBack()
        {
            string[] r = (string[])InInstrument("Sound Level Meter", "Persist");
            Assert.Equal(new[] { "Road", "SLM", "Sound Level Meter", "Night", "True", "False" }, r.Take(6).ToArray());
            Assert.Contains(@"\Top.TemplateFolder\Sound Level Meter.SLM.Template\Setup.setup", r);
            Assert.Contains(@"\Top.Job\001.SLM.Project\UI.xml", r);
            Assert.Contains(@"\Top.Job\001.SLM.Project\Setup.setup", r);
        }

        [Fact]
        public void AViewsHelpNamesItsGeneratedLinksOnceAfterTheTemplateIsSavedAndLoaded()
        {
            // each time: the value panels' and the bar graph's generated help links once, after no "Undefined"
            Assert.Equal(new[] { "1 1 False", "1 1 False" }, (string[])InInstrument("Sound Level Meter", "SaveAndLoad"));
        }

        /// <summary>Saves the template and loads it again, twice; each time the measurement view's help, as the help key shows it: how often it links the value panel's and
        /// the bar graph's generated help, and whether it starts with "Undefined".</summary>
        public string[] SaveAndLoad(string root)
        {
            PowerOn(root);
            var r = new System.Collections.Generic.List<string>();
            int step = 0;
            DateTime t = DateTime.MinValue;
            Run(delegate
            {
                if (!Running || Model.TemplateModel == null || Model.IsLoadingTemplateOrProject || DateTime.Now < t) return false;
                t = DateTime.Now.AddSeconds(3);
                switch (step++)
                {
                    case 0: Keys.PutCommand("SaveTemplate"); break;
                    case 1: Keys.PutCommand("LoadTemplateCommand", "User@Templates:\\Sound Level Meter"); break;
                    case 2:
                        string help = PageController.CurrentPageController.CurrentViewController.Help ?? "";
                        r.Add(string.Format("{0} {1} {2}", help.Split(new[] { "Auto.SLM.ValuePanel[" }, StringSplitOptions.None).Length - 1,
                            help.Split(new[] { "Auto.SLM.BarGraph[" }, StringSplitOptions.None).Length - 1, help.StartsWith("Undefined")));
                        if (r.Count == 2) return true;
                        step = 0; break;
                }
                return false;
            }, 90);
            return r.ToArray();
        }

        /// <summary>Makes a job, saves the template's setup, adds a timer, measures and saves a project; returns what a new reading of the data folder finds, and the instrument's verdict on two template types.</summary>
        public string[] Persist(string root)
        {
            PowerOn(root);
            Thread worker = null;
            int step = 0;
            DateTime t = DateTime.MaxValue;
            Run(delegate
            {
                if (!Running || Model.TemplateModel == null) return false;
                switch (step)
                {
                    case 0:
                        worker = new Thread(delegate ()
                        {
                            Model.CurrentDevice.TopJob.CreateJob("Road");
                            Model.SetupParameters["PresetTimespan"].Value = TimeSpan.FromMinutes(5);
                            Model.Commands["SaveTemplate"].Execute();
                            Model.Timers.AddTimer(new TimerControl.TimerInformation("Night", TimerState.Enabled, DateTime.Now.AddDays(1), TimeSpan.FromMinutes(5), 1, TimeSpan.FromHours(1), "Sound Level Meter", "User"));
                            Model.Timers.Update();
                        });
                        worker.Start(); step++; break;
                    case 1: if (!worker.IsAlive) { StartBehindLicenceCheck(); step++; t = DateTime.Now; } break;
                    case 2: if (DateTime.Now > t.AddSeconds(3)) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                    case 3: if (DateTime.Now > t.AddSeconds(1)) { Keys.PutCommand("Save"); step++; } break;
                    case 4: return Model.CurrentJob.Projects.Count == 1 && !Model.IsLoadingTemplateOrProject;
                }
                return false;
            }, 90);
            string user = Path.Combine(root, "Users", "User");
            using (PersistentData data = new PersistentData(root, PersistentDataFlags.IsInstrument))
            {
                IPersistentDataUser found = data.GetUser("User");
                IPersistentDataJob top = found.MainDevice.TopJob;
                return new[] { top.GetJob("Road").Name, top.Projects[0].TemplateTypeName, found.LastTemplate.Name, new TimerControl(root)[0].Name,
                    Model.IsTemplateTypeValidForInstrument("si").ToString(), Model.IsTemplateTypeValidForInstrument("SLMLIGHT").ToString() }
                    .Concat(Directory.GetFiles(user, "*", SearchOption.AllDirectories).Select(f => f.Substring(user.Length).Replace('/', '\\'))).ToArray();
            }
        }
    }
}
