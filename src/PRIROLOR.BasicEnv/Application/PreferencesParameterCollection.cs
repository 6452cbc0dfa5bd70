/*
 * Builds a collection of display, keyboard and printer parameters whose values live in the
 * logged-in user's preferences, not in the model. The constructor creates the scalar parameters
 * and seeds them from model.CurrentUser.Preferences through ReadPreferences. It then localizes
 * each parameter and only after that attaches Preference_AfterChange, which copies later value
 * changes back to the preferences object. With no current user, nothing is read or written and the
 * parameters keep their creation values. UILanguageChanged repeats the localization pass on
 * demand.
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Parameters of the Preferences page that are kept in the current user's preferences and not
	/// in the model's parameter collections (display, power and printer settings). Each value is
	/// read from the preferences of the user logged in and written back to them when it changes.
	/// </summary>
	public class PreferencesParameterCollection : ParameterCollection
	{
		/// <summary>
		/// CurrentUser is fetched from the model on every read and write rather than cached, so the
		/// handler always writes to whichever user is current at the time of the change.
		/// </summary>
		private IModel model;
		private DynamicForm form;
		private DisplayManager displayManager;
		private CDateTimeFormat dateTimeFormat;
		private IParameter backLightOnIntensity;
		private IParameter trafficLightIntensity;

		public PreferencesParameterCollection(IModel model, DynamicForm form, DisplayManager displayManager)
		{
			this.model = model;
			this.form = form;
			this.displayManager = displayManager;
			this.dateTimeFormat = new CDateTimeFormat(model);

			backLightOnIntensity = ParameterFactory.CreateScalarParameter("BackLightOnIntensity", ParameterDataType.Int32, new object[] { 0, 1, 2, 3, 4 });
			Add(backLightOnIntensity);
			// Seeded with Normal. Neither this parameter nor KeyboardBacklight appears in
			// ReadPreferences or in the switch below, so their values stay in this collection and
			// are never copied to or from the preferences.
			trafficLightIntensity = ParameterFactory.CreateScalarParameter("TrafficLightIntensity", ParameterDataType.Enum,
				ETrafficLightIntensity.Off, ETrafficLightIntensity.Low, ETrafficLightIntensity.Normal, ETrafficLightIntensity.High);
			trafficLightIntensity.SetValue(ETrafficLightIntensity.Normal);
			Add(trafficLightIntensity);
			IParameter p = ParameterFactory.CreateScalarParameter("KeyboardBacklight", ParameterDataType.Enum,
				EKeyboardBacklight.Off, EKeyboardBacklight.On);
			p.SetValue(EKeyboardBacklight.Off);
			Add(p);
			// These integer and single parameters get no explicit start value here;
			// ReadPreferences supplies it, or the factory default stays when there is no user.
			Add(ParameterFactory.CreateScalarParameter("BackLightDim", ParameterDataType.Int32));
			Add(ParameterFactory.CreateScalarParameter("BackLightDimPeriod", ParameterDataType.Int32));
			Add(ParameterFactory.CreateScalarParameter("ColorScheme", ParameterDataType.Int32));
			Add(ParameterFactory.CreateScalarParameter("Keyboard", ParameterDataType.Int32));
			Add(ParameterFactory.CreateScalarParameter("PrintTopMargin", ParameterDataType.Single));
			Add(ParameterFactory.CreateScalarParameter("PrintLeftMargin", ParameterDataType.Single));
			Add(ParameterFactory.CreateScalarParameter("PrintWidth", ParameterDataType.Single));
			Add(ParameterFactory.CreateScalarParameter("PrintHeight", ParameterDataType.Single));

			// Runs before the AfterChange handlers are attached below, so seeding the values does
			// not fire Preference_AfterChange and write the same values straight back.
			ReadPreferences();
			for (int i = 0; i < Count; i++)
			{
				model.Localization.Localize(this[i], this[i].Name);
				this[i].AfterChange += new ParameterEventHandler(Preference_AfterChange);
			}
		}

		public CDateTimeFormat DateTimeFormat
		{
			get { return dateTimeFormat; }
		}

		public IParameter BackLightOnIntensityParameter
		{
			get { return backLightOnIntensity; }
		}

		public IParameter TrafficLightIntensityParameter
		{
			get { return trafficLightIntensity; }
		}

		/// <summary>
		/// The user interface language changed: the texts of the parameters follow it.
		/// </summary>
		public void UILanguageChanged()
		{
			for (int i = 0; i < Count; i++)
				model.Localization.Localize(this[i], this[i].Name);
		}

		private void ReadPreferences()
		{
			// Without a logged-in user nothing is read, and the values set above remain.
			if (model.CurrentUser == null)
				return;
			IPersistentDataPreferences prefs = model.CurrentUser.Preferences;
			// Each name must match one given to CreateScalarParameter. Int32 preferences feed the
			// Int32 parameters and Single preferences feed the Single ones.
			this["BackLightOnIntensity"].SetValue(prefs.BackLightOnIntensity);
			this["BackLightDim"].SetValue(prefs.BackLightDim);
			this["BackLightDimPeriod"].SetValue(prefs.BackLightDimPeriod);
			this["ColorScheme"].SetValue(prefs.ColorScheme);
			this["Keyboard"].SetValue(prefs.Keyboard);
			this["PrintTopMargin"].SetValue(prefs.PrintTopMargin);
			this["PrintLeftMargin"].SetValue(prefs.PrintLeftMargin);
			this["PrintWidth"].SetValue(prefs.PrintWidth);
			this["PrintHeight"].SetValue(prefs.PrintHeight);
		}

		private void Preference_AfterChange(object sender, ParameterEventArgs e)
		{
			IParameter p = sender as IParameter;
			// Only value changes are persisted. Other kinds of change, a sender that is not an
			// IParameter, and the no-user case are ignored.
			if (p == null || e.Part != ParameterChange.Value || model.CurrentUser == null)
				return;
			IPersistentDataPreferences prefs = model.CurrentUser.Preferences;
			// Names with no case fall out of the switch without a write. ValueInt32 or ValueSingle
			// is picked to match the data type each parameter was created with.
			switch (p.Name)
			{
				case "BackLightOnIntensity": prefs.BackLightOnIntensity = p.ValueInt32; break;
				case "BackLightDim": prefs.BackLightDim = p.ValueInt32; break;
				case "BackLightDimPeriod": prefs.BackLightDimPeriod = p.ValueInt32; break;
				case "ColorScheme": prefs.ColorScheme = p.ValueInt32; break;
				case "Keyboard": prefs.Keyboard = p.ValueInt32; break;
				case "PrintTopMargin": prefs.PrintTopMargin = p.ValueSingle; break;
				case "PrintLeftMargin": prefs.PrintLeftMargin = p.ValueSingle; break;
				case "PrintWidth": prefs.PrintWidth = p.ValueSingle; break;
				case "PrintHeight": prefs.PrintHeight = p.ValueSingle; break;
			}
		}
	}
}
