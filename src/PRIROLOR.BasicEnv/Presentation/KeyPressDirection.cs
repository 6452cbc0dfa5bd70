/*
 * Direction of a key press: none, right or left.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
    public enum KeyPressDirection
    {
        NONE,
        RIGHT,
        LEFT
    }
}
