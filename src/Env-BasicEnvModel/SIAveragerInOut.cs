/*
 * Holds the averager's published results; intensityCpbZ is twice the band count, with levels in
 * the first half and direction markers in the second.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  public class SIAveragerInOut
  {
    public short[] pressureCpbZ;
    public short[] intensityCpbZ;
    public short overloadPercent;
    public bool latchedOverload;
    public int elapsedTime;
    public int measurementTime;

    public SIAveragerInOut(int noSpectralLines)
    {
      pressureCpbZ = new short[noSpectralLines];
      intensityCpbZ = new short[noSpectralLines + noSpectralLines];
    }
  }
}
