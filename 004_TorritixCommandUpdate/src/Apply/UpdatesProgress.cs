/*
 * Progress stages of update installation, and the callback that reports them.
 */
namespace Torritix.CommandUpdate.Apply
{
    public enum UpdatesProgress
    {
        PreparingUpdates,
        CreatingRestorePoint,
        ApplyingUpdates,
        /// <summary>
        /// These aliases reuse the first three values, so each equals its counterpart; for example,
        /// Install == ApplyingUpdates (2).
        /// </summary>
        AuthenticodeValidate = PreparingUpdates,
        CreateRestorePoint = CreatingRestorePoint,
        Install = ApplyingUpdates
    }

    public delegate void UpdatesProgressChangedCallback(UpdatesProgress state);
}
