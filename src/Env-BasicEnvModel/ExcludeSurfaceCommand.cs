/*
 * Command "ExcludeSurface" that takes a boxed surface number and passes it on to
 * SIModel.ExcludeSurface.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class ExcludeSurfaceCommand : BasicEnvModelCommand
    {
        /// <summary>
        /// The template model is held apart from the base model, and Execute casts it to SIModel.
        /// </summary>
        ITemplateModel templateModel;
        public ExcludeSurfaceCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("ExcludeSurface", model, measMachine)
        {
            this.templateModel = tempModel;
        }

        /// <summary>
        /// The argument must be a boxed int. A boxed long or short fails the unboxing cast.
        /// </summary>
        public override void Execute(object surfaceNumber)
        {
            ((BasicEnv.SIModel)templateModel).ExcludeSurface((int)surfaceNumber);
        }
    
    }
}
