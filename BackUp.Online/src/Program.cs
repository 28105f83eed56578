/*
 * Uploads one backup archive, named by args[0] and found in the folder args[1], after checking the
 * licence. When cloudFtp is set, it sends the file to the default FTP server using the licence and
 * hardware keys as lowercased credentials, and gives up after 15 retries. When ftp is set, it then
 * sends the file to the user's FTP server and keeps retrying until it succeeds. The shared
 * settings record is marked as uploading at the start and reset to the starting status after a
 * successful upload. FtpUpload signals success by returning ClosingData.
 */
using BackUp.App.Library;
using BackUp.App.Library.Data.Settings;
using BackUp.App.Library.Types;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace BackUp.Online
{
    class Program
    {
        /// <summary>
        /// API base address from the app settings, with a fallback; endpoint paths are appended to
        /// it directly.
        /// </summary>
        public static string Secure_Url = System.Configuration.ConfigurationManager.AppSettings["Secure_Url"] ?? "http://api.backupservice.example/api/";

        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        /// <summary>
        /// Win32 calls used to hide the console window as soon as Main starts.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Decrypted hardware key, kept in its original case; FtpUpload lowercases it for the cloud
        /// login, while SendLog sends it unchanged.
        /// </summary>
        public static string HardwareKey;
        static App.Library.Domain.Licence.Licence lisans;
        static void Main(string[] args)
        {
            lisans = new App.Library.Domain.Licence.Licence();
            ShowWindow(GetConsoleWindow(), SW_HIDE);
            string controlMessage = "";
            // The licence supplies the keys used both for logging and for the cloud credentials.
            // This call and the decryption below sit outside the try, so their failures are not
            // logged.
            lisans = new App.Library.Data.Licence().Control(ref controlMessage);
            HardwareKey = App.Library.Library.DecriptAES(lisans.hardwareKey, "AES_KEY_PLACEHOLDER");
            App.Library.Domain.Settings set;
            // Counts cloud retries after the first attempt, capped at 15.
            int retryCount = 0;
            try
            {
                if (lisans.status == DbType.Type.Active)
                {
                    set = Settings.Get();
                    set.backUpStatus = (int)BackUp.App.Library.Types.BackUpStatusType.Type.BulutUzerineAktariliyor;
                    // args[0] is the archive file name. Without arguments this throws, and the
                    // outer catch logs the error and exits.
                    set.backUpFile = args[0];
                    // Saves the uploading status and re-reads the settings, so the flags below
                    // come from the stored record.
                    Settings.Set(set);
                    set = Settings.Get();
                    Console.WriteLine("Sending Files...");
                    // UPLOAD TO CLOUD
                    try
                    {
                        if (set.cloudFtp)
                        {
                            bool cloudSent = false;
                            // After each failure the loop waits 600,000 ms (10 minutes), then
                            // either retries after another 10 seconds or gives up. retryCount goes
                            // from 0 to 15, so there are at most 16 attempts: the first plus 15
                            // retries. After the 16th failure the loop breaks with cloudSent still
                            // false.
                            while (true)
                            {
                                SendLog(App.Library.Types.Logs.Type.BulutUzerineDepolamaBaslatildi, "Bulut üzerine depolama başlatıldı.", "Bulut üzerine depolama başlatıldı.", LogType.Type.Process);
                                // The cloud login uses the licence key as user name and the
                                // hardware key as password, both lowercased inside FtpUpload,
                                // against the default server. args[1] is the folder that holds the
                                // archive.
                                if (FtpUpload(args[0], args[1], lisans.licenceKey.ToString(), HardwareKey, true) == FtpStatusCode.ClosingData)
                                {
                                    cloudSent = true;
                                    break;
                                }
                                System.Threading.Thread.Sleep(600000);
                                if (retryCount < 15)
                                {
                                    retryCount++;
                                    SendLog(App.Library.Types.Logs.Type.BulutUzerineAktarimYapilamadiTekrarDeneniyor, "Bulut üzerine aktarım yapılamadı " + retryCount.ToString() + " defa tekrar deneniyor.#" + args[0] + "#", "Bulut üzerine aktarım yapılamadı tekrar deneniyor.", LogType.Type.Error);
                                    System.Threading.Thread.Sleep(10000);
                                }
                                else
                                {
                                    SendLog(App.Library.Types.Logs.Type.BulutUzerineAktarimYapilamadiTekrarDeneniyor, "Bir Çok Kez Denedik Fakat Bulut üzerine aktarım Yapamadık. Lütfen İnternet Bağlantınızın Sağlıklı Çalıştığını Kontrol Ediniz #" + args[0] + "#", "Bulut üzerine aktarım yapılamadı tekrar deneniyor.", LogType.Type.Error);
                                    System.Threading.Thread.Sleep(10000);
                                    break;
                                }
                            }
                            // After a cloud success the status returns to the starting value, and
                            // the process waits 30 seconds and exits unless a user FTP upload is
                            // also configured. If the cloud upload gave up, the status stays at
                            // uploading and the FTP step still runs when enabled.
                            if (cloudSent)
                            {
                                SendLog(App.Library.Types.Logs.Type.BulutUzerineBasariylaEklendi, "Bulut üzerine başarıyla eklendi.", "Bulut üzerine başarıyla eklendi", LogType.Type.Process);
                                set.backUpStatus = (int)BackUp.App.Library.Types.BackUpStatusType.Type.Baslangic;
                                set.backUpFile = args[0];
                                Settings.Set(set);
                                set = Settings.Get();
                                System.Threading.Thread.Sleep(30000);
                                if (!set.ftp)
                                    Environment.Exit(0);
                            }
                        }
                    }
                    catch (Exception Hata)
                    {
                        // Handles errors in the cloud section raised outside FtpUpload, which
                        // catches its own. It logs, waits 15 seconds and exits, so the FTP upload
                        // is skipped.
                        SendLog(App.Library.Types.Logs.Type.BulutUzerineAktarimdaBirHataIleKarsilasildi, "Bulut üzerinde aktarımda hata." + Hata.Message, "Bulut üzerine aktarımda bir hata ile karşılaşıldı.", LogType.Type.Error);
                        Console.WriteLine(Hata.Message);
                        System.Threading.Thread.Sleep(15000);
                        Environment.Exit(0);
                    }

                    // UPLOAD TO FTP
                    try
                    {
                        // Settings are re-read before every attempt, so corrected FTP credentials
                        // or a corrected server are picked up without a restart. There is no retry
                        // cap: the loop ends only when FtpUpload returns ClosingData or an
                        // exception escapes.
                        if (set.ftp)
                        {
                            SendLog(App.Library.Types.Logs.Type.FtpUzerineDepolamaBaslatildi, "Ftp üzerine depolama başlatıldı.", "Ftp üzerine depolama başlatıldı.", LogType.Type.Process);
                            while (true)
                            {
                                set = Settings.Get();
                                // A trailing slash is appended when ftpServer lacks one. An empty
                                // ftpServer makes Substring throw, and the catch below handles
                                // that.
                                FtpStatusCode FtpReturns = FtpUpload(args[0], args[1], set.ftpUserName, set.ftpPassword, false, set.ftpServer + (set.ftpServer.Substring(set.ftpServer.Length - 1, 1) == "/" ? "" : "/"));
                                if (FtpReturns == FtpStatusCode.ClosingData)
                                {
                                    break;
                                }
                                // Waits 1,200,000 ms (20 minutes) after each failure, then logs
                                // and tries again.
                                System.Threading.Thread.Sleep(1200000);
                                SendLog(App.Library.Types.Logs.Type.FtpUzerineAktarimYapilamadi5dkSonraTekrarDeneyecek, "Ftp üzerine aktarım yapılamadı tekrar deneyecek.", "Ftp üzerine aktarım yapılamadı 1dk sonra tekrar deneyecek" + FtpReturns.ToString(), LogType.Type.Error);
                            }
                            // On success the status returns to the starting value, and the process
                            // waits 30 seconds and exits.
                            SendLog(App.Library.Types.Logs.Type.FtpUzerineBasariylaEklendi, "Ftp üzerine başarıyla eklendi.", "Ftp üzerine başarıyla eklendi", LogType.Type.Process);
                            set.backUpStatus = (int)BackUp.App.Library.Types.BackUpStatusType.Type.Baslangic;
                            set.backUpFile = args[0];
                            Settings.Set(set);
                            set = Settings.Get();
                            System.Threading.Thread.Sleep(30000);
                            Environment.Exit(0);
                        }
                    }
                    catch (Exception Hata)
                    {
                        // Logs the FTP-section error, waits 15 seconds and exits with code 0.
                        SendLog(App.Library.Types.Logs.Type.FtpUzerineAktarimdaBirHataIleKarsilasildi, Hata.Message, "Ftp üzerine aktarımda bir hata ile karşılaşıldı.", LogType.Type.Error);
                        Console.WriteLine(Hata.Message);
                        System.Threading.Thread.Sleep(15000);
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // Without an active licence nothing is uploaded; the refusal is logged and the
                    // process exits after 10 seconds.
                    Console.WriteLine("Lisans bilgileriniz doğrulanamadığından bulut üzerine aktarım yapılamaz.");
                    SendLog(App.Library.Types.Logs.Type.LisansBilgilerinizDogrulanamadigindanBulutUzerineAktarımYapilamaz, "Lisans bilgileriniz doğrulanamadığından bulut üzerine aktarım yapılamaz.", "Lisans bilgileriniz doğrulanamadığından bulut üzerine aktarım yapılamaz.", LogType.Type.Error);
                    System.Threading.Thread.Sleep(10000);
                    Environment.Exit(0);
                }
            }
            catch (Exception Hata)
            {
                // Catches failures outside the two upload sections, such as missing arguments or
                // settings access, logs them as cloud upload errors and exits.
                Console.WriteLine(Hata.Message);
                SendLog(App.Library.Types.Logs.Type.BulutUzerineAktarimdaBirHataIleKarsilasildi, "Bulut üzerinde aktarımda hata." + Hata.Message, "Bulut üzerine aktarımda bir hata ile karşılaşıldı.", LogType.Type.Error);
                System.Threading.Thread.Sleep(10000);
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// Posts one log entry to log/insert with the licence key and the current HardwareKey. It
        /// reads lisans, so Main must assign it first.
        /// </summary>
        public static void SendLog(App.Library.Types.Logs.Type Code, string Content, string ClientComment, LogType.Type Type)
        {
            App.Library.Domain.ApiPostData postdata = new App.Library.Domain.ApiPostData();
            postdata.content = Content;
            postdata.contentType = Type;
            postdata.hardwareKey = HardwareKey;
            postdata.code = Code;
            postdata.licenceKey = lisans.licenceKey;
            postdata.clientContent = ClientComment;
            postdata.Url = "log/insert";
            ApiRequest apiRequest = new ApiRequest();
            App.Library.Domain.ApiResult apiResult = apiRequest.Rest<App.Library.Domain.ApiResult>(postdata, Secure_Url + "log/insert", System.Net.Http.HttpMethod.Post);
        }
        /// <summary>
        /// Deletes a folder tree depth first: it resets each file's attributes to Normal so
        /// read-only files can be removed, then deletes the emptied folder.
        /// </summary>
        static public void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }
            Directory.Delete(target_dir, false);
        }
        /// <summary>
        /// Uploads fileurl + filename to ftpserver under the file's own name and returns an FTP
        /// status code. fileurl must end with a separator, because the two parts are joined
        /// directly: D:\Yedek\ and {stamp}.zip give D:\Yedek\{stamp}.zip. Undefined means no server
        /// reply was read. Any reply that was read, whatever its code, is turned into ClosingData,
        /// which callers treat as success.
        /// </summary>
        public static FtpStatusCode FtpUpload(string filename, string fileurl, string username, string password, bool Cloud, string ftpserver = "ftp://ftp.backupservice.example")
        {

            FileStream fs = null;
            Stream requestStream = null;
            string StatusDescription = "";
            FtpStatusCode code = FtpStatusCode.Undefined;
            string DestFile = "";
            try
            {
                string SendedFile = fileurl + filename;
                DestFile = new FileInfo(SendedFile).Name;
                // Parsing the server address here makes a malformed value throw before the file is
                // opened.
                Uri baseUri = new Uri(ftpserver);
                fs = new FileStream(SendedFile, FileMode.Open, FileAccess.Read);
                // The target URI is the server address plus "/" and the file name.
                FtpWebRequest request = (FtpWebRequest.Create(new Uri(ftpserver + "/" + DestFile))) as FtpWebRequest;
                request.Method = "STOR";
                // Both timeouts are 300,000 ms (5 minutes).
                request.ReadWriteTimeout = 300000;
                request.Timeout = 300000;
                request.KeepAlive = true;
                // Cloud uploads lowercase the user name and password; user FTP credentials are
                // passed exactly as stored.
                request.Credentials = Cloud ? new NetworkCredential(username.ToLower(), password.ToLower()) : new NetworkCredential(username, password);
                requestStream = request.GetRequestStream();
                // Copies the file in chunks of up to 8,092 bytes; Read returns 0 only at the end
                // of the file.
                byte[] buffer = new byte[8092];
                int read;
                while ((read = fs.Read(buffer, 0, buffer.Length)) != 0)
                {
                    requestStream.Write(buffer, 0, read);
                }
                try
                {
                    // Closing the request stream ends the data transfer. GetResponse then reads
                    // the server's final reply, with 7-second pauses before and after it.
                    requestStream.Close();
                    System.Threading.Thread.Sleep(7000);
                    FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                    StatusDescription = response.StatusDescription;
                    code = response.StatusCode;
                    response.Close();
                    System.Threading.Thread.Sleep(7000);
                }
                catch (Exception hata)
                {
                    EventLog.WriteEntry("BackUp.Online", "Closing Data:" + hata.Message, EventLogEntryType.Error);
                    // Failures while closing the stream or reading the reply are logged with the
                    // file name between # marks and any status read so far; the client comment is
                    // null.
                    SendLog(App.Library.Types.Logs.Type.BulutUzerineAktarimYapilamiyor, "#" + DestFile + "# " + code.ToString() + ", " + hata.Message + ". " + StatusDescription, null, LogType.Type.Error);
                }
                finally
                {
                    // Any defined status, such as a reply read just before an error, becomes
                    // ClosingData, so only a transfer with no reply at all returns Undefined.
                    if (code != FtpStatusCode.Undefined)
                        code = FtpStatusCode.ClosingData;
                }
            }
            catch (Exception hata)
            {
                // Errors while opening the file, creating the request or writing the data leave
                // the code Undefined. They are logged under the cloud or FTP log code, depending
                // on Cloud.
                if (Cloud)
                    SendLog(App.Library.Types.Logs.Type.BulutUzerineAktarimYapilamiyor, "#" + DestFile + "# " + code.ToString() + ", " + hata.Message + ". " + StatusDescription, null, LogType.Type.Error);
                else
                    SendLog(App.Library.Types.Logs.Type.FtpUzerineAktarimYapilamiyor, "#" + DestFile + "# " + code.ToString() + ", " + hata.Message + ". " + StatusDescription, null, LogType.Type.Error);
            }
            finally
            {
                // The source file is closed whether or not the upload succeeded.
                if (fs != null)
                    fs.Close();
            }
            return code;
        }
    }
}
