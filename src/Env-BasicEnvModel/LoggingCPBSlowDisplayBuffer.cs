/*
 * Adds CPB band levels, four SIL-type broadband levels and CPB statistics to a logging
 * slow-display buffer that otherwise behaves like its SLM base. CreateMeasurementOutputs builds
 * the base class's output list and appends ten outputs, each tagged with one of this class's input
 * selectors. The write-only properties hand in the latest input arrays, ForceAxisDescriptorUpdate
 * sizes the CPB outputs to the current frequency axis, and Compute copies values from the stored
 * arrays into each output. Compute reads whatever arrays were last assigned, so an array must be
 * set before any output with its selector is computed.
 */
using System;
using Platform = PRIROLOR.Platform.Data;
using Utility = PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Hardware;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  public class LoggingCPBSlowDisplayBuffer : LoggingSLMSlowDisplayBuffer
  {
    /// <summary>
    /// Each setter stores the array reference itself, not a copy, so later writes by the caller
    /// into the same array are seen by the next Compute.
    /// </summary>
    public int[] StatisticsInputCpb { set { statisticsInputCpb = value; } }
    public short[,] LmaxCpbInput { set { lmaxCpbInput = value; } }
    public short[,] LminCpbInput { set { lminCpbInput = value; } }
    public short[,] LeqCpbInput { set { leqCpbInput = value; } }
    public short[] LeqSILInput { set { leqSILInput = value; } }
    public short[] LeqPSILInput { set { leqPSILInput = value; } }
    public short[] LeqSIL3Input { set { leqSIL3Input = value; } }
    public short[] LeqTaiSILInput { set { leqTaiSILInput = value; } }

    /// <summary>
    /// The base outputs come first and the CPB outputs are appended after them in a fixed order:
    /// two max, two min, one eq, four SIL-type, one statistics.
    /// </summary>
    public static ArrayList CreateMeasurementOutputs(PRIROLOR.Platform.Utility.IParameterCollection outputParameters, bool measurementsSupported, bool useTriggerInputVoltage)
    {
      // Starting from the base list keeps all SLM outputs available in this buffer alongside the
      // CPB ones.
      ArrayList outputs = LoggingSLMSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, useTriggerInputVoltage);

      //Add CPB outputs
      //LACZF max, LACZS max, LACZF min, LACZS min, LACZeq, SIL, PSIL, SIL3, TaiSIL, LeqStat
      outputs.Add(new MeasurementOutput(outputParameters,"CPBLACZFmax-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LmaxCpb, 0, 36, AnalysisType.CPB, DetectorType.Fast, EParameterType.maxmax,
        EParameterGroup.CpbLmax, EDisplayType.CPBSlow, "CPBLACZFmax", "LACFmax", "LCZFmax", 1, measurementsSupported, TChannels.Ch1));
      // Same as the Fast max output but with Slow detection; the integer after the selector is 1
      // here and 0 for Fast, in step with the row that Compute reads from the two-dimensional
      // input arrays.
      outputs.Add(new MeasurementOutput(outputParameters,"CPBLACZSmax-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LmaxCpb, 1, 36, AnalysisType.CPB, DetectorType.Slow, EParameterType.maxmax,
        EParameterGroup.CpbLmax, EDisplayType.CPBSlow, "CPBLACZSmax", "LACSmax", "LCZSmax", 1, measurementsSupported, TChannels.Ch1));

      outputs.Add(new MeasurementOutput(outputParameters,"CPBLACZFmin-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LminCpb, 0, 36, AnalysisType.CPB, DetectorType.Fast, EParameterType.minmin,
        EParameterGroup.CpbLmin, EDisplayType.CPBSlow, "CPBLACZFmin", "LACFmin", "LCZFmin", 1, measurementsSupported, TChannels.Ch1));
      outputs.Add(new MeasurementOutput(outputParameters,"CPBLACZSmin-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LminCpb, 1, 36, AnalysisType.CPB, DetectorType.Slow, EParameterType.minmin,
        EParameterGroup.CpbLmin, EDisplayType.CPBSlow, "CPBLACZSmin", "LACSmin", "LCZSmin", 1, measurementsSupported, TChannels.Ch1));

      // Only a single eq output is created, so it uses the 0 slot like the Fast outputs.
      outputs.Add(new MeasurementOutput(outputParameters,"CPBLACZeq-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqCpb, 0, 36, AnalysisType.CPB, DetectorType.Leq, EParameterType.eq,
         EParameterGroup.Leq, EDisplayType.CPBSlow, "CPBLACZeq", "LACeq", "LCZeq", 1, measurementsSupported, TChannels.Ch1));

      // The SIL-type outputs are BroadBand single values, so their length argument is 0 rather
      // than the 36 given to the band outputs.
      outputs.Add(new MeasurementOutput(outputParameters,"CPBSIL-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqSIL, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq,
        EParameterGroup.Special, EDisplayType.CPBSlow, "CPBSIL", null, null, 1, measurementsSupported, TChannels.Ch1));
      outputs.Add(new MeasurementOutput(outputParameters,"CPBPSIL-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqPSIL, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq,
        EParameterGroup.Special, EDisplayType.CPBSlow, "CPBPSIL", null, null, 1,  measurementsSupported, TChannels.Ch1));
      outputs.Add(new MeasurementOutput(outputParameters,"CPBSIL3-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqSIL3, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq,
        EParameterGroup.Special, EDisplayType.CPBSlow, "CPBSIL3", null, null, 1,measurementsSupported, TChannels.Ch1));
      outputs.Add(new MeasurementOutput(outputParameters,"CPBTaiSIL-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqTaiSIL, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq,
        EParameterGroup.Special, EDisplayType.CPBSlow, "CPBTaiSIL", null, null, 1, measurementsSupported, TChannels.Ch1));

      // The statistics output holds noLevelCountersPlusExtras values per band, so its starting
      // size is that factor times the same 36. ForceAxisDescriptorUpdate later resizes it from the
      // real axis count.
      outputs.Add(new MeasurementOutput(outputParameters,"LANCPB-Group",null, OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.StatisticsCpb, 0, PostProcessingCpb.noLevelCountersPlusExtras * 36, AnalysisType.StatisticsCpb, DetectorType.Leq, EParameterType.None,
        EParameterGroup.LN, EDisplayType.CPBSlow, null, null, null, 1,  measurementsSupported, TChannels.Ch1));
      //Can't use type encoding with CPB since we need axis descriptors as well

      return outputs;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public LoggingCPBSlowDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, PRIROLOR.Platform.Utility.IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel)
      : base(measurementMachine, model, frontend, outputParameters, templateModel)
    {
    }

    #region MeasurementInputSelector (C++-port)
    /// <summary>
    /// Compute casts each output's SignalGroup to this enum, and any value not handled there,
    /// including noOfMeasurementInputSelectors, goes to the base class. LeqSIL3 comes after
    /// StatisticsCpb, so the numbers do not follow the order of the fields.
    /// </summary>
    public enum MeasurementInputSelector
    {
      LmaxCpb = 37,
      LminCpb = 38,
      LeqCpb = 39,
      LeqSIL = 40,
      LeqPSIL = 41,
      LeqTaiSIL = 42,
      StatisticsCpb = 43,
      LeqSIL3 = 44,
      noOfMeasurementInputSelectors = 45
    }
    #endregion

    #region MeasurementComputer (C++-port)
    //************************************
    private int[] statisticsInputCpb;
    /// <summary>
    /// Indexed as [signal, band]; Compute selects the row with mo.Signal.
    /// </summary>
    private short[,] lmaxCpbInput;
    private short[,] lminCpbInput;
    private short[,] leqCpbInput;
    private short[] leqSILInput;
    private short[] leqPSILInput;
    private short[] leqSIL3Input;
    private short[] leqTaiSILInput;

    /// <summary>
    /// Nothing changes while no axis descriptor is known, so output sizes stay at the values given
    /// when they were created.
    /// </summary>
    protected override void ForceAxisDescriptorUpdate()
    {
      if (axisDescriptor != null)
      {
        int count = axisDescriptor.Count;
        for (int i = 0; i < measurementOutputs.Length; i++)
        {
          MeasurementOutput mo = measurementOutputs[i];
          // IsCpb and IsStatisticsCpb are tested in that order, so an output is handled by the
          // first branch that matches.
          if (mo.IsCpb)
          {
            // With an axis of 24 bands, each CPB output gets a vector count of 24.
            mo.VectorCount = count;
            IDescriptor oldDescriptor = mo.Parameter.Descriptors[(long)AxisDescriptor.DescriptorType, axisDescriptor.Category];
            //If the new descriptor has the same category remove the old one
            if (oldDescriptor != null)
            {
              mo.Parameter.Descriptors.Remove(oldDescriptor);
            }
            // The removal above means the indexer finds at most one descriptor of this type and
            // category to replace before the new one is added, so repeated updates do not pile up
            // axis descriptors.
            mo.Parameter.Descriptors.Add(axisDescriptor);
          }
          else if (mo.IsStatisticsCpb)
          {
            // With 24 bands this count is noLevelCountersPlusExtras × 24, the same layout used
            // when the output was created.
            mo.VectorCount = (PostProcessingCpb.noLevelCountersPlusExtras) * count;
            IDescriptor oldDescriptor = mo.Parameter.Descriptors[(long)AxisDescriptor.DescriptorType, axisDescriptor.Category];
            //If the new descriptor has the same category remove the old one
            if (oldDescriptor != null)
            {
              mo.Parameter.Descriptors.Remove(oldDescriptor);
            }
            mo.Parameter.Descriptors.Add(axisDescriptor);
          }
        }
      }
    }//ForceAxisDescriptorUpdate


    protected override void Compute(MeasurementOutput mo)
    {
      // Any selector outside this enum's handled cases falls through to the base class, so the
      // base outputs keep working.
      switch ((MeasurementInputSelector)mo.SignalGroup)
      {
        case MeasurementInputSelector.StatisticsCpb:
          // The whole statistics array is passed together with the output's count, without a
          // signal index.
          mo.SetInt32(statisticsInputCpb, mo.Count);
          break;
        case MeasurementInputSelector.LmaxCpb:
          // The mo.Signal row of the two-dimensional array supplies mo.Count band values.
          mo.SetDB100(lmaxCpbInput,mo.Signal,mo.Count);
          break;
        case MeasurementInputSelector.LminCpb:
          mo.SetDB100(lminCpbInput, mo.Signal, mo.Count);
          break;
        case MeasurementInputSelector.LeqCpb:
          mo.SetDB100(leqCpbInput, mo.Signal, mo.Count);
          break;
        case MeasurementInputSelector.LeqSIL:
          // The SIL-type inputs are one-dimensional and hold one value per signal, so each output
          // takes the single element at mo.Signal.
          mo.SetDB100(leqSILInput[mo.Signal]);
          break;
        case MeasurementInputSelector.LeqPSIL:
          mo.SetDB100(leqPSILInput[mo.Signal]);
          break;
        case MeasurementInputSelector.LeqSIL3:
          mo.SetDB100(leqSIL3Input[mo.Signal]);
          break;
        case MeasurementInputSelector.LeqTaiSIL:
          mo.SetDB100(leqTaiSILInput[mo.Signal]);
          break;
        default:
          // This covers every selector defined by the base buffer.
          base.Compute(mo);
          break;
      }
    }//Compute
    #endregion //MeasurementComputer
  }//class LoggingCPBSlowDisplayBuffer
}//PRIROLOR.BasicEnv.Application.BasicEnv
