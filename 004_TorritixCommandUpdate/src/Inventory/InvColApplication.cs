/*
 * Holds one application entry of an inventoried device: its component type, version, package
 * version, subcomponent ID and display strings. InvColDevice keeps these in its DeviceApplications
 * list. The strings start empty, but unlike InvColDisplay.Text these setters keep null as given,
 * so readers can still get null.
 */
using System;

namespace Torritix.CommandUpdate.Inventory
{
    public class InvColApplication
    {
        /// <summary>
        /// Starts as its own empty display object; the setter can replace it with another instance
        /// or with null.
        /// </summary>
        private InvColDisplay _dmDisplay = new InvColDisplay();
        private string _componentType = string.Empty;
        private string _version = string.Empty;
        private string _packageVersion = string.Empty;
        private string _subComponentID = string.Empty;
        private string _display = string.Empty;

        public InvColDisplay DMDisplay
        {
            get
            {
                return _dmDisplay;
            }
            set
            {
                _dmDisplay = value;
            }
        }

        public string ComponentType
        {
            get
            {
                return _componentType;
            }
            set
            {
                _componentType = value;
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        public string PackageVersion
        {
            get
            {
                return _packageVersion;
            }
            set
            {
                _packageVersion = value;
            }
        }

        public string Display
        {
            get
            {
                return _display;
            }
            set
            {
                _display = value;
            }
        }

        public string SubComponentID
        {
            get { return _subComponentID; }
            set { _subComponentID = value; }
        }
    }
}
