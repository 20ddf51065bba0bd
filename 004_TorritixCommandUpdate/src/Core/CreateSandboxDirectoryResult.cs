/*
 * Three outcomes of creating a sandbox directory; Success is 0 and so the default.
 */
namespace Torritix.CommandUpdate.Core
{
    public enum CreateSandboxDirectoryResult
    {
        Success,
        ValueReverted,
        UnrecoverableError,
    }
}
