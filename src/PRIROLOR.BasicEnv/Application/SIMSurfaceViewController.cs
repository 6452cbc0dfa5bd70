using System;
using System.Collections;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The surface of the sound intensity measurement view (SurfaceView element of a view).
	/// </summary>
	public class SIMSurfaceViewController : SurfaceViewController
	{
		public SIMSurfaceViewController(IModel model, CppControl parent, DynamicForm form, ViewController viewController,
			ArrayList selectionCollections, BKXmlTextReader xmlReader)
			: base(model, parent, form, viewController, selectionCollections, xmlReader, "SIMSurfaceViewController", "SurfaceView")
		{
			selectedParameterName = model.SetupParameters["SelectedParameter"];
			UpdateSelectedParameter(selectedParameterName, parameterName);
		}
	}
}
