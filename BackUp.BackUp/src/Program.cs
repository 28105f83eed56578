/*
 * Runs one SQL Server backup cycle and then exits. It checks the licence, warns when a removable
 * drive is low on space, and backs up every database not on the exclusion list into a folder named
 * after the current minute. It then zips that folder, copies the archive to up to two extra
 * folders, starts BackUp.Online.exe to upload it, deletes the dated folder and trims old archives.
 * Progress is stored in the shared settings record through backUpStatus and reported to the web
 * API through SendLog, which needs lisans and HardwareKey to be assigned first.
 */
using BackUp.App.Library;
using BackUp.App.Library.Data;
using BackUp.App.Library.Data.Settings;
using BackUp.App.Library.Domain;
using BackUp.App.Library.Domain.Licence;
using BackUp.App.Library.Types;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using File = System.IO.File;
using Types = BackUp.App.Library.Types;

namespace BackUp.BackUp
{
    /// <summary>
    /// Console program whose Main runs the backup cycle once; the static fields hold the licence
    /// and key that SendLog attaches to each log entry.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Win32 calls used to hide this process's console window while the backup runs.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        #region Variables
        /// <summary>
        /// nCmdShow values for ShowWindow: 0 hides the window and 5 shows it.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        /// <summary>
        /// Lowercased decrypted hardware key, assigned in Main and sent with each log; while it is
        /// unassigned, logs carry null.
        /// </summary>
        public static string HardwareKey;
        /// <summary>
        /// Licence returned by Licence.Control; its status decides whether the backup runs, and its
        /// licenceKey identifies this client to the API.
        /// </summary>
        public static App.Library.Domain.Licence.Licence lisans;

        #endregion


