/*
 * Pop-up severity levels are None 0, Information 1, Warning 2 and Error 3.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum PopUpSeverity { None = 0, Information, Warning, Error, }
}
