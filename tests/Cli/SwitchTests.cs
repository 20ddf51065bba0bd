using System.Collections.Generic;
using System.Linq;
using Torritix.CommandUpdate.CLI;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Cli
{
    /// <summary>
    /// The command line as the program reads it: help, the switch parser and the table of switches
    /// that may not be combined.
    /// </summary>
    [Collection(CliCollection.Name)]
    public class SwitchTests
    {
        private readonly CliRepository _repository;

        public SwitchTests(CliRepository repository)
        {
            _repository = repository;
        }

        [Theory]
        // help on request
        [InlineData("/?", 0, null)]
        // a switch the program does not know
        [InlineData("/bogus", 3, "/bogus is invalid. Refer to help for more information.")]
        // the same switch twice
        [InlineData("/silent /silent", 3, "Combination of options is invalid. Refer to help for more information.")]
        // switches that may not be combined
        [InlineData("/hidden /silent", 3, "Combination of options is invalid. Refer to help for more information.")]
        // a missing value: an error for /log, only help for /forceUpdate
        [InlineData("/log", 3, "A value is required for this option")]
        [InlineData("/forceUpdate", 0, "A value is required for this option")]
        // a value that looks like a switch
        [InlineData("/log -silent", 3, null)]
        public void HelpIsShownForRequestsAndForCommandLinesThatCannotRun(string commandLine, int exitCode, string message)
        {
            using (var machine = new CliMachine(_repository))
            {
                var run = machine.Run(commandLine.Split(' '));

                Assert.Equal(exitCode, run.ExitCode);
                Assert.Contains("Client Command | Update v", run.Output);
                Assert.Contains("/deleteIgnoreList - Delete the ignore list.", run.Output);
                if (message != null)
                {
                    Assert.Contains(message, run.Output);
                }
            }
        }

        [Fact]
        public void TheSameSwitchInTwoSpellings_IsAFatalError()
        {
            using (var machine = new CliMachine(_repository))
            {
                var run = machine.Run("/log", "a", "-LOG", "b");

                Assert.Equal((int)ReturnCodes.FatalError, run.ExitCode);
                Assert.Contains("An unexpected fatal error occurred.", run.Output);
            }
        }

        [Theory]
        [InlineData(false, Program.OPTION_IMPORT, Program.OPTION_POLICY, Program.OPTION_SILENT)]
        [InlineData(false, Program.OPTION_REPORTALL)]
        [InlineData(true, Program.OPTION_REPORTALL, Program.OPTION_UPDATES_REPORT, Program.OPTION_INVENTORY, Program.OPTION_SILENT)]
        [InlineData(false, Program.OPTION_FORCEUPDATE, Program.OPTION_LOGFILE_PATH)]
        public void CompatibilityTable(bool compatible, params string[] switches)
        {
            var options = switches.ToDictionary(s => s, s => string.Empty);

            Assert.Equal(compatible, Program.CheckSwitchCompatability(options));
        }
    }
}
