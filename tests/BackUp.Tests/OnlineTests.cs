using System;
using System.IO;
using System.Linq;
using System.Net;
using BackUp.App.Library;
using Xunit;

namespace BackUp.Tests
{
    public class OnlineTests
    {
        private const string FtpServer = "ftp://127.0.0.1:2121";
        private static readonly Type Online = TestRun.ProgramType("BackUp.Online", "BackUp.Online.Program");

        public OnlineTests()
        {
            // Main sets the licence before it uploads; SendLog reads it.
            Online.GetField("lisans", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new App.Library.Domain.Licence.Licence());
        }

        private static FtpStatusCode Upload(string name, string folder, string password, bool cloud)
        {
            return (FtpStatusCode)TestRun.Call(Online, "FtpUpload", null, name, folder + "/", "backup", password, cloud, FtpServer);
        }

        [Fact]
        public void FtpUploadStoresTheZipAsUserFtpAndAsCloudAndLogsAWrongPassword()
        {
            string folder = TestRun.NewFolder();
            byte[] bytes = Enumerable.Range(0, 50000).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "user.zip"), bytes);
            File.WriteAllBytes(Path.Combine(folder, "cloud.zip"), bytes);
            File.WriteAllBytes(Path.Combine(folder, "refused.zip"), bytes);

            Assert.Equal(FtpStatusCode.ClosingData, Upload("user.zip", folder, "secret", false));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(TestRun.Ftp, "user.zip")));
            Assert.Equal(FtpStatusCode.ClosingData, Upload("cloud.zip", folder, "secret", true));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(TestRun.Ftp, "cloud.zip")));

            Assert.NotEqual(FtpStatusCode.ClosingData, Upload("refused.zip", folder, "wrong", false));
            Assert.False(File.Exists(Path.Combine(TestRun.Ftp, "refused.zip")));
            Assert.Contains(TestRun.VendorLog(), l => l.Contains("\"code\":32") && l.Contains("#refused.zip#"));
        }

        [Fact]
        public void FtpLoginAnswersForTheRightAndAWrongPassword()
        {
            Assert.True(Library.IsFtpLoginSuccessful(FtpServer + "/", "backup", "secret"));
            Assert.False(Library.IsFtpLoginSuccessful(FtpServer + "/", "backup", "wrong"));
        }
    }
}

namespace BackUp.Tests
{
    public class LicenceStopTests
    {
        private static (int ExitCode, string Output) RunProgram(string exe, string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(TestRun.Bin, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = TestRun.Bin
            };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        [Fact]
        public void ProgramsStopAtTheirLicenceCheckWithoutALicence()
        {
            var backUp = RunProgram("BackUp.BackUp.exe", "");
            Assert.Equal(0, backUp.ExitCode);
            Assert.Contains("Lisansınız doğrulanamadı", backUp.Output);

            int logged = TestRun.VendorLog().Count(l => l.Contains("\"code\":15"));
            var online = RunProgram("BackUp.Online.exe", "yedek.zip " + TestRun.NewFolder() + "/");
            Assert.Contains("Lisans bilgileriniz doğrulanamadığından", online.Output);
            Assert.Equal(logged + 1, TestRun.VendorLog().Count(l => l.Contains("\"code\":15")));
        }
    }
}
