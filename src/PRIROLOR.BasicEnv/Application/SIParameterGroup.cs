#define HACK_SERIALIZATION

using System;
using System.Collections.Generic;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application
{
  public class SIParameterGroup : ModelParameterGroup
  {
    public const String PhysicalUnitName = "PhysicalUnit";
    public const String AuralFeedbackName = "AuralFeedback";
    public const String AuralFeedbackGainName = "AuralFeedbackGain";
    public const String AutoSaveName = "AutoSave";
    public const String SurfaceTypeName = "SurfaceType";
    public const String SegmentOrderName = "SegmentOrder";
    public const String GridCursorName = "GridCursor";
    public const String SpacerName = "Spacer";
    public const String ExcludedBandsName = "ExcludedBands";
    public const String OctExcludedBandsName = "OctExcludedBands";
    public const String GradeName = "Grade";
    //obsolete
    public const String SurfaceMeasurementImageBlendModeObsoleteName = "SurfaceMeasurementImageBlendModeObsolete";
    public const String SurfaceResultImageBlendModeObsoleteName = "SurfaceResultImageBlendModeObsolete";
    public const String SurfaceMeasurementImageVisibleObsoleteName = "SurfaceMeasurementImageVisibleObsolete";
    public const String SurfaceResultImageVisibleObsoleteName = "SurfaceResultImageVisibleObsolete";
    public const String SurfaceMeasurementGridVisibleName = "SurfaceMeasurementGridVisible";
    public const String SurfaceResultGridVisibleName = "SurfaceResultGridVisible";
    public const String SurfaceResultRenderModeName = "SurfaceResultRenderMode";
    public const String TotalSurfaceRenderModeName = "TotalSurfaceRenderMode";
    public const String SurfaceResultColorScaleVisibleName = "SurfaceResultColorScaleVisible";
    public const String SurfaceResultContourBlendModeName = "SurfaceResultContourBlendMode";
    public const String SurfaceResultLevelStepName = "SurfaceResultLevelStep";
    public const String SurfaceResultDynamicRangeName = "SurfaceResultDynamicRange";
    public const String StandardName = "Standard";
    //obsolete
    public const String SIFunctionName = "SIFunction";
    //obsolete
    public const String AuxOutputObsoleteName = "AuxOutputObsoleteSI";
    //obsolete
    public const String ZeroVoltagedBValueName = "ZeroVoltagedBValue";
    public const String SurfaceResultAutoScaleName = "SurfaceResultAutoScale";
    public const String SurfaceResultMaximaVisibleName = "SurfaceResultMaximaVisible";
    public const String SurfaceResultContourTransparencyName = "SurfaceResultContourTransparency";
    public const String SurfaceResultColorScaleSchemeName = "SurfaceResultColorScaleScheme";
    public const String SurfaceResultContourMaximumLevelName = "SurfaceResultContourMaximumLevel";
    public const String SITaskName = "SITask";
    public const String TVShortAvgTimeName = "TVShortAvgTime";
    public const String SurfaceMeasurementContourTransparencyName = "SurfaceMeasurementContourTransparency";
    public const String SurfaceResultCursorVisibleName = "SurfaceResultCursorVisible";

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    public SIParameterGroup(ILocalizationManager lm)
      :base(lm) 
    {
      if (lm == null)
        return;
      GroupId = 57;
      Version = 0;
      bool[] initialband = new bool[SINoSaveParameterGroup.FrequencyList.Length];
      IParameter parameter = ParameterFactory.CreateVectorParameter(ExcludedBandsName, ParameterDataType.Boolean,
        initialband);
      parameter.AlwaysUpdate = true;          // always update when process object have subscribed
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
    
      parameter = ParameterFactory.CreateScalarParameter(PhysicalUnitName, ParameterDataType.Enum, new object[] { 
        PhysicalUnit.SI, PhysicalUnit.USUK });
      lm.Localize(parameter, parameter.Name);
      parameter.Enabled = true;
      parameter.DefaultValue = PhysicalUnit.SI;
      Parameters.Add(parameter);
      
      parameter = ParameterFactory.CreateScalarParameter(AuralFeedbackName, ParameterDataType.Enum, new object[] { 
        OffOn.off, OffOn.on });
      lm.Localize(parameter, parameter.Name);
      parameter.Enabled = true;
      parameter.DefaultValue = OffOn.off;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(AuralFeedbackGainName, ParameterDataType.Single, -70.0f, 10.0f);
      lm.Localize(parameter, parameter.Name);
      parameter.Unit = ModelUnits.UnitdB;
      parameter.UnitOutput = ModelUnits.UnitdB;
      NumberUserObject neg = new NumberUserObject();
      neg.Precision = 0.1f;
      neg.Step = 1.0f;
      parameter.UserObject = neg;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(AutoSaveName, ParameterDataType.Enum, new object[] { 
        OffOn.off, OffOn.on });
      lm.Localize(parameter, parameter.Name);
      parameter.Enabled = true;
      parameter.DefaultValue = OffOn.off;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(SurfaceTypeName, ParameterDataType.Enum, new object[] {
        SurfaceType.Plane, SurfaceType.Box });
      lm.Localize(parameter, parameter.Name);
      parameter.Enabled = true;
      parameter.DefaultValue = SurfaceType.Plane;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(GridCursorName, ParameterDataType.Int32, 0);
      lm.Localize(parameter, parameter.Name);
      parameter.Enabled = true;
      parameter.UserObject = null;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(SpacerName, ParameterDataType.Double, 0.006, 0.2);
      parameter.Unit = ModelUnits.Unitm;
      parameter.UnitOutput = ModelUnits.UnitMilliMeter;
      parameter.DefaultValue = 0.006;
      lm.Localize(parameter, parameter.Name);
      parameter.UserObject = new UserObject();
      ((UserObject)parameter.UserObject).AffixDDNotRequired = true;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(SegmentOrderName, ParameterDataType.Enum, new object[] {
        SegmentOrder.RightUpLeft, SegmentOrder.RightDownLeft, SegmentOrder.RightUpRight,
        SegmentOrder.RightDownRight, SegmentOrder.LeftUpRight, SegmentOrder.LeftDownRight,
        SegmentOrder.LeftUpLeft, SegmentOrder.LeftDownLeft, SegmentOrder.DownRightUp,
        SegmentOrder.DownLeftUp, SegmentOrder.DownRightDown, SegmentOrder.DownLeftDown,
        SegmentOrder.UpRightDown, SegmentOrder.UpLeftDown, SegmentOrder.UpRightUp, SegmentOrder.UpLeftUp });
      lm.Localize(parameter, parameter.Name);
      parameter.Enabled = true;
      parameter.DefaultValue = SegmentOrder.RightUpLeft;
      Parameters.Add(parameter);
      
      #region Version 0 (Present) 
      #endregion

      #region Version 1 
      Version = 1;
      IParameter param = ParameterFactory.CreateScalarParameter("GradeObsolete", ParameterDataType.Enum, new object[] 
      { GradeTypeObsolete.Survey, GradeTypeObsolete.Engineering });
      lm.Localize(param, param.Name);
      param.DefaultValue = GradeTypeObsolete.Engineering;
      param.Enabled = true;
      Parameters.Add(param);
      #endregion

      #region Version 2
      Version = 2;
      param = ParameterFactory.CreateScalarParameter(SurfaceMeasurementImageBlendModeObsoleteName, ParameterDataType.Int16);
      param.Enabled = true;
      Parameters.Add(param);

      param = ParameterFactory.CreateScalarParameter(SurfaceResultImageBlendModeObsoleteName, ParameterDataType.Int16);
      param.Enabled = true;
      Parameters.Add(param);

      param = ParameterFactory.CreateScalarParameter(SurfaceMeasurementImageVisibleObsoleteName, ParameterDataType.Boolean, false);
      param.DefaultValue = false;
      Parameters.Add(param);

      param = ParameterFactory.CreateScalarParameter(SurfaceResultImageVisibleObsoleteName, ParameterDataType.Boolean, false);
      param.DefaultValue = false;
      Parameters.Add(param);

      param = ParameterFactory.CreateScalarParameter(SurfaceMeasurementGridVisibleName, ParameterDataType.Boolean, false);
      param.DefaultValue = true;
      Parameters.Add(param);

      param = ParameterFactory.CreateScalarParameter(SurfaceResultGridVisibleName, ParameterDataType.Boolean, false);
      param.DefaultValue = true;
      Parameters.Add(param);
      #endregion

      #region Version 3
      Version = 3;
      bool[] initialbandO = new bool[SINoSaveParameterGroup.FrequencyListO.Length];
      param = ParameterFactory.CreateVectorParameter(OctExcludedBandsName, ParameterDataType.Boolean,
        initialbandO);
      param.AlwaysUpdate = true;
      lm.Localize(param, param.Name);
      Parameters.Add(param);
      #endregion

      #region Version 4
      Version = 4;
      param = ParameterFactory.CreateScalarParameter("SurfaceResultRenderModeObsolete", ParameterDataType.Enum, new object[] { 
        RenderMode.None, RenderMode.Number, 
        RenderMode.Curve, RenderMode.Contour, RenderMode.List
      });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = RenderMode.Number;
      Parameters.Add(param);
      #endregion

      #region Version 5
      Version = 5;
      param = ParameterFactory.CreateScalarParameter(SurfaceResultColorScaleVisibleName, ParameterDataType.Boolean, false);
      param.DefaultValue = false;
      Parameters.Add(param);
      #endregion

      #region Version 6
      Version = 6;
      param = ParameterFactory.CreateScalarParameter(SurfaceResultContourBlendModeName, ParameterDataType.Enum, new object[] { 
        BlendMode.None, BlendMode.Low
        , BlendMode.Medium, BlendMode.High, BlendMode.Full});
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = BlendMode.Medium;
      Parameters.Add(param);
      #endregion

      #region Version 7
      Version = 7;
      param = ParameterFactory.CreateScalarParameter(SurfaceResultLevelStepName, ParameterDataType.Enum, new object[] {
        LevelStep.None, LevelStep.TenthDB, LevelStep.FifthDB, 
        LevelStep.HalfDB, LevelStep.OneDB, LevelStep.TwoDB, 
        LevelStep.FourDB, LevelStep.FiveDB, LevelStep.SixDB, 
        LevelStep.EightDB, LevelStep.TenDB, LevelStep.TwentyDB });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = LevelStep.OneDB;
      Parameters.Add(param);
      #endregion

      #region Version 8
      Version = 8;
      param = ParameterFactory.CreateScalarParameter(SurfaceResultDynamicRangeName, ParameterDataType.Enum, new object[] { 
        DynamicRange.None, DynamicRange.OneDB, DynamicRange.TwoDB, 
        DynamicRange.FiveDB, DynamicRange.TenDB, DynamicRange.TwentyDB, 
        DynamicRange.FourtyDB, DynamicRange.SixtyDB, DynamicRange.EightyDB, 
        DynamicRange.HundredDB });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = DynamicRange.TenDB;
      Parameters.Add(param);
      #endregion

      #region Version 9
      Version = 9;
      param = ParameterFactory.CreateScalarParameter(StandardName, ParameterDataType.Enum, new object[] { 
        SIStandard.None, SIStandard.ISO9614_1, SIStandard.ISO9614_2, 
        SIStandard.ANSIs12_2, SIStandard.ECMA160 });
      lm.Localize(param, param.Name);
      param.AlwaysUpdate = true;
      param.DefaultValue = SIStandard.None;
      param.Enabled = true;
      Parameters.Add(param);
      #endregion

      #region Version 10
      Version = 10;
      param = ParameterFactory.CreateScalarParameter(GradeName, ParameterDataType.Enum, new object[] { 
        SIGradeType.Survey, SIGradeType.Engineering, SIGradeType.Presision});
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = SIGradeType.Engineering;
      Parameters.Add(param);
      #endregion
      
      #region Version 11
      Version = 11;
      param = ParameterFactory.CreateScalarParameter(SIFunctionName, ParameterDataType.Enum, new object[] { 
        SIFunctionObsolete.SP, SIFunctionObsolete.TV });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = SIFunctionObsolete.SP;
      Parameters.Add(param);
      #endregion

      #region Version 12
      Version = 12;
      param = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName, ParameterDataType.Enum, new object[] { 
        AUXOutputType.Off, AUXOutputType.InputAWeighted, AUXOutputType.InputCWeighted, AUXOutputType.InputZWeighted });
      Parameters.Add(param);
      param = ParameterFactory.CreateScalarParameter(ZeroVoltagedBValueName, ParameterDataType.Int16, (short)-20, (short)160);
      lm.Localize(param, param.Name);
      param.UnitOutput = ModelUnits.UnitdB;
      param.Unit = ModelUnits.UnitdB;
      param.DefaultValue = (short)20;
      Parameters.Add(param);
      #endregion

      #region Version 13
      Version = 13;
      param = ParameterFactory.CreateScalarParameter(SurfaceResultAutoScaleName, ParameterDataType.Enum, new object[] 
      { 
        AutoScale.Off, AutoScale.Always 
      });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = AutoScale.Always;
      Parameters.Add(param);

      param = ParameterFactory.CreateScalarParameter(SurfaceResultMaximaVisibleName, ParameterDataType.Boolean, false);
      param.DefaultValue = true;
      Parameters.Add(param);
      
      param = ParameterFactory.CreateScalarParameter(SurfaceResultContourTransparencyName, ParameterDataType.Enum, new object[] 
      { 
        Transparency.None, Transparency.Percent10, Transparency.Percent25, 
        Transparency.Percent50, Transparency.Percent75, Transparency.Full 
      });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = Transparency.Percent50;
      Parameters.Add(param);

      param = ParameterFactory.CreateScalarParameter(SurfaceResultColorScaleSchemeName, ParameterDataType.Enum, new object[] 
      { 
        ColorScaleScheme.None, ColorScaleScheme.MultiColor,
        ColorScaleScheme.RedBlue, ColorScaleScheme.BlueRed
      });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = ColorScaleScheme.RedBlue;
      Parameters.Add(param);
      #endregion

      #region Version 14
      Version = 14;
      param = ParameterFactory.CreateScalarParameter(SurfaceResultContourMaximumLevelName, ParameterDataType.Double, 0);
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = 0;
      Parameters.Add(param);
      #endregion

      #region Version 15
      Version = 15;
      param = ParameterFactory.CreateScalarParameter(SITaskName, ParameterDataType.Enum, new object[] 
      { 
        SITask.SP, SITask.TV, SITask.CP
      });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = SITask.SP;
      param.AlwaysUpdate = true;
      Parameters.Add(param);
      #endregion

      #region Version 16
      Version = 16;
      param = ParameterFactory.CreateScalarParameter(TVShortAvgTimeName, ParameterDataType.Int32, new object[] 
      {
        8, 9, 10, 11, 12
      });
      lm.Localize(param, param.Name);
      param.Unit = ModelUnits.UnitSecond;
      param.UnitOutput = ModelUnits.UnitSecond;
      param.Enabled = true;
      param.DefaultValue = 10;
      Parameters.Add(param);
      #endregion

      #region Version 17
      Version = 17;
      param = ParameterFactory.CreateScalarParameter(SurfaceResultRenderModeName, ParameterDataType.Enum, new object[] { 
        RenderMode.Number, 
        RenderMode.Curve, RenderMode.Contour
      });
      param.Enabled = true;
      param.DefaultValue = RenderMode.Number;
      lm.Localize(param, "RenderMode");
      Parameters.Add(param);

      param = ParameterFactory.CreateScalarParameter(TotalSurfaceRenderModeName, ParameterDataType.Enum, new object[] { 
        RenderMode.Number, RenderMode.Curve, 
        RenderMode.Contour, RenderMode.List 
      });
      param.Enabled = true;
      param.DefaultValue = RenderMode.Number;
      lm.Localize(param, "RenderMode");
      Parameters.Add(param);
      #endregion

      #region Version 18
      Version = 18;
      param = ParameterFactory.CreateScalarParameter(SurfaceMeasurementContourTransparencyName, ParameterDataType.Enum, new object[] 
      { 
        Transparency.None, Transparency.Percent10, Transparency.Percent25, 
        Transparency.Percent50, Transparency.Percent75, Transparency.Full 
      });
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = Transparency.Percent25;
      Parameters.Add(param);
      #endregion

      #region Version 19
      Version = 19;
      param = ParameterFactory.CreateScalarParameter(SurfaceResultCursorVisibleName, ParameterDataType.Boolean, true);
      lm.Localize(param, param.Name);
      param.Enabled = true;
      param.DefaultValue = true;
      Parameters.Add(param);
      #endregion
    }
#if HACK_SERIALIZATION
    public override void RemoveAutoLocalization()
    {
        var count = Parameters.Count;
        for (var idx = 0; idx < count; idx++)
        {
            var parameter = Parameters[idx];
            var propName = parameter.Name;
            switch (propName)
            {
                case SurfaceResultRenderModeName:
                case TotalSurfaceRenderModeName:
                    propName = "RenderMode";
                    break;

                default: break;
            }
            lm.RemoveAutoLocalization(parameter, propName);
        }
    }
#endif

    #region Upgrade 
    protected override void SetupLoaded(Int32 savedVersion)
    {
      if (savedVersion < 1)
      {
        Parameters["GradeObsolete"].Value = Parameters["GradeObsolete"].DefaultValue;
        Parameters[GradeName].Value = Parameters[GradeName].DefaultValue;
      }

      if (savedVersion < 2)
      {
        Parameters[SurfaceMeasurementGridVisibleName].Value = Parameters[SurfaceMeasurementGridVisibleName].DefaultValue;
        Parameters[SurfaceResultGridVisibleName].Value = Parameters[SurfaceResultGridVisibleName].DefaultValue;
      }
      if (savedVersion < 3)
      {
        IParameter param = Parameters[ExcludedBandsName];
        if (param != null && ((Boolean[])param.Value).Length == SINoSaveParameterGroup.FrequencyListO.Length)
        {
          Parameters[OctExcludedBandsName].Value = Parameters[ExcludedBandsName].Value;
          Parameters[ExcludedBandsName].Value = new bool[SINoSaveParameterGroup.FrequencyList.Length];
        }
      }
      if (savedVersion < 4)
      {
        IParameter param = Parameters[SurfaceResultRenderModeName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 5)
      {
        IParameter param = Parameters[SurfaceResultColorScaleVisibleName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 6)
      {
        IParameter param = Parameters[SurfaceResultContourBlendModeName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 7)
      {
        IParameter param = Parameters[SurfaceResultLevelStepName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 8)
      {
        IParameter param = Parameters[SurfaceResultDynamicRangeName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 9)
      {
        IParameter param = Parameters[StandardName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 10)
      {
          IParameter param = Parameters["GradeObsolete"];
          if (param != null)
          {
              GradeTypeObsolete old = (GradeTypeObsolete)param.Value;
              if (old == GradeTypeObsolete.Survey)
              {
                  Parameters[GradeName].Value = SIGradeType.Presision;
              }
              else if (old == GradeTypeObsolete.Engineering)
              {
                  Parameters[GradeName].Value = SIGradeType.Engineering;
              }
          }
      }

      if (savedVersion < 11)
      {
        Parameters[SIFunctionName].Value = Parameters[SIFunctionName].DefaultValue;
      }

      if (savedVersion < 12)
      {
        IParameter param = Parameters[AuxOutputObsoleteName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
        param = Parameters[ZeroVoltagedBValueName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 13)  
      {
        IParameter param = Parameters[SurfaceResultAutoScaleName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
        param = Parameters[SurfaceResultMaximaVisibleName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
        param = Parameters[SurfaceResultContourTransparencyName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
        param = Parameters[SurfaceResultColorScaleSchemeName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
        if (savedVersion == 12)
        {
            param = Parameters["GradeObsolete"];
            if (param != null)
            {
                GradeTypeObsolete old = (GradeTypeObsolete)param.Value;
                if (old == GradeTypeObsolete.Survey)
                {
                    Parameters[GradeName].Value = SIGradeType.Presision;
                }
                else if (old == GradeTypeObsolete.Engineering)
                {
                    Parameters[GradeName].Value = SIGradeType.Engineering;
                }
            }
        }
      }

      if (savedVersion < 14)
      {
        IParameter param = Parameters[SurfaceResultContourMaximumLevelName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 15)
      {
        IParameter param = Parameters[SITaskName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }

      if (savedVersion < 16)
      {
        IParameter param = Parameters[TVShortAvgTimeName];
        if (param != null)
        {
          param.Value = param.DefaultValue;
        }
      }
    }
    #endregion

    ~SIParameterGroup()
    {
      Dispose(false);
    }
  }
}
