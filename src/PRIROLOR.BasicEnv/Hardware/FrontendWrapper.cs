/*
 * Exposes a native front-end driver DLL to managed code as an IFrontendWrapper implementation.
 * Each import declares one DLL export. The public members pass their arguments straight through
 * and, for most calls, hand the integer status to Error, which turns any nonzero status into a
 * SetupException carrying the DLL's error text. When the DLL returns text, it writes it into a
 * 1024-character array copied from the static tempString that the constructor sets; the text is
 * then read back up to the first null character. Integer flags from the DLL become bools, with 0
 * as false and anything else as true, while the sound-file members return the raw status
 * unchecked.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1734
namespace PRIROLOR.BasicEnv.Hardware
{
	#region FrontendWrapper class
	/// <summary>
	/// Keeps no per-instance data: every member works through the static imports and the static
	/// tempString. Creating several instances only reassigns that shared field with an equal value.
	/// </summary>
	internal sealed class FrontendWrapper : IFrontendWrapper
	{
		#region DLL import
		#region Frontend2270Driver.DLL
		#region setup functions
		/// <summary>
		/// Every import below uses this constant, so changing it retargets all entry points at
		/// once. The runtime resolves the library when the first imported function is called, not
		/// when the class is constructed.
		/// </summary>
		private const string DllName = "Frontend2270Driver.DLL";

		/// <summary>
		/// Winapi selects the platform's default calling convention, and CharSet.Unicode with
		/// LPWStr passes strings as null-terminated UTF-16. Like every import here, it returns the
		/// DLL's status as an int, which Error treats as success only when it is 0.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "InitSetup",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLInitSetup(
			 [MarshalAs(UnmanagedType.LPWStr)] string DSPName);

		[DllImport(DllName,
			 EntryPoint = "KillSetup",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode)]
		static extern int DLLKillSetup();

		/// <summary>
		/// Takes a raw char pointer instead of a string because the DLL writes the text into memory
		/// the caller owns. The Load getter supplies a pinned 1024-character array for it.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "GetLoad",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern unsafe int DLLGetLoad(
			 char* DSPFile);

		[DllImport(DllName,
			  EntryPoint = "SetLoad",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetLoad(
			 [MarshalAs(UnmanagedType.LPWStr)] string DSPFile);

		[DllImport(DllName,
			  EntryPoint = "StoreSettings",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLStoreSettings();

		[DllImport(DllName,
		  EntryPoint = "RecallSettings",
		  CallingConvention = CallingConvention.Winapi,
		  CharSet = CharSet.Unicode,
		  ExactSpelling = false)]
		static extern int DLLRecallSettings();

		[DllImport(DllName,
		  EntryPoint = "ClearDSPVariable",
		  CallingConvention = CallingConvention.Winapi,
		  CharSet = CharSet.Unicode,
		  ExactSpelling = false)]
		static extern int DLLClearDSPVariable();

		[DllImport(DllName,
		  EntryPoint = "DoInternalCalibration",
		  CallingConvention = CallingConvention.Winapi,
		  CharSet = CharSet.Unicode,
		  ExactSpelling = false)]
		static extern int DLLDoInternalCalibration();

		/// <summary>
		/// Enum parameters such as TChannels cross the boundary as their underlying integer values,
		/// so the managed enum numbers must match the numbers the DLL expects.
		/// </summary>
		[DllImport(DllName,
		  EntryPoint = "SetCalibrationRelTodBV",
		  CallingConvention = CallingConvention.Winapi,
		  CharSet = CharSet.Unicode,
		  ExactSpelling = false)]
		static extern int DLLSetCalibrationRelTodBV(
			 TChannels Ch,
			 int Value);

		/// <summary>
		/// The out parameter lets the DLL write the reading into managed storage. The value is only
		/// meaningful when the status is 0; otherwise Error throws before the caller can use it.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "GetCalibrationRelTodBV",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetCalibrationRelTodBV(
			 TChannels Ch,
			 out int Value);

		[DllImport(DllName,
			 EntryPoint = "GetFullScale",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetFullScale(
			 TChannels Ch,
			 out int Value);

		[DllImport(DllName,
			 EntryPoint = "GetFSReadOut",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetFSReadOut(
			 TChannels Ch,
			 out int Value);

		[DllImport(DllName,
			  EntryPoint = "GetdBCorrection",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetdBCorrection(
			 TChannels Ch,
			 out int Value);

		/// <summary>
		/// Takes only a channel, while UnStack below takes nothing. Both are passed through by
		/// Stack and UnStack with Error checking the status.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "Stack",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLStack(
			 TChannels Ch);

		[DllImport(DllName,
			  EntryPoint = "UnStack",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLUnStack();

		/// <summary>
		/// The constant, parameter and switch imports that follow all identify the DSP item by a
		/// UTF-16 name string. Looking up that name is left entirely to the DLL.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "GetDspCon",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetDspCon(
			 [MarshalAs(UnmanagedType.LPWStr)] string ConstName,
			 out int Value);

		[DllImport(DllName,
			  EntryPoint = "SetDspPar",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetDspPar(
			 [MarshalAs(UnmanagedType.LPWStr)] string ParameterName,
			 int Value);

		[DllImport(DllName,
			 EntryPoint = "GetDspPar",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetDspPar(
			 [MarshalAs(UnmanagedType.LPWStr)] string ParameterName,
			 out int Value);

		[DllImport(DllName,
			 EntryPoint = "SetDspParReal",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLSetDspParReal(
			 [MarshalAs(UnmanagedType.LPWStr)] string ParameterName,
			 float Value);

		[DllImport(DllName,
			 EntryPoint = "GetDspParReal",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetDspParReal(
			 [MarshalAs(UnmanagedType.LPWStr)] string ParameterName,
			 out float Value);

		[DllImport(DllName,
			  EntryPoint = "SetDspParArray",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetDspParArray(
			 [MarshalAs(UnmanagedType.LPWStr)] string ParameterName,
			 int Index,
			 int Value);

		[DllImport(DllName,
			  EntryPoint = "GetDspParArray",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetDspParArray(
			 [MarshalAs(UnmanagedType.LPWStr)] string ParameterName,
			 int Index,
			 out int Value);

		[DllImport(DllName,
			 EntryPoint = "SetDspSwi",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLSetDspSwi(
			 [MarshalAs(UnmanagedType.LPWStr)] string SwitchName,
			 [MarshalAs(UnmanagedType.LPWStr)] string Value);

		/// <summary>
		/// Follows the same pattern as GetLoad: the switch value comes back through a caller-owned
		/// char buffer, which GetDspSwi provides.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "GetDspSwi",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern unsafe int DLLGetDspSwi(
			 [MarshalAs(UnmanagedType.LPWStr)] string SwitchName,
			 char* Value);

		[DllImport(DllName,
			  EntryPoint = "DspCvr",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLDspCvr(
			 [MarshalAs(UnmanagedType.LPWStr)] string CommandVectorName);

		[DllImport(DllName,
			  EntryPoint = "DspCvrData",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLDspCvrData(
			 [MarshalAs(UnmanagedType.LPWStr)] string CommandVectorName,
			 int data);

		/// <summary>
		/// Length is passed by ref, so the DLL receives the caller's value and can write a new one
		/// back. Buffer goes out as a pointer to the array's elements, and the short overload below
		/// differs only in element type and entry point.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "ReadDspResult",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLReadDspResult(
			 [MarshalAs(UnmanagedType.LPArray)] byte[] Buffer,
			 ref int Length);

		[DllImport(DllName,
			 EntryPoint = "ReadDspResultShort",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLReadDspResultShort(
			 [MarshalAs(UnmanagedType.LPArray)] short[] Buffer,
			 ref int Length);

		/// <summary>
		/// Takes an unmanaged pointer, so the caller owns that memory and must keep it valid and at
		/// least Length in size for the whole call.
		/// </summary>
		[DllImport(DllName,
			 EntryPoint = "WriteDspSound",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLWriteDspSound(
			 IntPtr Buffer,
			 ref int Length);

		/// <summary>
		/// The send text goes out as a UTF-16 string, and the reply is written into a caller-owned
		/// char buffer, as with GetLoad.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "TransparentData",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern unsafe int DLLTransparentData(
			 [MarshalAs(UnmanagedType.LPWStr)] string SendBuf,
			 char* RecvBuf);

		/// <summary>
		/// The DLL receives only the array pointer and Length, never the array's real size. Length
		/// is therefore the only bound it sees, and this holds for the read below as well.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "I2CWrite",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLI2CWrite(
			 [MarshalAs(UnmanagedType.LPArray)] byte[] Buffer,
			 int Length);

		[DllImport(DllName,
			  EntryPoint = "I2CRead",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLI2CRead(
			 int ReadAddress,
			 [MarshalAs(UnmanagedType.LPArray)] byte[] Buffer,
			 int Length);

		[DllImport(DllName,
			  EntryPoint = "SetSettlingTime",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetSettlingTime(
			 int Value);

		[DllImport(DllName,
			  EntryPoint = "GetSettlingTime",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetSettlingTime(
			 out int Value);

		[DllImport(DllName,
			  EntryPoint = "SettlingReady",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSettlingReady(
			 out int Value);

		/// <summary>
		/// TOnOff values are passed by number, like the other enums. The many Get/Set pairs from
		/// here on each map one managed property or method onto two exports.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "SetChPower",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetChPower(
			 TChannels Ch,
			 TOnOff Value);

		[DllImport(DllName,
			 EntryPoint = "GetChPower",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetChPower(
			 TChannels Ch,
			 out TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "SetADCPower",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetADCPower(
			 TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "GetADCPower",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetADCPower(
			 out TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "SetDACPower",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetDACPower(
			 TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "GetDACPower",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetDACPower(
			 out TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "SetuLanPower",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetuLanPower(
			 TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "GetuLanPower",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetuLanPower(
			 out TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "SetTachoEnable",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetTachoEnable(
			 TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "GetTachoEnable",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetTachoEnable(
			 out TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "SetInput",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetInput(
			 TChannels Ch,
			 TInputSignal Value);

		[DllImport(DllName,
			 EntryPoint = "GetInput",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetInput(
			 TChannels Ch,
			 out TInputSignal Value);

		[DllImport(DllName,
			  EntryPoint = "SetCIC",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetCIC(
			 TChannels Ch,
			 TOnOff Value);

		[DllImport(DllName,
			 EntryPoint = "GetCIC",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetCIC(
			 TChannels Ch,
			 out TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "SetHpf",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetHpf(
			 TChannels Ch,
			 THpfFrequency Value);

		[DllImport(DllName,
			 EntryPoint = "GetHpf",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetHpf(
			 TChannels Ch,
			 out THpfFrequency Value);

		[DllImport(DllName,
			  EntryPoint = "SetChCross",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetChCross(
			 TChannels Ch,
			 TOnOff Value);

		[DllImport(DllName,
			 EntryPoint = "GetChCross",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetChCross(
			 TChannels Ch,
			 out TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "SetGain",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetGain(
			 TChannels Ch,
			 TGain Value);

		[DllImport(DllName,
			 EntryPoint = "GetGain",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetGain(
			 TChannels Ch,
			 out TGain Value);

		[DllImport(DllName,
			  EntryPoint = "SetPolVolt",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetPolVolt(
			 TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "GetPolVolt",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetPolVolt(
			 out TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "SetuLanSelect",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetuLanSelect(
			 TuLanSelector Value);

		[DllImport(DllName,
			  EntryPoint = "GetuLanSelect",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetuLanSelect(
			 out TuLanSelector Value);

		/// <summary>
		/// The managed name differs from the export: EntryPoint binds this to GetCCLDError, and
		/// GetCCLError is its only caller.
		/// </summary>
		[DllImport(DllName,
			 EntryPoint = "GetCCLDError",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetCCLError(
			 out int Value);

		[DllImport(DllName,
			  EntryPoint = "SetAuxOut",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetAuxOut(
			 TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "GetAuxOut",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetAuxOut(
			 out TOnOff Value);

		/// <summary>
		/// This float overload and the int overload two declarations down share a managed name but
		/// bind to different exports. C# picks by argument type: passing 2.5f reaches
		/// SetTachoTrigLevel, while passing 3 reaches SetTachoTrigLevelInt. The hysteresis pairs
		/// further down use the same arrangement.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "SetTachoTrigLevel",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetTachoTrigLevel(
			 float Value);

		[DllImport(DllName,
			 EntryPoint = "GetTachoTrigLevel",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetTachoTrigLevel(
			 out float Value);

		[DllImport(DllName,
			  EntryPoint = "SetTachoTrigLevelInt",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetTachoTrigLevel(
			 int Value);

		[DllImport(DllName,
			 EntryPoint = "GetTachoTrigLevelInt",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetTachoTrigLevel(
			 out int Value);

		[DllImport(DllName,
			  EntryPoint = "SetTachoHysteresis",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetTachoHysteresis(
			 float Value);

		[DllImport(DllName,
			 EntryPoint = "GetTachoHysteresis",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetTachoHysteresis(
			 out float Value);

		[DllImport(DllName,
			  EntryPoint = "SetTachoHysteresisInt",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetTachoHysteresis(
			 int Value);

		[DllImport(DllName,
			 EntryPoint = "GetTachoHysteresisInt",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetTachoHysteresis(
			 out int Value);

		/// <summary>
		/// Returns the tacho result as an int, which TachoResult turns into a bool.
		/// </summary>
		[DllImport(DllName,
			 EntryPoint = "GetTachoResult",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetTachoResult(
			 out int Value);

		/// <summary>
		/// Both results arrive as ints; WaitForNewData passes Length through and converts Failed to
		/// a bool.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "WaitForNewData",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLWaitForNewData(
			 out int Length,
			 out int Failed);

		[DllImport(DllName,
			 EntryPoint = "StopWaitForNewData",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLStopWaitForNewData();

		[DllImport(DllName,
			 EntryPoint = "GetDSPStringLength",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		private static extern int DLLGetDSPStringLength(out int Length);

		/// <summary>
		/// The sound mode, sample rate and bits-per-sample imports all move their settings as enum
		/// numbers in both directions.
		/// </summary>
		[DllImport(DllName,
		  EntryPoint = "SetSoundMode",
		  CallingConvention = CallingConvention.Winapi,
		  CharSet = CharSet.Unicode,
		  ExactSpelling = false)]
		static extern int DLLSetSoundMode(
			 TSound soundMode);

		[DllImport(DllName,
			  EntryPoint = "GetSoundMode",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetSoundMode(
			 out TSound soundMode);

		[DllImport(DllName,
			 EntryPoint = "SetSoundSampleRate",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLSetSoundSampleRate(
			 TSoundSampleFrequency soundSampleFrequency);

		[DllImport(DllName,
		  EntryPoint = "GetSoundSampleRate",
		  CallingConvention = CallingConvention.Winapi,
		  CharSet = CharSet.Unicode,
		  ExactSpelling = false)]
		static extern int DLLGetSoundSampleRate(
			 out TSoundSampleFrequency sounSampleFrequency);

		/// <summary>
		/// pString is the buffer the DLL fills with the text of the last failure, and Length is
		/// passed alongside it as the size. Error is the only caller.
		/// </summary>
		[DllImport(DllName,
		  EntryPoint = "GetSetupErrorString",
		  CallingConvention = CallingConvention.Winapi,
		  CharSet = CharSet.Unicode,
		  ExactSpelling = false)]
		static extern unsafe int DLLSetupGetErrorString(
			 char* pString,
			 int Length);

		/// <summary>
		/// The wind screen value crosses as a plain int and is only cast to TWindScreen in
		/// GetWindScreen.
		/// </summary>
		[DllImport(DllName,
			 EntryPoint = "GetWindScreen",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetWindScreen(
			 TChannels ch,
			 out int windScreen);

		[DllImport(DllName,
			  EntryPoint = "Suspend",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSuspend();

		[DllImport(DllName,
			  EntryPoint = "Resume",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLResume();

		[DllImport(DllName,
			  EntryPoint = "GetMatronEnable",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetMatronEnable(out TOnOff value);

		[DllImport(DllName,
			  EntryPoint = "SetMatronEnable",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetMatronEnable(TOnOff value);

		[DllImport(DllName,
			  EntryPoint = "SetMatronLed",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetMatronLed(TOnOff value);

		[DllImport(DllName,
			  EntryPoint = "GetMatronSwitch",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetMatronSwitch(out TOnOff value);

		[DllImport(DllName,
			  EntryPoint = "WaitForMatronSwitch",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLWaitForMatronSwitch();

		[DllImport(DllName,
			  EntryPoint = "StopWaitForMatronSwitch",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLStopWaitForMatronSwitch();

		/// <summary>
		/// TReadDataMode crosses by number in both directions, and the ReadDataMode property wraps
		/// this pair.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "GetReadDataMode",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetReadDataMode(out TReadDataMode Value);

		[DllImport(DllName,
			  EntryPoint = "SetReadDataMode",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetReadDataMode(TReadDataMode Value);

		[DllImport(DllName,
			  EntryPoint = "GetMatronSupported",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetMatronSupported(out int Value);

		[DllImport(DllName,
			  EntryPoint = "OpenSoundFile",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLOpenSoundFile(
			 [MarshalAs(UnmanagedType.LPWStr)] string PathAndFileName);

		/// <summary>
		/// Both indices are passed by ref, so the DLL can read them and also write new values back
		/// to the caller.
		/// </summary>
		[DllImport(DllName,
			  EntryPoint = "WriteToSoundFile",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLWriteToSoundFile(ref long StartIndex, ref long StopIndex);

		[DllImport(DllName,
			  EntryPoint = "FlushSoundFile",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLFlushSoundFile();

		[DllImport(DllName,
			 EntryPoint = "GetSoundBufferLimits",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLGetSoundBufferLimits(out long StartTime, out long StopTime);

		/// <summary>
		/// ChunkName has no MarshalAs, so the CharSet.Unicode default applies and it goes out as a
		/// UTF-16 string. The chunk goes as an array pointer, with ChunkLength as its only size.
		/// </summary>
		[DllImport(DllName,
			 EntryPoint = "CloseSoundFile",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLCloseSoundFile(string ChunkName, [MarshalAs(UnmanagedType.LPArray)] byte[] Chunk, int ChunkLength);

		[DllImport(DllName,
			 EntryPoint = "AppendChunk",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLAppendChunk(string ChunkName, [MarshalAs(UnmanagedType.LPArray)] byte[] Chunk, int ChunkLength);

		[DllImport(DllName,
			 EntryPoint = "FlushSoundBuffer",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLFlushSoundBuffer();

		[DllImport(DllName,
			  EntryPoint = "SetTachoPullUp",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLSetTachoPullUp(TOnOff Value);

		[DllImport(DllName,
			  EntryPoint = "GetTachoPullUp",
			  CallingConvention = CallingConvention.Winapi,
			  CharSet = CharSet.Unicode,
			  ExactSpelling = false)]
		static extern int DLLGetTachoPullUp(out TOnOff Value);

		[DllImport(DllName,
			 EntryPoint = "SetTachoLED",
			 CallingConvention = CallingConvention.Winapi,
			 CharSet = CharSet.Unicode,
			 ExactSpelling = false)]
		static extern int DLLSetTachoLED(TOnOff Value);

		[DllImport(DllName,
			EntryPoint = "GetTachoLED",
			CallingConvention = CallingConvention.Winapi,
			CharSet = CharSet.Unicode,
			ExactSpelling = false)]
		static extern int DLLGetTachoLED(out TOnOff Value);

		/// <summary>
		/// The managed name drops the Get prefix; EntryPoint binds it to GetPhaseCorrection, and it
		/// backs the read-only PhaseCorrection property.
		/// </summary>
		[DllImport(DllName,
			EntryPoint = "GetPhaseCorrection",
			CallingConvention = CallingConvention.Winapi,
			CharSet = CharSet.Unicode,
			ExactSpelling = false)]
		static extern int DLLPhaseCorrection(out float Value);

		/// <summary>
		/// Likewise bound through EntryPoint, here to GetTachoCCLDSupported. The int it returns
		/// becomes the bool TachoCCLDSupported.
		/// </summary>
		[DllImport(DllName,
			EntryPoint = "GetTachoCCLDSupported",
			CallingConvention = CallingConvention.Winapi,
			CharSet = CharSet.Unicode,
			ExactSpelling = false)]
		static extern int DLLTachoCCLDSupported(out int value);

		[DllImport(DllName,
			EntryPoint = "SetSoundBitsPerSample",
			CallingConvention = CallingConvention.Winapi,
			CharSet = CharSet.Unicode,
			ExactSpelling = false)]
		static extern int DLLSetSoundBitsPerSample(TSoundBitsPerSample value);

		[DllImport(DllName,
			EntryPoint = "GetSoundBitsPerSample",
			CallingConvention = CallingConvention.Winapi,
			CharSet = CharSet.Unicode,
			ExactSpelling = false)]
		static extern int DLLGetSoundBitsPerSample(out TSoundBitsPerSample Value);
		#endregion  setup functions
		#endregion  Frontend2270Driver.DLL

		#endregion

		#region Private members
		#region Enum HRESULT
		private enum HRESULT : int
		{
			S_OK = 0
		}
		#endregion  Enum HRESULT

		#region Member variables
		// Template for string buffers passed to the dll
		static string tempString;
		#endregion  Member variables

		#region Member functions
		#region setups
		/// <summary>
		/// Like most wrappers here, it hands the DLL status to Error, so a nonzero result surfaces
		/// as a SetupException instead of a return value.
		/// </summary>
		public void InitSetup(string DSPName)
		{
			Error(DLLInitSetup(DSPName));
		}

		public void KillSetup()
		{
			Error(DLLKillSetup());
		}
		/// <summary>
		/// The getter reads the current load name from the DLL through a char buffer, and the
		/// setter sends a new name as a UTF-16 string. Each access is a separate DLL call, and
		/// nothing is cached.
		/// </summary>
		public unsafe string Load
		{
			get
			{
				// ToCharArray gives a fresh 1024-character copy of tempString on every call, so
				// the DLL writes into that copy and tempString itself never changes. The fixed
				// statement pins the copy while the DLL holds its address.
				fixed (char* buffer = tempString.ToCharArray())
				{
					Error(DLLGetLoad(buffer));
					// new string(char*) copies up to the first null character. For example, if the
					// DLL writes "ABC" followed by a null, the result is "ABC", and the remaining
					// 'c' fillers are ignored. The DLL must therefore null-terminate within the
					// 1024 characters.
					return new string(buffer);
				}
			}
			set
			{
				Error(DLLSetLoad(value));
			}
		}
		/// <summary>
		/// Call when settings in front-end should only apply to current measurement, to later be restored
		/// </summary>
		/// <see >RecallSettings()</see>
		public void StoreSettings()
		{
			Error(DLLStoreSettings());
		}

		/// <summary>
		/// Call when stored settings should be restored (reverse of <see >StoreSettings()</see>
		/// </summary>
		public void RecallSettings()
		{
			Error(DLLRecallSettings());
		}

		public void ClearDSPVariable()
		{
			Error(DLLClearDSPVariable());
		}

		public void DoInternalCalibration()
		{
			Error(DLLDoInternalCalibration());
		}

		public void SetCalibrationRelTodBV(TChannels Ch, int Value)
		{
			Error(DLLSetCalibrationRelTodBV(Ch, Value));
		}

		public void GetCalibrationRelTodBV(TChannels Ch, out int Value)
		{
			Error(DLLGetCalibrationRelTodBV(Ch, out Value));
		}

		public void GetFullScale(TChannels Ch, out int Value)
		{
			Error(DLLGetFullScale(Ch, out Value));
		}

		public void GetFSReadOut(TChannels Ch, out int Value)
		{
			Error(DLLGetFSReadOut(Ch, out Value));
		}

		public void GetdBCorrection(TChannels Ch, out int Value)
		{
			Error(DLLGetdBCorrection(Ch, out Value));
		}

		public void Stack(TChannels Ch)
		{
			Error(DLLStack(Ch));
		}

		public void UnStack()
		{
			Error(DLLUnStack());
		}

		/// <summary>
		/// Whatever status the DLL returns for the given name is checked by Error, so a name the
		/// DLL rejects reaches the caller only as a SetupException.
		/// </summary>
		public void GetDspCon(string ConstName, out int Value)
		{
			Error(DLLGetDspCon(ConstName, out Value));
		}

		public void SetDspPar(string ParameterName, int Value)
		{
			Error(DLLSetDspPar(ParameterName, Value));
		}

		public void GetDspPar(string ParameterName, out int Value)
		{
			Error(DLLGetDspPar(ParameterName, out Value));
		}

		public void SetDspParReal(string ParameterName, float Value)
		{
			Error(DLLSetDspParReal(ParameterName, Value));
		}

		public void GetDspParReal(string ParameterName, out float Value)
		{
			Error(DLLGetDspParReal(ParameterName, out Value));
		}

		/// <summary>
		/// Index is passed straight through with no range check in this class; only the DLL bounds
		/// it, here and in GetDspParArray.
		/// </summary>
		public void SetDspParArray(string ParameterName, int Index, int Value)
		{
			Error(DLLSetDspParArray(ParameterName, Index, Value));
		}

		public void GetDspParArray(string ParameterName, int Index, out int Value)
		{
			Error(DLLGetDspParArray(ParameterName, Index, out Value));
		}

		public void SetDspSwi(string SwitchName, string Value)
		{
			Error(DLLSetDspSwi(SwitchName, Value));
		}

		/// <summary>
		/// Uses the same pinned-copy buffer as the Load getter: a fresh 1024-character array,
		/// filled by the DLL and read up to its first null.
		/// </summary>
		public unsafe void GetDspSwi(string SwitchName, out string Value)
		{
			fixed (char* buffer = tempString.ToCharArray())
			{
				Error(DLLGetDspSwi(SwitchName, buffer));
				Value = new string(buffer);
			}
		}

		/// <summary>
		/// This overload calls the DspCvr export; the overload with an int calls DspCvrData. Which
		/// export is reached depends only on whether data is supplied.
		/// </summary>
		public void DspCvr(string CommandVectorName)
		{
			Error(DLLDspCvr(CommandVectorName));
		}

		public void DspCvr(string CommandVectorName, int data)
		{
			Error(DLLDspCvrData(CommandVectorName, data));
		}

		/// <summary>
		/// The byte and short overloads reach different exports (ReadDspResult and
		/// ReadDspResultShort). The element type of the array the caller passes decides which one
		/// runs.
		/// </summary>
		public void ReadDspResult(byte[] Buffer, ref int Length)
		{
			Error(DLLReadDspResult(Buffer, ref Length));
		}

		public void ReadDspResult(short[] Buffer, ref int Length)
		{
			Error(DLLReadDspResultShort(Buffer, ref Length));
		}

		public void WriteDspSound(IntPtr Buffer, ref int Length)
		{
			Error(DLLWriteDspSound(Buffer, ref Length));
		}

		/// <summary>
		/// The reply text comes back through a fresh pinned copy of tempString, as in Load. RecvBuf
		/// is assigned only if Error did not throw.
		/// </summary>
		public unsafe void TransparentData(string SendBuf, out string RecvBuf)
		{
			fixed (char* buffer = tempString.ToCharArray())
			{
				Error(DLLTransparentData(SendBuf, buffer));
				RecvBuf = new string(buffer);
			}
		}

		public void I2CWrite(byte[] Buffer, int Length)
		{
			Error(DLLI2CWrite(Buffer, Length));
		}

		public void I2CRead(int ReadAddress, byte[] Buffer, int Length)
		{
			Error(DLLI2CRead(ReadAddress, Buffer, Length));
		}

		/// <summary>
		/// Passes the value to SetSettlingTime unchanged. GetSetttlingTime below reads it back
		/// through the matching export.
		/// </summary>
		public void SetSetttlingTime(int Value)
		{
			Error(DLLSetSettlingTime(Value));
		}

		public void GetSetttlingTime(out int Value)
		{
			Error(DLLGetSettlingTime(out Value));
		}

		// Actually bool
		public void SettlingReady(out bool Value)
		{
			int value = 0;

			Error(DLLSettlingReady(out value));
			// The DLL reports readiness as an int: 0 gives false, and any other value, such as 1
			// or -1, gives true.
			if (value == 0)
			{
				Value = false;
			}
			else
			{
				Value = true;
			}
		}

		public void SetChPower(TChannels Ch, TOnOff Value)
		{
			Error(DLLSetChPower(Ch, Value));
		}

		public void GetChPower(TChannels Ch, out TOnOff Value)
		{
			Error(DLLGetChPower(Ch, out Value));
		}

		/// <summary>
		/// Each get and set is a separate DLL round trip, with nothing cached. Reading right after
		/// setting returns whatever the DLL reports at that moment, not the value just assigned.
		/// </summary>
		public TOnOff ADCPower
		{
			get
			{
				TOnOff value;
				Error(DLLGetADCPower(out value));
				return value;
			}
			set
			{
				Error(DLLSetADCPower(value));
			}
		}
		public TOnOff DACPower
		{
			get
			{
				TOnOff value;
				Error(DLLGetDACPower(out value));
				return value;
			}
			set
			{
				Error(DLLSetDACPower(value));
			}
		}

		public TOnOff uLanPower
		{
			get
			{
				TOnOff value;
				Error(DLLGetuLanPower(out value));
				return value;
			}
			set
			{
				Error(DLLSetuLanPower(value));
			}
		}

		/// <summary>
		/// Wraps the tacho enable pair with the same uncached get/set pattern as ADCPower.
		/// </summary>
		public TOnOff TachoEnable
		{
			get
			{
				TOnOff value;
				Error(DLLGetTachoEnable(out value));
				return value;
			}
			set
			{
				Error(DLLSetTachoEnable(value));
			}
		}

		/// <summary>
		/// SetInput and GetInput work per channel, so each channel keeps its own input setting on
		/// the DLL side.
		/// </summary>
		public void SetInput(TChannels Ch, TInputSignal Value)
		{
			Error(DLLSetInput(Ch, Value));
		}

		public void GetInput(TChannels Ch, out TInputSignal Value)
		{
			Error(DLLGetInput(Ch, out Value));
		}

		public void SetCIC(TChannels Ch, TOnOff Value)
		{
			Error(DLLSetCIC(Ch, Value));
		}

		public void GetCIC(TChannels Ch, out TOnOff Value)
		{
			Error(DLLGetCIC(Ch, out Value));
		}

		public void SetHpf(TChannels Ch, THpfFrequency Value)
		{
			Error(DLLSetHpf(Ch, Value));
		}

		public void GetHpf(TChannels Ch, out THpfFrequency Value)
		{
			Error(DLLGetHpf(Ch, out Value));
		}

		public void SetChCross(TChannels Ch, TOnOff Value)
		{
			Error(DLLSetChCross(Ch, Value));
		}

		public void GetChCross(TChannels Ch, out TOnOff Value)
		{
			Error(DLLGetChCross(Ch, out Value));
		}

		public void SetGain(TChannels Ch, TGain Value)
		{
			Error(DLLSetGain(Ch, Value));
		}

		public void GetGain(TChannels Ch, out TGain Value)
		{
			Error(DLLGetGain(Ch, out Value));
		}

		public TOnOff PolVolt
		{
			get
			{
				TOnOff value;

				Error(DLLGetPolVolt(out value));
				return value;
			}
			set
			{
				Error(DLLSetPolVolt(value));
			}
		}

		/// <summary>
		/// Moves a TuLanSelector by number in both directions, with Error checking each call.
		/// </summary>
		public TuLanSelector uLanSelect
		{
			get
			{
				TuLanSelector value;

				Error(DLLGetuLanSelect(out value));
				return value;
			}
			set
			{
				Error(DLLSetuLanSelect(value));
			}
		}

		public void GetCCLError(out bool Value)
		{
			int value = 0;

			Error(DLLGetCCLError(out value));
			// Same conversion as SettlingReady: 0 becomes false and any nonzero value becomes
			// true.
			if (value == 0)
			{
				Value = false;
			}
			else
			{
				Value = true;
			}
		}


		public TOnOff AuxOut
		{
			get
			{
				TOnOff value;
				Error(DLLGetAuxOut(out value));
				return value;
			}
			set
			{
				Error(DLLSetAuxOut(value));
			}
		}

		/// <summary>
		/// Reads and writes through the float exports. TachoTrigLevelInt below uses the Int
		/// exports, which gives two views of the trigger level chosen by the property's type.
		/// </summary>
		public float TachoTrigLevel
		{
			get
			{
				float value;
				Error(DLLGetTachoTrigLevel(out value));
				return value;
			}
			set
			{
				Error(DLLSetTachoTrigLevel(value));
			}
		}

		/// <summary>
		/// The int-typed local and the int argument select the GetTachoTrigLevelInt and
		/// SetTachoTrigLevelInt overloads.
		/// </summary>
		public int TachoTrigLevelInt
		{
			get
			{
				int value;
				Error(DLLGetTachoTrigLevel(out value));
				return value;
			}
			set
			{
				Error(DLLSetTachoTrigLevel(value));
			}
		}

		public float TachoHysteresis
		{
			get
			{
				float value;
				Error(DLLGetTachoHysteresis(out value));
				return value;
			}
			set
			{
				Error(DLLSetTachoHysteresis(value));
			}
		}

		/// <summary>
		/// As with TachoTrigLevelInt, the int type selects the GetTachoHysteresisInt and
		/// SetTachoHysteresisInt exports.
		/// </summary>
		public int TachoHysteresisInt
		{
			get
			{
				int value;
				Error(DLLGetTachoHysteresis(out value));
				return value;
			}
			set
			{
				Error(DLLSetTachoHysteresis(value));
			}
		}

		/// <summary>
		/// Read-only. It returns false only when the DLL reports 0, and true for any other value.
		/// </summary>
		public Boolean TachoResult
		{
			get
			{
				int value = 0;
				Error(DLLGetTachoResult(out value));
				if (value == 0)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Length is passed through from the DLL as is. The int failure flag becomes Failed, with 0
		/// as false and anything else as true. If Error throws, neither out value reaches the
		/// caller.
		/// </summary>
		public void WaitForNewData(out int Length, out Boolean Failed)
		{
			int failed = 0;
			Error(DLLWaitForNewData(out Length, out failed));
			if (failed == 0)
			{
				Failed = false;
			}
			else
			{
				Failed = true;
			}
		}

		public void StopWaitForNewData()
		{
			Error(DLLStopWaitForNewData());
		}

		private static void GetDSPStringLength(out int Length)
		{
			Error(DLLGetDSPStringLength(out Length));
		}

		/// <summary>
		/// Maps the sound mode onto SetSoundMode and GetSoundMode; each access is a separate DLL
		/// call.
		/// </summary>
		public TSound Sound
		{
			get
			{
				TSound value;
				Error(DLLGetSoundMode(out value));
				return value;
			}
			set
			{
				Error(DLLSetSoundMode(value));
			}
		}

		public TSoundSampleFrequency SoundSampleFrequency
		{
			get
			{
				TSoundSampleFrequency value;
				Error(DLLGetSoundSampleRate(out value));
				return value;
			}
			set
			{
				Error(DLLSetSoundSampleRate(value));
			}
		}
		/// <summary>
		/// Turns any nonzero status into a SetupException. It returns its argument only when that
		/// argument is 0, so the result is always 0 and callers ignore it.
		/// </summary>
		private static unsafe int Error(int Value)
		{
			if (Value != 0)
			{
				// Get the error string
				string ErrorString = new string('c', 100);
				// A fresh 100-character array is pinned for the DLL to write the error text into.
				// The status of the error-string call itself is not checked, so the exception is
				// thrown whatever that call reports.
				fixed (char* buffer = ErrorString.ToCharArray())
				{
					DLLSetupGetErrorString(buffer, 200);
					// The text is copied into a new string before the fixed block ends, so the
					// exception message does not depend on the pinned array.
					throw new SetupException(new String(buffer));
				}
			}

			return Value;
		}

		/// <summary>
		/// The int is cast without checking, so a value with no named TWindScreen member still
		/// comes back as that number; for example, 7 becomes (TWindScreen)7.
		/// </summary>
		public TWindScreen GetWindScreen(TChannels ch)
		{
			int value = 0;
			Error(DLLGetWindScreen(ch, out value));

			return (TWindScreen)value;
		}
		#endregion
		#endregion
		#endregion

		#region Construction
		/// <summary>
		/// Sets the static tempString to 1024 'c' characters. Its length is the buffer size for
		/// Load, GetDspSwi and TransparentData. Because the filler contains no null, any terminator
		/// in a buffer was written by the DLL.
		/// </summary>
		public FrontendWrapper()
		{
			tempString = new string('c', 1024);
		}
		#endregion

		#region IFrontendWrapper Members

		/// <summary>
		/// Always returns false.
		/// </summary>
		public bool Simulator()
		{
			return false;
		}

		/// <summary>
		/// Suspend and Resume each forward to their own export, with Error checking the status.
		/// </summary>
		public void Suspend()
		{
			Error(DLLSuspend());
		}

		public void Resume()
		{
			Error(DLLResume());
		}

		public TOnOff MatronEnable
		{
			get
			{
				TOnOff value;
				Error(DLLGetMatronEnable(out value));
				return value;
			}
			set
			{
				Error(DLLSetMatronEnable(value));
			}
		}

		/// <summary>
		/// Write-only: there is no getter, and each assignment is sent straight to SetMatronLed.
		/// </summary>
		public TOnOff MatronLed
		{
			set
			{
				Error(DLLSetMatronLed(value));
			}
		}

		/// <summary>
		/// The getter reads the switch state from GetMatronSwitch on every access.
		/// </summary>
		public TOnOff MatronSwitch
		{
			get
			{
				TOnOff value;
				Error(DLLGetMatronSwitch(out value));
				return value;
			}
			set
			{

			}
		}

		/// <summary>
		/// Goes through Error like the other calls, so a failure reported by the wait raises a
		/// SetupException.
		/// </summary>
		public void WaitForMatronSwitch()
		{
			Error(DLLWaitForMatronSwitch());
		}

		public void StopWaitForMatronSwitch()
		{
			Error(DLLStopWaitForMatronSwitch());
		}

		public TReadDataMode ReadDataMode
		{
			get
			{
				TReadDataMode value;
				Error(DLLGetReadDataMode(out value));
				return value;
			}
			set
			{
				Error(DLLSetReadDataMode(value));
			}
		}

		/// <summary>
		/// Converts the DLL's int: 0 means not supported, and any other value means supported.
		/// </summary>
		public bool MatronSupported
		{
			get
			{
				int value;
				Error(DLLGetMatronSupported(out value));
				if (value == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Unlike most members, it returns the DLL status directly without Error. A nonzero result
		/// does not throw, so callers must check the returned int; the same holds for the five
		/// sound-file methods after it.
		/// </summary>
		public int OpenSoundFile(string PathAndFileName)
		{
			return DLLOpenSoundFile(PathAndFileName);
		}

		/// <summary>
		/// Both indices are passed by ref to the DLL, so the caller's variables may hold values the
		/// DLL wrote back when the call returns.
		/// </summary>
		public int WriteToSoundFile(ref long StartIndex, ref long StopIndex)
		{
			return DLLWriteToSoundFile(ref StartIndex, ref StopIndex);
		}

		public int FlushSoundFile()
		{
			return DLLFlushSoundFile();
		}

		/// <summary>
		/// Forwards the chunk name, bytes and length as given; ChunkLength is the only size the DLL
		/// sees for Chunk. The status is returned unchecked.
		/// </summary>
		public int CloseSoundFile(string ChunkName, byte[] Chunk, int ChunkLength)
		{
			return DLLCloseSoundFile(ChunkName, Chunk, ChunkLength);
		}

		public int AppendChunk(string ChunkName, byte[] Chunk, int ChunkLength)
		{
			return DLLAppendChunk(ChunkName, Chunk, ChunkLength);
		}

		/// <summary>
		/// StartTime and StopTime are filled by the DLL. They are only meaningful when the returned
		/// status indicates success, which the caller has to check.
		/// </summary>
		public int GetSoundBufferLimits(out long StartTime, out long StopTime)
		{
			return DLLGetSoundBufferLimits(out StartTime, out StopTime);
		}

		/// <summary>
		/// Unlike the sound-file calls above it, this one goes through Error, so a failure throws.
		/// </summary>
		public void FlushSoundBuffer()
		{
			Error(DLLFlushSoundBuffer());
		}

		/// <summary>
		/// TachoPullUp and TachoLED below follow the same uncached get/set pattern, one DLL call
		/// per access.
		/// </summary>
		public TOnOff TachoPullUp
		{
			get
			{
				TOnOff value;
				Error(DLLGetTachoPullUp(out value));
				return value;
			}
			set
			{
				Error(DLLSetTachoPullUp(value));
			}
		}

		public TOnOff TachoLED
		{
			get
			{
				TOnOff value;
				Error(DLLGetTachoLED(out value));
				return value;
			}
			set
			{
				Error(DLLSetTachoLED(value));
			}
		}

		/// <summary>
		/// Read-only. Each read fetches a new float from GetPhaseCorrection.
		/// </summary>
		public float PhaseCorrection
		{
			get
			{
				float value;

				Error(DLLPhaseCorrection(out value));
				return value;
			}
		}

		/// <summary>
		/// Returns false only when the DLL reports 0.
		/// </summary>
		public bool TachoCCLDSupported
		{
			get
			{
				int value;

				Error(DLLTachoCCLDSupported(out value));
				if (value == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Moves TSoundBitsPerSample by number through its own get and set exports, with Error
		/// checking both.
		/// </summary>
		public TSoundBitsPerSample SoundBitsPerSample
		{
			get
			{
				TSoundBitsPerSample value;

				Error(DLLGetSoundBitsPerSample(out value));
				return value;
			}
			set
			{
				Error(DLLSetSoundBitsPerSample(value));
			}
		}
		#endregion
	}
	#endregion FrontendWrapper class
} // namespace
