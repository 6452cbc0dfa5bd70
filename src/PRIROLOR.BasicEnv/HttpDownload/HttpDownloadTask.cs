/*
 * Holds one download request: the URI, a label and a local destination path. Host, port and path
 * are split out of the URI once, at construction. Both constructors reject null strings with
 * ArgumentNullException. The URI must also parse as an absolute Uri, or the Uri constructor
 * throws. The downloader builds its HEAD and GET request lines from Host and LocalPath, connects
 * with Host and Port, and writes to DestinationFilePath.
 */
using System;

namespace HttpDownload {
    internal class HttpDownloadTask : IHttpDownloadTask {

        public HttpDownloadTask(string URI, string Label, string DestinationFilePath) {
            if(URI == null) {
                throw new ArgumentNullException("URI");
            }
            if(Label == null) {
                throw new ArgumentNullException("Label");
            }
            if(DestinationFilePath == null) {
                throw new ArgumentNullException("DestinationFilePath");
            }
            m_URI = URI;
            m_Label = Label;
            m_DestinationFilePath = DestinationFilePath;

            // When the URI gives no explicit port, Uri.Port returns the scheme's default, which is
            // 80 for http.
            Uri uri = new Uri(URI);
            m_Port = uri.Port;
            m_Host = uri.Host;
            // LocalPath excludes any query string, so only the path part reaches the HTTP request
            // line.
            m_LocalPath = uri.LocalPath;
        }

        /// <summary>
        /// This constructor differs only in taking MaxRetry, which must be zero or more. The
        /// three-argument constructor leaves the field default instead.
        /// </summary>
        public HttpDownloadTask(string URI, string Label, string DestinationFilePath, int MaxRetry) {
            if(URI == null) {
                throw new ArgumentNullException("URI");
            }
            if(Label == null) {
                throw new ArgumentNullException("Label");
            }
            if(DestinationFilePath == null) {
                throw new ArgumentNullException("DestinationFilePath");
            }
            if(MaxRetry < 0) {
                throw new ArgumentException("MaxRetry");
            }
            m_URI = URI;
            m_Label = Label;
            m_DestinationFilePath = DestinationFilePath;
            m_MaxRetry = MaxRetry;

            Uri uri = new Uri(URI);
            m_Port = uri.Port;
            m_Host = uri.Host;
            m_LocalPath = uri.LocalPath;
        }

        #region IHttpDownloadTask Members

        string IHttpDownloadTask.URI {
            get { return m_URI; }
        }

        string IHttpDownloadTask.Label {
            get { return m_Label; }
        }

        string IHttpDownloadTask.DestinationFilePath {
            get { return m_DestinationFilePath; }
        }

        int IHttpDownloadTask.MaxRetry {
            get{ return m_MaxRetry; }
        }

        int IHttpDownloadTask.Port {
            get { return m_Port; }
        }

        string IHttpDownloadTask.Host {
            get { return m_Host; }
        }

        string IHttpDownloadTask.LocalPath {
            get { return m_LocalPath; }
        }

        #endregion

        private string m_URI = "";
        private string m_Label = "";
        private string m_DestinationFilePath = "";
        /// <summary>
        /// The three-argument constructor keeps this default of 10.
        /// </summary>
        private int m_MaxRetry = 10;

        private int m_Port = 0;
        private string m_Host;
        private string m_LocalPath;
    }
}
