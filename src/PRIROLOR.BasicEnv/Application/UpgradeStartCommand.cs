/*
 * Starts an upgrade through the model. The command is always enabled and does not check for a
 * logged-in user.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
    internal class UpgradeStartCommand : ModelCommand
    {
        #region Public Methods

        ///<summary>
        ///Constructor
        ///</summary>
        public UpgradeStartCommand(Model model)
            : base("UpgradeStart", model)
        {
        }

        public override void Execute()
        {
            model.UpgradeStart();
        }
        #endregion

        #region Public Properties
        
        /// <summary>
        /// Overridden to return true, so an upgrade can start in any state.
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
