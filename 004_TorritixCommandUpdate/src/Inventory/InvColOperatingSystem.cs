/*
 * Holds the operating system found during inventory: a code, vendor, architecture, major and minor
 * version, service pack major and minor version, and a list of display strings. The fields start
 * empty and the setters store values as given, null included. Version is not stored but is built
 * on each read from the major and minor parts.
 */
using System;
using System.Collections.Generic;

namespace Torritix.CommandUpdate.Inventory
{
    public class InvColOperatingSystem
    {
        /// <summary>
        /// Starts as an empty list; the getter returns the list itself, so added displays belong to
        /// this object.
        /// </summary>
        private List<InvColDisplay> _dmDisplays = new List<InvColDisplay>();
        private string _code = string.Empty;
        private string _vendor = string.Empty;
        private string _arch = string.Empty;
        private string _majorVersion = string.Empty;
        private string _minorVersion = string.Empty;

        private string _spMajorVersion = string.Empty;
        private string _spMinorVersion = string.Empty;

        public List<InvColDisplay> DMDisplays
        {
            get
            {
                return _dmDisplays;
            }
            set
            {
                _dmDisplays = value;
            }
        }

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        public string Vendor
        {
            get
            {
                return _vendor;
            }
            set
            {
                _vendor = value;
            }
        }

        public string Arch
        {
            get
            {
                return _arch;
            }
            set
            {
                _arch = value;
            }
        }

        public string MajorVersion
        {
            get
            {
                return _majorVersion;
            }
            set
            {
                _majorVersion = value;
            }
        }

        public string MinorVersion
        {
            get
            {
                return _minorVersion;
            }
            set
            {
                _minorVersion = value;
            }
        }

        public string Version
        {
            // Joins major and minor with a dot: "6" and "1" give "6.1"; string.Format writes null
            // as empty, so unset parts give ".". Service pack values are not included.
            get
            {
                return string.Format("{0}.{1}", MajorVersion, MinorVersion);
            }
        }

        public string SPMajorVersion
        {
            get
            {
                return _spMajorVersion;
            }
            set
            {
                _spMajorVersion = value;
            }
        }

        public string SPMinorVersion
        {
            get
            {
                return _spMinorVersion;
            }
            set
            {
                _spMinorVersion = value;
            }
        }
    }
}
