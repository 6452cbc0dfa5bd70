/*
 * Stops an upgrade through the model. The command is always enabled and does not check for a
 * logged-in user.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
    internal class UpgradeStopCommand : ModelCommand
    {
        #region Public Methods

        ///<summary>
        ///Constructor
        ///</summary>
        public UpgradeStopCommand(Model model)
            : base("UpgradeStop", model)
        {
        }

        public override void Execute()
        {
            model.UpgradeStop();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Overridden to return true, so an upgrade can be stopped in any state.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
