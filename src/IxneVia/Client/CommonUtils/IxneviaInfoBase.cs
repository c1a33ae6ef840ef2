/*
 * Base for registry-backed settings: subclasses supply the open key through RegKey. The protected
 * helpers write typed values to that key and read them back, giving defaults on any error. String
 * and DateTime saves also record LastUpdateTime unless the constructor turned that off; int, uint
 * and bool saves do not. The class also lists installed versions from InstallFolder's subfolders,
 * caching two lists, and reads machine-wide values from HKLM.
 */
using Microsoft.Win32;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace IxneVia.Client.CommonUtils
{
	public abstract class IxneviaInfoBase
	{	
		protected static ILogger _logger = LogHelper.GetLogger();
		protected const string kCompatibilityKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
		protected readonly bool _disalbeLastUpdateTime;

		public IxneviaInfoBase(bool disalbeLastUpdateTime = false)
		{
			_disalbeLastUpdateTime = disalbeLastUpdateTime;
		}

		public abstract string GetUID();
		protected abstract RegistryKey RegKey { get; }
		public abstract string GetLastKnownUsername();
		public abstract string InstallFolder { get; }
		public abstract string Channel { get; set; }
		public abstract PrivacyMode PrivacyMode { get; }
		public abstract string CurrentVersion { get; set; }
		public abstract string GetUserDataFolder();

		public System.Version CurrentVersionObj
		{
			get
			{
				try
				{
					return new System.Version(CurrentVersion);
				}
				catch (Exception)
				{
					return new System.Version(0,0,0,0);
				}
			}
		}

		/// <summary>
		/// Stored as DWORD 1 or 0, and GetValueAsBool reads any nonzero value as true.
		/// </summary>
		protected void SaveValue(string key, bool value)
		{
			SaveValue(key, 
				value ? 1 : 0
				);
		}
		protected void SaveValue(string key, uint value)
		{
            RegKey?.SetValue(key, value, RegistryValueKind.QWord);
		}
		protected void SaveValue(string key, int value)
		{
            RegKey?.SetValue(key, value, RegistryValueKind.DWord);
		}
		protected void SaveValue(string key, string value)
		{
			try
			{
                RegKey?.SetValue(key, value, RegistryValueKind.String);
				// The timestamp is DateTime.Now.ToBinary() as a QWORD, the same form
				// GetValueAsTime decodes.
				if (!_disalbeLastUpdateTime)
                    RegKey?.SetValue("LastUpdateTime", DateTime.Now.ToBinary(), RegistryValueKind.QWord);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx($"error saving '{key}'", ex);
			}
		}

		protected void SaveValue(string key, DateTime value)
		{
			try
			{
                RegKey?.SetValue(key, value.ToBinary(), RegistryValueKind.QWord);
				if (!_disalbeLastUpdateTime)
                    RegKey?.SetValue("LastUpdateTime", DateTime.Now.ToBinary(), RegistryValueKind.QWord);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx($"error saving '{key}'", ex);
			}
		}

		/// <summary>
		/// Returns default(T) when the key or value is missing, or on any error. int and uint are
		/// converted, so a QWORD holding 5 reads as 5 for int. Other types are cast directly, so
		/// asking for string from a DWORD logs a warning and returns null.
		/// </summary>
		protected T GetValue<T>(string key)
		{
            object value = null;
			try
			{
                value = RegKey?.GetValue(key);
                if (value == null)
                    return default;

                if (typeof(T) == typeof(int))
                    return (T)(Object)Convert.ToInt32(value);
                if (typeof(T) == typeof(uint))
                    return (T)(Object)Convert.ToUInt32(value);

                return (T)value;
			}
            catch (NullReferenceException)
            {
                _logger.LogWarning($"error reading '{key}' - key doesn't exists");
                return default;
            }
			catch (Exception ex)
			{
				_logger.LogWarningEx($"error reading '{key}'", ex);
                return default;
			}			
		}

		protected bool GetValueAsBool(string key)
        {
            try
            {
                return GetValue<int>(key) != 0;
            }
            catch (Exception ex)
            {
                _logger.LogWarningEx($"error reading '{key}'", ex);
                return false;
            }
        }

		protected DateTime GetValueAsTime(string key)
		{
			try
			{
				// A null RegKey throws here and, like a missing value, ends as DateTime.MinValue.
				object data = RegKey.GetValue(key);
				if (data == null)
					return DateTime.MinValue;
				
				// Strings are parsed with the current culture. Any other type must be a long
				// holding DateTime.ToBinary output, so a DWORD value fails the cast and gives
				// MinValue.
				if (data is string)
					return DateTime.Parse((string)data);
				
				return DateTime.FromBinary((long)data);
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		#region Versions

        private List<Version> _installedVersions;
        private List<Version> _installedVersionsByFolder;
		/// <summary>
		/// InitInstalledList builds this on first read, and it stays cached until
		/// RefeshInstalledList rebuilds it.
		/// </summary>
		public List<Version> InstalledVersions
		{
			get
			{
				if (_installedVersions == null)
					InitInstalledList();
				return _installedVersions;
			}
		}

		/// <summary>
		/// Keeps each subfolder whose name parses as a Version, so "1.2.3" is kept and "logs" is
		/// skipped. The list is cached even when empty, for example when InstallFolder is missing,
		/// until RefeshInstalledList clears it.
		/// </summary>
		public List<Version> GetInstalledVersionsByFolders()
		{
			if (_installedVersionsByFolder != null)
				return _installedVersionsByFolder;

			List<Version> versions = new List<Version>();
			try
			{
				foreach (string directory in Directory.GetDirectories(InstallFolder))
				{
					try
					{
						Version version = new Version(new DirectoryInfo(directory).Name);
						versions.Add(version);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}

			_installedVersionsByFolder = versions;
			return versions;
		}

		/// <summary>
		/// Rebuilds the validated list now, but only clears the folder list, so that list is
		/// rescanned on its next request.
		/// </summary>
		public void RefeshInstalledList()
		{
			InitInstalledList(true);
			_installedVersionsByFolder = null;
		}

		/// <summary>
		/// Unlike the folder scan, this keeps only versions that match the version of ixnevia.exe
		/// in the install root. Errors leave a partial or empty list.
		/// </summary>
		protected void InitInstalledList(bool force = false)
		{
			try
			{
				if (_installedVersions != null && !force)
					return;
				// The list is assigned before scanning, so even after an error it is non-null and
				// is not retried unless forced.
				_installedVersions = new List<Version>();
				foreach (string directory in Directory.GetDirectories(InstallFolder))
				{
					try
					{
						DirectoryInfo info = new DirectoryInfo(directory);
						Version version = new Version(info.Name);
						if (ValidateVersionIsInstalled(InstallFolder, info.Name))
							_installedVersions.Add(version);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		private bool ValidateVersionIsInstalled(string installFolder, string version)
		{
			try
			{
				string[] files = Directory.GetFiles(installFolder);
				foreach (string file in files)
				{
					if (file.ToLower().EndsWith("ixnevia.exe"))
						if (FileVersionInfo.GetVersionInfo(file).FileVersion.Equals(version, System.StringComparison.InvariantCultureIgnoreCase))
							return true;
				}
			}
			catch
			{

			}
			return false;
		}

        /// <summary>
        /// Returns the MUID value as text, or null when the key or value is missing or the read
        /// fails.
        /// </summary>
        public static string ReadMachineUniqueIdFromRegistry()
        {
            try
            {
                using (RegistryKey localKey = GetIxneviaLocalMachineRegKey())
                {
                    try
                    {
                        if (localKey == null)
                            return null;
                        object value = localKey.GetValue(HelperConstants.k_MachineUniqueIdRegName);
                        if (value == null)
                            return null;

                        return value.ToString();
					}
					catch
					{
                        return null;
					}
                }
            }
            catch (Exception ex)
            {
                _logger?.LogErrorEx("Failed to read MUID from registry", ex);
                return null;
            }
        }

		/// <summary>
		/// The caller owns the returned key and must dispose it; null means neither path could be
		/// opened.
		/// </summary>
		internal static RegistryKey GetIxneviaLocalMachineRegKey()
		{
			RegistryKey registryKey = null;
			try
			{
				registryKey = Registry.LocalMachine.OpenSubKey(HelperConstants.k_IxneviaLocalMachineRegistrySubKey);
				if (registryKey != null)
					return registryKey;
			}
			catch { }

			try
			{
				registryKey = Registry.LocalMachine.OpenSubKey(HelperConstants.k_IxneviaLocalMachineRegistrySubKey64);
			}
			catch
			{
			}

			return registryKey;
		}


		#endregion

	}
}
