namespace PRIROLOR.BasicEnv.Application
{
}
