/*
 * Command "DoubleExisting" that takes a DoubleWhat value boxed as object and passes it on to
 * SIModel.DoubleExisting.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class DoubleExistingCommand : BasicEnvModelCommand
    {
        /// <summary>
        /// The template model is given separately from the base model, and Execute casts it to
        /// SIModel.
        /// </summary>
        ITemplateModel templateModel;

        public DoubleExistingCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("DoubleExisting", model, measMachine)
        {
            this.templateModel = tempModel;
        }

        /// <summary>
        /// The argument must unbox to DoubleWhat, or InvalidCastException is thrown.
        /// </summary>
        public override void Execute(object doubleNoOf)
        {
            ((BasicEnv.SIModel)templateModel).DoubleExisting((DoubleWhat)doubleNoOf);
        }
    
    }
}
