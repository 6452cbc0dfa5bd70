/*
 * Tests the HTTP download library against a small server on the loopback address that answers
 * plain and byte-range requests for one file. The test class is itself the download listener:
 * Completed and Failed set one event, Failed keeps the error code, and Progress keeps the highest
 * retry count seen. Download registers the listener, queues one task, starts it and blocks on the
 * event for up to 30 s, then returns the recorded code, which stays Success unless Failed ran.
 * Serve must run before Download, and each test stops the listener in finally, which ends the
 * server thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HttpDownload;
using Xunit;

namespace Tests.App
{
    /// <summary>The upgrade download from an HTTP server on 127.0.0.1 that serves byte ranges.</summary>
    public class HttpDownloadTests : IHttpDownloadListener
    {
        /// <summary>
        /// Both ending callbacks set this event, so Download wakes on success and on failure alike.
        /// </summary>
        readonly ManualResetEvent done = new ManualResetEvent(false);
        HttpDownloadErrorCode failure = HttpDownloadErrorCode.Success;
        int retries;

        public void Completed(IHttpDownloadTask task, double rate, double time) { done.Set(); }
        public void Failed(IHttpDownloadTask task, HttpDownloadErrorCode errorCode) { failure = errorCode; done.Set(); }
        /// <summary>
        /// Keeps the maximum rather than the last value, so a retry count that later drops back
        /// still shows in the assertion.
        /// </summary>
        public void Progress(IHttpDownloadTask task, long completed, long total, int r, HttpDownloadErrorCode e) { retries = Math.Max(retries, r); }

        /// <summary>Serves one file with HEAD and Range; the connection that serves range number cutAt breaks mid-body.</summary>
        static int Serve(byte[] file, int cutAt, out TcpListener listener)
        {
            // Port 0 lets the system pick a free port; the return value reports it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            listener = l;
            // Counts range requests over all connections, since it lives outside the accept loop;
            // cutAt 0 never matches because the first count is 1.
            int ranges = 0;
            new Thread(() =>
            {
                // Stopping the listener makes AcceptTcpClient throw, and the empty catch then ends
                // the thread quietly.
                try
                {
                    while (true)
                    {
                        // Disposing the client closes the connection, which is how a cut response
                        // reaches the downloader as a short body.
                        using (var c = l.AcceptTcpClient())
                        {
                            var s = c.GetStream();
                            var r = new StreamReader(s, Encoding.ASCII);
                            string line;
                            // Serves requests on one connection until the client closes it; each
                            // pass reads the request line, then headers up to the blank line.
                            while ((line = r.ReadLine()) != null)
                            {
                                // The range keeps only what follows the 13-character "Range:
                                // bytes=" prefix, for example "0-9999".
                                string range = null, l2;
                                while ((l2 = r.ReadLine()) != "") if (l2.StartsWith("Range: bytes=")) range = l2.Substring(13);
                                bool found = line.Split(' ')[1] == "/file.bin";
                                string head;
                                byte[] body = new byte[0];
                                // Any path other than /file.bin gets 404. Without Range the reply
                                // carries only headers, with the full length and Accept-Ranges,
                                // and no body, which fits a HEAD request.
                                if (!found) head = "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n";
                                else if (range == null) head = "HTTP/1.1 200 OK\r\nAccept-Ranges: bytes\r\nContent-Length: " + file.Length + "\r\n\r\n";
                                else
                                {
                                    var p = range.Split('-');
                                    int a = int.Parse(p[0]), b = int.Parse(p[1]);
                                    // The range end is inclusive: bytes=0-9999 gives a body of
                                    // 10000 bytes and Content-Range "bytes 0-9999/70000" for the
                                    // test file.
                                    body = new byte[b - a + 1];
                                    Array.Copy(file, a, body, 0, body.Length);
                                    head = "HTTP/1.1 206 Partial Content\r\nContent-Length: " + body.Length + "\r\nContent-Range: bytes " + a + "-" + b + "/" + file.Length + "\r\n\r\n";
                                    // On the cutAt-th range the header promises the full length,
                                    // but only half the body is written before break leaves the
                                    // loop and the connection closes.
                                    if (++ranges == cutAt) { var h = Encoding.ASCII.GetBytes(head); s.Write(h, 0, h.Length); s.Write(body, 0, body.Length / 2); break; }
                                }
                                var hb = Encoding.ASCII.GetBytes(head);
                                s.Write(hb, 0, hb.Length);
                                s.Write(body, 0, body.Length);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        HttpDownloadErrorCode Download(int port, string path, string dest)
        {
            IHttpDownload download = HttpDownloadFactory.CreateHttpDownload();
            download.AddListener(this);
            download.AddTask(HttpDownloadFactory.CreateHttpDownloadTask("http://127.0.0.1:" + port + path, "Build", dest));
            download.Start();
            // Fails the test rather than hanging when neither callback arrives within 30 s.
            Assert.True(done.WaitOne(30000), "the download did not end");
            return failure;
        }

        [Fact]
        public void DownloadsInRangesAndResumesAfterAnInterruption()
        {
            // 70000 random bytes from a fixed seed, so every run serves the same content.
            var file = new byte[70000];
            new Random(1).NextBytes(file);
            // cutAt 2 breaks the second range request once, so the download must resume to
            // succeed.
            int port = Serve(file, 2, out var server);
            string dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            try
            {
                Assert.Equal(HttpDownloadErrorCode.Success, Download(port, "/file.bin", dest));
                Assert.Equal(file, File.ReadAllBytes(dest));
                // Exactly one retry matches the single cut connection.
                Assert.Equal(1, retries);
            }
            finally { server.Stop(); File.Delete(dest); }
        }

        [Fact]
        public void ReportsNotFound()
        {
            // cutAt 0 never cuts; the requested path differs from /file.bin, so the server answers
            // 404 and the download must fail with the matching code.
            int port = Serve(new byte[10], 0, out var server);
            try { Assert.Equal(HttpDownloadErrorCode.Http404NotFound, Download(port, "/missing.bin", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin"))); }
            finally { server.Stop(); }
        }
    }
}
