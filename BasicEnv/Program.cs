using System;
using System.Configuration;
using System.IO;
using System.Resources;
using PRIROLOR.BasicEnv.Communication;
using PRIROLOR.BasicEnv.Presentation;

// The UI texts are in the satellite assemblies of this program (<language>\BasicEnv.resources.dll
// in the program's folder), where the model also looks for the UI languages it offers.
[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.Satellite)]

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The instrument program: the model (data, measurements) and the display manager that shows
	/// it on the main form.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Name of the resources of the model's texts in this program's resource assemblies.
		/// </summary>
		public const string ResourceContext = "Env-Model";

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			// The folders of the settings (data, apps) are relative to the program's folder.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

			// The native controls send their messages to this window of the UI thread.
			CppMessageWindow messageWindow = new CppMessageWindow();

			// Instrument model on the data folder of the instrument type (PersistentDataPath* setting).
			Model model = new Model(typeof(Program).Assembly, ResourceContext, ModelMode.Instrument);
			DisplayManager displayManager = new DisplayManager(model);
			model.ModelUsers.Add(displayManager);

			// Remote access, the file service and instrument discovery, on the ports of the settings.
			ModelPerformance.Start(ModelPerformanceType.RemoteCreate);
			Remote remote = new Remote(model, int.Parse(ConfigurationManager.AppSettings["RemotePort"]));
			model.ModelUsers.Add(remote);
			ModelPerformance.End(ModelPerformanceType.RemoteCreate);
			ModelPerformance.Start(ModelPerformanceType.UpDownSlmServerCreate);
			UpDownSlmServer upDown = new UpDownSlmServer(model.PersistentData.MainTopDirectoryPath, model, false);
			upDown.Initialize();
			ModelPerformance.End(ModelPerformanceType.UpDownSlmServerCreate);
			ModelPerformance.Start(ModelPerformanceType.InstrumentDetectServerCreate);
			int typeNo = model.InstrumentType == InstrumentTypes.Type2250Light ? 1125 : model.InstrumentType == InstrumentTypes.Type2250MatronLight ? 1126 : model.InstrumentType == InstrumentTypes.Type2270 ? 2270 : 2250;
			InstrumentDetectServer detect = new InstrumentDetectServer(int.Parse(ConfigurationManager.AppSettings["InstrumentDetectPort"]), typeNo,
				model.PersistentData.InstrumentName, remote.TheServerConnectionHandler, null, model.PersistentData.LocationID);
			detect.UpDown = upDown.ConnectionHandler;
			ModelPerformance.End(ModelPerformanceType.InstrumentDetectServerCreate);

			displayManager.ShowMain();
			System.Windows.Forms.Application.Run(displayManager.MainView.MainForm);
		}
	}
}
