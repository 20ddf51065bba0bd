/*
 * Wraps a WMI restore-point ManagementObject. Each property reads its value from the object on
 * every access, and nothing is cached. Integer fields go through Convert.ToInt32, so a null value
 * reads as 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Management;

namespace Torritix.CommandUpdate.Utilities
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class SystemRestorePointInfo
    {
        private ManagementObject _wmiObject;

        internal SystemRestorePointInfo(ManagementObject wmiObject)
        {
            this._wmiObject = wmiObject;
        }

        public string Name
        {
            get
            {
                return this._wmiObject["Description"].ToString();
            }
        }
        public int EventType
        {
            get
            {
                return Convert.ToInt32(this._wmiObject["EventType"]);
            }
        }
        public int RestorePointType
        {
            get
            {
                return Convert.ToInt32(this._wmiObject["RestorePointType"]);
            }
        }
        public int SequenceNumber
        {
            get
            {
                return Convert.ToInt32(this._wmiObject["SequenceNumber"]);
            }
        }
        public DateTime CreationTime
        {
            get
            {
                // CreationTime is stored as a CIM datetime string. It is converted to a local
                // DateTime and then to UTC.
                return ManagementDateTimeConverter.ToDateTime(this._wmiObject["CreationTime"].ToString()).ToUniversalTime();
            }
        }
    }
}
