namespace IxneVia.Client.CommonUtils
{
	public class HelperConstants
	{
		/// <summary>
		/// The name of the event blowing when the hook is unbinded.
		/// </summary>
		public const string k_UnBindedFromKeyboardAtIxneviaHelperIPCEventName = "OWHelperUnBindedFromKeyboard";

		/// <summary>
		/// Contains the name of the file we use for the shared memory of the messages sent from ixnevia to Helper.
		/// </summary>
		public const string k_SharedMemoryFromIxneviaToHelperName = "SharedMemoryFromIxneviaToHelper";

		/// <summary>
		/// Contains the name of the file we use for the shared memory of the messages sent from Helper to Ixnevia.
		/// </summary>
		public const string k_SharedMemoryFromHelperToIxneviaName = "SharedMemoryFromHelperToIxnevia";
		
		/// <summary>
		/// The name of the event blowing when the hook is binded.
		/// </summary>
		public const string k_BindToKeyboardInIxneviaHelperIPCEventName = "OWHelperBindToKeyboard";	

		/// <summary>
		/// The name of the event blowing when the hook is unbinded.
		/// </summary>
		public const string k_UnBindFromKeyboardInIxneviaHelperIPCEventName = "OWHelperUnBindFromKeyboard";		

		/// <summary>
		/// Size in bytes of each shared memory region named above.
		/// </summary>
		public const int k_NumberOfBytesForSharedMemory = 1024;

		public const string k_MachineUniqueIdRegName = "MUID";

		public static string DllDirectory = null;

		public const string IxneviaPrivateSchema = "ixnevia";

		public const string IxneviaStoreLocalSchema = "ixnevia-store";

		public const string IxneviaStoreResourceSchema = "ixnevia-store-resource";

		public const string IxneviaExtensionSchema = "ixnevia-extension";

		public const string IxneviaDevToolsSchema = "devtools";

		public const string IxneviaFileSystemSchema = "ixnevia-fs";

		/// <summary>
		/// Specifies information about the WebSocket port of the crash reporting Node.js service.
		/// </summary>
		public const int kIxneviaCefCrashHandlerPort = 54288;

		public const string kHeadlessExperiment = "headless";

		public const string kFileSchema = "file://";

		public const string kIxneviaDomain = "https://www.vendor.example";

		public const string kIxneviaContentDomain = "https://content.vendor.example";

		public const string kIxneviaIOFullDomain = "https://www.vendor-io.example";

		public const string kIxneviaCoDomain = "vendor-co.example";

		public const string kIxneviaIoDomain = "vendor-io.example";

		public const string kIxneviaWWWDomain = "www.vendor.example";

		public const string kOWOSRWindowProperty = "OWOSR";

		/// <summary>
		/// Relative to HKLM. The 64 variant is the WOW64 redirected path, tried second by
		/// GetIxneviaLocalMachineRegKey.
		/// </summary>
		public const string k_IxneviaLocalMachineRegistrySubKey = @"Software\Ixnevia\";

		public const string k_IxneviaLocalMachineRegistrySubKey64 = @"Software\Wow6432Node\Ixnevia\";
	}
}
