/*
 * Turns a shutdown reason, given as the name of a ShutdownReason value, into the matching
 * state-machine transition. Before power-off, emergency power-off and exit it marks the project as
 * not dirty. Suspend leaves that flag alone. There is no user check, so shutdown works in any
 * session state.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class ShutdownCommand : ModelCommand
        {
            #region Constructors

            public ShutdownCommand(Model model)
                : base("Shutdown", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute(String info)
            {
                ShutdownReason reason = (ShutdownReason)BKEnum.Parse(typeof(ShutdownReason), info);
                switch (reason)
                {
                    // ProjectDirty is cleared before the transition, so the power-off path does
                    // not treat the open project as having unsaved changes.
                    case ShutdownReason.PowerOff:
                        {
                            model.SystemParameters["ProjectDirty"].SetValue(false);
                            model.StateMachine.DoTransition(ModelStateTransition.PowerOff);
                        }
                        break;

                    case ShutdownReason.EmergencyPowerOff:
                        {
                            model.SystemParameters["ProjectDirty"].SetValue(false);
                            model.StateMachine.DoTransition(ModelStateTransition.PowerOffEmergency);
                        }
                        break;

                    case ShutdownReason.Exit:
                        {
                            model.SystemParameters["ProjectDirty"].SetValue(false);
                            model.StateMachine.DoTransition(ModelStateTransition.Exit);
                        }
                        break;

                    // Suspend does not touch ProjectDirty, so unsaved changes are still flagged
                    // when the device resumes.
                    case ShutdownReason.Suspend:
                        {
                            model.StateMachine.DoTransition(ModelStateTransition.Suspend);
                        }
                        // A reason with no case here falls through the switch and has no effect.
                        break;
                }
            }

            #endregion
        }
    }
}
