// Stand-in for System.Management.ManagementPath: a WMI object path
// "[\\server\]namespace:Class[.Key='value',...]", or a namespace path alone ("root\DEFAULT").
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementPath
    {
        private string _namespacePath = string.Empty;
        private string _relativePath = string.Empty;

        public ManagementPath()
        {
        }

        public ManagementPath(string path)
        {
            string p = (path ?? string.Empty).Trim();
            // In this stub a leading server part is dropped and its name is lost, while the
            // framework's ManagementPath keeps it in its Server property.
            if (p.StartsWith(@"\\"))
            {
                int next = p.IndexOf('\\', 2);
                p = next < 0 ? string.Empty : p.Substring(next + 1);
            }

            int colon = p.IndexOf(':');
            if (colon >= 0)
            {
                _namespacePath = p.Substring(0, colon);
                _relativePath = p.Substring(colon + 1);
            }
            else if (p.IndexOf('\\') >= 0 && p.IndexOf('.') < 0 && p.IndexOf('=') < 0)
            {
                _namespacePath = p;
            }
            else
            {
                _relativePath = p;
            }
        }

        /// <summary>The namespace part, e.g. "root\CIMV2"; empty when the path has none.</summary>
        public string NamespacePath
        {
            get { return _namespacePath; }
            set { _namespacePath = value ?? string.Empty; }
        }

        /// <summary>The part after the namespace, e.g. "Win32_Service.Name='x'".</summary>
        public string RelativePath
        {
            get { return _relativePath; }
            set { _relativePath = value ?? string.Empty; }
        }

        /// <summary>The class named by the relative path.</summary>
        public string ClassName
        {
            get
            {
                Match m = Regex.Match(_relativePath, @"^\s*(\w+)");
                return m.Success ? m.Groups[1].Value : string.Empty;
            }
        }

        /// <summary>The key values of an instance path ("Class.Key='v'"); empty for a class path.</summary>
        internal Dictionary<string, string> Keys
        {
            get
            {
                var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                int dot = _relativePath.IndexOf('.');
                if (dot >= 0)
                {
                    foreach (Match m in Regex.Matches(_relativePath.Substring(dot + 1), @"(\w+)\s*=\s*(?:'((?:[^'\\]|\\.)*)'|""((?:[^""\\]|\\.)*)""|([^,]+))"))
                    {
                        string value = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value.Trim();
                        keys[m.Groups[1].Value] = Regex.Replace(value, @"\\(.)", "$1");
                    }
                }
                return keys;
            }
        }

        public string Path
        {
            get
            {
                if (_namespacePath.Length == 0)
                {
                    return _relativePath;
                }
                return @"\\.\" + _namespacePath + (_relativePath.Length > 0 ? ":" + _relativePath : string.Empty);
            }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
