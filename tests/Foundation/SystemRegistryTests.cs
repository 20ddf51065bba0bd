using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Utilities;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Foundation
{
    public class SystemRegistryTests
    {
        [Fact]
        public void IgnoreListValuesAreAddedListedAndDeleted()
        {
            string key = @"HKEY_CURRENT_USER\Software\TorritixCommandUpdateTestsIgnoreList" + Guid.NewGuid().ToString("N");
            SystemRegistry reg = new SystemRegistry();
            try
            {
                Assert.Empty(reg.GetAllValueNamesAndAllValueDataFromAKey(key));
                Assert.Null(reg.GetRegValue(key, "12345", null));

                reg.AddValueNames_ValueData(key, "12345", "Audio device");
                reg.AddValueNames_ValueData(key, "67890", "Network device");

                Assert.True(reg.RegKeyExists(key));
                Assert.Equal("Audio device", reg.GetRegValue(key, "12345", null));
                Assert.Equal(new Dictionary<string, string> { { "12345", "Audio device" }, { "67890", "Network device" } },
                    reg.GetAllValueNamesAndAllValueDataFromAKey(key));

                // The CLI joins key and value name with Path.Combine.
                reg.DeleteRegValue(System.IO.Path.Combine(key, "12345"));
                reg.DeleteRegValue(key + @"\absent");
                Assert.Equal(new[] { "67890" }, reg.GetAllValueNamesAndAllValueDataFromAKey(key).Keys);

                reg.DeleteRegKey(key);
                Assert.False(reg.RegKeyExists(key));
                reg.DeleteRegKey(key);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key.Substring(@"HKEY_CURRENT_USER\".Length), false);
            }
        }

        [Fact]
        public void ValuesWithAndWithoutKindAreWritten()
        {
            string key = @"HKCU\Software\TorritixCommandUpdateTestsService" + Guid.NewGuid().ToString("N");
            SystemRegistry reg = new SystemRegistry();
            try
            {
                reg.SetRegValue(key + @"\Start", 4, RegistryValueKind.DWord);
                reg.SetRegValue(key, "IsSetupAutoLaunchPending", false, RegistryValueKind.Unknown);

                Assert.Equal(4, reg.GetRegValue(key, "Start", null));
                Assert.Equal("False", reg.GetRegValue(key, "IsSetupAutoLaunchPending", null).ToString());
            }
            finally
            {
                reg.DeleteRegKey(key);
            }
        }
    
        [Fact]
        public void IgnoreListReportIsSavedAndLoadedAsXml()
        {
            string file = Path.Combine(Path.GetTempPath(), "IgnoreList" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                IgnoreList list = new IgnoreList { IgnoreItemList = new List<IgnoredComponent> { new IgnoredComponent("12345", "Audio & <Video>") } };
                list.SaveToFile(file);

                XElement root = XDocument.Load(file).Root;
                Assert.Equal("IgnoreList", root.Name.LocalName);
                Assert.Equal("1.0", (string)root.Attribute("Version"));
                Assert.Equal("12345", (string)root.Element("Component").Element("ComponentID"));
                IgnoreList loaded = XmlSerialized.LoadFromFile<IgnoreList>(file);
                Assert.Equal("Audio & <Video>", loaded.IgnoreItemList.Single().Description);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
