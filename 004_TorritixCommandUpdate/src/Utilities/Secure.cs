namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Implements ISecurity by the signature check: the file must be signed with a certificate
    /// whose root is trusted on this machine and, when checkTorritixSign is set, signed by Torritix.
    /// </summary>
    public class Secure : ISecurity
    {
        private readonly bool _checkTorritixSign;

        public Secure(bool checkTorritixSign)
        {
            _checkTorritixSign = checkTorritixSign;
        }

        public virtual bool Verify(string strFile)
        {
            return CheckSecureCertificate.Verify(strFile, _checkTorritixSign);
        }
    }
}
