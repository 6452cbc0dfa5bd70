using System;
using System.Collections;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Entering the table page from a spectrum: how the table is laid out, the spectrum it shows,
	/// and the names of the parameters in its columns (TableParameters, filled by the caller).
	/// </summary>
	public class TablePageEnterArgs : PageEnterArgs
	{
		public CppTableView.SpectrumTableType TableType;
		public string[] TableParameters;
		public CppSpectrumView Spectrum;
		public ArrayList SelectionCollections;
		public UserInterfaceParameterCollection AvailableParameters;
		/// <summary>
		/// False when the columns show the spectrum's parameters and offer no choice.
		/// </summary>
		public bool ParametersSelectable = true;

		public TablePageEnterArgs(CppTableView.SpectrumTableType tableType, int noOfParameters, CppSpectrumView spectrum,
			ArrayList selectionCollections, UserInterfaceParameterCollection availableParameters)
		{
			TableType = tableType;
			TableParameters = new string[noOfParameters];
			Spectrum = spectrum;
			SelectionCollections = selectionCollections;
			AvailableParameters = availableParameters;
		}
	}
}
