/*
 * Creates downloaders and download tasks and returns them as their public interfaces, so callers
 * never refer to the internal HttpDownload and HttpDownloadTask classes.
 */
namespace HttpDownload {
    public class HttpDownloadFactory {

        public static IHttpDownload CreateHttpDownload() {
            return new HttpDownload();
        }

        public static IHttpDownloadTask CreateHttpDownloadTask(string URI, string Label, string DestinationFilePath) {
            return new HttpDownloadTask(URI, Label, DestinationFilePath);
        }

        /// <summary>
        /// MaxRetry must be zero or more, or the task constructor throws ArgumentException.
        /// </summary>
        public static IHttpDownloadTask CreateHttpDownloadTask(string URI, string Label, string DestinationFilePath, int MaxRetry) {
            return new HttpDownloadTask(URI, Label, DestinationFilePath, MaxRetry);
        }
    }
}
