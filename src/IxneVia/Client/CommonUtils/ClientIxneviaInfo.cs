/*
 * Reads and writes per-user settings in the registry, under the current user's key or a given
 * SID's hive, and reads machine-wide install settings from HKLM. A constructor opens the per-user
 * key once and holds it until Dispose. The inherited GetValue, SaveValue and GetValueAsTime act on
 * it through RegKey, while machine values go through GetValueLMReadOnly. Several string properties
 * cache their first read and write only when a new value differs.
 */
using Microsoft.Win32;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Diagnostics;

namespace IxneVia.Client.CommonUtils
{
	public class ClientIxneviaInfo : IxneviaInfoBase, IDisposable
	{
		#region Dispose

		/// <summary>
		/// Closing sets the key to null, so later saves do nothing and reads return defaults or
		/// DateTime.MinValue instead of failing.
		/// </summary>
		public void Dispose()
		{
			try
			{
				_ixneviaCU?.Close();
				_ixneviaCU = null;
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("error while disposing", ex);
			}
		}

		#region Fields

		private RegistryKey _ixneviaCU = null;
		
		#endregion
		#endregion

		#region Sessions

		private static ClientIxneviaInfo _sessionInstance = null;

		/// <summary>
		/// Read only when CurrentSession first creates the shared instance, so it must be set
		/// before that first access to take effect.
		/// </summary>
		public static bool CreateIfNotExits = false;

		#endregion

		#region Props

		protected override RegistryKey RegKey => _ixneviaCU;
		internal RegistryKey RegKeyCU => _ixneviaCU;

		#endregion

		#region Data

		private string _uid = null;
		private string _lastKnownUsername = null;

		private string _lastRunVersion = null;
		private string _selfUninstall = null;

		#endregion

		#region Getters

		public ClientIxneviaInfo(bool disalbeLastUpdateTime = false, bool createIfNotExist = false) : base(disalbeLastUpdateTime)
		{
			this._ixneviaCU = RegistryHelper.GetOWCurrentUserUserKey(requestWriteAccess: true, createIfNotExist);	
		}

