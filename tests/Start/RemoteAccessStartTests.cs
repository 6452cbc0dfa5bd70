using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Communication;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// Remote access to the persistent data as the program's Main starts it (Remote on its RemotePort): while the
    /// instrument runs and saves a project, a PC on 127.0.0.1 calls the persistent-data facade over the platform's
    /// remoting, as the PC client does.
    /// </summary>
    public class RemoteAccessStartTests : InstrumentTest
    {
        Exception failure;

        [Fact]
        public void APcClientListsTheSavedProjectAndTheRenamedTemplate()
        {
            new Thread(delegate ()
            {
                try { InInstrument("Sound Level Meter", "Serve"); }
                catch (Exception e) { failure = e; }
            }) { IsBackground = true }.Start();

            using (Connect(int.Parse(ConfigurationManager.AppSettings["RemotePort"]), "PcData"))
            {
                var pc = new PersistentDataProxy("PcData");
                string root = pc.Call("get_3").String();   // MainTopDirectoryPath

                // The save reaches the client as changes (PersistentDataEvent); it lists the projects of the device's
                // top job (ProjectProjects) until one of the changed objects is among them.
                Guid device = Guid.Empty;
                var changed = new List<string>();
                string[] names = new string[0], paths = null;
                long[] sizes = null;
                for (DateTime end = DateTime.Now.AddSeconds(150); !names.Intersect(changed).Any(); Thread.Sleep(500))
                {
                    Assert.True(failure == null && DateTime.Now < end, "no project saved: " + failure);
                    pc.Call("10");
                    string[] shares = pc.Strings(), users = pc.Strings(), files = pc.Strings();
                    for (int i = 0; i < shares.Length; i++)
                        if (users[i] == "User" && shares[i] != null && shares[i].StartsWith("{"))
                        {
                            device = new Guid(shares[i]);
                            changed.Add(files[i]);
                        }
                    if (device == Guid.Empty) continue;
                    Thread.Sleep(2000);
                    pc.Call("222", "User", device, "\\");
                    pc.Bools(); pc.Bools(); names = pc.Strings(); pc.Longs(); pc.Longs(); pc.Longs(); pc.Longs(); sizes = pc.Longs(); pc.Bools(); paths = pc.Strings();
                }
                int p = Array.FindIndex(names, changed.Contains);
                Assert.Equal("User@" + device.ToString("B") + ":\\" + names[p], paths[p]);
                string folder = Directory.GetDirectories(Path.Combine(root, "Users", "User", "Top.Job"), names[p] + ".*.Project").Single();
                Assert.Equal(new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length), sizes[p]);

                pc.Call("34", "User", "\\FFT", "FFT Remote");   // TemplateRename
                string[] templates = pc.Call("31", "User", "\\").Strings();   // TemplateCollection
                Assert.Contains("User@Templates:\\FFT Remote", templates);
                Assert.DoesNotContain("User@Templates:\\FFT", templates);

                // A preference set by the client (PreferencesSetProjectPrefix) is saved in the user's Preferences.xml and read back
                // (PreferencesGetProjectPrefix); a user of nothing is refused.
                pc.Call("115", "User", "Remote");
                Assert.Contains("<Value Name=\"ProjectPrefix\">Remote</Value>", File.ReadAllText(Path.Combine(root, "Users", "User", "Preferences.xml")));
                Assert.Equal("Remote", pc.Call("116", "User").String());
                Assert.Throws<ArgumentException>(() => pc.Call("116", "No Such User"));

                // A path of nothing: no job of that name (JobGetJob), the error of the path passed back (JobJobs), and
                // the instrument answers on.
                Assert.Null(pc.Call("129", "User", device, "No Such Job", "\\").String());
                Assert.Throws<ArgumentException>(() => pc.Call("130", "User", device, "\\No Such Job"));
                Assert.Equal(templates, pc.Call("31", "User", "\\").Strings());
            }
        }

        Connection Connect(int port, string channel)
        {
            for (DateTime end = DateTime.Now.AddSeconds(90); ; Thread.Sleep(200))
            {
                try { return new Connection(port, channel, "127.0.0.1", false, false); }
                catch (NoConnectionException) when (failure == null && DateTime.Now < end) { }
            }
        }

        /// <summary>Powers on with remote access as Main does, measures and saves a project, and runs on.</summary>
        public object Serve(string root)
        {
            PowerOn(root, true);
            int step = 0;
            DateTime t = DateTime.MaxValue;
            Run(delegate
            {
                if (!Running || Model.TemplateModel == null) return false;
                switch (step)
                {
                    case 0: StartBehindLicenceCheck(); step++; t = DateTime.Now; break;
                    case 1: if (DateTime.Now > t.AddSeconds(3)) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                    case 2: if (DateTime.Now > t.AddSeconds(1)) { Keys.PutCommand("Save"); step++; } break;
                }
                return false;
            }, 400);
            return null;
        }

        /// <summary>The PC's side of IPersistentDataFacade: a call sends its arguments under the key of its method in
        /// StubIPersistentDataFacade, and its answer is read in the order the stub writes it.</summary>
        class PersistentDataProxy : CERemotingProxyBase
        {
            byte[] answer;
            int read;

            public PersistentDataProxy(string channelName) : base(channelName, "PersistentDataObject") { }

            public PersistentDataProxy Call(string key, params object[] args)
            {
                if (formatter == null) formatter = remotingAdmin.GetFormatter(channelName);
                byte[] buffer = new byte[128];
                int length = 0;
                foreach (object arg in args)
                {
                    if (arg is Guid) formatter.Write(typeof(Guid), arg, ref buffer, ref length);
                    else formatter.Write((string)arg, ref buffer, ref length);
                }
                answer = remotingAdmin.SendCall(channelName, objectName, key, buffer, length);
                read = 0;
                return this;
            }

            public string String() { string v; formatter.Read(answer, ref read, out v); return v; }
            public string[] Strings() { string[] v; formatter.Read(answer, ref read, out v); return v; }
            public long[] Longs() { long[] v; formatter.Read(answer, ref read, out v); return v; }
            public bool[] Bools() { bool[] v; formatter.Read(answer, ref read, out v); return v; }
        }
    }
}
