/*
 * Callback reporting whether a driver library cab matches this system, with the cab's path, plus
 * the possible verification outcomes.
 */
namespace Torritix.CommandUpdate.Core
{
    public delegate void ValidateDriverLibraryComplete(VerifyDriverLibraryResult result, string cabPath);

    public enum VerifyDriverLibraryResult
    {
        ValidForSystem,
        ModelMismatch,
        OsMismatch,
        NoDriverDataFound
    }
}
