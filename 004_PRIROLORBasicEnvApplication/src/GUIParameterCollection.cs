using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Parameters that exist only in the user interface: a headline line ("_HEADLINE_...") of a
	/// parameter list, and a placeholder for a name of a view that no collection knows, so that a
	/// list never holds an empty entry. Each name is created once and found again by name.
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
				p.SetValue("");
				Add(p);
			}
			return p;
		}
	}
}
