/*
 * Disposable controller that takes settings, registers an upload-status listener and a datasource,
 * and receives inventory-update and ready-for-setup signals.
 */
namespace NMTStreamer
{
	public interface ISetupController : System.IDisposable
	{
		void InventoryUpdate();
		void Register(IUploadStatusNotification usn);
		void RegisterDatasource(IDatasourceNotification ds);
		void UnregisterDatasource();
		void ReadyForMeasurementSetup();
		void AddSetup(Setting s);
	}
}
