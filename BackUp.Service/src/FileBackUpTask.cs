/*
 * Runs as a Quartz job that uploads new or changed files from configured folders to the backup
 * server. It first checks a persisted busy flag, then posts the licence credential to
 * licence/isactive. If the licence call returns OK, it walks each configured folder recursively
 * with DirSearch and filters the paths by the entry's extension list and a fixed exe/dll/tmp
 * exclusion. It then sends each file that is not yet recorded or whose last write time differs
 * from the recorded one. Successful uploads are recorded through BackUpFile.AddFile, and failures
 * go to the Windows event log and to the server through SendLog.
 */
namespace BackUp.Service
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using BackUp.App.Library;
    using BackUp.App.Library.Data.Settings;
    using BackUp.App.Library.Domain;
    using BackUp.App.Library.Types;

    using Quartz;

    /// <summary>
    /// Quartz will not start a second run of this job while one is still executing; the persisted
    /// isGettingFileBackup flag adds a further guard kept with the settings.
    /// </summary>
    [DisallowConcurrentExecution]
    public class FileBackUpTask : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            // A true flag means a run is marked as in progress, so this run does nothing; the flag
            // is cleared at the end of a run or in the outer catch.
            var setting = BackUp.App.Library.Data.Settings.Settings.Get();
            if (setting.isGettingFileBackup == true)
                return;

            // The licence call runs before the try, so an exception from it leaves Execute without
            // touching the busy flag or sending a log. The stored hardware key is decrypted before
            // it is sent.
            var response_islicenceactive = new ApiRequest().Rest<ApiResult>(
                new Credential
                    {
                        hardwareKey = Library.DecriptAES(setting.hardwareKey, "AES_KEY_PLACEHOLDER"),
                        licenceKey = setting.licenceKey.ToString()
                    },
                Program.Secure_Url + "licence/isactive", HttpMethod.Post);
            try
            {
                // Any status other than OK skips the whole backup without logging anything.
                if (response_islicenceactive.status == HttpStatusCode.OK)
                {
                    //dosya yedeklemaye davam et 
                    setting.isGettingFileBackup = true;
                    BackUp.App.Library.Data.Settings.Settings.Set(setting);
                    setting = BackUp.App.Library.Data.Settings.Settings.Get();

                    // Each entry carries a folder path, an extension list, a revision count and a
                    // record of sent files (FilePath, DateModified), which may be null.
                    var filebackups = BackUp.App.Library.Data.Settings.BackUpFile.Get();
                    foreach (var backupfile in filebackups)
                    {
                        // An empty extension list is treated as every file.
                        if (backupfile.Extension == "")
                            backupfile.Extension = "*";

                        if (Directory.Exists(backupfile.FolderPath))
                        {
                            #region Dosyalar çekilir

                            // Collects paths from the folder and all its subfolders; DirSearch
                            // logs a folder it cannot read and returns the paths gathered so far
                            // for it, so the entry is not abandoned.
                            var files = DirSearch(backupfile.FolderPath, setting.hardwareKey, setting.licenceKey);
                            
                            #endregion

                                             
                            #region Uygun olmayan dosyalar çıkarılır.

                            // Rebuilds the extension list without the excluded types, each kept
                            // entry followed by a comma: for example "PDF,exe,docx" becomes
                            // "pdf,docx," and "*" becomes "*,".
                            backupfile.Extension = backupfile.Extension.ToLower(); // küçük harfe çevir
                            string ext = "";
                            var filterFileExcludeList = "exe,dll,tmp";
                            for (int i = 0; i < backupfile.Extension.Split(',').Length; i++)
                            {
                                if (filterFileExcludeList.Split(',').Where(p => p == backupfile.Extension.Split(',')[i]).Count() == 0)
                                    ext = ext + backupfile.Extension.Split(',')[i] + ",";
                            }

                           
                            backupfile.Extension = ext;
                            // A path is dropped when its extension matches no listed entry, unless
                            // the list is exactly "*,", which keeps everything. It is also dropped
                            // when it is an exe, dll or tmp file. Each entry gets a leading dot
                            // and is compared without regard to case.
                            for (int i = 0; i < files.Count; i++)
                            {
                                if (backupfile.Extension.Split(',').Where(P => "." + P.ToLower() == Path.GetExtension(files[i]).ToLower() || backupfile.Extension == "*,").Count() == 0
                                    || filterFileExcludeList.Split(',').Where(P => "." + P == Path.GetExtension(files[i]).ToLower()).Count() > 0)
                                {
                                    // Removing shifts the next path into slot i, so the index is
                                    // stepped back to check that slot again.
                                    files.Remove(files[i]);
                                    i--;
                                }
                            }
                            #endregion
                            
                            foreach (var itemfiles in files)
                            {
                                // Each file has its own try, so a read or upload failure is logged
                                // and the loop moves on to the next file.
                                try
                                {
                                    #region Dosyaları Gönderilir

                                    // The last write time is sent with the file and stored as
                                    // DateModified; later runs compare against it to detect a
                                    // change.
                                    var Datetime = File.GetLastWriteTime(itemfiles);
                                    // Files with no extension and paths containing a tilde are
                                    // never sent.
                                    if (Path.GetExtension(itemfiles) != "" & !(itemfiles.Contains("~")))
                                    {
                                        // A null record means nothing from this folder has been
                                        // sent yet, so every file goes straight to upload in the
                                        // else branch.
                                        if(backupfile.Files != null)
                                        {
                                            //gönderilen bir dosya ise
                                            if (backupfile.Files.Where(P => P.FilePath == itemfiles).Count() > 0)
                                            {
                                                //dosyanın değiştirilip değiştirilmediğine bak
                                                if (Datetime != backupfile.Files.Where(P => P.FilePath == itemfiles).FirstOrDefault().DateModified)
                                                { 
                                                    //değiştirilmiş dosya tekrar gönderilecek
                                                   
                                                    var fileName = backupfile.FolderPath.Split('\\').LastOrDefault() + itemfiles.Replace("\\" + Path.GetFileName(itemfiles), "").Replace(backupfile.FolderPath, "");                                              

                                                    // fileName is the folder's last segment plus the
                                                    // file's directory relative to the folder. With
                                                    // folder C:\Data\Docs and file
                                                    // C:\Data\Docs\Sub\a.txt it is Docs\Sub, and a file
                                                    // directly in the folder gives Docs. Only a true
                                                    // result from BackUpFile records the upload.
                                                    if (ApiRequest.BackUpFile(Datetime, setting, itemfiles, fileName, File.ReadAllBytes(itemfiles), backupfile.RevisionCount))
                                                    {
                                                        //gönderilen dosya database yazıldı
                                                        BackUp.App.Library.Data.Settings.BackUpFile.AddFile(fileName, itemfiles, true, System.DateTime.Now, Datetime);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                //dosya daha once gönderilmemiş ise                                            
                                                var fileName = backupfile.FolderPath.Split('\\').LastOrDefault() + itemfiles.Replace("\\" + Path.GetFileName(itemfiles), "").Replace(backupfile.FolderPath, "");
                                                
                                              

                                                    // A path missing from the record is sent as new and
                                                    // recorded only when the upload succeeds.
                                                    if (ApiRequest.BackUpFile(Datetime, setting, itemfiles, fileName, File.ReadAllBytes(itemfiles), backupfile.RevisionCount))
                                                    {
                                                        BackUp.App.Library.Data.Settings.BackUpFile.AddFile(fileName, itemfiles, true, System.DateTime.Now, Datetime);
                                                    }

                                                
                                            }
                                        }
                                        else
                                        {
                                            //seçilen dosyalardan herhangi bire dosya yedeklenmemiş ise
                                          
                                                var fileName = backupfile.FolderPath.Split('\\').LastOrDefault() + itemfiles.Replace("\\" + Path.GetFileName(itemfiles), "").Replace(backupfile.FolderPath, "");
                                                // The whole file is read into memory before the
                                                // upload call.
                                                var file = File.ReadAllBytes(itemfiles);

                                                if (ApiRequest.BackUpFile(Datetime, setting, itemfiles, fileName,file, backupfile.RevisionCount))
                                                {
                                                    BackUp.App.Library.Data.Settings.BackUpFile.AddFile(fileName, itemfiles, true, System.DateTime.Now, Datetime);
                                                }

                                                
                                            
                                        }
                                        
                                    }

                                    #endregion
                                }
                                catch (System.Exception HATA)
                                {
                                    // Logged under the same code as a missing folder, with the
                                    // exception message as both the content and the client text.
                                    EventLog.WriteEntry("BackUp.Service", "FileBackUpTimerEvent : " + HATA.Message, EventLogEntryType.Error);
                                    SendLog(Library.DecriptAES(setting.hardwareKey, "AES_KEY_PLACEHOLDER"), setting.licenceKey, BackUp.App.Library.Types.Logs.Type.BelirtilenKlasorDosyaYedeklemeIcinKullanilamiyor, HATA.Message, HATA.Message, BackUp.App.Library.Types.LogType.Type.Error);
                                }
                            }
                        }
                        else
                        {
                            // A missing folder is reported to the server and the next entry is
                            // processed; no event log entry is written for it.
                            SendLog(Library.DecriptAES(setting.hardwareKey, "AES_KEY_PLACEHOLDER"), setting.licenceKey, BackUp.App.Library.Types.Logs.Type.BelirtilenKlasorDosyaYedeklemeIcinKullanilamiyor, backupfile.FolderPath + " dosya yolu bulunamıyor.", backupfile.FolderPath + " dosya yolu bulunamıyor.", BackUp.App.Library.Types.LogType.Type.Error);
                        }
                    }
                    //işlemler bitti
                    setting.isGettingFileBackup = false;
                    // Clearing the flag after all entries lets the next scheduled run proceed.
                    BackUp.App.Library.Data.Settings.Settings.Set(setting);
                }
            }
            catch (System.Exception HATA)
            {
                // Resetting the flag here keeps an error from leaving later runs stopped at the
                // busy check.
                setting.isGettingFileBackup = false;
                BackUp.App.Library.Data.Settings.Settings.Set(setting);
                EventLog.WriteEntry("BackUp.Service", "FileBackUpTimerEvent : " + HATA.Message, EventLogEntryType.Error);
                SendLog(Library.DecriptAES(setting.hardwareKey, "AES_KEY_PLACEHOLDER"), setting.licenceKey, BackUp.App.Library.Types.Logs.Type.BelirtilenKlasorDosyaYedeklemeIcinKullanilamiyor, HATA.Message, HATA.Message, BackUp.App.Library.Types.LogType.Type.Error);
            }
        }

        /// <summary>
        /// Returns every file path under sDir, listing each directory's own files before descending
        /// depth first into its subdirectories. If listing sDir fails, the error is logged and the
        /// paths gathered so far for sDir are returned, so an unreadable subfolder loses only its
        /// own files.
        /// </summary>
        private static List<string> DirSearch(string sDir, string hardwareKey, System.Guid LicenceKey)
        {
            var files = new List<string>();

            try
            {
                foreach (var f in Directory.GetFiles(sDir))
                {
                    files.Add(f);
                }
                foreach (var d in Directory.GetDirectories(sDir))
                {
                    var response = DirSearch(d, hardwareKey, LicenceKey);
                    files.AddRange(response);
                }
            }
            catch (System.Exception HATA)
            {
                SendLog(Library.DecriptAES(hardwareKey, "AES_KEY_PLACEHOLDER"), LicenceKey, BackUp.App.Library.Types.Logs.Type.BelirtilenKlasorDosyaYedeklemeIcinKullanilamiyor, HATA.Message,HATA.Message, BackUp.App.Library.Types.LogType.Type.Error);
            }
          
            return files;
        }
        #region log
        /// <summary>
        /// Posts one log record to the log/insert endpoint and ignores the result. HardwareKey is
        /// expected in decrypted form, and every caller in this class decrypts it first.
        /// </summary>
        public static void SendLog(string HardwareKey, System.Guid LicenceKey, BackUp.App.Library.Types.Logs.Type Code, string Content, string ClientComment, BackUp.App.Library.Types.LogType.Type Type)
        {
            ApiPostData _Log = new ApiPostData();

            _Log.content = Content;
            _Log.hardwareKey = HardwareKey;
            _Log.code = Code;
            _Log.licenceKey = LicenceKey;
            _Log.clientContent = ClientComment;
            _Log.Url = "log/insert";
            _Log.contentType = Type;
            new ApiRequest().Rest<ApiResult>(_Log, Program.Secure_Url + "log/insert", HttpMethod.Post);
        }
        #endregion
    }
}
