namespace Torritix.CommandUpdate.Apply
{
    /// <summary>
    /// Kinds of executable an update can be; compared with <see cref="DriverUpdate.Type"/>.
    /// </summary>
    public static class ExecutableType
    {
        public const DriverUpdateType Application = DriverUpdateType.Dup;
    }
}
