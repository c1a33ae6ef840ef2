/*
 * Passes updater state, download progress and target version between processes through a JSON file
 * in the shared updater folder. Save writes the file in place for SMUpdatesInfoListener to read,
 * and Clear removes it; both log failures instead of throwing.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.IO;
using System.Text;

namespace IxneVia.Client.CommonUtils
{
	public class dtoSMUpdatesInfo
	{
        public eUpdatorState State { get; set; }
        public double DownloadTotalSize { get; set; }
        public double DownloadedCurrentSize { get; set; }
        /// <summary>
        /// Parsed on every read, and throws for a null or malformed string; JsonIgnore keeps the
        /// serializer from calling it.
        /// </summary>
        [JsonIgnore]
        public Version UpdateVersion { get { return new Version(UpdateVersionString); } }
        public string UpdateVersionString { get; set; }
        
        public const string SavedFileName = "UpdatesInfo.json";

        private static ILogger s_Logger = LogHelper.GetLogger();

        public void Save()
        {
            string fullpath = Path.Combine(AllaRel.IxneviaInfo.IxneviaCommonUpdaterFolder, SavedFileName);

            try
            {
                // If the old file cannot be deleted, it is moved aside to the same name plus
                // "tmp", replacing an earlier copy; if that also fails, nothing is written.
                try
                {
                    if (File.Exists(fullpath))
                        File.Delete(fullpath);
                }
                catch
                {
                    string tempPath = fullpath + "tmp";
                    if (File.Exists(tempPath))
                        File.Delete(tempPath);
                    File.Move(fullpath, tempPath);
                }
                JsonSerializer serializer = new JsonSerializer();
                StringWriter sw = new StringWriter();
                serializer.Serialize(sw, this);

                // ReadWrite sharing lets readers open the file while it is written. OpenOrCreate
                // keeps any existing bytes, which is why the tail is padded below.
                using (FileStream fs = new FileStream(fullpath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    long oldLength = fs.Length;
                    string newData = sw.ToString();
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        writer.Write(newData);
                        // For example, 120 old bytes and 100 new characters give 20 trailing
                        // spaces, so no leftover JSON follows the new object.
                        if (newData.Length < oldLength)
                        {
                            //in case the content is shorter than before, fill with whitespaces
                            StringBuilder blank = new StringBuilder();

                            for (int whitespace = 0; whitespace < (oldLength - newData.Length); whitespace++)
                            {
                                blank.Append(" ");
                            }

                            writer.Write(blank.ToString());
                        }
                    }
                }
			}
            catch (Exception ex)
            {
                s_Logger.LogError("Couldnt save info to file {0}, {1}", fullpath, ex.ToString());
            }
        }

        public static void Clear()
        {
            string fullpath = Path.Combine(AllaRel.IxneviaInfo.IxneviaCommonUpdaterFolder, SavedFileName);

            try
            {
                if (File.Exists(fullpath))
                    File.Delete(fullpath);
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Couldnt delete info file {0}, {1}", fullpath, ex.ToString());
            }
        }
    }
}
