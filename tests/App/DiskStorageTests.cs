/*
 * Exercises the disk storage layer against a new temporary folder for each test. Each call to Top
 * opens a new device on that folder, so a later call sees only what an earlier one left on disk.
 * WriteSetup and OpenSetup work as a pair: the first writes two byte groups into Noise.setup
 * inside a Noise.SLM.Template folder, and the second opens that setup again for reading. Dispose
 * removes the whole folder after the test.
 */
using System;
using System.IO;
using System.Linq;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.App
{
    /// <summary>The disk storage: folders and setup files written and read back on disk.</summary>
    public class DiskStorageTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// folder.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "diskstorage-" + Guid.NewGuid().ToString("N"));

        /// <summary>A setup group whose payload is a plain byte array.</summary>
        class BytesGroup : IStorageParameterGroup
        {
            /// <summary>
            /// Holds the payload handed to storage, and after a read the bytes taken back from the
            /// file.
            /// </summary>
            public byte[] Data;
            /// <summary>
            /// Stays -1 until BytesToParameters runs, so a group that was never read can be told
            /// apart from one read with version 0.
            /// </summary>
            public int VersionInFile = -1;
            public BytesGroup(int id, byte[] data) { GroupId = id; Data = data; }
            public int GroupId { get; private set; }
            public int Version { get; set; }
            /// <summary>
            /// Returns null, and the connect methods do nothing, so the group passes its data only
            /// through the two byte methods below.
            /// </summary>
            public IParameterCollection Parameters { get { return null; } }
            public void ConnectTo(IParameterCollection collectionToConnectTo) { }
            public void DisconnectFrom(IParameterCollection collection) { }
            /// <summary>
            /// Hands over a single chunk and reports its length as the total, so {1, 2, 3} gives
            /// one array and 3.
            /// </summary>
            public int ParametersToBytes(out byte[][] byteRepresentations) { byteRepresentations = new[] { Data }; return Data.Length; }
            /// <summary>
            /// Copies only the first length bytes, so any bytes past length in the buffer are
            /// dropped.
            /// </summary>
            public void BytesToParameters(byte[] bytes, int length, int groupVersionInFile) { Data = bytes.Take(length).ToArray(); VersionInFile = groupVersionInFile; }
            /// <summary>
            /// Set from outside the class by the storage; the read test checks that it is true.
            /// </summary>
            public bool GroupRead { get; set; }
        }

        /// <summary>The top folder of a new device on the data folder, as the program opens it at start.</summary>
        IStorageFolder Top()
        {
            // CreateDirectory does nothing if the folder already exists, so Top can be called many
            // times in one test.
            Directory.CreateDirectory(root);
            // A new device on every call, with no state shared with earlier devices.
            return new DiskFolderMedia().CreateDevice("PersistentData", root).TopFolder;
        }

        void WriteSetup()
        {
            // Groups are added between CreateBegin and CreateEnd, and only then are the contents
            // written and the handle closed.
            IStorageOpenSetup open = Top().CreateFolder("Noise.SLM.Template").CreateSetup("Noise.setup").CreateBegin();
            // Group 7 is added first and given version 2, which the read test expects back; group
            // 9 keeps the default version 0.
            open.AddGroup(new BytesGroup(7, new byte[] { 1, 2, 3 }) { Version = 2 });
            open.AddGroup(new BytesGroup(9, new byte[] { 4, 5 }));
            open.CreateEnd();
            open.WriteToStorageSetup();
            open.Close();
        }

        IStorageOpenSetup OpenSetup()
        {
            IStorageFolder template = Top().GetFolder("Noise.SLM.Template");
            Assert.NotNull(template);
            // Open returns a general handle, and the cast is needed to reach AddGroup and
            // ReadFromStorageSetup.
            return (IStorageOpenSetup)template.GetSetup("Noise.setup").Open(FileAccess.Read);
        }

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void SetupWrittenInANewFolderIsReadBack()
        {
            WriteSetup();

            // A new device lists the data folder from disk and finds the folder and its setup.
            IStorageOpenSetup open = OpenSetup();
            // Data starts as null, so only a real read can fill it. Only group 7 is registered, so
            // group 9 in the file is never requested.
            var group = new BytesGroup(7, null);
            open.AddGroup(group);
            open.ReadFromStorageSetup();
            open.Close();

            Assert.True(group.GroupRead);
            Assert.Equal(new byte[] { 1, 2, 3 }, group.Data);
            Assert.Equal(2, group.VersionInFile);
        }

        [Fact]
        public void DamagedSetupIsRefused()
        {
            WriteSetup();
            string file = Path.Combine(root, "Noise.SLM.Template", "Noise.setup");
            byte[] bytes = File.ReadAllBytes(file);
            // XOR with 0xFF flips every bit, so the stored byte is always changed.
            bytes[8] ^= 0xFF; // first payload byte of group 7
            File.WriteAllBytes(file, bytes);

            IStorageOpenSetup open = OpenSetup();
            open.AddGroup(new BytesGroup(7, null));
            var error = Assert.Throws<IOException>(() => open.ReadFromStorageSetup());
            open.Close();
            // The message is checked as well as the type, because an IOException alone could come
            // from any failed read.
            Assert.Contains("checksum", error.Message);
        }

        [Fact]
        public void FolderNameIsTakenWhateverItsCase()
        {
            Top().CreateFolder("Jobs.Job");

            // The name is already taken when letter case is ignored, so this second CreateFolder
            // throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => Top().CreateFolder("JOBS.job"));
        }

        [Fact]
        public void FolderThatRefusesANonRecursiveDeleteStaysInTheTree()
        {
            IStorageFolder top = Top();
            // The child folder gives the non-recursive delete a reason to refuse.
            top.CreateFolder("Site.Job").CreateFolder("Day.Job");

            Assert.Throws<IOException>(() => top.GetFolder("Site.Job").Delete(false));
            // The refused delete must leave the folder in the tree that the same top folder
            // reports.
            Assert.NotNull(top.GetFolder("Site.Job"));
        }

        [Fact]
        public void FileAndFolderRenamedOntoATakenNameStayInTheTree()
        {
            IStorageFolder top = Top();
            top.CreateFile("a.dat");
            top.CreateFile("b.dat");
            top.CreateFolder("A.Job");
            top.CreateFolder("B.Job");

            // Each rename targets a name already in use, so both throw, and the old names must
            // still be found.
            Assert.Throws<IOException>(() => top.GetFile("a.dat").Rename("b.dat"));
            Assert.Throws<IOException>(() => top.GetFolder("A.Job").Rename("B.Job"));
            Assert.NotNull(top.GetFile("a.dat"));
            Assert.NotNull(top.GetFolder("A.Job"));
        }

        [Fact]
        public void AnnotationGroupsSavedAndDisposedAreReadBack()
        {
            IStorageAnnotationGroup metaData = Top().CreateFolder("Site.Job").GetAnnotationGroup("MetaData");
            // The groups are loaded before a new annotation is added. They are then saved and
            // disposed before a new device reads them.
            metaData.LoadAnnotationsGroups();
            metaData.NewAnnotation(1, "MetaDataHeader", "Site");
            metaData.SaveAnnotationsGroups(false);
            metaData.Dispose();

            // A new device reads the groups back from disk.
            IStorageAnnotation header = Top().GetFolder("Site.Job").GetAnnotationGroup("MetaData").GetAnnotation(1, "MetaDataHeader");
            Assert.NotNull(header);
            Assert.Equal("Site", header.Value);
        }
    }
}
