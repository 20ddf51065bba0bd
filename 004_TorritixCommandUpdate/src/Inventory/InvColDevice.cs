/*
 * Holds one inventoried device: its bus, device and function location, its PCI vendor, device,
 * subvendor and subdevice IDs, a component ID and instance, display strings and the applications
 * found on it. Every string starts empty and every setter stores its value as given, null
 * included, so only a freshly built object is certain to hold no null.
 */
using System.Collections.Generic;

namespace Torritix.CommandUpdate.Inventory
{
    public class InvColDevice
    {
        /// <summary>
        /// Each device gets its own empty display object; the getter returns that same object, so
        /// changing its Text changes this device's display.
        /// </summary>
        private InvColDisplay _dmDisplay = new InvColDisplay();
        /// <summary>
        /// The getter hands out this list itself, so entries a caller adds become part of the
        /// device; the setter swaps in a new list reference, which may be null.
        /// </summary>
        private List<InvColApplication> _deviceApplications = new List<InvColApplication>();
        private string _bus = string.Empty;
        private string _device = string.Empty;
        private string _function = string.Empty;
        private string _componentID = string.Empty;
        private string _display = string.Empty;

        // PCI IDs
        private string _vendorId = string.Empty;
        /// <summary>
        /// The DeviceID, SubVendorID and SubDeviceID properties read these fields; each ID is kept
        /// as text.
        /// </summary>
        private string _deviceId = string.Empty;
        private string _subVendorId = string.Empty;
        private string _subDeviceId = string.Empty;

        /// <summary>
        /// Exposed through ComponentInstance; like the other strings it starts empty and takes null
        /// if null is assigned.
        /// </summary>
        private string _componentInstance = string.Empty;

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

        public List<InvColApplication> DeviceApplications
        {
            get
            {
                return _deviceApplications;
            }
            set
            {
                _deviceApplications = value;
            }
        }

        public string Bus
        {
            get
            {
                return _bus;
            }
            set
            {
                _bus = value;
            }
        }

        public string Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
            }
        }

        public string Function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
            }
        }

        public string ComponentID
        {
            get
            {
                return _componentID;
            }
            set
            {
                _componentID = value;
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

        public string VendorID
        {
            get
            {
                return _vendorId;
            }
            set
            {
                _vendorId = value;
            }
        }

        public string DeviceID
        {
            get
            {
                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }

        public string SubDeviceID
        {
            get
            {
                return _subDeviceId;
            }
            set
            {
                _subDeviceId = value;
            }
        }

        public string SubVendorID
        {
            get
            {
                return _subVendorId;
            }
            set
            {
                _subVendorId = value;
            }
        }

        public string ComponentInstance
        {
            get
            {
                return _componentInstance;
            }
            set
            {
                _componentInstance = value;
            }
        }
    }
}
