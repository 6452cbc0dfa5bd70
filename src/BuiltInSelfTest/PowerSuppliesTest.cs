/*
 * Reads four supply voltages through an ADC behind the AC97 interface and checks each one against
 * a percentage window around its nominal value. The board version, read from a text file, decides
 * which checks apply. MeasureADC opens the AC97 link, starts a conversion on one channel, polls
 * until the result is flagged valid, then closes the link, so each call stands alone. Run measures
 * all four channels first, then logs each result as Information or Failed. A version below 1200,
 * including the 0 returned when the file cannot be read, gets no checks at all.
 */
using System;
using System.Text;
using System.Threading;

namespace PRIROLOR.BasicEnv.Tools {

    #region PowerSuppliesTest

    internal sealed class PowerSuppliesTest : ITestCaseImpl {
        static private string name = "Power supplies";
        static private Random random = new Random(DateTime.Now.Millisecond);
 
        public string Name {
            get { return name; }
        }
        
        public static double MeasureADC(int Channel) {
	   // Only channels 0 to 3 are accepted; any other value throws before the AC97 interface is
	   // touched.
	   if (Channel < 0 || Channel > 3) {
		throw new Exception("Illegal channel number (0-3)");
	   }
	   // Example: channel 2 gives (2 << 2) | 0x10 = 0x18.
	   Channel = (Channel << 2) | 0x10; // convert channel to active channel bits
	   int ADCValue = 0;
           double ADCVolt = 0;
            
	   Wave.AC97Init();
	   Wave.AC97RegisterWriteDll(0x66, (0x8000) + Channel, 2); // start ADC and select channel
	   Wave.AC97RegisterWriteDll(0x6C, 4096 + 16, 2); // power up AD converter
	   Wave.AC97RegisterWriteDll(0x66, (0x8000) + Channel + 128, 2); // restart ADC conversion
	   // Polls every 10 ms; the loop exits only once bit 15 of the read value is set.
	   do {
	      Thread.Sleep(10);
	      Wave.AC97RegisterReadDll(0x68, out ADCValue, 2); // get ADC value and make shure we have a valid one
	   } while ((ADCValue & 0x8000) == 0);
	   Wave.AC97Deinit();
           // Keeps the low 10 bits and scales them by 7.5 / 1024. A raw value of 512 gives 3.75 V,
           // and full scale (1023) gives about 7.49 V.
           ADCVolt = ((ADCValue & 0x3FF) * (3.0 * 2.5)) / (1 << 10);

	   return (ADCVolt);
	}          

