using System;
using System.Data;
using System.Linq;
using System.Reflection;
using time.track.logic;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class AlertsTests
    {
        static readonly DateTime Tomorrow4 = DateTime.Today.AddDays(1).AddHours(4);
        time.track.timetrackService service;

        public AlertsTests()
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False", "", "http://portal");
            service = new time.track.timetrackService("");
            Employee("emp1", 1, "Ana", "ana@acme.pt", "ana@home.pt", "911111111", "");
        }

        static void Sql(string sql, params object[] args)
        {
            ServiceFixture.Execute(string.Format(sql, args.Select(a => a is DateTime ? ((DateTime)a).ToString("yyyy-MM-dd HH:mm:ss") : a).ToArray()));
        }

        static DataTable Rows(string sql)
        {
            return ServiceFixture.Query(sql);
        }

        static void Employee(string id, int number, string name, string companyEmail, string personalEmail, string mobile, string idSuperior)
        {
            Sql("INSERT INTO Employees (idEmployees, number, name, companyEmail, personalEmail, companyMobilePhone, idSuperior) VALUES ('{0}', {1}, '{2}', '{3}', '{4}', '{5}', '{6}')",
                id, number, name, companyEmail, personalEmail, mobile, idSuperior);
        }

        /// <summary>An alert of the type with the properties, given to the employee as "ea-" + idAlerts.</summary>
        static void Alert(string idAlerts, string type, string properties, string idEmployees = "emp1", string flags = "1, 0, 0, 0, '', ''", string schedule = "0, 1, 0, '', NULL, ''")
        {
            Sql(@"INSERT INTO Alerts (idAlerts, idAlertType, properties, sendToEmployees, sendToEmployeesSMS, sendToSuperior, sendToSuperiorSMS, sendToSpecificEmail, sendToSpecificSMS,
                employeesSubjectTemplate, employeesBodyTemplate, superiorSubjectTemplate, superiorBodyTemplate)
                VALUES ('{0}', '{1}', '{2}', {3}, 'Alert {{{{name}}}}', 'Hi {{{{name}}}}: {{{{occurrenceDate}}}} {{{{alertLimit}}}}/{{{{daysTotal}}}}/{{{{hoursTotal}}}}{{{{documentType}}}}{{{{deviceName}}}}',
                'Sup {{{{name}}}}', 'Employee {{{{number}}}} {{{{name}}}}')", idAlerts, type, properties, flags);
            Sql(@"INSERT INTO EmployeesAlerts (idEmployeesAlerts, idAlerts, idEmployees, oneTimePerMonth, dayOfMonth, [repeat], daysToRepeat, [date], [time])
                VALUES ('ea-{0}', '{0}', '{1}', {2})", idAlerts, idEmployees, schedule);
        }

        /// <summary>One cycle of the worker (executeTasks), which evaluates the employee alerts due.</summary>
        void RunAlerts()
        {
            typeof(time.track.timetrackService).GetField("m_shutdownEvent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, new System.Threading.ManualResetEvent(false));
            typeof(time.track.timetrackService).GetMethod("executeTasks", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
        }

        DataTable Get(string field)
        {
            return (DataTable)typeof(time.track.timetrackService).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
        }

        static DateTime Stamp(string idAlerts)
        {
            return Convert.ToDateTime(Rows("SELECT lastProcess FROM EmployeesAlerts WHERE idEmployeesAlerts = 'ea-" + idAlerts + "'").Rows[0][0]);
        }

        static string[] Emails(string columns = "emailsToSend")
        {
            return Rows("SELECT " + columns + " FROM AlertsEmail ORDER BY createdAt, emailsToSend").Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        static string[] Sms()
        {
            return Rows("SELECT numberToSend || '|' || messageToSend || '|' || idAlertType FROM AlertsSMS ORDER BY numberToSend, messageToSend").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public void ABirthdayAlertQueuesItsFilledMessagesToEveryRecipientAndIsStampedForTomorrow()
        {
            Employee("sup1", 2, "Rui", "abc", "rui@home.pt", "922222222", "");
            Employee("sup2", 3, "Eva", "eva@acme.pt", "", "", "");
            Sql("UPDATE Employees SET idSuperior = 'sup1', personalMobilePhone = '933333333', companyMobilePhone = '' WHERE idEmployees = 'emp1'");
            Sql("INSERT INTO EmployeesSuperiors (idEmployees, idEmployeesSuperior) VALUES ('emp1', 'sup2'), ('emp1', 'sup1')");
            Sql("UPDATE Employees SET dateBirth = '{0}' WHERE idEmployees = 'emp1'", DateTime.Today.AddYears(-30).ToString("yyyy-MM-dd"));
            Alert("a1", Oids.oidAlertsTypeBirthday, "", flags: "1, 1, 1, 1, 'boss@acme.pt,hr@acme.pt', '944444444;;955555555'");

            RunAlerts();

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.Equal(new[]
            {
                "ana@acme.pt|Alert Ana|Hi Ana: " + today + " //|alert-birthday",
                "boss@acme.pt;hr@acme.pt|Alert Ana|Hi Ana: " + today + " //|alert-birthday",
                "boss@acme.pt;hr@acme.pt|Sup Ana|Employee 1 Ana|alert-birthday",
                "rui@home.pt;eva@acme.pt;|Sup Ana|Employee 1 Ana|alert-birthday",
            }, Emails("emailsToSend, subjecToSend, bodyToSend, idAlertType").OrderBy(e => e).ToArray());
            Assert.Equal(new[]
            {
                "922222222|Employee 1 Ana|alert-birthday",
                "933333333|Hi Ana: " + today + " //|alert-birthday",
                "944444444|Employee 1 Ana|alert-birthday", "944444444|Hi Ana: " + today + " //|alert-birthday",
                "955555555|Employee 1 Ana|alert-birthday", "955555555|Hi Ana: " + today + " //|alert-birthday",
            }, Sms());
            Assert.Equal(Tomorrow4, Stamp("a1"));
            Assert.Equal("ea-a1", Rows("SELECT DISTINCT idAlerts FROM AlertsEmail").Rows[0][0]);

            RunAlerts();
            Assert.Equal(4, Emails().Length);
        }

        [Fact]
        public void DatesMatchOnlyOnTheirDay()
        {
            Sql("UPDATE Employees SET dateBirth = '{0}', joinDate = '{1}' WHERE idEmployees = 'emp1'", DateTime.Today.AddYears(-30).AddDays(1), DateTime.Today.AddYears(-5));
            Alert("birthday", Oids.oidAlertsTypeBirthday, "");
            Alert("years5", Oids.oidAlertsTypeHomeYears, "5");
            Alert("years4", Oids.oidAlertsTypeHomeYears, "4");

            RunAlerts();

            Assert.Equal(new[] { "alert-home-years" }, Emails("idAlertType"));
            Assert.Equal(Tomorrow4, Stamp("birthday"));
            Assert.Equal(Tomorrow4, Stamp("years4"));
        }

        [Fact]
        public void DocumentsEndingComparesEachEndDateWithTodayPlusTheDays()
        {
            DateTime end = DateTime.Today.AddDays(30);
            Sql("INSERT INTO EmployeesContracts (idEmployeesContracts, idEmployees, startDate, endDate) VALUES ('c1', 'emp1', '2020-01-01', '{0}'), ('c2', 'emp1', '2021-01-01', '{1}')", end, end.AddDays(1));
            Sql("INSERT INTO EmployeesSkills (idEmployeesSkills, idEmployees, dateEnd) VALUES ('s1', 'emp1', '{0}'), ('s2', 'emp1', '{0}')", end);
            Sql("INSERT INTO EmployeesDocuments (idEmployeesDocuments, idEmployees, expirationDate) VALUES ('d1', 'emp1', '{0}'), ('d2', 'emp1', '{0}'), ('d3', 'emp1', NULL)", end);
            Sql("INSERT INTO AptitudeExams (idAptitudeExams, idEmployees, expirationDate) VALUES ('x1', 'emp1', '{0}')", end.AddDays(-1));
            Sql("UPDATE Employees SET identityTicketDate = '{0}' WHERE idEmployees = 'emp1'", end);
            Alert("docs", Oids.oidAlertsTypeDocumentsEnding, "days=30:12467", schedule: "1, " + DateTime.Today.Day + ", 0, '', NULL, ''");

            RunAlerts();

            // contract 1 is not the last one, skills send once, ID card once, documents once each, the exam is a day off
            Assert.Equal(4, Emails().Length);
            Assert.Equal(Tomorrow4, Stamp("docs"));
        }

        [Fact]
        public void ScheduledTypesRunOnlyWhenDueOtherwiseTheyAreStampedNow()
        {
            DateTime now = DateTime.Now;
            Alert("monthly", Oids.oidAlertsTypePackageHoursAvailable, "", schedule: "1, " + now.Day + ", 0, '', NULL, ''");
            Alert("otherDay", Oids.oidAlertsTypePackageHoursAvailable, "", schedule: "1, " + now.AddDays(1).Day + ", 0, '', NULL, ''");
            Alert("weekday", Oids.oidAlertsTypePackageHoursAvailable, "", schedule: "0, 1, 1, '" + ((int)now.DayOfWeek + 1) + "', NULL, '" + now.AddHours(1).ToString("HH:mm") + "'");
            Alert("noTime", Oids.oidAlertsTypePackageHoursAvailable, "", schedule: "0, 1, 0, '', '" + now.ToString("yyyy-MM-dd") + "', ''");

            RunAlerts();

            Assert.Single(Emails());
            Assert.Equal(Tomorrow4, Stamp("monthly"));
            foreach (string id in new[] { "otherDay", "weekday", "noTime" })
            {
                Assert.InRange(Stamp(id), now.AddSeconds(-1), DateTime.Now);
            }
        }

        [Fact]
        public void DocumentsNotFilledSendsOneMessagePerEmptyFieldAsked()
        {
            Sql("UPDATE Employees SET fiscalNumber = '123456789', identityTicket = '1', passportNumber = 'P', nib = '', socialSecurity = '' WHERE idEmployees = 'emp1'");
            Alert("fields", Oids.oidAlertsTypeDocumentsNotFilled, "1;12;13", schedule: "1, " + DateTime.Today.Day + ", 0, '', NULL, ''");

            RunAlerts();

            Assert.Equal(new[] { "NIB", "Segurança Social" }, Emails("bodyToSend").Select(b => b.Split('/').Last()).OrderBy(b => b).ToArray());
        }

        [Fact]
        public void ReportsAvailableAddsARequestPerSuperiorOrOneAccessRequest()
        {
            Employee("sup1", 2, "Rui", "rui@acme.pt", "", "", "");
            Sql("UPDATE Employees SET idSuperior = 'sup1' WHERE idEmployees = 'emp1'");
            string due = "1, " + DateTime.Today.Day + ", 0, '', NULL, ''";
            Alert("report", Oids.oidAlertsTypeReportsAvailaible, "2", schedule: due);

            RunAlerts();

            DataRow request = Get("_dtEmployeesReport").Rows.Cast<DataRow>().Single();
            Assert.Equal("emp1|sup1|ea-report|2", string.Join("|", request["idEmployees"], request["idSuperior"], request["idEmployeesAlerts"], request["report"]));
            Assert.Empty(Get("_dtAccessReport").Rows);

            Sql("UPDATE Alerts SET properties = '5|1;2;'");
            Sql("UPDATE EmployeesAlerts SET lastProcess = NULL");
            RunAlerts();

            Assert.Empty(Get("_dtEmployeesReport").Rows);
            Assert.Equal("5|1;2;", Get("_dtAccessReport").Rows[0]["report"]);
        }

        [Fact]
        public void EventTypesAreParkedForAYearAndOthersWithoutABranchAreNotStamped()
        {
            Alert("event", Oids.oidAlertsTypeMarkVacations, "");
            Alert("none", Oids.oidAlertsTypeMonthlyPayment, "");

            RunAlerts();

            Assert.Equal(DateTime.Today.AddYears(1), Stamp("event").Date);
            Assert.Empty(Rows("SELECT lastProcess FROM EmployeesAlerts WHERE idEmployeesAlerts = 'ea-none' AND lastProcess IS NOT NULL").Rows);
            Assert.Empty(Emails());
        }

        [Fact]
        public void InfoOfScheduleListsTheDevicesOfTheEmployeesTimeZones()
        {
            DateTime day = DateTime.Today.AddDays(2);
            Sql("INSERT INTO Devices (idDevices, name, ipAddress, type) VALUES ('d1', 'Door', '127.0.0.1', ''), ('d2', 'Gate', '127.0.0.1', ''), ('d3', 'Lab', '127.0.0.1', '')");
            Sql("INSERT INTO TimeZones (idTimeZones, idDevices, daysOfWeek) VALUES ('z1', 'd1', '{0}'), ('z2', 'd2', '{0}'), ('z3', 'd3', '{1}')", (int)day.DayOfWeek + 1, (int)day.AddDays(1).DayOfWeek + 1);
            Sql("INSERT INTO EmployeesTimeZones (idEmployeesTimeZones, idEmployees, idTimeZones, startDate, endDate) VALUES ('e1', 'emp1', 'z1', NULL, NULL), ('e2', 'emp1', 'z2', '{0}', NULL), ('e3', 'emp1', 'z3', NULL, NULL)", day.AddDays(1));
            Alert("info", Oids.oidAlertsTypeInfoOfSchedule, "2", schedule: "1, " + DateTime.Today.Day + ", 0, '', NULL, ''");

            RunAlerts();

            Assert.EndsWith("//Door", Emails("bodyToSend").Single());
        }

        [Fact]
        public void PeriodCountsAreComparedWithTheAlertsLimit()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            Sql("INSERT INTO WorkResume (idWorkResume, idEmployees, date, extraHours) VALUES ('w1', 'emp1', '{0}', '2001-01-01 02:30:00'), ('w2', 'emp1', '{1}', '2001-01-01 01:00:00')", yesterday, yesterday.AddDays(-1));
            Sql("INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate) VALUES ('f1', 'emp1', '{0}', '{2}', '{2}'), ('f2', 'emp1', '{1}', '{2}', '{2}'), ('f3', 'emp1', '{0}', '{3}', '{3}')",
                Oids.oidReasonsFault, Oids.oidReasonsFaultFixedSchedule, yesterday, DateTime.Today);
            Alert("day2", Oids.oidAlertsTypeDayExtraHours, "2");
            Alert("day3", Oids.oidAlertsTypeDayExtraHours, "3");
            Alert("monthFaults0", Oids.oidAlertsTypeMonthFaults, "0");
            Alert("yearFaults1", Oids.oidAlertsTypeYearFaults, "1");
            Alert("fixed", Oids.oidAlertsTypeFixedScheduleFailure, "");

            RunAlerts();

            Assert.Equal(new[] { "alert-day-extra-hours|2/1/" + 2.5, "alert-fixed-schedule-failure|/1/", "alert-month-faults|0/1/" },
                Emails("idAlertType, bodyToSend").Select(e => e.Split('|')[0] + "|" + e.Split(' ').Last()).OrderBy(e => e).ToArray());
            Assert.All(new[] { "day2", "day3", "monthFaults0", "yearFaults1", "fixed" }, id => Assert.Equal(Tomorrow4, Stamp(id)));
        }

        [Fact]
        public void MovementsOnADayWhoseAbsenceAsksForAlertsAreReportedOtherwiseTheAlertKeepsWatching()
        {
            Sql("INSERT INTO Reasons (idReasons, name, alertsWhenMovements) VALUES ('sick', 'Sick', 1)");
            Sql("INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate) VALUES ('a1', 'emp1', 'sick', '{0}', '{0}'), ('a2', 'emp2', 'sick', '{0}', '{0}')", DateTime.Today);
            Employee("emp2", 2, "Rui", "rui@acme.pt", "", "", "");
            Sql("INSERT INTO Moviments (idMoviments, idEmployees, date, workCode) VALUES ('m1', 'emp1', '{0}', ''), ('m2', 'emp2', '{0}', 'T1')", DateTime.Today.AddMinutes(1));
            Alert("watch1", Oids.oidAlertsTypeMovementsWithReasons, "");
            Alert("watch2", Oids.oidAlertsTypeMovementsWithReasons, "", "emp2");
            DateTime now = DateTime.Now;

            RunAlerts();

            Assert.Equal(new[] { "ana@acme.pt" }, Emails());
            Assert.Equal(Tomorrow4, Stamp("watch1"));
            Assert.InRange(Stamp("watch2"), now.AddSeconds(-1), DateTime.Now);
        }

        [Fact]
        public void TasksToApproveWaitUntilEightOClock()
        {
            Sql("INSERT INTO Moviments (idMoviments, idEmployees, date, isTask, approved) VALUES ('t1', 'emp1', '{0}', 1, 0), ('t2', 'emp1', '{1}', 1, 1)", DateTime.Now.AddDays(-3), DateTime.Now.AddDays(-5));
            Alert("tasks", Oids.oidAlertsTypeMovementsTasksToBeApproved, "2");
            Alert("tasks4", Oids.oidAlertsTypeMovementsTasksToBeApproved, "4");

            RunAlerts();

            bool afterEight = DateTime.Now.Hour >= 8;
            Assert.Equal(afterEight ? 1 : 0, Emails().Length);
            Assert.Equal(afterEight ? 2 : 0, Rows("SELECT * FROM EmployeesAlerts WHERE lastProcess IS NOT NULL").Rows.Count);
        }

        [Fact]
        public void TheQueueSkipsASecondMessageForTheSameKeyAndDayWhenAsked()
        {
            Alert("a1", Oids.oidAlertsTypeLate, "");
            DbMethods db = service.Logic.DbMethods;

            db.AddAlertsEmail("ea-a1", "x@acme.pt", "S", "B1", "", true, false);
            db.AddAlertsEmail("ea-a1", "x@acme.pt", "S", "B2", "", true, false);
            db.AddAlertsEmail("ea-a1", "y@acme.pt", "S", "B1", "", false, true);
            db.AddAlertsEmail("ea-a1", "y@acme.pt", "S", "B1", "", false, true);
            db.AddAlertsEmail("ea-a1", "y@acme.pt", "S", "B2", "", false, true);
            db.AddAlertsEmail("ea-a1", "y@acme.pt", "S", "B2", "", false, false);
            Sql("UPDATE AlertsEmail SET createdAt = '{0}' WHERE emailsToSend = 'x@acme.pt'", DateTime.Today.AddSeconds(-1));
            db.AddAlertsEmail("ea-a1", "x@acme.pt", "S", "B1", "", true, false);
            db.AddAlertsSMS("ea-a1", "911", "T", true);
            db.AddAlertsSMS("ea-a1", "911", "T", true);
            db.AddAlertsSMS("ea-a1", "911", "T", false);

            Assert.Equal(new[] { "x@acme.pt|B1", "x@acme.pt|B1", "y@acme.pt|B1", "y@acme.pt|B2", "y@acme.pt|B2" }, Emails("emailsToSend, bodyToSend").OrderBy(e => e).ToArray());
            Assert.Equal(new[] { "911|T|alert-late", "911|T|alert-late" }, Sms());
        }
    }
}
