using System;
using System.IO;

namespace AllaRel
{
    /// <summary>
    /// Folders shared by the updater and the client.
    /// </summary>
    public static class IxneviaInfo
    {
        /// <summary>
        /// C:\Program Files (x86)\Common Files\Ixnevia. Mono has no such special folder and gives an
        /// empty path, so there it is the relative folder "Ixnevia".
        /// </summary>
        public static string IxneviaCommonProgramFilesX86 => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Ixnevia");

        /// <summary>
        /// The updater lives in the common files folder.
        /// </summary>
        public static string IxneviaCommonUpdaterFolder => IxneviaCommonProgramFilesX86;
    }
}
