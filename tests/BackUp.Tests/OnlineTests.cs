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
        public void FtpUploadStoresTheZip()
        {
            string folder = TestRun.NewFolder();
            byte[] bytes = Enumerable.Range(0, 50000).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "user.zip"), bytes);

            Assert.Equal(FtpStatusCode.ClosingData, Upload("user.zip", folder, "secret", false));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(TestRun.Ftp, "user.zip")));
        }

        [Theory]
        [InlineData(false, 32)]
        [InlineData(true, 31)]
        public void FtpUploadLogsAWrongPasswordWithTheCodeOfItsTarget(bool cloud, int code)
        {
            string folder = TestRun.NewFolder();
            string name = Guid.NewGuid().ToString("N") + ".zip";
            File.WriteAllBytes(Path.Combine(folder, name), new byte[] { 1, 2, 3 });

            Assert.NotEqual(FtpStatusCode.ClosingData, Upload(name, folder, "wrong", cloud));
            Assert.False(File.Exists(Path.Combine(TestRun.Ftp, name)));
            Assert.Contains(TestRun.VendorLog(), l => l.Contains("\"code\":" + code) && l.Contains("#" + name + "#"));
        }

        [Fact]
        public void FtpLoginAnswersForTheRightAndAWrongPassword()
        {
            Assert.True(Library.IsFtpLoginSuccessful(FtpServer + "/", "backup", "secret"));
            Assert.False(Library.IsFtpLoginSuccessful(FtpServer + "/", "backup", "wrong"));
        }
    }
}
