/*
 * Restore event codes 100 to 103: begin and end, either plain or nested.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public enum SystemRestoreEventType
    {
        BeginSystemChange = 100,
        EndSystemChange = 101,
        BeginNestedSystemChange = 102,
        EndNestedSystemChange = 103
    }
}
