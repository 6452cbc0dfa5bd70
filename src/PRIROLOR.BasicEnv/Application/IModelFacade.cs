using PRIROLOR.Platform.Communication;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The model as a remote client sees it: versions, parameter collections (0 setup, 1 output,
	/// 2 system) with their changes, and commands. Served by ModelFacade through StubIModelFacade
	/// and called through ProxyIModelFacade.
	/// </summary>
	[BKRemotable]
	public interface IModelFacade
	{
		string[] GetVersionInformation();
		string GetModelVersion();
		string GetModelFileVersion();
		byte[] GetChanges(int max);
		void ParameterChanged(int collection, int nameIndex, int part, byte[] val);
		void ParameterChanged(int collection, int nameIndex, int part, bool val);
		void ParameterChanged(int collection, int nameIndex, int part, string val);
		byte[] GetParameter(int collection, int nameIndex);
		string[] GetParameterNames(int collection);
		void CommandExecute(string tag, string parameter);
		void CommandExecute(string tag);
		string[] GetCommandNames();
		void Reset(string name, string passwd);
	}
}
