/*
 * Runs the service's attendance processing end to end on a fresh database. Each test builds one
 * employee with a fixed schedule and adds punches, either as raw rows or through the core's
 * movement entry. It then queues a cloud-service task or runs the worker once, and reads back the
 * typed movements, work resume, absences or statistics with SQL. NewService has to come first in
 * every test because it recreates the database that Punch, RunTask and the other inserts write
 * into. Types returns one day's movement types in time order, so most assertions compare against
 * an ordered array.
 */
using System;
using System.Data;
using System.Linq;
using time.track.logic;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class AttendanceTests
    {
        /// <summary>
        /// Captured once for the class, so every day offset in every test counts back from the same
        /// local date.
        /// </summary>
        static readonly DateTime Today = DateTime.Now.Date;

        /// <summary>Employee 7 (emp7) on a 09:00-18:00 schedule with a 13:00-14:00 break every day of the week.</summary>
        static time.track.timetrackService NewService(bool closeDays = false)
        {
            // The new database must exist before the settings and rows below, which all target it.
            ServiceFixture.NewDatabase();
            // Writes the connection string of the database just created as the third setting;
            // ErpTests passes the same four values.
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False");
            // The employee schedule starts in 2000, so it covers any recent test day. Only the
            // time of day of the 2001-01-01 values matters, as the resume assertions that read
            // TimeOfDay show.
            ServiceFixture.Execute(@"INSERT INTO Parameters (name, value) VALUES ('AutomaticAnalyseMovs', 'True');
                INSERT INTO Employees (idEmployees, number, name) VALUES ('emp7', 7, 'Ana');
                INSERT INTO Schedules (idSchedules, name) VALUES ('s9', '09-18');
                INSERT INTO SchedulesBreaks (idSchedulesBreaks, idSchedules, exitHour, entryHour) VALUES ('b9', 's9', '2001-01-01 13:00:00', '2001-01-01 14:00:00');
                INSERT INTO EmployeesSchedules (idEmployeesSchedules, idEmployees, idSchedules, startDate) VALUES ('es7', 'emp7', 's9', '2000-01-01 00:00:00');");
            // One line per week day, 1 through 7, so whatever weekday a test's day falls on has
            // the 09:00-18:00 line with an 08:00 minimum.
            for (int weekDay = 1; weekDay <= 7; weekDay++)
            {
                ServiceFixture.Execute(string.Format(@"INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour, minWorkHours)
                    VALUES ('s9-{0}', 's9', {0}, '2001-01-01 09:00:00', '2001-01-01 18:00:00', '2001-01-01 08:00:00')", weekDay));
            }
            var service = new time.track.timetrackService("");
            // Set after construction; only the automatic-exit test passes true.
            service.CloseDays = closeDays;
            return service;
        }

        /// <summary>Stored punches of emp7, not typed yet.</summary>
        static void Punch(DateTime day, bool treated, params string[] times)
        {
            // Each time becomes its own row with a fresh Guid id and an empty type, so the type
            // has to come from the service. createdAt equals the punch time, and treated is stored
            // as 1 or 0.
            foreach (string time in times)
            {
                ServiceFixture.Execute(string.Format(@"INSERT INTO Moviments (idMoviments, idEmployees, date, idMovimentsType, idDevices, treated, createdAt)
                    VALUES ('{0}', 'emp7', '{1:yyyy-MM-dd} {2}:00', '', 'device-default', {3}, '{1:yyyy-MM-dd} {2}:00')", Guid.NewGuid(), day, time, treated ? 1 : 0));
            }
        }

        /// <summary>Queues a task of that type (all employees) and runs the worker once.</summary>
        static void RunTask(time.track.timetrackService service, string idCloudServiceType, int numberDaysBack)
        {
            // INSERT OR REPLACE on the fixed id 'task' means a second call in the same test
            // redefines that one service rather than adding another. Each call still queues a new
            // CloudServiceTask row with a fresh Guid.
            ServiceFixture.Execute(string.Format(@"INSERT OR REPLACE INTO CloudService (idCloudService, idCloudServiceType, numberDaysBack) VALUES ('task', '{0}', {1});
                INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, createdAt) VALUES ('{2}', 'task', '2026-01-01 00:00:00');", idCloudServiceType, numberDaysBack, Guid.NewGuid()));
            ServiceFixture.RunWorker(service);
        }

        static string[] Types(DateTime day)
        {
            // The half-open range from day to day+1 compares the stored 'yyyy-MM-dd HH:mm:ss'
            // text, so 23:59 of the day is included and midnight of the next day is not. Untyped
            // rows come back as empty strings.
            return ServiceFixture.Query(string.Format("SELECT idMovimentsType FROM Moviments WHERE date >= '{0:yyyy-MM-dd}' AND date < '{1:yyyy-MM-dd}' ORDER BY date", day, day.AddDays(1)))
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public void RecalcMovementsTypesTheDaysPunchesByTheirPlaceInTheSchedule()
        {
            var service = NewService();
            // 09:20 is a late entry, 10:00 and 11:00 become task punches on the next line, 13:00
            // and 14:00 bracket the break, 18:30 is the exit, and 19:00 and 20:00 fall outside the
            // schedule.
            Punch(Today.AddDays(-2), true, "09:20", "10:00", "11:00", "13:00", "14:00", "18:30", "19:00", "20:00");
            ServiceFixture.Execute(string.Format("UPDATE Moviments SET isTask = 1, workCode = '101' WHERE date IN ('{0:yyyy-MM-dd} 10:00:00', '{0:yyyy-MM-dd} 11:00:00')", Today.AddDays(-2)));

            // Three days back reaches the day two days ago.
            RunTask(service, Oids.oidCloudServiceTypeRecalcMovimets, 3);

            Assert.Equal(new[] { Oids.oidMovimentsTypeEntryWork, Oids.oidMovimentsTypeTaskStart, Oids.oidMovimentsTypeTaskStop, Oids.oidMovimentsTypeExitBreak,
                                 Oids.oidMovimentsTypeEntryAfterBreak, Oids.oidMovimentsTypeExitWork, Oids.oidMovimentsTypeEntryExtraHours, Oids.oidMovimentsTypeExitExtraHours }, Types(Today.AddDays(-2)));
        }

        [Fact]
        public void AutomaticRecalcDataIsRestoredWhenAReplayFails()
        {
            var service = NewService();
            // Only the in-memory flag is set; the assertion checks it is still true after the
            // recalc, even though the replay fails.
            service.Logic.Parameters.AutomaticRecalcData = true;
            // A punch of an employee without a number cannot be replayed.
            ServiceFixture.Execute("UPDATE Employees SET number = NULL WHERE idEmployees = 'emp7'");
            Punch(Today.AddDays(-1), true, "09:00");

            RunTask(service, Oids.oidCloudServiceTypeRecalcMovimets, 2);

            Assert.True(service.Logic.Parameters.AutomaticRecalcData);
        }

        [Fact]
        public void RecalcDataGivesLateExtraHoursAndFaultsButNoFaultOnHolidaysOrVacations()
        {
            var service = NewService();
            // Four days back: 09:20-13:00 is 3:40, and 14:00-18:30 counts only up to the 18:00
            // exit, so 4:00. That gives 7:40 of effective work, 0:30 extra, and 20 minutes late.
            Punch(Today.AddDays(-4), true, "09:20", "13:00", "14:00", "18:30");
            // A holiday two days back and a one-day vacation one day back leave the day three back
            // as the only day without punches or an excuse.
            ServiceFixture.Execute(string.Format(@"INSERT INTO Holidays (idHolidays, date, description) VALUES ('h', '{0:yyyy-MM-dd} 00:00:00', 'Feriado');
                INSERT INTO Vacations (idVacations, idEmployees, startDate, endDate, numberDays) VALUES ('v', 'emp7', '{1:yyyy-MM-dd} 00:00:00', '{1:yyyy-MM-dd} 00:00:00', 1)",
                Today.AddDays(-2), Today.AddDays(-1)));

            // Four days back yields one resume row per day, for days -4 to -1, hence the count of
            // 4.
            RunTask(service, Oids.oidCloudServiceTypeRecalcData, 4);

            DataTable resume = ServiceFixture.Query("SELECT * FROM WorkResume WHERE idEmployees = 'emp7' ORDER BY date");
            Assert.Equal(4, resume.Rows.Count);
            DataRow late = resume.Rows[0];
            Assert.True((bool)late["late"]);
            Assert.Equal(new TimeSpan(0, 20, 0), ((DateTime)late["lateTime"]).TimeOfDay);
            Assert.Equal(new TimeSpan(0, 30, 0), ((DateTime)late["extraHours"]).TimeOfDay);
            Assert.Equal(new TimeSpan(7, 40, 0), ((DateTime)late["efectiveWorkHours"]).TimeOfDay);
            Assert.Equal(new TimeSpan(8, 0, 0), ((DateTime)late["minWorkHours"]).TimeOfDay);
            Assert.Equal("s9", late["idSchedule"]);
            // Only the unexcused day three back is a fault; the holiday and vacation rows are
            // flagged instead.
            Assert.Equal(new[] { false, true, false, false }, resume.Rows.Cast<DataRow>().Select(r => (bool)r["fault"]));
            Assert.True((bool)resume.Rows[2]["isHoliday"]);
            Assert.True((bool)resume.Rows[3]["isOnVacancies"]);
            DataTable absences = ServiceFixture.Query("SELECT idReason, startDate, endDate FROM Absences ORDER BY startDate");
            // Exactly one late and one fault absence, ordered by start, so the late one, which
            // ends at the 09:20 entry, comes first.
            Assert.Equal(new[] { Oids.oidReasonsLate, Oids.oidReasonsFault }, absences.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            Assert.Equal(Today.AddDays(-4).AddHours(9).AddMinutes(20), absences.Rows[0]["endDate"]);

            // A second run replaces the day's resume and its late and fault absences.
            RunTask(service, Oids.oidCloudServiceTypeRecalcData, 4);
            // The counts stay at 4 and 2 rather than doubling to 8 and 4.
            Assert.Equal(4, ServiceFixture.Query("SELECT * FROM WorkResume").Rows.Count);
            Assert.Equal(2, ServiceFixture.Query("SELECT * FROM Absences").Rows.Count);
        }

        [Fact]
        public void WithCloseDaysADayLeftOpenMoreThanAnHourBeforeTheExitGetsTheAutomaticExit()
        {
            // Leaves a day open so the close-days step can add an exit.
            var service = NewService(true);
            Core core = service.Logic.Core;
            foreach (string time in new[] { "09:00", "13:00", "14:00" })
            {
                // The 7 is the employee number, which matches emp7.
                Assert.True(core.NewMoviment("device-default", 0, Today.AddDays(-2).Add(TimeSpan.Parse(time)), 7, 0, true, "0", false, -1, "", ""));
            }
            // The day before stops at 17:30, only 30 minutes before the 18:00 exit, so it gets no
            // automatic exit and keeps its 3 punches.
            foreach (string time in new[] { "09:00", "13:00", "17:30" })
            {
                core.NewMoviment("device-default", 0, Today.AddDays(-1).Add(TimeSpan.Parse(time)), 7, 0, true, "", false, -1, "", "");
            }

            RunTask(service, Oids.oidCloudServiceTypeRecalcData, 2);

            DataTable exit = ServiceFixture.Query("SELECT date, idMovimentsType, description, manualyClassified FROM Moviments WHERE isAutomatic = 1");
            // Two days back, the last punch was 14:00, more than an hour before the exit, so a
            // single automatic row is dated at the scheduled 18:00.
            Assert.Equal(Today.AddDays(-2).AddHours(18), Assert.Single(exit.Rows.Cast<DataRow>())["date"]);
            Assert.Equal(Oids.oidMovimentsTypeExitWork, exit.Rows[0]["idMovimentsType"]);
            Assert.Equal("Saída automática de horário", exit.Rows[0]["description"]);
            Assert.Equal(3, Types(Today.AddDays(-1)).Length);
            // The earliest resume day is not a fault, because the automatic exit closes it.
            Assert.False((bool)ServiceFixture.Query("SELECT fault FROM WorkResume ORDER BY date").Rows[0][0]);
        }

        [Fact]
        public void APunchIsStoredOnceForItsEmployeeAndTypedInItsDay()
        {
            var service = NewService();
            Core core = service.Logic.Core;
            DateTime day = Today.AddDays(-1);

            Assert.True(core.NewMoviment("device-default", 1, day.AddHours(9), 7, 0, true, "0", false, -1, "", ""));
            // Same time and employee as the punch before, so it is refused as a duplicate.
            Assert.False(core.NewMoviment("device-default", 1, day.AddHours(9), 7, 0, true, "0", false, -1, "", ""));
            // Number 99 belongs to no employee, so nothing is stored.
            Assert.False(core.NewMoviment("device-default", 1, day.AddHours(10), 99, 0, true, "0", false, -1, "", ""));
            Assert.True(core.NewMoviment("device-default", 1, day.AddHours(8), 7, 0, true, "", false, -1, "", ""));
            Assert.True(core.IsDuplicatedMoviment(day.AddHours(9), "emp7", false));
            // Adding 08:00 retypes the day: 08:00 becomes the entry, and the earlier 09:00 becomes
            // the break exit.
            Assert.Equal(new[] { Oids.oidMovimentsTypeEntryWork, Oids.oidMovimentsTypeExitBreak }, Types(day));

            // A punch with a work code is a task movement, started then stopped, outside the day's attendance.
            core.NewMoviment("device-default", 1, day.AddHours(11), 7, 0, true, "42", false, -1, "", "");
            core.NewMoviment("device-default", 1, day.AddHours(12), 7, 0, true, "42", false, -1, "", "");
            Assert.Equal(new[] { Oids.oidMovimentsTypeEntryWork, Oids.oidMovimentsTypeExitBreak, Oids.oidMovimentsTypeTaskStart, Oids.oidMovimentsTypeTaskStop }, Types(day));
            // Only the two attendance punches come back, not the two task punches.
            Assert.Equal(2, service.Logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval("emp7", day, day.AddDays(1)).Rows.Count);
        }

        [Fact]
        public void RecalcStatisticsCountsTodayAndKeepsTheLateEmployees()
        {
            var service = NewService();
            // A second employee with no punches, so the day counts two employees but one present.
            ServiceFixture.Execute("INSERT INTO Employees (idEmployees, number, name) VALUES ('emp8', 8, 'Rui')");
            Punch(Today, true, "09:20");

            // Zero days back limits the statistics to today.
            RunTask(service, Oids.oidCloudServiceTypeRecalcStatistics, 0);

            Assert.Equal(new[] { "emp7" }, service.Logic.Core.EmployeesLATEOUT);
            DataRow statistics = ServiceFixture.Query("SELECT * FROM Statistics").Rows[0];
            Assert.Equal(Today, statistics["date"]);
            // Convert.ToInt64 lets the comparison accept whichever integer type the columns are
            // read as.
            Assert.Equal(new long[] { 2, 1, 1 }, new[] { statistics["employees"], statistics["present"], statistics["late"] }.Select(Convert.ToInt64));
        }

        [Fact]
        public void TheCycleAnalysesAnUntreatedMovementAndMarksItTreated()
        {
            var service = NewService();
            // Left untreated and untyped, with no task queued, so only the worker's regular cycle
            // can pick it up.
            Punch(Today.AddDays(-1), false, "09:05");

            ServiceFixture.RunWorker(service);

            DataRow moviment = ServiceFixture.Query("SELECT idMovimentsType, treated FROM Moviments").Rows[0];
            Assert.Equal(Oids.oidMovimentsTypeEntryWork, moviment["idMovimentsType"]);
            Assert.True((bool)moviment["treated"]);
        }

        [Fact]
        public void AutomaticInsAndOutsAddTheScheduledMovementsThatAreDueOnce()
        {
            var service = NewService();
            // A schedule from 00:00 to 23:59:59 makes the entry due whatever the clock says, and
            // deleting the breaks leaves no break movement due.
            ServiceFixture.Execute(@"UPDATE Employees SET automaticInsOuts = 1 WHERE idEmployees = 'emp7';
                UPDATE SchedulesLines SET entryHour = '2001-01-01 00:00:00', exitHour = '2001-01-01 23:59:59'; DELETE FROM SchedulesBreaks;");
            Assert.Equal("emp7", service.Logic.DbMethods.GetEmployeesAutomaticInsOutsGroupWithDate().Rows[0]["idEmployee"]);

            service.Logic.Core.verifyAutomaticInsOuts("emp7");
            // Called twice, yet only one entry results.
            service.Logic.Core.verifyAutomaticInsOuts("emp7");

            Assert.Equal(new[] { Oids.oidMovimentsTypeEntryWork }, Types(Today));
            // The entry is dated at the scheduled 00:00 of today.
            Assert.Equal(Today, ServiceFixture.Query("SELECT date FROM Moviments").Rows[0][0]);
        }
    }
}
