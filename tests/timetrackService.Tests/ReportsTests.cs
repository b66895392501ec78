/*
 * Checks the reports queued with the reports-available alert. The constructor renews the database
 * with the reports folder as the ninth settings value. It adds department dep1, superior boss
 * (Eva), and employees emp1 and emp2 on a 09:00 to 18:00 schedule with eight minimum hours every
 * weekday. Request adds the alert and makes it due today for both employees; Process instead fills
 * the service's private request table and calls processPDFs directly. Sheet reads the one workbook
 * written and Emails the queued emails.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using time.track.logic;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class ReportsTests
    {
        /// <summary>
        /// Read when the class is initialised; the tests count days back from it and from today.
        /// </summary>
        static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);
        static readonly string Reports = Path.Combine(ServiceFixture.Bin, "reports");
        readonly time.track.timetrackService service;

        public ReportsTests()
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.NewFolder(Reports);
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False", "", "", "", "", Reports);
            service = new time.track.timetrackService("");
            ServiceFixture.ExecuteFormat("INSERT INTO Departments (idDepartments, name) VALUES ('dep1', 'Produção')");
            ServiceFixture.ExecuteFormat(@"INSERT INTO Employees (idEmployees, number, name, idDepartments, idSuperior, companyEmail) VALUES ('boss', 9, 'Eva', 'dep1', '', 'eva@acme.pt'),
                ('emp1', 1, 'Ana', 'dep1', 'boss', ''), ('emp2', 2, 'Rui', 'dep1', 'boss', '')");
            ServiceFixture.ExecuteFormat("INSERT INTO Schedules (idSchedules, name) VALUES ('all', 'All week')");
            // One SELECT per weekday 1 to 7, joined with UNION ALL, so a single INSERT gives the
            // schedule every day.
            ServiceFixture.ExecuteFormat("INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour, minWorkHours) " + string.Join(" UNION ALL ",
                Enumerable.Range(1, 7).Select(d => "SELECT 'l" + d + "', 'all', " + d + ", '2001-01-01 09:00:00', '2001-01-01 18:00:00', '2001-01-01 08:00:00'")));
            ServiceFixture.ExecuteFormat("INSERT INTO EmployeesSchedules (idEmployeesSchedules, idEmployees, idSchedules, startDate) VALUES ('s1', 'emp1', 'all', '2020-01-01'), ('s2', 'emp2', 'all', '2020-01-01')");
        }

        static void Movements(string idEmployees, string idDevices, params DateTime[] dates)
        {
            foreach (DateTime date in dates)
            {
                ServiceFixture.ExecuteFormat("INSERT INTO Moviments (idMoviments, idEmployees, date, idDevices) VALUES ('{0}', '{1}', '{2}', '{3}')", Guid.NewGuid(), idEmployees, date, idDevices);
            }
        }

        /// <summary>A "reports available" alert (properties) given to emp1 and emp2, due today.</summary>
        static void Request(string properties, string sendToSuperior, string specificEmail)
        {
            ServiceFixture.ExecuteFormat(@"INSERT INTO Alerts (idAlerts, idAlertType, properties, sendToSuperior, sendToSpecificEmail, superiorSubjectTemplate, superiorBodyTemplate)
                VALUES ('rep', '{0}', '{1}', {2}, '{3}', 'Report', 'Attached')", Oids.oidAlertsTypeReportsAvailaible, properties, sendToSuperior, specificEmail);
            // oneTimePerMonth with today's day of month makes both requests due in this run.
            ServiceFixture.ExecuteFormat(@"INSERT INTO EmployeesAlerts (idEmployeesAlerts, idAlerts, idEmployees, oneTimePerMonth, dayOfMonth) VALUES ('ea1', 'rep', 'emp1', 1, {0}),
                ('ea2', 'rep', 'emp2', 1, {0})", DateTime.Today.Day);
        }

        /// <summary>The rows of the only sheet of the only report written, from row `from` on, cells joined by '|'.</summary>
        static string[] Sheet(int from)
        {
            // Single throws unless exactly one file is in the folder, so each report must start
            // from a renewed folder.
            string file = Directory.GetFiles(Reports).Single();
            Assert.Matches(@"Relatorio_\d{8}_\d{6}\.xlsx$", file);
            using (XLWorkbook wb = new XLWorkbook(file))
            {
                IXLWorksheet ws = wb.Worksheets.Single();
                // Cells run from column 1 to the sheet's last used column, so empty cells join as
                // empty text, like Rui's movements.
                return ws.RowsUsed().Where(r => r.RowNumber() >= from)
                         .Select(r => string.Join("|", r.Cells(1, ws.LastColumnUsed().ColumnNumber()).Select(c => c.GetFormattedString()))).ToArray();
            }
        }

        static string[] Emails()
        {
            return ServiceFixture.Query("SELECT emailsToSend, subjecToSend, attachPath FROM AlertsEmail").Rows.Cast<DataRow>()
                                 .Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void TheSuperiorGetsYesterdaysAttendanceOfHisEmployeesByEmail()
        {
            // Ana enters at 09:30, is out from 13:00 to 14:00 and exits at 18:30: 3.5 plus 4.5
            // hours.
            Movements("emp1", "device-default", Yesterday.AddHours(9.5), Yesterday.AddHours(13), Yesterday.AddHours(14), Yesterday.AddHours(18.5));
            Logic logic = (Logic)ServiceFixture.PrivateField("_logic").GetValue(service);
            // Recalculates yesterday for all employees before the run, using the logic read from
            // the service's private _logic.
            logic.Core.recalcData(logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false), "", Yesterday, Yesterday, true, false);
            Request("1", "1", "hr@acme.pt");

            ServiceFixture.RunWorker(service);

            string day = Yesterday.ToString("yyyy-MM-dd");
            // Ana's late entry and extra half hour, Rui's fault
            Assert.Equal(new[]
            {
                "Número|Nome|Dia|Movimentos|Tempo trabalhado|Horas extra|Atraso|Ausências",
                "1|Ana|" + day + "|09:30 13:00 14:00 18:30|08:00|00:30|00:30|Atraso 09:00-09:30",
                "2|Rui|" + day + "||00:00|00:00|00:00|Falta 09:00-18:00",
            }, Sheet(5));
            // Sent to Eva as superior and to the specific address, with a trailing semicolon. The
            // attachment is the report, with slashes turned to backslashes on both sides so the
            // check holds with either separator.
            Assert.Equal(new[] { "eva@acme.pt;hr@acme.pt;|Report|" + Directory.GetFiles(Reports).Single().Replace('/', '\\') }, Emails().Select(e => e.Replace('/', '\\')));
        }

        [Fact]
        public void TheAccessReportHoldsTheAccessMovementsOfYesterdayAndToday()
        {
            // Only door is an access device; the clock punch must not appear.
            ServiceFixture.ExecuteFormat("INSERT INTO Devices (idDevices, name, ipAddress, isAccessDevice) VALUES ('door', 'Porta', '127.0.0.1', 1), ('clock', 'Relógio', '127.0.0.1', 0)");
            // Two days ago, yesterday at 08:00 and today at 00:01; the first falls outside
            // yesterday and today.
            Movements("emp1", "door", Yesterday.AddDays(-1).AddHours(8), Yesterday.AddHours(8), DateTime.Today.AddMinutes(1));
            Movements("emp2", "door", Yesterday.AddHours(7));
            Movements("emp2", "clock", Yesterday.AddHours(9));
            Request("5|1;2", "0", "sec@acme.pt");

            ServiceFixture.RunWorker(service);

            string day = Yesterday.ToString("yyyy-MM-dd");
            string[] sheet = Sheet(1);
            Assert.Equal("Número|Nome|Departamento|Data|Hora|Terminal", sheet[0]);
            Assert.Equal(new[]
            {
                "1|Ana|Produção|" + day + "|08:00:00|Porta", "1|Ana|Produção|" + DateTime.Today.ToString("yyyy-MM-dd") + "|00:01:00|Porta",
                "2|Rui|Produção|" + day + "|07:00:00|Porta",
            }, sheet.Skip(1).OrderBy(r => r));
            // With sendToSuperior 0, exactly one email goes to the specific address.
            Assert.Single(Emails(), e => e.StartsWith("sec@acme.pt|Report|"));
        }

        [Fact]
        public void TheReportSettingChoosesThePeriodAndEmployeesWithoutDataGetNothing()
        {
            // emp1 has punches 1, 6 and 20 days back and one a month and 3 days back; emp2 has one
            // 11 days back.
            Movements("emp1", "device-default", Yesterday.AddHours(9), Yesterday.AddHours(18), Yesterday.AddDays(-5).AddHours(9), DateTime.Today.AddDays(-20).AddHours(9),
                      DateTime.Today.AddMonths(-1).AddDays(-3).AddHours(9));
            Movements("emp2", "device-default", Yesterday.AddDays(-10).AddHours(9));
            Func<int, string> ago = days => DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd");
            // Report 1 gives yesterday, reports 2 and 9 reach back 6 days, and 3; reaches 20 days
            // but not a month and 3.
            foreach (var period in new[]
            {
                new { report = "1", days = new[] { ago(1) } }, new { report = "2", days = new[] { ago(1), ago(6) } },
                new { report = "3;", days = new[] { ago(1), ago(6), ago(11), ago(20) } }, new { report = "9", days = new[] { ago(1), ago(6) } },
            })
            {
                Process(period.report, "emp1", "emp2");
                // Starting at row 6 skips the header; the third cell is the day.
                Assert.Equal(period.days.OrderBy(d => d), Sheet(6).Select(r => r.Split('|')[2]).OrderBy(d => d));
                // Renewed so the next Sheet call finds a single file.
                ServiceFixture.NewFolder(Reports);
            }

            // 4: the synthetic lines, first and last movement of the day
            Process("4", "emp1");
            Assert.Equal(new[] { "Número|Nome|Dia|Entrada|Saída|Tempo trabalhado|Ausências", "1|Ana|" + ago(1) + "|09:00|18:00|00:00|" }, Sheet(5));

            // The folder is renewed and the emails counted, so the next request can be shown to
            // add neither.
            ServiceFixture.NewFolder(Reports);
            int emails = Emails().Length;
            // emp2 has no punch yesterday, so report 1 writes no file and queues no email.
            Process("1", "emp2");
            Assert.Empty(Directory.GetFiles(Reports));
            Assert.Equal(emails, Emails().Length);
        }

        /// <summary>Runs processPDFs on the requests of the employees, of superior boss, as processAlerts leaves them.</summary>
        void Process(string report, params string[] employees)
        {
            // The private table the run fills; missing columns are appended so that Rows.Add below
            // can fill them by position.
            DataTable requests = (DataTable)ServiceFixture.PrivateField("_dtEmployeesReport").GetValue(service);
            foreach (string column in new[] { "idEmployees", "idSuperior", "sendToEmployees", "employeesSubjectTemplate", "employeesBodyTemplate", "idEmployeesAlerts",
                                          "sendToSuperior", "superiorSubjectTemplate", "superiorBodyTemplate", "report", "sendToSpecificEmail" }.Where(c => !requests.Columns.Contains(c)))
            {
                requests.Columns.Add(column);
            }
            // Cleared so that only the given employees are processed.
            requests.Rows.Clear();
            foreach (string employee in employees)
            {
                // Each request names boss as superior and ea1 as its alert row, with no sending to
                // employees, sending to the superior on, and the given report setting.
                requests.Rows.Add(employee, "boss", "0", "", "", "ea1", "True", "Report", "Attached", report, "");
            }
            ServiceFixture.InvokePrivate(service, "processPDFs");
        }
    }
}
