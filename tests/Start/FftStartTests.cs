using System;
using System.Collections;
using System.IO;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory data's FFT template, measuring on the front-end simulator's FFT recording.</summary>
    public class FftStartTests : InstrumentTest
    {
        [Fact]
        public void StartsOnTheFftTemplateMeasuresBehindTheLicenceCheckAndSaves()
        {
            double[] r = (double[])InInstrument("FFT", "Measure");
            Assert.Equal(1, r[0]);                       // the FFT template model is loaded
            Assert.Equal(0, r[1]);                       // Start refused at the licence check: still paused
            Assert.Equal(0, r[2]);                       // and nothing averaged
            Assert.True(r[3] > 2, "averages: " + r[3]);  // behind the check the averaging count runs
            Assert.InRange(r[4], 9000, 9800);            // the recording's 94 dB line reaches the spectrum output, dB100
            Assert.Equal(94 - 10 * Math.Log10(1.5), r[5], 1); // overall value of that one line in dB: RMS total over Hanning's 1.5
            for (int i = 6; i < 9; i++)
                Assert.InRange(r[i], 9000, 9800);        // the recording's 94 dB broadband levels reach LACF, LCZF, LACIeq (dB100)
            Assert.InRange(r[11], -2, 0.5);              // the elapsed time counts the seconds measured
            Assert.Equal(new double[] { 1, 1 }, new[] { r[9], r[10] }); // the paused measurement saved: one project of the job, on disk
            Assert.Equal(new double[] { 1, 0, 1 }, new[] { r[12], r[13], r[14] }); // Triggered, no auto-save: Save refused while running, allowed once Stored
            Assert.Equal(r[15], r[16]);                  // the saved project opened from the Explorer: the viewer's FFT spectrum is the one saved
        }

        [Fact]
        public void TheOverallViewShowsTheFftTotalOnTheMicrophonesScale()
        {
            double[] r = (double[])InInstrument("FFT", "OverallView");
            Assert.Equal(94 - 10 * Math.Log10(1.5), r[0], 1); // the Overall tab's bar graph follows TOTAL_FFT, the one line's overall value in dB
            Assert.Equal(new double[] { 1, 1, 20000, 0 }, new[] { r[1], r[2], r[3], r[4] }); // a microphone: neither the accelerometer's nor
                                                     // the direct input's branch, its dB scale ends at the full scale level, linear axis
        }

        [Fact]
        public void TheEngineeringYAxisShowsTheFftTotalInPascal()
        {
            string[] r = (string[])InInstrument("FFT", "Engineering");
            Assert.Equal("Pa", r[1]);                    // the microphone's engineering unit on the total, not its dB label
            Assert.InRange(double.Parse(r[0], System.Globalization.CultureInfo.InvariantCulture), 0.79, 0.85); // the one 94 dB line's RMS total (92.24 dB) in Pa
            Assert.Equal("200 Pa", r[2]);                // the upper tolerance limit's 140 dB (re 20 µPa) in Pa
            Assert.Equal("m/s²", r[3]);                  // a new CCLD accelerometer, Engineering chosen again: LACeq in m/s²
            Assert.InRange(double.Parse(r[4], System.Globalization.CultureInfo.InvariantCulture), 0, 1000); // a finite acceleration, not -1.8E+308
        }

        [Fact]
        public void TheFastDisplayBufferGivesLacfTheAWeightedFastLevel()
        {
            Assert.Equal(new double[] { 6000, 8000 }, (double[])InInstrument("FFT", "FastLevels"));
        }

        /// <summary>Once the FFT template runs, gives the fast display buffer its outputs as the machine creates them, computes it on
        /// its 100 ms timer from levels of 60 dB in the A fast slot and 80 dB in the C fast slot, and updates them (the slow buffer
        /// held): [LACF, LCZF] in dB100.</summary>
        public double[] FastLevels(string root)
        {
            PowerOn(root);
            Model model = Model;
            double[] r = new double[2];
            Run(delegate
                {
                    if (!Running || !(model.TemplateModel is FFTModel) || model.IsLoadingTemplateOrProject) return false;
                    DisplayBufferBase slow = (DisplayBufferBase)Field(Machine, "fftDisplayBuffer");
                    FFTFastDisplayBuffer fast = (FFTFastDisplayBuffer)Field(Machine, "fastDisplayBuffer");
                    slow.SuspendUpdate = true;
                    fast.CriticalSectionUpdateParameters.Enter();
                    short[] levels = fast.LinstInput;
                    MeasurementOutput[] outputs = fast.MeasurementOutputs;
                    fast.MeasurementOutputs = (MeasurementOutput[])FFTFastDisplayBuffer.CreateMeasurementOutputs(model.OutputParameters, true).ToArray(typeof(MeasurementOutput));
                    fast.LinstInput = new short[12];
                    fast.LinstInput[0] = 6000;
                    fast.LinstInput[3] = 8000;
                    fast.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer2);
                    typeof(FFTFastDisplayBuffer).GetMethod("UpdateParameters", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(fast, null);
                    r[0] = Convert.ToDouble(model.OutputParameters["LACF"].Value);
                    r[1] = Convert.ToDouble(model.OutputParameters["LCZF"].Value);
                    fast.LinstInput = levels;
                    fast.MeasurementOutputs = outputs;
                    fast.CriticalSectionUpdateParameters.Leave();
                    slow.SuspendUpdate = false;
                    return true;
                });
            return r;
        }

        /// <summary>Chooses the Engineering Y axis on the loaded FFT as a setup change and measures behind the licence check; then a new CCLD accelerometer
        /// on the Transducers page, Engineering again and measured: [TOTAL_FFT's text, its unit, the upper tolerance limit with its unit, LACeq's unit, its text].</summary>
        public string[] Engineering(string root)
        {
            PowerOn(root);
            Model model = Model;
            ICollection locks = (ICollection)Field(DisplayManager.MainView.MainForm, "locks");
            int step = 0;
            DateTime t = DateTime.MinValue;
            string[] r = new string[5];
            Run(delegate
                {
                    if (!Running || !(model.TemplateModel is FFTModel) || model.IsLoadingTemplateOrProject || DateTime.Now < t) return false;
                    t = DateTime.Now.AddSeconds(1);
                    IPersistentDataTransducer transducer = model.GetCurrentTransducer(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
                    bool measured = model.OutputParameters["CurrentAverageNumber"].ValueInt32 > 2;
                    switch (step++)
                    {
                        case 0: case 6: Keys.PutParameter(model.SetupParameters["YaxisDisplay"], YaxisDisplay.Engineering); break;
                        case 1: case 7: if (locks.Count != 0) step--; else StartBehindLicenceCheck(); break;
                        case 2:
                            if (!measured) { step--; break; }
                            IParameter total = model.OutputParameters["TOTAL_FFT"], limit = model.SetupParameters["ToleranceWindowUpperLimit"];
                            r[0] = total.Text("f2");
                            r[1] = total.UnitOutput.UnitText;
                            r[2] = limit.Text("g4") + " " + limit.UnitOutput.UnitText;
                            Menu("GUI.MainMenu.Transducers"); break;
                        case 3:
                            NewTransducer("GUI.Transducers.Accelerometer"); break;
                        case 4:
                            if (transducer.Family != PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer) { step--; break; }
                            EnterTransducer(transducer, "TransducerIsCCLDPowered", true); break;
                        case 5:
                            if (!transducer.IsCCLDPowered || locks.Count != 0) { step--; break; }
                            DisplayManager.MainView.MainForm.TitlePanel.ReturnButton.InvokeClick(1, 1); break;
                        case 8:
                            if (!measured) { step--; break; }
                            r[3] = model.OutputParameters["LACeq"].UnitOutput.UnitText;
                            r[4] = model.OutputParameters["LACeq"].Text("r");
                            return true;
                    }
                    return false;
                });
            return r;
        }

        /// <summary>Measures behind the licence check and taps the Overall tab: [its bar-graph parameter's value, the transducer is a microphone,
        /// the bar graph's full scale is the full scale level (dB100), its total range, its axis is logarithmic].</summary>
        public double[] OverallView(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0;
            double[] r = new double[5];
            Run(delegate
                {
                    if (!Running || !(model.TemplateModel is FFTModel) || model.IsLoadingTemplateOrProject) return false;
                    if (step == 0) { StartBehindLicenceCheck(); step++; return false; }
                    if (model.OutputParameters["CurrentAverageNumber"].ValueInt32 <= 2) return false;
                    if (step++ == 1) { Tab(1); return false; }
                    foreach (object c in (System.Collections.ArrayList)Field(PageController.CurrentPageController.CurrentViewController, "controllers"))
                    {
                        if (!(c is FFTOverallViewController)) continue;
                        EnhancedBarGraphController bar = (EnhancedBarGraphController)Field(c, "theBarGraph");
                        r[0] = ((IParameter[])Field(c, "parameters"))[FFTOverallViewController.OverallParameterGroup.BarGraphParameter].ValueDouble;
                        r[1] = model.GetCurrentTransducer(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1).Family == PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone ? 1 : 0;
                        r[2] = bar.FullScale == (short)(model.OutputParameters["FullScaleLevel"].ValueDouble * 100.0) ? 1 : 0;
                        r[3] = bar.TotalRangeDouble;
                        r[4] = bar.IsXAxisLog ? 1 : 0;
                        return true;
                    }
                    return false;
                });
            return r;
        }

        /// <summary>Starts, is refused at the licence check, measures behind it: [model is FFT, running after the refusal, averages then,
        /// averages measured, highest line of Proc_FFT, TOTAL_FFT, LACF, LCZF, LACIeq, projects after pause and save, FFT project folders,
        /// elapsed time less the time measured in seconds, then in Triggered mode without auto-save: running, Save allowed then, Save allowed once stored,
        /// highest line of Proc_FFT saved, of the spectrum in the viewer once the saved project's line is tapped on the Explorer page (-1: no view)].</summary>
        public double[] Measure(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0;
            double[] r = new double[17];
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running || !(model.TemplateModel is FFTModel)) return false;
                    IParameter averages = model.OutputParameters["CurrentAverageNumber"];
                    switch (step)
                    {
                        case 0: Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            r[1] = (MeasurementStateMachine.States)model.OutputParameters["MeasurementMachine"].Value == MeasurementStateMachine.States.Running ? 1 : 0;
                            r[2] = averages.ValueInt32;
                            StartBehindLicenceCheck();
                            step++; t = DateTime.Now; break;
                        case 2:
                            TimeSpan elapsed = (TimeSpan)model.OutputParameters["ElapsedTime"].Value;
                            if (averages.ValueInt32 <= 2 || elapsed.TotalSeconds < 2) break;
                            r[11] = elapsed.TotalSeconds - (DateTime.Now - t).TotalSeconds;
                            r[3] = averages.ValueInt32;
                            foreach (double v in (double[])model.OutputParameters["Proc_FFT"].Value) r[4] = Math.Max(r[4], v);
                            r[5] = model.OutputParameters["TOTAL_FFT"].ValueDouble;
                            string[] broadband = { "LACF", "LCZF", "LACIeq" };
                            for (int i = 0; i < broadband.Length; i++)
                                r[6 + i] = model.OutputParameters[broadband[i]].Undefined ? -32768 : Convert.ToDouble(model.OutputParameters[broadband[i]].Value);
                            Keys.PutCommand("PauseContinue"); t = DateTime.Now; step++; break;
                        case 3: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("Save"); t = DateTime.Now; step++; } break;
                        case 4:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            foreach (double v in (double[])model.OutputParameters["Proc_FFT"].Value) r[15] = Math.Max(r[15], v);
                            r[9] = model.CurrentJob.Projects.Count;
                            r[10] = Directory.GetDirectories(root, "*.FFT.Project", SearchOption.AllDirectories).Length;
                            model.SetupParameters["MeasurementMode"].SetValue(MeasMode.Triggered);
                            model.SetupParameters["AutoSaveMeasurement"].SetValue(AutoSaveMeasurement.Off);
                            StartBehindLicenceCheck(); step++; break;
                        case 5:
                            r[12] = (MeasurementStateMachine.States)model.OutputParameters["MeasurementMachine"].Value == MeasurementStateMachine.States.Running ? 1 : 0;
                            r[13] = model.TemplateModel.CommandAllowed("Save") ? 1 : 0;
                            IMeasurementMachine machine = (IMeasurementMachine)Machine;
                            machine.Store(); machine.DataStored();   // what the model's save does around writing the project
                            r[14] = model.TemplateModel.CommandAllowed("Save") ? 1 : 0;
                            DisplayManager.MainView.ApplicationController.OnEnterExplorerPage(); t = DateTime.Now; step++; break;
                        case 6: if (DateTime.Now > t.AddSeconds(1)) { TapInExplorer(model.CurrentJob.Projects[0].Name); t = DateTime.Now; step++; } break;
                        case 7:
                            ArrayList views = (ArrayList)Field(Field(DisplayManager.MainView.ApplicationController, "viewerPageController"), "viewList");
                            if (views.Count == 0 && DateTime.Now < t.AddSeconds(20)) break;
                            r[16] = -1;
                            if (views.Count > 0)
                                foreach (double v in (double[])((FFTSpectrumController)((ArrayList)Field(views[0], "controllers"))[1]).MainParameter(0).Value) r[16] = Math.Max(r[16], v);
                            return true;
                    }
                    return false;
                });
            r[0] = model.TemplateModel is FFTModel ? 1 : 0;
            return r;
        }
    }
}
