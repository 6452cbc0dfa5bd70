/*
 * Deletes the transducer with the given id through the model, and does nothing when no user is
 * logged in.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
	namespace Application
	{
		internal class DeleteTransducerCommand : ModelCommand
		{
			#region Constructors

			public DeleteTransducerCommand(Model model)
				: base("DeleteTransducer", model)
			{
			}
			#endregion

			#region Methods

			public override void Execute(string transducerId)
			{
				if (model.CurrentUser == null)
					return;

				model.DeleteTransducer(transducerId);
			}

			#endregion
		}
	}
}
