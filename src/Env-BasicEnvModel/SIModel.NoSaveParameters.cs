// Common Energy Classes.

// Application Framework.
using PRIROLOR.BasicEnv.Application;

// State Machines.
using PRIROLOR.BasicEnv.Application.BasicEnv;

// Local Data.




// Common Energy Data Files 
using System.Windows.Forms;

using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  public partial class SIModel : BasicEnvModel, IBasicEnvTemplateModel, ITemplateModel
  {
    #region class methods
    /// <summary>
    /// Builds the SI model's extra output parameters. Almost every parameter goes through
    /// CreateAddSimpleOutputParameter, which receives both collections and returns the new
    /// IParameter; most are then tagged with user-object metadata. Being static and marked new,
    /// this method hides the BasicEnvModel method of the same name instead of overriding it, so the
    /// type named at the call decides which body runs, and this body never calls the base one.
    /// model.Localization is read on the very first call, so model must be non-null when this
    /// method is entered.
    /// </summary>
    public static new void CreateExtraNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters,
       IParameterCollection outputParameters)
    {
      // The first block creates plain output parameters with no user object attached. Only the
      // name, an integer argument (0 or 1 here), Int16 storage and the UnitdB100/UnitdB unit pair
      // are given. The -Ch2 names are separate parameters in both collections, not variants of the
      // unsuffixed ones.
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "LCZF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "LCZF(100ms)-Ch2", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "LCZF", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "LCZF-Ch2", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      // The 100ms instantaneous names come in Z/A pairs. Only the pressure pair passes 0 as the
      // integer argument; the intensity, PI index and CPB entries of this block all pass 1. Keep a
      // new sibling entry consistent with the measure it mirrors.
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PressureZInst100ms", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PressureAInst100ms", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "IntensityZInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "IntensityAInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PIIndexZInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PIIndexAInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PressureCPBZInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PressureCPBAInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "IntensityCPBZInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "IntensityCPBAInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PIIndexCPBInst100ms", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      // The same set is repeated without the 100ms suffix, and each entry takes the same integer
      // argument as its 100ms twin. For example, PressureZInst passes 0 like PressureZInst100ms,
      // and IntensityZInst passes 1 like IntensityZInst100ms.
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PressureZInst", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PressureAInst", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "IntensityZInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "IntensityAInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PIIndexZInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PIIndexAInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

      // CPB instantaneous entries all pass 1 and, like the rest of this opening section, get no
      // user object. So they carry no parameter type, group or display type.
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PressureCPBZInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PressureCPBAInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "IntensityCPBZInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "IntensityCPBAInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      CreateAddSimpleOutputParameter(model.Localization,
       parameters, outputParameters, "PIIndexCPBInst", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);



      // p is reused for every parameter below. Each block works only on the reference just
      // returned, so a step moved below the next CreateAddSimpleOutputParameter call would act on
      // a different parameter.
      IParameter p;
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      // Tags the parameter with type eq, group SITotal and display type BroadBandSlow. Within
      // every broadband tier, the pressure levels get IntensityBroadBand as display type, while
      // sound power, intensity and PI index get BroadBandSlow.
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SITotal, EDisplayType.BroadBandSlow);
      // Passes the parameter's own name and two nulls; the CPB entries further down put broadband
      // parameter names in these two slots instead. The cast chain on the next line needs
      // p.UserObject to be a UserObject whose SpecificUserObject is a BasicEnvUserObject once
      // these two calls have run. Otherwise it throws InvalidCastException or
      // NullReferenceException, so both calls must stay before it.
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensityLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SITotal, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // PressureLAeq passes 0 as the integer argument, while the other three LAeq measures pass 1.
      // The same split holds for PressureLZeq and for the pressure entries of the surface and all
      // tiers.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureLAeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SITotal, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SITotal, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // The LZeq measures repeat the LAeq ones with Z in place of A. They keep the same group,
      // display types and integer arguments per measure.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SITotal, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensityLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SITotal, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureLZeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SITotal, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SITotal, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;



      // Status parameters pass null for both units and skip both helper calls. Instead a
      // UserObject is built by hand and given a BasicEnvUserObject constructed with the parameter
      // name, so these parameters carry no type, group or display metadata.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SegmentStatusZ", 0, ParameterDataType.Int16, null, null);
      // The UserObject must be assigned first, because the next line casts p.UserObject back to
      // UserObject to set its SpecificUserObject. BaseLocalName is then set on that same
      // BasicEnvUserObject, as for the metered parameters.
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // Second half of the segment status pair; it is built exactly like SegmentStatusZ.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SegmentStatusA", 0, ParameterDataType.Int16, null, null);
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;





      // The surface tier repeats the total tier's eight level measures, using group SISurface
      // instead of SITotal. Each measure keeps the integer argument and display type of its
      // total-tier counterpart.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerSurfaceLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      // Same two-call tagging as in the total tier, followed by the BaseLocalName cast. That cast
      // relies on the user object these calls leave behind.
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensitySurfaceLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // The surface pressure level again passes 0 and uses IntensityBroadBand. This matches
      // PressureLAeq in the total tier.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureSurfaceLAeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexSurfaceLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerSurfaceLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensitySurfaceLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureSurfaceLZeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexSurfaceLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;



      // Surface status pair, built by hand with a name-constructed BasicEnvUserObject like
      // SegmentStatusZ/A.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SurfaceStatusZ", 0, ParameterDataType.Int16, null, null);
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SurfaceStatusA", 0, ParameterDataType.Int16, null, null);
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;





      // The All tier uses EParameterGroup.SISurface, the same group as the Surface tier, not
      // SITotal. Group alone therefore does not tell All entries from Surface entries; only the
      // name does.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerAllLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      // The tagging order is the same as above: group and display first, then AddUserObjectInfo
      // with nulls, then BaseLocalName through the cast chain.
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensityAllLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureAllLAeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexAllLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // The LZeq half of the All tier mirrors its LAeq half measure by measure.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerAllLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensityAllLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureAllLZeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexAllLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.BroadBandSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;



      // Third Z/A status pair, built the same way as SegmentStatus and SurfaceStatus, with null
      // units and the integer argument 0.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "TotalStatusZ", 0, ParameterDataType.Int16, null, null);
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "TotalStatusA", 0, ParameterDataType.Int16, null, null);
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;





      //CPB Parameters--------------------------------------------------

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      // CPB level entries use group SICpbTotal and display type CPBSlow, except pressure, which
      // uses IntensityCPB. Every CPB entry passes 1 as the integer argument, including pressure,
      // unlike the broadband pressure entries above.
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbTotal, EDisplayType.CPBSlow);
      // The third and fourth arguments name the broadband LAeq and LZeq parameters of the same
      // measure and tier, created earlier in this method. Since they are plain string literals,
      // renaming a broadband parameter also means editing these strings by hand.
      AddUserObjectInfo(p, p.Name, "SoundPowerLAeq", "SoundPowerLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensityCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbTotal, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "IntensityLAeq", "IntensityLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // PressureCPBLAeq points to PressureLAeq and PressureLZeq, following the same name-linking
      // rule as the sound power entry.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbTotal, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, "PressureLAeq", "PressureLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // SoundPowerCPBLZeq passes the same broadband pair as SoundPowerCPBLAeq. The link depends on
      // the measure, not on the A or Z weighting of the CPB entry itself.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbTotal, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "SoundPowerLAeq", "SoundPowerLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // PIIndexCPBLeq has neither A nor Z in its name and is this tier's only PI index CPB entry.
      // It still points to both PIIndexLAeq and PIIndexLZeq.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexCPBLeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbTotal, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "PIIndexLAeq", "PIIndexLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // Single CPB status parameter, hand-built like the Z/A status pairs. It passes 1 as the
      // integer argument, where those pairs pass 0.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SegmentStatusCPB", 1, ParameterDataType.Int16, null, null);
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // Surface-tier CPB entries use SICpbSurface. They link to the matching Surface broadband
      // names, such as SoundPowerSurfaceLAeq and SoundPowerSurfaceLZeq.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerSurfaceCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      // Both LAeq and LZeq CPB sound power entries of this tier reference this same broadband
      // pair.
      AddUserObjectInfo(p, p.Name, "SoundPowerSurfaceLAeq", "SoundPowerSurfaceLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensitySurfaceCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "IntensitySurfaceLAeq", "IntensitySurfaceLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureSurfaceCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, "PressureSurfaceLAeq", "PressureSurfaceLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerSurfaceCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "SoundPowerSurfaceLAeq", "SoundPowerSurfaceLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensitySurfaceCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "IntensitySurfaceLAeq", "IntensitySurfaceLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureSurfaceCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, "PressureSurfaceLAeq", "PressureSurfaceLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // PIIndexSurfaceCPBLeq again has no weighting letter and links to both surface PI index
      // broadband parameters.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexSurfaceCPBLeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "PIIndexSurfaceLAeq", "PIIndexSurfaceLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // Surface CPB status, built by hand with the integer argument 1, like SegmentStatusCPB.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SurfaceStatusCPB", 1, ParameterDataType.Int16, null, null);
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;



      // All-tier CPB entries also use SICpbSurface, just as the All broadband entries use
      // SISurface. They link to the All broadband names.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerAllCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      // The two string arguments must match SoundPowerAllLAeq and SoundPowerAllLZeq exactly as
      // spelled where those parameters are created above.
      AddUserObjectInfo(p, p.Name, "SoundPowerAllLAeq", "SoundPowerAllLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensityAllCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "IntensityAllLAeq", "IntensityAllLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureAllCPBLAeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, "PressureAllLAeq", "PressureAllLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "SoundPowerAllCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "SoundPowerAllLAeq", "SoundPowerAllLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IntensityAllCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "IntensityAllLAeq", "IntensityAllLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PressureAllCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, "PressureAllLAeq", "PressureAllLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // PIIndexAllCPBLeq follows the same single-entry pattern as the other two PI index CPB
      // parameters.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PIIndexAllCPBLeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, "PIIndexAllLAeq", "PIIndexAllLZeq");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // All-tier CPB status, built like the other CPB status parameters.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "TotalStatusCPB", 1, ParameterDataType.Int16, null, null);
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;





      // There is one DynamicCapability entry per tier. Each passes null to AddUserObjectInfo, so
      // none is linked to broadband names. The total variant uses SICpbTotal, while the surface
      // and all variants share SICpbSurface.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "DynamicCapabilityCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbTotal, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "DynamicCapabilitySurfaceCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "DynamicCapabilityAllCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // ExtNoiseCPB is the first entry placed in group SICpbSegment. It has no broadband link.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "ExtNoiseCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;



      // RepeatabilityLimitA is broadband: it passes 0 and uses IntensityBroadBand. It names itself
      // in the third slot and passes an empty string in the fourth.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "RepeatabilityLimitA", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, "RepeatabilityLimitA", "");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // The CPB counterpart names RepeatabilityLimitA in the third slot and passes null in the
      // fourth, rather than the empty string used just above.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "RepeatabilityLimitCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, "RepeatabilityLimitA", null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // This entry and the next use the unit pair UnitNoUnit with UnitNumber100 instead of
      // UnitdB100 with UnitdB. The FieldNonUniformity entries below use the same pair.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "TemporalVariabilityCPB", 1, ParameterDataType.Int16, ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "TemporalVariabilityLimitCPB", 1, ParameterDataType.Int16, ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // The convergence index and its limit return to the dB unit pair and sit in SICpbSegment.
      // Both pass null links.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "ConvergenceIndexCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "ConvergenceIndexLimitCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // FieldNonUniformity follows the Repeatability pattern. The A entry is broadband in
      // SISurface and names itself with an empty fourth argument; the CPB entry sits in
      // SICpbSurface and names the A entry with null.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "FieldNonUniformityA", 0, ParameterDataType.Int16, ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SISurface, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, "FieldNonUniformityA", "");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "FieldNonUniformityCPB", 1, ParameterDataType.Int16, ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSurface, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, "FieldNonUniformityA", null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // Both FieldNonUniformity limit entries go to SICpbSegment, whereas the measured values go
      // to SISurface and SICpbSurface.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "FieldNonUniformityLimitA", 0, ParameterDataType.Int16, ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.IntensityBroadBand);
      AddUserObjectInfo(p, p.Name, "FieldNonUniformityLimitA", "");
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // FieldNonUniformityLimitCPB links to FieldNonUniformityLimitA, just as
      // FieldNonUniformityCPB links to FieldNonUniformityA.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "FieldNonUniformityLimitCPB", 1, ParameterDataType.Int16, ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.IntensityCPB);
      AddUserObjectInfo(p, p.Name, "FieldNonUniformityLimitA", null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // p is reassigned three times in a row. Only FieldCheckDifferenceLimitCPB, the last one,
      // receives the hand-built user object below. The difference and status parameters keep
      // whatever CreateAddSimpleOutputParameter returned.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "FieldCheckDifferenceCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      // The status entry passes null units, like the other status parameters.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "FieldCheckDifferenceStatusCPB", 1, ParameterDataType.Int16, null, null);
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "FieldCheckDifferenceLimitCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      // This user object belongs to FieldCheckDifferenceLimitCPB. It is set up the same way as for
      // the status parameters, with no group or display metadata.
      p.UserObject = new UserObject();
      ((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject(p.Name);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;


      // These three PResIIndex entries are all in SICpbSegment with display type CPBSlow, and none
      // is linked to broadband names.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "MinPResIIndexCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "LastPResIIndexCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "PResIIndexCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
      AddBasicEnvUserObjectInfo(p, EParameterType.eq, EParameterGroup.SICpbSegment, EDisplayType.CPBSlow);
      AddUserObjectInfo(p, p.Name, null, null);
      ((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;

      // Both compliance status parameters get no user object. Their returned references are
      // overwritten without use.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "IECComplianceStatusCPB", 1, ParameterDataType.Int16, null, null);
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "LastIECComplianceStatusCPB", 1, ParameterDataType.Int16, null, null);


      // Boolean flags with null units.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "GainPanelClick", 0, ParameterDataType.Boolean, null, null);
      // CompassDirection is the parameter p refers to on the next line.
      p = CreateAddSimpleOutputParameter(model.Localization,
         parameters, outputParameters, "CompassDirection", 0, ParameterDataType.Boolean, null, null);
      // Only CompassDirection gets UndefinedValue set to false here. GainPanelClick keeps whatever
      // value CreateAddSimpleOutputParameter gave it.
      p.UndefinedValue = false;



      // Measurement machine
      IParameter par = ParameterFactory.CreateScalarParameter(
          "MeasurementMachine",
         ParameterDataType.Enum,
         States.Paused,
         States.Running,
         States.Stopped,
         States.WaitForTrigger,
         States.BuildUp,
         States.Escape,
         States.Stored,
         States.Halted,
         States.wfstore,
         States.wfpause,
         States.ptReached,
         States.Autorange,
         States.Error,
         States.wfpauseStore,
         States.PausedBeforeStore,
         States.RunningScan2,
         States.ptReachedScan2,
         States.Scan1Done,
         States.Scan2Done);

      // The measurement state parameter is made with ParameterFactory.CreateScalarParameter as an
      // Enum over the listed States values, not through CreateAddSimpleOutputParameter. Its user
      // object, localization, flags and collection membership are therefore set up explicitly
      // below. The UserObject must exist before the later cast assigns its SpecificUserObject.
      par.UserObject = new UserObject();


      // This is the only place in the method that guards on model being non-null before calling
      // Localize.
      if (model != null)
      {
        // Localizes the parameter, passing its own name.
        model.Localization.Localize(par, par.Name);
      }

      // Undefined is set to true on this parameter.
      par.Undefined = true;
      // AlwaysUpdate is set on no other parameter in this method. Unlike the status parameters,
      // this one's BasicEnvUserObject is made with the parameterless constructor, and
      // BaseLocalName is not assigned.
      par.AlwaysUpdate = true;
      ((UserObject)par.UserObject).SpecificUserObject = new BasicEnvUserObject();
      // Added to parameters first, then to outputParameters.
      parameters.Add(par);

      // Both collections receive the same object reference, so changes made through either
      // collection affect one parameter.
      outputParameters.Add(par);


      // The axis limits are Double with UnitdB as both units, unlike the Int16 entries that use
      // UnitdB100. They get no user object, and their returned references are not used.
      p = CreateAddSimpleOutputParameter(model.Localization,
        parameters, outputParameters, "SIYAxisMax", 0, ParameterDataType.Double, ModelUnits.UnitdB, ModelUnits.UnitdB);
      p = CreateAddSimpleOutputParameter(model.Localization,
        parameters, outputParameters, "SIYAxisMin", 0, ParameterDataType.Double, ModelUnits.UnitdB, ModelUnits.UnitdB);
    }
    #endregion
  }
}
