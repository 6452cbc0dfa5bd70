/*
 * Checks PersistentData against a new temporary data folder. Many tests open the data, act,
 * dispose it, and then open it again, so the second instance sees only what the first left on
 * disk. Some asserts also check the folder layout directly, such as
 * Users/<name>/Top.TemplateFolder and the Draft.! folder left by a template that was never
 * finished. Dispose removes the whole folder.
 */
using System;
using System.IO;
using PRIROLOR.BasicEnv.Application;
using Xunit;

namespace Tests.App
{
    /// <summary>The persistent data: users, templates and locks kept as folders and files under the data folder.</summary>
    public class PersistentDataTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "persistentdata-" + Guid.NewGuid().ToString("N"));

        public PersistentDataTests()
        {
            Directory.CreateDirectory(root);
        }

        PersistentData Open()
        {
            // Every test opens the data with the IsInstrument flag.
            return new PersistentData(root, PersistentDataFlags.IsInstrument);
        }

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void UserAndTemplateAreFoundAgainAfterReopening()
        {
            // Disposing at the end of this block means the second instance reads LastUser and
            // LastTemplate back from disk only.
            using (PersistentData data = Open())
            {
                IPersistentDataUser user = data.CreateUser("Anna");
                IPersistentDataTemplate template = user.TopTemplateFolder.CreateTemplateBegin("Noise");
                template.CreateTemplateEnd();
                // Set after CreateTemplateEnd, so it points at a finished template.
                user.LastTemplate = template;
                data.LastUser = "Anna";
            }

            Assert.True(Directory.Exists(Path.Combine(root, "Users", "Anna", "Top.TemplateFolder")));
            using (PersistentData data = Open())
            {
                Assert.Equal("Anna", data.LastUser);
                IPersistentDataUser user = data.GetUser("Anna");
                Assert.NotNull(user);
                Assert.Equal("Noise", user.LastTemplate.Name);
                Assert.NotNull(user.TopTemplateFolder.Templates["Noise"]);
            }
        }

        [Fact]
        public void NamesWithReservedCharactersOrOnlyBlanksAreRejected()
        {
            using (PersistentData data = Open())
            {
                // Blanks inside a name are accepted, but a name made only of blanks is not.
                Assert.True(data.IsValidName("Road 12"));
                Assert.False(data.IsValidName("  "));
                Assert.False(data.IsValidName("a\\b"));
                // Characters such as ! are refused too, not only path separators and colons.
                Assert.False(data.IsValidName("Noise!"));
                Assert.Throws<ArgumentException>(() => data.CreateUser("a:b"));
                data.CreateUser("Anna");
                // Names are compared without regard to case, so anna collides with Anna.
                Assert.Throws<ArgumentException>(() => data.CreateUser("anna"));
            }
        }

        [Fact]
        public void TemplateWhoseCreationWasNotFinishedIsDiscardedOnTheNextRead()
        {
            using (PersistentData data = Open())
            {
                IPersistentDataTemplateFolder top = data.CreateUser("Anna").TopTemplateFolder;
                top.CreateTemplateBegin("Noise").CreateTemplateEnd();
                // Draft is begun but never ended before the instance is disposed.
                top.CreateTemplateBegin("Draft");
            }
            string templates = Path.Combine(root, "Users", "Anna", "Top.TemplateFolder");
            // The unfinished template sits in a folder whose name starts with Draft.! and goes on
            // from there.
            Assert.Single(Directory.GetDirectories(templates, "Draft.!*"));

            using (PersistentData data = Open())
            {
                IPersistentDataTemplateCollection found = data.GetUser("Anna").TopTemplateFolder.Templates;
                Assert.NotNull(found["Noise"]);
                // The next read leaves Draft out; the assert below shows that its folder was
                // removed as well.
                Assert.Null(found["Draft"]);
            }
            // Draft.* would match a finished Draft folder as well as an unfinished one, so nothing
            // named Draft is left.
            Assert.Empty(Directory.GetDirectories(templates, "Draft.*"));
        }

        [Fact]
        public void ExclusiveLockShutsOutEveryOtherLock()
        {
            using (PersistentData data = Open())
            {
                IPersistentDataUser user = data.CreateUser("Anna");
                // Two shared locks on the same user can be held together.
                using (IPersistentDataLock first = user.Lock(PersistentDataLockType.Shared))
                using (IPersistentDataLock second = user.Lock(PersistentDataLockType.Shared))
                {
                    Assert.NotNull(first);
                    Assert.NotNull(second);
                    // Lock returns null instead of throwing when the lock cannot be granted.
                    Assert.Null(user.Lock(PersistentDataLockType.Exclusive));
                }
                using (IPersistentDataLock exclusive = user.Lock(PersistentDataLockType.Exclusive))
                {
                    Assert.NotNull(exclusive);
                    Assert.Null(user.Lock(PersistentDataLockType.Shared));
                    // Delete is refused while the exclusive lock is held, even by the caller.
                    Assert.Throws<InvalidOperationException>(() => user.Delete());
                }
                // The exclusive lock was released when its block ended, so Delete now succeeds and
                // the user's folder is gone.
                user.Delete();
                Assert.False(Directory.Exists(Path.Combine(root, "Users", "Anna")));
            }
        }

        [Fact]
        public void CalibrationHistoryKeepsAnElementItDoesNotKnowThroughTwoCalibrations()
        {
            // Asking for the Ch1 top-socket transducer leaves a Calib*.xml file under Transducers,
            // which the test then overwrites.
            using (PersistentData data = Open())
                Assert.NotNull(data.TransducerDatabase.GetTopSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1, false));
            string file = Directory.GetFiles(Path.Combine(root, "Transducers"), "Calib*.xml")[0];
            // Version and an empty Calibrations list, plus a Note element that the history code
            // does not know.
            File.WriteAllText(file, "<CalibrationHistory><Version>1</Version><Note>kept</Note><Calibrations></Calibrations></CalibrationHistory>");
            // Two rounds, so the second save starts from a file that this code itself wrote in the
            // first round.
            for (int i = 0; i < 2; i++)
                using (PersistentData data = Open())
                {
                    IPersistentDataTransducer transducer = data.TransducerDatabase.GetTopSocketTransducer(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1, false);
                    transducer.CalibrationHistory.CreateCalibration(new PRIROLOR.Platform.Utility.DateTimeZone(), 0.05, new PRIROLOR.Platform.Utility.DateTimeZone(), "", "User", InputEnum.TopSocket, PersistentDataCalibrationType.Internal, "", "");
                }
            // Note must still be there after both calibrations were saved.
            Assert.Contains("<Note>kept</Note>", File.ReadAllText(file));
        }
    }
}
