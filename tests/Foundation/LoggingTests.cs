/*
 * Writes entries through Logger and reads them back through LogManager.ReadLog as an XML document
 * whose root is LogEntries. Other code may log into the same file during a test, so ReadEntries
 * keeps only entries whose message holds this run's Marker. Each test runs inside a SettingsScope
 * with file storage, and LogFile is built from the settings current in that scope. The tests cover
 * level mapping, recovery from a truncated file, the version header rewrite, and the error for a
 * missing log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;
using Torritix.CommandUpdate.Preferences;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Foundation
{
    [Collection(GlobalSettingsCollection.Name)]
    public class LoggingTests
    {
        /// <summary>
        /// This is computed on each read, so it follows whichever settings the current scope has
        /// set.
        /// </summary>
        private static string LogFile
        {
            get { return Path.Combine(UserSettings.Default.LoggingPath, InternalSettings.Default.LogFileName); }
        }

        // Marks the entries of this run, as code running beside the tests may log too.
        private static readonly string Marker = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Reads this run's entries the way the history and hidden-update readers do.
        /// </summary>
        private static List<XElement> ReadEntries()
        {
            // The whole log is parsed, so any damage in the file makes this throw.
            return XDocument.Parse(new LogManager().ReadLog()).Element("LogEntries").Elements("LogEntry")
                .Where(e => ((string)e.Element("message")).Contains(Marker)).ToList();
        }

        /// <summary>
        /// The entry has a multi-line message, markup characters in Name and a null Date value, so
        /// that escaping and empty data are exercised on write and read.
        /// </summary>
        private static LogEntry HiddenEntry(string releaseId)
        {
            LogEntry entry = new LogEntry { Level = LogLevel.Normal, Message = "Hidden update\r\nsecond line " + Marker };
            entry.Data.Add("Type", "Hidden");
            entry.Data.Add("ReleaseID", releaseId);
            entry.Data.Add("Name", "BIOS <A07> & more");
            entry.Data.Add("Date", null);
            entry.Data.Add("Download Item 1", "x");
            return entry;
        }

        [Theory]
        [InlineData(LogLevel.Information, "Normal")] // the driver restore's history entries
        [InlineData(LogLevel.Debug, null)]
        public void LevelsAreWrittenAsReaderLevelsAndDebugIsDroppedOutsideDebugMode(LogLevel level, string written)
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            {
                Logger logger = new Logger();
                logger.WriteToLog("marker " + Marker, LogLevel.Normal);
                logger.WriteToLog("probe " + Marker, level);

                List<XElement> entries = ReadEntries();

                // The first marked entry is the Normal marker line.
                Assert.Equal(LogLevel.Normal.ToString(), (string)entries[0].Element("level"));
                // SingleOrDefault fails if the probe was written more than once, and null means it
                // was not written at all.
                XElement probe = entries.SingleOrDefault(x => ((string)x.Element("message")).StartsWith("probe"));
                Assert.Equal(written, probe == null ? null : (string)probe.Element("level"));
            }
        }

        [Fact]
        public void DamagedLogIsRecoveredAndTheNextWriteKeepsTheWholeEntries()
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            {
                Logger logger = new Logger();
                logger.WriteToLog(HiddenEntry("R1"));
                logger.WriteToLog(HiddenEntry("R2"));
                logger.WriteToLog(HiddenEntry("R3"));

                // Cut the file inside the last entry, as a crash during a write would.
                string text = File.ReadAllText(LogFile, Encoding.Unicode);
                // Cutting at the last "R3" (the third entry's ReleaseID value) leaves that entry
                // open, with no closing root element.
                File.WriteAllText(LogFile, text.Substring(0, text.LastIndexOf("R3", StringComparison.Ordinal)), Encoding.Unicode);
                LogManager manager = new LogManager();
                // ReadLog still returns the damaged text, and parsing it fails.
                Assert.ThrowsAny<System.Xml.XmlException>(() => XDocument.Parse(manager.ReadLog()));

                // Recovery drops the partial entry and keeps the two complete ones.
                manager.RecoverLog();

                Assert.Equal(new[] { "R1", "R2" }, ReadEntries().Select(x => (string)x.Element("data").Element("ReleaseID")));

                // A damaged log is rewritten by the writer with its whole entries and the new one.
                File.WriteAllText(LogFile, File.ReadAllText(LogFile, Encoding.Unicode) + "<LogEntry><lev", Encoding.Unicode);
                // This write follows a trailing fragment, and the check expects R4 after R1 and R2
                // with the fragment gone.
                logger.WriteToLog(HiddenEntry("R4"));

                Assert.Equal(new[] { "R1", "R2", "R4" }, ReadEntries().Select(x => (string)x.Element("data").Element("ReleaseID")));
            }
        }

        [Fact]
        public void HeaderTakesTheRunningVersionAndEntriesStay()
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            {
                new Logger().WriteToLog(HiddenEntry("R1"));
                // The version changes after an entry is written, so the header update must rewrite
                // an existing file.
                InternalSettings.Default.AppDisplayProductVersion = "9.8.7";

                LogManager.UpdateIfExistsCurrentLogWithAppVersion();

                XDocument doc = XDocument.Parse(new LogManager().ReadLog());
                Assert.Equal("9.8.7", (string)doc.Root.Attribute("appversion"));
                Assert.Single(ReadEntries());
                // The file must still end with the closing root element after the header rewrite.
                Assert.EndsWith("</LogEntries>", File.ReadAllText(LogFile, Encoding.Unicode));
            }
        }

        [Fact]
        public void MissingLogIsReportedAsFileNotFound()
        {
            using (new SettingsScope(PreferencesSettingsProviderModes.SettingFileStorage))
            {
                // In a fresh scope no log file exists yet, and the exception names the expected
                // log path.
                FileNotFoundException ex = Assert.Throws<FileNotFoundException>(() => new LogManager().ReadLog());
                Assert.Equal(LogFile, ex.FileName);
            }
        }
    }
}
