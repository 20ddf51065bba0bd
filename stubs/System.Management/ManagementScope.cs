// Stand-in for System.Management.ManagementScope, ConnectionOptions and ImpersonationLevel:
// a WMI namespace of the stand-in machine file; Connect fails for a namespace the machine lacks.
namespace System.Management
{
    public enum ImpersonationLevel
    {
        Default = 0,
        Anonymous = 1,
        Identify = 2,
        Impersonate = 3,
        Delegate = 4,
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }

        public ImpersonationLevel Impersonation { get; set; } = ImpersonationLevel.Impersonate;
    }

    public class ManagementScope
    {
        private ManagementPath _path;
        private ConnectionOptions _options = new ConnectionOptions();

        public ManagementScope()
        {
            _path = new ManagementPath();
        }

        public ManagementScope(string path)
        {
            _path = new ManagementPath(path);
            if (_path.NamespacePath.Length == 0)
            {
                _path.NamespacePath = path;
                _path.RelativePath = string.Empty;
            }
        }

        public ManagementPath Path
        {
            get { return _path; }
            set { _path = value ?? new ManagementPath(); }
        }

        public ConnectionOptions Options
        {
            get { return _options; }
            set { _options = value ?? new ConnectionOptions(); }
        }

        /// <summary>The namespace this scope names; root\cimv2 when it names none.</summary>
        internal string Namespace
        {
            get { return _path.NamespacePath.Length > 0 ? _path.NamespacePath : MachineFile.DefaultNamespace; }
        }

        /// <summary>
        /// Options are never read here: Connect only looks the namespace up in the machine file,
        /// whereas System.Management opens a WMI connection using the impersonation and privilege
        /// settings.
        /// </summary>
        public void Connect()
        {
            MachineFile.FindNamespace(MachineFile.Load(), Namespace);
        }
    }
}
