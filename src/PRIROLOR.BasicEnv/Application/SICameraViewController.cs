using System;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The Images view of a sound intensity task: the camera view with a surface selection drawn
	/// on the picture (DrawEnable when the page is entered to select the surface).
	/// </summary>
	public class SICameraViewController : CameraViewController
	{
		public SICameraViewController(IModel model, DynamicForm parent, CameraPageController pageController, string type)
			: base(model, parent, pageController, type)
		{
		}

		protected override CppCameraView CreateCameraView(CppControl parent, bool g4)
		{
			return new CppSICameraView(parent, g4);
		}

		public CppSICameraView SICameraView
		{
			get { return (CppSICameraView)cameraView; }
		}
	}
}
