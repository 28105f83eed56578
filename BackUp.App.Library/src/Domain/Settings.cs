/*
 * Shape of Settings.json and of the settings exchanged with the web service. It holds per-day
 * backup times, local backup paths, SQL and FTP connection data, and backup flags.
 */
using System;

namespace BackUp.App.Library.Domain
{
    public class Settings
    {
        public int id { get; set; }
        /// <summary>
        /// Overwritten from the licence on each Settings.Get, whatever the file holds.
        /// </summary>
        public string hardwareKey { get; set; }
        public Guid licenceKey { get; set; }
        /// <summary>
        /// Each day has an Active flag and up to two nullable times, for example mondayActive with
        /// mondayTime and mondayTime2. GetSetting copies all three for each day from the server
        /// copy.
        /// </summary>
        public TimeSpan? mondayTime { get; set; }
        public TimeSpan? mondayTime2 { get; set; }
        public TimeSpan? tuesdayTime { get; set; }
        public TimeSpan? tuesdayTime2 { get; set; }
        public TimeSpan? wednesdayTime { get; set; }
        public TimeSpan? wednesdayTime2 { get; set; }
        public TimeSpan? thursdayTime { get; set; }
        public TimeSpan? thursdayTime2 { get; set; }
        public TimeSpan? fridayTime { get; set; }
        public TimeSpan? fridayTime2 { get; set; }
        public TimeSpan? saturdayTime { get; set; }
        public TimeSpan? saturdayTime2 { get; set; }
        public TimeSpan? sundayTime { get; set; }
        public TimeSpan? sundayTime2 { get; set; }
        public Nullable<int> userID { get; set; }
        public string localBackUpPath1 { get; set; }
        public string localBackUpPath2 { get; set; }
        public string localBackUpPath3 { get; set; }
        /// <summary>
        /// Change marker compared by GetSetting. A server copy with a different, non-empty guid and
        /// a positive id replaces the local schedule.
        /// </summary>
        public Guid? guid { get; set; }
        public bool mondayActive { get; set; }
        public bool tuesdayActive { get; set; }
        public bool wednesdayActive { get; set; }
        public bool thursdayActive { get; set; }
        public bool fridayActive { get; set; }
        public bool saturdayActive { get; set; }
        public bool sundayActive { get; set; }
        public bool sqlWindowsAuthentication { get; set; }
        /// <summary>
        /// On disk these three SQL fields hold EncrptAES output keyed by the licence hardware key.
        /// Settings.Get returns them after DecriptAES, and Settings.Set converts them back in
        /// place.
        /// </summary>
        public string sqlServerAddress { get; set; }
        public string sqlUserName { get; set; }
        public string sqlPassword { get; set; }
        public string signature { get; set; }
        public string dataBase { get; set; }
        public string ftpServer { get; set; }
        public string ftpUserName { get; set; }
        public string ftpPassword { get; set; }
        public bool ftp { get; set; }
        public bool cloudFtp { get; set; }
        public int backUpStatus { get; set; }
        public int sqlLocalBackUpDays { get; set; }
        public string backUpFile { get; set; }
        public int requestTimeforFileBackup { get; set; }
        public bool isGettingFileBackup { get; set; }

    }
}
