/*
 * Narrows the sound level meter's setup choices for the light variant by trimming the sound
 * recording mode list, the frequency weighting list and the trigger input type list. What survives
 * depends on the SLM generation, on whether measurements are supported, and on the frontend's
 * Matron support flag. Both overrides edit the shared setupParameters lists in place. The mode and
 * trigger lists are addressed by enum value used as a list position, so each removal changes where
 * the later entries sit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application.BasicEnv;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class MeasurementMachineSLMLight : MeasurementMachineSLM
    {
        #region constructor, destructor ------------------------------------------------

        public MeasurementMachineSLMLight(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel,
          IParameterCollection outputParameters, bool measurementsSupported)
            : base(model, templateModel, outputParameters, measurementsSupported) { }
        /// <summary>
        /// Calls the base only while the inherited disposed flag is false, so a repeated call after
        /// disposal does nothing here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Expects each mode entry to sit at the position equal to its SoundRecordingMode value.
        /// Entries go from the highest position down because each Remove shifts everything after it
        /// one place left. Taking Exclude (3) first would move the old index-4 entry to 3, and the
        /// next lookups would hit the wrong items. Of positions 3 to 9, only TriggerInput can
        /// survive, and only on G3 or later.
        /// </summary>
        protected override void AdjustSoundRecordingSetupParameters()
        {
            IParameter par = setupParameters["SoundRecordingMode"];
            ValueDomainListRecord item = null;

            soundRecordingBlock.PostRecordingOffset = 1;
            // adjust sound recording mode list
            item = par.List[(int)SoundRecordingMode.ImageEvent];    // 9
            par.List.Remove(item);

            item = par.List[(int)SoundRecordingMode.ToleranceExceedance];  // 8
            par.List.Remove(item);

            item = par.List[(int)SoundRecordingMode.AllEvents];  // 7
            par.List.Remove(item);

            item = par.List[(int)SoundRecordingMode.Timer];                // 6
            par.List.Remove(item);

            item = par.List[(int)SoundRecordingMode.Level];                  // 5
            par.List.Remove(item);

            // Trigger input recording stays only on G3 or later. On older generations it is
            // removed here, still in descending order, before index 3.
            if (model.SlmGeneration < SlmGeneration.G3)
            {
                item = par.List[(int)SoundRecordingMode.TriggerInput];               // 4
                par.List.Remove(item);
            }

            item = par.List[(int)SoundRecordingMode.Exclude];                    // 3
            par.List.Remove(item);

            //modify frequency weighting list
            par = setupParameters["SoundRecordingFrequencyWeighting"];

            // find Z
            // Z is searched for, not taken by index
            for (int i = 0; i < ((ICollection)par.List).Count; i++)
            {

                // Casts each entry's Value to FreqWeight, so every value in this list is expected
                // to be of that type.
                if ((FreqWeight)par.List[i].Value == FreqWeight.Z)
                {
                    item = par.List[i];
                    par.List.Remove(item);
                    // Stops at the first Z so the loop never reads on past a list that has just
                    // shrunk. A list without Z is left unchanged, and any second Z entry would
                    // stay.
                    break;
                }
            }
        }

        /// <summary>
        /// Only G3 or later changes anything here. TriggerInputType is enabled and preset to
        /// VoltageLevel. When measurements are supported, its list loses NoneForFFT and VoltageAt,
        /// and also ZH0666 if the frontend lacks Matron support.
        /// </summary>
        protected override void InitializeTriggerInputSetupParameters()
        {
            // Before G3, the trigger input parameter keeps its base setup untouched.
            if (model.SlmGeneration >= SlmGeneration.G3)
            {
                setupParameters["TriggerInputType"].Enabled = true;
                setupParameters["TriggerInputType"].Value = TriggerInputType.VoltageLevel;
                if (measurementsSupported)
                {
                    IParameter par = setupParameters["TriggerInputType"];

                    // Each index is an enum value applied to the list as it stands after the
                    // previous Remove, so the order of removals decides which entries the later
                    // lookups hit.
                    ValueDomainListRecord item = par.List[(int)TriggerInputType.NoneForFFT];
                    par.List.Remove(item);

                    item = par.List[(int)TriggerInputType.VoltageAt];
                    par.List.Remove(item);

                    // ZH0666 stays only when the frontend reports Matron support.
                    if (!frontend.Settings.MatronSupported)
                    {
                        par = setupParameters["TriggerInputType"];
                        item = par.List[(int)TriggerInputType.ZH0666];
                        par.List.Remove(item);
                    }
                }
            }
        }

        #endregion
    }
}
