/*
 * Wraps the native AC97.dll so managed code can open, configure, read, write and close the AC97
 * codec of audio device DEV_AUDIO. AC97Init opens the device and writes two setup registers.
 * AC97RegisterReadDll and AC97RegisterWriteDll give raw access by register offset, and AC97Deinit
 * closes the device. The headphone test calls AC97Init first and AC97Deinit in its finally block,
 * with register reads and writes in between. AC97Dump reads a fixed list of registers and logs
 * each value for diagnosis.
 */
using System.Runtime.InteropServices;
using PInvokeLibrary;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <remarks>
	/// Warning: the compiler attributes are required for opening the AC97.dll through P/Invoke.
	/// </remarks>
	public class Wave
	{
        /// <summary>
        /// Device number passed as dev to every native call in this class and by the headphone
        /// test.
        /// </summary>
        public const byte DEV_AUDIO = 2;

        /// <summary>
        /// Register offsets are given in decimal; AC97Dump labels them in hex, e.g. 38 is logged as
        /// 0x26 and 106 as 0x6a.
        /// </summary>
        public const int AC97MasterVolume       =  2;   // Master mute and attenuation
        public const int AC97MicVolume          = 14;   // Microphpne input gain and attaunation (<=2.0uiMicVolIsMono)
        public const int AC97RecordSelect       = 26;   // Input mux selection
        public const int AC97RecordGain         = 28;   // fine adjustment for input gain
        public const int AC97GeneralPurpose     = 32;   // General purpose functions and features
        public const int AC97PowerDownCtrl      = 38;   // CODEC power down status and control
        public const int AC97AudioDACrate       = 44;   // Audio DAC rate
        public const int AC97AudioADCrate       = 50;   // Audio ADC rate
        public const int AC97ADCControl         = 102;  // ADC feature control, 1st power bank
        public const int AC97ADCData            = 104;  // ADC feature data, 1st power bank
        public const int AC97FeatureCSR1        = 106;  // Additional feature control and status
        public const int AC97FeatureCSR2        = 108;  // Additional feature control and status
        
		/// <summary>
		/// Shared by all four DllImport declarations, so every entry point comes from the same
		/// library.
		/// </summary>
		private const string AC97DllName = "AC97.dll";


		/// <summary>
		/// EntryPoint binds the native AC97Init to a private name, leaving the name AC97Init for
		/// the managed wrapper below.
		/// </summary>
		[DllImport(AC97DllName, EntryPoint="AC97Init")]
        private static extern int AC97InitDll(int dev);

        /// <summary>
        /// Order matters: the device is opened first, then FeatureCSR1 and the power-down control
        /// register are written. Callers must run this before any register read or write.
        /// </summary>
        public static void AC97Init() 
        {
			AC97InitDll(DEV_AUDIO);
            
            AC97RegisterWriteDll(AC97FeatureCSR1, 0x59, Wave.DEV_AUDIO);
            AC97RegisterWriteDll(Wave.AC97PowerDownCtrl, 0, Wave.DEV_AUDIO);
		}
		

		[DllImport(AC97DllName, EntryPoint="AC97Deinit")]
        private static extern int  AC97DeinitDll(int dev);

		/// <summary>
		/// Counterpart of AC97Init; the headphone test calls it once, from its finally block.
		/// </summary>
		public static void AC97Deinit() {
            AC97DeinitDll(DEV_AUDIO);
		}
		
		/// <summary>
		/// The register value comes back through pData; offset is one of the constants above or a
		/// raw register offset.
		/// </summary>
		[DllImport(AC97DllName, EntryPoint="AC97RegisterRead")]
		public static extern int AC97RegisterReadDll(int offset, out int pData, int dev);

		/// <summary>
		/// Writes data to the register at offset; the headphone test uses it directly for
		/// read-modify-write of the master volume.
		/// </summary>
		[DllImport(AC97DllName, EntryPoint="AC97RegisterWrite")]
		public static extern int AC97RegisterWriteDll(int offset, int data, int dev);

        /// <summary>
        /// Reads each register into val and logs it with TestResult.Always, formatted as four
        /// lowercase hex digits; e.g. 0x8000 prints as "8000" and 31 as "001f".
        /// </summary>
        public static void AC97Dump(ITestReport testReport) 
        {
            int val;
            // Masteredit
            testReport.Log(TestResult.Always, "AC97 register dump");
            // Register 0x00 has no named constant, so its offset is written directly.
            Wave.AC97RegisterReadDll(0x00, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x00 " + val.ToString("x4"));
			            // register 02
            Wave.AC97RegisterReadDll(0x02, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x02 " + val.ToString("x4"));
            // register 0E
			Wave.AC97RegisterReadDll(Wave.AC97MicVolume, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x0E " + val.ToString("x4"));
            // register 1a
			Wave.AC97RegisterReadDll(Wave.AC97RecordSelect, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x1a " + val.ToString("x4"));
			// register 1C
			Wave.AC97RegisterReadDll(Wave.AC97RecordGain, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x1C " + val.ToString("x4"));
			// Codec GP
			Wave.AC97RegisterReadDll(Wave.AC97GeneralPurpose, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x20 " + val.ToString("x4"));
			// Codec PD
			Wave.AC97RegisterReadDll(Wave.AC97PowerDownCtrl, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x26 " + val.ToString("x4"));
			// register 28
			Wave.AC97RegisterReadDll(40, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x28 " + val.ToString("x4"));
			// register 2A
			Wave.AC97RegisterReadDll(42, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x2a " + val.ToString("x4"));
			// register 2C
            Wave.AC97RegisterReadDll(Wave.AC97AudioDACrate, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x2c " + val.ToString("x4"));
            // register 32
            Wave.AC97RegisterReadDll(Wave.AC97AudioADCrate, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x32 " + val.ToString("x4"));
			// register 5A
			Wave.AC97RegisterReadDll(90, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x5a " + val.ToString("x4"));
			// register 5C
			Wave.AC97RegisterReadDll(92, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x5c " + val.ToString("x4"));
			// register 5E
			Wave.AC97RegisterReadDll(94, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x5e " + val.ToString("x4"));
			// register 60
			Wave.AC97RegisterReadDll(96, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x60 " + val.ToString("x4"));
			// register 62
			Wave.AC97RegisterReadDll(98, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x62 " + val.ToString("x4"));
			// register 64
			Wave.AC97RegisterReadDll(100, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x64 " + val.ToString("x4"));
			// register 66
            Wave.AC97RegisterReadDll(Wave.AC97ADCControl, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x66 " + val.ToString("x4"));
			// register 68
            Wave.AC97RegisterReadDll(Wave.AC97ADCData, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x68 " + val.ToString("x4"));
			// register 6A
            Wave.AC97RegisterReadDll(Wave.AC97FeatureCSR1, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x6a " + val.ToString("x4"));
			// register 6C
            Wave.AC97RegisterReadDll(Wave.AC97FeatureCSR2, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x6c " + val.ToString("x4"));
			// register 6E
			Wave.AC97RegisterReadDll(110, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x6E " + val.ToString("x4"));
			// register 70
			Wave.AC97RegisterReadDll(112, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x70 " + val.ToString("x4"));
			// register 7A
			Wave.AC97RegisterReadDll(122, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x7a " + val.ToString("x4"));
			// register 7C
			Wave.AC97RegisterReadDll(124, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x7c " + val.ToString("x4"));
			// register 7E
			Wave.AC97RegisterReadDll(126, out val, Wave.DEV_AUDIO);
            testReport.Log(TestResult.Always, "0x7e " + val.ToString("x4"));

        }
	}
}
