/*
 * Implementers verify a file given by its path and return true or false.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public interface ISecurity
    {
        bool Verify(string strFile);
    }
}
