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
    /// <summary>The program's start on the factory sound intensity template: intensity spectra on the simulator, a probe pair made on the Transducers page, the start refused at the licence check, the SI calibration pages.</summary>
    public class SiStartTests : InstrumentTest
    {
        [Fact]
        public void MeasuresIntensitySpectraBehindTheLicenceCheck()
        {
            Assert.Equal(new[]
            {
                "bands 27",                         // behind the check, factory transducers: third octaves 25 Hz .. 10 kHz
                "pressure 7000", "intensity 6700",  // 1 kHz: left channel's pressure, intensity 3 dB below
                "direction 0",                      // flowing away from the probe
                "probe True",                       // the Transducers page made a probe pair, current on both channels
                "continued False", "licence False", // Start refused at the licence check (it refuses here)
                "lock free True",                   // the machine's lock is free after the refusal
                "SICalibrationPageController True", // the menu's Calibration opened the SI calibration page, its view tabs:
                "SICalibrationViewController", "SIPhaseCalibrationViewController",
                "SICalibrationDetailsViewController", "SIFieldCheckCalibrationViewController",
            }, (string[])InInstrument("Sound Intensity", "Measure"));
        }

        /// <summary>Third octaves; start behind the check; a probe pair made on the Transducers page; Start (refused); the SI calibration page and its view tabs.</summary>
        public string[] Measure(string root)
        {
            PowerOn(root);
            Model model = Model;
            DynamicForm form = DisplayManager.MainView.MainForm;
            var r = new System.Collections.Generic.List<string>();
            int step = 0;
            double elapsed = 0;
            DateTime t = DateTime.MinValue;
            Run(delegate
                {
                    if (!Running || model.IsLoadingTemplateOrProject || DateTime.Now < t) return false;
                    t = DateTime.Now.AddSeconds(2);
                    PageController page = PageController.CurrentPageController;
                    switch (step++)
                    {
                        case 0: Keys.PutParameter(model.SetupParameters["CPBBandwidth"], CpbBandwidth.ThirdOctaves); break;
                        case 1: Behind(); break;
                        case 2:
                            if (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds < 4) { step--; break; }
                            short[] p = (short[])model.OutputParameters["PressureCPBLZeq"].Value;
                            short[] i = (short[])model.OutputParameters["IntensityCPBLZeq"].Value;
                            int bands = 0;
                            foreach (short l in p) if (l != short.MinValue) bands++;
                            r.Add("bands " + bands); r.Add("pressure " + p[16]); r.Add("intensity " + i[16]); r.Add("direction " + i[bands + 16]);
                            Behind(); break;   // pause
                        case 3: Keys.PutCommand("Reset"); break;
                        case 4: Menu("GUI.MainMenu.Transducers"); break;
                        case 5:
                            ((CppTransducerStatusPanel)Field(page.CurrentViewController, "myStatusPanel")).newButton.InvokeClick(1, 1);
                            Pick(model.Localization.GetString("GUI.Transducers.MicrophonePair")); break;  // its Yes is answered by Run
                        case 6:   // the user enters the pair's sensitivities, 50 mV/Pa each
                            System.Collections.Hashtable leaves = (System.Collections.Hashtable)Field(page.CurrentViewController, "myParameters");
                            foreach (TChannels c in new[] { TChannels.Ch1, TChannels.Ch2 })
                                Keys.PutParameter((IParameter)leaves[model.GetCurrentTransducer(c).Id + "TransducerNominalSensitivity"], 0.05);
                            break;
                        case 7:
                            r.Add("probe " + Model.IsProbe(model.GetCurrentTransducer(TChannels.Ch1), model.GetCurrentTransducer(TChannels.Ch2)));
                            DisplayManager.MainView.ApplicationController.OnEnterMeasurementPage();
                            elapsed = ((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds;
                            Keys.PutCommand("PauseContinue"); break;
                        case 8:
                            r.Add("continued " + (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds != elapsed));
                            r.Add("licence " + ((LC)Field(Machine, "lC")).Valid());
                            CriticalSection section = (CriticalSection)Field(Machine, "criticalSection");
                            r.Add("lock free " + Task.Run(() => { bool e = section.TryEnter(); if (e) section.Leave(); return e; }).Result);
                            Menu("GUI.MainMenu.Calibration"); break;
                        case 9:
                            r.Add(page.GetType().Name + " " + (page is SICalibrationPageController && ((SICalibrationPageController)page).IsCalibrationPageOpen));
                            goto case 10;
                        case 10: case 11: case 12:   // each view tab tapped in turn
                            r.Add(page.CurrentViewController.GetType().Name);
                            if (step < 13) ((CppLabel[])Field(form.ViewTabPanel, "myLabels"))[step - 9].InvokeClick(1, 1);
                            else form.TitlePanel.ReturnButton.InvokeClick(1, 1);
                            break;
                        case 13: return true;
                    }
                    return false;
                }, 120);
            return r.ToArray();
        }

        /// <summary>Picks an entry of the main menu as a tap on its line does.</summary>
        void Menu(string key)
        {
            DisplayManager.MainView.MainForm.BottomPanel.MenuButton.InvokeClick(1, 1);
            Pick(Model.Localization.GetString(key));
        }

        /// <summary>Taps the line of the open drop-down list that shows the text.</summary>
        void Pick(string text)
        {
            DynamicForm form = DisplayManager.MainView.MainForm;
            foreach (CppLabel label in (CppLabel[])Field(form.DropDownLists[form.ActiveDropDown], "myLabels"))
                if (label.Text == text) { label.InvokeClick(1, 1); return; }
            throw new Exception("no line " + text);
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
