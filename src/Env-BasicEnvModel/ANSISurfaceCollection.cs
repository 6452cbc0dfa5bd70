/*
 * Keeps surface managers in a list and finds them by short ID through each item's
 * IANSISurfaceManager view; an added item's ID comes from its list index or from a given surface
 * number.
 */
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Collection of ANSI surface managers.
	/// </summary>
	public class ANSISurfaceCollection : SurfaceCollection
	{
		#region Constructor and destructor
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="model">The model</param>
		public ANSISurfaceCollection( IModel model ) : base( model )
		{
			this.model = model;
		}
		#endregion Constructor and destructor

		public override int  Add(object value)
		{
			int returnvalue = base.Add (value);
			((IANSISurfaceManager)value).ID = (short)returnvalue;
			return returnvalue;
		}
	
		public override void Add (object value, int surfaceNo) 
		{
			base.Add (value);
			((IANSISurfaceManager)value).ID = (short)surfaceNo;
		}
	
		/// <summary>
		/// This hides the base lookup with `new`, so a caller holding a SurfaceCollection reference
		/// gets the base version.
		/// </summary>
		public new IANSISurfaceManager GetSurface(int surfaceNumber) 
		{
			IANSISurfaceManager returnvalue = null;
			foreach (IANSISurfaceManager item in this) 
			{
				if (item.ID == (short)surfaceNumber) 
				{
					returnvalue = item;
					break;
				}
			}
			return returnvalue;
		}
	}
}
