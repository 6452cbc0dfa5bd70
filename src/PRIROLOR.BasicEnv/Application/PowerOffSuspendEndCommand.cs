/*
 * Holds the two commands that bracket a power-off suspend. The start command raises TurnOff on the
 * model's state machine, and the end command hands control back to the model. Neither one checks
 * for a logged-in user, so both work with or without a session.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class PowerOffSuspendEndCommand : ModelCommand
        {
            #region Constructors

            public PowerOffSuspendEndCommand(Model model)
                : base("PowerOffSuspendEnd", model)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// Ending the suspend goes through a model method rather than a state-machine
            /// transition.
            /// </summary>
            public override void Execute()
            {
                model.ModelPowerOffSuspendEnd();
            }

            #endregion
        }
	
        internal class PowerOffSuspendStartCommand : ModelCommand
        {
            #region Constructors

            public PowerOffSuspendStartCommand(Model model)
                : base("PowerOffSuspendStart", model)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// Starting the suspend is a TurnOff transition of the state machine.
            /// </summary>
            public override void Execute()
            {
                model.StateMachine.DoTransition(ModelStateTransition.TurnOff);
            }

            #endregion
        }
    }
}
