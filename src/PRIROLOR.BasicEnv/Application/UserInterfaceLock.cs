namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// One lock on the user interface, held in DynamicForm's lock list until RemoveLock takes it
	/// out again; the highest Type of all held locks is the form's lock level.
	/// </summary>
	public class UserInterfaceLock
	{
		private UserInterfaceLockType type;

		public UserInterfaceLock(UserInterfaceLockType type)
		{
			this.type = type;
		}

		public UserInterfaceLockType Type
		{
			get { return this.type; }
		}
	}
}
