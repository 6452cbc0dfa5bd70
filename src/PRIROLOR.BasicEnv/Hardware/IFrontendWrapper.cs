/*
 * Defines the operations a frontend object offers; FrontendWrapperFactory returns either the real
 * wrapper or a simulator behind it. Setup runs through InitSetup and the Load property, and DSP
 * settings are read and written by name through the Get/SetDsp* members, while per-channel
 * settings take a TChannels index. Measurement data is pulled by calling WaitForNewData for a
 * frame length and then ReadDspResult to copy the frame out. In FrontendFFTSimulator,
 * StopWaitForNewData and StopWaitForMatronSwitch end those waits.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
	using System;

	using PRIROLOR.BasicEnv;

	public interface IFrontendWrapper
	{
		void InitSetup( string DSPName );
		void KillSetup();
		string Load { set; get; }
		void StoreSettings();
		void RecallSettings();
		void ClearDSPVariable();
		void DoInternalCalibration();
		void SetCalibrationRelTodBV( TChannels Ch, int Value );
		void GetCalibrationRelTodBV( TChannels Ch, out int Value );
		void GetFullScale( TChannels Ch, out int Value );
		void GetFSReadOut( TChannels Ch, out int Value );
		void GetdBCorrection( TChannels Ch, out int Value );
		void Stack( TChannels Ch );
		void UnStack();
		void GetDspCon( string ConstName, out int Value );
		/// <summary>
		/// Parameters are addressed by string name; FrontendFFTSimulator ignores names it does not
		/// know.
		/// </summary>
		void SetDspPar( string ParameterName, int Value );
		void GetDspPar( string ParameterName, out int Value );
		void SetDspParReal( string ParameterName, float Value );
		void GetDspParReal( string ParameterName, out float Value );
		void SetDspParArray( string ParameterName, int Index, int Value );
		void GetDspParArray( string ParameterName, int Index, out int Value );
		void SetDspSwi( string SwitchName, string Value );
		void GetDspSwi( string SwitchName, out string Value );
		void DspCvr(string CommandVectorName);
		void DspCvr(string CommandVectorName, int data );
		void ReadDspResult(byte[] Buffer, ref int Length );
		void ReadDspResult( short[] Buffer, ref int Length );
		void WriteDspSound(IntPtr Buffer, ref int Length);
		void TransparentData( string SendBuf, out string RecvBuf );
		void I2CWrite(byte[] Buffer, int Length);
		void I2CRead(int ReadAddress, byte[] Buffer, int Length);
		void SetSetttlingTime(int Value);
		void GetSetttlingTime(out int Value);
		void SettlingReady(out bool Value);
		void SetChPower(TChannels Ch, TOnOff Value);
		void GetChPower(TChannels Ch, out TOnOff Value);
		float PhaseCorrection {get;}
		TOnOff ADCPower{ get; set; }
		TOnOff DACPower{ get; set; }
		TOnOff uLanPower{ get; set; }
		TOnOff TachoEnable{ get; set; }
		TOnOff MatronEnable{get;set;}
		TOnOff MatronLed{set;}
		TOnOff MatronSwitch { get; set; }
		bool MatronSupported { get; }
		/// <summary>
		/// In FrontendFFTSimulator, this blocks until MatronSwitch is set or
		/// StopWaitForMatronSwitch is called.
		/// </summary>
		void WaitForMatronSwitch();
		void StopWaitForMatronSwitch();

		void SetInput(TChannels Ch, TInputSignal Value);
		void GetInput(TChannels Ch, out TInputSignal Value);
		void SetCIC(TChannels Ch, TOnOff Value);
		void GetCIC(TChannels Ch, out TOnOff Value);
		void SetHpf(TChannels Ch, THpfFrequency Value);
		void GetHpf(TChannels Ch, out THpfFrequency Value);
		void SetChCross(TChannels Ch, TOnOff Value);
		void GetChCross(TChannels Ch, out TOnOff Value);
		void SetGain(TChannels Ch, TGain Value);
		void GetGain(TChannels Ch, out TGain Value);
		TOnOff PolVolt { get; set; }
		TuLanSelector uLanSelect { get; set; }
		void GetCCLError( out bool Value );
		TOnOff AuxOut { get; set; }
		float TachoTrigLevel { get; set; }
		float TachoHysteresis { get; set; }
		int TachoTrigLevelInt { get; set; }
		int TachoHysteresisInt { get; set; }
		bool TachoResult { get; }
		/// <summary>
		/// In FrontendFFTSimulator, Length is the frame size in 16-bit words that ReadDspResult
		/// will deliver, 0 when no frame is ready, and -1 with Failed true after
		/// StopWaitForNewData.
		/// </summary>
		void WaitForNewData( out int Length, out bool Failed );
		void StopWaitForNewData();
		TSound Sound { set; get; }
		TSoundSampleFrequency SoundSampleFrequency { set; get; }
		TWindScreen GetWindScreen( TChannels Ch );
		bool Simulator();
		void Suspend();
		void Resume();

		// Matron support
		TReadDataMode ReadDataMode{ set; get; }
		int OpenSoundFile(string PathAndFileName);
		int WriteToSoundFile(ref long StartIndex, ref long StopIndex);
		int FlushSoundFile();
		int GetSoundBufferLimits(out long StartTime, out long StopTime);
		int CloseSoundFile(	string ChunkName, byte[] Chunk, int ChunkLength);
		int AppendChunk(string ChunkName, byte[] Chunk, int ChunkLength);
		void FlushSoundBuffer();
		TOnOff TachoPullUp { get; set; }
		TOnOff TachoLED { get; set; }
		bool TachoCCLDSupported { get; }
		TSoundBitsPerSample SoundBitsPerSample{ get; set; }
	}
}
