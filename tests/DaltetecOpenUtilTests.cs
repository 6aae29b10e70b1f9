/*
 * Exercises DaltetecOpenUtil's helpers and pipe calls inside the test process: link value lookup,
 * resource strings, event log writes and launches with no EPC listening. xUnit builds a new
 * instance for each test, so the constructor's setup runs before every one.
 */
using System;
using System.IO;
using System.Linq;
using Daltetec.LaunchEpc;
using Xunit;

namespace DaltetecOpen.Tests
{
    /// <summary>
    /// DaltetecOpenUtil's public calls, in process, after DaltetecOpenMain has set it up as Main does
    /// </summary>
    public class DaltetecOpenUtilTests
    {
        public DaltetecOpenUtilTests()
        {
            // Built only for its setup effect on DaltetecOpenUtil; the object itself is dropped.
            new DaltetecOpenMain("demo");
        }

        [Fact]
        public void GetValueReadsAKeyAfterTheScheme()
        {
            Assert.Equal("demo", DaltetecOpenUtil.GetValue("epc:vin=WDB1234&oem=demo", "oem"));
            Assert.Equal("", DaltetecOpenUtil.GetValue("epc:vin=WDB1234", "oem"));
            // A key written without "=" gives "", not the rest of its segment.
            Assert.Equal("", DaltetecOpenUtil.GetValue("epc:oem&vin=WDB1234", "oem"));
        }

        [Fact]
        public void LaunchProblemComesFromTheResourcesInAnyCulture()
        {
            string sentence = "The launch link could not be handed to the running EPC.";
            Assert.Equal(sentence, DaltetecOpenUtil.GetResourceString("launchProblem"));
            // A de-DE request is expected to give the same English sentence as the default lookup.
            Assert.Equal(sentence, DaltetecOpenUtil.GetResourceString("launchProblem", "de-DE"));
        }

        [Fact]
        public void HandleErrorAndInformationWriteEventLogEntries()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Under Mono this sends EventLog writes to files below folder, which the test reads
            // back from the Application subfolder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            DaltetecOpenUtil.HandleError("LaunchTests", "pipe refused");
            DaltetecOpenUtil.HandleInformation("LaunchTests", "epc started");

            string[] entries = Directory.GetFiles(Path.Combine(folder, "Application")).Select(File.ReadAllText).ToArray();
            // Deleted before the asserts, so a failing assert leaves no folder behind.
            Directory.Delete(folder, true);
            // In EventLogEntryType, 1 is Error and 4 is Information.
            Assert.Contains(entries, e => e.Contains("EntryType: 1") && e.Contains("Source: daltetec-tslaunch Delegate") && e.Contains("LaunchTests: pipe refused"));
            Assert.Contains(entries, e => e.Contains("EntryType: 4") && e.Contains("Source: daltetec-tslaunch Delegate") && e.Contains("LaunchTests: epc started"));
        }

        [Fact]
        public void PipeCallsFailWithoutARunningEpc()
        {
            DaltetecOpenUtil daltetecOpenUtil = new DaltetecOpenUtil();
            // With nothing listening on the pipe, the launch returns false for both empty and
            // non-empty parameters.
            Assert.False(daltetecOpenUtil.LaunchTerminal("net.pipe://localhost/epc", ""));
            Assert.False(daltetecOpenUtil.LaunchTerminal("net.pipe://localhost/epc", "oem=demo"));
            Assert.Throws<UriFormatException>(() => daltetecOpenUtil.IsAppRunning("not a uri"));
        }
    }
}
