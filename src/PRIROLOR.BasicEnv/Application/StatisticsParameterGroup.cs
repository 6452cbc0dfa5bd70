namespace PRIROLOR.BasicEnv.Application
{
  using PRIROLOR.Platform.Utility;

  /// <summary>
  /// Container for statistics parameter group.
  /// </summary>
  public class StatisticsParameterGroup : ModelParameterGroup
  {
    /// <summary>
    /// Base for statistics.
    /// </summary>
    public const string StatisticsBaseName = "StatisticsBase";  

    /// <summary>
    /// Base for statistics percentile.
    /// </summary>
    public const string StatisticsPercentileBaseName = "StatisticsPercentile";

    /// <summary>
    /// CPB statistics base
    /// </summary>
    public const string StatisticsBaseCpbName = "StatisticsBaseCpb";

    /// <summary>
    /// Releases managed objects.
    /// </summary>
    /// <param name="disposing">Indicates if managed objects should be disposed.</param>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StatisticsParameterGroup"/> class.
    /// </summary>
    /// <param name="lm">Localization manager.</param>
    /// <param name="validation">True if this model should be usable for complete model validation</param>
    public StatisticsParameterGroup(ILocalizationManager lm, bool validation) : base(lm)
    {
      // The group id identifies this group among the model groups. Changing it would detach saved
      // setups from this group.
      this.GroupId = 8;
      this.Version = 0;

      IParameter p = null;

      IParameter pBase;
      // The validation model offers only the first three statistics bases. The B-weighted bases
      // are available only when validation is false.
      if (validation)
      {
        pBase = ParameterFactory.CreateScalarParameter(StatisticsBaseName, ParameterDataType.Enum, new object[]
        {            
          StatisticsBase.Leq,
          StatisticsBase.LAF,
          StatisticsBase.LAS       
        });
      }
      else
      {
        pBase = ParameterFactory.CreateScalarParameter(StatisticsBaseName, ParameterDataType.Enum, new object[]
        {            
          StatisticsBase.Leq,
          StatisticsBase.LAF,
          StatisticsBase.LAS,
          StatisticsBase.LBeq,
          StatisticsBase.LBF,
          StatisticsBase.LBS
        });
      }
      lm.Localize(pBase, pBase.Name);
      this.Parameters.Add(pBase);           
            
      // This creates StatisticsPercentile1 through StatisticsPercentile7, each a percentage from 0
      // to 100. The names are formed from the base name plus the index, so the loop bounds fix
      // which names exist.
      for (int i = 1; i <= 7; i++)
      {
        p = ParameterFactory.CreateScalarParameter(StatisticsPercentileBaseName + i.ToString(), ParameterDataType.Single, 0.0f, 100f);
        p.UnitOutput = ModelUnits.UnitPercent;
        p.Unit = ModelUnits.UnitPercent;
        lm.Localize(p, p.Name);
        this.Parameters.Add(p);
      }

      // StatisticsBaseCpb belongs to version 1. Setups saved at version 0 do not contain it, so
      // SetupLoaded has to set it.
      this.Version = 1;
      p = ParameterFactory.CreateScalarParameter(StatisticsBaseCpbName, ParameterDataType.Enum, new object[]
      {            
        StatisticsBaseCpb.Fast,
        StatisticsBaseCpb.Slow
      });
      p.DefaultValue = StatisticsBaseCpb.Fast;
      // Fast serves as both the default and the undefined value.
      p.UndefinedValue = StatisticsBaseCpb.Fast;
      lm.Localize(p, p.Name);
      this.Parameters.Add(p);
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="StatisticsParameterGroup"/> class.
    /// </summary>
    ~StatisticsParameterGroup()
    {
      this.Dispose(false);
    }

    /// <summary>
    /// This upgrades setups saved before version 1.
    /// </summary>
    protected override void SetupLoaded(int savedVersion)
    {
      if (savedVersion < 1)
      {
        // StatisticsBaseCpb is absent from a version 0 save, so it is reset to its default (Fast)
        // rather than keeping whatever value it held before loading.
        this.Parameters[StatisticsBaseCpbName].Value = this.Parameters[StatisticsBaseCpbName].DefaultValue;
      }
    }
  }
}
