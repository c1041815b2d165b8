/*
 * Runs the example host as a child dotnet process in a fresh temporary folder, writes commands to
 * its standard input and returns all it printed. The test reads the config file the first run left
 * in that folder, edits it and runs the host again, so each edit is seen either taking effect or
 * being capped.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace RockLeeMod.Tests
{
    // The config file as a user meets it: the first run of the example host writes it with defaults, and
    // a value edited there holds on the next run, within its range.
    public class ConfigTests
    {
        private static string Run(string folder, params string[] commands)
        {
            // Example.dll comes from the test's output folder, while WorkingDirectory makes the
            // host create BepInEx/config inside the temp folder, so the first run always starts
            // without a config.
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(System.AppContext.BaseDirectory, "Example.dll") + "\"")
            {
                WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using var process = Process.Start(start);
            // "wait 1" comes first and "status" last, so every run prints a status line with the
            // move value after at least a second of play.
            foreach (var command in new[] { "wait 1" }.Concat(commands).Append("status"))
                process.StandardInput.WriteLine(command);
            // Closing standard input ends the command stream; ReadToEnd then returns once the host
            // exits and closes its output.
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        [Fact]
        public void Config_DefaultsAreWrittenAndEditedValuesHoldWithinTheirRange()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            Assert.Contains("move 8.5 ", Run(folder));
            var file = Path.Combine(folder, "BepInEx", "config", "com.brilerel.RockLeeMod.cfg");
            var text = File.ReadAllText(file);
            Assert.Contains("Move Speed = 8.5", text);
            Assert.Contains("Unlock All Gates = false", text);

            File.WriteAllText(file, text.Replace("Move Speed = 8.5", "Move Speed = 12").Replace("Gate Key = F", "Gate Key = G"));
            var output = Run(folder, "down G", "wait 0.6", "up G");
            Assert.Contains("buff +bdLeeGate1", output);
            // 13.2 is the edited 12 times gate 1's 1.1 move bonus; the gate was opened by holding
            // the rebound G for 0.6 s, and the buff line shows the new key worked.
            Assert.Contains("move 13.2 ", output);
            // text is the first-run file, so this write also puts the gate key back to F.
            File.WriteAllText(file, text.Replace("Move Speed = 8.5", "Move Speed = 30"));
            // A written 30 comes back as 16, the top of the range Move Speed is held to.
            Assert.Contains("move 16 ", Run(folder));
        }
    }
}
