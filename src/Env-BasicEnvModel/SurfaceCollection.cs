using System;
using System.Collections;

using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Collection of surface managers.
	/// </summary>
	public class SurfaceCollection : ArrayList, IDisposable
	{
		protected bool disposed = false;

		protected IModel model = null;
		#region Constructor and destructor
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="model">The model</param>
		public SurfaceCollection( IModel model ) : base()
		{
			this.model = model;
		}
		#endregion Constructor and destructor

		/// <summary>
		/// Adds a surface manager and sets its ID to its index.
		/// </summary>
		/// <param name="value">The surface manager.</param>
		public override int Add (object value) 
		{
			// The ID becomes the list index, so the first item added this way gets ID 0.
			int returnvalue = base.Add (value);
			((ISurfaceManager)value).ID = (short)returnvalue;
			return returnvalue;
		}

		/// <summary>
		/// Sets ID to the given surface number instead of the index. GetSurface matches on ID, so
		/// items added here are found by that number.
		/// </summary>
		public virtual void Add (object value, int surfaceNo) 
		{
			base.Add (value);
			((ISurfaceManager)value).ID = (short)surfaceNo;
		}

		public ISurfaceManager GetSurface(int surfaceNumber) 
		{
			ISurfaceManager returnvalue = null;
			// Returns the first item whose ID matches, or null if none does. Both sides are
			// compared as short.
			foreach (ISurfaceManager item in this) 
			{
				if (item.ID == (short)surfaceNumber) 
				{
					returnvalue = item;
					break;
				}
			}
			return returnvalue;
		}

		public void Reset()
		{
			// Every item is cast to SurfaceManager, so an item of any other ISurfaceManager type
			// throws InvalidCastException here.
			foreach (SurfaceManager item in this)
			{
				item.Dispose();
			}
			Clear ();
		}

		#region Dispose-related
		~SurfaceCollection()
		{
			//
			// Simply call Dispose(false).
			//
			
			Dispose (false);
		}
		
		/// <summary>
		/// Disposes the object.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Disposes the object.
		/// </summary>
		/// <param name="disposing">True if disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			lock(this)
			{
				if(disposing && !disposed)
				{
					this.model = null;
				}
				disposed = true;

				Reset();
			}
		}
		#endregion Dispose-related
	}
}
