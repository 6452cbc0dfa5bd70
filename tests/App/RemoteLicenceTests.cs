/*
 * Checks that the remote licence calls refuse a licence on an instrument store that holds no key:
 * installing returns false, no check is valid and the count stays zero. The model is created
 * without running any constructor and only its persistent data is set before the server is built
 * on it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using PRIROLOR.BasicEnv.Application;
using Xunit;

namespace Tests.App
{
    /// <summary>The licence calls of remote access (PersistentDataServer) on an instrument that holds no key.</summary>
    public class RemoteLicenceTests : IDisposable
    {
        /// <summary>An application model whose persistent data is set by the test.</summary>
        private class DataModel : Model
        {
            public DataModel() : base(false) { }

            public IPersistentData Data;

            public override IPersistentData PersistentData { get { return Data; } }
        }

        readonly string root = Path.Combine(Path.GetTempPath(), "remotelicence-" + Guid.NewGuid().ToString("N"));

        public RemoteLicenceTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void ALicenceSentByAClientIsNeitherInstalledNorValid()
        {
            using (PersistentData data = new PersistentData(root, PersistentDataFlags.IsInstrument))
            {
                // GetUninitializedObject skips both DataModel's and Model's constructors; only the
                // Data field is assigned afterwards.
                var model = (DataModel)FormatterServices.GetUninitializedObject(typeof(DataModel));
                model.Data = data;
                var server = new PersistentDataServer(model, null, null);

                // Even with the store's own serial number given as host, the licence is not
                // installed.
                Assert.False(server.LicenseManagementInstallLicense("APP:BZ7222 VER:4 HOST:" + data.SystemInfo.InstrumentSerialNumber + " PERMANENT"));
                Assert.False(server.LicenseManagementValid("BZ7222", 4));
                Assert.Equal(0, server.LicenseManagementCount());
            }
        }
    }
}
