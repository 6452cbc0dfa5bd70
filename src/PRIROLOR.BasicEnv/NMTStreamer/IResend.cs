/*
 * Combines connection, update-complete and upload-status callbacks with registering or clearing a
 * datasource notification target, and is disposable.
 */
using System;
using Microsoft.Win32;

namespace NMTStreamer
{
	interface IResend : IDisposable, IUpdateCompleteNotification, IUploadStatusNotification, IStreamerNotification
	{
		void RegisterDatasourceNotification(IDatasourceNotification ds);
		void UnregisterDatasourceNotification();
	}
}
