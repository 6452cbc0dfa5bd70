using System;
using System.Collections;
using System.Linq;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the logging spectrum (logging CPB) template.</summary>
    public class LoggingCpbStartTests : InstrumentTest
    {
        [Fact]
        public void LoggingCPBLoadsAndLogsSpectraBehindTheLicenceCheck()
        {
            int[] r = (int[])InInstrument("Logging Spectrum", "Log");
            Assert.Equal(0, r[0]);
            Assert.InRange(r[1], 1, 100);
            Assert.Equal(33, r[2]);                      // the recording's 33 third-octave bands
            Assert.InRange(r[3], 1, 1000);
            Assert.Equal(1, r[4]);
            Assert.Equal(1, r[5]);
            Assert.InRange(r[6], 7000, 9000);            // the profile view's graph: LACeq logged (dB100)
            Assert.InRange(r[7], 7000, 9000);            // the overview view's parameter: the first interval's maximum
        }

        /// <summary>
        /// Starts (refused at the licence check), logs behind it, pauses and saves: logged spectra when refused, logged
        /// spectra, bands in a logged spectrum, overview values set, projects added, logging recording in the saved project,
        /// the first level of the profile view's graph and the first maximum of the overview view.
        /// </summary>
        public int[] Log(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0, profiled = 0, overviewed = 0, projects = 0, refused = -1, logged = 0, bands = 0, overview = 0;
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    IParameterTimeHistory profile = (IParameterTimeHistory)model.OutputParameters["CPBLACZeq-Profile"];
                    switch (step)
                    {
                        case 0: Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            refused = profile.NumberEntries;
                            StartBehindLicenceCheck();
                            step++; t = DateTime.Now; break;
                        case 2:
                            if (profile.NumberEntries >= 1 || DateTime.Now > t.AddSeconds(30))
                            {
                                Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now;
                                logged = profile.NumberEntries;
                                if (logged >= 1) bands = ((ITimeHistoryRecordVectorInt16)profile.Values(0)).Value.Length;
                                overview = ((short[])model.OutputParameters["LoggingOverview"].Value).Count(v => v != 0);
                            }
                            break;
                        case 3: if (DateTime.Now > t.AddSeconds(1)) { Tab(1); step++; t = DateTime.Now; } break;   // the profile
                        case 4: if (DateTime.Now > t.AddSeconds(2)) { profiled = ((short[])Field(((ArrayList)Field(Panel(), "graphs"))[0], "yValues"))[0]; Tab(2); step++; t = DateTime.Now; } break;   // the overview
                        case 5: if (DateTime.Now > t.AddSeconds(2)) { overviewed = ((short[])((IParameter[])Field(Panel(), "parameters"))[0].Value)[5]; projects = model.CurrentJob.Projects.Count; Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 6: if (DateTime.Now > t.AddSeconds(3)) return true; break;
                    }
                    return false;
                }, 90);
            bool recorded = model.CurrentProject != null && model.CurrentProject.StorageFolder.GetRecording("LoggingData") != null;
            return new int[] { refused, logged, bands, overview, model.CurrentJob.Projects.Count - projects, recorded ? 1 : 0, profiled, overviewed };
        }

        [Fact]
        public void TheCpbLoggingSelectorSavesNoBandOutputWhenNoneAndEveryOneWhenAll()
        {
            int[] r = (int[])InInstrument("Logging Spectrum", "Select");
            Assert.Equal(0, r[0]);                       // None: no CPB output marked for saving
            Assert.Equal(r[2], r[1]);                    // All: every CPB output marked
            Assert.True(r[2] > 0);
        }

        /// <summary>Sets the CPB logging selector to None, then to All, as the user does. Returns the CPB logging outputs marked for saving after each, and the CPB logging outputs.</summary>
        public int[] Select(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0, none = -1, all = -1;
            DateTime t = DateTime.MaxValue;
            Func<bool, int> count = save => ((PRIROLOR.BasicEnv.Application.BasicEnv.MeasurementOutput[])Field(Machine, "loggingMeasurementOutputs")).Count(o => o.AnalysisType == PRIROLOR.Platform.Data.AnalysisType.CPB && (o.Save || !save));
            Run(delegate
                {
                    if (!Running) return false;
                    IParameter selector = model.SetupParameters["CpbLoggingSelector"];
                    switch (step)
                    {
                        case 0: Keys.PutParameter(selector, ParametersToLog.None); step++; t = DateTime.Now; break;
                        case 1: if (DateTime.Now > t.AddSeconds(2)) { none = count(true); Keys.PutParameter(selector, ParametersToLog.All); step++; t = DateTime.Now; } break;
                        case 2: if (DateTime.Now > t.AddSeconds(2)) { all = count(true); return true; } break;
                    }
                    return false;
                }, 60);
            return new int[] { none, all, count(false) };
        }
    }
}
