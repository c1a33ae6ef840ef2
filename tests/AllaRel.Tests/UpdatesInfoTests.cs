/*
 * Tests the updates-info file in the common updater folder. Saving it raises Update on a listening
 * SMUpdatesInfoListener with the saved values, the file holds the most recent save as JSON, and
 * Clear deletes it. dtoUpdaterPublishVersion parses its Version string, gives a three-part zero
 * version for malformed text, and keeps its DiffFrom entries.
 */
using AllaRel.dto;
using IxneVia.Client.CommonUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using Xunit;

namespace AllaRel.Tests
{
    public class UpdatesInfoTests
    {
        [Fact]
        public void SaveRaisesUpdateForTheListenerAndClearRemovesTheFile()
        {
            string folder = IxneviaInfo.IxneviaCommonUpdaterFolder;
            string file = Path.Combine(folder, dtoSMUpdatesInfo.SavedFileName);
            Directory.CreateDirectory(folder);
            // BlockingCollection lets the test wait up to 10 seconds for the Update event instead
            // of polling.
            var updates = new BlockingCollection<dtoSMUpdatesInfo>();
            try
            {
                using (var listener = new SMUpdatesInfoListener())
                {
                    listener.Update += updates.Add;
                    listener.ListenToUpdates(true);
                    new dtoSMUpdatesInfo { State = (eUpdatorState)2, DownloadTotalSize = 100, DownloadedCurrentSize = 40, UpdateVersionString = "0.305.0.1" }.Save();

                    Assert.True(updates.TryTake(out dtoSMUpdatesInfo update, 10000));
                    Assert.Equal((eUpdatorState)2, update.State);
                    Assert.Equal(100, update.DownloadTotalSize);
                    Assert.Equal(40, update.DownloadedCurrentSize);
                    Assert.Equal(new Version(0, 305, 0, 1), update.UpdateVersion);
                }

                // This is saved after the listener is disposed, and reading it back shows that the
                // file now holds this object's JSON.
                new dtoSMUpdatesInfo { UpdateVersionString = "1.0" }.Save();
                Assert.Equal("1.0", JsonConvert.DeserializeObject<dtoSMUpdatesInfo>(File.ReadAllText(file)).UpdateVersionString);

                dtoSMUpdatesInfo.Clear();
                Assert.False(File.Exists(file));
            }
            finally
            {
                // Deleting the whole folder in finally cleans up even when an assert fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PublishVersionParsesItsVersionAndGivesZeroForAMalformedOne()
        {
            var published = JsonConvert.DeserializeObject<dtoUpdaterPublishVersion>("{\"IsRevoked\":true,\"Version\":\"0.305.1.2\",\"DiffFrom\":{\"0.304.0.11\":{}}}");
            Assert.True(published.IsRevoked);
            Assert.Equal(new Version(0, 305, 1, 2), published.VersionObj);
            // The empty object {} stored under the key still deserializes to a non-null entry.
            Assert.NotNull(published.DiffFrom["0.304.0.11"]);

            // "0.x" doesn't parse, so VersionObj is 0.0.0, which has three parts; Version(0,0,0,0)
            // would not be equal because its Revision is 0 and not -1.
            Assert.Equal(new Version(0, 0, 0), JsonConvert.DeserializeObject<dtoUpdaterPublishVersion>("{\"Version\":\"0.x\"}").VersionObj);
        }
    }
}
