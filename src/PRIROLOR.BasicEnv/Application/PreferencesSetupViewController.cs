/*
 * Shows the nearby access point list in preferences setup through a separate local string
 * parameter, not through the system parameter itself. Clicking that leaf copies the choices and
 * the current value from a shadow system parameter into the local one and opens an enum picker. A
 * value picked there is forwarded by the AfterChange handler into the system parameter
 * "LANNearbyAccessPoints". All other leaves go to the base setup handling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	public class PreferencesSetupViewController : SetupViewController
	{
		private IParameter lANNearbyAccessPointsParameter = null;

		public PreferencesSetupViewController(IModel model, DynamicForm parent, System.Collections.ArrayList parameterGroups, System.Collections.ArrayList selectionCollections, BKXmlTextReader xmlReader, bool excludeFullView, string fullViewName, PageController pageController) : base(model, parent, parameterGroups, selectionCollections, xmlReader, excludeFullView, fullViewName, pageController)
		{
			string[] enumString = { "" };
			// Starts with a single empty choice; the real choices are copied in on each click of
			// the leaf.
			lANNearbyAccessPointsParameter = ParameterFactory.CreateScalarParameter("DummyNearbyAccessPoints", ParameterDataType.String, enumString);
			lANNearbyAccessPointsParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
		}

		private void myParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			IParameter thisParameter = (IParameter)sender;
			IParameter otherParameter;
			switch (eventArgs.Part)
			{
				// Only value changes are forwarded; other kinds of change are ignored.
				case ParameterChange.Value:
					otherParameter = model.SystemParameters["LANNearbyAccessPoints"];
					otherParameter.ValueString = thisParameter.ValueString;
					break;
				default:
					break;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				lANNearbyAccessPointsParameter.AfterChange -= new ParameterEventHandler(myParameter_AfterChange);
			}

			base.Dispose (disposing);
		}

		protected override void treeView_LeafClick (object sender, EventArgs e)
		{
			CppTreeView2.LeafClickEventArgs args = (CppTreeView2.LeafClickEventArgs)e;
			// The setup page controller gets first say on the click, and disabled leaves are
			// ignored after that.
			if (pageController is SetupPageController && ((SetupPageController)pageController).ParameterClick(this, args.UserObject, (SetupNode)args.NodeUserObject)) return;
			if (args.disabledLeaf) return; // Do not react on disabled leaves

			if (((CppTreeView2.LeafClickEventArgs)e).UserObject is IParameter)
			{
				IParameter clickedParameter = (IParameter)((CppTreeView2.LeafClickEventArgs)e).UserObject;
				if (clickedParameter.Name == "LANNearbyAccessPoints")
				{
					IParameter shadowParameter;
					IValueDomainExplicitList shadowList, visibleList;
					int visibleLine;

					// The handler is detached while the list and value are copied, so loading the
					// shadow value is not written back into the system parameter.
					lANNearbyAccessPointsParameter.AfterChange -= new ParameterEventHandler(myParameter_AfterChange);
				
					shadowParameter = model.SystemParameters["ShadowLANNearbyAccessPoints"];
					// Assumes that the first value domain element of both parameters is an
					// explicit list.
					shadowList = (IValueDomainExplicitList)shadowParameter.ValueDomain.Elements[0];
					visibleList = (IValueDomainExplicitList)lANNearbyAccessPointsParameter.ValueDomain.Elements[0];
					visibleList.ListValues = shadowList.ListValues;
					lANNearbyAccessPointsParameter.ValueString = shadowParameter.ValueString;

					visibleLine = ((CppTreeView2.LeafClickEventArgs)e).Line - ((CppScollableMultilineBase)treeView).Scroll;
					lANNearbyAccessPointsParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);

					HandleEnumSetup(new Point(treeView.Width, treeView.GlobalLocation.Y + CppControlStyle.LineHeight * visibleLine), lANNearbyAccessPointsParameter);
				}
				else
				{
					base.treeView_LeafClick (sender, e);
				}
			}
			else
			{
					base.treeView_LeafClick (sender, e);
			}
		}
	}
}
