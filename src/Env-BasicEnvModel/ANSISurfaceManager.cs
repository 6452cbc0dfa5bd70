/*
 * A surface manager that also keeps an ANSIType, half-N by default, and passes the
 * double-rows-or-columns setting straight through to the inherited surfaceInfo. It strips a ".N"
 * or ".N/2" marker from a given name or from the current surface name.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{

	public class ANSISurfaceManager: SurfaceManager, IANSISurfaceManager
	{
		public static string fullN = ".N";
		public static string halfN = ".N/2";

		/// <summary>
		/// Only the first ".N" is located; if ".N/2" occurs anywhere, four characters are removed
		/// there instead of two. Example: "Room.N/2" finds index 4, so Remove(4, 4) returns "Room";
		/// a name without ".N" is returned unchanged.
		/// </summary>
		public static string GetBaseName(string name)
		{
			string baseName = name;
			int n = baseName.IndexOf(ANSISurfaceManager.fullN);
			if (n >= 0 ) 
			{
				int l = 2;
				if (baseName.IndexOf(ANSISurfaceManager.halfN) >= 0)
				{
					l = 4;
				}
				baseName = baseName.Remove(n, l);
			}
			return baseName;
		}

		private ANSIType myType;

		#region Constructors
		public ANSISurfaceManager()
		{
			myType = ANSIType.halfN;
		}
		public ANSISurfaceManager(IModel model, ANSIType ansiType): base(model)
		{
			myType = ansiType;
		}


		public ANSISurfaceManager(short rows, short columns, IModel model, ANSIType ansiType): base(rows, columns, model)
		{
			myType = ansiType;
		}

		public ANSIType Type
		{
			get
			{
				return myType;
			}
			set
			{
				myType = value;
			}
		}

		public DoubleWhat DoubleRowsOrCols
		{
			get
			{
				return surfaceInfo.DoubleNoOf;
			}
			set
			{
				surfaceInfo.DoubleNoOf = value;
			}
		}

		public string BaseName
		{
			get
			{
				string baseName = surfaceInfo.SurfaceName;
				int n = baseName.IndexOf(ANSISurfaceManager.fullN);
				if (n >= 0) 
				{
					int l = 2;
					if (baseName.IndexOf(ANSISurfaceManager.halfN) >= 0) 
					{
						l = 4;
					}
					baseName = baseName.Remove(n, l);
				}
				return baseName;
			}
		}
	}
		#endregion
}
