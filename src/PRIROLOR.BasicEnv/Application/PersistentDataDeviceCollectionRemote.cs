namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Gör det möjligt att ta bort objekt från kollektionen.
	/// </summary>
	public class PersistentDataDeviceCollectionRemote : PersistentDataDeviceCollection
	{
		public PersistentDataDeviceCollectionRemote() : base()
		{
		}

		public int AddDevice(IPersistentDataDevice obj)
		{
			return base.Add(obj);
		}

		public void RemoveDevice(IPersistentDataDevice obj)
		{
			base.Remove(obj);
		}

		/// <summary>
		/// Indexator.
		/// </summary>
		public override IPersistentDataDevice this[int index]
		{
			get
			{
				return (IPersistentDataDevice)this.InnerList[index];
			}

            set
            {
                this.InnerList[index] = value;
            }
		}

		/// <summary>
		/// Hitta via namn.
		/// </summary>
		public override IPersistentDataDevice this[string name]
		{
			get
			{
				// Returns the first device whose Name matches. Returns null if none matches or the
				// collection is empty.
				int cnt = this.Count;

				// An entry whose cast or Name lookup throws is skipped and does not end the
				// search.
				for (int n=0; n<cnt; n++) try
				{
					if (this[n].Name == name)
					{
                        return this[n];
                    }
				}
				catch
				{
				}

				return null; // not found
			}
		}
	}
}
