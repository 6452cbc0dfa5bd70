using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The calibration from the Calibration page of the FFT, reverberation time, noise monitoring and building acoustics (one channel, and each of two) templates in turn, on one new microphone, before the licence check as a user runs it.</summary>
    public class TemplateCalibrationStartTests : InstrumentTest
    {
        [Fact]
        public void CalibratesOnEachTemplateToTheCalibratorsSensitivity()
        {
            string[] r = (string[])InInstrument(null, "Calibrate");
            // each: 94 dB found and measured, the new sensitivity accepted (4231 on a free-field microphone: 93.85 dB) and held by the history's new entry; the loaded FFT reads the microphone's 50 mV/Pa and calibrates twice in a row
            Assert.Equal(Array.ConvertAll(new[] { "FFT loaded 50.00", "FFT again", "Reverberation Time", "Noise Monitoring", "Building Acoustics", "Dual Channel Building Acoustics", "Dual Channel Building Acoustics Ch2" },
                name => name + " CalibrationPageController MeasurementDone Success sensitivity 50.87 history +1 50.87").Concat(new[] { "FFT Accelerometer Direct CCLD BZ72221_800_acc.BIN 1 m/s²", "Overall full scale 28000 range 35000" }), r);   // last, a new accelerometer on the FFT, CCLD on: the accelerometer recording, the peak recording level in m/s² (no popup broke off the unit change), and the Overall tab's bar graph on the accelerometer's scale
        }

        static readonly string[] templates = { "FFT", "Reverberation Time", "Noise Monitoring", "Building Acoustics", "Dual Channel Building Acoustics" };

        /// <summary>A microphone of 50 mV/Pa made on the Transducers page; each template loaded, its Calibration page, the calibration on the simulator's calibrator recording to its end (on FFT twice in a row); dual BA's second channel chosen on the page's channel panel.</summary>
        public string[] Calibrate(string root)
        {
            PowerOn(root);
            Model model = Model;
            DynamicForm form = DisplayManager.MainView.MainForm;
            var r = new List<string>();
            string states = null, name = null, sensitivity = "Sensitivity";
            int step = 0, template = 0, entries = 0;
            TChannels channel = TChannels.Ch1;
            DateTime t = DateTime.MinValue;
            model.SystemParameters["CalibrationState"].AfterChange += delegate (object o, ParameterEventArgs e) {   // the states a run passes
                string v = ((IParameter)o).Value.ToString();
                if (states != null && e.Part == ParameterChange.Value && !states.EndsWith(" " + v)) states += " " + v; };
            Run(delegate
            {
                if (!Running || model.IsLoadingTemplateOrProject || DateTime.Now < t) return false;
                t = DateTime.Now.AddSeconds(1);
                PageController page = PageController.CurrentPageController;
                IPersistentDataTransducer transducer = model.GetCurrentTransducer(channel);
                switch (step++)
                {
                    case 0: Menu("GUI.MainMenu.Transducers"); break;
                    case 1:
                        if (channel == TChannels.Ch2 && sensitivity == "Sensitivity")   // first the transducer list of channel 2
                        {
                            ((CppTransducerStatusPanel)Field(page.CurrentViewController, "myStatusPanel")).channel.InvokeClick(1, 1);
                            foreach (ValueDomainListRecord record in model.SystemParameters["TransducerChannelUsed"].ValueDomain.List)
                                if ((ChannelUsed)record.Value == ChannelUsed.Channel2) Pick(record.Text);
                            sensitivity = "Sensitivity-Ch2";
                            step--; break;
                        }
                        NewTransducer("GUI.Transducers.Microphone"); break;
                    case 2:   // the user enters the new microphone's sensitivity
                        EnterTransducer(transducer, "TransducerNominalSensitivity", 0.05);
                        break;
                    case 3:
                        if (model.SetupParameters[sensitivity].ValueSingle != 0.05f) { step--; break; }
                        form.TitlePanel.ReturnButton.InvokeClick(1, 1);
                        if (channel == TChannels.Ch2) step = 5;
                        break;
                    case 4:
                        name = templates[template];
                        Keys.PutCommand("LoadTemplateCommand", "User@Templates:\\" + name);
                        t = DateTime.Now.AddSeconds(5); break;
                    case 5:
                        if (template == 0) name += string.Format(CultureInfo.InvariantCulture, " loaded {0:f2}", 1000 * model.SetupParameters[sensitivity].ValueSingle);
                        Menu("GUI.MainMenu.Calibration"); if (channel == TChannels.Ch2) step = 20; break;
                    case 6:   // the calibrator on the microphone: the simulator's calibrator recording
                        name += " " + page.GetType().Name;
                        entries = transducer.CalibrationHistory.Calibrations.Count;
                        states = "";
                        Keys.PutCommand("StartCalibration"); break;
                    case 7:   // the new sensitivity's question is answered Yes by Run
                        if (!states.EndsWith("Success") && !states.EndsWith("Failed") && !states.EndsWith("UserReject")) { step--; break; }
                        r.Add(string.Format(CultureInfo.InvariantCulture, "{0}{1} sensitivity {2:f2} history +{3} {4:f2}", name, states.Replace(" LevelStable", "").Replace(" InternalCalibration", ""),
                            1000 * model.SetupParameters[sensitivity].ValueSingle, transducer.CalibrationHistory.Calibrations.Count - entries, 1000 * transducer.CalibrationHistory.CurrentCalibration.Sensitivity));
                        if (template == 0 && r.Count == 1) { name = "FFT again"; step = 6; break; }   // FFT: the same calibration again on its page
                        form.TitlePanel.ReturnButton.InvokeClick(1, 1);
                        if (channel == TChannels.Ch1 && name.StartsWith("Dual")) { channel = TChannels.Ch2; step = 0; break; }   // a microphone on channel 2
                        channel = TChannels.Ch1; sensitivity = "Sensitivity";
                        if (++template == templates.Length) { Keys.PutCommand("LoadTemplateCommand", "User@Templates:\\FFT"); t = DateTime.Now.AddSeconds(5); step = 30; break; }
                        step = 4; break;
                    case 20: ((CppLabel[])Field(form.ViewTabPanel, "myLabels"))[1].InvokeClick(1, 1); break;   // the page's second tab: its channel panel
                    case 21:
                        ((CppSetupPanel)Field(Field(page.CurrentViewController, "setupPanelCalibrationChannel"), "panel")).LabelValue.InvokeClick(1, 1);
                        foreach (ValueDomainListRecord record in model.OutputParameters["CalibrationChannel"].ValueDomain.List)
                            if ((ChannelUsed)record.Value == ChannelUsed.Channel2) Pick(record.Text);
                        name = templates[template] + " Ch2";
                        step = 6; break;
                    case 30: Menu("GUI.MainMenu.Transducers"); break;   // the FFT again: a new accelerometer on channel 1, its CCLD on
                    case 31:
                        ((CppTransducerStatusPanel)Field(page.CurrentViewController, "myStatusPanel")).channel.InvokeClick(1, 1);
                        foreach (ValueDomainListRecord record in model.SystemParameters["TransducerChannelUsed"].ValueDomain.List)
                            if ((ChannelUsed)record.Value == ChannelUsed.Channel1) Pick(record.Text);
                        break;
                    case 32:
                        NewTransducer("GUI.Transducers.Accelerometer"); break;
                    case 33:
                        if (transducer.Family != FamilyEnum.Accelerometer) { step--; break; }
                        EnterTransducer(transducer, "TransducerIsCCLDPowered", true); break;
                    case 34:
                        if (!transducer.IsCCLDPowered || ((System.Collections.ICollection)Field(form, "locks")).Count != 0) { step--; break; }   // the change taken
                        string recording = (string)Field(Field(Field(Machine, "frontend"), "setupInterface"), "dSPProgram");   // what the FFT simulator replays
                        r.Add("FFT " + transducer.Family + " " + model.SetupParameters["Input"].Value + " CCLD " + recording.Substring(recording.LastIndexOf('\\') + 1) + " " + model.SetupParameters["MaxPeakRecordingLevel"].UnitOutput.Text);
                        form.TitlePanel.ReturnButton.InvokeClick(1, 1); break;
                    case 35: Tab(1); break;   // the measurement page's Overall tab
                    case 36:
                        foreach (object c in (System.Collections.ArrayList)Field(page.CurrentViewController, "controllers"))
                            if (c is FFTOverallViewController)
                            {
                                EnhancedBarGraphController bar = (EnhancedBarGraphController)Field(c, "theBarGraph");
                                r.Add(string.Format(CultureInfo.InvariantCulture, "Overall full scale {0} range {1}", bar.FullScale, bar.TotalRangeDouble));
                            }
                        return true;
                }
                return false;
            }, 300);
            return r.ToArray();
        }
    }
}
