/*
 * Runs the built BackUp.BackUp and BackUp.Online executables under mono with no licence and checks
 * that each prints its licence-failure message. For BackUp.Online it also checks that exactly one
 * more vendor-log line with code 15 appears.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BackUp.Tests
{
    public class LicenceStopTests
    {
        private static string RunProgram(string exe, string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(TestRun.Bin, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = TestRun.Bin
            };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // redirected pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ProgramsStopAtTheirLicenceCheckWithoutALicence()
        {
            Assert.Contains("Lisansınız doğrulanamadı", RunProgram("BackUp.BackUp.exe", ""));

            int logged = TestRun.VendorLog().Count(l => l.Contains("\"code\":15"));
            Assert.Contains("Lisans bilgileriniz doğrulanamadığından", RunProgram("BackUp.Online.exe", "yedek.zip " + TestRun.NewFolder() + "/"));
            Assert.Equal(logged + 1, TestRun.VendorLog().Count(l => l.Contains("\"code\":15")));
        }
    }
}
