/*
 * Holds one process-wide static flag, true by default, that any code can read or change.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public class ControlGUnit
    {
        private static bool m_UseGAsAcceleration = true;

        public static bool UseGAsAcceleration
        {
            get { return m_UseGAsAcceleration; }
            set { m_UseGAsAcceleration = value; }
        }
    }
}
