/*
 * Hosts the backup Windows service and, alongside it, a Quartz scheduler that runs FileBackUpTask
 * repeatedly. Before scheduling, the stored isGettingFileBackup flag is cleared. The repeat
 * interval comes from requestTimeforFileBackup, in minutes.
 */
namespace BackUp.Service
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceProcess;
    using System.Threading.Tasks;
    using BackUp.App.Library.Data.Settings;
    using BackUp.App.Library.Types;
    using Quartz;
    using Quartz.Impl;

    static class Program
    {
        #region Dosya Sistemi
        public static List<FileSystemWatcher> fileSystemWatcher = new List<FileSystemWatcher>();
        #endregion
        public static string Secure_Url = System.Configuration.ConfigurationManager.AppSettings["Secure_Url"] ?? "https://api.cloudbackup.example/api/";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            try
            {
              
                // The scheduling task is not awaited, so ServiceBase.Run starts while it is still
                // running. If the task faults, only its inner exception's message goes to the
                // event log.
                file_backup_task().ContinueWith(t => EventLog.WriteEntry("BackUp.Service", t.Exception.InnerException.Message), TaskContinuationOptions.OnlyOnFaulted);
                var ServicesToRun = new ServiceBase[]
                 {
                    new SelfHostService()
                        {
                            ServiceName = "BackUp.service"
                        }
                 };
                ServiceBase.Run(ServicesToRun);
                // ServiceBase.Run blocks until the service stops, so this entry is written at
                // shutdown.
                EventLog.WriteEntry("BackUp.Service", "Main:BackUp Servis Başlatıldı.");

            }
            catch (System.Exception HATA)
            {
                EventLog.WriteEntry("BackUp.Service", HATA.Message);
            }
        }
       
       
        public static async Task file_backup_task()
        {
            //her başlatılmada false olacak. bu şekilde daiğer sistem kilitlenmesi problemin önüne geçilecek.
            var settings = Settings.Get();
            settings.isGettingFileBackup = false;
            BackUp.App.Library.Data.Settings.Settings.Set(settings);

            var scheduler = await new StdSchedulerFactory().GetScheduler();
            
            await scheduler.Start();
            IJobDetail job = JobBuilder.Create<FileBackUpTask>()
                .WithIdentity("job_filebackup", "filebackup_group")
                .Build();

            // The trigger starts immediately and repeats forever at the stored interval; for
            // example, 60 gives one run every hour. The interval is read only once here, so
            // changing it needs a service restart.
            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity("trigger_filebackup", "filebackup_group")
                .StartNow()
                .WithSimpleSchedule(x => { x.WithIntervalInMinutes(settings.requestTimeforFileBackup).RepeatForever(); })
                .Build();

          
            await scheduler.ScheduleJob(job, trigger);
        }
        


    }
}
