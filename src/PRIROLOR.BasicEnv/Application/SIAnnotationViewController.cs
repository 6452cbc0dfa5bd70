/*
 * Builds the context menus for text and image annotations by filling a DropDownContents with
 * localized labels and matching EventHandlers at the same index. It then sets currentDropDown and
 * shows the menu at the given point. Image annotations get a sixth "select for surface" entry when
 * currentAnnotationContainer is true, which reopens the current annotation through
 * SelectForSurfaceAnnotation.
 */
using System;
using System.Drawing;

using PRIROLOR.Platform.Utility;

using static PRIROLOR.BasicEnv.Presentation.CppDropDownList;

namespace PRIROLOR.BasicEnv.Application
{
	public class SIAnnotationViewController : AnnotationViewController
	{
		public SIAnnotationViewController (IModel model, DynamicForm parent, PageController pageController, string type) : base(model, parent, pageController, type)
		{
		}

		/// <summary>
		/// Each SelectionNames slot must pair with the SelectionObjects slot of the same index,
		/// because the chosen label runs the handler stored beside it.
		/// </summary>
		protected override void ShowTextAnnotationMenu (Point location)
		{
			DropDownContents list = new DropDownContents(5);
			list.Indentation = null;
			ILocalizationManager loc = model.Localization;
			list.SelectionNames[0] = loc.GetString("GUI.DropDownList.Open");
			list.SelectionObjects[0] = new EventHandler(ShowTextAnnotation);
			list.SelectionNames[1] = loc.GetString("GUI.DropDownList.Copy");
			list.SelectionObjects[1] = new EventHandler(CopyAnnotation);
			list.SelectionNames[2] = loc.GetString("GUI.DropDownList.Cut");
			list.SelectionObjects[2] = new EventHandler(CutAnnotation);
			list.SelectionNames[3] = loc.GetString("GUI.DropDownList.Delete");
			list.SelectionObjects[3] = new EventHandler(DeleteAnnotation);
			list.SelectionNames[4] = loc.GetString("GUI.DropDownList.Rename");
			list.SelectionObjects[4] = new EventHandler(RenameAnnotation);
			currentDropDown = DropDownListEnum.Annotation;
			ShowDropDownList(list, location, false);
		}
		protected override void ShowImageAnnotationMenu (Point location)
		{
			// The size must match the entries filled below: with the flag set there are 6 slots,
			// indices 0–5, so writing index 5 stays in range.
			int count = 5;
			if (currentAnnotationContainer) {
				count = 6;
			}
			DropDownContents list = new DropDownContents(count);
			list.Indentation = null;
			ILocalizationManager loc = model.Localization;
			list.SelectionNames[0] = loc.GetString("GUI.DropDownList.Open");
			list.SelectionObjects[0] = new EventHandler(ShowTextAnnotation);
			list.SelectionNames[1] = loc.GetString("GUI.DropDownList.Copy");
			list.SelectionObjects[1] = new EventHandler(CopyAnnotation);
			list.SelectionNames[2] = loc.GetString("GUI.DropDownList.Cut");
			list.SelectionObjects[2] = new EventHandler(CutAnnotation);
			list.SelectionNames[3] = loc.GetString("GUI.DropDownList.Delete");
			list.SelectionObjects[3] = new EventHandler(DeleteAnnotation);
			list.SelectionNames[4] = loc.GetString("GUI.DropDownList.Rename");
			list.SelectionObjects[4] = new EventHandler(RenameAnnotation);

			// This test must match the one that sized the list, or index 5 would be written to a
			// five-slot list.
			if (currentAnnotationContainer) {
				list.SelectionNames[5] = loc.GetString("GUI.DropDownList.SelectForSurface");
				list.SelectionObjects[5] = new EventHandler(SelectForSurfaceAnnotation);
			}

			currentDropDown = DropDownListEnum.Annotation;
			ShowDropDownList(list, location, false);
		}
		/// <summary>
		/// Closes open menus first, then does nothing unless container is set; image annotations
		/// reopen through ShowImageAnnotation(true), all others through ShowTextAnnotation.
		/// </summary>
		protected void SelectForSurfaceAnnotation (object sender, EventArgs e)
		{
			CloseAll();
			if (container != null) {
				if (currentAnnotation.Type == PersistentDataAnnotationType.Image) {
					ShowImageAnnotation(true);
				} else {
					ShowTextAnnotation();
				}
			}
		}
	}
}
