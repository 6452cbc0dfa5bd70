using System;
using System.Collections.Generic;
using System.Globalization;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The sound level meter's calibration from its Calibration page, before the licence check as a user runs it: on the simulator's calibrator recording to its end, and without a stable calibrator level.</summary>
    public class SlmCalibrationStartTests : InstrumentTest
    {
        [Fact]
        public void CalibratesOnTheCalibratorAndKeepsTheSensitivityWithoutIt()
        {
            Assert.Equal(new[]
            {
                "CIC level undefined True", "CIC deviation undefined True", // fresh factory data: no CIC measured
                "history 1",                                            // "None" at 50 mV/Pa: its first entry, from its creation
                "calibration InternalCalibration LevelStable MeasurementDone Success",
                "sensitivity 50.00 history 2 50.00 today True",         // the program goes on; no free-field microphone: 94.00 dB
                "M4189 SoundField True WindScreenCorrection True WindScreenAutoDetect True", // the new microphone, a 4189 on the top socket: its sound field and windscreen open to the user
                "history 1",                                            // the new microphone's entry of 50 mV/Pa
                "calibration InternalCalibration LevelStable MeasurementDone Success", // 94 dB found, stable, accepted
                "sensitivity 50.87 history 2 50.87 today True",         // 4231 on a free-field microphone: 93.85 dB
                "CalibrationHistoryPageController 2 True",              // the history page lists the new entry by its date
                "MeasurementPageController LACeq 7985",                 // the steady 80 dB with the new sensitivity
                "no calibrator no stable level Failed",                 // the steady recording: no stable level, cancelled
                "sensitivity 50.87 history 2 Failed",                   // the old sensitivity stays, the page tells the failure
            }, (string[])InInstrument(null, "Calibrate"));
        }

        [Fact]
        public void KeepsTheCalibrationIntervalThatTheUserSetForTheNextStart()
        {
            Assert.Equal("Months24", (string)InInstrument(null, "SetInterval"));
        }

        /// <summary>The user sets the calibration interval to 24 months; returns the interval that a new reading of the data folder finds.</summary>
        public string SetInterval(string root)
        {
            PowerOn(root);
            int step = 0;
            Run(delegate
            {
                if (!Running || Model.IsLoadingTemplateOrProject) return false;
                if (step++ == 0) Keys.PutParameter(Model.OutputParameters["CalibrationInterval"], CalibrationInterval.Months24);
                return (CalibrationInterval)Model.OutputParameters["CalibrationInterval"].Value == CalibrationInterval.Months24
                    && ((System.Collections.ICollection)Field(DisplayManager.MainView.MainForm, "locks")).Count == 0;
            });
            using (PersistentData data = new PersistentData(root, PersistentDataFlags.IsInstrument))
                return data.TransducerDatabase.CalibrationSetup.CalibrationInterval.ToString();
        }

        /// <summary>The CIC tab on fresh data; a calibration of "None", the transducer a new instrument starts with; a microphone of 50 mV/Pa made on the Transducers page; a calibration, its history page, a measurement with its sensitivity; a calibration on the steady recording, cancelled.</summary>
        public string[] Calibrate(string root)
        {
            PowerOn(root);
            Model model = Model;
            DynamicForm form = DisplayManager.MainView.MainForm;
            var r = new List<string>();
            string states = null;
            int step = 0;
            string none = null;
            DateTime t = DateTime.MinValue, started = DateTime.MinValue;
            Run(delegate
            {
                if (!Running || model.IsLoadingTemplateOrProject || DateTime.Now < t) return false;
                t = DateTime.Now.AddSeconds(1);
                PageController page = PageController.CurrentPageController;
                IPersistentDataTransducer transducer = model.GetCurrentTransducer(TChannels.Ch1);
                string result = string.Format(CultureInfo.InvariantCulture, "sensitivity {0:f2} history {1}", 1000 * model.SetupParameters["Sensitivity"].ValueSingle, transducer.CalibrationHistory.Calibrations.Count);
                switch (step++)
                {
                    case 0:
                        model.SystemParameters["CalibrationState"].AfterChange += delegate (object o, ParameterEventArgs e) {   // the states a run passes
                            string v = ((IParameter)o).Value.ToString();
                            if (states != null && e.Part == ParameterChange.Value && v != "Stopped" && !states.EndsWith(" " + v)) states += " " + v; };
                        Menu("GUI.MainMenu.Calibration"); break;
                    case 1: ((CppLabel[])Field(form.ViewTabPanel, "myLabels"))[1].InvokeClick(1, 1); break;   // the CIC tab
                    case 2:
                        string undefined = model.Localization.GetString("GUI.Undefined");
                        r.Add("CIC level undefined " + Value(page.CurrentViewController, "setupPanelCICLevel").StartsWith(undefined));
                        r.Add("CIC deviation undefined " + Value(page.CurrentViewController, "setupPanelDeviationFromRef").StartsWith(undefined));
                        Menu("GUI.MainMenu.Transducers"); step = 4; break;   // first "None", with no new microphone
                    case 3:
                        NewTransducer("GUI.Transducers.Microphone"); break;
                    case 4:   // the user enters the sensitivity of None, then of the new microphone once it is current
                        if (transducer.Id == none) { step--; break; }
                        EnterTransducer(transducer, "TransducerNominalSensitivity", 0.05);
                        break;
                    case 5:
                        if (model.SetupParameters["Sensitivity"].ValueSingle != 0.05f || !Paused || ((System.Collections.ICollection)Field(form, "locks")).Count != 0) { step--; break; }   // the entry taken
                        if (none != null) r.Add(((IPersistentDataMicrophoneTransducer)transducer).MicrophoneType + string.Concat(Array.ConvertAll(new[] { "SoundField", "WindScreenCorrection", "WindScreenAutoDetect" }, s => " " + s + " " + model.SetupParameters[s].Enabled)));
                        Menu("GUI.MainMenu.Calibration"); break;
                    case 6: ((CppLabel[])Field(form.ViewTabPanel, "myLabels"))[0].InvokeClick(1, 1); break;   // the details tab
                    case 7:   // the calibrator on the microphone: the simulator's calibrator recording
                        r.Add("history " + transducer.CalibrationHistory.Calibrations.Count);
                        states = "calibration";
                        started = DateTime.Now;
                        Keys.PutCommand("StartCalibration"); break;
                    case 8:   // the new sensitivity's question is answered Yes by Run
                        if (!states.EndsWith("Success") && !states.EndsWith("Failed") && !states.EndsWith("UserReject")) { step--; break; }
                        IPersistentDataCalibration entry = transducer.CalibrationHistory.CurrentCalibration;
                        r.Add(states);
                        r.Add(result + string.Format(CultureInfo.InvariantCulture, " {0:f2} today {1}", 1000 * entry.Sensitivity, entry.CalibrationTimeZone.DateTime >= started && entry.CalibrationTimeZone.DateTime <= DateTime.Now));
                        if (none == null) { none = transducer.Id; Menu("GUI.MainMenu.Transducers"); step = 3; break; }   // then a new microphone
                        foreach (object c in (System.Collections.ArrayList)Field(page.CurrentViewController, "controllers"))   // the history link
                            if (c is SetupLinkController) ((CppLabel)Field(c, "label")).InvokeClick(1, 1);
                        break;
                    case 9:
                        object tree = Field(page.CurrentViewController, "myTreeView");
                        string[] nodes = (string[])Field(tree, "nodeTexts");
                        string date = form.PreferencesParameters.DateTimeFormat.Format(transducer.CalibrationHistory.CurrentCalibration.CalibrationTimeZone, true);
                        r.Add(page.GetType().Name + " " + Field(tree, "nodeCount") + " " + (Array.IndexOf(nodes, date) >= 0));
                        form.TitlePanel.ReturnButton.InvokeClick(1, 1); break;
                    case 10: form.TitlePanel.ReturnButton.InvokeClick(1, 1); break;
                    case 11: StartBehindLicenceCheck(); break;
                    case 12:
                        if (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds < 3) { step--; break; }
                        r.Add(page.GetType().Name + " LACeq " + model.OutputParameters["LACeq"].Value);
                        Keys.PutCommand("PauseContinue"); break;
                    case 13: Keys.PutCommand("Reset"); break;
                    case 14: Menu("GUI.MainMenu.Calibration"); break;
                    case 15:
                        states = "";
                        Keys.PutCommand("StartCalibration");
                        t = DateTime.MinValue; break;
                    case 16:   // the calibrator taken off at once: the simulator replays the steady measurement recording
                        if (!states.Contains("InternalCalibration")) { step--; t = DateTime.MinValue; break; }
                        ((FrontendBase)Machine.GetType().GetProperty("Frontend").GetValue(Machine, null)).Settings.CalibrationSignal = false;
                        t = DateTime.Now.AddSeconds(10); break;   // twice the time a stable level takes
                    case 17: form.TitlePanel.ReturnButton.InvokeClick(1, 1); break;   // the user gives up: leaves the page
                    case 18:
                        if (!states.EndsWith("Failed")) { step--; break; }
                        r.Add("no calibrator " + (states.Contains("MeasurementDone") ? "measured" : "no stable level") + states.Substring(states.LastIndexOf(' ')));
                        Menu("GUI.MainMenu.Calibration"); break;
                    case 19:
                        r.Add(result + " " + ((CppControl)Field(((CalibrationPageController)page).calibrationStatusPanel, "messageLabel")).Text);
                        return true;
                }
                return false;
            }, 240);
            return r.ToArray();
        }

        bool Paused { get { return ((MeasurementStateMachine)Field(Machine, "stateMachine")).CurrentState == MeasurementStateMachine.States.Paused; } }

        /// <summary>The text that a setup panel of a view shows as its value.</summary>
        static string Value(object view, string panel)
        {
            return ((CppLabel)Field(Field(Field(view, panel), "panel"), "valueLabel")).Text;
        }
    }
}
