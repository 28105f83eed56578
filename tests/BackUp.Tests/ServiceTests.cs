/*
 * Drives BackUp.Service through reflection. It covers SelfHostService's sync timer against the
 * office settings the VendorApi serves, its HTTP relay on localhost:9001, the timer that starts
 * BackUp.Online for a pending upload, and the weekday schedule that starts BackUp.BackUp. It also
 * runs FileBackUpTask directly while the licence server refuses. Results are read from outside:
 * Settings.json, the vendor log and store, /proc command lines and Mono's file-based event log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using BackUp.App.Library.Data.Settings;
using Xunit;

namespace BackUp.Tests
{
    public class ServiceTests
    {
        private static readonly Type Service = TestRun.ProgramType("BackUp.Service", "BackUp.Service.SelfHostService");
        private const string OfficeFile = "settings/00000000-0000-0000-0000-000000000000.json";

        [Fact]
        public void SyncAppliesTheWebOfficeScheduleOnlyWhenItsGuidDiffers()
        {
            var guid = Guid.NewGuid();
            TestRun.WriteSettings("{\"requestTimeforFileBackup\":60,\"guid\":\"" + guid + "\"}");
            // The office guid equals the local one, so the sync is expected to leave fridayActive
            // false.
            TestRun.WriteVendor(OfficeFile, "{\"id\":5,\"guid\":\"" + guid + "\",\"fridayActive\":true,\"fridayTime\":\"03:15:00\"}");
            TestRun.Call(Service, "TimerElapsedEvent", null, null, null);
            Assert.False(Settings.Get().fridayActive);

            // With a different guid the office schedule is expected to be copied in. The local
            // guid is expected to stay as it was, and an entry with code 23 to be logged.
            TestRun.WriteVendor(OfficeFile, "{\"id\":5,\"guid\":\"" + Guid.NewGuid() + "\",\"fridayActive\":true,\"fridayTime\":\"03:15:00\"}");
            TestRun.Call(Service, "TimerElapsedEvent", null, null, null);
            var local = Settings.Get();
            Assert.True(local.fridayActive);
            Assert.Equal(new TimeSpan(3, 15, 0), local.fridayTime);
            Assert.Equal(guid, local.guid);
            Assert.Contains(TestRun.VendorLog(), l => l.Contains("\"code\":23"));
        }

        [Fact]
        public void RelayForwardsAPostToTheVendorApi()
        {
            TestRun.WriteSettings("{\"requestTimeforFileBackup\":60}");
            var service = Activator.CreateInstance(Service);
            // OnStart takes a string array. The null is wrapped in object[] so reflection passes
            // it as that single argument rather than as no arguments.
            TestRun.Call(Service, "OnStart", service, new object[] { null });
            try
            {
                string mark = Guid.NewGuid().ToString("N");
                // The relay is expected to forward the body to the vendor route named in Url. The
                // mark is then looked for in log.jsonl.
                var body = new StringContent("{\"Url\":\"log/insert\",\"content\":\"" + mark + "\"}", Encoding.UTF8, "application/json");
                var answer = new HttpClient().PostAsync("http://localhost:9001/api/values", body).Result;
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Contains(TestRun.VendorLog(), l => l.Contains(mark));

                var unknown = new StringContent("{\"Url\":\"olmayan\"}", Encoding.UTF8, "application/json");
                // The 404 is read from the answer's body, where the relay passes on the vendor
                // API's ApiResult.
                Assert.Contains("\"status\":404", new HttpClient().PostAsync("http://localhost:9001/api/values", unknown).Result.Content.ReadAsStringAsync().Result);
            }
            finally
            {
                // Stopped in finally so that port 9001 is free for later tests.
                TestRun.Call(Service, "OnStop", service);
            }
        }

        [Fact]
        public void PendingUploadStartsBackUpOnlineWithItsFileAndFolder()
        {
            string work = TestRun.NewFolder(), folder = Path.Combine(work, "yedek klasoru");
            // backUpStatus 3 with a backUpFile name is taken as a pending upload. The space in the
            // folder name checks that it reaches BackUp.Online as one argument.
            TestRun.WriteSettings("{\"backUpStatus\":3,\"backUpFile\":\"18.12.2026.10.00.zip\",\"localBackUpPath1\":\"" + folder + "\"}");
            TestRun.Call(Service, "TimerBasla", null);

            // BackUp.Online waits 10 s after its licence is refused; its command line is read meanwhile.
            string ReadCommandLine(string process)
            {
                try { return File.ReadAllText(process + "/cmdline"); }
                catch (Exception) { return ""; } // the process has ended since /proc was listed
            }
            string[] commandLine = null;
            // Polls up to 100 times, sleeping 100 ms after each miss, so about 10 s in all, for a
            // process whose command line contains the work folder.
            for (int i = 0; i < 100 && commandLine == null; i++, Thread.Sleep(100))
                commandLine = Directory.GetDirectories("/proc").Select(ReadCommandLine)
                    .Where(c => c.Contains(work)).Select(c => c.TrimEnd('\0').Split('\0')).FirstOrDefault();
            // Only the arguments after the executable path are compared, so mono and any options
            // before the path are skipped.
            Assert.Equal(new[] { "18.12.2026.10.00.zip", folder + "/" }, commandLine.SkipWhile(a => !a.EndsWith("BackUp.Online.exe")).Skip(1));
        }

        [Fact]
        public void WeekdayScheduleStartsBackUpAtItsMinuteOnly()
        {
            void ScheduleAndRunTimer(DateTime at)
            {
                string day = at.DayOfWeek.ToString().ToLowerInvariant();
                // The day comes from DayOfWeek in lowercase, so a Friday gives fridayActive and
                // fridayTime. Seconds are always written as :00.
                TestRun.WriteSettings("{\"" + day + "Active\":true,\"" + day + "Time\":\"" + at.ToString("HH:mm") + ":00\"}");
                TestRun.Call(Service, "TimerBackUpElapsedEvent", null, null, null);
            }

            // Another minute first: the one-minute timer that OnStart leaves running can start
            // BackUp.BackUp from a Settings.json of the current minute, which only the second half writes.
            int before = BackUpStarts();
            ScheduleAndRunTimer(DateTime.Now.AddMinutes(2));
            // Eight seconds lets a start, if one wrongly happened, reach the event log.
            Thread.Sleep(8000);
            Assert.Equal(before, BackUpStarts());

            // Past second 45 it waits into the next minute, 62 minus the second, so 15 s at second
            // 47. That keeps the schedule from naming a minute that ends before the timer checks
            // it.
            if (DateTime.Now.Second > 45)
                Thread.Sleep((62 - DateTime.Now.Second) * 1000);
            ScheduleAndRunTimer(DateTime.Now);
            // Waits up to 60 × 500 ms, 30 s, for a new start to show.
            for (int i = 0; i < 60 && BackUpStarts() == before; i++)
                Thread.Sleep(500);
            Assert.True(BackUpStarts() > before);
        }

        /// <summary>
        /// BackUp.BackUp writes to the event log as it runs without a licence; tests/run points Mono's
        /// event log at a folder.
        /// </summary>
        private static int BackUpStarts()
        {
            // The variable holds "local:" followed by a folder, and the prefix is cut off.
            string folder = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Count(f => File.ReadAllText(f).Contains("Source: BackUp.BackUp"))
                : 0;
        }

        [Fact]
        public void FileTaskSendsNothingWhenTheLicenceServerRefuses()
        {
            string folder = TestRun.NewFolder();
            File.WriteAllText(Path.Combine(folder, "gizli.txt"), "gönderilmez");
            TestRun.WriteSettings("{\"requestTimeforFileBackup\":60}");
            string missing = Path.Combine(folder, "olmayan");
            TestRun.WriteBackUpFiles("[{\"FolderPath\":\"" + folder + "\",\"Extension\":\"txt\",\"RevisionCount\":1},"
                + "{\"FolderPath\":\"" + missing + "\",\"Extension\":\"txt\",\"RevisionCount\":1}]");

            // Execute is given a null job context, and its task is waited on synchronously.
            new global::BackUp.Service.FileBackUpTask().Execute(null).Wait();

            string store = Path.Combine(TestRun.Vendor, "store");
            // The existing file must not reach the store, the missing folder must not be logged,
            // no file list may be recorded, and the busy flag must end cleared.
            Assert.False(Directory.Exists(store) && Directory.GetFiles(store, "gizli.txt", SearchOption.AllDirectories).Any());
            Assert.DoesNotContain(TestRun.VendorLog(), l => l.Contains(missing + " dosya yolu"));
            Assert.Null(BackUpFile.Get().First().Files);
            Assert.False(Settings.Get().isGettingFileBackup);
        }
    }
}
