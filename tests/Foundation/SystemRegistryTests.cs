/*
 * Exercises SystemRegistry on keys under HKEY_CURRENT_USER that carry a GUID in their names, so
 * each run writes to a new key. Every test removes its key in a finally block, even when an assert
 * fails. One test spells the hive out in full and the other as HKCU, so both spellings reach
 * SystemRegistry.
 */
using System;
using Microsoft.Win32;
using Torritix.CommandUpdate.Utilities;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Foundation
{
    public class SystemRegistryTests
    {
        /// <summary>
        /// Removing an ID that is not listed, or from a list that is gone, and deleting a list that
        /// is gone are no errors: the ignore-list jobs report success for them.
        /// </summary>
        [Fact]
        public void IgnoreListValuesAreAddedListedAndDeleted()
        {
            string key = @"HKEY_CURRENT_USER\Software\TorritixCommandUpdateTestsIgnoreList" + Guid.NewGuid().ToString("N");
            SystemRegistry reg = new SystemRegistry();
            try
            {
                // Runs before the key exists, so this removes an ID from a list that is not there.
                reg.DeleteRegValue(key + @"\12345");
                reg.AddValueNames_ValueData(key, "12345", "Audio device");
                reg.DeleteRegValue(key + @"\absent");
                // Removing the absent ID left the one added value untouched.
                Assert.Equal(new[] { "12345" }, reg.GetAllValueNamesAndAllValueDataFromAKey(key).Keys);

                reg.DeleteRegKey(key);
                Assert.False(reg.RegKeyExists(key));
                // The key was deleted just above, so this is the delete of a list that is gone.
                reg.DeleteRegKey(key);
            }
            finally
            {
                // Passing false means the cleanup does not throw when the test has already removed
                // the key.
                Registry.CurrentUser.DeleteSubKeyTree(key.Substring(@"HKEY_CURRENT_USER\".Length), false);
            }
        }

        [Fact]
        public void ValuesWithAndWithoutKindAreWritten()
        {
            // Uses the HKCU abbreviation instead of the full hive name.
            string key = @"HKCU\Software\TorritixCommandUpdateTestsService" + Guid.NewGuid().ToString("N");
            SystemRegistry reg = new SystemRegistry();
            try
            {
                // The value name is the last part of the path; 4 is written as a DWord.
                reg.SetRegValue(key + @"\Start", 4, RegistryValueKind.DWord);
                // With the Unknown kind, the boolean is read back below as text, "False".
                reg.SetRegValue(key, "IsSetupAutoLaunchPending", false, RegistryValueKind.Unknown);

                Assert.Equal(4, reg.GetRegValue(key, "Start", null));
                Assert.Equal("False", reg.GetRegValue(key, "IsSetupAutoLaunchPending", null).ToString());
            }
            finally
            {
                // Cleanup goes through the class under test.
                reg.DeleteRegKey(key);
            }
        }
    }
}
