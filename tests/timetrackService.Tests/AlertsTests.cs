/*
 * Exercises the service's alert step against a fresh database for each test: the constructor
 * recreates the database and settings, builds the service, runs its worker once and adds the
 * employee emp1. Each test inserts employees, alerts with their EmployeesAlerts link and the work
 * rows an alert type looks at, then calls the private processAlerts through reflection. Results
 * are read back as the AlertsEmail and AlertsSMS queues, the lastProcess stamp of each link and
 * the service's private report tables. Queue joins each row with '|' and sorts the rows, so
 * assertions do not depend on the order in which the service queues messages.
 */
using System;
using System.Data;
using System.Linq;
using time.track.logic;
using Xunit;

namespace timetrackService.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which these tests need since each
    /// recreates the database the others read.
    /// </summary>
    [Collection("service")]
    public class AlertsTests
    {
        static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);
        /// <summary>
        /// Tomorrow at 04:00, the lastProcess the tests expect once a daily alert has run today,
        /// whether or not it queued anything.
        /// </summary>
        static readonly DateTime Tomorrow4 = DateTime.Today.AddDays(1).AddHours(4);
        /// <summary>
        /// Schedule columns for Alert that make a link due once a month on today's day:
        /// oneTimePerMonth 1, dayOfMonth today, no repeat, no date and no time.
        /// </summary>
        static readonly string Due = "1, " + DateTime.Today.Day + ", 0, '', NULL, ''";
        readonly time.track.timetrackService service;

        public AlertsTests()
        {
            // The database and settings must exist before the service is built, and the worker's
            // first cycle must run before RunAlerts, which relies on the report tables that cycle
            // sets up.
            ServiceFixture.NewDatabase();
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False");
            service = new time.track.timetrackService("");
            ServiceFixture.RunWorker(service);
            Employee("emp1", 1, "Ana", "ana@acme.pt", "911111111");
        }

        static void Employee(string id, int number, string name, string companyEmail, string mobile)
        {
            ServiceFixture.ExecuteFormat("INSERT INTO Employees (idEmployees, number, name, companyEmail, personalEmail, companyMobilePhone) VALUES ('{0}', {1}, '{2}', '{3}', '{2}@home.pt', '{4}')",
                id, number, name, companyEmail, mobile);
        }

        /// <summary>An alert given to the employee as "ea-" + idAlerts (flags: recipients; schedule: needToExecute's columns).</summary>
        static void Alert(string idAlerts, string type, string properties, string idEmployees = "emp1", string flags = "1, 0, 0, 0, '', ''", string schedule = "0, 1, 0, '', NULL, ''")
        {
            // Each brace is doubled twice for the format call, so the stored templates hold
            // {{name}} and the other placeholders; the employee body ends with limit/days/hours
            // followed by documentType and deviceName, which later tests cut out of the queued
            // text.
            ServiceFixture.ExecuteFormat(@"INSERT INTO Alerts (idAlerts, idAlertType, properties, sendToEmployees, sendToEmployeesSMS, sendToSuperior, sendToSuperiorSMS, sendToSpecificEmail, sendToSpecificSMS,
                employeesSubjectTemplate, employeesBodyTemplate, superiorSubjectTemplate, superiorBodyTemplate) VALUES ('{0}', '{1}', '{2}', {3}, 'Alert {{{{name}}}}',
                'Hi {{{{name}}}}: {{{{occurrenceDate}}}} {{{{alertLimit}}}}/{{{{daysTotal}}}}/{{{{hoursTotal}}}}{{{{documentType}}}}{{{{deviceName}}}}', 'Sup {{{{name}}}}', 'Employee {{{{number}}}} {{{{name}}}}')",
                idAlerts, type, properties, flags);
            // The schedule string fills oneTimePerMonth, dayOfMonth, repeat, daysToRepeat, date
            // and time in that order.
            ServiceFixture.ExecuteFormat("INSERT INTO EmployeesAlerts (idEmployeesAlerts, idAlerts, idEmployees, oneTimePerMonth, dayOfMonth, [repeat], daysToRepeat, [date], [time]) VALUES ('ea-{0}', '{0}', '{1}', {2})",
                idAlerts, idEmployees, schedule);
        }

        /// <summary>The worker's alert step (its report tables come from the constructor's cycle).</summary>
        void RunAlerts()
        {
            // Only the links the data layer returns for the current time are processed, so a link
            // already stamped for later is left out; the reports test clears lastProcess before
            // its second run for this reason.
            ServiceFixture.InvokePrivate(service, "processAlerts", service.Logic.DbMethods.getEmployeesAlertsByLastProcess(DateTime.Now));
        }

        DataTable Report(string field)
        {
            // The table is a field of the service and outlives a run, so its rows stay until a
            // test clears them.
            return (DataTable)ServiceFixture.PrivateField(field).GetValue(service);
        }

        static DateTime? Stamp(string idAlerts)
        {
            object value = ServiceFixture.Query("SELECT lastProcess FROM EmployeesAlerts WHERE idEmployeesAlerts = 'ea-" + idAlerts + "'").Rows[0][0];
            // A link processAlerts did not stamp keeps NULL and gives null here, which tests
            // assert for alerts that were not run to the end.
            return value == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(value);
        }

        static string[] Queue(string columns, string table = "AlertsEmail")
        {
            // table may carry a trailing clause, as the GROUP BY of the dates test does; a NULL
            // column shows as an empty field between the '|' separators.
            return ServiceFixture.Query("SELECT " + columns + " FROM " + table).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(e => e).ToArray();
        }

        [Fact]
        public void ABirthdayAlertQueuesItsFilledMessagesToEveryRecipientAndIsStampedForTomorrow()
        {
            Employee("sup1", 2, "Rui", "abc", "922222222");
            Employee("sup2", 3, "Eva", "eva@acme.pt", "");
            // emp1 turns 30 today and has only a personal mobile, so the employee SMS is expected
            // on 933333333.
            ServiceFixture.ExecuteFormat("UPDATE Employees SET idSuperior = 'sup1', companyMobilePhone = '', personalMobilePhone = '933333333', dateBirth = '{0}' WHERE idEmployees = 'emp1'", DateTime.Today.AddYears(-30));
            // sup1 is both idSuperior and a row here, yet the expected list names it once.
            ServiceFixture.ExecuteFormat("INSERT INTO EmployeesSuperiors (idEmployees, idEmployeesSuperior) VALUES ('emp1', 'sup2'), ('emp1', 'sup1')");
            // All six recipient flags are set; the empty entry between the two specific SMS
            // numbers is expected to yield no message.
            Alert("a1", Oids.oidAlertsTypeBirthday, "", flags: "1, 1, 1, 1, 'boss@acme.pt,hr@acme.pt', '944444444;;955555555'");

            RunAlerts();

            // The empty alertLimit, daysTotal and hoursTotal leave only the two slashes, and the
            // occurrence date is today formatted yyyy-MM-dd.
            string hi = "Hi Ana: " + DateTime.Today.ToString("yyyy-MM-dd") + " //";
            // The specific addresses get both the employee and the superior message, joined with
            // ';', and the superiors' list ends with ';'.
            Assert.Equal(new[]
            {
                "ana@acme.pt|Alert Ana|" + hi, "boss@acme.pt;hr@acme.pt|Alert Ana|" + hi,
                "boss@acme.pt;hr@acme.pt|Sup Ana|Employee 1 Ana", "Rui@home.pt;eva@acme.pt;|Sup Ana|Employee 1 Ana",
            }, Queue("emailsToSend, subjecToSend, bodyToSend"));
            // The superior text goes to sup1 and both specific numbers, the employee text to
            // emp1's personal mobile and both specific numbers.
            Assert.Equal(new[]
            {
                "922222222|Employee 1 Ana", "933333333|" + hi, "944444444|Employee 1 Ana", "944444444|" + hi, "955555555|Employee 1 Ana", "955555555|" + hi,
            }, Queue("numberToSend, messageToSend", "AlertsSMS"));
            Assert.Equal(Tomorrow4, Stamp("a1"));
        }

        [Fact]
        public void DatesMatchOnlyOnTheirDay()
        {
            DateTime end = DateTime.Today.AddDays(30);
            // The birthday falls tomorrow and the fifth anniversary of joinDate today, so of the
            // three date alerts only years5 is expected to queue.
            ServiceFixture.ExecuteFormat("UPDATE Employees SET dateBirth = '{0}', joinDate = '{1}', identityTicketDate = '{2}' WHERE idEmployees = 'emp1'", DateTime.Today.AddYears(-30).AddDays(1), DateTime.Today.AddYears(-5), end);
            // Contract c2 ends one day past the 30-day mark.
            ServiceFixture.ExecuteFormat("INSERT INTO EmployeesContracts (idEmployeesContracts, idEmployees, startDate, endDate) VALUES ('c1', 'emp1', '2020-01-01', '{0}'), ('c2', 'emp1', '2021-01-01', '{1}')", end, end.AddDays(1));
            ServiceFixture.ExecuteFormat("INSERT INTO EmployeesSkills (idEmployeesSkills, idEmployees, dateEnd) VALUES ('s1', 'emp1', '{0}'), ('s2', 'emp1', '{0}')", end);
            ServiceFixture.ExecuteFormat("INSERT INTO EmployeesDocuments (idEmployeesDocuments, idEmployees, expirationDate) VALUES ('d1', 'emp1', '{0}'), ('d2', 'emp1', '{0}')", end);
            Alert("birthday", Oids.oidAlertsTypeBirthday, "");
            Alert("years5", Oids.oidAlertsTypeHomeYears, "5");
            Alert("years4", Oids.oidAlertsTypeHomeYears, "4");
            Alert("docs", Oids.oidAlertsTypeDocumentsEnding, "days=30:1267", schedule: Due);

            RunAlerts();

            // Four documents-ending messages and one home-years message; the birthday alert queues
            // nothing yet is still stamped for tomorrow.
            Assert.Equal(new[] { "alert-documents-ending|4", "alert-home-years|1" }, Queue("idAlertType, COUNT(*)", "AlertsEmail GROUP BY idAlertType"));
            Assert.Equal(Tomorrow4, Stamp("birthday"));
            Assert.Equal(Tomorrow4, Stamp("docs"));
        }

        [Fact]
        public void ScheduledTypesRunWhenDueAndEachTypeSetsItsNextProcessTime()
        {
            DateTime now = DateTime.Now;
            Alert("monthly", Oids.oidAlertsTypePackageHoursAvailable, "", schedule: Due);
            // Repeats on today's weekday, numbered from 1 as DayOfWeek + 1, at an hour from now.
            Alert("weekday", Oids.oidAlertsTypePackageHoursAvailable, "", schedule: "0, 1, 1, '" + ((int)now.DayOfWeek + 1) + "', NULL, '" + now.AddHours(1).ToString("HH:mm") + "'");
            // A one-off date of today with no time.
            Alert("noTime", Oids.oidAlertsTypePackageHoursAvailable, "", schedule: "0, 1, 0, '', '" + now.ToString("yyyy-MM-dd") + "', ''");
            Alert("event", Oids.oidAlertsTypeMarkVacations, "");
            Alert("none", Oids.oidAlertsTypeMonthlyPayment, "");

            RunAlerts();

            // Of all five alerts, exactly one message is expected.
            Assert.Single(Queue("idAlerts"));
            Assert.Equal(Tomorrow4, Stamp("monthly"));
            // The repeating and dated links are stamped with the time of the run instead of a
            // later day.
            Assert.All(new[] { "weekday", "noTime" }, id => Assert.InRange(Stamp(id).Value, now.AddSeconds(-1), DateTime.Now));
            // The event type is pushed a year ahead, while the MonthlyPayment link is left
            // unstamped.
            Assert.Equal(DateTime.Today.AddYears(1), Stamp("event").Value.Date);
            Assert.Null(Stamp("none"));
        }

        [Fact]
        public void DocumentsNotFilledAndInfoOfScheduleNameWhatTheyFound()
        {
            // Codes are whole: 12 and 13 do not ask for the empty CC/BI (2) and passport (3).
            ServiceFixture.ExecuteFormat("UPDATE Employees SET fiscalNumber = '123456789', identityTicket = '', passportNumber = '', nib = '' WHERE idEmployees = 'emp1'");
            Alert("fields", Oids.oidAlertsTypeDocumentsNotFilled, "1;12;13", schedule: Due);
            // The Door zone's weekday is two days ahead and the Lab zone's three days ahead; with
            // property 2 only Door is expected.
            DateTime day = DateTime.Today.AddDays(2);
            ServiceFixture.ExecuteFormat("INSERT INTO Devices (idDevices, name) VALUES ('d1', 'Door'), ('d3', 'Lab')");
            ServiceFixture.ExecuteFormat("INSERT INTO TimeZones (idTimeZones, idDevices, daysOfWeek) VALUES ('z1', 'd1', '{0}'), ('z3', 'd3', '{1}')", (int)day.DayOfWeek + 1, (int)day.AddDays(1).DayOfWeek + 1);
            ServiceFixture.ExecuteFormat("INSERT INTO EmployeesTimeZones (idEmployeesTimeZones, idEmployees, idTimeZones, startDate) VALUES ('e1', 'emp1', 'z1', NULL), ('e3', 'emp1', 'z3', NULL)");
            Alert("info", Oids.oidAlertsTypeInfoOfSchedule, "2", schedule: Due);

            RunAlerts();

            // Splitting on '/' keeps the text after hoursTotal, that is documentType and
            // deviceName, so each entry is one missing field or one device name.
            Assert.Equal(new[] { "Door", "NIB", "Segurança Social" }, Queue("bodyToSend").Select(b => b.Split('/').Last()).OrderBy(b => b));
        }

        [Fact]
        public void ReportsAvailableAddsARequestPerSuperiorOrOneAccessRequest()
        {
            Employee("sup1", 2, "Rui", "rui@acme.pt", "");
            ServiceFixture.ExecuteFormat("UPDATE Employees SET idSuperior = 'sup1' WHERE idEmployees = 'emp1'");
            Alert("report", Oids.oidAlertsTypeReportsAvailaible, "2", schedule: Due);

            RunAlerts();

            // With property 2 one employee report request is held in memory for emp1's superior,
            // carrying the link id and the report code, and no access request.
            DataRow request = Report("_dtEmployeesReport").Rows.Cast<DataRow>().Single();
            Assert.Equal("emp1|sup1|ea-report|2", string.Join("|", request["idEmployees"], request["idSuperior"], request["idEmployeesAlerts"], request["report"]));
            Assert.Empty(Report("_dtAccessReport").Rows);

            // The first run's row is cleared, and lastProcess is reset so the link is offered
            // again.
            Report("_dtEmployeesReport").Clear();
            // A property with '|' is expected to become one access request carrying the whole
            // property text and no employee request.
            ServiceFixture.ExecuteFormat("UPDATE Alerts SET properties = '5|1;2;'");
            ServiceFixture.ExecuteFormat("UPDATE EmployeesAlerts SET lastProcess = NULL");
            RunAlerts();

            Assert.Empty(Report("_dtEmployeesReport").Rows);
            Assert.Equal("5|1;2;", Report("_dtAccessReport").Rows[0]["report"]);
        }

        [Fact]
        public void PeriodCountsAreComparedWithTheAlertsLimit()
        {
            // Extra hours of 2:30 yesterday and 1:00 the day before, carried in the time part.
            ServiceFixture.ExecuteFormat("INSERT INTO WorkResume (idWorkResume, idEmployees, date, extraHours) VALUES ('w1', 'emp1', '{0}', '2001-01-01 02:30:00'), ('w2', 'emp1', '{1}', '2001-01-01 01:00:00')", Yesterday, Yesterday.AddDays(-1));
            // Yesterday one plain fault and one fixed-schedule fault, today one plain fault.
            ServiceFixture.ExecuteFormat("INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate) VALUES ('f1', 'emp1', '{0}', '{2}', '{2}'), ('f2', 'emp1', '{1}', '{2}', '{2}'), ('f3', 'emp1', '{0}', '{3}', '{3}')",
                Oids.oidReasonsFault, Oids.oidReasonsFaultFixedSchedule, Yesterday, DateTime.Today);
            Alert("day2", Oids.oidAlertsTypeDayExtraHours, "2");
            Alert("monthFaults0", Oids.oidAlertsTypeMonthFaults, "0");
            Alert("yearFaults1", Oids.oidAlertsTypeYearFaults, "1");
            Alert("fixed", Oids.oidAlertsTypeFixedScheduleFailure, "");

            RunAlerts();

            // The last word of each body is alertLimit/daysTotal/hoursTotal: day2 shows limit 2
            // with 2.5 hours, month faults one day against limit 0, and yearFaults1 queues
            // nothing; 2.5 is concatenated in the current culture, so its decimal separator
            // follows it.
            Assert.Equal(new[] { "alert-day-extra-hours|2/1/" + 2.5, "alert-fixed-schedule-failure|/1/", "alert-month-faults|0/1/" },
                Queue("idAlertType, bodyToSend").Select(e => e.Split('|')[0] + "|" + e.Split(' ').Last()));
            // Every period alert is stamped for tomorrow, including the one that queued nothing.
            Assert.All(new[] { "day2", "monthFaults0", "yearFaults1", "fixed" }, id => Assert.Equal(Tomorrow4, Stamp(id)));
        }

        [Fact]
        public void WorkResumeStreaksAndTasksWaitUntilEightOClock()
        {
            // A fault three days ago, then lates of 10 and 35 minutes on the two following days;
            // the late time is carried in the time part.
            ServiceFixture.ExecuteFormat(@"INSERT INTO WorkResume (idWorkResume, idEmployees, date, late, lateTime, fault) VALUES ('w3', 'emp1', '{0}', 0, NULL, 1),
                ('w2', 'emp1', '{1}', 1, '2001-01-01 00:10:00', 0), ('w1', 'emp1', '{2}', 1, '2001-01-01 00:35:00', 0)", Yesterday.AddDays(-2), Yesterday.AddDays(-1), Yesterday);
            // An unapproved task three days old and an approved one five days old.
            ServiceFixture.ExecuteFormat("INSERT INTO Moviments (idMoviments, idEmployees, date, isTask, approved) VALUES ('t1', 'emp1', '{0}', 1, 0), ('t2', 'emp1', '{1}', 1, 1)", DateTime.Now.AddDays(-3), DateTime.Now.AddDays(-5));
            Alert("limit30", Oids.oidAlertsTypeLateLimite, "30");
            Alert("limit50", Oids.oidAlertsTypeLateLimite, "50");
            Alert("lates2", Oids.oidAlertsTypeConsecutivesLates, "2");
            Alert("faults1", Oids.oidAlertsTypeConsecutiveFaults, "1");
            Alert("tasks2", Oids.oidAlertsTypeMovementsTasksToBeApproved, "2");
            Alert("tasks4", Oids.oidAlertsTypeMovementsTasksToBeApproved, "4");

            RunAlerts();

            // Before 08:00 only the late-limit check is expected to run: the streak and task
            // alerts queue nothing and keep a NULL lastProcess, so the expected results depend on
            // when the test runs.
            bool afterEight = DateTime.Now.Hour >= 8;
            // 35 minutes passes limit 30 but not 50, the two lates meet lates2, the three-day-old
            // task passes 2 but not 4, and the single fault followed by lates queues nothing for
            // faults1.
            Assert.Equal(afterEight ? new[] { "alert-consecutive-lates", "alert-late-limit", "alert-task-movements-to-approve" } : new[] { "alert-late-limit" }, Queue("idAlertType"));
            Assert.Equal(Tomorrow4, Stamp("limit50"));
            Assert.All(new[] { "lates2", "faults1", "tasks4" }, id => Assert.Equal(afterEight ? Tomorrow4 : (DateTime?)null, Stamp(id)));
        }

        [Fact]
        public void PunchChecksFollowTheScheduleHolidaysAndAbsences()
        {
            Employee("emp2", 2, "Rui", "rui@acme.pt", "");
            Employee("emp3", 3, "Eva", "eva@acme.pt", "");
            // emp2 does not ignore holidays, so yesterday's holiday spares it from the
            // missing-punch check.
            ServiceFixture.ExecuteFormat("UPDATE Employees SET ignoreHolidays = 1 WHERE idEmployees IN ('emp1', 'emp3')");
            ServiceFixture.ExecuteFormat("INSERT INTO Holidays (idHolidays, date, description) VALUES ('h1', '{0}', 'Holiday')", Yesterday);
            ServiceFixture.ExecuteFormat("INSERT INTO Schedules (idSchedules, name) VALUES ('all', 'All week')");
            // One line for each weekday 1 to 7, 09:00 to 18:00, so every day is a working day.
            ServiceFixture.ExecuteFormat("INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour) " + string.Join(" UNION ALL ", Enumerable.Range(1, 7).Select(d => "SELECT 'l" + d + "', 'all', " + d + ", '2001-01-01 09:00:00', '2001-01-01 18:00:00'")));
            ServiceFixture.ExecuteFormat("INSERT INTO EmployeesSchedules (idEmployeesSchedules, idEmployees, idSchedules, startDate) VALUES ('s1', 'emp1', 'all', '2020-01-01'), ('s2', 'emp2', 'all', '2020-01-01'), ('s3', 'emp3', 'all', '2020-01-01')");
            // emp3 punched yesterday at 09:00; emp1 and emp2 punch one minute after midnight
            // today, emp2's as a task with a work code.
            ServiceFixture.ExecuteFormat("INSERT INTO Moviments (idMoviments, idEmployees, date, workCode, isTask) VALUES ('m1', 'emp3', '{0}', '', 0), ('m2', 'emp1', '{1}', '0', 0), ('m3', 'emp2', '{1}', 'T1', 1)", Yesterday.AddHours(9), DateTime.Today.AddMinutes(1));
            ServiceFixture.ExecuteFormat("INSERT INTO Reasons (idReasons, name, alertsWhenMovements) VALUES ('sick', 'Sick', 1)");
            // emp1 and emp2 are absent today for a reason that asks for alerts when punches exist.
            ServiceFixture.ExecuteFormat("INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate) VALUES ('a1', 'emp1', 'sick', '{0}', '{0}'), ('a2', 'emp2', 'sick', '{0}', '{0}')", DateTime.Today);
            foreach (string emp in new[] { "emp1", "emp2", "emp3" })
            {
                Alert("missing" + emp, Oids.oidAlertsTypeMovimentMissing, "", emp);
                Alert("reasons" + emp, Oids.oidAlertsTypeMovementsWithReasons, "", emp);
            }
            DateTime now = DateTime.Now;

            RunAlerts();

            // missing: emp2's day is a holiday, emp3 punched; with reasons: emp2 punched only with a work code
            Assert.Equal(new[] { "alert-movements-with-reasons|ana@acme.pt", "alert-moviment-missing|ana@acme.pt" }, Queue("idAlertType, emailsToSend"));
            // emp1's check is stamped for tomorrow, while emp2's is stamped with the time of the
            // run.
            Assert.Equal(Tomorrow4, Stamp("reasonsemp1"));
            Assert.InRange(Stamp("reasonsemp2").Value, now.AddSeconds(-1), DateTime.Now);
        }

        [Fact]
        public void TheQueueSkipsASecondMessageForTheSameKeyAndDayWhenAsked()
        {
            Alert("a1", Oids.oidAlertsTypeLate, "");
            DbMethods db = service.Logic.DbMethods;

            // With the sixth argument set, the second message for this key and day is expected to
            // be skipped though its body differs.
            db.AddAlertsEmail("ea-a1", "x@acme.pt", "S", "B1", "", true, false);
            db.AddAlertsEmail("ea-a1", "x@acme.pt", "S", "B2", "", true, false);
            // With the seventh argument set, only the repeat of the same body is expected to be
            // skipped.
            db.AddAlertsEmail("ea-a1", "y@acme.pt", "S", "B1", "", false, true);
            db.AddAlertsEmail("ea-a1", "y@acme.pt", "S", "B1", "", false, true);
            db.AddAlertsEmail("ea-a1", "y@acme.pt", "S", "B2", "", false, true);
            // Moving x's message to yesterday lets the same message be queued again today.
            ServiceFixture.ExecuteFormat("UPDATE AlertsEmail SET createdAt = '{0}' WHERE emailsToSend = 'x@acme.pt'", Yesterday);
            db.AddAlertsEmail("ea-a1", "x@acme.pt", "S", "B1", "", true, false);
            // The second SMS with true is expected to be skipped; the third, with false, is queued
            // anyway.
            db.AddAlertsSMS("ea-a1", "911", "T", true);
            db.AddAlertsSMS("ea-a1", "911", "T", true);
            db.AddAlertsSMS("ea-a1", "911", "T", false);

            Assert.Equal(new[] { "x@acme.pt|B1", "x@acme.pt|B1", "y@acme.pt|B1", "y@acme.pt|B2" }, Queue("emailsToSend, bodyToSend"));
            // idAlertType is expected to come from the link's alert, a1 of the Late type.
            Assert.Equal(new[] { "911|T|alert-late", "911|T|alert-late" }, Queue("numberToSend, messageToSend, idAlertType", "AlertsSMS"));
        }
    }
}
