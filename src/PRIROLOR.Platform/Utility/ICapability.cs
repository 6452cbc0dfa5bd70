/*
 * Declares an instance-level check of whether the implementer has a named capability.
 */
namespace PRIROLOR.Platform.Utility
{
  public interface ICapability
  {
    bool IsCapableOf ( string capability );
  }
}
