/*
 * Adds user-typed add and remove methods and an indexer that casts entries of the inner list to
 * IPersistentDataUser.
 */
using System.Collections.Generic;

namespace PRIROLOR.BasicEnv.Application
{
	public class PersistentDataUserCollectionRemote : PersistentDataUserCollection
	{
		public PersistentDataUserCollectionRemote() : base()
		{
		}

		/// <summary>
		/// Returns the index that base.Add reports for the new entry.
		/// </summary>
		public int AddUser(IPersistentDataUser obj)
		{
			return base.Add(obj);
		}

		public void RemoveUser(IPersistentDataUser obj)
		{
			this.Remove(obj);
		}

		#region Overide

		public override IPersistentDataUser this[int index]
		{
			get	{ return (IPersistentDataUser)InnerList[index]; }
			set	{ InnerList[index] = value; }
		}

		#endregion
	}
}
