namespace Torritix.CommandUpdate.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using Torritix.CommandUpdate.Logging;

    /// <summary>
    /// Verifies the Authenticode signature of a file (WinVerifyTrust) and reads its signer
    /// certificate through the framework.
    /// </summary>
    internal sealed class SigningHelper
    {
        internal sealed class SigningInfo
        {
            public X509Certificate2 Certificate { get; set; }
        }

        /// <summary>
        /// Returns the signatures of the file; the list is empty when the file is not signed, its
        /// signature is not valid for its content, or the signature can't be verified here.
        /// </summary>
        public List<SigningInfo> GetSigningInfo(string filePath)
        {
            List<SigningInfo> signatures = new List<SigningInfo>();
            Logger logger = new Logger();
            try
            {
                WinVerifyTrustResult trust = WinTrust.VerifyEmbeddedSignature(filePath);
                if (trust != WinVerifyTrustResult.Success)
                {
                    logger.WriteToLog(string.Format("WinVerifyTrust did not accept the signature of {0}: {1} (0x{2:X8})", filePath, trust, (uint)trust), LogLevel.Diagnostic);
                    return signatures;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                logger.WriteToLog(string.Format("Unable to verify the signature of {0}: Windows' trust API (wintrust.dll) can't be called here ({1})", filePath, ex.GetType().Name), LogLevel.Diagnostic);
                return signatures;
            }

            X509Certificate signer;
            try
            {
                signer = X509Certificate.CreateFromSignedFile(filePath);
            }
            catch (CryptographicException)
            {
                return signatures;
            }
            signatures.Add(new SigningInfo() { Certificate = new X509Certificate2(signer) });
            return signatures;
        }
    }
}
