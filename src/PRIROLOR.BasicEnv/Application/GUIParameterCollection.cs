using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Parameters that exist only in the user interface: whether the reverberation time status panel
	/// shows its view mode selector (ShowViewModeSelector, set while the room overview is shown), a
	/// headline line ("_HEADLINE_...") of a parameter list, and a placeholder without a value for a
	/// name of a view that no collection knows ("None" among them), so that a list never holds an
	/// empty entry. Each name is created once and found again by name.
	/// </summary>
	public class GUIParameterCollection : ParameterCollection
	{
		private IModel model;
		private DynamicForm form;
		private DisplayManager displayManager;

		public GUIParameterCollection(IModel model, DynamicForm form, DisplayManager displayManager)
		{
			this.model = model;
			this.form = form;
			this.displayManager = displayManager;
			IParameter p = ParameterFactory.CreateScalarParameter("ShowViewModeSelector", ParameterDataType.Boolean);
			p.ValueBoolean = false;
			Add(p);
		}

		public IParameter AddHeadlineParameter(string name)
		{
			IParameter p = this[name];
			if (p == null)
			{
				p = ParameterFactory.CreateScalarParameter(name, ParameterDataType.String);
				model.Localization.Localize(p, name);
				Add(p);
			}
			return p;
		}

		public IParameter AddDummyParameter(string name)
		{
			IParameter p = this[name];
			if (p == null)
			{
				p = ParameterFactory.CreateScalarParameter(name, ParameterDataType.String);
				p.UndefinedValue = "";
				p.Undefined = true;
				Add(p);
			}
			return p;
		}
	}
}
