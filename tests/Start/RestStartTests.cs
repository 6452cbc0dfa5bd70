using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests.Start
{
    /// <summary>The web server's REST back end as the program starts it (preference WebServerEnabled), on the sound level meter template.</summary>
    public class RestStartTests : InstrumentTest
    {
        [Fact]
        public void RestRequestIsAnsweredWithTheTemplatesSetupAsJson()
        {
            string[] r = (string[])InInstrument("Sound Level Meter", "Request");
            Assert.Equal("{\"Parameters\":[{\"Name\":\"PresetTimespan\",\"Value\":" + r[1] + ",\"Undefined\":false}]}", r[0]);
            Assert.Contains("Command not allowed", r[2]);
        }

        /// <summary>Starts with the web server on and asks over 127.0.0.1: the answer, the model's value in JSON, the answer to a command that REST must not run.</summary>
        public string[] Request(string root)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/REST/";
            listener.Stop();
            Environment.SetEnvironmentVariable("REMOTEAPI_PORT", url.Split(':', '/')[4]);
            File.WriteAllText(Path.Combine(root, "PersistentData.xml"), "<Settings><Value Name=\"WebServerEnabled\">True</Value></Settings>");
            PowerOn(root);
            string answer = null, refused = null;
            Thread client = null;
            Run(delegate
            {
                if (!Running || Model.TemplateModel == null) return false;
                if (client == null)
                {
                    client = new Thread(delegate ()
                    {
                        using (var http = new WebClient())
                        {
                            try
                            {
                                answer = http.DownloadString(url + "Setup/PresetTimespan");
                                http.UploadString(url + "Commands/SetCurrentJob", "PUT", "");
                            }
                            catch (WebException e) { refused = e.Response == null ? e.Message : new StreamReader(e.Response.GetResponseStream()).ReadToEnd(); }
                        }
                    });
                    client.Start();
                }
                return !client.IsAlive;
            });
            double ms = Model.SetupParameters["PresetTimespan"].ValueTimeSpan.TotalMilliseconds;
            return new[] { answer, Newtonsoft.Json.JsonConvert.ToString(ms), refused };
        }
    }

    /// <summary>A setting put over REST as a whole number, in a process of its own: the REST stand-in's listener is one for the process.</summary>
    public class RestPutStartTests : InstrumentTest
    {
        [Fact]
        public void RestPutOfAWholeNumberSetsADecimalSetting()
        {
            Assert.Equal(60f, (float)InInstrument("Sound Level Meter", "PutPercentile"));
        }

        /// <summary>Starts with the web server on and puts the fourth statistics percentile (50 in the factory data) as 60.</summary>
        public float PutPercentile(string root)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/REST/";
            listener.Stop();
            Environment.SetEnvironmentVariable("REMOTEAPI_PORT", url.Split(':', '/')[4]);
            File.WriteAllText(Path.Combine(root, "PersistentData.xml"), "<Settings><Value Name=\"WebServerEnabled\">True</Value></Settings>");
            PowerOn(root);
            Thread client = null;
            Run(delegate
            {
                if (!Running || Model.TemplateModel == null) return false;
                if (client == null)
                {
                    client = new Thread(delegate ()
                    {
                        using (var http = new WebClient())
                            http.UploadString(url + "Setup/StatisticsPercentile4", "PUT", "{\"Value\":60}");
                    });
                    client.Start();
                }
                return !client.IsAlive;
            });
            return Model.SetupParameters["StatisticsPercentile4"].ValueSingle;
        }
    }
}
