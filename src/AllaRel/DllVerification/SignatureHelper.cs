/*
 * Checks that a fixed set of program files exists and passes a signature check. SignatureHelper
 * holds the file-name list plus thumbprint and serial arrays. SignatureVerifier builds an ordered
 * list of candidate folders from the install info when it is constructed. Verify then looks up
 * each listed name in those folders and passes the first match to
 * Utils.FileUtils.FileSignedByIxnevia. Any file that is missing, fails the check or throws is
 * reported by name, and the result is true only when none did.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;

namespace AllaRel.DllVerification
{
	public static class SignatureHelper
	{
		/// <summary>
		/// Expression-bodied, so each read builds a new array, and changing a returned copy does
		/// not affect later reads. Verify walks it in this order, which is also the order of
		/// reported failures.
		/// </summary>
		public static string[] VerificationFiles => new string[]
		{
			"chrome_elf.dll",
			"CommandLine.dll",
			"Xilium.CefGlue.dll",
			"leveldb-sharp.dll",
			"leveldb.dll",
			"libcef.dll",
			"libEGL.dll",
			"libGLESv2.dll",
			"log4net.dll",
			"Newtonsoft.Json.dll",
			"IxneVia.BL.Communication.dll",
			"IxneVia.BL.Interfaces.dll",
			"Ixnevia.Campaigns.dll",
			"Ixnevia.Cef.dll",
			"IxneVia.Client.BL.dll",
			"IxneVia.Client.CommonUtils.dll",
			"IxneVia.Client.Core.dll",
			"Ixnevia.exe",
			"Ixnevia.Extensions.dll",
		    "IxneVia.Kernel32.dll",
			"Ixnevia.ExtensionsUpdate.dll",
			"Ixnevia.Login.dll",
			"Ixnevia.Notifications.dll",
			"Ixnevia.ODK.Common.dll",
			"Ixnevia.RemoteController.dll",
			"Ixnevia.Social.dll",
			"Ixnevia.Subscriptions.dll",
			"Ixnevia.Video.dll",
			"IxneviaBrowser.exe",
			"IxneviaHelper.exe",
			"IxneviaHelper64.exe",
			"IxneviaLauncher.exe",
			"AllaRel.exe",
			"OWAgent.dll",
			"OWClient.dll",
			"OWClientOOPO.dll",
			"OWExplorer.dll",
			"OWExplorerLauncher.dll",
			"OWGameEventsConsumer.dll",
			"OWServer.dll",
			"OWService.dll",
			"OWUtils.dll",
			"Sentry.dll",
			"Tweetinvi.dll"
		};

		public static string[] CertThumbprints => new string[]
		{
			"7E555D99CC1F1A9FAC1205E31D7A2E5CB369D672",
			"17AC7A6D7F20F48993BC7098A88DD051DA90BCFD",
			"4CFB89FAA49539A58968D81960B3C1258E8F6A34",
			"7622C0BC58B09EA199633C6BBBB92A7B0057B2F7",
			"17AC7A6D7F20F48993BC7098A88DD051DA90BCFD"
		};

		public static string[] CertSerials => new string[]
		{
			"0EE00D4B1A480CA87001B5408063DA71",
			"4FD6C5FE16AB00F702179D23B4372EBC",
			"0A71A1B0C296F5C79065470A3C20537E",
			"1249C91E5611F73BD94274B6C30DDE54"
		};
	}
	public class SignatureVerifier
	{
        private readonly UpdaterIxneviaInfo _info;
		/// <summary>
		/// Candidate folders in search order; Initialize fills this once, and it is only read
		/// afterwards.
		/// </summary>
		private readonly List<string> _owDirs = new List<string>();
		private static readonly ILogger _logger = LogHelper.GetLogger();

        public SignatureVerifier(UpdaterIxneviaInfo ixneviaInfo, bool afterUpdate = false)
		{
            _info = ixneviaInfo ?? throw new ArgumentNullException("SignatureVerifier: missing ixneviaInfo");
            Initialize(afterUpdate);
		}

		/// <summary>
		/// Order matters because FindFileInOWDirectories takes the first hit. The order is the
		/// install root, its version subfolder, the common-files folder, its version subfolder,
		/// then both roots under the fixed fallback version. afterUpdate picks UpgradeVersion over
		/// CurrentVersion, and an empty version makes each version subfolder equal its root.
		/// </summary>
		private void Initialize(bool useUpdateVersion)
		{
			string installFolder = _info.InstallFolder; // C:\Program Files\Ixnevia
            string commonFilesFolder = IxneviaInfo.IxneviaCommonProgramFilesX86;
            string version = useUpdateVersion ? _info.UpgradeVersion : _info.CurrentVersion;
			_owDirs.Add(installFolder);
			_owDirs.Add(Path.Combine(installFolder, version));

			_owDirs.Add(commonFilesFolder); // C:\Program Files (x86)\Common Files\Ixnevia
			_owDirs.Add(Path.Combine(commonFilesFolder, version));

			string currentFileVersion = "0.304.0.11";
			// The fallback folders are added only when the chosen version differs from the fixed
			// one, so the same folder is not listed twice; an empty version also gets them.
			if (string.IsNullOrEmpty(version) || version != currentFileVersion) // to handle failed update - still exe and etiher registery set
			{
				_owDirs.Add(Path.Combine(installFolder, currentFileVersion));
				_owDirs.Add(Path.Combine(commonFilesFolder, currentFileVersion));
			}
		}

		/// <summary>
		/// failedFiles is always a new list, even on success, so callers can read it without a null
		/// check.
		/// </summary>
		public bool Verify(out List<string> failedFiles)
		{
			failedFiles = new List<string>();
			foreach (string fileName in SignatureHelper.VerificationFiles)
			{
				try
				{
					bool fail = false;
					string filePath;
					if (!FindFileInOWDirectories(fileName, out filePath))
					{
						_logger.LogError($"{fileName} not found");
						fail = true;
					}
					else if (!Utils.FileUtils.FileSignedByIxnevia(filePath, true, true, true))
					{
						_logger.LogError($"{fileName} failed verification");
                        fail = true;                        
					}

                    if (fail)
					    failedFiles.Add(fileName);
				}
                catch(Exception ex)
			    {
				    // An exception for one file is logged and counts as a failure.
				    _logger.LogError($"{nameof(SignatureVerifier)} - {fileName} - {ex} ");
				    failedFiles.Add(fileName);
                }
            }

			return failedFiles.Count == 0;
		}

		/// <summary>
		/// Scans _owDirs in order, and the first folder holding the file wins, so a copy in the
		/// install root shadows one in a version subfolder. Returns false with foundPath null when
		/// no folder has it.
		/// </summary>
		private bool FindFileInOWDirectories(string fileName, out string foundPath)
		{
			foundPath = null;
			foreach (string directory in _owDirs)
			{
				string filePath = Path.Combine(directory, fileName);
				if (File.Exists(filePath))
				{
					foundPath = filePath;
					return true;
				}
			}

			return false;
		}
	}
}
