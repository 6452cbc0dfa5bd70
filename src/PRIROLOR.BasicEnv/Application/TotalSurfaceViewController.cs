using System;
using System.Collections;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The total of all surfaces in the sound intensity result view (TotalSurfaceView element).
	/// </summary>
	public class TotalSurfaceViewController : SurfaceViewController
	{
		public TotalSurfaceViewController(IModel model, CppControl parent, DynamicForm form, ViewController viewController,
			ArrayList selectionCollections, BKXmlTextReader xmlReader, string name)
			: base(model, parent, form, viewController, selectionCollections, xmlReader, name, "TotalSurfaceView")
		{
		}
	}
}