        public void Run(ITestReport testReport, AbortCallback abortCallback) {
            double limitLow = -5.0;
            double limitHigh = 5.0;
            double VccaV = 0.0;
            double VccaNominal = 1.3;
    	    double BattV = 0.0;
    	    double BattNominal = 4.8;
    	    double LcdVddV = 0.0;
    	    double LcdVddNominal = 5.0;
    	    double LcdVonV = 0.0;
    	    double LcdVonNominal = 18.0;
            int pdaVersion = 0;

            testReport.Log(TestResult.Started, name);
            
            try {
                // Read first, because the version decides which of the checks below run.
                pdaVersion = GetPDA_Version();
       
                VccaV = MeasureADC(0);
                BattV = MeasureADC(1);
                LcdVddV = MeasureADC(2);
                // Example: a reading of 3.384 V gives 3.384 / 0.188 = 18.0 V.
                LcdVonV = MeasureADC(3) / 0.188;  // measured via resistor divider
                        
                limitLow = -10.0;
                limitHigh = 10.0;
                // ±10% of 1.3 V gives a window of 1.17 to 1.43 V, inclusive at both ends. A Vcore
                // outside it is logged at Information level only, so it never adds a Failed entry.
                if ((VccaV >= VccaNominal * (1 + (limitLow / 100))) && (VccaV <= VccaNominal * (1 + (limitHigh / 100)))) {
			testReport.Log(TestResult.Information, "- Vcore: " + VccaV.ToString("0.000") + " Volt");
		} else {
         		testReport.Log(TestResult.Information, "- Vcore Failed: " + VccaV.ToString("0.000") + " Volt");
			testReport.Log(TestResult.Information, "- Expected: " + (VccaNominal * (1 + (limitLow / 100))).ToString("0.000") + " < Vcore < " + 
                                                                                   (VccaNominal * (1 + (limitHigh / 100))).ToString("0.000"));
         	}
                if (pdaVersion >= 1200) {
			limitLow = -5.0;
			limitHigh = 8.0;
			// -5%/+8% of 4.8 V gives a window of 4.56 to 5.184 V.
			if ((BattV >= BattNominal * (1 + (limitLow / 100))) && (BattV <= BattNominal * (1 + (limitHigh / 100)))) {
				testReport.Log(TestResult.Information, "- VMain: " + BattV.ToString("0.000") + " Volt");
			} else {
				testReport.Log(TestResult.Failed, "- VMain Failed: " + BattV.ToString("0.000") + " Volt");
				testReport.Log(TestResult.Failed, "- Expected: " + (BattNominal * (1 + (limitLow / 100))).ToString("0.000") + " < VMain < " + 
                                                                                      (BattNominal * (1 + (limitHigh / 100))).ToString("0.000"));
                                testReport.Log(TestResult.Failed, "  (be shure to connect external power");
                                testReport.Log(TestResult.Failed, "   during this test !)");
			}

			// Check LcdAVcc
			limitLow = -5.0;
			limitHigh = 8.0;
			// The same -5%/+8% band around 5.0 V gives 4.75 to 5.4 V.
			if ((LcdVddV >= LcdVddNominal * (1 + (limitLow / 100))) && (LcdVddV <= LcdVddNominal * (1 + (limitHigh / 100)))) {
				testReport.Log(TestResult.Information, "- LCD_AVDD: " + LcdVddV.ToString("0.000") + " Volt");
			} else {
				testReport.Log(TestResult.Failed, "- LCD_AVDD Failed: " +LcdVddV.ToString("0.000") + " Volt");
				testReport.Log(TestResult.Failed, "- Expected: " + (LcdVddNominal * (1 + (limitLow / 100))).ToString("0.000") + " < VLCD_AVdd < " + 
                                                                                      (LcdVddNominal * (1 + (limitHigh / 100))).ToString("0.000"));
			}
			// Check LcdVon
                        if (pdaVersion == 1200) {
				// Only a version of exactly 1200 checks LcdVon: -17%/+11% of 18 V gives 14.94 to
				// 19.98 V.
				limitLow = -17.0;
				limitHigh = 11.0;
                                if ((LcdVonV >= LcdVonNominal * (1 + (limitLow / 100))) && (LcdVonV <= LcdVonNominal * (1 + (limitHigh / 100)))) {
					testReport.Log(TestResult.Information, "- LCD_Von: " + LcdVonV.ToString("0.000") + " Volt");
				} else {
					testReport.Log(TestResult.Failed, "- LCD_Von Failed: " + LcdVonV.ToString("0.000") + " Volt");
					testReport.Log(TestResult.Failed, "- Expected: " + (LcdVonNominal * (1 + (limitLow / 100))).ToString("0.000") + " < VLCD_Von < " + 
                                                                                              (LcdVonNominal * (1 + (limitHigh / 100))).ToString("0.000"));
				}
			}
			// Check external supply
                        if (pdaVersion >= 1300) {
                                // From version 1300 on, the same channel-3 result is reported as
                                // Vext and only needs to reach 0.1 V. Versions 1201 to 1299 get
                                // neither this check nor the LcdVon check.
                                if (LcdVonV >= 0.1) {
					testReport.Log(TestResult.Information, "- Vext: " + LcdVonV.ToString("0.000") + " Volt");
				} else {
					testReport.Log(TestResult.Failed, "- Vext Failed: " + LcdVonV.ToString("0.000") + " Volt");
					testReport.Log(TestResult.Failed, "  or no external supply connected");
				}
			}
		} else {
			testReport.Log(TestResult.Information, "- (PDA PCB older than version 12)");
		}
            } catch(Exception e) {
                // An exception from any measurement skips every remaining check; Finished is still
                // logged.
                testReport.Log(TestResult.Failed, "Could not measure voltage: " + e.Message);
            }
      
            testReport.Log(TestResult.Finished, name);
        } //Run
        
        /// <summary>
        /// Returns the version multiplied by 100 as an integer, or 0 when any exception occurs.
        /// </summary>
        public static int GetPDA_Version() {
            int version = 0;
            string line;
            string pcb = "";
            bool pdaFound = false;

            try {
                using(System.IO.StreamReader fr = new System.IO.StreamReader(@"\Proc\Pcb.txt", System.Text.Encoding.ASCII, false)) {
                    // Each "Pcb:" line sets or clears pdaFound, depending on whether the text
                    // after its last tab is exactly "PDA". The loop therefore ends only at a
                    // "Version:" line that follows a PDA entry with no other Pcb: line in between.
                    do {
                        line = fr.ReadLine();
                        // At end of file, line stays null, so the Substring call below throws and
                        // the catch leaves the version at 0.
                        if (line == null) break;
                        if (line.IndexOf("Pcb:") != -1) {
                            pcb = line.Substring(line.LastIndexOf('\t') + 1);
                            if (pcb == "PDA") {
                                pdaFound = true;
                            } else {
                                pdaFound = false;
                            }
                        }
                    } while (pdaFound == false || line.IndexOf("Version:") == -1);
                    // Example: "Version:<tab>12.00 rev" yields "12.00" after the cut at the first
                    // space, and 12.00 * 100 = 1200.
                    string versionString = line.Substring(line.LastIndexOf('\t') + 1);
                    int i = versionString.IndexOf(' ');
		    if (i > 0) {
                        versionString = versionString.Substring(0, i);
                    }
                    // The cast truncates toward zero, and the parse follows the current culture's
                    // number format.
                    version = (int) (System.Convert.ToDouble(versionString) * 100);
                }
            }
            catch(Exception) {
            }
            return (version);
	} // EOF GetPDA_Version()
        
    } // class PowerSuppliesTest

    #endregion
 
}
