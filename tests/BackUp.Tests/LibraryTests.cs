/*
 * Tests the Library helpers against local files and against the VendorApi at TestRun.SecureUrl. It
 * covers licence checking, Settings and BackUpFile persistence, AES round trips, how the Rest
 * client treats error statuses, file upload, product version and notifications. Several tests
 * first write Settings.json, the backup-file list or vendor data through TestRun, so their results
 * rest on those files and not on what earlier tests left. The 503 test runs its own HttpListener
 * on port 5099 for one request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using BackUp.App.Library;
using BackUp.App.Library.Data;
using BackUp.App.Library.Data.Settings;
using Xunit;
using Domain = BackUp.App.Library.Domain;

namespace BackUp.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void LicenceCheckRefusesAMissingFileAndASignatureThatDoesNotVerify()
        {
            string error = "";
            // With no Licence.xml in TestRun.Bin, Control is expected to report Passive and to set
            // the generic error message through the ref parameter.
            var missing = new Licence().Control(ref error);
            Assert.Equal(App.Library.Types.DbType.Type.Passive, missing.status);
            Assert.Equal("Bilinmeyen bir hata oluştu.", error);

            string file = Path.Combine(TestRun.Bin, "Licence.xml");
            // The SIGNATURE encrypts a LICENCE element whose content differs from the file's own
            // LICENCE. The asserts expect the signature-failure message, Passive status and no
            // hardware key.
            string key = "AES_KEY_PLACEHOLDER";
            File.WriteAllText(file, "<ROOT><LICENCE><KEY>" + Guid.NewGuid() + "</KEY><COMPANYNAME>Firma</COMPANYNAME>"
                + "<PRODUCTTYPE>" + Library.EncrptAES("3", key) + "</PRODUCTTYPE><HARDWAREKEY>" + Library.EncrptAES("hw", key) + "</HARDWAREKEY></LICENCE>"
                + "<SIGNATURE>" + Library.EncrptAES("<LICENCE>başka</LICENCE>", key) + "</SIGNATURE></ROOT>");
            try
            {
                error = "";
                var forged = new Licence().Control(ref error);
                Assert.Equal(App.Library.Types.DbType.Type.Passive, forged.status);
                Assert.Equal("Lisans imzanız doğrulanamadı.", error);
                Assert.Null(forged.hardwareKey);
            }
            finally
            {
                // Deleted in finally so that a failed assert does not leave a licence file behind,
                // which would change the missing-file case of later runs.
                File.Delete(file);
            }
        }

        [Fact]
        public void SettingsKeepAScheduleThroughSettingsJsonAndRefuseSqlCredentialsWithoutALicence()
        {
            // requestTimeforFileBackup is set to 60 here and checked after the Set/Get round trip,
            // which shows that Set keeps fields the test did not edit.
            TestRun.WriteSettings("{\"requestTimeforFileBackup\":60}");
            var settings = Settings.Get();
            settings.mondayActive = true;
            settings.mondayTime = new TimeSpan(2, 30, 0);
            Assert.True(Settings.Set(settings));

            var saved = Settings.Get();
            Assert.True(saved.mondayActive);
            Assert.Equal(new TimeSpan(2, 30, 0), saved.mondayTime);
            Assert.Equal(60, saved.requestTimeforFileBackup);

            saved.sqlPassword = "sa-password";
            // With sqlPassword set, Set is expected to throw ArgumentNullException, since no
            // licence is present.
            Assert.Throws<ArgumentNullException>(() => Settings.Set(saved));
        }

        [Fact]
        public void AddFileRecordsAFileUnderItsFolderAndFileExtensionReadsTheFolders()
        {
            TestRun.WriteBackUpFiles("[{\"FolderPath\":\"C:\\\\Data\",\"Extension\":\"docx,xlsx\",\"RevisionCount\":3}]");
            var modified = new DateTime(2026, 12, 1, 10, 0, 0);
            // Names are relative to the entry's FolderPath, and the Alt subfolder file is expected
            // under the same single entry. The third file's name starts with ~, and it is expected
            // to be skipped, so only two files get recorded.
            BackUpFile.AddFile("Data", @"C:\Data\a.docx", true, null, modified);
            BackUpFile.AddFile(@"Data\Alt", @"C:\Data\Alt\b.xlsx", false, null, modified);
            BackUpFile.AddFile("Data", @"C:\Data\~a.docx", true, null, modified);

            var files = BackUpFile.Get().Single().Files;
            Assert.Equal(new[] { @"C:\Data\a.docx", @"C:\Data\Alt\b.xlsx" }, files.Select(P => P.FilePath));
            Assert.True(files[0].Transfer);
            Assert.Equal(modified, files[1].DateModified);

            Assert.Equal(new[] { "docx", "xlsx" }, BackUpFile.FileExtension(@"C:\Data"));
            // A folder with no entry gives the single value "000" rather than an empty array.
            Assert.Equal(new[] { "000" }, BackUpFile.FileExtension(@"C:\Other"));
        }

        [Fact]
        public void AesRoundTripsWithASecretAndRefusesAnEmptyOne()
        {
            string cipher = Library.EncrptAES("sa-password", "secret");
            Assert.NotEqual("sa-password", cipher);
            Assert.Equal("sa-password", Library.DecriptAES(cipher, "secret"));
            // An empty key makes encryption throw, but decryption returns null instead.
            Assert.Throws<ArgumentNullException>(() => Library.EncrptAES("sa-password", ""));
            Assert.Null(Library.DecriptAES(cipher, ""));
        }

        [Fact]
        public void RestGivesANewResultOn503AndTheBodyOn401()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:5099/");
            listener.Start();
            var answer = Task.Run(() =>
            {
                var context = listener.GetContext();
                // The body is valid ApiResult JSON with status 200, yet the expected status is 0.
                // On a 503, Rest is expected to drop the body and return a new ApiResult.
                byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"status\":200}");
                context.Response.StatusCode = 503;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                var unavailable = new ApiRequest().Rest<Domain.ApiResult>(new { }, "http://127.0.0.1:5099/", HttpMethod.Post);
                Assert.Equal((HttpStatusCode)0, unavailable.status);
            }
            finally
            {
                // Waiting for the answering task before closing lets it finish its reply. The 5000
                // ms cap bounds the wait if Rest never connected.
                answer.Wait(5000);
                listener.Close();
            }

            var refused = new ApiRequest().Rest<Domain.ApiResult>(new Domain.Credential(), TestRun.SecureUrl + "licence/isactive", HttpMethod.Post);
            // On 401 the body is expected to be read, so status carries the VendorApi's refusal as
            // Unauthorized.
            Assert.Equal(HttpStatusCode.Unauthorized, refused.status);
        }

        [Fact]
        public void BackUpFileUploadsAFileToTheStore()
        {
            string file = Path.Combine(TestRun.NewFolder(), "rapor.txt");
            // 3000 bytes of (i * 7) cast to byte, so the values vary across the file and a cut or
            // reordered upload would not compare equal.
            byte[] bytes = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(file, bytes);
            var settings = new Domain.Settings { licenceKey = Guid.NewGuid(), hardwareKey = "hw" };

            Assert.True(ApiRequest.BackUpFile(DateTime.Now, settings, file, "Belgeler", bytes, 3));
            // The uploaded copy is found where the VendorApi saves filebackup posts: store, then
            // the folder name passed in, then the file's own name.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(TestRun.Vendor, "store", "Belgeler", "rapor.txt")));
        }

        [Fact]
        public void ProductVersionAndNotificationAnswerFromTheVendorData()
        {
            TestRun.WriteSettings("{\"requestTimeforFileBackup\":60}");
            TestRun.WriteVendor("productversion.json", "{\"7\":\"1.0.20\"}");
            TestRun.WriteVendor("notifications.json", "[{\"ID\":1,\"Caption\":\"Bakim\",\"Contents\":\"Sunucu bakimi\"}]");

            // The number 7 is expected to be looked up as the key "7" in productversion.json.
            Assert.Equal("1.0.20", ProductVersion.Get(7));

            Domain.ApiResult api = null;
            // api is filled through the ref parameter. The VendorApi's root route answers with the
            // contents of notifications.json.
            App.Library.Data.Notification.Get(ref api, "hw", Guid.Empty.ToString(), TestRun.SecureUrl);
            Assert.Equal(HttpStatusCode.OK, api.status);
            Assert.Contains("Sunucu bakimi", api.result.ToString());
        }
    }
}
