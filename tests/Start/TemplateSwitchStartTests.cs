using System;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.Platform.Utility;
using Xunit;
using XThread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace Tests.Start
{
    /// <summary>Template change through the command of REST and the Template explorer, with the program running.</summary>
    public class TemplateSwitchStartTests : InstrumentTest
    {
        [Fact]
        public void SwitchesSoundLevelMeterToFftAndBackAndMeasuresBehindTheLicenceCheck()
        {
            double[] r = (double[])InInstrument("Sound Level Meter", "Switch");
            Assert.Equal(1, r[0]);                   // FFT loaded, and the sound level meter again after it
            Assert.Equal(1, r[1]);                   // one windscreen thread lives: the unloaded machines' threads ended
            Assert.InRange(r[2], 7000, 9000);        // the reloaded sound level meter measures the recording's 80 dB (LACeq, dB100)
        }

        /// <summary>SLM -> FFT -> SLM, 10 s after each switch, then measures behind the licence check: [templates loaded in turn, live windscreen threads, LACeq].</summary>
        public double[] Switch(string root)
        {
            PowerOn(root);
            Model model = Model;
            ITemplateModel first = null;
            int step = 0;
            double[] r = new double[3];
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running || model.TemplateModel == null) return false;
                    switch (step)
                    {
                        case 0: first = model.TemplateModel; Keys.PutCommand("LoadTemplateCommand", "User@Templates:\\FFT"); step++; t = DateTime.Now; break;
                        case 1:
                            if (!(model.TemplateModel is FFTModel) || DateTime.Now < t.AddSeconds(10)) break;
                            Keys.PutCommand("LoadTemplateCommand", "User@Templates:\\Sound Level Meter"); step++; t = DateTime.Now; break;
                        case 2:
                            if (!(model.TemplateModel is SLMModel) || model.TemplateModel == first || DateTime.Now < t.AddSeconds(10)) break;
                            r[0] = 1;
                            foreach (XThread thread in new ArrayList(XThread.Threads.Values))
                                if (thread.Name != null && thread.Name.StartsWith("Windscreen Detect")) r[1]++;
                            StartBehindLicenceCheck();
                            step++; break;
                        case 3:
                            if (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds < 3) break;
                            r[2] = Convert.ToDouble(model.OutputParameters["LACeq"].Value);
                            return true;
                    }
                    return false;
                }, 120);
            return r;
        }

        [Fact]
        public void DisposesADisplayBufferWhoseWorkerHasNewDataToUpdate()
        {
            Assert.True((bool)InInstrument("Sound Level Meter", "DisposeWhileUpdating"));
        }

        /// <summary>Disposes a display buffer while its worker, woken by new data, waits for the buffer's section: true if Dispose returned.</summary>
        public bool DisposeWhileUpdating(string root)
        {
            PowerOn(root);
            bool done = false;
            Run(delegate
                {
                    if (!Running || Model.TemplateModel == null) return false;
                    DisplayBufferBase buffer = new DisplayBufferBase((IMeasurementMachine)Machine, Model, "test buffer");
                    buffer.MeasurementOutputs = new MeasurementOutput[0];
                    System.Threading.Thread.Sleep(300);
                    buffer.CriticalSectionUpdateParameters.Enter();
                    typeof(DisplayBufferBase).GetMethod("OnNewData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(buffer, null);
                    System.Threading.Thread.Sleep(300);
                    System.Threading.Thread dispose = new System.Threading.Thread(buffer.Dispose);
                    dispose.Start();
                    System.Threading.Thread.Sleep(300);
                    buffer.CriticalSectionUpdateParameters.Leave();
                    done = dispose.Join(5000);
                    return true;
                });
            return done;
        }
    }
}
