/*
 * Runs UrlReservationModifier.exe under mono twice in a new temporary folder and checks the
 * urlacl.txt it writes there. The first run exits with 0 and stores exactly one reservation line
 * for port 3689. The second run exits with a nonzero code and leaves the file as it was.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs UrlReservationModifier.exe as its users start it, in a fresh working folder.
    /// </summary>
    public class UrlReservationModifierTest
    {
        [Fact]
        public void ReservesThePortForAuthenticatedUsersOnceThenRefuses()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // The tool writes the store relative to its working folder, so each run of the test
            // starts with no store.
            string store = Path.Combine(folder, "urlacl.txt");

            Assert.Equal(0, Run(folder));
            Assert.Equal(new string[] { "http://+:3689/ D:(A;;GX;;;S-1-5-11)" }, File.ReadAllLines(store));

            // The reservation already exists, so a second run must fail without adding a duplicate
            // line.
            Assert.NotEqual(0, Run(folder));
            Assert.Equal(new string[] { "http://+:3689/ D:(A;;GX;;;S-1-5-11)" }, File.ReadAllLines(store));
        }

        private static int Run(string workingFolder)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UrlReservationModifier.exe"));
            startInfo.WorkingDirectory = workingFolder;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo))
            {
                // Standard error is read to the end before WaitForExit, so a full pipe cannot
                // block the child process.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
