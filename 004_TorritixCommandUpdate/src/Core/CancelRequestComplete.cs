/*
 * Parameterless callback signalling that a cancel request has finished.
 */
namespace Torritix.CommandUpdate.Core
{
    public delegate void CancelRequestComplete();
}
