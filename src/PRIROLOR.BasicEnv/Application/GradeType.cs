/*
 * Defines two grade kinds with fixed, non-contiguous integer values.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public enum GradeType
	{
		/// <summary>
		/// No member is zero, so default(GradeType) matches neither name.
		/// </summary>
		Survey = 7,
		Engineering = 10
	}
}
