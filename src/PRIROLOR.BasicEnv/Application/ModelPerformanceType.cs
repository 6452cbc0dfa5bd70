/*
 * Identifies individual model operations by name. These include creating models, servers and
 * displays, initializing the model, loading, saving, switching and unloading templates and
 * projects, and starting, stopping, pausing and calibrating the template model. All values are
 * implicit and start at None = 0.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum ModelPerformanceType
    {
        None,
        BasicEnvModelCreate,
        DisplayManagerCreate,
        GUILoadTemplate,
        InstrumentDetectServerCreate,
        LoggingCPBModelCreate,
        LoggingSLMModelCreate,
        EnhancedLoggingCPBModelCreate,
        MeasurementMachineBaseCreate,
        MeasurementMachineSLMCPBInitialize,
        MeasurementMachineLoggingInitialize,
        ModelCreate,
        ModelInitialize,
        ModelInitializeTransducer,
        ModelInitializeUser,
        ModelLoadProject,
        ModelLoadTemplate,
        ModelLoadTemplateModel,
        ModelSaveProject,
        ModelSaveModelToProject,
        ModelShowLogin,
        ModelStartupUser,
        ModelSwitchProject,
        ModelSwitchTemplate,
        ModelSwitchTemplateModel,
        ModelUnloadTemplateModel,
        ModelUpdateCurrentCalibration,
        ModelUpdateCurrentTransducer,
        ModelUpdateTransducers,
        RemoteCreate,
        RemoteDisplayCreate,
        TemplateModelCreate,
        TemplateModelLoadFromProject,
        TemplateModelLoadFromTemplate,
        TemplateModelPause,
        TemplateModelSaveToProject,
        TemplateModelSaveToTemplate,
        TemplateModelStart,
        TemplateModelStartCalibration,
        TemplateModelStop,
        TemplateModelStopCalibration,
        TemplateModelSwitchTemplateType,
        UpDownSlmServerCreate,
        EnhancedLoggingSLMModelCreate,
        TemplateModelContinueCalibration,

        /// <summary>
        /// Count is 45 because it follows the 45 members None through
        /// TemplateModelContinueCalibration (values 0 to 44). An array of length Count therefore
        /// has one slot per member, including None. Inserting a member anywhere shifts every later
        /// value, including Count.
        /// </summary>
        Count // Must be last one
    }
}
