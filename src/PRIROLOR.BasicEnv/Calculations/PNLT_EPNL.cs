/*
 * Converts one-third-octave sound spectra, given as short levels in tenths of a decibel, into a
 * perceived noise level, a tone-corrected level and an effective level over a time history.
 * GetPNLT runs 24 bands of one spectrum through the per-band threshold and slope tables that
 * MakeTable fills in the constructor, then adds the largest tone correction, leaving its results
 * in fields read back through properties. GetEPNL calls GetPNLT once per spectrum row, so after it
 * returns, PNL, PNLT, Ck and DataError describe the last row. PNLTCollection is a keyed list of
 * PNLTDataClass records built on the Visual Basic Collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Calculations
{
	public class PNLTCollection
	{
		private Microsoft.VisualBasic.Collection mCol;

		/// <summary>
		/// Copies the three values into a new record and returns it; the ref parameters are only
		/// read. An empty or null key adds the record without a key, and a key already in the
		/// collection makes the Visual Basic Collection throw ArgumentException.
		/// </summary>
		public PNLTDataClass Add(ref short PNLT, ref short Ck, ref short CkIndex, [Optional, DefaultParameterValue("")] ref string sKey)
		{
			PNLTDataClass PNLTDataClass_Ret = default(PNLTDataClass);
			
			PNLTDataClass PNLTData = default(PNLTDataClass);
			
			PNLTData = new PNLTDataClass();
			PNLTData.CkIndex = CkIndex;
			PNLTData.Ck = Ck;
			PNLTData.PNLT = PNLT;
			if (Microsoft.VisualBasic.Strings.Len(sKey) == 0) {
				mCol.Add(PNLTData);
			} else {
				mCol.Add(PNLTData, sKey);
			}
			
			PNLTDataClass_Ret = PNLTData;
			PNLTData = null;
			
			return PNLTDataClass_Ret;
		}

		/// <summary>
		/// An integer selects by position starting at 1 and a string selects by key; an unknown key
		/// or an out-of-range position throws.
		/// </summary>
		public PNLTDataClass this[object vntIndexKey] {
			get { return (PNLTDataClass) mCol[vntIndexKey]; }
		}

		public int Count {
			get { return mCol.Count; }
		}

		/// <summary>
		/// A short is taken as a 1-based position, not a key.
		/// </summary>
		public void Remove(ref short vntIndexKey)
		{
			mCol.Remove(vntIndexKey);
		}

        public PNLTCollection()
		{
			mCol = new Microsoft.VisualBasic.Collection();
		}
	}

	public class PNLTDataClass
	{
		public short PNLT;
		public short Ck;
		public short CkIndex;
	}

	
	/// <summary>
	/// Results are kept in fields and exposed through read-only properties, all in tenths of a
	/// decibel. The Busy flags are set on entry to each calculation and set back to Ready on every
	/// exit path.
	/// </summary>
	public class PNLT_EPNL
	{
		private const short NumberOfBands = 33;

		// output after EPNL()
		private short mvarPNL;
		private short mvarPNLT;
		private short mvarPNLTM;

		private short mvarPNLTMIndex;
		private short mvarEPNL;

		private short mvarSIStartBand; // read and write, used in EPNL()
		private DataErrorCodes mvarDataError;

		public enum DataErrorCodes
		{
			No_DataError = 0,
			PNLT_DataError = 1,
			EPNL_DataError = 2
		}

		private BusyCodes mvarPNLTBusyStatus;

		public enum BusyCodes
		{
			Ready = 0,
			Busy = 1
		}

		private BusyCodes mvarEPNLBusyStatus;

		public short PNLTMIndex {
			get { return mvarPNLTMIndex; }
		}

		/// <summary>
		/// Difference, in tenths of a decibel, between the rounded EPNL and the maximum PNLT, set
		/// only by GetEPNL.
		/// </summary>
		public int D {
			get { return mvarD; }
		}

		/// <summary>
		/// The checked cast throws OverflowException if the collection holds more than 32767
		/// records.
		/// </summary>
		public short NumberOfCKmax {
			get { return checked((short) PNLTData.Count); }
		}

		public short Ck {
			get { return mvarCk; }
		}
		public BusyCodes EPNLBusyStatus {
			get { return mvarEPNLBusyStatus; }
		}
		public BusyCodes PNLTBusyStatus {
			get { return mvarPNLTBusyStatus; }
		}
		public DataErrorCodes DataError {
			get { return mvarDataError; }
		}

		/// <summary>
		/// GetPNLT reads this as the first band of the tone-correction pass. It must be at least 0
		/// so that indexes i - 1 and i - 2 stay in range.
		/// </summary>
		public short SIStartBand {
			get { return mvarSIStartBand; }
			set { mvarSIStartBand = value; }
		}
		public short EPNL {
			get { return mvarEPNL; }
		}
		public short PNLTM {
			get { return mvarPNLTM; }
		}
		public short PNLT {
			get { return mvarPNLT; }
		}
		public short PNL {
			get { return mvarPNL; }
		}

		// local variable to hold D calc in cTones
		private short mvarCk;
		private int mvarD;
		// local variable(s) to hold property values
		private PNLTCollection PNLTData;
		private short CkIndex;

		// calculation variables
		private short[] iSPLa;
		private short[] iSPLb;
		private short[] iSPLc;
		private short[] iSPLd;
		private short[] iSPLe;
		private double[] dMb;
		private double[] dMc;
		private double[] dMd;
		private double[] dMe;


		/// <summary>
		/// Arrays hold 25 entries so that bands can be addressed 1 to 24; index 0 stays zero.
		/// MakeTable must run before any calculation.
		/// </summary>
		public PNLT_EPNL()
		{
			iSPLa = new short[25];
			iSPLb = new short[25];
			iSPLc = new short[25];
			iSPLd = new short[25];
			iSPLe = new short[25];
			dMb = new double[25];
			dMc = new double[25];
			dMd = new double[25];
			dMe = new double[25];

			MakeTable();
			SIStartBand = 3;

			PNLTData = new PNLTCollection();

		}

		/// <summary>
		/// The iSPL arrays are level thresholds in tenths of a decibel, compared after dividing by
		/// 10. The dM arrays are slopes applied to level differences in decibels.
		/// </summary>
		private void MakeTable()
		{

			// per band attenuation
			iSPLa[1] = 910;
			iSPLa[2] = 859;
			iSPLa[3] = 873;
			iSPLa[4] = 799;
			iSPLa[5] = 798;
			iSPLa[6] = 760;
			iSPLa[7] = 740;
			iSPLa[8] = 749;
			iSPLa[9] = 946;
			// unlimited above 630 Hz = 1.25KHz third octave band  center frequency
			iSPLa[10] = 9999; 
			iSPLa[11] = 9999;
			iSPLa[12] = 9999;
			iSPLa[13] = 9999;
			iSPLa[14] = 9999;
			iSPLa[15] = 9999;
			iSPLa[16] = 9999;
			iSPLa[17] = 9999;
			iSPLa[18] = 9999;
			iSPLa[19] = 9999;
			iSPLa[20] = 9999;
			iSPLa[21] = 9999;
			iSPLa[22] = 9999;
			iSPLa[23] = 443;
			iSPLa[24] = 507;
			iSPLb[1] = 640;
			iSPLb[2] = 600;
			iSPLb[3] = 560;
			iSPLb[4] = 530;
			iSPLb[5] = 510;
			iSPLb[6] = 480;
			iSPLb[7] = 460;
			iSPLb[8] = 440;
			iSPLb[9] = 420;
			iSPLb[10] = 400;
			iSPLb[11] = 400;
			iSPLb[12] = 400;
			iSPLb[13] = 400;
			iSPLb[14] = 400;
			iSPLb[15] = 380;
			iSPLb[16] = 340;
			iSPLb[17] = 320;
			iSPLb[18] = 300;
			iSPLb[19] = 290;
			iSPLb[20] = 290;
			iSPLb[21] = 300;
			iSPLb[22] = 310;
			iSPLb[23] = 370;
			iSPLb[24] = 410;
			iSPLc[1] = 520;
			iSPLc[2] = 510;
			iSPLc[3] = 490;
			iSPLc[4] = 470;
			iSPLc[5] = 460;
			iSPLc[6] = 450;
			iSPLc[7] = 430;
			iSPLc[8] = 420;
			iSPLc[9] = 410;
			iSPLc[10] = 400;
			iSPLc[11] = 400;
			iSPLc[12] = 400;
			iSPLc[13] = 400;
			iSPLc[14] = 400;
			iSPLc[15] = 380;
			iSPLc[16] = 340;
			iSPLc[17] = 320;
			iSPLc[18] = 300;
			iSPLc[19] = 290;
			iSPLc[20] = 290;
			iSPLc[21] = 300;
			iSPLc[22] = 310;
			iSPLc[23] = 340;
			iSPLc[24] = 370;
			iSPLd[1] = 490;
			iSPLd[2] = 440;
			iSPLd[3] = 390;
			iSPLd[4] = 340;
			iSPLd[5] = 300;
			iSPLd[6] = 270;
			iSPLd[7] = 240;
			iSPLd[8] = 210;
			iSPLd[9] = 180;
			iSPLd[10] = 160;
			iSPLd[11] = 160;
			iSPLd[12] = 160;
			iSPLd[13] = 160;
			iSPLd[14] = 160;
			iSPLd[15] = 150;
			iSPLd[16] = 120;
			iSPLd[17] = 90;
			iSPLd[18] = 50;
			iSPLd[19] = 40;
			iSPLd[20] = 50;
			iSPLd[21] = 60;
			iSPLd[22] = 100;
			iSPLd[23] = 170;
			iSPLd[24] = 210;
			iSPLe[1] = 550;
			iSPLe[2] = 510;
			iSPLe[3] = 460;
			iSPLe[4] = 420;
			iSPLe[5] = 390;
			iSPLe[6] = 360;
			iSPLe[7] = 330;
			iSPLe[8] = 300;
			iSPLe[9] = 270;
			iSPLe[10] = 250;
			iSPLe[11] = 250;
			iSPLe[12] = 250;
			iSPLe[13] = 250;
			iSPLe[14] = 250;
			iSPLe[15] = 230;
			iSPLe[16] = 210;
			iSPLe[17] = 180;
			iSPLe[18] = 150;
			iSPLe[19] = 140;
			iSPLe[20] = 140;
			iSPLe[21] = 150;
			iSPLe[22] = 170;
			iSPLe[23] = 230;
			iSPLe[24] = 290;

			// extreme SPl table
			dMb[1] = 0.043478; // /SQR(3))
			dMb[2] = 0.040570; // 575/SQR(2))
			dMb[3] = 0.036831; // 520/SQR(2))
			dMb[4] = 0.036831; // 470/SQR(2))
			dMb[5] = 0.035336; // 450/SQR(2))
			dMb[6] = 0.033333; // 400/SQR(2))
			dMb[7] = 0.033333; // 375/SQR(2))
			dMb[8] = 0.032051; // 320/SQR(2))
			dMb[9] = 0.030675; // 260/SQR(2))
			dMb[10] = 0.030103; // 230/SQR(2))
			dMb[11] = 0.030103; // 230
			dMb[12] = 0.030103; // 230
			dMb[13] = 0.030103; // 230
			dMb[14] = 0.030103; // 230
			dMb[15] = 0.030103; // 230
			dMb[16] = 0.02996; // 200/SQR(2))
			dMb[17] = 0.02996; // 200
			dMb[18] = 0.02996; // 200
			dMb[19] = 0.02996; // 200
			dMb[20] = 0.02996; // 200
			dMb[21] = 0.02996; // 200/SQR(2))
			dMb[22] = 0.02996; // 200
			dMb[23] = 0.042285; // (200/SQR(3))
			dMb[24] = 0.042285; // 200 (200/SQR(3))
			dMc[1] = 0.030103; // 230
			dMc[2] = 0.030103; // 230
			dMc[3] = 0.030103; // 230
			dMc[4] = 0.030103; // 230
			dMc[5] = 0.030103; // 230
			dMc[6] = 0.030103; // 230
			dMc[7] = 0.030103; // 230
			dMc[8] = 0.030103; // 230
			dMc[9] = 0.030103; // 230
			dMc[10] = 0;
			dMc[11] = 0;
			dMc[12] = 0;
			dMc[13] = 0;
			dMc[14] = 0;
			dMc[15] = 0;
			dMc[16] = 0;
			dMc[17] = 0;
			dMc[18] = 0;
			dMc[19] = 0;
			dMc[20] = 0;
			dMc[21] = 0;
			dMc[22] = 0;
			dMc[23] = 0.02996; // 200/SQR(2))
			dMc[24] = 0.02996; // 200/SQR(2))


			dMd[1] = 0.07952; // 730
			dMd[2] = 0.06816; // 625 ( 650 /SQR(3) )
			dMd[3] = 0.06816; // 580
			dMd[4] = 0.05964; // 470
			dMd[5] = 0.053013; // 430
			dMd[6] = 0.053013; // 380
			dMd[7] = 0.053013; // 350
			dMd[8] = 0.053013; // 280 (350/SQR(3))
			dMd[9] = 0.053013; // 225
			dMd[10] = 0.053013; // 200
			dMd[11] = 0.053013; // 200
			dMd[12] = 0.053013; // 200
			dMd[13] = 0.053013; // 200
			dMd[14] = 0.053013; // 200 (350/SQR(3))
			dMd[15] = 0.05964; // 170
			dMd[16] = 0.053013; // 150
			dMd[17] = 0.053013; // 140
			dMd[18] = 0.047712; // 83
			dMd[19] = 0.047712; // 73
			dMd[20] = 0.053013; // 100
			dMd[21] = 0.053013; // 140
			dMd[22] = 0.06816; // 305
			dMd[23] = 0.07952; // 450
			dMd[24] = 0.05964; // 300
			dMe[1] = 0.058098; // 440
			dMe[2] = 0.058098; // 430
			dMe[3] = 0.052288; // 380
			dMe[4] = 0.047534; // 325
			dMe[5] = 0.043573; // 300
			dMe[6] = 0.043573; // 275
			dMe[7] = 0.040221; // 250
			dMe[8] = 0.037349; // 215
			dMe[9] = 0.034859; // 180
			dMe[10] = 0.034859; // 170
			dMe[11] = 0.034859; // 170
			dMe[12] = 0.034859; // 170
			dMe[13] = 0.034859; // 170
			dMe[14] = 0.034859; // 170
			dMe[15] = 0.034859; // 170 (200/SQR(2))
			dMe[16] = 0.040221; // 160 (250/SQR(2))
			dMe[17] = 0.037349; // 135 (215/SQR(2))
			dMe[18] = 0.034859; // 90
			dMe[19] = 0.034859; // 80
			dMe[20] = 0.034859; // 100
			dMe[21] = 0.034859; // 130
			dMe[22] = 0.037349; // 195 (215/SQR(3))
			dMe[23] = 0.037349; // 205
			dMe[24] = 0.043573; // 175 (250/SQR(2))

		}

		// Band 1 (50 Hz) of the tables is array index 6 of the 33 band spectrum (12.5 Hz to 20 kHz).
		private const short BandOffset = 5;

		// PNL and PNLT of one 1/3 octave spectrum, levels in 0.1 dB
		public void GetPNLT(ref short[] iSPL)
		{
			double[] dSPL = new double[26];
			double[] dS = new double[26];
			double[] dSPL1 = new double[26];
			// dS1 has one more slot than the others because the smoothing step reads dS1[i + 1] up
			// to i = 24.
			double[] dS1 = new double[27];
			double[] dSPL2 = new double[26];
			double dN = 0;
			double dNmax = 0;
			double dC = 0;
			double dF;
			double dCf;
			short i;

			// Ck and CkIndex are reset first, so the early return below leaves them at zero.
			mvarPNLTBusyStatus = BusyCodes.Busy;
			mvarDataError = DataErrorCodes.No_DataError;
			mvarCk = 0;
			CkIndex = 0;

			// noy value per band
			for (i = 1; i <= 24; i++) {
				// Reading index i + 5 means the spectrum needs at least 30 entries.
				dSPL[i] = iSPL[i + BandOffset] / 10.0;
				double dn = 0;
				// Thresholds are tried from highest to lowest, so the first one the level reaches
				// picks the formula. A band below all of them adds 0.
				if (dSPL[i] >= iSPLa[i] / 10.0) {
					dn = Math.Pow(10, dMc[i] * (dSPL[i] - iSPLc[i] / 10.0));
				} else if (dSPL[i] >= iSPLb[i] / 10.0) {
					dn = Math.Pow(10, dMb[i] * (dSPL[i] - iSPLb[i] / 10.0));
				} else if (dSPL[i] >= iSPLe[i] / 10.0) {
					dn = 0.3 * Math.Pow(10, dMe[i] * (dSPL[i] - iSPLe[i] / 10.0));
				} else if (dSPL[i] >= iSPLd[i] / 10.0) {
					dn = 0.1 * Math.Pow(10, dMd[i] * (dSPL[i] - iSPLd[i] / 10.0));
				}
				dN = dN + dn;
				if (dn > dNmax) dNmax = dn;
			}
			// total noisiness
			dN = 0.85 * dNmax + 0.15 * dN;
			// Every contributing term is positive, so this is reached only when every band is
			// below its lowest threshold.
			if (dN <= 0) {
				// no band above the noy table
				mvarDataError = DataErrorCodes.PNLT_DataError;
				mvarPNL = 0;
				mvarPNLT = 0;
				mvarPNLTBusyStatus = BusyCodes.Ready;
				return;
			}
			// Each doubling of dN adds 10 dB: dN = 1 gives 40, dN = 2 gives 50, and dN = 11.5
			// gives about 75.2.
			double dPNL = 40 + 10 / Math.Log10(2) * Math.Log10(dN);

			// tone correction, slope method, from SIStartBand (80 Hz) up
			short iStart = mvarSIStartBand;
			// dS[iStart] is never set, so the slope comparison below starts at iStart + 2.
			for (i = (short)(iStart + 1); i <= 24; i++) {
				dS[i] = dSPL[i] - dSPL[i - 1];
			}
			for (i = iStart; i <= 24; i++) {
				dSPL1[i] = dSPL[i];
			}
			// A change of more than 5 dB between successive slopes marks a band. A steeper rise
			// replaces that band by the mean of its neighbours, or at band 24 extends the slope
			// below it. A fall after a rise replaces the band before it instead. Edits go to dSPL1
			// while the tests read the unedited dSPL, so one edit never feeds the next test.
			for (i = (short)(iStart + 2); i <= 24; i++) {
				if (Math.Abs(dS[i] - dS[i - 1]) > 5) {
					if (dS[i] > 0 && dS[i] > dS[i - 1]) {
						dSPL1[i] = i == 24 ? dSPL[23] + dS[23] : (dSPL[i - 1] + dSPL[i + 1]) / 2;
					} else if (dS[i] <= 0 && dS[i - 1] > 0) {
						dSPL1[i - 1] = (dSPL[i - 2] + dSPL[i]) / 2;
					}
				}
			}
			for (i = (short)(iStart + 1); i <= 24; i++) {
				dS1[i] = dSPL1[i] - dSPL1[i - 1];
			}
			// These edge slopes are copied from their neighbours before the loop below, which
			// reads dS1[iStart] at its first step and dS1[25] at its last.
			dS1[iStart] = dS1[iStart + 1];
			dS1[25] = dS1[24];
			dSPL2[iStart] = dSPL[iStart];
			// The background level starts from the measured first band and adds, per band, the
			// mean of three adjacent smoothed slopes.
			for (i = (short)(iStart + 1); i <= 24; i++) {
				dSPL2[i] = dSPL2[i - 1] + (dS1[i - 1] + dS1[i] + dS1[i + 1]) / 3;
			}
			// Worked values: an excess dF of 2 dB gives 2/3 - 0.5 = 0.17, 6 dB gives 1, and 25 dB
			// is capped at 3.33. In band 15 these would double. Only the largest correction is
			// kept, with its band in CkIndex; on ties the lower band stays.
			for (i = iStart; i <= 24; i++) {
				dF = dSPL[i] - dSPL2[i];
				if (dF < 1.5) continue;
				// 500 Hz to 5 kHz (bands 11 to 21) count double
				if (dF < 3) {
					dCf = dF / 3 - 0.5;
				} else if (dF < 20) {
					dCf = dF / 6;
				} else {
					dCf = 10.0 / 3;
				}
				if (i >= 11 && i <= 21) dCf = 2 * dCf;
				if (dCf > dC) {
					dC = dCf;
					CkIndex = i;
				}
			}

			// Values are scaled back to tenths of a decibel: dPNL = 85.34 and dC = 1 give PNL 853
			// and PNLT 863.
			mvarCk = (short)Math.Round(dC * 10);
			mvarPNL = (short)Math.Round(dPNL * 10);
			mvarPNLT = (short)Math.Round((dPNL + dC) * 10);
			mvarPNLTBusyStatus = BusyCodes.Ready;
		}

		// EPNL of the spectra 0 to iLast (one every 0.5 s), levels in 0.1 dB
		public short GetEPNL(ref short[,] iSPL, short iLast)
		{
			// iLast is the last row index, so iLast + 1 rows are processed. Each row is copied
			// into iRow because GetPNLT takes a one-dimensional array.
			short[] iPNLT = new short[iLast + 1];
			short[] iRow = new short[iSPL.GetLength(1)];
			short k;
			short j;
			double dSum = 0;

			mvarEPNLBusyStatus = BusyCodes.Busy;
			// Starting at short.MinValue makes the first row the maximum, and the strict
			// comparison keeps the earliest row on ties.
			mvarPNLTM = short.MinValue;
			mvarPNLTMIndex = 0;
			for (k = 0; k <= iLast; k++) {
				for (j = 0; j < iRow.Length; j++) {
					iRow[j] = iSPL[k, j];
				}
				// Each call overwrites PNL, PNLT, Ck and DataError, so after the loop they belong
				// to the last row.
				GetPNLT(ref iRow);
				iPNLT[k] = mvarPNLT;
				if (mvarPNLT > mvarPNLTM) {
					mvarPNLTM = mvarPNLT;
					mvarPNLTMIndex = k;
				}
			}
			// With no rows the loop does nothing, and EPNL keeps the value from any earlier call.
			if (iLast < 0) {
				mvarDataError = DataErrorCodes.EPNL_DataError;
				mvarEPNLBusyStatus = BusyCodes.Ready;
				return mvarEPNL;
			}

			// energy within the 10 dB down points, normalised to 10 s
			short iFirst = mvarPNLTMIndex;
			while (iFirst > 0 && iPNLT[iFirst - 1] >= mvarPNLTM - 100) iFirst--;
			short iEnd = mvarPNLTMIndex;
			while (iEnd < iLast && iPNLT[iEnd + 1] >= mvarPNLTM - 100) iEnd++;
			for (k = iFirst; k <= iEnd; k++) {
				// 10^(PNLT / 100) is the antilog of the level in decibels divided by 10.
				dSum = dSum + Math.Pow(10, iPNLT[k] / 100.0);
			}
			// Each row stands for 0.5 s and the sum is referred to 10 s. For example, twenty rows
			// at 900 give 10 * log10(20 * 10^9 * 0.05) = 90 dB, so EPNL is 900 and D is 0.
			double dEPNL = 10 * Math.Log10(dSum * 0.5 / 10);
			mvarD = (int)Math.Round(dEPNL * 10) - mvarPNLTM;
			mvarEPNL = (short)Math.Round(dEPNL * 10);
			mvarEPNLBusyStatus = BusyCodes.Ready;
			return mvarEPNL;
		}

	}
}
