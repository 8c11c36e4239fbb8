using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace RemoteSupport.Tests
{
    public class ScreensTests
    {
        /// <summary>Runs the console program on the X display of the test run (xvfb-run).</summary>
        [Fact]
        public void PrintsOneLinePerScreenWithOnePrimary()
        {
            var start = new ProcessStartInfo("mono", "GetRealScreensResolution.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            string output;
            using (Process program = Process.Start(start))
            {
                output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Assert.Equal(0, program.ExitCode);
            }
            string[] lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.NotEmpty(lines);
            Assert.All(lines, line => Assert.Matches(@"^\d+;[01];-?\d+;-?\d+;\d+;\d+$", line));
            Assert.Equal(Enumerable.Range(0, lines.Length).Select(i => i.ToString()), lines.Select(l => l.Split(';')[0]));
            Assert.Single(lines, line => line.Split(';')[1] == "1");
        }
    }
}
