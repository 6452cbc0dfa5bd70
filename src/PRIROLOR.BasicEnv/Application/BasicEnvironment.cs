/*
 * Declares a delegate type for callbacks that take one boolean argument and return nothing.
 */
namespace PRIROLOR.BasicEnv.Application
{
    delegate void OverloadHandler(bool value);
}
