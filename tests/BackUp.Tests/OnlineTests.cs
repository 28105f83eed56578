using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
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
            // The arguments go as file name, folder with a trailing slash, user, password, cloud
            // flag and server address. The null is the instance, as the method is static.
            return (FtpStatusCode)TestRun.Call(Online, "FtpUpload", null, name, folder + "/", "backup", password, cloud, FtpServer);
        }

        [Fact]
        public void FtpUploadStoresTheZip()
        {
            string folder = TestRun.NewFolder();
            // 50000 bytes of i % 251. Since 251 is prime, the pattern does not line up with
            // power-of-two buffer sizes, so a misplaced chunk would show.
            byte[] bytes = Enumerable.Range(0, 50000).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "user.zip"), bytes);

            // ClosingData is the 226 reply that FTP sends after a completed transfer.
            Assert.Equal(FtpStatusCode.ClosingData, Upload("user.zip", folder, "Secret", false));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(TestRun.Ftp, "user.zip")));
        }

        [Theory]
        [InlineData(false, 32)]
        [InlineData(true, 31)]
        public void FtpUploadLogsAWrongPasswordWithTheCodeOfItsTarget(bool cloud, int code)
        {
            string folder = TestRun.NewFolder();
            // A fresh name keeps log lines from earlier runs from matching the #name# check.
            string name = Guid.NewGuid().ToString("N") + ".zip";
            File.WriteAllBytes(Path.Combine(folder, name), new byte[] { 1, 2, 3 });

            Assert.NotEqual(FtpStatusCode.ClosingData, Upload(name, folder, "wrong", cloud));
            Assert.False(File.Exists(Path.Combine(TestRun.Ftp, name)));
            Assert.Contains(TestRun.VendorLog(), l => l.Contains("\"code\":" + code) && l.Contains("#" + name + "#"));
        }

        [Fact]
        public void FtpUploadReportsAServerThatRefusesTheFileAfterItsBytes()
        {
            string folder = TestRun.NewFolder();
            File.WriteAllBytes(Path.Combine(folder, "dolu.zip"), new byte[] { 1, 2, 3 });
            // Port 0 lets the OS pick free ports. The data port is read back for the PASV reply.
            var control = new TcpListener(IPAddress.Loopback, 0);
            var data = new TcpListener(IPAddress.Loopback, 0);
            control.Start();
            data.Start();
            int port = ((IPEndPoint)data.LocalEndpoint).Port;
            // An FTP server whose disk is full: it takes the bytes of a STOR, then answers 452.
            Task.Run(() =>
            {
                using (var client = control.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 hazir");
                    for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        string command = line.Split(' ')[0];
                        if (command == "STOR")
                        {
                            writer.WriteLine("150 gonder");
                            using (var transfer = data.AcceptTcpClient())
                                transfer.GetStream().CopyTo(Stream.Null);
                            // 452 is FTP's insufficient-storage reply. It is sent only after the
                            // data connection has been drained and closed, so the client is
                            // refused after sending all its bytes.
                            writer.WriteLine("452 yer yok");
                            break;
                        }
                        // PASV gives the port as two numbers, high then low: port 50000 gives
                        // 195,80, since 195 * 256 + 80 = 50000. USER, PASS and PWD get their usual
                        // replies, and any other command gets 200.
                        writer.WriteLine(command == "USER" ? "331 sifre" : command == "PASS" ? "230 tamam" : command == "PWD" ? "257 \"/\""
                            : command == "PASV" ? "227 pasif (127,0,0,1," + port / 256 + "," + port % 256 + ")" : "200 tamam");
                    }
                }
            });
            try
            {
                var code = (FtpStatusCode)TestRun.Call(Online, "FtpUpload", null, "dolu.zip", folder + "/", "backup", "Secret", false,
                    "ftp://127.0.0.1:" + ((IPEndPoint)control.LocalEndpoint).Port);
                // Only failure is asserted; which code comes back is left open.
                Assert.NotEqual(FtpStatusCode.ClosingData, code);
            }
            finally
            {
                // Stopping both listeners frees their ports even if FtpUpload never connected.
                control.Stop();
                data.Stop();
            }
        }

        [Fact]
        public void FtpLoginAnswersForTheRightAndAWrongPassword()
        {
            Assert.True(Library.IsFtpLoginSuccessful(FtpServer + "/", "backup", "Secret"));
            Assert.False(Library.IsFtpLoginSuccessful(FtpServer + "/", "backup", "wrong"));
        }
    }
}
