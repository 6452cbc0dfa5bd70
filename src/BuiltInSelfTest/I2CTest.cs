/*
 * Two hardware smoke tests, each of which opens the frontend from a fixed DSP directory and closes
 * it again. Between those two steps, the I2C test writes five fixed byte sequences over I2C, each
 * in its own try block, so a failed write is logged and the remaining writes still run. The power
 * on/off test does nothing in between and passes only when both steps succeed. In both tests,
 * deinitialisation is attempted only after a successful InitSetup, and Started and Finished are
 * logged in every case.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Tools {
    #region I2CTest

    // Communicate directly with the DAC chip(s).
    internal sealed class I2CTest : ITestCaseImpl {
        /// <summary>
        /// Must match the string UnattendedTests uses to disable this case.
        /// </summary>
        static string name = "I2C Test";
        private IFrontendWrapper fe;

        public I2CTest() {
            // Creating the wrapper does not touch the hardware; InitSetup in Run does.
            fe = PRIROLOR.BasicEnv.Hardware.FrontendWrapperFactory.CreateWrapper();
        }

        public string Name {
            get { return name; }
        }

        public void Run(ITestReport testReport, AbortCallback abortCallback) {
            testReport.Log(TestResult.Started, name);
      
            // isRunning is set only after InitSetup returns, so when InitSetup throws, the writes
            // and KillSetup are skipped and the run goes straight to Finished.
            bool isRunning = false;
      
            try {
                fe.InitSetup(@"\Flash Disk\BKAPPS\BasicEnv\Dsp\");
                testReport.Log(TestResult.Passed, "Frontend initialized successfully");
                isRunning = true;
            } catch(Exception e) {
                testReport.Log(TestResult.Failed, "Could not initialize frontend: " + e.Message);
            } catch {
                testReport.Log(TestResult.Failed, "Could not initialize frontend. Non-CLS compliant exception");
            }
      
            if (isRunning == true) {
                // Write to DAC N70
                try {
                    // The full array length is passed as the byte count, so each sequence is sent
                    // whole.
                    byte[] IC_N70 = new byte[]{0xc8,0x82,0x03};
                    fe.I2CWrite(IC_N70, IC_N70.Length);
                    testReport.Log(TestResult.Passed, "Frontend IC N70 Ok");
                } catch(Exception e) {
                    testReport.Log(TestResult.Failed, "Frontend IC N70 Failed " + e.Message);
                } catch {
                    testReport.Log(TestResult.Failed, "Frontend IC N70 Failed . Non-CLS compliant exception");
                }

                // Write to DAC R90
                byte[] IC_R90;
                 try {
                      // Elements that are not assigned stay zero, so the bytes sent are 0x58,
                      // 0x00, 0x64.
                      IC_R90 = new byte[3]; IC_R90 [0] = 0x58; IC_R90 [2] = 0x64;
                      fe.I2CWrite(IC_R90, IC_R90.Length);
                      testReport.Log(TestResult.Passed, "Frontend IC R90 Ok");
                 } catch(Exception e) {
                      testReport.Log(TestResult.Failed, "Frontend IC R90 Failed " + e.Message);
                 } catch {
                      testReport.Log(TestResult.Failed, "Frontend IC R90 Failed . Non-CLS compliant exception");
                 }
                
                // Write to DAC N83
                byte[] IC_N83;
                 try {
                      // Sent as 0x20, 0xC0, 0x00.
                      IC_N83 = new byte[3]; IC_N83 [0] = 0x20; IC_N83 [1] = 0xc0;
                      fe.I2CWrite(IC_N83, IC_N83.Length);
                      testReport.Log(TestResult.Passed, "Frontend IC N83 Ok");
                 } catch(Exception e) {
                      testReport.Log(TestResult.Failed, "Frontend IC N83 Failed " + e.Message);
                 } catch {
                      testReport.Log(TestResult.Failed, "Frontend IC N83 Failed . Non-CLS compliant exception");
                 }
                
                // Write to DAC D21
                byte[] IC_D21;
                 try {
                      // Four bytes are sent: 0x40, 0x06, 0x00, 0x00.
                      IC_D21 = new byte[4]; IC_D21[0] = 0x40; IC_D21[1] = 0x06;
                      fe.I2CWrite(IC_D21, IC_D21.Length);
                      testReport.Log(TestResult.Passed, "Frontend IC D21 Ok");
                 } catch(Exception e) {
                      testReport.Log(TestResult.Failed, "Frontend IC D21 Failed " + e.Message);
                 } catch {
                      testReport.Log(TestResult.Failed, "Frontend IC D21 Failed . Non-CLS compliant exception");
                 }
                 
                // Write to DAC D22
                byte[]  IC_D22;
                 try {
                    IC_D22 = new byte[] {0x42, 0x06, 0x00, 0xc0};
                    fe.I2CWrite(IC_D22, IC_D22.Length);
                    testReport.Log(TestResult.Passed, "Frontend IC D22 Ok");
                 } catch(Exception e) {
                    testReport.Log(TestResult.Failed, "Frontend IC D22 Failed " + e.Message);
                 } catch {
                      testReport.Log(TestResult.Failed, "Frontend IC D22 Failed . Non-CLS compliant exception");
                 }
                
                // KillSetup runs however many writes failed, as long as initialisation succeeded.
                try {
                    fe.KillSetup();
                    testReport.Log(TestResult.Passed, "Frontend deinitialized successfully");
                } catch(Exception e) {
                    testReport.Log(TestResult.Failed, "Could not deinitialize frontend: " + e.Message);
                } catch {
                    testReport.Log(TestResult.Failed, "Could not deinitialize frontend. Non-CLS compliant exception");
                }
            }

            testReport.Log(TestResult.Finished, name);
        } //Run
    } // class I2CTest

    #endregion
 
    #region PowerOnOffTest

    internal sealed class PowerOnOffTest : ITestCaseImpl {
        /// <summary>
        /// Must match the string UnattendedTests uses to disable this case.
        /// </summary>
        static string name = "Frontend power on/off";
        private IFrontendWrapper fe;

        public PowerOnOffTest() {
            fe = FrontendWrapperFactory.CreateWrapper();
        }

        public string Name {
            get { return name; }
        }

        public void Run(ITestReport testReport, AbortCallback abortCallback) {
            testReport.Log(TestResult.Started, name);
      
            bool isRunning = false;
      
            try {
                // No Passed entry is logged for initialisation alone; the single Passed message
                // below covers both steps.
                fe.InitSetup(@"\Flash Disk\BKAPPS\BasicEnv\Dsp\");
                isRunning = true;
            } catch(Exception e) {
                testReport.Log(TestResult.Failed, "Could not initialize frontend: " + e.Message);
            } catch {
                testReport.Log(TestResult.Failed, "Could not initialize frontend. Non-CLS compliant exception");
            }
      
            if (isRunning == true) {
                try {
                    fe.KillSetup();
                    testReport.Log(TestResult.Passed, "Frontend initialized and deinitialized successfully");
                } catch(Exception e) {
                    testReport.Log(TestResult.Failed, "Could not deinitialize frontend: " + e.Message);
                } catch {
                    testReport.Log(TestResult.Failed, "Could not deinitialize frontend. Non-CLS compliant exception");
                }
            }

            testReport.Log(TestResult.Finished, name);
        } //Run
    } // class PowerOnOffTest

    #endregion
 
}
