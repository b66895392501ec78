/*
 * Checks the general alerts the worker processes each cycle. Each test gets a new database and
 * service from the constructor, inserts Alerts rows of one type whose body templates use {{...}}
 * fields, runs the worker once or twice, and compares the queued AlertsEmail and AlertsSMS rows,
 * sorted and joined by Rows. Schedule builds a schedule for today's weekday from times around now,
 * so two tests return early when NearMidnight holds. Tests that run the worker twice check that an
 * alert is queued only once.
 */
using System;
using System.Data;
using System.Linq;
using time.track.logic;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class GeneralAlertsTests
    {
        readonly time.track.timetrackService service;
        readonly DateTime now;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts from a new database,
        /// service and now.
        /// </summary>
        public GeneralAlertsTests()
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False");
            service = new time.track.timetrackService("");
            now = DateTime.Now;
            // the licence allows no SMS, so the cycle's sending deletes the queued ones: keep what was queued
            ServiceFixture.Execute(@"CREATE TABLE SmsQueued (numberToSend NVARCHAR, messageToSend NVARCHAR);
                CREATE TRIGGER SmsDeleted AFTER DELETE ON AlertsSMS BEGIN INSERT INTO SmsQueued VALUES (old.numberToSend, old.messageToSend); END;");
        }

        /// <summary>A date as the database keeps it, quoted.</summary>
        static string D(DateTime date)
        {
            return "'" + date.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        static void Employees(params string[] ids)
        {
            foreach (string id in ids)
            {
                // Numbers follow the position in ids, starting at 1; the email is the id at
                // acme.pt, the address the visitor-register alert sends to.
                ServiceFixture.Execute($"INSERT INTO Employees (idEmployees, number, name, companyEmail) VALUES ('{id}', {ids.ToList().IndexOf(id) + 1}, 'Name {id}', '{id}@acme.pt')");
            }
        }

        /// <summary>A general alert to specific recipients, last processed an hour ago.</summary>
        void Alert(string id, string type, string properties, string email, string sms, string body)
        {
            // With lastProcess an hour ago, events of the last hour count; the two-hour-old denial
            // falls before it and is expected to be left out. Employee and superior bodies share
            // one template.
            ServiceFixture.Execute($@"INSERT INTO Alerts (idAlerts, idAlertType, properties, sendToEmployees, sendToSpecificEmail, sendToSpecificSMS,
                employeesSubjectTemplate, employeesBodyTemplate, superiorSubjectTemplate, superiorBodyTemplate, lastProcess)
                VALUES ('{id}', '{type}', '{properties}', 1, '{email}', '{sms}', 'S', '{body}', 'S', '{body}', {D(now.AddHours(-1))})");
        }

        /// <summary>The employee's own schedule for today: entry and exit with their tolerances (minutes) and breaks (exit, entry).</summary>
        static void Schedule(string idEmployee, DateTime entry, int startEntry, int stopEntry, DateTime exit, int startExit, int stopExit, params DateTime[] breaks)
        {
            Func<DateTime, string> time = t => "'2001-01-01 " + t.ToString("HH:mm:ss") + "'";
            // Minutes become a time of day: 30 gives '2001-01-01 00:30:00' and 90 gives 01:30.
            Func<int, string> tolerance = m => "'2001-01-01 " + TimeSpan.FromMinutes(m).ToString(@"hh\:mm") + ":00'";
            // weekDay is DayOfWeek plus one, Sunday 1 to Saturday 7, and the startDate in 2000
            // makes the schedule apply today.
            ServiceFixture.Execute($@"INSERT INTO Schedules (idSchedules, name) VALUES ('s-{idEmployee}', '{idEmployee}');
                INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, startEntryHour, stopEntryHour, exitHour, startExitHour, stopExitHour)
                VALUES ('l-{idEmployee}', 's-{idEmployee}', {(int)DateTime.Today.DayOfWeek + 1}, {time(entry)}, {tolerance(startEntry)}, {tolerance(stopEntry)}, {time(exit)}, {tolerance(startExit)}, {tolerance(stopExit)});
                INSERT INTO EmployeesSchedules (idEmployeesSchedules, idEmployees, idSchedules, startDate) VALUES ('es-{idEmployee}', '{idEmployee}', 's-{idEmployee}', '2000-01-01 00:00:00');");
            // Breaks are read in (exit, entry) pairs, an odd last value is ignored, and each break
            // gets start tolerances of 10 and stop tolerances of 0.
            for (int i = 0; i + 1 < breaks.Length; i += 2)
            {
                ServiceFixture.Execute($@"INSERT INTO SchedulesBreaks (idSchedulesBreaks, idSchedules, exitHour, entryHour, startExitHour, stopExitHour, startEntryHour, stopEntryHour)
                    VALUES ('b{i}-{idEmployee}', 's-{idEmployee}', {time(breaks[i])}, {time(breaks[i + 1])}, {tolerance(10)}, {tolerance(0)}, {tolerance(10)}, {tolerance(0)})");
            }
        }

        /// <summary>Schedules are times of day put on today's date: tests that place them around now skip the hour around midnight.</summary>
        bool NearMidnight
        {
            // Schedules reach 45 minutes either side of now; outside 00:50 to 23:10 they could
            // cross midnight and land on another day.
            get { return now.TimeOfDay < TimeSpan.FromMinutes(50) || now.TimeOfDay > TimeSpan.FromMinutes(23 * 60 + 10); }
        }

        static string[] Rows(string sql)
        {
            // Sorted so the expected arrays need not follow insertion order.
            return ServiceFixture.Query(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(r => r).ToArray();
        }

        [Fact]
        public void EachGeneralAlertQueuesItsFilledMessagesAndIsStamped()
        {
            Employees("ana");
            // Gate has been silent two hours and door five minutes. One denial is at gate door 2
            // (Lab), one is a visitor's at door 0, and one is two hours old. The 38.5 reading at
            // door has type 1, the 36.5 at gate type 0.
            ServiceFixture.Execute($@"INSERT INTO Devices (idDevices, name, lastCommunication) VALUES ('gate', 'Gate', {D(now.AddHours(-2))}), ('door', 'Door', {D(now.AddMinutes(-5))});
                INSERT INTO InbioDoors (idDevices, doorID, doorName) VALUES ('gate', 2, 'Lab');
                INSERT INTO Visitors (idVisitors, name, company) VALUES ('rui', 'Rui', 'Lda');
                INSERT INTO VisitorsNotification (idVisitorsNotification, idVisitors, idEmployees, createdAt) VALUES ('visit', 'rui', 'ana', {D(now)});
                INSERT INTO MovimentsDenied (idMovimentsDenied, idEmployees, idVisitors, idDevices, doorID, date) VALUES
                    ('d1', 'ana', NULL, 'gate', 2, {D(now.AddMinutes(-10))}), ('d2', NULL, 'rui', 'door', 0, {D(now.AddMinutes(-5))}), ('old', 'ana', NULL, 'door', 0, {D(now.AddHours(-2))});
                INSERT INTO TemperatureRecords (idTemperatureRecords, idDevices, temperature, type, date) VALUES ('t1', 'door', 38.5, 1, {D(now.AddSeconds(-30))}), ('t2', 'gate', 36.5, 0, {D(now.AddSeconds(-30))});");
            // The empty number between the semicolons queues no SMS: only 911 and 922 are
            // expected.
            Alert("visit", Oids.oidAlertsTypeVisitorRegister, "", "", "911;;922", "{{name}} of {{company}} for {{employeeName}}");
            // Comma-separated addresses come out joined by semicolons.
            Alert("doors", Oids.oidAlertsTypeAccessOnUnauthorizedDoors, "", "sec@acme.pt,hr@acme.pt", "", "{{name}} at {{deviceName}}");
            Alert("net", Oids.oidAlertsTypeNetworkFailure, "30", "it@acme.pt", "933", "{{deviceName}} is silent");
            Alert("temp", Oids.oidAlertsTypeTemperature, "", "hs@acme.pt", "", "Fever at {{deviceName}}");
            // Set to a minute ago, so the readings from thirty seconds ago are newer than the last
            // check.
            ServiceFixture.PrivateField("lastTemperatureNotificationCheck").SetValue(service, now.AddMinutes(-1));

            ServiceFixture.RunWorker(service);

            // A denial at door 0 leaves {{deviceName}} empty, giving "Rui at "; a denial on an
            // InbioDoors door adds the door's name, giving Gate - Lab.
            Assert.Equal(new[]
            {
                "alert-access-unauthorized-doors|sec@acme.pt;hr@acme.pt|Name ana at Gate - Lab", "alert-access-unauthorized-doors|sec@acme.pt;hr@acme.pt|Rui at ",
                "alert-network-failure|it@acme.pt|Gate is silent", "alert-temperature|hs@acme.pt|Fever at Door", "alert-visitor-register|ana@acme.pt|Rui of Lda for Name ana",
            }, Rows("SELECT idAlertType, emailsToSend, bodyToSend FROM AlertsEmail"));
            Assert.Equal(new[] { "911|Rui of Lda for Name ana", "922|Rui of Lda for Name ana", "933|Gate is silent" }, Rows("SELECT numberToSend, messageToSend FROM AlertsSMS UNION ALL SELECT * FROM SmsQueued"));
            // Every alert's lastProcess moves to the run's time, between a second before now and
            // this check.
            Assert.All(ServiceFixture.Query("SELECT lastProcess FROM Alerts").Rows.Cast<DataRow>(), r => Assert.InRange(Convert.ToDateTime(r[0]), now.AddSeconds(-1), DateTime.Now));
            // Only the gate, silent for two hours, is stamped; the door, silent for five minutes,
            // is within the 30.
            Assert.Equal(new[] { "gate" }, Rows("SELECT idDevices FROM Devices WHERE lastEmailSend IS NOT NULL"));
            Assert.Equal(new[] { "visit" }, Rows("SELECT idVisitorsNotification FROM VisitorsNotification WHERE notifiedAt IS NOT NULL"));
        }

        [Fact]
        public void ADeviceIsReportedAfterItsSilentMinutesAtMostOncePerInterval()
        {
            // a has been silent 20 minutes, b and c 40 each; c was already emailed 10 minutes ago,
            // d is missing from the alert's list, e is disabled, and f has no communication.
            ServiceFixture.Execute($@"INSERT INTO Devices (idDevices, name, enable, lastCommunication, lastEmailSend) VALUES
                ('a', 'Twenty', 1, {D(now.AddMinutes(-20))}, NULL), ('b', 'Forty', 1, {D(now.AddMinutes(-40))}, NULL), ('c', 'Told', 1, {D(now.AddMinutes(-40))}, {D(now.AddMinutes(-10))}),
                ('d', 'Unlisted', 1, {D(now.AddMinutes(-40))}, NULL), ('e', 'Disabled', 0, {D(now.AddMinutes(-40))}, NULL), ('f', 'Never', 1, NULL, NULL)");
            Alert("net", Oids.oidAlertsTypeNetworkFailure, "30|a,b,c,e,f|30", "it@acme.pt", "", "{{deviceName}}");

            ServiceFixture.RunWorker(service);
            // A second run must not report b again.
            ServiceFixture.RunWorker(service);

            Assert.Equal(new[] { "Forty" }, Rows("SELECT bodyToSend FROM AlertsEmail"));
            // c keeps its earlier stamp and b gets one, though only b's email is queued.
            Assert.Equal(new[] { "b", "c" }, Rows("SELECT idDevices FROM Devices WHERE lastEmailSend IS NOT NULL"));
        }

        [Fact]
        public void AMovementOutsideTheEntryExitAndBreakWindowsIsReportedOnce()
        {
            if (NearMidnight)
            {
                return;
            }
            Employees("before", "entry", "break", "between", "after", "none");
            // Start tolerances are minutes before a time and stop tolerances minutes after, by
            // these outcomes. The entry window here runs from now+10 to now+40, so a punch now is
            // early and reported.
            Schedule("before", now.AddMinutes(40), 30, 0, now.AddMinutes(45), 0, 0);
            // The entry window from now-20 to now+10 holds the punch.
            Schedule("entry", now.AddMinutes(10), 30, 0, now.AddMinutes(45), 0, 0);
            // The entry window closed at now-30, but the break exit window, now-5 to now+5, holds
            // the punch.
            Schedule("break", now.AddMinutes(-40), 0, 10, now.AddMinutes(40), 0, 0, now.AddMinutes(5), now.AddMinutes(20));
            // The break exit window opens at now+15 and the entry window closed at now-30, so the
            // punch is outside both.
            Schedule("between", now.AddMinutes(-40), 0, 10, now.AddMinutes(40), 0, 0, now.AddMinutes(25), now.AddMinutes(35));
            // The exit window closed at now-20, and the punch comes after it.
            Schedule("after", now.AddMinutes(-45), 0, 0, now.AddMinutes(-30), 0, 10);
            // With its line gone, none has a schedule but no hours today, and its punch is
            // reported.
            ServiceFixture.Execute("DELETE FROM SchedulesLines WHERE idSchedulesLines = 'l-none'");
            Alert("out", Oids.oidAlertsTypeImmediateWhenMovementsOutsideSchedule, "", "", "", "Out {{name}}");
            // The punches fall after the service's start: each check reads those since the one before.
            System.Threading.Thread.Sleep(1000);
            foreach (string id in new[] { "before", "entry", "break", "between", "after", "none" })
            {
                ServiceFixture.Execute($@"INSERT INTO EmployeesAlerts (idEmployeesAlerts, idAlerts, idEmployees) VALUES ('ea-{id}', 'out', '{id}');
                    INSERT INTO Moviments (idMoviments, idEmployees, date, workCode) VALUES ('m-{id}', '{id}', {D(DateTime.Now)}, '0')");
            }
            // A task punch for after; the expected emails still hold a single one for after.
            ServiceFixture.Execute($"INSERT INTO Moviments (idMoviments, idEmployees, date, workCode, isTask) VALUES ('task', 'after', {D(DateTime.Now)}, 'T1', 1)");

            ServiceFixture.RunWorker(service);
            ServiceFixture.RunWorker(service);

            Assert.Equal(new[] { "Out Name after", "Out Name before", "Out Name between", "Out Name none" }, Rows("SELECT bodyToSend FROM AlertsEmail"));
        }

        [Fact]
        public void AMissingMovementIsReportedInTheMinuteAfterItsWindowCloses()
        {
            if (NearMidnight)
            {
                return;
            }
            Employees("missing", "punched", "late", "break");
            // The entry window closed 30 seconds ago with no punch, so this is reported.
            Schedule("missing", now.AddSeconds(-30), 10, 0, now.AddMinutes(20), 0, 0);
            // The same window, but the punch five minutes ago lies in it.
            Schedule("punched", now.AddSeconds(-30), 10, 0, now.AddMinutes(20), 0, 0);
            // This window closed three minutes ago, outside the last minute, so it is not
            // reported.
            Schedule("late", now.AddMinutes(-3), 10, 0, now.AddMinutes(20), 0, 0);
            // The break exit window closed 30 seconds ago with no punch, so this is reported.
            Schedule("break", now.AddMinutes(-20), 0, 0, now.AddMinutes(20), 0, 0, now.AddSeconds(-30), now.AddMinutes(10));
            ServiceFixture.Execute($"INSERT INTO Moviments (idMoviments, idEmployees, date, workCode) VALUES ('m1', 'punched', {D(now.AddMinutes(-5))}, '')");
            Alert("miss", Oids.oidAlertsTypeImmediateWhenMissingMovementsOnSchedule, "", "", "", "Missing {{name}}");
            ServiceFixture.Execute("INSERT INTO EmployeesAlerts (idEmployeesAlerts, idAlerts, idEmployees) VALUES ('e1', 'miss', 'missing'), ('e2', 'miss', 'punched'), ('e3', 'miss', 'late'), ('e4', 'miss', 'break')");

            ServiceFixture.RunWorker(service);

            Assert.Equal(new[] { "Missing Name break", "Missing Name missing" }, Rows("SELECT bodyToSend FROM AlertsEmail"));
        }

        [Fact]
        public void VisitorAlertsRunOnceADayForTheVisitorsTheyMatch()
        {
            // Rui turns 20 today and Eva tomorrow; Rui's last visit was 2 days ago, Eva's 10.
            ServiceFixture.Execute($@"INSERT INTO Visitors (idVisitors, name, email, dateBirth) VALUES ('v1', 'Rui', 'rui@mail.pt', {D(DateTime.Today.AddYears(-20))}), ('v2', 'Eva', 'eva@mail.pt', {D(DateTime.Today.AddYears(-20).AddDays(1))});
                INSERT INTO VisitorsMoviments (idVisitorsMoviments, idVisitors, date) VALUES ('m1', 'v1', {D(now.AddDays(-2))}), ('m2', 'v2', {D(now.AddDays(-10))});
                INSERT INTO VisitorsAlerts (idVisitorsAlerts, idAlerts, idVisitors) VALUES ('v1-birthday', 'birthday', 'v1'), ('v2-birthday', 'birthday', 'v2'), ('v1-untrained', 'untrained', 'v1'), ('v2-untrained', 'untrained', 'v2');");
            Alert("birthday", Oids.oidAlertsTypeBirthday, "", "", "", "Happy birthday {{name}}");
            // Seven days: Eva's ten-day absence is reported, Rui's two days are not.
            Alert("untrained", Oids.oidAlertsTypeUntrainedDays, "7", "", "", "We miss you {{name}}");

            ServiceFixture.RunWorker(service);
            ServiceFixture.RunWorker(service);

            Assert.Equal(new[] { "v1-birthday|rui@mail.pt|Happy birthday Rui", "v2-untrained|eva@mail.pt|We miss you Eva" }, Rows("SELECT idAlerts, emailsToSend, bodyToSend FROM AlertsEmail"));
            DataRow stamp = Assert.Single(ServiceFixture.Query("SELECT DISTINCT lastProcess FROM VisitorsAlerts").Rows.Cast<DataRow>());
            // All visitor alert rows share one lastProcess, today at 04:00, rather than the run's
            // time.
            Assert.Equal(DateTime.Today.AddHours(4), Convert.ToDateTime(stamp[0]));
        }
    }
}
