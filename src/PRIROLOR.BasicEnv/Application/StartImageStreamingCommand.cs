/*
 * Starts image recording through the model's image recorder for the logged-in user. Any exception
 * from the recorder is caught here and does not reach the caller.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class StartImageStreamingCommand : ModelCommand
        {
            #region Constructors

            public StartImageStreamingCommand(Model model)
                : base("StartImageStreaming", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                if (model.CurrentUser == null)
                    return;

                try
                {
                    model.ImageRecorder.RecordImage();
                }
                catch (Exception e)
                {
                    // The exception text is built from the exception and a context string, but it
                    // is neither rethrown nor shown to the user.
                    Model.GetFullExceptionText(e, "Cannot record image");
                }
            }

            #endregion
        }
    }
}
