/*
 * Drives the built program end to end under mono. Run writes baseUrl and NamedPipeURL for the demo
 * key into a temporary registry folder, points MONO_REGISTRY_PATH at it, runs the program with the
 * given arguments and returns its standard output and exit code. The tests check whether a
 * "handler url::" line was printed and which message explains a refusal.
 */
using System.Diagnostics;
using System.IO;
using Daltetec.LaunchEpc;
using Xunit;

namespace DaltetecOpen.Tests
{
    /// <summary>
    /// Runs daltetec-open.exe under mono as Windows would start it, with its settings in a registry folder of the test's own
    /// </summary>
    public class LaunchTests
    {
        private static string Run(string baseUrl, string namedPipeURL, out int exitCode, params string[] args)
        {
            string registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Mono's file-backed layout for HKEY_LOCAL_MACHINE\SOFTWARE\Daltetec\demo.
            string demo = Path.Combine(registry, "LocalMachine", "software", "daltetec", "demo");
            Directory.CreateDirectory(demo);
            // Values are inserted unescaped, so Run's arguments must hold no XML markup
            // characters.
            File.WriteAllText(Path.Combine(demo, "values.xml"),
                "<values><value name=\"baseUrl\" type=\"string\">" + baseUrl + "</value>"
                + "<value name=\"NamedPipeURL\" type=\"string\">" + namedPipeURL + "</value></values>");

            ProcessStartInfo startInfo = new ProcessStartInfo("mono",
                "\"" + typeof(DaltetecOpenMain).Assembly.Location + "\" " + string.Join(" ", args));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before WaitForExit, so a full stdout pipe can't stall
                // the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                // The folder is removed only after exit, because the child reads it while running.
                Directory.Delete(registry, true);
                return output;
            }
        }

        [Fact]
        public void ConfiguredOemLaunchesBaseUrlWithTheLinkInItsOriginalCase()
        {
            int exitCode;
            // Expected URL is baseUrl plus everything after "epc:", with the link's mixed case
            // kept.
            string output = Run("https://epc.example.com/launch?", "", out exitCode, "\"epc:OEM=Demo&vin=WDB1234\"");
            Assert.Contains("handler url::https://epc.example.com/launch?OEM=Demo&vin=WDB1234", output);
        }

        [Fact]
        public void ConfiguredNamedPipeTakesThePipeBranch()
        {
            int exitCode;
            string output = Run("https://epc.example.com/launch?", "net.pipe://localhost/epc", out exitCode, "\"epc:oem=demo\"");
            // Mono has no named-pipe session channel, so IsAppRunning fails where a real EPC would be asked.
            Assert.Contains("Channel type IDuplexSessionChannel is not supported", output);
            Assert.DoesNotContain("handler url::", output);
        }

        [Fact]
        public void RefusedLinksLaunchNothing()
        {
            int exitCode;
            // Starting with no link at all ends with exit code 1.
            string output = Run("https://epc.example.com/launch?", "", out exitCode);
            Assert.Equal(1, exitCode);
            Assert.DoesNotContain("handler url::", output);

            output = Run("https://epc.example.com/launch?", "", out exitCode, "\"epc:vin=WDB1234\"");
            Assert.Equal(1, exitCode);
            Assert.DoesNotContain("handler url::", output);

            // "other" has no registry key, so no base URL can be found for it.
            output = Run("https://epc.example.com/launch?", "", out exitCode, "\"epc:oem=other\"");
            Assert.Contains("failed to retrieve base url for oem", output);

            output = Run("https://epc.example.com", "", out exitCode, "\"epc:.evil.example/?x=1&oem=demo\"");
            Assert.Contains("launch url does not match the configured base url", output);
            Assert.DoesNotContain("handler url::", output);
        }
    }
}
