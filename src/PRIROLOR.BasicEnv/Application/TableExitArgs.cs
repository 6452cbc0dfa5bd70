using System;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Leaving the table page: the layout and the column parameters at the time of leaving, so the
	/// spectrum can show the same parameters again.
	/// </summary>
	public class TableExitArgs : EventArgs
	{
		public CppTableView.SpectrumTableType TableType;
		public string[] TableParameters;

		public TableExitArgs(CppTableView.SpectrumTableType tableType, string[] tableParameters)
		{
			TableType = tableType;
			TableParameters = tableParameters;
		}
	}
}
