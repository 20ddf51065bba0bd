/*
 * Implements ISecurity with a Verify method that returns true for every file without examining it.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public class UnSecure : ISecurity
    {
        public virtual bool Verify(string strFile)
        {
            return true;
        }
    }
}
