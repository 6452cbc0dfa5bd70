using System;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Platform
{
    /// <summary>Error handling: the error log file extensions of the manager.</summary>
    public class ErrorHandlingTests
    {
        [Fact]
        public void ManagerRegistersOneExtensionForTextAndForZipLogs()
        {
            IErrorLogExtensionCollection extensions = ErrorHandlingManager.Manager.FileExtensions;

            Assert.Equal(ErrorHandlingManager.FileErrorLogTextExtension, extensions[ErrorLogType.Text]);
            Assert.Equal(ErrorHandlingManager.FileErrorLogZipExtension, extensions[ErrorLogType.Zip]);
            Assert.Equal(ErrorLogType.Zip, extensions.GetErrorLogType("bkerrorlog.ZIP"));
            // An extension is registered once per type, and only for Text and Zip.
            Assert.Throws<ArgumentException>(() => extensions.Create(ErrorLogType.Text, "other.txt"));
            Assert.Throws<ArgumentOutOfRangeException>(() => extensions.Create(ErrorLogType.None, "none.txt"));
        }
    }
}
