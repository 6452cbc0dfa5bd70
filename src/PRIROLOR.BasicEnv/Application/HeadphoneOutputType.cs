/*
 * Headphone output choices numbered 0 to 5; AnnotationsOnly = 0 is the default value.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum HeadphoneOutputType
    {
        AnnotationsOnly = 0,
        InputAWeighted = 1,
        InputCWeighted = 2,
        InputZWeighted = 3,
        Input = 4,
        InputBWeighted = 5
    }
}


/* end of file */