		/// <summary>
		/// Opens HKEY_USERS\{sid}\Software\Ixnevia\Ixnevia for writing. With thorwExceptions false,
		/// an open error or missing key leaves the key null, and the instance then works with
		/// default values.
		/// </summary>
		public ClientIxneviaInfo(string sid, bool thorwExceptions = false, bool disalbeLastUpdateTime = false) : base(disalbeLastUpdateTime)
		{
			try
			{
				SID = sid;
				this._ixneviaCU = Registry.Users.OpenSubKey($@"{sid}\Software\Ixnevia\Ixnevia\", true);
			}
			catch (Exception ex)
			{
				_logger.LogWarningEx("error open reg info " + SID, ex);
				if (thorwExceptions)
					throw ex;
			}

			if (_ixneviaCU == null & thorwExceptions)
			{
				_logger.LogWarning($"can't find OW user '{SID}' registry entry");
				throw new Exception("can't find OW user registry entry");
			}
		}

		public string SID { get; private set; }

		/// <summary>
		/// Requires a Ixnevia subkey under Software and one of two marker values. Any error,
		/// including a missing Software key, gives false.
		/// </summary>
		public static bool Exists(string sid)
		{
			try
			{
				using (RegistryKey key = Registry.Users.OpenSubKey($@"{sid}\Software"))
				{
					bool seen = false;
					string[] keys = key.GetSubKeyNames();
					foreach (string s in keys)
					{
						if (s == "Ixnevia")
							seen = true;
					}

					if (!seen)
						return false;
				}

				using (RegistryKey key = Registry.Users.OpenSubKey($@"{sid}\Software\Ixnevia\Ixnevia\", false))
				{
					if (key == null)
						return false;

					bool exists = key.GetValue("OW_Name") != null || key.GetValue("Culture") != null;
					return exists;
				}
			}
			catch
			{
				return false;
			}
		}

		public static ClientIxneviaInfo CurrentSession
		{
			get
			{
				if (_sessionInstance == null)
					_sessionInstance = new ClientIxneviaInfo(createIfNotExist: CreateIfNotExits);
				return _sessionInstance;
			}
		}

		public string UID
		{
			get
			{
				// A missing value is cached as empty, so the registry is read at most once until
				// the setter changes it.
				if (_uid == null)
					_uid = GetValue<string>("OW_Name") ?? string.Empty;
				return _uid;
			}
			set
			{
				// Unchanged values are not written. Otherwise the cache is updated first, and the
				// string save also stamps LastUpdateTime unless that was disabled.
				if (_uid == value)
					return;
				_uid = value;
				SaveValue("OW_Name", value);
			}
		}

		public override string GetUID()
		{
			return UID;
		}

		public string LastKnownUsername
		{
			get
			{
				// Unlike UID, a missing value stays null and is not cached, so each read goes back
				// to the registry until a value is found.
				if (String.IsNullOrEmpty(_lastKnownUsername))
					_lastKnownUsername = GetValue<string>("LastKnownUsername");
				return _lastKnownUsername;
			}
			set
			{
				if (_lastKnownUsername == value)
					return;
				_lastKnownUsername = value;
				SaveValue("LastKnownUsername", value);
			}
		}

		public override string GetLastKnownUsername()
		{
			return LastKnownUsername;
		}
		
		public string LastRunVersion
		{
			get
			{
				if (String.IsNullOrEmpty(_lastRunVersion))
					_lastRunVersion = this.GetValue<string>("LastRunVersion");
				return _lastRunVersion;
			}
			set
			{
				if (_lastRunVersion == value)
					return;
				_lastRunVersion = value;
				this.SaveValue("LastRunVersion", value);
			}
		}

		public string SelfUninstall
		{
			get
			{
				if (string.IsNullOrEmpty(_selfUninstall))
					_selfUninstall = GetValue<string>("SelfUninstall") ?? string.Empty;
				return _selfUninstall;
			}
			set
			{
				if (_selfUninstall == value)
					return;
				_selfUninstall = value;
				SaveValue("SelfUninstall", value);
			}
		}

		public DateTime RegistrationDate
		{
			get
			{
				return GetValueAsTime("RegistrationDate");
			}
		}
				
		public Version LastRunVersionObj
		{
			get
			{
				try
				{
					return new Version(LastRunVersion);
				}
				catch (Exception)
				{
					return new Version(0, 0, 0, 0);
				}
			}
		}

		public DateTime LastUpdateTime
		{
			get
			{
				return GetValueAsTime("LastUpdateTime");
			}
		}

		public DateTime LastIxneviaLaunchTime
		{
			get
			{
				return GetValueAsTime("LastIxneviaLaunchTime");
			}
			set
			{
				SaveValue("LastIxneviaLaunchTime", value);
			}
		}
		
		public DateTime LastUserActiveTime
		{
			get
			{
				return GetValueAsTime("LastUserActiveTime");
			}
			set
			{
				SaveValue("LastUserActiveTime", value);
			}
		}

		public bool UpdateRequireUAC
		{
			get
			{
				// GetValueLMReadOnly casts without conversion, so the value must be stored as a
				// DWORD; a missing or differently typed value reads as 0 and gives false.
				var value = GetValueLMReadOnly<int>("UpdateRequireUAC");
				return value != 0;
			}
		}

		public bool DisableUpdates
		{
			get
			{
				var value = GetValueLMReadOnly<int>("DisableUpdates");
				return value != 0;
			}
		}

		public override string InstallFolder
		{
			get
			{
				return GetValueLMReadOnly<string>("InstallFolder");
			}
		}

		public string UpgradeVersion
		{
			get
			{
				return GetValueLMReadOnly<string>("UpgradeVersion");
			}
		}

		public override string CurrentVersion
		{
			get
			{
				return GetValueLMReadOnly<string>("CurrentVersion");
			}
			set
			{
				return;
			}
		}

		public override string Channel
		{
			get
			{
				return GetValue<string>("Channel");
			}
			set
			{
				SaveValue("Channel", value);
			}
		}

		public string ChannelLM
		{
			get
			{
				// Prefers the machine-wide Channel and falls back to the per-user one when HKLM
				// has none or it is empty.
				var value = GetValueLMReadOnly<string>("Channel");
				if (!string.IsNullOrEmpty(value))
					return value;
				return Channel;
			}
		}

		public bool IsDeveloperChannel
		{
			get
			{
				// Works the opposite way from ChannelLM: the per-user channel wins, and HKLM is
				// consulted only when it is empty.
				var channel = Channel;
				if (string.IsNullOrEmpty(channel))
				{
					channel = ChannelLM;
				}

				return channel == "Developers" || channel == "QA";
			}
		}

		public override string GetUserDataFolder()
		{
			return UserDataFolder;
		}
		public string UserDataFolder
		{
			get
			{
				return this.GetValue<string>("UserDataFolder");
			}
			set
			{
				this.SaveValue("UserDataFolder", value);
			}
		}
				
		public bool InGameUpdatesSuspender
		{
			get
			{
				return GetValueAsBool("InGameUpdatesSuspender");
			}
			set
			{
				SaveValue("InGameUpdatesSuspender", value);
			}
		}

		public uint IdleTime
		{
			get
			{
				// SaveValue(uint) stores a QWORD, and GetValue converts it back with
				// Convert.ToUInt32. A stored number beyond uint range makes the read fail and
				// return 0.
				return GetValue<uint>("IdleTime");
			}
			set
			{
				SaveValue("IdleTime", value);
			}
		}

		public bool IsComptablityMode
		{
			get
			{
				try
				{
					// Windows keeps per-program compatibility layers here as values named by the
					// full executable path. A value for this process's main module therefore means
					// a layer is set, and any error gives false.
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(kCompatibilityKey))
					{
						if (key == null)
							return false;

						string exePath = Process.GetCurrentProcess().MainModule.FileName;
						return key.GetValue(exePath) != null;
					}
				}
				catch
				{
					return false;
				}
			}
		}

		public override PrivacyMode PrivacyMode { get => UserPrivacyMode; }

		/// <summary>
		/// Essential is always ORed in, so a missing value (0) yields Essential.
		/// </summary>
		public PrivacyMode UserPrivacyMode { get => this.GetValue<PrivacyMode>(nameof(UserPrivacyMode)) | PrivacyMode.Essential; }

		/// <summary>
		/// Opens the HKLM key on every call and disposes it. The stored object is cast straight to
		/// T, so a type mismatch, missing key or missing value all return default(T).
		/// </summary>
		private T GetValueLMReadOnly<T>(string key)
		{			
			try
			{
				using (RegistryKey localKey = GetIxneviaLocalMachineRegKey())
				{
					if (localKey == null)
						return default(T);

					var objVal = localKey.GetValue(key);
					if (objVal == null)
						return default(T);

					return (T)objVal;
				}
			}
			catch
			{
				return default(T);
			}
		}
		
		#endregion
	}
}
