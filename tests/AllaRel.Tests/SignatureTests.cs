/*
 * Checks FileSignedByIxnevia and SignatureVerifier with an unsigned copy of the test assembly, a
 * path that does not exist, and the Newtonsoft.Json assembly, which another publisher signed. A
 * file has to pass whichever of the thumbprint, serial and chain checks are turned on. Verify
 * reports every listed file that is missing or not the product's.
 */
using AllaRel.DllVerification;
using AllaRel.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace AllaRel.Tests
{
    public class SignatureTests : MachineKey
    {
        /// <summary>
        /// Signed by another publisher, so it passes with every check off and fails as soon as the
        /// thumbprint or serial check is on.
        /// </summary>
        private static readonly string s_OtherPublishersFile = typeof(JsonConvert).Assembly.Location;

        [Fact]
        public void OnlyFilesSignedByTheProductPass()
        {
            string unsigned = Path.Combine(TempFolder, "unsigned.dll");
            File.Copy(typeof(SignatureTests).Assembly.Location, unsigned);

            Assert.False(FileUtils.FileSignedByIxnevia(unsigned, false, false, false));
            Assert.False(FileUtils.FileSignedByIxnevia(Path.Combine(TempFolder, "missing.dll"), false, false, false));
            Assert.True(FileUtils.FileSignedByIxnevia(s_OtherPublishersFile, false, false, false));
            Assert.False(FileUtils.FileSignedByIxnevia(s_OtherPublishersFile, true, false, false));
            Assert.False(FileUtils.FileSignedByIxnevia(s_OtherPublishersFile, false, true, false));
            Assert.False(FileUtils.FileSignedByIxnevia(s_OtherPublishersFile, true, true, true));
        }

        [Fact]
        public void VerifyFailsEveryListedFileThatIsMissingOrNotTheProducts()
        {
            Directory.CreateDirectory(Path.Combine(TempFolder, "0.304.0.12"));
            File.WriteAllText(Path.Combine(TempFolder, "Ixnevia.exe"), "not signed");
            File.Copy(s_OtherPublishersFile, Path.Combine(TempFolder, "0.304.0.12", "Newtonsoft.Json.dll"));
            SetMachineValue("InstallFolder", TempFolder);
            SetMachineValue("CurrentVersion", "0.304.0.12");

            using (var info = new UpdaterIxneviaInfo())
            {
                Assert.False(new SignatureVerifier(info).Verify(out List<string> failedFiles));
                // failedFiles must hold every verification file, in SignatureHelper's order.
                Assert.Equal(SignatureHelper.VerificationFiles, failedFiles);
            }
        }
    }
}
