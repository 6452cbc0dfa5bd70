/*
 * Derives sound intensity results from per-band (CPB) pressure, intensity, residual PI index and
 * scan difference data held in a model, and writes them back as output parameters or into segment
 * and surface records. Work happens at three levels: one segment (the UpdateParameters overloads
 * feed CalculateSegment), one surface grid of segments (UpdateSoundPowerSurface), and a list of
 * surfaces (UpdateSoundPowerAll, which can call UpdateCovergenceIndex and through it
 * CalculateSoundPowerTotal). The surface and total paths turn each usable segment's levels into
 * doses, sum them, and convert the sums back to dB once the segment count is known. Band layout
 * always comes from an axis descriptor whose Delta of 1 selects octave weighting. CPB outputs get
 * that axis through ReplaceDescriptor, and when inputs are missing the Reset methods mark outputs
 * undefined instead of computing them.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	/// <summary>
	/// All calculations are static and receive the model as an argument, so an instance holds no
	/// measurement data. Its only state is the disposal flag used by the dispose pattern at the end
	/// of the class.
	/// </summary>
	public class SIPostProcessing : IDisposable {
		/// <summary>
		/// Set once by Dispose(bool), under a lock on the instance, so later calls see it already
		/// true and change nothing.
		/// </summary>
		protected bool disposed = false;

		public SIPostProcessing(IModel model, IMeasurementMachine measurementmachine) {}

		/// <summary>
		/// Any existing axis descriptor is replaced so a parameter never carries two axes; a null
		/// descriptor leaves the parameter untouched.
		/// </summary>
		static void ReplaceDescriptor(IParameter param, IDescriptor descriptor) {
			if (descriptor == null)
				return;
			IDescriptor item = param.Descriptors[AxisDescriptor.DescriptorType];
			if (item != null)
				param.Descriptors.Remove(item);
			param.Descriptors.Add(descriptor);
		}

		/// <summary>
		/// Marks the segment-level results undefined when UpdateParameters lacks a usable CPB
		/// input. Before each CPB result is flagged, it is given the axis of IntensityCPBLZeq, so
		/// its band layout stays in step with the measured data even while it holds no value.
		/// </summary>
		static void ResetParameters(IModel model) {
			// The CPB axis is taken from IntensityCPBLZeq without a null check, so that parameter
			// must exist whenever this runs.
			IDescriptor cpbAxis = model.OutputParameters["IntensityCPBLZeq"].Descriptors[AxisDescriptor.DescriptorType];
			IParameter p;
			p = model.OutputParameters["PIIndexCPBLeq"];
			ReplaceDescriptor(p, cpbAxis);
			p.Undefined = true;
			model.OutputParameters["PIIndexLZeq"].Undefined = true;
			model.OutputParameters["PIIndexLAeq"].Undefined = true;

			p = model.OutputParameters["PressureCPBLAeq"];
			ReplaceDescriptor(p, cpbAxis);
			p.Undefined = true;
			p = model.OutputParameters["IntensityCPBLAeq"];
			ReplaceDescriptor(p, cpbAxis);
			p.Undefined = true;
			model.OutputParameters["SoundPowerLZeq"].Undefined = true;
			model.OutputParameters["SoundPowerLAeq"].Undefined = true;

			p = model.OutputParameters["SoundPowerCPBLZeq"];
			ReplaceDescriptor(p, cpbAxis);
			p.Undefined = true;
			p = model.OutputParameters["SoundPowerCPBLAeq"];
			ReplaceDescriptor(p, cpbAxis);
			p.Undefined = true;
			p = model.OutputParameters["DynamicCapabilityCPB"];
			ReplaceDescriptor(p, cpbAxis);
			p.Undefined = true;
			p = model.OutputParameters["SegmentStatusCPB"];
			ReplaceDescriptor(p, cpbAxis);
			p.Undefined = true;
			// The broadband status and level outputs from here on are single values or short
			// arrays with no band axis, so only their Undefined flag is set.
			p = model.OutputParameters["SegmentStatusZ"];
			p.Undefined = true;
			p = model.OutputParameters["SegmentStatusA"];
			p.Undefined = true;
			p = model.OutputParameters["PressureLZeq"];
			p.Undefined = true;
			p = model.OutputParameters["PressureLAeq"];
			p.Undefined = true;
			p = model.OutputParameters["IntensityLZeq"];
			p.Undefined = true;
			p = model.OutputParameters["IntensityLAeq"];
			p.Undefined = true;
		}

		/// <summary>
		/// Bundles every input CalculateSegment needs, so the same calculation can be fed either
		/// from model output parameters or from an ISegmentInfo record. CalculateSegment copies
		/// each field into a local before using it. Times are whole seconds held in a short.
		/// </summary>
		struct ParameterUpdates {
			public short[] pressureCpbZ;
			public short[] intensityCpbZ;
			public short[] residualPiIndexCpb;
			public short[] differenceCpb;
			public short differenceA;
			/// <summary>
			/// True when the CPB axis steps by 1. It selects the octave A-weighting table and the
			/// OctExcludedBands setup parameter instead of the third-octave ones.
			/// </summary>
			public bool fullOctave;
			/// <summary>
			/// Band count from the axis. It sizes every CPB array created in CalculateSegment, with
			/// one or two entries per band depending on the quantity.
			/// </summary>
			public int noBands;
			/// <summary>
			/// Raw segment status. CalculateSegment passes it to SetCopiedDataStatusCPB to derive
			/// the copied-data flags per band.
			/// </summary>
			public short status;
			public bool latchedOverload;
			/// <summary>
			/// Per-scan durations for the scan-time check. A value of 32767 stands in for a scan
			/// that must not be judged too short.
			/// </summary>
			public short elapsedTime1;
			public short elapsedTime2;
			public short elapsedTime;
			/// <summary>
			/// First four characters of the channel 1 transducer name, or empty when the name is
			/// shorter. It is used only by the underrange check.
			/// </summary>
			public string transducerType;
			public bool windScreenCorrection;
			public bool lowRange;
			public double spacer;
			public double ambientTemperature;
			public int ambientPressure;
		}

		/// <summary>
		/// Output of CalculateSegment, filled through a ref parameter. The model overload of
		/// UpdateParameters copies every field into output parameters, while the ISegmentInfo
		/// overload stores all of them except the two repeatability limits. Broadband pressures are
		/// single shorts, whereas broadband intensity, PI index and sound power are two-element
		/// arrays.
		/// </summary>
		struct CalcualtionResults {
			public short[] statusCpb;
			public short statusBroadbandZ;
			public short statusBroadbandA;
			public short pressureZ;
			public short pressureA;
			public short[] intensityZ;
			public short[] intensityA;
			public short[] piIndexCpb;
			public short[] piIndexZ;
			public short[] piIndexA;
			public short[] pressureCpbA;
			public short[] intensityCpbA;
			public short[] soundPowerZ;
			public short[] soundPowerA;
			public short[] soundPowerCpbZ;
			public short[] soundPowerCpbA;
			public short[] dynamicCapability;
			public short[] repeatabilityLimitCpb;
			public short repeatabilityLimitA;
		}
		#region Old style post processing, N/A to Dose based measurements and SIPostProcessingWorker

		/// <summary>
		/// Calculates the views that are calculated based on the values that are in the model
		/// </summary>
		/// <param name="model"></param>
		public static void UpdateParametersRunning(IModel model) {
			// Passes running = true. When a first-scan time is recorded, scan 1 is then given
			// 32767 and scan 2 the whole elapsed time, so only the scan in progress is judged on
			// its length.
			UpdateParameters(model, true);
		}
		public static void UpdateParametersNotRunning(IModel model) {
			// Passes running = false. When a first-scan time is recorded, scan 2 becomes the
			// elapsed time minus the scan 1 time.
			UpdateParameters(model, false);
		}
		/// <summary>
		/// Reads the segment's CPB inputs and settings from the model's output parameters and fills
		/// a ParameterUpdates. It runs CalculateSegment and writes every result back, giving each
		/// CPB output the axis of IntensityCPBLZeq first. Only the four CPB inputs are checked for
		/// null and Undefined; SegmentStatus, ElapsedTime, SegmentTransducer1Used and the other
		/// setting parameters must exist, because they are read directly.
		/// </summary>
		public static void UpdateParameters(IModel model, bool running) {
			{
				IDescriptor cpbAxis = null;
				IParameter pressureCpbZ = model.OutputParameters["PressureCPBLZeq"];
				IParameter intensityCpbZ = model.OutputParameters["IntensityCPBLZeq"];
				IParameter residualPiIndexCpb = model.OutputParameters["ResidualPIIndexCPB"];
				IParameter differenceCpb = model.OutputParameters["ScanDifferenceCPB"];
				IParameter differenceA = model.OutputParameters["ScanDifferenceA"];
				// If any of the four CPB inputs is missing or undefined, all segment results are
				// marked undefined instead of being calculated.
				if (pressureCpbZ == null || intensityCpbZ == null || residualPiIndexCpb == null || differenceCpb == null ||
				    pressureCpbZ.Undefined || intensityCpbZ.Undefined || residualPiIndexCpb.Undefined ||
				    differenceCpb.Undefined) {
					// Undefined results still get the current CPB axis so their band layout
					// matches IntensityCPBLZeq.
					ResetParameters(model);
				} else {
					ParameterUpdates updates = new ParameterUpdates();
					updates.pressureCpbZ = (short[]) pressureCpbZ.Value;
					updates.intensityCpbZ = (short[]) intensityCpbZ.Value;
					updates.residualPiIndexCpb = (short[]) residualPiIndexCpb.Value;
					updates.differenceCpb = (short[]) differenceCpb.Value;
					// differenceA is read without a null check, unlike the four CPB inputs tested
					// above.
					updates.differenceA = differenceA.ValueInt16;
					// The band axis comes from IntensityCPBLZeq, not from the pressure parameter.
					// The cast and the Delta and Count reads below require that parameter to carry
					// an AxisDescriptor.
					cpbAxis = intensityCpbZ.Descriptors[AxisDescriptor.DescriptorType];
					AxisDescriptor axis = (AxisDescriptor) cpbAxis;
					// An axis step of 1 is taken as full-octave bands; any other step selects
					// third-octave weighting and excluded-band setup.
					updates.fullOctave = (axis.Delta == 1);
					updates.noBands = axis.Count;
					// Status and overload are taken from the live segment parameters and later
					// become per-band copied-data and overload flags.
					updates.status = model.OutputParameters["SegmentStatus"].ValueInt16;
					updates.latchedOverload = model.OutputParameters["PersistentOverload"].ValueBoolean;
					TimeSpan t = model.OutputParameters["ElapsedTime"].ValueTimeSpan;
					// TotalSeconds is truncated to short; durations above 32767 s wrap when cast.
					short elapsedTime = (short) t.TotalSeconds;
					// Scan 1 time is truncated to whole seconds in the same way as the total; for
					// example 20.9 s becomes 20.
					short elapsedTime1 = (short) model.OutputParameters["ElapsedTimeScan1"].ValueTimeSpan.TotalSeconds;
					// A zero first-scan time means a single scan: the whole elapsed time counts as
					// scan 1 and scan 2 gets 32767, the short maximum, so a scan-time check cannot
					// flag it as too short.
					if (elapsedTime1 == 0) {
						updates.elapsedTime1 = elapsedTime;
						updates.elapsedTime2 = (short) 32767;
					} else if (running) {
						// For example, with 50 s elapsed and 20 s recorded for scan 1 while
						// running, scan 1 gets 32767 and scan 2 gets 50.
						updates.elapsedTime1 = (short) 32767;
						updates.elapsedTime2 = elapsedTime;
					} else {
						updates.elapsedTime1 = elapsedTime1;
						// After both scans, scan 2 is the remainder; for example 50 s total with
						// 20 s in scan 1 gives 30 s.
						updates.elapsedTime2 = (short) (elapsedTime - elapsedTime1);
					}
					updates.elapsedTime = elapsedTime;
					string s = model.OutputParameters["SegmentTransducer1Used"].ValueString;
					// Only the first four characters of the transducer name are used as its type;
					// a shorter name gives an empty type.
					if (s.Length >= 4) {
						// For example, a name "ABCDE" gives "ABCD". The name itself must not be
						// null, because its Length is read first.
						updates.transducerType = s.Substring(0, 4);
					} else {
						updates.transducerType = "";
					}
					// Any windscreen setting other than NoCorrection counts as corrected. The
					// range flag below is true only for the Low setting.
					updates.windScreenCorrection =
						((WindScreenCorrection) model.OutputParameters["SegmentWindscreenCorrectionCh1"].Value !=
						 WindScreenCorrection.NoCorrection);
					updates.lowRange = ((RangeSetting) model.OutputParameters["SegmentRangeSettingCh1"].Value ==
					                    RangeSetting.Low);
					// Spacer, ambient temperature and ambient pressure are used only by
					// SetUnderrangeStatus in CalculateSegment.
					updates.spacer = model.OutputParameters["SegmentSpacer"].ValueDouble;
					updates.ambientTemperature = model.OutputParameters["SegmentAmbientTemperature"].ValueDouble;
					updates.ambientPressure = model.OutputParameters["SegmentAmbientPressure"].ValueInt32;

					// Do (heavy) calculations
					CalcualtionResults results = new CalcualtionResults();
					// CalculateSegment also reads setup parameters (SurfaceNumber, the excluded
					// bands, Grade, Standard) and the surface area from the model, so those must
					// be in place too.
					CalculateSegment(updates, model, ref results);

					// Update model
					IParameter param;
					// Each CPB output gets cpbAxis before its value is assigned, so the stored
					// array and its axis describe the same bands. Scalar broadband outputs are
					// assigned directly.
					param = model.OutputParameters["SegmentStatusCPB"];
					ReplaceDescriptor(param, cpbAxis);
					param.Value = results.statusCpb;
					param = model.OutputParameters["SegmentStatusZ"];
					param.Value = results.statusBroadbandZ;
					param = model.OutputParameters["SegmentStatusA"];
					param.Value = results.statusBroadbandA;

					model.OutputParameters["PressureLZeq"].Value = results.pressureZ;
					model.OutputParameters["PressureLAeq"].Value = results.pressureA;
					model.OutputParameters["IntensityLZeq"].Value = results.intensityZ;
					model.OutputParameters["IntensityLAeq"].Value = results.intensityA;
					param = model.OutputParameters["PIIndexCPBLeq"];
					ReplaceDescriptor(param, cpbAxis);
					param.Value = results.piIndexCpb;
					model.OutputParameters["PIIndexLZeq"].Value = results.piIndexZ;
					model.OutputParameters["PIIndexLAeq"].Value = results.piIndexA;
					param = model.OutputParameters["PressureCPBLAeq"];
					ReplaceDescriptor(param, cpbAxis);
					param.Value = results.pressureCpbA;
					param = model.OutputParameters["IntensityCPBLAeq"];
					ReplaceDescriptor(param, cpbAxis);
					param.Value = results.intensityCpbA;

					model.OutputParameters["SoundPowerLZeq"].Value = results.soundPowerZ;
					model.OutputParameters["SoundPowerLAeq"].Value = results.soundPowerA;
					param = model.OutputParameters["SoundPowerCPBLZeq"];
					ReplaceDescriptor(param, cpbAxis);
					param.Value = results.soundPowerCpbZ;
					param = model.OutputParameters["SoundPowerCPBLAeq"];
					ReplaceDescriptor(param, cpbAxis);
					param.Value = results.soundPowerCpbA;
					param = model.OutputParameters["DynamicCapabilityCPB"];
					ReplaceDescriptor(param, cpbAxis);
					param.Value = results.dynamicCapability;
					// The repeatability limits depend only on octave mode, grade and standard, not
					// on the measured data, but they are still given the current axis so they line
					// up with the bands.
					param = model.OutputParameters["RepeatabilityLimitCPB"];
					ReplaceDescriptor(param, cpbAxis);
					param.Value = results.repeatabilityLimitCpb;
					model.OutputParameters["RepeatabilityLimitA"].Value = results.repeatabilityLimitA;
				}
			}
		}

		/// <summary>
		/// Updates parameter values of a given ScanInfo (Segment). 
		/// </summary>
		/// <param name="segmentInfo"></param>
		/// <param name="model"></param>
		public static void UpdateParameters(ISegmentInfo segmentInfo, IModel model) {
			// Same preparation as the model overload, but taken from the segment's own properties
			// and axis. It has no running case, so a nonzero scan 1 time always leaves scan 2 as
			// the remainder. The model is still needed for the setup parameters and the area that
			// CalculateSegment reads.
			ParameterUpdates updates = new ParameterUpdates();
			updates.pressureCpbZ = segmentInfo.PressureCPBZ;
			updates.intensityCpbZ = segmentInfo.IntensityCPBZ;
			updates.residualPiIndexCpb = segmentInfo.ResidualPiIndexCPB;
			updates.differenceCpb = segmentInfo.DifferenceCPB;
			updates.differenceA = segmentInfo.DifferenceA;
			// The octave decision and band count come from the segment's own Axis, so a stored
			// segment is evaluated with the layout it was measured with.
			updates.fullOctave = (segmentInfo.Axis.Delta == 1);
			updates.noBands = segmentInfo.Axis.Count;
			updates.status = segmentInfo.Status;
			updates.latchedOverload = segmentInfo.PersistentOverload;
			TimeSpan t = segmentInfo.ElapsedTime;
			short elapsedTime = (short) t.TotalSeconds;
			short elapsedTime1 = (short) segmentInfo.ElapsedTimeScan1.TotalSeconds;
			if (elapsedTime1 == 0) {
				updates.elapsedTime1 = elapsedTime;
				updates.elapsedTime2 = (short) 32767;
			} else {
				updates.elapsedTime1 = elapsedTime1;
				updates.elapsedTime2 = (short) (elapsedTime - elapsedTime1);
			}
			updates.elapsedTime = elapsedTime;
			// TransducerNameCh1 must be non-null, since its Length is read before the
			// four-character cut.
			string s = segmentInfo.TransducerNameCh1;
			if (s.Length >= 4) {
				updates.transducerType = s.Substring(0, 4);
			} else {
				updates.transducerType = "";
			}
			updates.windScreenCorrection =
				(segmentInfo.WindscreenCorrectionCh1 != WindScreenCorrection.NoCorrection);
			updates.lowRange = (segmentInfo.RangeSettingCh1 == RangeSetting.Low);
			updates.spacer = segmentInfo.Spacer;
			updates.ambientTemperature = segmentInfo.AmbientTemperature;
			updates.ambientPressure = segmentInfo.AmbientPressure;

			// Do (heavy) calculations
			CalcualtionResults results = new CalcualtionResults();
			CalculateSegment(updates, model, ref results);

			// Update model
			segmentInfo.StatusCPB = results.statusCpb;
			segmentInfo.StatusBroadbandZ = results.statusBroadbandZ;
			segmentInfo.StatusBroadbandA = results.statusBroadbandA;

			segmentInfo.PressureZ = results.pressureZ;
			segmentInfo.PressureA = results.pressureA;
			segmentInfo.IntensityZ = results.intensityZ;
			segmentInfo.IntensityA = results.intensityA;
			segmentInfo.PICPB_Index = results.piIndexCpb;
			segmentInfo.PIZ_Index = results.piIndexZ;
			segmentInfo.PIA_Index = results.piIndexA;
			segmentInfo.PressureCPBA = results.pressureCpbA;
			segmentInfo.IntensityCPBA = results.intensityCpbA;
			segmentInfo.PowerZ = results.soundPowerZ;
			segmentInfo.PowerA = results.soundPowerA;
			segmentInfo.PowerCPBZ = results.soundPowerCpbZ;
			segmentInfo.PowerCPBA = results.soundPowerCpbA;
			// This is the last value stored on the segment; the repeatability limits computed in
			// results have no segment property here.
			segmentInfo.DynamicCapabilityCPB = results.dynamicCapability;
		}

		/// <summary>
		/// Runs the fixed chain of segment calculations. It derives broadband levels from the CPB
		/// data, then PI indices, A-weighted CPB levels and sound power, then sets the per-band
		/// status flags one after another into a single array, and finally reduces that array to
		/// the Z and A broadband statuses. Every output array is allocated here, so each call
		/// returns arrays that no other call shares.
		/// </summary>
		static void CalculateSegment(ParameterUpdates updates, IModel model, ref CalcualtionResults results) {
			short[] pressureCpbZ = updates.pressureCpbZ;
			short[] intensityCpbZ = updates.intensityCpbZ;
			short[] residualPiIndexCpb = updates.residualPiIndexCpb;
			short[] differenceCpb = updates.differenceCpb;
			short differenceA = updates.differenceA;
			bool full_octave = updates.fullOctave;
			int no_bands = updates.noBands;
			short status = updates.status;
			bool latchedOverload = updates.latchedOverload;
			short elapsed_time_scan1 = updates.elapsedTime1;
			short elapsed_time_scan2 = updates.elapsedTime2;
			short elapsed_time = updates.elapsedTime;
			string transducer_type = updates.transducerType;
			bool wind_screen_correction = updates.windScreenCorrection;
			bool low_range = updates.lowRange;
			double spacer = updates.spacer;
			double ambient_temperature = updates.ambientTemperature;
			int ambient_pressure = updates.ambientPressure;

			// The weighting table is chosen by the same octave decision as the band axis, so it
			// has to match the band layout of the incoming CPB data.
			short[] a_weighting = full_octave
			                      	? SICalculation.aWeightingOctave
			                      	: SICalculation.aWeightingThirdOctave;

			double volume;
			// The segment area comes from the current surface when one is active; otherwise the
			// surface file for SurfaceNumber is read from the project storage folder.
			ISurfaceManager currentSegments = ((SIModel) model.TemplateModel).TotalSurface.CurrentSurface;
			// TemplateModel must be an SIModel, because the cast fails otherwise. Its current
			// surface, when set, supplies the segment dimensions without reading any file.
			if (currentSegments == null) {
				IPersistentDataProject project = model.CurrentProject;
				SurfaceInfo surfaceInfo = new SurfaceInfo();
				// SurfaceNumber selects which stored surface file supplies the segment size when
				// no surface is active.
				int surfaceNumber = model.SetupParameters["SurfaceNumber"].ValueInt32;
				surfaceInfo.Path =
					project.StorageFolder.Device.DevicePath + project.StorageFolder.FullPath + "\\Surfaces\\" +
					SurfaceInfo.FileName(surfaceNumber);
				// ReadXML has to run before SegmentWidth and SegmentHeight are read, since the new
				// SurfaceInfo holds no dimensions until then.
				surfaceInfo.ReadXML();
				// Named volume but computed as segment width times height, the area used for sound
				// power.
				volume = surfaceInfo.SegmentWidth * surfaceInfo.SegmentHeight;
			} else {
				// For example, a segment of 0.5 by 0.4 gives 0.2, the area that
				// CalculateSoundPowerCPB uses to scale intensity to sound power.
				volume = currentSegments.SegmentWidth * currentSegments.SegmentHeight;
			}
			// Octave and third-octave layouts keep separate excluded-band settings. The bool array
			// read here is passed to every broadband and status call.
			string excludedBandsParameterName = full_octave ? "OctExcludedBands" : "ExcludedBands";
			bool[] excluded_bands = (bool[]) model.SetupParameters[excludedBandsParameterName].Value;
			SIGradeType grade = (SIGradeType) model.SetupParameters["Grade"].Value;
			// The bias error factor depends only on grade and is used only by
			// CalculateDynamicCapabilityCPB.
			int correction = SICalculation.BiasErrorFactor(grade);
			SIStandard standard = (SIStandard) model.SetupParameters["Standard"].Value;

			short pressureZ, pressureA;
			// Broadband intensity, PI index and sound power use two-element arrays; only element 0
			// of soundPowerA is read in this file. Pressure arrays have one entry per band and the
			// other CPB arrays have two.
			short[] intensityZ = new short[2];
			short[] intensityA = new short[2];
			short[] soundPowerZ = new short[2];
			short[] soundPowerA = new short[2];
			short[] piZ = new short[2];
			short[] piA = new short[2];
			// CPB arrays of length 2 * no_bands hold two values per band, while pressure and
			// dynamic capability hold one.
			short[] pressureCPBA = new short[no_bands];
			short[] intensityCPBA = new short[2 * no_bands];
			short[] soundPowerCPBZ = new short[2 * no_bands];
			short[] soundPowerCPBA = new short[2 * no_bands];
			short[] piIndexCPB = new short[2 * no_bands];
			short[] dynamicCapability = new short[no_bands];
			short[] statusCPB;
			// Broadband pressures are summed from the CPB pressure with the excluded bands left
			// out. They have to exist before the broadband PI calls below.
			SICalculation.CalculatePressureBroadBand(a_weighting, no_bands, excluded_bands, pressureCpbZ, out pressureZ,
			                                         out pressureA);
			SICalculation.CalculateIntensityBroadBand(a_weighting, no_bands, excluded_bands, intensityCpbZ, intensityZ,
			                                          intensityA);
			// The per-band PI index comparing pressure with intensity is needed later by
			// SetDynamicCapabilityStatusCPB.
			SICalculation.CalculatePIIndexCPB(no_bands, pressureCpbZ, intensityCpbZ, piIndexCPB);
			// The broadband PI index is computed separately for Z and A from the broadband
			// pressure and intensity, so it must follow both broadband calls above.
			SICalculation.CalculatePIIndexBroadBand(pressureZ, intensityZ, piZ);
			SICalculation.CalculatePIIndexBroadBand(pressureA, intensityA, piA);
			SICalculation.CalculatePressureAweigtingCPB(a_weighting, no_bands, pressureCpbZ, pressureCPBA);
			SICalculation.CalculateIntensityAweigtingCPB(a_weighting, no_bands, intensityCpbZ, intensityCPBA);
			// Sound power per band is intensity scaled by the segment area computed above.
			SICalculation.CalculateSoundPowerCPB(no_bands, volume, intensityCpbZ, soundPowerCPBZ);
			SICalculation.CalculateSoundPowerCPB(no_bands, volume, intensityCPBA, soundPowerCPBA);
			// Broadband sound power is summed from the Z CPB sound power. It yields both
			// soundPowerZ and soundPowerA, whose element 0 feeds the A status checks.
			SICalculation.CalculateSoundPowerBroadBand(a_weighting, no_bands, excluded_bands, soundPowerCPBZ, soundPowerZ,
			                                           soundPowerA);
			// statusCPB is created here and then each Set call below adds its flags into the same
			// array, so the order only matters for calls that read earlier flags.
			SICalculation.SetExcludedBandsStatusCPB(no_bands, excluded_bands, statusCPB = new short[no_bands]);
			// The copied-data flags come from the raw segment status, and the overload flags from
			// the latched overload bit.
			SICalculation.SetCopiedDataStatusCPB(no_bands, status, statusCPB);
			SICalculation.SetLatchedOverloadStatusCPB(no_bands, latchedOverload, statusCPB);
			// Dynamic capability per band comes from the residual PI index and the grade's bias
			// correction.
			SICalculation.CalculateDynamicCapabilityCPB(no_bands, correction, residualPiIndexCpb, dynamicCapability);
			// Dynamic capability status depends on both the dynamic capability just calculated and
			// the PI index from above, so it must follow both.
			SICalculation.SetDynamicCapabilityStatusCPB(no_bands, dynamicCapability, piIndexCPB, statusCPB);
			// The scan-time check receives the per-scan seconds prepared by the caller, where
			// 32767 marks a scan that must not be judged too short.
			SICalculation.SetScanTimeTooShortStatusCPB(full_octave, standard, no_bands, elapsed_time_scan1,
			                                           elapsed_time_scan2, statusCPB);
			// Repeatability per band is judged from the scan difference data against limits that
			// depend on octave mode, grade and standard.
			SICalculation.SetRepeatabilityStatusCPB(full_octave, grade, standard, no_bands, differenceCpb, statusCPB);
			// The underrange check combines the measurement conditions (duration, spacer,
			// transducer type, windscreen, range, temperature, pressure) with the raw CPB pressure
			// and intensity.
			SICalculation.SetUnderrangeStatus(full_octave, no_bands, elapsed_time, spacer, transducer_type,
			                                  wind_screen_correction, low_range, ambient_temperature,
			                                  ambient_pressure, pressureCpbZ, intensityCpbZ, statusCPB);
			// The limits are returned for display with the results and do not change any status
			// here.
			short[] repeatabilityLimitsCpb = SICalculation.RepeatabilityLimitsCPB(full_octave, grade, standard);
			short repeatabilityLimitsA = SICalculation.RepeatabilityLimitsA(grade, standard);

			short statusBroadbandZ;
			short statusBroadbandA;
			// The broadband Z status is reduced from statusCPB, so it must run after every
			// per-band flag above has been set.
			SICalculation.SetStatusBroadbandZ(no_bands, excluded_bands, statusCPB, out statusBroadbandZ);
			// soundPowerA[0] is the broadband A-weighted sound power used for the A status and
			// high-level checks.
			SICalculation.SetStatusBroadbandA(standard, no_bands, excluded_bands, soundPowerA[0], soundPowerCPBA,
			                                  statusCPB, out statusBroadbandA);
			// High levels outside the range can only add to the A status, which is passed by ref
			// after SetStatusBroadbandA has produced it.
			SICalculation.SetHighLevelsOutsideStatus(full_octave, standard, no_bands, soundPowerCPBA, soundPowerA[0],
			                                         ref statusBroadbandA);
			// The broadband repeatability check uses the A-weighted scan difference and adds its
			// result to the A status last.
			SICalculation.SetRepeatabilityStatus(grade, standard, differenceA, ref statusBroadbandA);
			// Only references are copied; the arrays were created in this call, so the results
			// hold them alone.
			results.statusCpb = statusCPB;
			results.statusBroadbandZ = statusBroadbandZ;
			results.statusBroadbandA = statusBroadbandA;
			results.pressureZ = pressureZ;
			results.pressureA = pressureA;
			results.intensityZ = intensityZ;
			results.intensityA = intensityA;
			results.piIndexCpb = piIndexCPB;
			results.piIndexZ = piZ;
			results.piIndexA = piA;
			results.pressureCpbA = pressureCPBA;
			results.intensityCpbA = intensityCPBA;
			results.soundPowerZ = soundPowerZ;
			results.soundPowerA = soundPowerA;
			results.soundPowerCpbZ = soundPowerCPBZ;
			results.soundPowerCpbA = soundPowerCPBA;
			results.dynamicCapability = dynamicCapability;
			results.repeatabilityLimitCpb = repeatabilityLimitsCpb;
			results.repeatabilityLimitA = repeatabilityLimitsA;
		}

		#endregion

		#region Surface

		/// <summary>
		/// Calculates the surface views that are calculated based on the values that are in the model
		/// </summary>
		/// <param name="model"></param>
		public static void UpdateSoundPowerSurface(IModel model, SurfaceInfo segments) {
			// The surface's own axis is preferred; without it the axis of IntensityCPBLZeq is
			// used, and the method does nothing if neither exists.
			IDescriptor cpbAxis = (segments != null) ? segments.AxisDescriptor : null;
			// This fallback lets the surface view be refreshed without a surface object. In that
			// case no segment is visited, allCells stays false, and the surface outputs are reset
			// with the live axis.
			if (cpbAxis == null) {
				IParameter intensityCpbZ = model.OutputParameters["IntensityCPBLZeq"];
				if (intensityCpbZ == null)
					return;
				cpbAxis = intensityCpbZ.Descriptors[AxisDescriptor.DescriptorType];
				if (cpbAxis == null)
					return;
			}
			AxisDescriptor axis = (AxisDescriptor) cpbAxis;
			// Octave mode and band count follow the chosen axis, so every array below matches the
			// surface's band layout.
			bool full_octave = (axis.Delta == 1);
			int no_bands = axis.Count;

			short[] a_weighting = full_octave
			                      	? SICalculation.aWeightingOctave
			                      	: SICalculation.aWeightingThirdOctave;
			string excludedBandsParameterName = full_octave ? "OctExcludedBands" : "ExcludedBands";
			bool[] excluded_bands = (bool[]) model.SetupParameters[excludedBandsParameterName].Value;
			SIGradeType grade = (SIGradeType) model.SetupParameters["Grade"].Value;
			int correction = SICalculation.BiasErrorFactor(grade);
			SIStandard standard = (SIStandard) model.SetupParameters["Standard"].Value;

			short[] temporalVariabilityCpb;
			temporalVariabilityCpb = new short[no_bands];
			// Temporal variability is read when defined, though only the total calculation later
			// uses it.
			if (!model.OutputParameters["TemporalVariabilityCPB"].Undefined) {
				temporalVariabilityCpb = (short[]) model.OutputParameters["TemporalVariabilityCPB"].Value;
			}
			short statusBroadBandZ;
			short statusBroadBandA;

			short pressureZ, pressureA;
			short[] intensityZ = new short[2];
			short[] intensityA = new short[2];
			short[] piZ = new short[2];
			short[] piA = new short[2];
			short[] soundPowerZ = new short[2];
			short[] soundPowerA = new short[2];
			// Working and output arrays are sized from the axis. Pressure and dynamic capability
			// have one entry per band, and the other CPB quantities have two.
			short[] pressureCPBZ = new short[no_bands];
			short[] pressureCPBA = new short[no_bands];
			short[] intensityCPBZ = new short[2 * no_bands];
			short[] intensityCPBA = new short[2 * no_bands];
			short[] piIndexCPB = new short[2 * no_bands];
			short[] residualPiIndexCPB = new short[2 * no_bands];
			short[] dynamicCapabilityCpb = new short[no_bands];
			short[] soundPowerCPBZ = new short[2 * no_bands];
			short[] soundPowerCPBA = new short[2 * no_bands];
			// Dose accumulators start at zero, and each usable segment adds its contribution. They
			// are converted back to dB once, after the grid loop.
			double[] pressureDoseAverageCpbZ = new double[no_bands];
			double[] intensityDoseAverageCpbZ = new double[no_bands];
			double[] intensityAbsDoseAverageCpbZ = new double[no_bands];
			double[] piIndexDoseAverageCpb = new double[no_bands];
			double[] soundPowerDoseAverageCpbZ = new double[no_bands];
			double[] soundPowerDoseAverageCpbA = new double[no_bands];

			short[] statusCpb = new short[no_bands];
			// repeatabilityBroadband is sum of repeatability from each segment
			short repeatabilityBroadband = 0;
			// Counts the segments that contributed. It is the divisor for the averaged quantities
			// and the multiplier of the per-segment area.
			int scannedSegments = 0;
			bool allCells = false;

			double volume = 0;
			if (segments != null) {
				// Every segment in a surface has the same size, so one area serves the whole grid.
				volume = segments.SegmentWidth * segments.SegmentHeight;
				// The grid is walked row by row. Cells may be null, which the check below skips.
				for (int i = 0; i < segments.Rows; ++i) {
					for (int j = 0; j < segments.Columns; ++j) {
						ISegmentInfo segment = segments[i, j];
						// Only segments with bit 128 clear and CPB intensity present are averaged;
						// allCells becomes true on the first such segment, so an all-skipped
						// surface resets the surface outputs.
						if (segment != null && (segment.Status & 128) == 0 && segment.IntensityCPBZ != null) {
							allCells = true;
							short status = segment.Status;
							short[] pressureCpbZ = segment.PressureCPBZ;
							short[] intensityCpbZ = segment.IntensityCPBZ;
							short[] residualPiIndexCpb = segment.ResidualPiIndexCPB;
							short[] differenceCpb = segment.DifferenceCPB;
							short differenceA = segment.DifferenceA;
							bool latchedOverload = segment.PersistentOverload;
							TimeSpan elapsedTime = segment.ElapsedTime;
							// Times are truncated to whole seconds, and the single-scan case is
							// handled exactly as in UpdateParameters.
							short segment_elapsed_time = (short) elapsedTime.TotalSeconds;
							short segment_elapsed_time1 = (short) segment.ElapsedTimeScan1.TotalSeconds;
							short segment_elapsed_time2;
							if (segment_elapsed_time1 == 0) {
								segment_elapsed_time1 = segment_elapsed_time;
								segment_elapsed_time2 = (short) 32767;
							} else {
								segment_elapsed_time2 = (short) (segment_elapsed_time - segment_elapsed_time1);
							}
							// add scan at this segment
							++scannedSegments;

							// The pressure dose also takes the standard and the segment area,
							// unlike the intensity doses.
							SICalculation.CalculatePressureDoseCPB(standard, volume, no_bands, pressureDoseAverageCpbZ,
							                                       pressureCpbZ);
							SICalculation.CalculateIntensityDoseCPB(no_bands, intensityDoseAverageCpbZ, intensityCpbZ);
							SICalculation.CalculateIntensityAbsDoseCPB(no_bands, intensityAbsDoseAverageCpbZ, intensityCpbZ);
							// The residual PI index is accumulated with the same dose routine as
							// intensity and is averaged over scannedSegments later.
							SICalculation.CalculateIntensityDoseCPB(no_bands, piIndexDoseAverageCpb, residualPiIndexCpb);
							// soundPowerCPBZ serves as per-segment scratch here. The final dB
							// conversion after the loop overwrites it with the surface total.
							SICalculation.CalculateSoundPowerCPB(no_bands, volume, intensityCpbZ, soundPowerCPBZ);
							SICalculation.CalculateSoundPowerDoseCPB(no_bands, soundPowerDoseAverageCpbZ, soundPowerCPBZ);
							// The absolute sound power dose is collected in
							// soundPowerDoseAverageCpbA. It is later passed as the power dose to
							// the intensity average.
							SICalculation.CalculateSoundPowerAbsDoseCPB(no_bands, soundPowerDoseAverageCpbA, soundPowerCPBZ);
							// Status flags are ORed into one array across all segments, so a flag
							// from any segment marks the surface.
							SICalculation.SetExcludedBandsStatusCPB(no_bands, excluded_bands, statusCpb);
							SICalculation.SetCopiedDataStatusCPB(no_bands, status, statusCpb);
							SICalculation.SetLatchedOverloadStatusCPB(no_bands, latchedOverload, statusCpb);
							SICalculation.SetScanTimeTooShortStatusCPB(full_octave, standard, no_bands,
							                                           segment_elapsed_time1, segment_elapsed_time2,
							                                           statusCpb);
							// set statusCpb into single scan
							SICalculation.SetRepeatabilityStatusCPB(full_octave, grade, standard, no_bands,
							                                        differenceCpb, statusCpb);
							// repeatability is accumulated segment by segment
							SICalculation.SetRepeatabilityStatus(grade, standard, differenceA, ref repeatabilityBroadband);
						}
					}
				}
			}
			// True once any segment passed the filter, which also means scannedSegments is at
			// least 1. The averages below therefore never divide by zero.
			if (allCells) {
				// The pressure dose is averaged over the summed area, width times height times
				// segment count; for example 0.5 by 0.4 with 6 segments gives 1.2.
				SICalculation.CalculateAvgPressureDBFromDoseCPB(standard, volume * scannedSegments, no_bands,
				                                                scannedSegments, pressureDoseAverageCpbZ, pressureCPBZ);
				// A-weighting is applied to the averaged Z pressure, so it must follow the
				// average.
				SICalculation.CalculatePressureAweigtingCPB(a_weighting, no_bands, pressureCPBZ, pressureCPBA);
				// Averaged intensity comes from the absolute intensity dose together with the
				// summed power dose, over the total scanned area.
				SICalculation.CalculateAvgIntensityDBFromDoseCPB(standard, no_bands, scannedSegments,
				                                                 volume*scannedSegments, intensityAbsDoseAverageCpbZ,
				                                                 soundPowerDoseAverageCpbZ, intensityCPBZ);
				SICalculation.CalculateIntensityAweigtingCPB(a_weighting, no_bands, intensityCPBZ, intensityCPBA);
				// The residual PI index is averaged over the scanned segments, unlike sound power,
				// which is summed.
				SICalculation.CalculateDBFromDoseCPB(no_bands, scannedSegments, piIndexDoseAverageCpb, residualPiIndexCPB);
				// Sound power doses are sums of power, not averages, so the count passed is 1
				// rather than the segment count.
				SICalculation.CalculateDBFromDoseCPB(no_bands, 1, soundPowerDoseAverageCpbZ, soundPowerCPBZ);
				// The A-weighted CPB sound power is derived from the summed Z power with the
				// intensity weighting routine, which the two-value CPB layout of sound power
				// allows.
				SICalculation.CalculateIntensityAweigtingCPB(a_weighting, no_bands, soundPowerCPBZ, soundPowerCPBA);
				SICalculation.CalculatePressureBroadBand(a_weighting, no_bands, excluded_bands, pressureCPBZ, out pressureZ,
				                                         out pressureA);
				SICalculation.CalculateIntensityBroadBand(a_weighting, no_bands, excluded_bands, intensityCPBZ, intensityZ,
				                                          intensityA);
				// Broadband sound power uses the intensity broadband routine on the surface's CPB
				// sound power.
				SICalculation.CalculateIntensityBroadBand(a_weighting, no_bands, excluded_bands, soundPowerCPBZ,
				                                          soundPowerZ, soundPowerA);
				SICalculation.CalculatePIIndexCPB(no_bands, pressureCPBZ, intensityCPBZ, piIndexCPB);
				SICalculation.CalculatePIIndexBroadBand(pressureZ, intensityZ, piZ);
				SICalculation.CalculatePIIndexBroadBand(pressureA, intensityA, piA);
				// The PI index per band is computed a second time with the same inputs, giving the
				// same result.
				SICalculation.CalculatePIIndexCPB(no_bands, pressureCPBZ, intensityCPBZ, piIndexCPB);
				// Dynamic capability is recomputed from the averaged residual PI index, and its
				// status is then compared against the surface PI index.
				SICalculation.CalculateDynamicCapabilityCPB(no_bands, correction, residualPiIndexCPB,
				                                            dynamicCapabilityCpb);
				SICalculation.SetDynamicCapabilityStatusCPB(no_bands, dynamicCapabilityCpb, piIndexCPB, statusCpb);
				// set StatusZ
				SICalculation.SetStatusBroadbandZ(no_bands, excluded_bands, statusCpb, out statusBroadBandZ);
				// set StatusA
				SICalculation.SetStatusBroadbandA(standard, no_bands, excluded_bands, soundPowerA[0], soundPowerCPBA,
				                                  statusCpb, out statusBroadBandA);
				SICalculation.SetHighLevelsOutsideStatus(full_octave, standard, no_bands, soundPowerCPBA, soundPowerA[0],
				                                         ref statusBroadBandA);
				// add repeatabilityBroadband here to statusBroadBandA
				statusBroadBandA |= repeatabilityBroadband;
				IParameter param;
				// Surface statuses and levels are written together. CPB outputs first get the
				// surface axis, so the values and bands agree.
				param = model.OutputParameters["SurfaceStatusCPB"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = statusCpb;
				param = model.OutputParameters["SurfaceStatusZ"];
				param.Value = statusBroadBandZ;
				param = model.OutputParameters["SurfaceStatusA"];
				param.Value = statusBroadBandA;

				param = model.OutputParameters["SoundPowerSurfaceLZeq"];
				param.Value = soundPowerZ;
				param = model.OutputParameters["SoundPowerSurfaceLAeq"];
				param.Value = soundPowerA;
				param = model.OutputParameters["SoundPowerSurfaceCPBLZeq"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = soundPowerCPBZ;
				param = model.OutputParameters["SoundPowerSurfaceCPBLAeq"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = soundPowerCPBA;
				param = model.OutputParameters["PressureSurfaceLZeq"];
				param.Value = pressureZ;
				param = model.OutputParameters["PressureSurfaceLAeq"];
				param.Value = pressureA;
				param = model.OutputParameters["IntensitySurfaceLZeq"];
				param.Value = intensityZ;
				param = model.OutputParameters["IntensitySurfaceLAeq"];
				param.Value = intensityA;
				param = model.OutputParameters["PIIndexSurfaceLZeq"];
				param.Value = piZ;
				param = model.OutputParameters["PIIndexSurfaceLAeq"];
				param.Value = piA;
				param = model.OutputParameters["PressureSurfaceCPBLZeq"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = pressureCPBZ;
				param = model.OutputParameters["PressureSurfaceCPBLAeq"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = pressureCPBA;
				param = model.OutputParameters["IntensitySurfaceCPBLZeq"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = intensityCPBZ;
				param = model.OutputParameters["IntensitySurfaceCPBLAeq"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = intensityCPBA;
				param = model.OutputParameters["PIIndexSurfaceCPBLeq"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = piIndexCPB;
				param = model.OutputParameters["DynamicCapabilitySurfaceCPB"];
				ReplaceDescriptor(param, cpbAxis);
				param.Value = dynamicCapabilityCpb;
			} else {
				// With no usable segment the surface outputs become undefined but keep the current
				// axis.
				ResetSurfaceParameters(model, cpbAxis);
			}
		}

		/// <summary>
		/// Marks every surface output written by UpdateSoundPowerSurface as undefined and gives the
		/// CPB ones the given axis. With a null descriptor the existing axes are kept, as
		/// ReplaceDescriptor does nothing.
		/// </summary>
		static void ResetSurfaceParameters(IModel model, IDescriptor newDescriptor) {
			model.OutputParameters["SoundPowerSurfaceLZeq"].Undefined = true;
			model.OutputParameters["SoundPowerSurfaceLAeq"].Undefined = true;
			IParameter param;
			param = model.OutputParameters["SoundPowerSurfaceCPBLZeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["SoundPowerSurfaceCPBLAeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["SurfaceStatusCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			model.OutputParameters["SurfaceStatusZ"].Undefined = true;
			model.OutputParameters["SurfaceStatusA"].Undefined = true;
			model.OutputParameters["PressureSurfaceLZeq"].Undefined = true;
			model.OutputParameters["PressureSurfaceLAeq"].Undefined = true;
			model.OutputParameters["IntensitySurfaceLZeq"].Undefined = true;
			model.OutputParameters["IntensitySurfaceLAeq"].Undefined = true;
			model.OutputParameters["PIIndexSurfaceLZeq"].Undefined = true;
			model.OutputParameters["PIIndexSurfaceLAeq"].Undefined = true;
			param = model.OutputParameters["PressureSurfaceCPBLZeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["PressureSurfaceCPBLAeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["IntensitySurfaceCPBLZeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["IntensitySurfaceCPBLAeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["PIIndexSurfaceCPBLeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["DynamicCapabilitySurfaceCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
		}

		/// <summary>
		/// Works through a list of surfaces. For each surface it turns usable segments into doses,
		/// converts them into per-surface results stored on the SurfaceInfo, and adds the doses
		/// into totals if the surface is included. The per-surface accumulators are then zeroed for
		/// the next surface. After the list it derives the overall levels, extraneous noise, field
		/// non-uniformity, temporal variability and, for ISO9614_2, convergence flags, and writes
		/// the All and Total outputs or resets them when nothing was included.
		/// </summary>
		public static void UpdateSoundPowerAll(IModel model, ArrayList totalSurfaceInfos, IDescriptor newDescriptor) {
			// Without a descriptor the axis of IntensityCPBLZeq is used; if that is missing the
			// totals are left untouched.
			if (newDescriptor == null) {
				IParameter intensityCpbZParameter = model.OutputParameters["IntensityCPBLZeq"];
				if (intensityCpbZParameter == null)
					return;
				newDescriptor = intensityCpbZParameter.Descriptors[AxisDescriptor.DescriptorType];
				if (newDescriptor == null)
					return;
			}
			AxisDescriptor axis = (AxisDescriptor) newDescriptor;
			bool full_octave = (axis.Delta == 1);
			// Band count and octave mode come from the axis used for every total output, so all
			// surfaces are assumed to share that band layout.
			int no_bands = axis.Count;
			// get the excluded bands and the records
			short[] a_weighting = full_octave
			                      	? SICalculation.aWeightingOctave
			                      	: SICalculation.aWeightingThirdOctave;
			string excludedBandsParameterName = full_octave ? "OctExcludedBands" : "ExcludedBands";
			bool[] excluded_bands = (bool[]) model.SetupParameters[excludedBandsParameterName].Value;
			SIGradeType grade = (SIGradeType) model.SetupParameters["Grade"].Value;
			int correction = SICalculation.BiasErrorFactor(grade);
			SIStandard standard = (SIStandard) model.SetupParameters["Standard"].Value;

			short[] temporalVariabilityCpb;
			// When the temporal variability parameter is undefined, an all-zero array of the band
			// count is passed to the temporal variability status call.
			temporalVariabilityCpb = new short[no_bands];
			if (!model.OutputParameters["TemporalVariabilityCPB"].Undefined) {
				temporalVariabilityCpb = (short[]) model.OutputParameters["TemporalVariabilityCPB"].Value;
			}
			short pressureZ, pressureA;
			short[] intensityZ = new short[2];
			short[] intensityA = new short[2];
			short[] piZ = new short[2];
			short[] piA = new short[2];
			short[] soundPowerZ = new short[2];
			short[] soundPowerA = new short[2];
			short fieldNonUniformityA;
			short[] pressureCpbZ = new short[no_bands];
			short[] pressureCpbA = new short[no_bands];
			short[] intensityCpbZ = new short[2 * no_bands];
			short[] intensityCpbA = new short[2 * no_bands];
			short[] piCpbZ = new short[2 * no_bands];
			short[] residualPiIndexCpb = new short[2 * no_bands];
			short[] dynamicCapabilityCpb = new short[no_bands];
			short[] soundPowerCpbZ = new short[2 * no_bands];
			short[] soundPowerCpbA = new short[2 * no_bands];
			// Filled only in the totals step, from the signed and absolute intensity doses and the
			// power doses summed over included surfaces.
			short[] extraneousNoiseCpb = new short[no_bands];
			// dose averages of the current surface
			double[] pressureDoseAverageCpbZ = new double[no_bands];
			double[] intensityDoseAverageCpbZ = new double[no_bands];
			double[] intensityAbsDoseAverageCpbZ = new double[no_bands];
			double[] piIndexDoseAverageCpb = new double[no_bands];
			double[] soundPowerDoseAverageCpbZ = new double[no_bands];
			double[] soundPowerDoseAverageCpbA = new double[no_bands];
			// dose sums of all included surfaces
			double[] pressureDoseTotalCpb = new double[no_bands];
			double[] intensityDoseTotalCpb = new double[no_bands];
			double[] intensityAbsDoseTotalCpb = new double[no_bands];
			double[] piIndexDoseTotalCpb = new double[no_bands];
			double[] soundPowerDoseTotalCpbZ = new double[no_bands];
			double[] soundPowerDoseTotalCpbA = new double[no_bands];
			// Used only for ECMA160 and ISO9614_2. They collect per-segment repeatability results
			// so that RemoveRepeatabilityStatusCPB can adjust the total CPB status at the end.
			double[] repeatabilityLastSegment = new double[no_bands];
			double[] repeatabilityAccumulated = new double[no_bands];
			// Updated by ref for each segment under ECMA160 and ISO9614_2, then passed to
			// RemoveRepeatabilityStatus to adjust the total A status.
			double repeatabilityMean = 0;
			double repeatabilitySum = 0;
			// One band power array is added for every usable segment of every non-null surface,
			// before the Excluded check. The field non-uniformity routines use its Count as their
			// segment count.
			ArrayList intensityPowers = new ArrayList();
			short[] fieldNonUniformityCpb = new short[no_bands];
			short statusBroadbandZ, statusBroadbandA;
			// statusCpb gathers one surface's flags and is zeroed after each surface, while
			// totalStatusCpb ORs the flags of the surfaces that are summed.
			short[] statusCpb = new short[no_bands];
			// repeatabilityBroadband is sum of repeatability from each segment
			short repeatabilityBroadband = 0;
			short totalStatusZ = 0;
			short totalStatusA = 0;
			short[] totalStatusCpb = new short[no_bands];
			short totalRepeatabilityBroadband = 0;
			int scannedSegments = 0;
			int totalScannedSegments = 0;
			double volume = 0;
			// Sum of area times segment count over the summed surfaces. For example, surfaces of
			// 0.2 area with 6 and 4 usable segments give 1.2 + 0.8 = 2.0.
			double totalVolume = 0;
			if (totalSurfaceInfos != null) {
				// The loop index neln matters beyond iteration: under ISO9614_2 only odd indices
				// are summed into the totals.
				for (int neln = 0; neln < totalSurfaceInfos.Count; ++neln) {
					// Entries must be SurfaceInfo or null, since the cast fails on any other type.
					SurfaceInfo segments = (SurfaceInfo) totalSurfaceInfos[neln];
					// A null surface keeps the previous surface's volume; with scannedSegments
					// still zero it is skipped and adds nothing.
					if (segments != null)
						volume = segments.SegmentHeight*segments.SegmentWidth;

					if (segments != null) {
						for (int i = 0; i < segments.Rows; ++i) {
							for (int j = 0; j < segments.Columns; ++j) {
								ISegmentInfo segment = segments[i, j];
								// Segments with status bit 128 set, or without CPB intensity, are
								// skipped and contribute neither dose nor segment count.
								if (segment != null && (segment.Status & 128) == 0 && segment.IntensityCPBZ != null) {
									// Per-segment processing matches UpdateSoundPowerSurface,
									// including the truncated seconds and the 32767 single-scan
									// rule.
									short status = segment.Status;
									short[] pressureLastSegmentZ = segment.PressureCPBZ;
									short[] intensityLastSegmentZ = segment.IntensityCPBZ;
									short[] residualPiIndexLastSegment = segment.ResidualPiIndexCPB;
									short[] differenceLastSegment = segment.DifferenceCPB;
									short differenceA = segment.DifferenceA;
									bool latchedOverload = segment.PersistentOverload;
									TimeSpan elapsedTime = segment.ElapsedTime;
									short segment_elapsed_time = (short) elapsedTime.TotalSeconds;
									short segment_elapsed_time1 = (short) segment.ElapsedTimeScan1.TotalSeconds;
									short segment_elapsed_time2;
									if (segment_elapsed_time1 == 0) {
										segment_elapsed_time1 = segment_elapsed_time;
										segment_elapsed_time2 = (short) 32767;
									} else {
										segment_elapsed_time2 = (short) (segment_elapsed_time - segment_elapsed_time1);
									}
									// add scan at this segment
									++scannedSegments;

									// The dose routines add into the per-surface accumulators,
									// which are zeroed only after the surface's results are
									// stored.
									SICalculation.CalculatePressureDoseCPB(standard, volume, no_bands, pressureDoseAverageCpbZ,
									                                       pressureLastSegmentZ);
									SICalculation.CalculateIntensityDoseCPB(no_bands, intensityDoseAverageCpbZ,
									                                        intensityLastSegmentZ);
									SICalculation.CalculateIntensityAbsDoseCPB(no_bands, intensityAbsDoseAverageCpbZ,
									                                           intensityLastSegmentZ);
									SICalculation.CalculateIntensityDoseCPB(no_bands, piIndexDoseAverageCpb,
									                                        residualPiIndexLastSegment);
									// A fresh array per segment keeps its sound power separate for
									// the repeatability and intensity power logging below.
									short[] soundPowerLastSegmentZ = new short[2*no_bands];
									SICalculation.CalculateSoundPowerCPB(no_bands, volume, intensityLastSegmentZ,
									                                     soundPowerLastSegmentZ);
									SICalculation.CalculateSoundPowerDoseCPB(no_bands, soundPowerDoseAverageCpbZ,
									                                         soundPowerLastSegmentZ);
									SICalculation.CalculateSoundPowerAbsDoseCPB(no_bands, soundPowerDoseAverageCpbA,
									                                            soundPowerLastSegmentZ);
									SICalculation.SetExcludedBandsStatusCPB(no_bands, excluded_bands, statusCpb);
									SICalculation.SetCopiedDataStatusCPB(no_bands, status, statusCpb);
									SICalculation.SetLatchedOverloadStatusCPB(no_bands, latchedOverload, statusCpb);
									SICalculation.SetScanTimeTooShortStatusCPB(full_octave, standard, no_bands,
									                                           segment_elapsed_time1, segment_elapsed_time2,
									                                           statusCpb);
									// calulate and set statusCpb into single scan, not cumulative
									if (standard == SIStandard.ECMA160 || standard == SIStandard.ISO9614_2) {
										//initialize
										short[] repeatabilityStatusCpb = new short[no_bands];
										// Within this block repeatability is judged for this
										// segment alone, into fresh arrays, so its flags do not
										// reach statusCpb. The outcome feeds
										// repeatabilityLastSegment, repeatabilityAccumulated and
										// the mean and sum used by the removal calls after the
										// loop.
										short repeatabilityStatus = 0;
										// The intensity broadband routine is applied to this
										// segment's sound power; intensityRepeatTest takes the
										// output position that receives A-weighted values
										// elsewhere.
										short[] soundPowerRepeatTest = new short[2];
										short[] intensityRepeatTest = new short[2];
										SICalculation.SetRepeatabilityStatusCPB(full_octave, grade, standard, no_bands,
										                                        differenceLastSegment, repeatabilityStatusCpb);
										SICalculation.SetRepeatabilityStatus(grade, standard, differenceA,
										                                     ref repeatabilityStatus);
										// soundpower
										SICalculation.CalculateRepeatabilitySoundPowerDoseCPB(no_bands,
										                                                      repeatabilityStatusCpb,
										                                                      repeatabilityLastSegment,
										                                                      repeatabilityAccumulated,
										                                                      soundPowerLastSegmentZ);
										// intensity
										SICalculation.CalculateIntensityBroadBand(a_weighting, no_bands, excluded_bands,
										                                          soundPowerLastSegmentZ, soundPowerRepeatTest,
										                                          intensityRepeatTest);
										// repeatabilityMean and repeatabilitySum are carried by
										// ref across every segment of every surface, not just the
										// current one.
										SICalculation.CalculateRepeatabilitySoundPowerDose(no_bands, repeatabilityStatus,
										                                                   ref repeatabilityMean,
										                                                   ref repeatabilitySum,
										                                                   intensityRepeatTest);
									}
									// Apart from the isolated check above, the segment's
									// repeatability flags are also ORed into the cumulative
									// per-surface status.
									SICalculation.SetRepeatabilityStatusCPB(full_octave, grade, standard, no_bands, differenceLastSegment,
									                                        statusCpb);
									// repeatabilityBroadband ORs the broadband repeatability
									// result over this surface's segments and is zeroed with the
									// other per-surface state.
									SICalculation.SetRepeatabilityStatus(grade, standard, differenceA, ref repeatabilityBroadband);
									// logs the band total power
									double[] intensityPower;
									// Each segment's band power is kept for field non-uniformity,
									// which needs the spread over all segments, not just the sum.
									SICalculation.CalculateIntensityPower(no_bands, intensityLastSegmentZ, out intensityPower);
									// The list outlives the surface loop and is read only in the
									// totals step.
									intensityPowers.Add(intensityPower);
								}
							}
						}
					}

					// End: For each segment loop

					//now for caluculation of dose average
					if (scannedSegments != 0) {
						// calculate from dose average CPB
						SICalculation.CalculateAvgPressureDBFromDoseCPB(standard, volume*scannedSegments, no_bands,
						                                                scannedSegments, pressureDoseAverageCpbZ, pressureCpbZ);
						// The per-surface conversion from doses to dB follows the same order as
						// UpdateSoundPowerSurface, using this surface's area times its segment
						// count.
						SICalculation.CalculatePressureAweigtingCPB(a_weighting, no_bands, pressureCpbZ, pressureCpbA);
						SICalculation.CalculateAvgIntensityDBFromDoseCPB(standard, no_bands, scannedSegments,
						                                                 volume*scannedSegments, intensityAbsDoseAverageCpbZ,
						                                                 soundPowerDoseAverageCpbZ, intensityCpbZ);
						SICalculation.CalculateIntensityAweigtingCPB(a_weighting, no_bands, intensityCpbZ, intensityCpbA);
						// The residual PI index is averaged over the segments, while the power
						// dose is converted with a count of 1 to give a sum.
						SICalculation.CalculateDBFromDoseCPB(no_bands, scannedSegments, piIndexDoseAverageCpb,
						                                     residualPiIndexCpb);
						SICalculation.CalculateDBFromDoseCPB(no_bands, 1, soundPowerDoseAverageCpbZ, soundPowerCpbZ);
						SICalculation.CalculateIntensityAweigtingCPB(a_weighting, no_bands, soundPowerCpbZ, soundPowerCpbA);
						SICalculation.CalculatePressureBroadBand(a_weighting, no_bands, excluded_bands, pressureCpbZ, out pressureZ,
						                                         out pressureA);
						SICalculation.CalculateIntensityBroadBand(a_weighting, no_bands, excluded_bands, intensityCpbZ, intensityZ,
						                                          intensityA);
						SICalculation.CalculateIntensityBroadBand(a_weighting, no_bands, excluded_bands, soundPowerCpbZ, soundPowerZ,
						                                          soundPowerA);
						// The per-band PI index must exist before SetDynamicCapabilityStatusCPB
						// compares it with dynamic capability.
						SICalculation.CalculatePIIndexCPB(no_bands, pressureCpbZ, intensityCpbZ, piCpbZ);
						SICalculation.CalculatePIIndexBroadBand(pressureZ, intensityZ, piZ);
						SICalculation.CalculatePIIndexBroadBand(pressureA, intensityA, piA);
						SICalculation.CalculateDynamicCapabilityCPB(no_bands, correction, residualPiIndexCpb,
						                                            dynamicCapabilityCpb);
						// Broadband statuses are reduced from statusCpb only after the dynamic
						// capability flags are added, so those flags affect them.
						SICalculation.SetDynamicCapabilityStatusCPB(no_bands, dynamicCapabilityCpb, piCpbZ, statusCpb);
						SICalculation.SetStatusBroadbandZ(no_bands, excluded_bands, statusCpb, out statusBroadbandZ);
						SICalculation.SetStatusBroadbandA(standard, no_bands, excluded_bands, soundPowerA[0], soundPowerCpbA,
						                                  statusCpb, out statusBroadbandA);
						SICalculation.SetHighLevelsOutsideStatus(full_octave, standard, no_bands, soundPowerCpbA, soundPowerA[0],
						                                         ref statusBroadbandA);
						// Bit 4 is cleared from the per-surface A status before the accumulated
						// repeatability bits are ORed in, so a repeatability flag set by the
						// broadband status calls is replaced by the one gathered segment by
						// segment.
						statusBroadbandA &= ~4;
						statusBroadbandA |= repeatabilityBroadband;
						// Excluded surfaces still get their own results but add nothing to the
						// totals.
						if (!segments.Excluded) {
							// with the convergence test only every second surface is summed up
							if (standard != SIStandard.ISO9614_2 || (standard == SIStandard.ISO9614_2 && neln % 2 == 1)) {
								// Each call adds the surface's dose array into the matching total.
								// Under ISO9614_2 with four surfaces, only indices 1 and 3 are
								// added; the others still get their own results below.
								SICalculation.CalculateDoseSum(no_bands, pressureDoseTotalCpb, pressureDoseAverageCpbZ);
								SICalculation.CalculateDoseSum(no_bands, intensityDoseTotalCpb, intensityDoseAverageCpbZ);
								SICalculation.CalculateDoseSum(no_bands, intensityAbsDoseTotalCpb, intensityAbsDoseAverageCpbZ);
								SICalculation.CalculateDoseSum(no_bands, piIndexDoseTotalCpb, piIndexDoseAverageCpb);
								SICalculation.CalculateDoseSum(no_bands, soundPowerDoseTotalCpbZ, soundPowerDoseAverageCpbZ);
								SICalculation.CalculateDoseSum(no_bands, soundPowerDoseTotalCpbA, soundPowerDoseAverageCpbA);
								SICalculation.OrSpectrumStatus(no_bands, totalStatusCpb, statusCpb);
								totalStatusZ |= statusBroadbandZ;
								totalStatusA |= statusBroadbandA;
								totalRepeatabilityBroadband |= repeatabilityBroadband;
								totalScannedSegments += scannedSegments;
								// Only summed surfaces add to the segment count and area, so the
								// totals are averaged over exactly the segments whose doses were
								// added.
								totalVolume += volume*scannedSegments;
							}
						}
						// Per-surface results are stored whether or not the surface is excluded or
						// summed.
						segments.PressureZ = pressureZ;
						segments.PressureA = pressureA;
						// The working arrays are reused and overwritten for the next surface and
						// for the overall total, so each surface stores its own clone rather than
						// a shared reference.
						segments.IntensityZ = (short[]) intensityZ.Clone();
						segments.IntensityA = (short[]) intensityA.Clone();
						segments.PIZ_Index = (short[]) piZ.Clone();
						segments.PIA_Index = (short[]) piA.Clone();
						segments.PowerZ = (short[]) soundPowerZ.Clone();
						segments.PowerA = (short[]) soundPowerA.Clone();
						segments.PressureCPBZ = (short[]) pressureCpbZ.Clone();
						segments.PressureCPBA = (short[]) pressureCpbA.Clone();
						segments.IntensityCPBZ = (short[]) intensityCpbZ.Clone();
						segments.IntensityCPBA = (short[]) intensityCpbA.Clone();
						segments.PICPB_Index = (short[]) piCpbZ.Clone();
						segments.PowerCPBZ = (short[]) soundPowerCpbZ.Clone();
						segments.PowerCPBA = (short[]) soundPowerCpbA.Clone();
						// Broadband statuses are value copies, while every array stored on the
						// surface is a clone.
						segments.StatusBroadbandZ = statusBroadbandZ;
						segments.StatusBroadbandA = statusBroadbandA;
						segments.StatusCPB = (short[]) statusCpb.Clone();
						segments.DynamicCapabilityCPB = (short[]) dynamicCapabilityCpb.Clone();

						// reset the variable so in next surface, we process again. ( not add to old ones)
						for (int index = 0; index < no_bands; ++index) {
							// The next surface's dose routines add into these arrays, so without
							// zeroing they would carry this surface's values into the next.
							pressureDoseAverageCpbZ[index] = 0;
							intensityDoseAverageCpbZ[index] = 0;
							intensityAbsDoseAverageCpbZ[index] = 0;
							piIndexDoseAverageCpb[index] = 0;
							soundPowerDoseAverageCpbZ[index] = 0;
							soundPowerDoseAverageCpbA[index] = 0;
							statusCpb[index] = 0;
						}
						// scannedSegments must return to zero here, otherwise the next surface
						// would divide its dose by a segment count that includes this surface's
						// segments.
						statusBroadbandZ = 0;
						statusBroadbandA = 0;
						repeatabilityBroadband = 0;
						scannedSegments = 0;
					} else if (segments != null) {
						// A surface without usable segments has its values cleared, with
						// short.MinValue as the unset pressure.
						segments.PressureZ = short.MinValue;
						segments.PressureA = short.MinValue;
						segments.IntensityZ = null;
						segments.IntensityA = null;
						segments.PIZ_Index = null;
						segments.PIA_Index = null;
						segments.PowerZ = null;
						segments.PowerA = null;
						segments.PressureCPBZ = null;
						segments.PressureCPBA = null;
						segments.IntensityCPBZ = null;
						segments.IntensityCPBA = null;
						segments.PICPB_Index = null;
						segments.PowerCPBZ = null;
						segments.PowerCPBA = null;
						// A surface with segments but none usable gets zero statuses and null
						// arrays, so it shows no results rather than stale ones.
						segments.StatusBroadbandZ = 0;
						segments.StatusBroadbandA = 0;
						segments.StatusCPB = null;
						segments.DynamicCapabilityCPB = null;
					}
				} // for next surface
			}

			// Totals exist only when some summed surface had a usable segment; otherwise
			// ResetTotalParameters runs with the same axis.
			if (totalScannedSegments != 0) {
				// The total pressure is averaged over every summed segment and the total area, for
				// example 10 segments over 2.0.
				SICalculation.CalculateAvgPressureDBFromDoseCPB(standard, totalVolume, no_bands, totalScannedSegments,
				                                                pressureDoseTotalCpb, pressureCpbZ);
				SICalculation.CalculatePressureAweigtingCPB(a_weighting, no_bands, pressureCpbZ, pressureCpbA);
				SICalculation.CalculateAvgIntensityDBFromDoseCPB(standard, no_bands, totalScannedSegments, totalVolume,
				                                                 intensityAbsDoseTotalCpb, soundPowerDoseTotalCpbZ,
				                                                 intensityCpbZ);
				SICalculation.CalculateIntensityAweigtingCPB(a_weighting, no_bands, intensityCpbZ, intensityCpbA);
				// The residual PI index dose is averaged over every segment counted in the
				// included surfaces.
				SICalculation.CalculateDBFromDoseCPB(no_bands, totalScannedSegments, piIndexDoseTotalCpb, residualPiIndexCpb);
				// Total sound power is the summed power dose of all included surfaces, hence a
				// divisor of 1.
				SICalculation.CalculateDBFromDoseCPB(no_bands, 1, soundPowerDoseTotalCpbZ, soundPowerCpbZ);
				SICalculation.CalculateIntensityAweigtingCPB(a_weighting, no_bands, soundPowerCpbZ, soundPowerCpbA);
				// Extraneous noise per band compares the signed and absolute intensity doses and
				// the Z and absolute power doses summed over the included surfaces.
				SICalculation.CalculateExtraneousNoiseCPB(standard, no_bands, intensityDoseTotalCpb,
				                                          intensityAbsDoseTotalCpb, soundPowerDoseTotalCpbZ,
				                                          soundPowerDoseTotalCpbA, extraneousNoiseCpb);
				SICalculation.CalculatePressureBroadBand(a_weighting, no_bands, excluded_bands, pressureCpbZ, out pressureZ,
				                                         out pressureA);
				SICalculation.CalculateIntensityBroadBand(a_weighting, no_bands, excluded_bands, intensityCpbZ, intensityZ,
				                                          intensityA);
				SICalculation.CalculatePIIndexCPB(no_bands, pressureCpbZ, intensityCpbZ, piCpbZ);
				SICalculation.CalculatePIIndexBroadBand(pressureZ, intensityZ, piZ);
				SICalculation.CalculatePIIndexBroadBand(pressureA, intensityA, piA);
				// field non uniformity
				double[] soundPowerIntensity;
				// The per-segment band powers are reduced to one A-weighted value per segment, and
				// the spread of those values gives the broadband field non-uniformity.
				SICalculation.CalculateDoseAfromIntensityList(a_weighting, no_bands, excluded_bands, intensityPowers,
				                                              out soundPowerIntensity);
				SICalculation.CalculateFieldNonUniformity(standard, soundPowerIntensity, out fieldNonUniformityA);
				// CPB
				SICalculation.CalculateDynamicCapabilityCPB(no_bands, correction, residualPiIndexCpb,
				                                            dynamicCapabilityCpb);
				// Dynamic capability bits gathered per surface are cleared and recomputed from the
				// combined total data.
				SICalculation.ClearDynamicCapabilityStatusCPB(no_bands, totalStatusCpb);
				SICalculation.SetDynamicCapabilityStatusCPB(no_bands, dynamicCapabilityCpb, piCpbZ, totalStatusCpb);
				// The extraneous noise and field non-uniformity flags are added to the total CPB
				// status after the dynamic capability flags are rebuilt.
				SICalculation.SetExtraneousNoiseStatusCPB(no_bands, extraneousNoiseCpb, totalStatusCpb);
				SICalculation.CalculateFieldNonUniformityCPB(standard, no_bands, intensityPowers, fieldNonUniformityCpb);
				SICalculation.SetFieldNonUniformityStatusCPB(standard, intensityPowers.Count, full_octave,
				                                             grade, no_bands, fieldNonUniformityCpb, totalStatusCpb);
				// The limits depend on the segment count taken from intensityPowers, as well as on
				// standard, octave mode and grade.
				short[] fieldNonUniformityLimitCpb = SICalculation.FieldNonUniformityLimitsCPB(standard,
				                                                                               intensityPowers.Count, full_octave, grade, no_bands);
				short fieldNonUniformityLimitA = SICalculation.FieldNonUniformityLimitsA(standard, intensityPowers.Count, grade);
				// Temporal variability flags use the stored values, or zeros when the parameter is
				// undefined.
				SICalculation.SetTemporalVariabilityStatusCPB(full_octave, no_bands, standard, temporalVariabilityCpb, totalStatusCpb);
				short[] temporalVariabilityLimitCpb = SICalculation.TemporalVariabilityLimitCPB(full_octave, standard);
				// Only ISO9614_3 uses the paired-surface convergence index, which adds its bits
				// into totalStatusCpb before the broadband status is derived.
				if (standard == SIStandard.ISO9614_2) {
					// calculate the convergence index.
					UpdateCovergenceIndex(model, totalSurfaceInfos, totalStatusCpb);
				}
				// SOUNDPOWERALL
				SICalculation.CalculateSoundPowerBroadBandTotal(a_weighting, no_bands, standard, excluded_bands,
				                                                totalStatusCpb, soundPowerCpbZ, soundPowerZ, soundPowerA);
				// Broadband statuses are derived from totalStatusCpb only after every CPB flag,
				// including convergence bits under ISO9614_2, is in place.
				SICalculation.SetStatusBroadbandZ(no_bands, excluded_bands, totalStatusCpb, out totalStatusZ);
				SICalculation.SetStatusBroadbandA(standard, no_bands, excluded_bands, soundPowerA[0], soundPowerCpbA,
				                                  totalStatusCpb, out totalStatusA);
				// The field non-uniformity and high-level checks can only add bits to the total A
				// status, which is passed by ref.
				SICalculation.SetFieldNonUniformityStatus(standard, intensityPowers.Count, grade, fieldNonUniformityA, ref totalStatusA);
				SICalculation.SetHighLevelsOutsideStatus(full_octave, standard, no_bands, soundPowerCpbA, soundPowerA[0],
				                                         ref totalStatusA);
				// As for each surface, bit 4 is cleared and replaced by the repeatability bits
				// ORed across the included surfaces, so the total A status carries only the
				// accumulated repeatability result.
				totalStatusA &= ~4;
				totalStatusA |= totalRepeatabilityBroadband;
				if (standard == SIStandard.ECMA160 || standard == SIStandard.ISO9614_2) {
					// remove individual segment repeatability status as these are individually saved in segment info
					SICalculation.RemoveRepeatabilityStatusCPB(no_bands, repeatabilityLastSegment, repeatabilityAccumulated,
					                                           totalStatusCpb);
					SICalculation.RemoveRepeatabilityStatus(no_bands, repeatabilityMean, repeatabilitySum,
					                                        ref totalStatusA);
				}
				IParameter param;
				// All total outputs are written in one pass. Every CPB one first gets
				// newDescriptor, so the band axis matches the arrays built from it.
				param = model.OutputParameters["TotalStatusCPB"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = totalStatusCpb;
				param = model.OutputParameters["TotalStatusZ"];
				param.Value = totalStatusZ;
				param = model.OutputParameters["TotalStatusA"];
				param.Value = totalStatusA;

				param = model.OutputParameters["SoundPowerAllLZeq"];
				param.Value = soundPowerZ;
				param = model.OutputParameters["SoundPowerAllLAeq"];
				param.Value = soundPowerA;
				param = model.OutputParameters["FieldNonUniformityA"];
				param.Value = fieldNonUniformityA;
				param = model.OutputParameters["ExtNoiseCPB"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = extraneousNoiseCpb;

				param = model.OutputParameters["SoundPowerAllCPBLZeq"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = soundPowerCpbZ;
				param = model.OutputParameters["SoundPowerAllCPBLAeq"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = soundPowerCpbA;
				param = model.OutputParameters["PressureAllLZeq"];
				param.Value = pressureZ;
				param = model.OutputParameters["PressureAllLAeq"];
				param.Value = pressureA;
				param = model.OutputParameters["IntensityAllLZeq"];
				param.Value = intensityZ;
				param = model.OutputParameters["IntensityAllLAeq"];
				param.Value = intensityA;
				param = model.OutputParameters["PIIndexAllLZeq"];
				param.Value = piZ;
				param = model.OutputParameters["PIIndexAllLAeq"];
				param.Value = piA;
				param = model.OutputParameters["PressureAllCPBLZeq"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = pressureCpbZ;
				param = model.OutputParameters["PressureAllCPBLAeq"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = pressureCpbA;
				param = model.OutputParameters["IntensityAllCPBLZeq"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = intensityCpbZ;
				param = model.OutputParameters["IntensityAllCPBLAeq"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = intensityCpbA;
				param = model.OutputParameters["PIIndexAllCPBLeq"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = piCpbZ;
				param = model.OutputParameters["DynamicCapabilityAllCPB"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = dynamicCapabilityCpb;
				param = model.OutputParameters["FieldNonUniformityCPB"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = fieldNonUniformityCpb;
				param = model.OutputParameters["FieldNonUniformityLimitCPB"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = fieldNonUniformityLimitCpb;
				// The broadband limit is a single value and so gets no axis.
				model.OutputParameters["FieldNonUniformityLimitA"].Value = fieldNonUniformityLimitA;
				param = model.OutputParameters["TemporalVariabilityLimitCPB"];
				ReplaceDescriptor(param, newDescriptor);
				param.Value = temporalVariabilityLimitCpb;
			} else {
				// With no included segment anywhere the totals become undefined, including the
				// convergence outputs.
				ResetTotalParameters(model, newDescriptor);
			}
		}

		/// <summary>
		/// Marks every total output undefined, including the convergence index outputs that only
		/// UpdateCovergenceIndex writes. The CPB outputs keep or gain the given axis.
		/// </summary>
		static void ResetTotalParameters(IModel model, IDescriptor newDescriptor) {
			model.OutputParameters["FieldNonUniformityA"].Undefined = true;
			model.OutputParameters["SoundPowerAllLZeq"].Undefined = true;
			model.OutputParameters["SoundPowerAllLAeq"].Undefined = true;
			IParameter param;
			param = model.OutputParameters["SoundPowerAllCPBLZeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["SoundPowerAllCPBLAeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["ExtNoiseCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["TotalStatusCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			model.OutputParameters["TotalStatusZ"].Undefined = true;
			model.OutputParameters["TotalStatusA"].Undefined = true;
			model.OutputParameters["PressureAllLZeq"].Undefined = true;
			model.OutputParameters["PressureAllLAeq"].Undefined = true;
			model.OutputParameters["IntensityAllLZeq"].Undefined = true;
			model.OutputParameters["IntensityAllLAeq"].Undefined = true;
			model.OutputParameters["PIIndexAllLZeq"].Undefined = true;
			model.OutputParameters["PIIndexAllLAeq"].Undefined = true;
			model.OutputParameters["FieldNonUniformityA"].Undefined = true;
			model.OutputParameters["FieldNonUniformityLimitA"].Undefined = true;
			param = model.OutputParameters["PressureAllCPBLZeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["PressureAllCPBLAeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["IntensityAllCPBLZeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["IntensityAllCPBLAeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["PIIndexAllCPBLeq"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["DynamicCapabilityAllCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["FieldNonUniformityCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["FieldNonUniformityLimitCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["ConvergenceIndexCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
			param = model.OutputParameters["ConvergenceIndexLimitCPB"];
			param.Undefined = true;
			ReplaceDescriptor(param, newDescriptor);
		}

		/// <summary>
		/// Refreshes only the temporal variability status and limits. It returns without changes
		/// when TemporalVariabilityCPB is missing or undefined, and that parameter must carry an
		/// AxisDescriptor for the band layout.
		/// </summary>
		public static void UpdateTemporalVariability(IModel model) {
			IParameter temporalVariabilityCpbZ = model.OutputParameters["TemporalVariabilityCPB"];
			if (temporalVariabilityCpbZ == null || temporalVariabilityCpbZ.Undefined) {
				return;
			}
			IDescriptor cpbAxis = temporalVariabilityCpbZ.Descriptors[AxisDescriptor.DescriptorType];
			AxisDescriptor axis = (AxisDescriptor) cpbAxis;
			bool full_octave = (axis.Delta == 1);
			int no_bands = axis.Count;
			// The standard selects which temporal variability limits apply in both calls below.
			SIStandard standard = (SIStandard) model.SetupParameters["Standard"].Value;
			// New CPB
			short[] temporalVariability = new short[no_bands];
			temporalVariability = (short[]) temporalVariabilityCpbZ.Value;
			short[] statusCpb = new short[no_bands];
			short[] tvLimitCpb = new short[no_bands];
			// Total CPB status is overwritten with only the temporal variability bits, dropping
			// any other total flags.
			SICalculation.SetTemporalVariabilityStatusCPB(full_octave, no_bands, standard, temporalVariability,
			                                              statusCpb);
			// Calculate Limit on CPB
			tvLimitCpb = SICalculation.TemporalVariabilityLimitCPB(full_octave, standard);
			// TotalStatusCPB and the limit output get the axis of the temporal variability
			// parameter, which may differ from the axis used by UpdateSoundPowerAll.
			IParameter param;
			param = model.OutputParameters["TotalStatusCPB"];
			ReplaceDescriptor(param, cpbAxis);
			param.Value = statusCpb;
			// setting TVlimit values
			param = model.OutputParameters["TemporalVariabilityLimitCPB"];
			ReplaceDescriptor(param, cpbAxis);
			param.Value = tvLimitCpb;
		}

		/// <summary>
		/// Calculate and update ConvergenceIndex and status for Surface
		/// </summary>
		/// <param name="model"></param>
		/// <param name="totalSurfaceInfos"></param>
		/// <param name="statusCpb"></param>
		public static void UpdateCovergenceIndex(IModel model, ArrayList totalSurfaceInfos, short[] statusCpb) {
			// IntensityCPBLZeq (earlier SoundPowerCPBZ) is always available
			IParameter intensityCpbZ = model.OutputParameters["IntensityCPBLZeq"];
			// Without defined CPB intensity it returns before touching statusCpb or any output, so
			// the caller's status then holds no convergence bits.
			if (intensityCpbZ == null || intensityCpbZ.Undefined) {
				return;
			}
			// The axis comes from IntensityCPBLZeq, not from the descriptor the caller used for
			// its totals, so both must describe the same bands.
			IDescriptor cpbAxis = intensityCpbZ.Descriptors[AxisDescriptor.DescriptorType];
			AxisDescriptor axis = (AxisDescriptor) cpbAxis;
			bool full_octave = (axis.Delta == 1);
			int no_bands = axis.Count;
			// by now, we assume there are 2 SURFACES
			short[] routineSegmentSoundPowerCpbZ = new short[2*no_bands];
			short[] soundPowerCpbZ = new short[2*no_bands];
			// One index per band; only the first noBands entries of the two-entry-per-band power
			// arrays are compared.
			short[] index = new short[no_bands];
			// use two arraylist to store Surface10 and Surface01
			ArrayList routineSegments = new ArrayList();
			// For example, six surfaces put indices 0, 2 and 4 in routineSegments and 1, 3 and 5
			// in totalSegments.
			ArrayList totalSegments = new ArrayList();
			// Surfaces are taken in pairs: even indices go to one list, odd indices to the other;
			// an odd count makes the last i + 1 run past the end of the list.
			for (int i = 0; i < totalSurfaceInfos.Count; i = i + 2) {
				// The entries are shared references, so the lists hold the same SurfaceInfo
				// objects as the caller's list.
				routineSegments.Add(totalSurfaceInfos[i]);
				totalSegments.Add(totalSurfaceInfos[i + 1]);
			}
			// to calcuate the routinesegments' sound power 
			if (!CalculateSoundPowerTotal(no_bands, routineSegments, soundPowerCpbZ)) {
				// If either group has no usable segment, the index and its limit are left as they
				// were.
				return;
			}
			// The two lists are passed to outputs whose names are swapped relative to their
			// content; the difference taken below is symmetric, so the index does not depend on
			// the order.
			if (!CalculateSoundPowerTotal(no_bands, totalSegments, routineSegmentSoundPowerCpbZ)) {
				return;
			}
			//to caluclte the differenc by band
			for (int k = 0; k < no_bands; ++k) {
				//	(SoundPowerAllBand(Surface10+) - SoundPowerAllBand(Surface 01+Surface10+))
				index[k] = (short) Math.Abs(routineSegmentSoundPowerCpbZ[k] - soundPowerCpbZ[k]);
			}
			// set status
			SICalculation.SetConvergenceIndexStatusCPB(full_octave, no_bands, index, statusCpb);
			// update the value
			IParameter param;
			// The index goes out with the same axis as the intensity it was derived from.
			param = model.OutputParameters["ConvergenceIndexCPB"];
			ReplaceDescriptor(param, cpbAxis);
			param.Value = index;
			param = model.OutputParameters["ConvergenceIndexLimitCPB"];
			ReplaceDescriptor(param, cpbAxis);
			// The convergence limits depend only on the octave mode.
			param.Value = SICalculation.ConvergenceIndexLimitsCPB(full_octave);
		}

		// calculate total the intensity and then transfer to soundpower for limits types, 
		// neglect the intensityAllTest for cmparison purpose only, 
		static bool CalculateSoundPowerTotal(int noBands, ArrayList surfaces, short[] soundPowerCpbZ) {
			// Sums the sound power dose over every usable segment of the non-null, non-excluded
			// surfaces in the list, and converts the sum to dB in the caller's array. The return
			// value tells whether any segment contributed, since the caller treats false as no
			// result.
			double volume;
			short[] single_cpb_Z;
			// Holds two entries per band, starts at zero, and collects each segment's power dose;
			// the conversion with a count of 1 turns it into a summed level.
			double[] intensityCpbZ = new double[2*noBands];
			bool allCells = false;
			// soundPowerCpbZ serves as scratch for each segment's power and then receives the
			// final dB sum, so its input contents are overwritten.
			for (int m = 0; m < surfaces.Count; ++m) {
				// Entries must be SurfaceInfo or null, as the cast requires.
				SurfaceInfo segments = (SurfaceInfo) surfaces[m];
				if (segments != null && !segments.Excluded) {
					// Each surface has its own segment area, so groups of surfaces of different
					// sizes are weighted correctly.
					volume = segments.SegmentHeight*segments.SegmentWidth;
					for (int i = 0; i < segments.Rows; ++i) {
						for (int j = 0; j < segments.Columns; ++j) {
							ISegmentInfo segment = segments[i, j];
							// The same filter as the surface and total paths: skip null cells,
							// cells with status bit 128 set, and cells without CPB intensity.
							if (segment != null && (segment.Status & 128) == 0 && segment.IntensityCPBZ != null) {
								allCells = true;
								single_cpb_Z = segment.IntensityCPBZ;
								SICalculation.CalculateSoundPowerCPB(noBands, volume, single_cpb_Z, soundPowerCpbZ);
								// Each segment's power is added as a dose into intensityCpbZ,
								// which despite its name holds summed power doses.
								SICalculation.CalculateSoundPowerDoseCPB(noBands, intensityCpbZ, soundPowerCpbZ);
							}
						}
					}
				}
			}
			if (allCells) {
				// Conversion happens only when some segment was summed; otherwise the caller's
				// array keeps the last values written, which is none, and false is returned.
				SICalculation.CalculateDBFromDoseCPB(noBands, 1, intensityCpbZ, soundPowerCpbZ);
			}
			// True exactly when the output array was refilled from summed doses.
			return allCells;
		}

		#endregion

		/// <summary>
		/// Runs only when Dispose() was not called, because Dispose suppresses finalization.
		/// </summary>
		~SIPostProcessing() {
			Dispose(false);
		}

		/// <summary>
		/// Finalization is suppressed before the flag is set; since there are no resources, the
		/// order has no further effect.
		/// </summary>
		public void Dispose() {
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Locks the instance so concurrent calls set the flag once; later calls find it set and do
		/// nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// Dispose only records that it ran; there is nothing to release.
			lock (this) {
				if (!disposed) {
					disposed = true;
				}
			}
		}
	}
}
