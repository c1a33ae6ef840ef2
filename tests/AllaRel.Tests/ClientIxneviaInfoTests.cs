/*
 * Checks ClientIxneviaInfo against the real registry. Values written through one instance are read
 * back through a new one. The machine key's channel and version take precedence over the user's.
 * Essential stays set in the privacy mode, and opening a missing user key throws when asked.
 * Installed versions come from version-named folders and are narrowed to the file version of
 * ixnevia.exe. Each test inherits MachineKey, so the keys and the temporary folder it writes are
 * removed afterwards.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace AllaRel.Tests
{
    public class ClientIxneviaInfoTests : MachineKey
    {
        [Fact]
        public void ValuesWrittenThroughPropertiesReadBackFromANewInstance()
        {
            var launched = new DateTime(2026, 1, 2, 3, 4, 5);
            // The values are checked through a second instance, so they must have reached the
            // registry and not just the fields of this one.
            using (var info = new ClientIxneviaInfo(createIfNotExist: true))
            {
                info.UID = "user-1";
                info.IdleTime = 300;
                info.InGameUpdatesSuspender = true;
                info.LastIxneviaLaunchTime = launched;
            }

            using (var info = new ClientIxneviaInfo())
            {
                Assert.Equal("user-1", info.UID);
                Assert.Equal(300u, info.IdleTime);
                Assert.True(info.InGameUpdatesSuspender);
                Assert.Equal(launched, info.LastIxneviaLaunchTime);
                // LastUpdateTime is never assigned in this test, yet it has to differ from
                // DateTime.MinValue after the writes above.
                Assert.NotEqual(DateTime.MinValue, info.LastUpdateTime);
            }
        }

        [Fact]
        public void ChannelLMPrefersTheMachineChannelAndIsDeveloperChannelTheUsers()
        {
            SetMachineValue("Channel", "QA");
            using (var info = new ClientIxneviaInfo(createIfNotExist: true))
            {
                info.Channel = "Stable";
                // Channel was just set to Stable for the user, but ChannelLM still reads QA, the
                // machine value written above.
                Assert.Equal("QA", info.ChannelLM);
                Assert.False(info.IsDeveloperChannel);

                // A non-empty channel such as Stable is not a developer channel, while an empty
                // string is.
                info.Channel = "";
                Assert.True(info.IsDeveloperChannel);
            }
        }

        [Fact]
        public void PrivacyModeAlwaysHoldsEssentialAndCurrentVersionIsNotWritten()
        {
            SetMachineValue("CurrentVersion", "0.304.0.11");
            using (var info = new ClientIxneviaInfo(createIfNotExist: true))
            {
                Assert.Equal(PrivacyMode.Essential, info.UserPrivacyMode);
                info.RegKeyCU.SetValue("UserPrivacyMode", 2);
                // A raw user value of 2 reads back as 3: 2 combined with Essential (1).
                Assert.Equal((PrivacyMode)3, info.UserPrivacyMode);

                info.CurrentVersion = "9.9.9.9";
                Assert.Equal(new Version(0, 304, 0, 11), info.CurrentVersionObj);
                Assert.Null(info.RegKeyCU.GetValue("CurrentVersion"));
            }
        }

        [Fact]
        public void OpeningAMissingUsersKeyThrowsWhenAsked()
        {
            // Assert.Throws requires exactly System.Exception, not a subclass, for the user id
            // whose key does not exist.
            Assert.Throws<Exception>(() => new ClientIxneviaInfo("S-1-5-21-404", thorwExceptions: true));
        }

        [Fact]
        public void InstalledVersionsKeepOnlyTheFolderOfIxneviaExesVersion()
        {
            string exe = typeof(Program).Assembly.Location;
            var installed = new Version(FileVersionInfo.GetVersionInfo(exe).FileVersion);
            var other = new Version(installed.Major + 1, 0, 0, 0);
            // The folder named not-a-version is there to show that the folder scan skips names
            // that don't parse.
            foreach (string folder in new[] { installed.ToString(), other.ToString(), "not-a-version" })
                Directory.CreateDirectory(Path.Combine(TempFolder, folder));
            // A copy of the program named ixnevia.exe fixes which version folder counts as
            // installed.
            File.Copy(exe, Path.Combine(TempFolder, "ixnevia.exe"));
            SetMachineValue("InstallFolder", TempFolder);
            SetMachineValue("MUID", "machine-1");

            using (var info = new ClientIxneviaInfo())
            {
                // The folder scan returns both versions in no fixed order, hence the sort;
                // InstalledVersions keeps only the one that matches ixnevia.exe.
                Assert.Equal(new[] { installed, other }, info.GetInstalledVersionsByFolders().OrderBy(v => v));
                Assert.Equal(new[] { installed }, info.InstalledVersions);
            }
            // The static helper reads MUID straight from the machine key, without an instance.
            Assert.Equal("machine-1", IxneviaInfoBase.ReadMachineUniqueIdFromRegistry());
        }
    }
}
