using AllaRel.DllVerification;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace AllaRel.Utils
{
    public static class FileUtils
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// True only when the file carries an Authenticode signature whose signer certificate passes
        /// each check that a flag turns on. Unsigned or unreadable files give false.
        /// </summary>
        public static bool FileSignedByIxnevia(string path, bool checkThumbprint, bool checkSerial, bool checkChain)
        {
            try
            {
                X509Certificate2 signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                if (checkThumbprint && !SignatureHelper.CertThumbprints.Contains(signer.Thumbprint, StringComparer.OrdinalIgnoreCase))
                    return false;
                if (checkSerial && !SignatureHelper.CertSerials.Contains(signer.SerialNumber, StringComparer.OrdinalIgnoreCase))
                    return false;
                return !checkChain || signer.Verify();
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx($"can't read the signature of '{path}'", ex);
                return false;
            }
        }
    }
}
