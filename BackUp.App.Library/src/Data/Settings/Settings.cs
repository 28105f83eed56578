/*
 * Keeps two JSON files beside the library assembly. BackUpFile.json lists watched folders with
 * their extensions and tracked files; Settings.json holds the backup schedule and SQL connection
 * data. Each class guards its own file with its own static lock object. Settings runs
 * Licence.Control on each read and write to get the hardware key: the SQL fields are stored
 * through EncrptAES and read back through DecriptAES under that key. GetSetting merges schedule
 * fields fetched from the web service into the local file and posts a log entry back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;

namespace BackUp.App.Library.Data.Settings
{
    public static class BackUpFile
    {
        private static object locker_file = new object();

        /// <summary>
        /// Throws if BackUpFile.json is missing. An empty file or the JSON literal null yields null
        /// rather than an empty list.
        /// </summary>
        public static List<BackUp.App.Library.Domain.BackUpFile> Get()
        {
            string settingsFileData = "";
            //C# code for accessing the folder path
            string packageFolder = System.IO.Path.GetDirectoryName(
            System.Reflection.Assembly.GetAssembly(typeof(Settings)).Location);
            // From file location to string
            lock (locker_file)
            {
                // Replace strips a "file:\\" prefix if the location carries one.
                StreamReader reader = File.OpenText(packageFolder.Replace("file:\\", "") + "\\BackUpFile.json");
                settingsFileData = reader.ReadToEnd();
                reader.Dispose();
            }

            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<BackUp.App.Library.Domain.BackUpFile>>(settingsFileData);
        }

        public static void Set(IList<BackUp.App.Library.Domain.BackUpFile> backUpFiles)
        {
            lock (locker_file)
            {
                //C# code for accessing the folder path
                string packageFolder = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetAssembly(typeof(Settings)).Location);
                // From file location to string
                string settingsObjectData = Newtonsoft.Json.JsonConvert.SerializeObject(backUpFiles);
                // Overwrites the whole file with the serialized list.
                File.WriteAllText(packageFolder.Replace("file:\\", "") + "\\BackUpFile.json", settingsObjectData);
            }
        }

        /// <summary>
        /// Adds or updates one tracked file under every watched folder that matches its directory,
        /// then saves the whole list.
        /// </summary>
        public static void AddFile(string Folder, string FullPath, bool Transfer, DateTime? TransferDate, DateTime DateModified)
        {

            // Removes "\" plus the file name to get the directory; for example, C:\Data\Docs\a.txt
            // gives C:\Data\Docs. Every occurrence of that text is removed, not only the last.
            string FilePath = FullPath.Replace("\\" + System.IO.Path.GetFileName(FullPath), "");
            List<BackUp.App.Library.Domain.BackUpFile> backUpFiles = Get();

            foreach (var item in backUpFiles)
            {
                // The first segment of Folder is dropped and the rest is appended to FolderPath.
                // For example, Folder "Data\Docs" matches FolderPath "C:\Data", since "C:\Data" +
                // "\Docs" equals C:\Data\Docs; a Folder without a backslash must match FolderPath
                // exactly.
                if (FilePath == item.FolderPath + (Folder.Split('\\').Length == 1 ? "" : @"\" + Folder.Replace(Folder.Split('\\').FirstOrDefault() + @"\", "")))
                {
                    if (item.Files != null)
                    {
                        // An existing entry with the same path is updated in place; only the first
                        // match changes.
                        if (item.Files.Where(P => P.FilePath == FullPath).Count() > 0)
                        {
                            item.Files.Where(P => P.FilePath == FullPath).ToList()[0].Transfer = Transfer;
                            item.Files.Where(P => P.FilePath == FullPath).ToList()[0].TransferDate = TransferDate;
                            item.Files.Where(P => P.FilePath == FullPath).ToList()[0].DateModified = DateModified;
                        }
                        else
                        {
                            // Paths containing "~" are never added as new entries, though an
                            // existing entry with such a path is still updated above.
                            if (!FullPath.Contains("~"))
                                item.Files.Add(new BackUp.App.Library.Domain.Files() { FilePath = FullPath, Transfer = Transfer, TransferDate = TransferDate, DateModified = DateModified });
                        }
                    }
                    else
                    {
                        if (item.Files == null)
                            item.Files = new List<BackUp.App.Library.Domain.Files>();

                        if (!FullPath.Contains("~"))
                            item.Files.Add(new BackUp.App.Library.Domain.Files() { FilePath = FullPath, Transfer = Transfer, TransferDate = TransferDate, DateModified = DateModified });
                    }
                }
            }

            // Writes the list back even when no folder matched.
            Set(backUpFiles);
        }

        /// <summary>
        /// Returns the comma-split Extension list of the folder whose FolderPath equals FilePath
        /// exactly; the last match wins. Spaces are kept, so "txt, doc" gives "txt" and " doc".
        /// When nothing matches or any error occurs (a null Extension included), it returns the
        /// single entry "000".
        /// </summary>
        public static string[] FileExtension(string FilePath)
        {
            string[] file = null;
            try
            {
                List<BackUp.App.Library.Domain.BackUpFile> backUpFiles = Get();

                foreach (var item in backUpFiles)
                {
                    if (FilePath == item.FolderPath)
                    {
                        file = item.Extension.Split(',');
                    }
                }
            }
            catch (Exception)
            {


            }

            if (file == null)
            {
                file = new string[1];
                file[0] = "000";
            }



            return file;
        }
    }

    public static class Settings
    {
        /// <summary>
        /// Serializes reads and writes of Settings.json within Get and Set.
        /// </summary>
        private static object locker = new object();
        
        /// <summary>
        /// Read once when the class is first used, falling back to a built-in default. Every
        /// service call here appends a relative path such as "settings/get", so the value needs a
        /// trailing slash.
        /// </summary>
        public static string Secure_Url = System.Configuration.ConfigurationManager.AppSettings["Secure_Url"] ?? "https://api.vendor.example/api/";

   

        /// <summary>
        /// Any failure is logged and the settings object is still returned. Before deserialization
        /// that is a new default object; after it, an object whose SQL fields may be only partly
        /// converted.
        /// </summary>
        public static BackUp.App.Library.Domain.Settings Get()
        {

            BackUp.App.Library.Domain.Settings settings = new Domain.Settings();

            try
            {
                string settingsFileData = "";
                lock (locker)
                {


                    Licence _Licence = new Licence();
                    string m = "";
                    // The licence hardwareKey arrives in EncrptAES form and is passed through
                    // DecriptAES to key the SQL fields. A failed licence check leaves it null.
                    BackUp.App.Library.Domain.Licence.Licence _licence = _Licence.Control(ref m);
                    string hardwarekey = Library.DecriptAES(_licence.hardwareKey, "AES_KEY_PLACEHOLDER");
                    settingsFileData = File.ReadAllText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "Settings.json");

                    settings = Newtonsoft.Json.JsonConvert.DeserializeObject<BackUp.App.Library.Domain.Settings>(settingsFileData);
                    settings.sqlPassword = Library.DecriptAES(settings.sqlPassword, hardwarekey);
                    settings.sqlServerAddress = Library.DecriptAES(settings.sqlServerAddress, hardwarekey);
                    settings.sqlUserName = Library.DecriptAES(settings.sqlUserName, hardwarekey);
                    // The returned hardwareKey is the licence's stored EncrptAES form, not the
                    // plain value used above.
                    settings.licenceKey = _licence.licenceKey;
                    settings.hardwareKey = _licence.hardwareKey;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry("BackUp.Library", "Settings / Get " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }


            return settings;
        }

        /// <summary>
        /// Changes the object passed in: afterwards its SQL fields hold EncrptAES output and its
        /// hardwareKey holds the DecriptAES form. Returns true once the file is written; a failed
        /// write throws instead of returning false.
        /// </summary>
        public static bool Set(BackUp.App.Library.Domain.Settings setting)
        {
            lock (locker)
            {
                bool ctrl = false;

                Licence _Licence = new Licence();
                string m = "";
                BackUp.App.Library.Domain.Licence.Licence _licence = _Licence.Control(ref m);
                string hardwarekey = Library.DecriptAES(_licence.hardwareKey, "AES_KEY_PLACEHOLDER");
                setting.sqlPassword = Library.EncrptAES(setting.sqlPassword, hardwarekey);
                setting.sqlServerAddress = Library.EncrptAES(setting.sqlServerAddress, hardwarekey);
                setting.sqlUserName = Library.EncrptAES(setting.sqlUserName, hardwarekey);
                string settingsObjectData = Newtonsoft.Json.JsonConvert.SerializeObject(setting);
                File.WriteAllText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "Settings.json", settingsObjectData);
                ctrl = true;

                string m1 = "";
                // Control runs again so the upload to settings/update carries the licence key and
                // hardware key. The SQL fields sent are still in EncrptAES form.
                BackUp.App.Library.Domain.Licence.Licence _licence1 = new Licence().Control(ref m1);
                setting.hardwareKey = Library.DecriptAES ( _licence1.hardwareKey, "AES_KEY_PLACEHOLDER");
                setting.licenceKey = _licence1.licenceKey;
                ApiRequest Apirequest = new ApiRequest();
                // The reply is not inspected; the method returns true whatever it holds.
                BackUp.App.Library.Domain.ApiResult result = Apirequest.Rest<BackUp.App.Library.Domain.ApiResult>(setting,
                    BackUp.App.Library.Data.Settings.Settings.Secure_Url + "settings/update", HttpMethod.Post);

                return ctrl;
            }
        }

   

        /// <summary>
        /// Fetches the server copy for the given keys from settings/get. When that copy differs, it
        /// is merged into the local settings, saved, and reported to the service. Returns the local
        /// settings, updated or not; errors are logged and the last local copy is returned.
        /// </summary>
        public static BackUp.App.Library.Domain.Settings GetSetting(BackUp.App.Library.Domain.ApiPostData lisans)
        {
            BackUp.App.Library.Domain.Settings local = Data.Settings.Settings.Get();
            BackUp.App.Library.Domain.Settings setting = Data.Settings.Settings.Get();

            try
            {
                BackUp.App.Library.Domain.Credential credential = new BackUp.App.Library.Domain.Credential();
                credential.hardwareKey = lisans.hardwareKey;
                credential.licenceKey = lisans.licenceKey.ToString();
                ApiRequest Apirequest = new ApiRequest();
                BackUp.App.Library.Domain.ApiResult result = Apirequest.Rest<BackUp.App.Library.Domain.ApiResult>(credential, Secure_Url + "settings/get", HttpMethod.Post);
                setting = Newtonsoft.Json.JsonConvert.DeserializeObject<BackUp.App.Library.Domain.Settings>(result.result.ToString());
                if (setting != null)
                {
                    // Skips a null or Guid.Empty server guid.
                    if (setting.guid != null && setting.guid.ToString() != "{00000000-0000-0000-0000-000000000000}" && setting.guid.ToString() != "00000000-0000-0000-0000-000000000000")
                    {
                        // The guid works as a change marker: an equal guid means nothing is saved.
                        // Only the daily schedule, the local backup paths and the ftp/cloudFtp
                        // flags are copied; SQL connection data, FTP credentials and database stay
                        // local.
                        if (local.guid != setting.guid && setting.id > 0)
                        {
                            local.cloudFtp = setting.cloudFtp;
                            local.fridayActive = setting.fridayActive;
                            local.fridayTime = setting.fridayTime;
                            local.fridayTime2 = setting.fridayTime2;
                            local.ftp = setting.ftp;
                            local.localBackUpPath1 = setting.localBackUpPath1;
                            local.localBackUpPath2 = setting.localBackUpPath2;
                            local.localBackUpPath3 = setting.localBackUpPath3;
                            local.mondayActive = setting.mondayActive;
                            local.mondayTime = setting.mondayTime;
                            local.mondayTime2 = setting.mondayTime2;
                            local.saturdayActive = setting.saturdayActive;
                            local.saturdayTime = setting.saturdayTime;
                            local.saturdayTime2 = setting.saturdayTime2;
                            local.sundayActive = setting.sundayActive;
                            local.sundayTime = setting.sundayTime;
                            local.sundayTime2 = setting.sundayTime2;
                            local.thursdayActive = setting.thursdayActive;
                            local.thursdayTime = setting.thursdayTime;
                            local.thursdayTime2 = setting.thursdayTime2;
                            local.tuesdayActive = setting.tuesdayActive;
                            local.tuesdayTime = setting.tuesdayTime;
                            local.tuesdayTime2 = setting.tuesdayTime2;
                            local.wednesdayActive = setting.wednesdayActive;
                            local.wednesdayTime = setting.wednesdayTime;
                            local.wednesdayTime2 = setting.wednesdayTime2;

                            // Set converts the SQL fields of local in place through EncrptAES, so
                            // local is re-read through Get to return plain values.
                            BackUp.App.Library.Data.Settings.Settings.Set(local);
                            local = Data.Settings.Settings.Get();

                            // Records on the service that the backup settings were changed from
                            // the web side; the reply is not used.
                            BackUp.App.Library.Domain.ApiPostData licence = new Domain.ApiPostData();
                            licence.Url = "log/insert";
                            licence.hardwareKey = lisans.hardwareKey;
                            licence.licenceKey = lisans.licenceKey;
                            licence.code = BackUp.App.Library.Types.Logs.Type.YedeklemeAyarlarinizWebOfisUzerindenDegistirildi;
                            licence.contentType = BackUp.App.Library.Types.LogType.Type.Log;
                            ApiRequest Apirequest1 = new ApiRequest();
                            BackUp.App.Library.Domain.ApiResult result1 = Apirequest1.Rest<BackUp.App.Library.Domain.ApiResult>(licence, Secure_Url + "log/insert", HttpMethod.Post);
                        }

                    }
                    
                    
                }
            }
            catch (Exception ex)
            {

                System.Diagnostics.EventLog.WriteEntry("BackUp.Library", "Settings / GetSettings " + ex.Message, System.Diagnostics.EventLogEntryType.Error);

            }

            return local;



        }
    }
}
