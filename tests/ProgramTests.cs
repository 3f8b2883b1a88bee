/*
 * Runs the built console program end to end through the stub mono script, pointing it at a fresh
 * temporary directory through USER32_WINDOWS. Lines recorded in that directory's FS file are read
 * back after the run. Each test passes space-separated options, then checks those lines, the
 * joined stdout and stderr text, or the exit code.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

namespace FreestylerConsoleApplication.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Four levels above the test binary folder, so both the stub and the built executable
        /// resolve from here.
        /// </summary>
        static readonly string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

        // Runs the built program on the 32-bit Mono; the FS window exists when fsRunning is set.
        static (string[] window, string output, int exitCode) Run(string arguments, bool fsRunning = true)
        {
            string windows = Directory.CreateTempSubdirectory().FullName;
            string fs = Path.Combine(windows, "FS");
            if (fsRunning)
            {
                // An empty FS file means that nothing arrived, so tests can compare its lines
                // exactly.
                File.WriteAllText(fs, "");
            }
            var start = new ProcessStartInfo(Path.Combine(root, "stubs/mono"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(root, "src/bin/Debug/net48/FreestylerConsoleApplication.exe"));
            // Splitting on single spaces means no argument can contain a space.
            foreach (string argument in arguments.Split(' '))
            {
                start.ArgumentList.Add(argument);
            }
            start.Environment["USER32_WINDOWS"] = windows;
            using var process = Process.Start(start)!;
            // Both streams are joined, so an expected empty string asserts that neither one
            // printed anything.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            // Read before the directory is deleted just below.
            string[] window = fsRunning ? File.ReadAllLines(fs) : new string[0];
            Directory.Delete(windows, true);
            return (window, output, process.ExitCode);
        }

        static string Bytes(string text)
        {
            // Lowercase two-digit hex per byte, so "12" becomes "31 32".
            return string.Join(" ", Encoding.ASCII.GetBytes(text).Select(b => b.ToString("x2")));
        }

        [Theory]
        [InlineData("-sequence=intro-2 -slot=3 -options=2", "03intro-2.chb", "03 02", 508)]
        [InlineData("-slot=12 -sequence=show", "12show.chb", "0c 00", 517)]
        public void SequenceIsLoadedSetAndPlayed(string arguments, string load, string options, int command)
        {
            var (window, output, _) = Run(arguments);
            Assert.Equal("", output);
            // The slot is written with two digits before the name and again as the first options
            // byte: slot 12 gives "12show.chb" and "0c", and a missing -options gives "00".
            Assert.Equal(new[] { "74 0 5 " + Bytes(load), "74 0 6 " + options, "1024 " + command + " 1" }, window);
        }

        [Fact]
        public void StartAndStopSendTheirCommands()
        {
            Assert.Equal(new[] { "1024 507 1", "1024 529 1" }, Run("-start=2 -stop=4").window);
        }

        [Fact]
        public void BlackoutSendsCommandTwo()
        {
            Assert.Equal(new[] { "1024 2 1" }, Run("-blackout=0").window);
        }

        [Theory]
        [InlineData("-code=12 -value=7", "1024 12 7")]
        [InlineData("-code=12", "1024 12 1")]
        public void CodeIsSentWithItsValue(string arguments, string line)
        {
            Assert.Equal(new[] { line }, Run(arguments).window);
        }

        [Theory]
        [InlineData("-blackout", "IndexOutOfRangeException")]
        [InlineData("-start=1 -start=2", "ArgumentException")]
        public void MalformedOptionsArePrintedAndNothingIsSent(string arguments, string exception)
        {
            var (window, output, _) = Run(arguments);
            Assert.Contains(exception, output);
            Assert.Empty(window);
        }

        [Fact]
        public void NothingHappensWithoutTheController()
        {
            // No FS file is created here.
            var (_, output, exitCode) = Run("-start=2 -code=12", false);
            Assert.Equal("", output);
            Assert.Equal(0, exitCode);
        }
    }
}
