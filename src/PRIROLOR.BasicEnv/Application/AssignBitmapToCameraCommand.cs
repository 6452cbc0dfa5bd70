/*
 * Passes a raw bitmap pointer to the model's image recorder, which attaches it to the camera, but
 * only while a user is logged in.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class AssignBitmapToCameraCommand : ModelCommand
        {
            #region Constructors

            public AssignBitmapToCameraCommand(Model model)
                : base("AssignBitmapToCamera", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute(IntPtr bitmapData)
            {
                // With no current user the pointer is ignored and nothing is passed to the
                // recorder.
                if (model.CurrentUser == null)
                    return;

                model.ImageRecorder.AssignBitmapToCamera(bitmapData);
            }

            #endregion
        }
    }
}
