using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class TerminalsTests
    {
        /// <summary>
        /// Deleted by NewSettings, so no device folder carries over from an earlier test.
        /// </summary>
        static readonly string Devices = Path.Combine(ServiceFixture.Bin, "devices");

        /// <summary>A new database and settings (slots 14 ping, 15 only time devices, 16 alarms, 17 deleted employees).</summary>
        static void NewSettings(bool checkPing = false, bool onlyTimeDevices = false, bool alarms = false)
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.DeleteFolder(Devices);
            // bool.ToString gives 'True' or 'False', the only form a flag slot may hold;
            // StartTests shows that any other word leaves the service without Logic.
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False", "", "", "", "", "", "", "False", "",
                "False", "30", checkPing.ToString(), onlyTimeDevices.ToString(), alarms.ToString(), "False", "False", "False", "False", "30", "False");
        }

        /// <summary>A Devices row at 127.0.0.1 and, with punches (may be none), its folder and log.csv.</summary>
        static void AddDevice(string id, string type, string columns = "", string values = "", params string[] punches)
        {
            // The name is the id as well. columns and values are appended after the fixed ones and
            // must start with a comma.
            ServiceFixture.Execute(string.Format("INSERT INTO Devices (idDevices, name, ipAddress, type{0}) VALUES ('{1}', '{1}', '127.0.0.1', '{2}'{3})", columns, id, type, values));
            // With no punches given, params passes an empty array, so the folder and an empty
            // log.csv are still made. Only an explicit null leaves the device without a folder.
            if (punches != null)
            {
                Directory.CreateDirectory(Path.Combine(Devices, id));
                File.WriteAllLines(Path.Combine(Devices, id, "log.csv"), punches);
            }
        }

        static string Punch(int enroll, DateTime date)
        {
            // One log.csv line: the enroll number, then the time as yyyy-MM-dd HH:mm:ss, then
            // fixed fields.
            return enroll + ";" + date.ToString("yyyy-MM-dd HH:mm:ss") + ";1;0;0;1;0;0";
        }

        static string[] Lines(string id, string file)
        {
            string path = Path.Combine(Devices, id, file);
            // A missing file reads as no lines and blank lines are dropped, so an emptied log and
            // an absent one look the same.
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l != "").ToArray() : new string[0];
        }

        static DataTable Stored(string id)
        {
            return ServiceFixture.Query("SELECT * FROM MovimentsFromDevice WHERE idDevices = '" + id + "' ORDER BY dwDate");
        }

        /// <summary>Queues a task of the type and runs the worker once, as the tick's worker thread does.</summary>
        static void RunTask(time.track.timetrackService service, string type, int numberDaysBack = 0)
        {
            string id = Guid.NewGuid().ToString();
            // numberDaysBack is written unquoted, as a number. The service and its task share one
            // Guid.
            ServiceFixture.Execute(string.Format(@"INSERT INTO CloudService (idCloudService, idCloudServiceType, numberDaysBack) VALUES ('{0}', '{1}', {2});
                INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, createdAt) VALUES ('{0}', '{0}', '2026-01-01 00:00:00')", id, type, numberDaysBack));
            ServiceFixture.RunWorker(service);
        }

        [Fact]
        public void ImportStoresEachPunchOnceMakesTheMovementsMarksThemImportedAndEmptiesTheLog()
        {
            NewSettings();
            string[] punches = { Punch(7, DateTime.Now.AddHours(-2)), Punch(7, DateTime.Now.AddHours(-1)) };
            ServiceFixture.Execute("INSERT INTO Employees (idEmployees, number, name) VALUES ('ana', 7, 'Ana')");
            AddDevice("t1", "devtype-zk-workcode", ", deleteMovimentsAfterImport", ", 1", punches);
            var service = new time.track.timetrackService("");

            RunTask(service, "service-import-moviments");
            // deleteMovimentsAfterImport 1 makes a successful import empty the log.
            Assert.Empty(Lines("t1", "log.csv"));
            // The terminal hands the same punches again: nothing is stored or moved twice.
            File.WriteAllLines(Path.Combine(Devices, "t1", "log.csv"), punches);
            RunTask(service, "service-import-moviments");

            DataTable stored = Stored("t1");
            // Importing the same two punches again adds nothing: still two rows, both flagged
            // imported, and one movement per punch for employee number 7.
            Assert.Equal(2, stored.Rows.Count);
            Assert.All(stored.Rows.Cast<DataRow>(), r => Assert.True((bool)r["imported"]));
            var movements = ServiceFixture.Query("SELECT date FROM Moviments WHERE idEmployees = 'ana' AND idDevices = 't1' ORDER BY date");
            Assert.Equal(punches.Select(p => p.Split(';')[1]), movements.Rows.Cast<DataRow>().Select(r => ((DateTime)r[0]).ToString("yyyy-MM-dd HH:mm:ss")));
        }

        [Fact]
        public void ALogWithABatchTheDatabaseRefusesIsKept()
        {
            NewSettings();
            ServiceFixture.Execute("CREATE TRIGGER refuse BEFORE INSERT ON MovimentsFromDevice WHEN NEW.dwEnrollNumber = '9' BEGIN SELECT RAISE(ABORT, 'refused'); END");
            // The first 100 punches, sent as one batch, hold the refused one; the last five are stored.
            string[] punches = Enumerable.Range(1, 105).Select(m => Punch(m == 1 ? 9 : 7, DateTime.Now.AddMinutes(m - 200))).ToArray();
            AddDevice("t1", "devtype-zk-workcode", ", deleteMovimentsAfterImport", ", 1", punches);

            RunTask(new time.track.timetrackService(""), "service-import-moviments");

            Assert.NotEmpty(Stored("t1").Rows);
            // Because one batch failed, the log keeps all 105 lines, even though the device asks
            // for deletion.
            Assert.Equal(punches, Lines("t1", "log.csv"));
        }

        [Fact]
        public void ZkUniversalWithDaysBackReadsAndClearsOnlyThatWindow()
        {
            NewSettings();
            DateTime now = DateTime.Now;
            // Three days back at 09:00 is outside a one-day window at whatever hour the test runs;
            // yesterday's 09:00 and a minute ago are inside.
            string old = Punch(7, now.Date.AddDays(-3).AddHours(9));
            AddDevice("zku", "devtype-zk-universal", ", deleteMovimentsAfterImport", ", 1",
                old, Punch(7, now.Date.AddDays(-1).AddHours(9)), Punch(8, now.AddMinutes(-1)));
            var service = new time.track.timetrackService("");

            RunTask(service, "service-import-moviments", 1);

            Assert.Equal(2, Stored("zku").Rows.Count);
            // Only the two punches in the window are stored and cleared; the older line stays in
            // the log.
            Assert.Equal(new[] { old }, Lines("zku", "log.csv"));
        }

        [Fact]
        public void OnlyEnabledReachableTimeTerminalsThatAreNotAdmsArePolled()
        {
            // Ping checking and the time-devices-only filter are both on; each device below fails
            // one check.
            NewSettings(checkPing: true, onlyTimeDevices: true);
            string punch = Punch(7, DateTime.Now.AddHours(-1));
            AddDevice("polled", "devtype-zk-workcode", "", "", punch);
            AddDevice("noping", "devtype-zk-workcode", "", "", punch);
            // A .invalid host name cannot be reached, so with ping checking on this device is
            // skipped.
            ServiceFixture.Execute("UPDATE Devices SET ipAddress = 'terminal.invalid' WHERE idDevices = 'noping'");
            AddDevice("access", "devtype-zk-workcode", ", isTimeDevice", ", 0", punch);
            AddDevice("adms", "devtype-zk-workcode", ", isAdms", ", 1", punch);
            AddDevice("disabled", "devtype-zk-workcode", ", enable", ", 0", punch);
            // Enabled and holding a log, yet of a type that is not polled.
            AddDevice("usb", "devtype-zk-usb-v9", "", "", punch);
            // No folder, so there is nothing to read.
            AddDevice("nofolder", "devtype-zk-workcode", "", "", null);
            var service = new time.track.timetrackService("");

            RunTask(service, "service-import-moviments");

            // Punches come only from the one device that passes every check.
            Assert.Equal(new[] { "polled" }, ServiceFixture.Query("SELECT DISTINCT idDevices FROM MovimentsFromDevice").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void SyncTimeSetsTheClockOfEveryTerminalButTheAdmsOnes()
        {
            NewSettings();
            // enable 0 does not keep the clock from being set.
            AddDevice("zk", "devtype-zk-workcode", ", enable", ", 0");
            AddDevice("adms", "devtype-zk-iclock", ", isAdms", ", 1");
            var service = new time.track.timetrackService("");

            RunTask(service, "service-sync-time");

            // clock.txt holds the time the service set, which must be within the last minute.
            DateTime clock = DateTime.Parse(Assert.Single(Lines("zk", "clock.txt")));
            Assert.InRange(clock, DateTime.Now.AddMinutes(-1), DateTime.Now);
            // The isAdms device has a folder from AddDevice, yet nothing is written to it.
            Assert.Empty(Lines("adms", "clock.txt"));
        }

        [Fact]
        public void SendTaskToDevicesLoadsTodaysTasksAsWorkCodesOrAsUsers()
        {
            NewSettings();
            AddDevice("wc", "devtype-zk-workcode");
            AddDevice("relay", "devtype-kmtronic");
            File.WriteAllText(Path.Combine(Devices, "wc", "workcodes.csv"), "99;Old task\n");
            // Schedule columns are the lower-case English day name plus 'Tasks', for example
            // mondayTasks.
            string today = DateTime.Now.DayOfWeek.ToString().ToLower() + "Tasks";
            string tomorrow = DateTime.Now.AddDays(1).DayOfWeek.ToString().ToLower() + "Tasks";
            // cut has a NULL parent and weld an empty one, so both are top-level; cut-a is a child
            // of cut. Only cut and weld have cards. The 'ended' schedule ended yesterday.
            ServiceFixture.Execute(string.Format(@"INSERT INTO TaskManagement (idTaskManagement, code, name, card, idTaskManagementParent) VALUES
                ('cut', '11', 'Cut', '5011', NULL), ('weld', '12', 'Weld', '5012', ''), ('paint', '13', 'Paint', '', ''), ('cut-a', '14', 'Cut A', '', 'cut');
                INSERT INTO SchedulingTasks (idSchedulingTasks, idDevices, {0}, {1}) VALUES ('s1', 'wc', 'cut, weld, cut-a', 'paint'), ('s2', 'relay', 'cut', '');
                INSERT INTO SchedulingTasks (idSchedulingTasks, idDevices, endDate, {0}) VALUES ('ended', 'wc', '{2:yyyy-MM-dd} 00:00:00', 'paint')",
                today, tomorrow, DateTime.Now.AddDays(-1)));
            var service = new time.track.timetrackService("");

            RunTask(service, "service-send-tasks-devices");
            // Of today's cut, weld and cut-a, only the two top-level tasks are sent, and they
            // replace the old '99' line. paint is tomorrow's, and the ended schedule's today entry
            // is dropped.
            Assert.Equal(new[] { "11;Cut", "12;Weld" }, Lines("wc", "workcodes.csv"));
            // The devtype-kmtronic device gets no work codes, although s2 schedules cut for it.
            Assert.Empty(Lines("relay", "workcodes.csv"));

            // The flag is set on the loaded Parameters, not in the database, and the next run
            // follows it.
            service.Logic.Parameters.TasksAreExportedAsEmployees = true;
            RunTask(service, "service-send-tasks-devices");
            // Tasks are now sent as users, with the card number in the sixth field.
            Assert.Equal(new[] { "11;Cut;;0;1;5011;;", "12;Weld;;0;1;5012;;" }, Lines("wc", "users.csv"));
        }

        [Fact]
        public void AnAlarmAtTheCurrentMinuteOpensRelayOneTwoOrBothOfItsDevices()
        {
            // Waiting past second 57 keeps the alarms' HH:mm equal to the tick's minute.
            if (DateTime.Now.Second >= 57)
            {
                Thread.Sleep(4000);
            }
            NewSettings(alarms: true);
            AddDevice("board", "devtype-kmtronic");
            AddDevice("zkbio", "devtype-zk-bio");
            AddDevice("suprema", "devtype-suprema-biostation");
            AddDevice("other", "devtype-kmtronic");
            DateTime now = DateTime.Now;
            // a1 names 'BOARD' yet must reach device 'board', so the id is matched regardless of
            // case. a2 is a one-off dated today whose time has no seconds. a3 has relay 0. off is
            // inactive, and later is two minutes ahead.
            ServiceFixture.Execute(string.Format(@"INSERT INTO Alarms (idAlarms, active, repeat, daysToRepeat, date, time, secondsToPlay, relay, allDevices, devicesIds) VALUES
                ('a1', 1, 1, '{0}', NULL, '{1:HH:mm}:00', 5, 1, 0, 'BOARD'),
                ('a2', 1, 0, '', '{1:yyyy-MM-dd} 00:00:00', '{1:HH:mm}', 6, 2, 0, 'zkbio'),
                ('a3', 1, 1, '1234567', NULL, '{1:HH:mm}:00', 7, 0, 0, 'suprema'),
                ('off', 0, 1, '1234567', NULL, '{1:HH:mm}:00', 8, 1, 1, ''),
                ('later', 1, 1, '1234567', NULL, '{2:HH:mm}:00', 9, 1, 1, '')",
                (int)now.DayOfWeek + 1, now, now.AddMinutes(2)));
            var service = new time.track.timetrackService("");
            // A worker that counts as running keeps the tick from starting one.
            ServiceFixture.PrivateField("m_shutdownEvent").SetValue(service, new ManualResetEvent(false));

            // The tick itself fires the alarms, with no worker cycle.
            ServiceFixture.InvokePrivate(service, "processService");

            // Each relay.log line is cut after its first 20 characters, leaving relay;seconds.
            Func<string, string[]> relays = id => Lines(id, "relay.log").Select(l => l.Substring(20)).ToArray();
            Assert.Equal(new[] { "1;5" }, relays("board"));
            Assert.Equal(new[] { "2;6" }, relays("zkbio"));
            // Relay 0 opens relay 1 and relay 2, each for the alarm's seconds.
            Assert.Equal(new[] { "1;7", "2;7" }, relays("suprema"));
            // No alarm names 'other', and the all-device alarms are inactive or not yet due.
            Assert.Empty(relays("other"));
        }

        [Fact]
        public void EmployeesDeletedInTheProductAreMadeInactive()
        {
            NewSettings();
            // Both start active; only 'gone' is marked deleted.
            ServiceFixture.Execute(@"INSERT INTO Employees (idEmployees, number, name, active, deleted) VALUES
                ('gone', 1, 'Gone', 1, 1), ('here', 2, 'Here', 1, 0)");
            var service = new time.track.timetrackService("");

            // The worker calls it between 00:00 and 00:05 when slot 17 is set.
            service.Logic.DbMethods.UpdateInactiveUsersInAccess();

            var active = ServiceFixture.Query("SELECT idEmployees, active FROM Employees WHERE idEmployees IN ('gone', 'here') ORDER BY idEmployees");
            // Only the deleted employee turns inactive; the other keeps active set.
            Assert.Equal(new[] { "gone:False", "here:True" }, active.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
        }
    }
}
