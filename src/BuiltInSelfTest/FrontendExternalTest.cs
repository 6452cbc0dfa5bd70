/*
 * Runs the frontend self-test plus three external routing checks. Run opens the frontend, resets
 * the inherited buffer state, runs the inherited InternalTest, then runs the routing checks, and
 * finally switches the tacho off and shuts the frontend down. Each check sets inputs, high-pass
 * filters, gains and outputs, lets the signal settle, measures for about 3.1 seconds and requires
 * both channel results to lie within ±0.1. The wrapper fe and the measurement helpers come from
 * the FrontendTest base, so every call here depends on InitSetup having succeeded first.
 */
using System;
using System.Threading;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Tools {
 
    #region FrontendExternalTest

    internal sealed class FrontendExternalTest : FrontendTest {
        /// <summary>
        /// This name is written to the log and is also the string UnattendedTests uses to look this
        /// case up, so a rename must be made in both places.
        /// </summary>
        static string name = "FrontendExternalTest";

        public FrontendExternalTest() {
            // Only creates the wrapper; the hardware is not opened until Run calls InitSetup.
            fe = PRIROLOR.BasicEnv.Hardware.FrontendWrapperFactory.CreateWrapper();
        }

        public override string Name {
            get { return name; }
        }

        public override void Run(ITestReport testReport, AbortCallback abortCallback) {
            testReport.Log(TestResult.Started, name);
      
            // isRunning gates everything after initialisation, so a failed InitSetup skips both
            // tests and the deinitialisation; Started and Finished are logged either way.
            bool isRunning = false;
      
            try {
                fe.InitSetup(@"\Flash Disk\BKAPPS\BasicEnv\Dsp\");
                testReport.Log(TestResult.Passed, "Frontend initialized successfully");
                isRunning = true;
            } catch(Exception e) {
                testReport.Log(TestResult.Failed, "Could not initialize frontend: " + e.Message);
            }
      
            if (isRunning == true) {
                // A fresh buffer array and a cleared ready flag on every run mean each run starts
                // without data left over from an earlier one.
                BufferData = new FrontendTest.CBuffer [_MAX_BUFFER];
                DspDataReady = false;

                // Only the inherited internal test receives the abort callback; once the external
                // checks start, they run to completion.
                InternalTest(testReport, abortCallback);
                ExternalTest(testReport);

                try {
                    // The tacho is switched off before KillSetup; a failure in either step is
                    // logged as a single deinitialisation failure.
                    TachoOff(testReport);
                    fe.KillSetup();
                    testReport.Log(TestResult.Passed, "Frontend deinitialized successfully");
                } catch(Exception e) {
                    testReport.Log(TestResult.Failed, "Could not deinitialize frontend: " + e.Message);
                }
            }

            testReport.Log(TestResult.Finished, name);
        } //Run

        private void AUX2Ch2(ITestReport testReport) {
            double Ch1, Ch2;
            // 0.01 * 10 = 0.1. Each channel passes when its result lies within -0.1 to +0.1
            // inclusive, because the check below uses strict comparisons.
            double dcLimit = .01 * 10;

            try {
                // Generator parameters are written to the DSP before the routing is set;
                // FrontCh1_2to_CIC writes the same values, since 0x00C0 << 16 equals 12582912.
                fe.SetDspPar("Par_GenF", 349525);
                fe.SetDspPar("Par_GenP", 12582912);
                fe.SetDspPar("Par_GenGC", 0x7FFFFF);
                fe.SetDspPar("Par_GenGS", 0);
                fe.SetInput(TChannels.Ch1, TInputSignal.Tacho);
                fe.SetInput(TChannels.Ch2, TInputSignal.Direct);
                fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz01);
                fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz01);
                fe.SetGain(TChannels.Ch2, TGain.Gain30dB);
                fe.AuxOut = TOnOff.EOff;
            } catch(Exception e) {
                // A setup failure switches the tacho on and is logged, but the measurement block
                // below still runs.
                fe.TachoEnable = TOnOff.EOn;
                testReport.Log(TestResult.Failed, 
                    "Setup for \"AUX to ch2-direct\" failed: " + e.Message);
            }
            try {
                // Both results are seeded with 200; if EvaluateData leaves them unchanged, they
                // fall far outside the window and the check reports a failure.
                Ch1 = Ch2 = 200.0;
                DoSettling(testReport);
                StartMeasure();
                // Waits 3.1 seconds after starting the measurement before reading results.
                System.Threading.Thread.Sleep(3100);
                EvaluateData(testReport, ref Ch1, ref Ch2);
                StopMeasure();
                // check values
                if (Ch1 > dcLimit || Ch1 < -dcLimit || Ch2 > dcLimit || Ch2 < -dcLimit) {
                    testReport.Log(TestResult.Failed, 
                        "AUX to ch2-direct" +
                        "\r\nMeasurments are out of valid range," +
                        "\r\n ch1=" + Ch1 + 
                        " ch2=" + Ch2 +
                        ", limit="+dcLimit);
                } else {
                    testReport.Log(TestResult.Information, 
                        "AUX to ch2-direct Passed");
                }
            } catch(Exception e) {
                testReport.Log(TestResult.Failed, 
                    "AUX to ch2-direct" +
                    "\r\n failed: " + e.Message);
            }
        }

        private void AUX2Tacho(ITestReport testReport) {
            double Ch1, Ch2;
            double dcLimit = .01 * 10;
            // -6.0 * 0.375 = -2.25. Subtracting it adds 2.25 to each result, so a raw reading of
            // -2.20 becomes 0.05 and passes.
            double offset = -06.0 * .375;

            try {
                // Unlike its neighbours, this check writes no Par_Gen parameters; it routes both
                // channels from the tacho input at 0 dB.
                fe.SetInput(TChannels.Ch1, TInputSignal.Tacho);
                fe.SetInput(TChannels.Ch2, TInputSignal.Tacho);
                fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz01);
                fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz01);
                fe.SetGain(TChannels.Ch1, TGain.Gain0dB);
                fe.SetGain(TChannels.Ch2, TGain.Gain0dB);
                fe.AuxOut = TOnOff.EOff;
            } catch(Exception e) {
                fe.TachoEnable = TOnOff.EOn;
                testReport.Log(TestResult.Failed,
                    "Setup for \"AUX to Tacho\" failed: " + e.Message);
            }
            try {
                Ch1 = Ch2 = 200.0;
                DoSettling(testReport);
                StartMeasure();
                System.Threading.Thread.Sleep(3100);
                EvaluateData(testReport, ref Ch1, ref Ch2);
                StopMeasure();
               
                Ch1 -= offset;
                Ch2 -= offset;
                            
                // check values
                if (Ch1 > dcLimit || Ch1 < -dcLimit || Ch2 > dcLimit || Ch2 < -dcLimit) {
                    testReport.Log(TestResult.Failed,
                        "AUX to Tacho" +
                        "\r\nMeasurments are out of valid range," +
                        "\r\n ch1=" + Ch1 + 
                        " ch2=" + Ch2 +
                        ", limit="+dcLimit);
                } else {
                    testReport.Log(TestResult.Information, "AUX to Tacho Passed");
                }
            } catch(Exception e) {
                testReport.Log(TestResult.Failed, "AUX to Tacho" +
                    "\r\n failed: " + e.Message);
            }
        }
        
        private void FrontCh1_2to_CIC(ITestReport testReport) {
            double Ch1, Ch2;
            double dcLimit = .01 * 10;

            try {
                fe.SetDspPar("Par_GenF", 349525);
                fe.SetDspPar("Par_GenP", 0x00C0 << 16);
                fe.SetDspPar("Par_GenGC", 0x7FFFFF);
                fe.SetDspPar("Par_GenGS", 0);
                // Both channels take the generator input at 20 dB, with the AUX output on and CIC
                // off; the pass window is the same ±0.1 as in the other checks.
                fe.SetInput(TChannels.Ch1, TInputSignal.Generator);
                fe.SetInput(TChannels.Ch2, TInputSignal.Generator);
                fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz01);
                fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz01);
                fe.SetGain(TChannels.Ch1, TGain.Gain20dB);
                fe.SetGain(TChannels.Ch2, TGain.Gain20dB);
                fe.AuxOut = TOnOff.EOn;
                fe.SetCIC(TChannels.Ch1, TOnOff.EOff);
                fe.SetCIC(TChannels.Ch2, TOnOff.EOff);
            } catch (Exception e) {
                fe.TachoEnable = TOnOff.EOn;
                testReport.Log(TestResult.Failed, 
                    "Setup for \"CIC to front ch1_2\" failed: " + e.Message);
            }
            try {
                Ch1 = Ch2 = 200.0;
                DoSettling(testReport);
                StartMeasure();
                Thread.Sleep(3100);
               
                EvaluateData(testReport, ref Ch1, ref Ch2);
                StopMeasure();
                // check values
                if (Ch1 > dcLimit || Ch1 < -dcLimit || Ch2 > dcLimit || Ch2 < -dcLimit) {
                    testReport.Log(TestResult.Failed, 
                        "CIC to front ch1_2" +
                        "\r\nMeasurments are out of valid range," +
                        "\r\n ch1=" + Ch1 + " ch2=" + Ch2 + ", limit="+dcLimit);
                } else {
                    testReport.Log(TestResult.Information, "CIC to front ch1_2 Passed");
                }
            } catch(Exception e) {
                testReport.Log(TestResult.Failed, "CIC to front ch1_2" +
                    "\r\n failed: " + e.Message);
            }
        }
        
        private void ExternalTest(ITestReport testReport) {
            testReport.Log(TestResult.Information, "ExternalTest");
            // The three checks run in this fixed order and each logs its own result; a failure in
            // one does not stop the ones after it.
            AUX2Ch2(testReport);
            AUX2Tacho(testReport);
            FrontCh1_2to_CIC(testReport);
        }
    } // class FrontendExternalTest

    #endregion
 
}
