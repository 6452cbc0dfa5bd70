using System;
using System.Reflection;
using System.Threading.Tasks;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory sound intensity template: intensity spectra on the simulator, a probe pair made on the Transducers page and measured with, the start refused at the licence check, the SI calibration pages and a calibration run.</summary>
    public class SiStartTests : InstrumentTest
    {
        [Fact]
        public void MeasuresIntensitySpectraBehindTheLicenceCheck()
        {
            Assert.Equal(new[]
            {
                "bands 27", "pressure 7000", "intensity 6700", "direction 0", // behind the check, factory pair: third octaves
                                                    // 25 Hz .. 10 kHz; 1 kHz pressure, intensity 3 dB below, flowing away
                "probe True",                       // the Transducers page made a probe pair, current on both channels
                "continued False", "licence False", // Start refused at the licence check (it refuses here)
                "lock free True",                   // the machine's lock is free after the refusal
                "new pair pressure 7000", "new pair intensity 6700", // the new pair (50 mV/Pa each, as the factory pair) measures the same
                "SICalibrationPageController True", // the menu's Calibration opened the SI calibration page, its view tabs:
                "SICalibrationViewController", "SIPhaseCalibrationViewController",
                "SICalibrationDetailsViewController", "SIFieldCheckCalibrationViewController",
                "button GUI.Calibration.SIStart LCZF dB", // back on the first view: waits for its start, the probe's level in dB
                "calibration LevelDetect4297Ch1Ch2 LevelStable4297Ch1Ch2 MeasurementDone Success", // level measured, new sensitivities accepted
                "sensitivity 15.8 11.2",            // mV/Pa from 50: the simulator's recording reads 84 and 81 dB, the 4297 gives 94 dB
            }, (string[])InInstrument("Sound Intensity", "Measure"));
        }

        [Fact]
        public void TheSpectrumAndSurfaceViewsShowTheMeasuredBands()
        {
            Assert.Equal(new[]
            {
                "IntensityCPBLZeq 6700", "PressureCPBLZeq 7000", // the Spectrum tab: its two graphs at 1 kHz, as measured behind the check
                "surface IntensityCPBLZeq 0 1700",               // the Surface tab: the spectrum's selected parameter at the cursor's band (25 Hz)
            }, (string[])InInstrument("Sound Intensity", "SpectrumView"));
        }

        /// <summary>Third octaves, measured behind the check; the Spectrum tab tapped: each graph's parameter and its 1 kHz band; the Surface tab
        /// tapped: its cursor parameter, the cursor's band and the value there.</summary>
        public string[] SpectrumView(string root)
        {
            PowerOn(root);
            Model model = Model;
            var r = new System.Collections.Generic.List<string>();
            int step = 0;
            DateTime t = DateTime.MinValue;
            Run(delegate
                {
                    if (!Running || model.IsLoadingTemplateOrProject || DateTime.Now < t) return false;
                    t = DateTime.Now.AddSeconds(1);
                    switch (step++)
                    {
                        case 0: Keys.PutParameter(model.SetupParameters["CPBBandwidth"], CpbBandwidth.ThirdOctaves); return false;
                        case 1: Behind(); return false;
                        case 2:
                            if (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds < 4) step--;
                            else Tab(1);
                            return false;
                    }
                    foreach (object c in (System.Collections.ArrayList)Field(PageController.CurrentPageController.CurrentViewController, "controllers"))
                        if (c is SISpectrumController && step == 4)
                        {
                            for (int g = 0; g < 2; g++)
                            {
                                IParameter p = ((SISpectrumController)c).MainParameter(g);
                                r.Add(p.Name + " " + ((short[])p.Value)[16]);
                            }
                            Tab(2);
                        }
                        else if (c is SIMSurfaceViewController)
                        {
                            IParameter p = ((IParameter[])Field(c, "parameters"))[5];
                            r.Add("surface " + p.Name + " " + Field(c, "cursorIndex") + " " + ((short[])p.Value)[(int)Field(c, "cursorIndex")]);
                            return true;
                        }
                    return false;
                }, 60);
            return r.ToArray();
        }

        /// <summary>Third octaves; start behind the check; a probe pair made on the Transducers page; Start (refused); the new pair measured; the SI calibration page, its view tabs and a calibration.</summary>
        public string[] Measure(string root)
        {
            PowerOn(root);
            Model model = Model;
            DynamicForm form = DisplayManager.MainView.MainForm;
            var r = new System.Collections.Generic.List<string>();
            string states = "calibration";
            Type[] views = { typeof(SICalibrationViewController), typeof(SIPhaseCalibrationViewController), typeof(SICalibrationDetailsViewController), typeof(SIFieldCheckCalibrationViewController) };
            int step = 0, view = 0;
            double elapsed = 0;
            bool started = false;
            DateTime t = DateTime.MinValue;
            Run(delegate
                {
                    if (!Running || model.IsLoadingTemplateOrProject || DateTime.Now < t) return false;
                    t = DateTime.Now.AddSeconds(2);
                    PageController page = PageController.CurrentPageController;
                    double time = ((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds;
                    switch (step++)
                    {
                        case 0: Keys.PutParameter(model.SetupParameters["CPBBandwidth"], CpbBandwidth.ThirdOctaves); break;
                        case 1: Behind(); break;
                        case 2:
                            if (time < 4) { step--; break; }
                            short[] p = (short[])model.OutputParameters["PressureCPBLZeq"].Value;
                            short[] i = (short[])model.OutputParameters["IntensityCPBLZeq"].Value;
                            int bands = 0;
                            foreach (short l in p) if (l != short.MinValue) bands++;
                            r.Add("bands " + bands); r.Add("pressure " + p[16]); r.Add("intensity " + i[16]); r.Add("direction " + i[bands + 16]);
                            Behind(); break;   // pause
                        case 3: Keys.PutCommand("Reset"); break;
                        case 4: Menu("GUI.MainMenu.Transducers"); break;
                        case 5:
                            NewTransducer("GUI.Transducers.MicrophonePair"); break;  // its Yes is answered by Run
                        case 6:   // the user enters the pair's sensitivities, 50 mV/Pa each
                            if (!Model.IsProbe(model.GetCurrentTransducer(TChannels.Ch1), model.GetCurrentTransducer(TChannels.Ch2))) { step--; break; }
                            System.Collections.Hashtable leaves = (System.Collections.Hashtable)Field(page.CurrentViewController, "myParameters");
                            foreach (TChannels c in new[] { TChannels.Ch1, TChannels.Ch2 })
                                Keys.PutParameter((IParameter)leaves[model.GetCurrentTransducer(c).Id + "TransducerNominalSensitivity"], 0.05);
                            break;
                        case 7:
                            if (model.SetupParameters["Sensitivity-Ch2"].ValueSingle != 0.05f) { step--; break; }
                            r.Add("probe " + Model.IsProbe(model.GetCurrentTransducer(TChannels.Ch1), model.GetCurrentTransducer(TChannels.Ch2)));
                            DisplayManager.MainView.ApplicationController.OnEnterMeasurementPage();
                            elapsed = time;
                            Keys.PutCommand("PauseContinue"); break;
                        case 8:
                            r.Add("continued " + (time != elapsed));
                            r.Add("licence " + ((LC)Field(Machine, "lC")).Valid());
                            CriticalSection section = (CriticalSection)Field(Machine, "criticalSection");
                            r.Add("lock free " + Task.Run(() => { bool e = section.TryEnter(); if (e) section.Leave(); return e; }).Result);
                            Behind(); break;   // the new pair measures behind the check
                        case 9:
                            if (time < 4) { step--; break; }
                            r.Add("new pair pressure " + ((short[])model.OutputParameters["PressureCPBLZeq"].Value)[16]);
                            r.Add("new pair intensity " + ((short[])model.OutputParameters["IntensityCPBLZeq"].Value)[16]);
                            Behind(); break;
                        case 10: Keys.PutCommand("Reset"); break;
                        case 11: Menu("GUI.MainMenu.Calibration"); break;
                        case 12:
                            r.Add(page.GetType().Name + " " + (page is SICalibrationPageController && ((SICalibrationPageController)page).IsCalibrationPageOpen));
                            model.SystemParameters["CalibrationState"].AfterChange += delegate(object o, ParameterEventArgs e) {   // the states the run passes
                                string s = ((IParameter)o).Value.ToString();
                                if (started && e.Part == ParameterChange.Value && !s.StartsWith("Calib") && !states.EndsWith(s)) states += " " + s; };
                            goto case 13;
                        case 13:   // each view tab tapped in turn (a tap while the page is busy is tapped again), then back to the first
                            step = 13;
                            if (page.CurrentViewController.GetType() != views[view % 4]) { ((CppLabel[])Field(form.ViewTabPanel, "myLabels"))[view % 4].InvokeClick(1, 1); break; }
                            if (view < 4) r.Add(views[view].Name);
                            if (++view < 5) ((CppLabel[])Field(form.ViewTabPanel, "myLabels"))[view % 4].InvokeClick(1, 1); else step = 14;
                            break;
                        case 14:   // the calibrator on the probe: Start
                            if (!(page.CurrentViewController is SICalibrationViewController) || (CalibrationState)model.SystemParameters["CalibrationState"].Value != CalibrationState.Calib4297) { step--; break; }
                            CppLabel button = ((SICalibrationViewController)page.CurrentViewController).CalibrationButton;
                            r.Add("button " + button.Text + " LCZF " + model.OutputParameters["LCZF"].UnitOutput.UnitText);
                            started = true;
                            button.InvokeClick(1, 1); break;   // the new sensitivities' question is answered Yes by Run
                        case 15:
                            if (!states.EndsWith("Success") && !states.EndsWith("Failed")) { step--; break; }
                            r.Add(states);
                            r.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "sensitivity {0:f1} {1:f1}", 1000 * model.SystemParameters["LastCalibrationSensitivity"].ValueSingle, 1000 * model.SystemParameters["LastCalibrationSensitivity-Ch2"].ValueSingle));
                            return true;
                    }
                    return false;
                }, 200);
            return r.ToArray();
        }

        /// <summary>What the SI PauseContinue does after the licence check, on the SI state machine.</summary>
        private void Behind()
        {
            object machine = Machine;
            machine.GetType().GetMethod("Enter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
            ((SIStateMachine)Field(machine, "stateMachine")).DoTransition(SIStateMachine.StateTransitions.PauseContinue);
            machine.GetType().GetMethod("Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
        }
    }
}
