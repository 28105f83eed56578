/*
 * Windows service that, when started, hosts a small Web API and drives the local backup schedule
 * with two timers. OnStart opens an OWIN host at the SelfHost_Url app setting, loads the licence
 * and calls TimerBasla, which resumes unfinished work based on the stored backup status and starts
 * an eight-minute settings refresh timer. TimerBackUp then starts a one-minute timer that launches
 * BackUp.BackUp.exe when a configured weekday time is reached, and one settings refresh runs
 * immediately. The backups themselves run in separate executables next to this assembly. Failures
 * go to the Windows event log and, in some paths, to the server's log/insert endpoint.
 */
namespace BackUp.Service
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Http;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Timers;
    using System.Web.Http;

    using BackUp.App.Library;
    using Microsoft.Owin.Hosting;
    using Owin;

    using Domain = BackUp.App.Library.Domain;
    using Types = BackUp.App.Library.Types;

    internal partial class SelfHostService : ServiceBase
    {
        #region Başlama Bitiş
        /// <summary>
        /// Set at the start of every scheduler tick; most comparisons in that handler read hour and
        /// minute from this single value.
        /// </summary>
        public static DateTime now;

        public SelfHostService()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs the startup sequence outside the service control manager; OnStart does not read
        /// args, so null is accepted.
        /// </summary>
        public void OnDebug()
        {
            this.OnStart(null);
        }

        protected override void OnStart(string[] args)
        {
            // The host answers only api/values, routed to the Values controller's GetString
            // action; the returned handle is kept so OnStop can dispose it.
            this.webApp = WebApp.Start(System.Configuration.ConfigurationManager.AppSettings["SelfHost_Url"], app =>
            {
                var config = new HttpConfiguration();
                config.Routes.MapHttpRoute("Values", "api/values", new { controller = "Values", action = "GetString" });
                app.UseWebApi(config);
            });
            // The empty licence is replaced by whatever Control returns; the message it writes
            // into msg is not used here.
            SelfHostService.lisans = new Domain.Licence.Licence();
            var msg = "";
            SelfHostService.lisans = new BackUp.App.Library.Data.Licence().Control(ref msg);

            // Order: resume work and start the settings timer, start the scheduler timer, then
            // refresh settings once now instead of waiting eight minutes. The handler ignores its
            // null sender and args.
            SelfHostService.TimerBasla();
            SelfHostService.TimerBackUp();
            TimerElapsedEvent(null, null);
        }

        /// <summary>
        /// Disposes the web host only if OnStart created it.
        /// </summary>
        protected override void OnStop()
        {
            if (this.webApp != null)
                this.webApp.Dispose();
        }
        #endregion

        #region Fields
        private IContainer components = null;
        /// <summary>
        /// Handle to the OWIN host; null until OnStart has started it.
        /// </summary>
        private IDisposable webApp;

        /// <summary>
        /// Licence loaded at start; the timer handlers load their own copies instead of reading
        /// this one.
        /// </summary>
        public static Domain.Licence.Licence lisans;
        #endregion

        #region Timers
        /// <summary>
        /// Decides at start-up whether earlier work must be resumed, then starts the settings
        /// refresh timer even if that decision failed.
        /// </summary>
        private static void TimerBasla()
        {


            try
            {
                var msg = "";
                var _lisans = new BackUp.App.Library.Data.Licence().Control(ref msg);
                var _Settings = App.Library.Data.Settings.Settings.Get();
                // Status BulutUzerineAktariliyor means a cloud transfer was under way, so a retry
                // is logged to the server before the transfer is relaunched.
                if (_Settings.backUpStatus == (int)Types.BackUpStatusType.Type.BulutUzerineAktariliyor)
                {
                    SendLog(Library.DecriptAES(_lisans.hardwareKey, "AES_KEY_PLACEHOLDER"), _lisans.licenceKey, BackUp.App.Library.Types.Logs.Type.BulutUzerineAktarimYapilamadiTekrarDeneniyor, "Bulut üzerine aktarım yapılamadı 1 defa tekrar deneniyor." + "#" + _Settings.backUpFile + "#", "Bulut üzerine aktarım yapılamadı tekrar deneniyor.", Types.LogType.Type.Error);

                    // BackUp.Online.exe gets the backup file and the local path with a trailing
                    // slash, each quoted: file C:\b\x.zip and path D:\bk give the arguments
                    // "C:\b\x.zip" "D:\bk/".
                    Process.Start(Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location) + "\\BackUp.Online.exe", "\"" + _Settings.backUpFile + "\" \"" +_Settings.localBackUpPath1 + "/\"");
                }
                else if (_Settings.backUpStatus != (int)Types.BackUpStatusType.Type.Baslangic)
                {
                    // Any status except Baslangic launches BackUp.BackUp.exe without arguments;
                    // Baslangic launches nothing.
                    Process.Start(Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location) + "\\BackUp.BackUp.exe");
                }
            }
            catch (System.Exception HATA)
            {
                // Errors here only reach the event log, and the timer below is still created.
                EventLog.WriteEntry("BackUp.Service", HATA.Message);
            }

            // 480000 ms is eight minutes, so this timer's first refresh comes eight minutes after
            // start, which is why OnStart also calls the handler directly.
            var timer = new System.Timers.Timer { Interval = 480000, Enabled = true }; // 1000 = 1 sec
            timer.Elapsed += new ElapsedEventHandler(TimerElapsedEvent);
        }

        /// <summary>
        /// Reloads the licence, puts the licence key and decrypted hardware key into a request and
        /// hands it to Settings.GetSetting. A failure is written to the event log only, and the
        /// next tick tries again.
        /// </summary>
        private static void TimerElapsedEvent(object sender, ElapsedEventArgs e)
        {
            Domain.Licence.Licence lisans = new Domain.Licence.Licence();
            var _ApiPostData = new Domain.ApiPostData();
            try
            {
                var msg = "";
                lisans = new BackUp.App.Library.Data.Licence().Control(ref msg);
                _ApiPostData.licenceKey = lisans.licenceKey;
                _ApiPostData.hardwareKey = Library.DecriptAES(lisans.hardwareKey, "AES_KEY_PLACEHOLDER");
                BackUp.App.Library.Data.Settings.Settings.GetSetting(_ApiPostData);
            }
            catch (System.Exception HATA)
            {
                EventLog.WriteEntry("BackUp.Service", "Online Service  Get Settings : " + HATA.Message, EventLogEntryType.Error);
            }
        }

        #region Online Back Up

        private static void TimerBackUp()
        {
            // 60000 ms is one minute; since slots are matched on hour and minute only, a launch
            // depends on a tick landing inside the configured minute.
            var timer = new System.Timers.Timer { Interval = 60000, Enabled = true }; // 1000 = 1 sec
            timer.Elapsed += new ElapsedEventHandler(SelfHostService.TimerBackUpElapsedEvent);
        }

        /// <summary>
        /// Each weekday has an active flag and two optional times sharing that flag. A slot matches
        /// when today is that weekday and its hours and minutes equal the current ones. For
        /// example, with mondayActive set and mondayTime 14:30, a Monday tick at 14:30:12 matches
        /// because 14 equals 14 and 30 equals 30, while a tick at 14:31:05 does not.
        /// </summary>
        private static void TimerBackUpElapsedEvent(object sender, ElapsedEventArgs e)
        {

            now = System.DateTime.Now;
            try
            {
                var msg = "";
                var _lisans = new BackUp.App.Library.Data.Licence().Control(ref msg);

                var BackUpSettings = App.Library.Data.Settings.Settings.Get();

                // Set by any matching slot; several matches in one tick still lead to a single
                // launch.
                bool IsStartTask = false;
                //Monday
                if (BackUpSettings.mondayActive && BackUpSettings.mondayTime != null && DateTime.Today.DayOfWeek == DayOfWeek.Monday)
                {
                    if (BackUpSettings.mondayTime.Value.Hours == now.Hour
                        && BackUpSettings.mondayTime.Value.Minutes == DateTime.Now.Minute)
                    {
                        IsStartTask = true;
                    }
                }
                if (BackUpSettings.mondayActive && BackUpSettings.mondayTime2 != null && DateTime.Today.DayOfWeek == DayOfWeek.Monday)
                {
                    if (BackUpSettings.mondayTime2.Value.Hours == now.Hour
                        && BackUpSettings.mondayTime2.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }

                //Tuesday
                if (BackUpSettings.tuesdayActive && BackUpSettings.tuesdayTime != null && DateTime.Today.DayOfWeek == DayOfWeek.Tuesday)
                {
                    if (BackUpSettings.tuesdayTime.Value.Hours == now.Hour
                        && BackUpSettings.tuesdayTime.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }
                if (BackUpSettings.tuesdayActive && BackUpSettings.tuesdayTime2 != null && DateTime.Today.DayOfWeek == DayOfWeek.Tuesday)
                {
                    if (BackUpSettings.tuesdayTime2.Value.Hours == now.Hour
                        && BackUpSettings.tuesdayTime2.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }

                //Wednesduy
                if (BackUpSettings.wednesdayActive && BackUpSettings.wednesdayTime != null && DateTime.Today.DayOfWeek == DayOfWeek.Wednesday)
                {
                    if (BackUpSettings.wednesdayTime.Value.Hours == now.Hour
                        && BackUpSettings.wednesdayTime.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }
                if (BackUpSettings.wednesdayActive && BackUpSettings.wednesdayTime2 != null && DateTime.Today.DayOfWeek == DayOfWeek.Wednesday)
                {
                    if (BackUpSettings.wednesdayTime2.Value.Hours == now.Hour
                        && BackUpSettings.wednesdayTime2.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }

                //Thursday
                if (BackUpSettings.thursdayActive && BackUpSettings.thursdayTime != null && DateTime.Today.DayOfWeek == DayOfWeek.Thursday)
                {
                    if (BackUpSettings.thursdayTime.Value.Hours == now.Hour
                        && BackUpSettings.thursdayTime.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }
                if (BackUpSettings.thursdayActive && BackUpSettings.thursdayTime2 != null && DateTime.Today.DayOfWeek == DayOfWeek.Thursday)
                {
                    if (BackUpSettings.thursdayTime2.Value.Hours == now.Hour
                        && BackUpSettings.thursdayTime2.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }

                //Friday
                if (BackUpSettings.fridayActive && BackUpSettings.fridayTime != null && DateTime.Today.DayOfWeek == DayOfWeek.Friday)
                {
                    if (BackUpSettings.fridayTime.Value.Hours == now.Hour
                        && BackUpSettings.fridayTime.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }
                if (BackUpSettings.fridayActive && BackUpSettings.fridayTime2 != null && DateTime.Today.DayOfWeek == DayOfWeek.Friday)
                {
                    if (BackUpSettings.fridayTime2.Value.Hours == now.Hour
                        && BackUpSettings.fridayTime2.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }

                //Saturday
                if (BackUpSettings.saturdayActive && BackUpSettings.saturdayTime != null && DateTime.Today.DayOfWeek == DayOfWeek.Saturday)
                {
                    if (BackUpSettings.saturdayTime.Value.Hours == now.Hour
                        && BackUpSettings.saturdayTime.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }
                if (BackUpSettings.saturdayActive && BackUpSettings.saturdayTime2 != null && DateTime.Today.DayOfWeek == DayOfWeek.Saturday)
                {
                    if (BackUpSettings.saturdayTime2.Value.Hours == now.Hour
                        && BackUpSettings.saturdayTime2.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }

                //Sunday
                if (BackUpSettings.sundayActive && BackUpSettings.sundayTime != null && DateTime.Today.DayOfWeek == DayOfWeek.Sunday)
                {
                    if (BackUpSettings.sundayTime.Value.Hours == now.Hour
                        && BackUpSettings.sundayTime.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }
                if (BackUpSettings.sundayActive && BackUpSettings.sundayTime2 != null && DateTime.Today.DayOfWeek == DayOfWeek.Sunday)
                {
                    if (BackUpSettings.sundayTime2.Value.Hours == now.Hour
                        && BackUpSettings.sundayTime2.Value.Minutes == now.Minute)
                    {
                        IsStartTask = true;
                    }
                }

                // Launches BackUp.BackUp.exe without arguments from the folder of the assembly
                // that holds Program.
                if (IsStartTask)
                {
                    Process.Start(Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location) + "\\BackUp.BackUp.exe");
                }

            }
            catch (System.Exception HATA)
            {
                // Reports the failure to the event log, then reloads the licence and posts the
                // same kind of record SendLog builds, with code YedeklemeBaslatilamadi.
                EventLog.WriteEntry("BackUp.Service", "Yedekleme başlatılamadı." + HATA.Message, EventLogEntryType.Error);
                var msg = "";
                var _lisans = new BackUp.App.Library.Data.Licence().Control(ref msg);
                var _ApiPostData = new Domain.ApiPostData();
                _ApiPostData.content = HATA.Message;
                _ApiPostData.contentType = Types.LogType.Type.Error;
                _ApiPostData.hardwareKey = Library.DecriptAES(_lisans.hardwareKey, "AES_KEY_PLACEHOLDER");
                _ApiPostData.licenceKey = _lisans.licenceKey;
                _ApiPostData.clientContent = "Yedekleme başlatılamadı";
                _ApiPostData.Url = "log/insert";
                _ApiPostData.code = BackUp.App.Library.Types.Logs.Type.YedeklemeBaslatilamadi;
                new ApiRequest().Rest<Domain.ApiResult>(_ApiPostData, Program.Secure_Url + "log/insert", HttpMethod.Post);
            }
        }
        #endregion
        #endregion

        #region Log
        /// <summary>
        /// Posts one log record to log/insert and ignores the reply; HardwareKey must already be
        /// decrypted, as the call in TimerBasla does.
        /// </summary>
        public static void SendLog(string HardwareKey, Guid LicenceKey, Types.Logs.Type Code, string Content, string ClientComment, Types.LogType.Type Type)
        {
            Domain.ApiPostData _Log = new Domain.ApiPostData();

            _Log.content = Content;
            _Log.hardwareKey = HardwareKey;
            _Log.licenceKey = LicenceKey;
            _Log.code = Code;
            _Log.clientContent = ClientComment;
            _Log.Url = "log/insert";
            _Log.contentType = Type;
            new ApiRequest().Rest<Domain.ApiResult>(_Log, Program.Secure_Url + "log/insert", HttpMethod.Post);
        }
        #endregion

    }
}
