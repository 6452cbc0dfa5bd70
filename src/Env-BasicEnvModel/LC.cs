using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Licence check of the measurement machine. A measurement may start or continue only when the
    /// licences the current template requires are installed in the instrument's resource management.
    /// </summary>
    public class LC
    {
        private const string ToneAssessmentLicense = "BZ7231";

        private ITemplateModelSupport model;

        public LC(ITemplateModelSupport model)
        {
            if (model == null)
                throw new ArgumentNullException("model", "LC constructor - the 'model' argument must not be 'null'");

            this.model = model;
        }

        /// <summary>
        /// True when every licence in the current template's RequiredLicense is valid (see
        /// Model.ValidCheck). Without a template or an application model there is nothing licensed.
        /// </summary>
        public bool Valid()
        {
            Model application = model as Model;
            ITemplateModel templateModel = model.TemplateModel;
            if (application == null || templateModel == null)
                return false;

            return application.ValidCheck(templateModel.RequiredLicense);
        }

        /// <summary>
        /// True on a real instrument when the tone assessment licence is valid.
        /// </summary>
        public bool IsToneAssessmentLicenseAvailable()
        {
            Model application = model as Model;
            if (application == null || model.InstrumentType == InstrumentTypes.TypeUnknown)
                return false;

            return application.ValidCheck(new string[] { ToneAssessmentLicense });
        }
    }
}
