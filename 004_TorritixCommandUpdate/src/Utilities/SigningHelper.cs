namespace Torritix.CommandUpdate.Utilities
{
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Reads the signer certificate of a signed file (Authenticode) through the framework.
    /// </summary>
    internal sealed class SigningHelper
    {
        internal sealed class SigningInfo
        {
            public X509Certificate2 Certificate { get; set; }
        }

        /// <summary>
        /// Returns the signatures of the file; the list is empty when the file is not signed.
        /// </summary>
        public List<SigningInfo> GetSigningInfo(string filePath)
        {
            List<SigningInfo> signatures = new List<SigningInfo>();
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
