/*
 * Watches the shared updater folder for changes to the updates info file and raises Update with
 * its parsed contents. Events stay off until ListenToUpdates(true). Each change is handled on a
 * watcher thread under a lock, so overlapping notifications parse one at a time.
 */
using System;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using System.Threading;

namespace IxneVia.Client.CommonUtils
{
    public class SMUpdatesInfoListener : IDisposable
    {
        #region Construction
        public SMUpdatesInfoListener()
        {
            m_Watcher = new FileSystemWatcher(AllaRel.IxneviaInfo.IxneviaCommonUpdaterFolder, dtoSMUpdatesInfo.SavedFileName);
            m_Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;

			m_Watcher.Changed += m_Watcher_Changed;
        }

        #endregion

        #region Fields
        private FileSystemWatcher m_Watcher;

        private bool disposed;

		private object _sync = new object();

		#endregion

		#region Event

		public event Action<dtoSMUpdatesInfo> Update;

		#endregion

		#region Listen to events

		public void ListenToUpdates(bool i_ShouldListen)
        {
            m_Watcher.EnableRaisingEvents = i_ShouldListen;
        }

        #endregion

        #region Auxiliary Methods
        private void m_Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            ParseUpdaterInfoFile(e.FullPath);
        }

        private static ILogger s_Logger = LogHelper.GetLogger();

        private void ParseUpdaterInfoFile(string filePath)
        {
			lock (_sync)
			{
				try
				{
					string content = null;
					if (File.Exists(filePath))
					{
						// The writer may still hold the file, so up to five reads are tried with
						// 500 ms pauses. A failed fifth read still sleeps, so giving up costs 2.5
						// s under the lock, and no event is raised.
						for (var attempt = 0; attempt < 5; attempt++)
						{
							try
							{
								content = File.ReadAllText(filePath);
								break;
							}
							catch
							{
								Thread.Sleep(500);
							}
						}

						if (content != null)
						{
							JsonSerializer serializer = new JsonSerializer();
							StringReader sr = new StringReader(content);

							dtoSMUpdatesInfo info = (dtoSMUpdatesInfo)serializer.Deserialize(new JsonTextReader(sr), typeof(dtoSMUpdatesInfo));

							// Handlers run on the watcher's thread while the lock is held. The
							// trailing spaces that dtoSMUpdatesInfo.Save pads with are whitespace
							// the JSON reader skips.
							Update?.Invoke(info);
						}
					}
				}
				catch (Exception ex)
				{
					s_Logger.LogError("Error reading and converting file {0}, {1}", filePath, ex.ToString());
				}
			}
        }

        ~SMUpdatesInfoListener()
        {
            Dispose(false);
        }

        /// <summary>
        /// Its body runs at most once, from Dispose or the finalizer, and only stops event
        /// delivery.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
			// Check to see if Dispose has already been called.
			if (!this.disposed)
			{
				disposed = true;

				if (m_Watcher != null)
				{
					try
					{
						m_Watcher.EnableRaisingEvents = false;
					}
					catch
					{
					}
				}
			}
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
