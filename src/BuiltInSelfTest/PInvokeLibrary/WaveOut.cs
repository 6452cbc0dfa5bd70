using System;
using System.Runtime.InteropServices;

namespace PInvokeLibrary
{
	/// <summary>
	/// Plays a looping sine tone on the wave output device through the coredll waveOut calls.
	/// PlaySine queues the tone paused; Resume starts it and Pause holds it. A volume word holds
	/// the left channel in its low 16 bits and the right channel in its high 16 bits.
	/// </summary>
	public class WaveOut : IDisposable
	{
		private const uint SamplesPerSec = 44100;
		/// <summary>
		/// The volume steps of the headphone slider: 0 is silent, 15 is full scale.
		/// </summary>
		private const int MaxVolume = 15;

		private IntPtr hwo = IntPtr.Zero;
		private IntPtr header = IntPtr.Zero;
		private Wave.WAVEHDR data = null;

		[StructLayout(LayoutKind.Sequential)]
		private struct WAVEFORMATEX
		{
			public ushort wFormatTag;
			public ushort nChannels;
			public uint nSamplesPerSec;
			public uint nAvgBytesPerSec;
			public ushort nBlockAlign;
			public ushort wBitsPerSample;
			public ushort cbSize;
		}

		/// <summary>
		/// The native layout of Wave.WAVEHDR, handed to the driver.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct WAVEHDR
		{
			public IntPtr lpData;
			public uint dwBufferLength;
			public uint dwBytesRecorded;
			public IntPtr dwUser;
			public uint dwFlags;
			public uint dwLoops;
			public IntPtr lpNext;
			public IntPtr reserved;
		}

		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutOpen(out IntPtr phwo, uint uDeviceID, ref WAVEFORMATEX pwfx, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutClose(IntPtr hwo);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutPrepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutUnprepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutWrite(IntPtr hwo, IntPtr pwh, uint cbwh);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutPause(IntPtr hwo);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutRestart(IntPtr hwo);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutReset(IntPtr hwo);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutGetVolume(IntPtr hwo, out uint pdwVolume);
		[DllImport("coredll.dll")]
		private static extern Wave.MMSYSERR waveOutSetVolume(IntPtr hwo, uint dwVolume);

		public WaveOut()
		{
		}

		/// <summary>
		/// A 1 kHz tone.
		/// </summary>
		public Wave.MMSYSERR PlaySine()
		{
			return PlaySine(1.0);
		}

		/// <summary>
		/// Opens the device paused and queues one period of a 16-bit mono sine of the given
		/// frequency in kHz, looped until Dispose. The period is a whole number of samples, so
		/// the tone is the nearest frequency that fits.
		/// </summary>
		public Wave.MMSYSERR PlaySine(double kHz)
		{
			Dispose();
			WAVEFORMATEX wf = new WAVEFORMATEX();
			wf.wFormatTag = Wave.WAVEHDR.WAVE_FORMAT_PCM;
			wf.nChannels = 1;
			wf.nSamplesPerSec = SamplesPerSec;
			wf.wBitsPerSample = 16;
			wf.nBlockAlign = 2;
			wf.nAvgBytesPerSec = SamplesPerSec * 2;
			Wave.MMSYSERR res = waveOutOpen(out hwo, Wave.WAVE_MAPPER, ref wf, IntPtr.Zero, IntPtr.Zero, 0);
			if (res != Wave.MMSYSERR.NOERROR)
			{
				hwo = IntPtr.Zero;
				return res;
			}
			waveOutPause(hwo);

			int n = (int)Math.Round(SamplesPerSec / (kHz * 1000.0));
			byte[] pcm = new byte[2 * n];
			for (int i = 0; i < n; i++)
			{
				short v = (short)Math.Round(32767 * Math.Sin(2 * Math.PI * i / n));
				pcm[2 * i] = (byte)v;
				pcm[2 * i + 1] = (byte)(v >> 8);
			}
			data = new Wave.WAVEHDR();
			res = data.Fill(pcm, (uint)pcm.Length);
			if (res != Wave.MMSYSERR.NOERROR)
				return res;

			WAVEHDR wh = new WAVEHDR();
			wh.lpData = data.lpData;
			wh.dwBufferLength = data.dwBufferLength;
			wh.dwFlags = Wave.WAVEHDR.WHDR_BEGINLOOP | Wave.WAVEHDR.WHDR_ENDLOOP;
			wh.dwLoops = uint.MaxValue;
			header = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WAVEHDR)));
			Marshal.StructureToPtr(wh, header, false);
			res = waveOutPrepareHeader(hwo, header, (uint)Marshal.SizeOf(typeof(WAVEHDR)));
			if (res != Wave.MMSYSERR.NOERROR)
				return res;
			return waveOutWrite(hwo, header, (uint)Marshal.SizeOf(typeof(WAVEHDR)));
		}

		public Wave.MMSYSERR Pause()
		{
			return waveOutPause(hwo);
		}

		public Wave.MMSYSERR Resume()
		{
			return waveOutRestart(hwo);
		}

		public Wave.MMSYSERR GetVolume(ref ushort left, ref ushort right)
		{
			uint volume;
			Wave.MMSYSERR res = waveOutGetVolume(hwo, out volume);
			if (res == Wave.MMSYSERR.NOERROR)
			{
				left = (ushort)(volume & 0xFFFF);
				right = (ushort)(volume >> 16);
			}
			return res;
		}

		public Wave.MMSYSERR SetVolume(ushort left, ushort right)
		{
			return waveOutSetVolume(hwo, ((uint)right << 16) | left);
		}

		/// <summary>
		/// volume is a step from 0 to MaxVolume; balance runs from -1.0 (left only) through 0
		/// (centred) to 1.0 (right only) and lowers the other channel.
		/// </summary>
		public Wave.MMSYSERR SetVolumeBalance(ushort volume, double balance)
		{
			double level = 0xFFFF * (double)volume / MaxVolume;
			double left = balance > 0 ? level * (1.0 - balance) : level;
			double right = balance < 0 ? level * (1.0 + balance) : level;
			return SetVolume((ushort)Math.Round(left), (ushort)Math.Round(right));
		}

		/// <summary>
		/// Stops the tone, closes the device and frees the data block.
		/// </summary>
		public void Dispose()
		{
			if (hwo != IntPtr.Zero)
			{
				waveOutReset(hwo);
				if (header != IntPtr.Zero)
					waveOutUnprepareHeader(hwo, header, (uint)Marshal.SizeOf(typeof(WAVEHDR)));
				waveOutClose(hwo);
				hwo = IntPtr.Zero;
			}
			if (header != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(header);
				header = IntPtr.Zero;
			}
			if (data != null)
			{
				data.Dispose();
				data = null;
			}
		}
	}
}
