/*
 * Command that hands a raw bitmap pointer to the model's image recorder, and does nothing when no
 * user is current.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    internal class InitializeCameraParametersCommand : ModelCommand
    {
        public override void Execute(IntPtr bitmapData)
        {
            if (model.CurrentUser == null)
                return;

            model.ImageRecorder.AssignBitmapToCamera(bitmapData);
        }

        public InitializeCameraParametersCommand(Model model) : base("InitializeCameraParameters", model)
        {
        }
    }
}
