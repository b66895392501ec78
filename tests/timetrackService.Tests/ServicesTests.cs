/*
 * Tests of the service's scheduler and worker, each on a fresh database and settings file from
 * ServiceFixture. The scheduling test calls the private tick processService directly with
 * m_shutdownEvent set to an unsignalled event, so the tick only fills CloudServiceTask. The backup
 * test runs one executeTasks cycle through ServiceFixture.RunWorker. The kill test puts its own
 * thread into the static workerThread and threadStarted fields and ticks twice.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class ServicesTests
    {
        /// <summary>
        /// Slot 7 of the settings is the backup folder. Slot 3 'False' keeps the service out of the
        /// cloud mode that StartTests turns on with 'True'.
        /// </summary>
        static time.track.timetrackService NewService(string backupFolder = "")
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False", "", "", "", backupFolder);
            return new time.track.timetrackService("");
        }

        /// <summary>
        /// extra and extraValues are appended after the fixed columns and values, so each must
        /// start with a comma, as in ', active' with ', 0'.
        /// </summary>
        static void AddService(string id, string time, string days, string extra = "", string extraValues = "")
        {
            ServiceFixture.Execute(string.Format("INSERT INTO CloudService (idCloudService, idCloudServiceType, time, repeat, daysToRepeat{0}) VALUES ('{1}', 'service-backup-database', '{2}', 1, '{3}'{4})",
                extra, id, time, days, extraValues));
        }

        [Fact]
        public void TheTickQueuesTheServicesThatAreDue()
        {
            // Waiting past second 57 keeps now and the tick's own clock in the same minute, since
            // every match below is to the minute.
            if (DateTime.Now.Second >= 57)
            {
                Thread.Sleep(4000);
            }
            var service = NewService();
            DateTime now = DateTime.Now;
            // daysToRepeat holds days as DayOfWeek + 1, so Sunday is '1'.
            string today = ((int)now.DayOfWeek + 1).ToString();
            string otherDay = ((int)now.AddDays(1).DayOfWeek + 1).ToString();
            Func<double, string> at = hours => now.AddHours(hours).ToString("HH:mm:00");
            const string window = ", repeatTime, timeToRepeat, repeatDuration";
            AddService("exact", at(0), today);
            AddService("otherDay", at(0), otherDay);
            AddService("inactive", at(0), today, ", active", ", 0");
            // dated has repeat 0 and no type; it is due by today's date plus its time.
            ServiceFixture.Execute(string.Format("INSERT INTO CloudService (idCloudService, time, repeat, date) VALUES ('dated', '{0}', 0, '{1:yyyy-MM-dd} 00:00:00')", at(0), now));
            // Begun two hours ago, every hour for five hours: 2 × 1 h lands on now, so it is
            // queued.
            AddService("step", at(-2), today, window, ", 1, '01:00:00', '05:00:00'");
            // Its start is an hour ahead, so today's run has not begun. The run begun 23 hours ago
            // reaches now after 46 half-hour steps, which is inside its 23.5-hour span, so it is
            // queued.
            AddService("sinceYesterday", at(1), today, window, ", 1, '00:30:00', '23:30:00'");
            // A zero step matches every minute inside the span. Three hours into a five-hour span
            // is queued; three hours into zeroStepShort's two-hour span is not.
            AddService("zeroStep", at(-3), today, window, ", 1, '00:00:00', '05:00:00'");
            AddService("zeroStepShort", at(-3), today, window, ", 1, '00:00:00', '02:00:00'");
            // Three whole steps after its start, but past its one-hour span, so it is not queued.
            AddService("afterWindow", at(-3), today, window, ", 1, '01:00:00', '01:00:00'");
            // A worker that counts as running keeps the tick from starting one.
            ServiceFixture.PrivateField("m_shutdownEvent").SetValue(service, new ManualResetEvent(false));

            ServiceFixture.InvokePrivate(service, "processService");

            var queued = ServiceFixture.Query("SELECT idCloudService FROM CloudServiceTask ORDER BY idCloudService").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString());
            // otherDay, inactive, zeroStepShort and afterWindow are left out.
            Assert.Equal(new[] { "dated", "exact", "sinceYesterday", "step", "zeroStep" }, queued);
        }

        [Fact]
        public void TheWorkerRunsTheOldestTaskABackupAndRemovesItFromTheQueue()
        {
            string folder = Path.Combine(ServiceFixture.Bin, "backups");
            ServiceFixture.NewFolder(folder);
            var service = NewService(folder);
            AddService("backup", "00:00:00", "");
            // Two queued tasks of one service; a single cycle must take only the older by
            // createdAt.
            ServiceFixture.Execute(@"INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, createdAt) VALUES
                ('old', 'backup', '2026-01-01 10:00:00'), ('new', 'backup', '2026-01-01 10:01:00')");

            ServiceFixture.RunWorker(service);

            // The backup is one .zip in the settings' backup folder, holding a single .bak entry.
            string zip = Assert.Single(Directory.GetFiles(folder));
            Assert.EndsWith(".zip", zip);
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                Assert.EndsWith(".bak", Assert.Single(archive.Entries).Name);
            }
            Assert.Equal("new", ServiceFixture.Query("SELECT idCloudServiceTask FROM CloudServiceTask").Rows.Cast<System.Data.DataRow>().Single()[0]);
            // The service row records the outcome of the run in lastRunSuccess.
            Assert.True((bool)ServiceFixture.Query("SELECT lastRunSuccess FROM CloudService").Rows[0][0]);
        }

        [Fact]
        public void AWorkerRunningLongerThanTimeToKillThreadIsStopped()
        {
            var service = NewService();
            // By this test's numbers TimeToKillThread counts minutes: a worker four minutes old is
            // left alone, one six minutes old is stopped.
            service.TimeToKillThread = 5;
            service.ForceAbort = true;
            var running = new ManualResetEvent(false);
            // The thread sleeps forever, so it can end only if the service stops it.
            var worker = new Thread(() => Thread.Sleep(Timeout.Infinite));
            worker.Start();
            ServiceFixture.PrivateField("m_shutdownEvent").SetValue(service, running);
            // workerThread and threadStarted are static, so SetValue takes null as its target.
            ServiceFixture.PrivateField("workerThread").SetValue(null, worker);
            ServiceFixture.PrivateField("threadStarted").SetValue(null, DateTime.Now.AddMinutes(-4));

            ServiceFixture.InvokePrivate(service, "processService");
            // Under the limit, the shutdown event stays unsignalled.
            Assert.False(running.WaitOne(0));

            ServiceFixture.PrivateField("threadStarted").SetValue(null, DateTime.Now.AddMinutes(-6));
            ServiceFixture.InvokePrivate(service, "processService");
            // Past the limit, the tick signals the event, and with ForceAbort the thread must be
            // gone within five seconds.
            Assert.True(running.WaitOne(0));
            Assert.True(worker.Join(5000));
        }
    }
}
