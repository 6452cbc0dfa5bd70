/*
 * Converts numbers between two unit expressions using one multiplicative factor. Setting either
 * unit recomputes the factor once both are present. ConvertTo multiplies by the factor and
 * ConvertFrom divides by it. The factor comes from normalizing both units to SI basic form,
 * checking that their parts and exponents match, and dividing the two normalized numbers. A
 * logarithmic source unit that has a reference is first turned into a linear value.
 */
namespace PRIROLOR.Platform.Utility {
  using System;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Xml.Serialization;


  [ClassInterface(ClassInterfaceType.None)]
  [Guid("D57377BC-BDEF-4128-AA01-54FF8D4E6712"), ProgId("BKPlatform.UnitConversionScaled")]
  public class UnitConversionScaled: IUnitConversion, COM.IUnitConversionCOM
  {
    private IUnit unitFrom;
    private IUnit unitTo;
    /// <summary>
    /// Factor used by ConvertTo and ConvertFrom; it stays 0.0 until both units are set.
    /// </summary>
    private double convertFactor;

    public virtual IUnit UnitFrom {
      get { return unitFrom; }
      set {
        if (value == null) {
          throw new ArgumentNullException("UnitFrom", "UnitConversionScaled.UnitFrom - the unit to convert from cannot be 'null'");
        }
        unitFrom = value;
        CalculateConversion();
      }
    }

    public virtual IUnit UnitTo {
      get { return unitTo; }
      set {
        if (value == null) {
          throw new ArgumentNullException("UnitTo", "UnitConversionScaled.UnitFrom - the unit to convert to cannot be 'null'");
        }
        unitTo = value;
        CalculateConversion();
      }
    }

    /// <summary>
    /// Example: from a unit normalizing to 1000 m into one normalizing to 1 m, the factor is 1000,
    /// so ConvertTo(2) returns 2000 and ConvertFrom(2000) returns 2.
    /// </summary>
    public virtual double ConvertTo(double numberFrom)
    {
      if (!IsInitialized()) {
        throw new InvalidOperationException("UnitConversionScaled.ConvertTo - the unit conversion object is not initialized correctly; cannot convert");
      }

      return(numberFrom*convertFactor);
    }

    public virtual double ConvertFrom(double numberTo)
    {
      if (!IsInitialized()) {
        throw new InvalidOperationException("UnitConversionScaled.ConvertFrom - the unit conversion object is not initialized correctly; cannot convert");
      }

      return(numberTo/convertFactor);
    }

    public UnitConversionScaled()
    {
      unitFrom = null;
      unitTo = null;
      convertFactor = 0.0;
    }

    public UnitConversionScaled(IUnit unitFrom, IUnit unitTo)
    {
      // The first setter call finds UnitTo still null and computes nothing; the second one
      // computes the factor. A null argument throws ArgumentNullException from the setter.
      convertFactor = 0.0;
      UnitFrom = unitFrom;
      UnitTo = unitTo;
    }

    private void CalculateConversion()
    {
      double valFrom, valTo;

      // With only one unit set there is nothing to compare, so the factor is left unchanged.
      if (!IsInitialized()) {
        return;
      }

      if ((unitFrom.Reference != null) && !unitFrom.IsSimple) {
        throw new InvalidOperationException("Units containing a reference value can only be converted if they are simple values");
      }

      Unit unitNormFrom;
      // A referenced source converted to a plain target is made linear first: Power uses 10^(n/10)
      // and Amplitude uses 10^(n/20), so a number of 20 gives 100 or 10. That value scales the
      // reference's normalized number and is rebuilt as a new unit text.
      if ((unitFrom.Reference != null) && (UnitTo.Reference == null)) {
        switch (unitFrom.PhysicalQuantity.Characteristics) {
        case(PhysicalQuantityCharacteristics.Power):
          valFrom = Math.Pow(10.0,unitFrom.Number/10.0);
          break;
        case(PhysicalQuantityCharacteristics.Amplitude):
          valFrom = Math.Pow(10.0,unitFrom.Number/20.0);
          break;
        default:
          throw new InvalidOperationException("The physical quantity ("+unitFrom.PhysicalQuantity.Name+") for the unit ("+unitFrom.Text+") has no logarithmic characteristics specified and cannot be converted to a linear value.");
        }

        Unit refNorm = (Unit)unitFrom.Reference.Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null);
        UnitParser parser = new UnitParser(unitFrom.Reference.CultureInfo);
        string textNorm = parser.Construct(false, valFrom*refNorm.NumberInternal, refNorm.Parts);

        unitNormFrom = new Unit(textNorm);
      }
      else {
        unitNormFrom = (Unit)UnitFrom.Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null);
      }

      IUnit unitFromLcl = unitNormFrom;
      valFrom = unitFromLcl.Number;
      ArrayList partsFrom = unitFromLcl.UnitParts;

      IUnit unitNormTo = unitTo.Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null);
      valTo = unitNormTo.Number;
      ArrayList partsTo = unitNormTo.UnitParts;

      // Each target part that has a same-named source part must have the same exponent. The number
      // of such matches must then equal the number of source parts and of target parts.
      bool isSimilar = true;
      int cntParts = 0;
      foreach (UnitPart part1 in partsTo) {
        foreach (UnitPart part2 in partsFrom) {
          if (part2.Name == part1.Name) {
            if (part2.Exponent != part1.Exponent) {
              isSimilar = false;
              break;
            }
            cntParts++;
            break;
          }
        }
      }

      // Counting rules out extra parts on either side: m/s against m matches one part while the
      // source has two, so the conversion is rejected.
      isSimilar = isSimilar && (cntParts == partsFrom.Count) && (cntParts == partsTo.Count);
      if (!isSimilar) {
        throw new InvalidOperationException("UnitConversionScaled.CalculateConversion - Cannot convert between unit expressions - not compatible");
      }

      // Both normalized numbers are expressed in the same SI basic parts, so their ratio turns a
      // source amount into a target amount.
      convertFactor = valFrom/valTo;
    }

    private bool IsInitialized()
    {
      return((unitFrom != null) && (unitTo != null));
    }
  }
}