        static void Main(string[] args)
        {

            // The licence is read outside any try block, so a failure here ends the process with
            // an unhandled exception rather than an event-log entry.
            App.Library.Data.Licence Licence = new App.Library.Data.Licence();
            string errorMessage = "";
            lisans = Licence.Control(ref errorMessage);


            try
            {

                // Decrypts and lowercases the hardware key before any SendLog call in this method,
                // because every log carries it.
                HardwareKey = Library.DecriptAES(lisans.hardwareKey, "AES_KEY_PLACEHOLDER").ToLower();

                // Checks only removable drives that are ready; a drive without media reports
                // IsReady as false and is skipped, since reading its free space would throw.
                foreach (var item in HardwareInfo.getDiskSpace().Where(P => P.DriveType == DriveType.Removable))
                {
                    if (item.IsReady)
                    {
                        // Integer division turns bytes into whole mebibytes. For example,
                        // 520,093,696 / 1,048,576 = 496, which is below 500, so it is logged. The
                        // warning is only logged and the backup still goes ahead; one warning is
                        // sent per low drive.
                        if ((item.AvailableFreeSpace / 1048576) < 500)//Bos alan 500 megabayttan azsa 
                        {

                            SendLog(Types.Logs.Type.YedeklemeBaslatilamiyorDiskAlaninizYetersiz, "Yedekleme başlatılamıyor disk alanınız yetersiz", "Yedekleme başlatılamıyor disk alanınız yetersiz", Types.LogType.Type.Error);



                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from the key decryption or the drive check go only to the Windows event
                // log, and the backup continues in the next block.
                EventLog.WriteEntry("BackUp.BackUp", ex.Message);
            }
            // Every outcome of this block ends the process with exit code 0 through one of the
            // finally blocks below.
            try
            {

                // Folder of this executable; BackUp.Online.exe is later started from the same
                // folder.
                string exePath = System.IO.Path.GetDirectoryName(
                   Assembly.GetAssembly(typeof(Program)).Location);
                var handle = GetConsoleWindow();
                // Hide
                ShowWindow(handle, SW_HIDE);

                // Stamp in day.month.year.hour.minute form that names both the dated .BAK folder
                // and the zip archive. Two runs within the same minute share these names, and the
                // second archive creation then fails because ZipFile.CreateFromDirectory does not
                // overwrite an existing file.
                string date = DateTime.Now.ToString("dd.MM.yyyy.HH.mm");

                string oldLocalPath = "";

                // Only an active licence runs the backup; any other status prints a console
                // message and exits.
                if (lisans.status == Types.DbType.Type.Active)
                {
                    // Marks the shared settings as taking the SQL backup before any work starts,
                    // so the stored status reflects this run.
                    var settings = global::BackUp.App.Library.Data.Settings.Settings.Get();
                    settings.backUpStatus = (int)Types.BackUpStatusType.Type.SqlYedekAliniyor;
                    global::BackUp.App.Library.Data.Settings.Settings.Set(settings);



                    // Re-reads the settings just saved and keeps the base folder in oldLocalPath,
                    // which the retention step scans for old archives.
                    settings = global::BackUp.App.Library.Data.Settings.Settings.Get();
                    oldLocalPath = settings.localBackUpPath1;


                    // Works inside a per-run subfolder: base D:\Yedek becomes D:\Yedek\{stamp}\.
                    // The trailing backslash lets the T-SQL batch append a database name directly.
                    settings.localBackUpPath1 = settings.localBackUpPath1 + "\\" + date + "\\";

                    if (!Directory.Exists(settings.localBackUpPath1))
                    {
                        Directory.CreateDirectory(settings.localBackUpPath1);
                    }




                    // Comma-separated SQL string literals naming the databases to skip; the four
                    // system databases are always in it.
                    string istisnaDataBaseler = "'master','tempdb','model','msdb'";

                    // settings.dataBase holds further names to exclude, not to include. For
                    // example, "Shop,Log" yields 'master','tempdb','model','msdb','Shop','Log'.
                    // Items are not trimmed, so "Shop, Log" excludes ' Log' with its leading
                    // space.
                    if (!string.IsNullOrEmpty(settings.dataBase))
                    {
                        foreach (var item in settings.dataBase.Split(','))
                        {
                            // Doubling single quotes keeps a name such as O'Brien a valid literal,
                            // 'O''Brien', inside the IN list.
                            istisnaDataBaseler += ",'" + item.Replace("'", "''") + "'";
                        }
                    }


                    // Reads the names of the databases about to be backed up; this result only
                    // feeds the start log message.
                    var dataTableCommands = "SELECT name FROM master.dbo.sysdatabases WHERE name not IN(" + istisnaDataBaseler + ")";

                    var tableConnection = new SqlConnection();
                    // SQL authentication string built from the stored server, user name and
                    // password, connecting to master.
                    tableConnection.ConnectionString = "Data Source=" + settings.sqlServerAddress + ";Initial Catalog=master;User Id=" + settings.sqlUserName + ";Password=" + settings.sqlPassword;

                    var dbTable = new DataTable();

                    // The using blocks dispose the connection, command and reader even if loading
                    // fails.
                    using (var connection = new SqlConnection(tableConnection.ConnectionString))
                    {
                        using (var tableCommand = new SqlCommand(dataTableCommands, connection))
                        {
                            connection.Open();
                            // A CommandTimeout of 0 lets the query run without a time limit.
                            tableCommand.CommandTimeout = 0;
                            using (var reader = tableCommand.ExecuteReader())
                            {
                                dbTable.Load(reader);
                            }

                            connection.Close();
                        }
                    }


                    // Names are joined with a trailing comma, for example "Shop,Log,", for the log
                    // text only.
                    string dataBaseNames = "";

                    foreach (DataRow row in dbTable.Rows)
                    {
                        dataBaseNames = dataBaseNames + row[0].ToString() + ",";
                    }
                    SendLog(Types.Logs.Type.YedeklemeBaslatiliyor, "Yedekleme başlatılıyor (" + dataBaseNames + ")", "Yedekleme başlatılıyor.(" + dataBaseNames + ")", Types.LogType.Type.Process);
                    // One T-SQL batch walks a cursor over the same exclusion filter and backs up
                    // each remaining database in turn. It reuses istisnaDataBaseler, so the cursor
                    // applies the same filter as the list logged above.
                    var execCommands = "DECLARE @name VARCHAR(50) ";
                    execCommands = execCommands + "DECLARE @path VARCHAR(256) ";
                    execCommands = execCommands + "DECLARE @fileName VARCHAR(256) ";
                    execCommands = execCommands + "DECLARE db_cursor CURSOR FOR ";
                    execCommands = execCommands + "SELECT name ";
                    execCommands = execCommands + "FROM master.dbo.sysdatabases ";
                    execCommands = execCommands + "WHERE name not IN(" + istisnaDataBaseler + ") ";
                    execCommands = execCommands + "OPEN db_cursor ";
                    execCommands = execCommands + "FETCH NEXT FROM db_cursor INTO @name ";
                    execCommands = execCommands + "WHILE @@FETCH_STATUS = 0 ";
                    execCommands = execCommands + "BEGIN ";
                    // The folder is embedded as a literal with its quotes doubled, and the
                    // database name is appended, giving for example D:\Yedek\{stamp}\Shop.BAK.
                    execCommands = execCommands + "SET @fileName = '" + settings.localBackUpPath1.Replace("'", "''") + "' + @name+'.BAK' ";
                    // BACKUP DATABASE writes the file on the SQL Server host, so this path must
                    // exist and be writable there. The folder created above matches it only when
                    // the server runs on this machine or sees the same path.
                    execCommands = execCommands + "BACKUP DATABASE @name TO DISK = @fileName ";
                    execCommands = execCommands + "FETCH NEXT FROM db_cursor INTO @name ";
                    execCommands = execCommands + "END ";
                    execCommands = execCommands + "CLOSE db_cursor ";
                    execCommands = execCommands + "DEALLOCATE db_cursor ";

                    // A separate connection with the same connection string runs the backup batch,
                    // and CommandTimeout 0 below removes the time limit for long backups.
                    var commandConnection = new SqlConnection();
                    commandConnection.ConnectionString = "Data Source=" + settings.sqlServerAddress + ";Initial Catalog=master;User Id=" + settings.sqlUserName + ";Password=" + settings.sqlPassword;

                    SqlCommand command = new SqlCommand(execCommands, commandConnection);
                    command.CommandType = CommandType.Text;

                    command.CommandTimeout = 0;

                    try
                    {
                        // Everything from opening the connection through zipping falls under the
                        // catch below. Any failure there logs a general backup error and skips the
                        // later steps.
                        command.Connection.Open();

                        command.ExecuteNonQuery();


                        // Reports the total size in bytes of the .BAK files in the dated folder to
                        // the API, under this licence key.
                        ApiRequest rq2 = new ApiRequest();
                        var backUpFileSize = new
                        {
                            licenceKey = lisans.licenceKey.ToString(),
                            filesize = GetDirectorySize(settings.localBackUpPath1).ToString()
                        };
                        rq2.Rest<ApiResult>(backUpFileSize, Secure_Url + "licence/LastBackUpFileSize", System.Net.Http.HttpMethod.Post);


                        // Stores the compressing status together with the archive name, which the
                        // upload program later receives as its first argument.
                        settings.backUpStatus = (int)Types.BackUpStatusType.Type.YedeklerSikistiriliyor;
                        settings.backUpFile = date + ".zip";
                        // Strips the \{stamp}\ suffix before saving, so the stored
                        // localBackUpPath1 stays the base folder for the next run. The suffix is
                        // put back right after saving, for the steps below.
                        settings.localBackUpPath1 = settings.localBackUpPath1.Replace("\\" + date + "\\", "");

                        global::BackUp.App.Library.Data.Settings.Settings.Set(settings);

                        settings.localBackUpPath1 = settings.localBackUpPath1 + "\\" + date + "\\";

                        SendLog(Types.Logs.Type.YedeklemeSqlSunucuTarafındaTamamlandi, "Yedekleme sql sunucu tarafında tamamlandı.", "Yedekleme sql sunucu tarafında tamamlandı.", Types.LogType.Type.Process);

                        SendLog(Types.Logs.Type.AlinanYedeklerSikistiriliyor, "Alınan yedekler sıkıştırılıyor.", "Alınan yedekler sıkıştırılıyor.", Types.LogType.Type.Process);

                        // Zips the contents of the dated folder, without the folder itself as a
                        // root entry, into the base folder. Removing "{stamp}\" from
                        // D:\Yedek\{stamp}\ leaves D:\Yedek\, so the archive is
                        // D:\Yedek\{stamp}.zip.
                        ZipFile.CreateFromDirectory(settings.localBackUpPath1, settings.localBackUpPath1.Replace(date + "\\", "") + date + ".zip", CompressionLevel.Optimal, false);

                        SendLog(Types.Logs.Type.AlinanBackuplarSikistirildi, "Alınan backuplar sıkıştırıldı.", "Sıkıştırma işlemi tamamlandı.", Types.LogType.Type.Process);

                        try
                        {
                            // Copies the archive to the optional second and third folders when
                            // they are set and exist. Both copies share one try, so if the first
                            // copy fails the second is not attempted. File.Copy without overwrite
                            // also fails when the target file already exists.
                            if (settings.localBackUpPath2 != null && settings.localBackUpPath2 != "" && Directory.Exists(settings.localBackUpPath2))
                            {
                                File.Copy(settings.localBackUpPath1.Replace(date + "\\", "") + date + ".zip", settings.localBackUpPath2 + @"\" + date + ".zip");
                            }

                            if (settings.localBackUpPath3 != null && settings.localBackUpPath3 != "" && Directory.Exists(settings.localBackUpPath3))
                            {
                                File.Copy(settings.localBackUpPath1.Replace(date + "\\", "") + date + ".zip", settings.localBackUpPath3 + @"\" + date + ".zip");
                            }
                        }
                        catch (Exception cx)
                        {
                            EventLog.WriteEntry("BackUp.BackUp", cx.Message);
                            SendLog(Types.Logs.Type.DigerDepalamaBirimlerineDosyalarKopyalanamiyor, "Diğer dopalama birimlerine dosyalar kopyalanamıyor", "Diğer dopalama birimlerine dosyalar kopyalanamıyor.", Types.LogType.Type.Process);
                        }

                        // Hands the archive to BackUp.Online.exe with <stamp>.zip as the first
                        // argument and the base folder as the second. For D:\Yedek the quoted
                        // argument is "D:\Yedek\\", which Windows argument parsing turns into
                        // D:\Yedek\, so the upload program can join the folder and the name
                        // directly. The process is started and not waited for.
                        try
                        {



                            // The folder goes in quotes, and its closing backslash is doubled so that it does not escape the quote.
                            Process.Start(exePath + @"\BackUp.Online.exe", date + ".zip" + " \"" + settings.localBackUpPath1.Replace(date + "\\", "").TrimEnd('\\') + "\\\\\"");
                        }
                        catch (Exception cx)
                        {
                            EventLog.WriteEntry("BackUp.BackUp", cx.Message);
                            SendLog(Types.Logs.Type.BulutaGondermeIslemiBaslatilamiyor, cx.Message, "Buluta gönderme işlemi başlatılamıyor.", Types.LogType.Type.Error);

                        }

                        try
                        {
                            // Here localBackUpPath1 is D:\Yedek\{stamp}\ and contains no
                            // "{stamp}.zip" text, so the Replace leaves it unchanged. The dated
                            // folder of .BAK files is deleted, while the zip in the base folder
                            // stays.
                            if (Directory.Exists(settings.localBackUpPath1.Replace(date + ".zip", "")))
                            {
                                DeleteDirectory(settings.localBackUpPath1.Replace(date + ".zip", ""));
                            }
                        }
                        catch (Exception cx)
                        {
                            // A failed delete is only logged, and retention still runs.
                            SendLog(Types.Logs.Type.KlasorlerSilinemiyor, cx.Message, "Klasörler silinemiyor.", Types.LogType.Type.Error);



                        }

                        // Retention counts archives, not days. All .zip files in the base folder,
                        // including the one just made, are sorted oldest first by creation time,
                        // and all but the newest sqlLocalBackUpDays are deleted.
                        try
                        {
                            //Oldest Files on Directory Delete


                            DirectoryInfo dinfo = new DirectoryInfo(oldLocalPath);

                            FileInfo[] Files = dinfo.GetFiles().Where(P => P.Extension == ".zip").OrderBy(p => p.CreationTime).ToArray();

                            var fileCounter = 0;


                            // For example, 10 archives with sqlLocalBackUpDays 7 gives 10 - 7 = 3,
                            // so the three oldest (counters 0 to 2) are deleted. With 7 or fewer
                            // archives, nothing is removed.
                            if (Files.Count() > settings.sqlLocalBackUpDays)
                            {
                                foreach (FileInfo file in Files)
                                {
                                    if (fileCounter < Files.Count() - settings.sqlLocalBackUpDays)
                                    {
                                        file.Delete();
                                    }

                                    fileCounter++;
                                }
                            }
                        }
                        catch (Exception cx)
                        {
                            EventLog.WriteEntry("BackUp.BackUp", cx.Message);
                            // The client text presents the configured count as a number of days.
                            SendLog(Types.Logs.Type.OtuzGündeneskiolanbackupdosyalarınızsilinemiyor, cx.Message, settings.sqlLocalBackUpDays + " Günden eski olan backup dosyalarınız silinemiyor", Types.LogType.Type.Error);



                        }
                        finally
                        {
                            // The run ends here with exit code 0, whether or not the copy, upload
                            // start, delete and retention steps succeeded.
                            Environment.Exit(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLog.WriteEntry("BackUp.BackUp", ex.Message);
                        // Logs failures from opening the connection, the backup batch, the size
                        // report or zipping; in these cases no upload is started.
                        SendLog(Types.Logs.Type.BirHataOlustuYedeklemeYapilamiyor, ex.Message, "Bir hata oluştu yedekleme yapılamıyor.", Types.LogType.Type.Error);


                    }
                    finally
                    {
                        // close connection
                        command.Connection.Close();
                        Environment.Exit(0);
                    }

                }
                else
                {
                    // Without an active licence nothing is backed up and nothing is sent to the
                    // API; the outer finally then exits.
                    Console.WriteLine("Lisansınız doğrulanamadı");

                }


            }
            catch (Exception ex)
            {
                // Catches failures before the backup batch, such as settings access, folder
                // creation or the database list query, and reports them as a general backup error.
                EventLog.WriteEntry("BackUp.BackUp", ex.Message);
                SendLog(Types.Logs.Type.BirHataOlustuYedeklemeYapilamiyor, ex.Message, "Bir hata oluştu yedekleme yapılamıyor.", Types.LogType.Type.Error);


            }
            finally
            {
                Environment.Exit(0);
            }

            Console.ReadLine();
        }
        /// <summary>
        /// Sums the byte lengths of the files directly inside path; subfolders are not searched,
        /// because Directory.GetFiles defaults to the top directory. For example, files of 300 and
        /// 200 bytes give 500.
        /// </summary>
        private static long GetDirectorySize(string path)
        {
            string[] files = Directory.GetFiles(path, "*.*");

            long size = 0;
            foreach (string name in files)
            {
                FileInfo info = new FileInfo(name);
                size += info.Length;
            }

            return size;
        }

        private byte[] bytes = new byte[8192];
        /// <summary>
        /// API base address from the app settings, with a built-in fallback when the key is
        /// missing. Endpoint paths are appended to it directly, so it must end with a slash.
        /// </summary>
        public static string Secure_Url = System.Configuration.ConfigurationManager.AppSettings["Secure_Url"] ?? "https://api.backup-service.example/api/";
        /// <summary>
        /// Posts one log entry to the API's log/insert endpoint with the licence key and hardware
        /// key attached. It reads lisans, so it must not run before Main has assigned it.
        /// </summary>
        public static void SendLog(Types.Logs.Type Code, string Content, string ClientComment, Types.LogType.Type Type)
        {
            ApiPostData postData = new ApiPostData();

            postData.content = Content;
            postData.contentType = Type;
            postData.hardwareKey = HardwareKey;
            postData.licenceKey = lisans.licenceKey;
            postData.clientContent = ClientComment;
            postData.Url = "log/insert";
            postData.code = Code;



            ApiRequest rq = new ApiRequest();
            rq.Rest<ApiResult>(postData, Secure_Url+"log/insert", System.Net.Http.HttpMethod.Post);

        }
        /// <summary>
        /// Deletes a folder tree depth first. Each file's attributes are reset to Normal so
        /// read-only files can be deleted, subfolders are emptied recursively, and only then is the
        /// empty folder removed without recursion.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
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
    }
}
