/*
 * Maps page keys to help topic identifiers. Each page has a constant, and its help ID sits in a
 * field named after the page plus "_Help". GetHelp finds that field by reflection at run time.
 * Renaming a page key or its help field without the other breaks the lookup, and GetHelp then
 * silently returns "index".
 */
using System;

namespace Torritix.CommandUpdate.GUI
{
    public static class PageKeys
    {
        public const string Update = "Update";
        public const string Update_Help = "GUID-3C3E5007-CCCC-43B3-BDA2-1DC2BD1308C9";
        public const string Customize = "Customize";
        public const string Customize_Help = "GUID-23E886B7-7C40-42E3-95FE-16DF5361F73F";
        public const string ReadyForInstall = "ReadyForInstall";
        public const string ReadyForInstall_Help = "GUID-76125AF3-FCF2-4256-AFB8-E80838259D40";
        public const string UpdateHistory = "UpdateHistory";
        public const string UpdateHistory_Help = "GUID-EDBE1D55-BB0B-4A60-B572-0AD8D5884E57";
        public const string Settings = "Settings";
        public const string Settings_Help = "GUID-5BE11E09-F784-4501-9AB2-41823FF6F93D";
        public const string ActivityLog = "ActivityLog";
        public const string ActivityLog_Help = "GUID-6BA6E47F-B5D9-4F77-89B8-D2093B51905B";
        public const string ActivityLogInfo = "LogDetailedInfo";
        public const string ActivityLogInfo_Help = "";
        public const string SystemDetails = "SystemDetails";
        public const string SystemDetails_Help = "GUID-18D17015-F58B-4505-A112-B04769096455";
        public const string SetupPopup = "SetupPopup";
        public const string SetupPopup_Help = "GUID-22099047-7F59-4443-9DD6-36BE12B90611";

        /// <summary>
        /// Builds a field name from the key's value, not from the constant's name. For example,
        /// GetHelp("Update") looks up Update_Help and returns its string. The constants are public
        /// static fields, so GetValue is called with a null instance.
        /// </summary>
        public static string GetHelp(string pagekey)
        {
            Type type = typeof(PageKeys);
            var helpKey = type.GetField(string.Format("{0}_Help", pagekey));
            if (helpKey != null)
            {
                return helpKey.GetValue(null) as string;
            }

            // Used when no field matches the built name.
            return "index";   
        }
    }
}
