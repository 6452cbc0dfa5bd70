using System;
using System.Collections;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The surface of the sound intensity result view (SurfaceView element of a result view).
	/// </summary>
	public class SIRSurfaceViewController : SurfaceViewController
	{
		public SIRSurfaceViewController(IModel model, CppControl parent, DynamicForm form, ViewController viewController,
			ArrayList selectionCollections, BKXmlTextReader xmlReader, string name)
			: base(model, parent, form, viewController, selectionCollections, xmlReader, name, "SurfaceView")
		{
		}
	}
}
