using IxneVia.Client.CommonUtils;

namespace AllaRel
{
    /// <summary>
    /// The updater's view of the installation: InstallFolder, CurrentVersion and UpgradeVersion from
    /// the machine key.
    /// </summary>
    public class UpdaterIxneviaInfo : ClientIxneviaInfo
    {
    }
}
