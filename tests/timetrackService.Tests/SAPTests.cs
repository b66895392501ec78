/*
 * Drives the service's SAP file exchange against a fresh database and empty sap/in and sap/out
 * folders under the test binaries. Each test seeds its data with SQL through NewService. It then
 * runs one worker pass or calls a private method by reflection. Finally it checks the
 * semicolon-separated lines written to the out folder, the rows left in the database, or the mails
 * caught by an SmtpSink. Dates are built from yesterday, so the data and the expected lines move
 * together with the day the tests run. The class shares the "service" collection with the
 * web-service and sending tests, so xUnit runs them one after another over the same folders and
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class SAPTests
    {
        /// <summary>
        /// Set once when the class is first used, so every test, and every expected line, works
        /// from the same yesterday even if a run crosses midnight.
        /// </summary>
        static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);
        /// <summary>
        /// These two paths are passed as the last two settings values, so the service reads imports
        /// from In and writes exports to Out.
        /// </summary>
        static readonly string In = Path.Combine(ServiceFixture.Bin, "sap", "in");
        static readonly string Out = Path.Combine(ServiceFixture.Bin, "sap", "out");

        static time.track.timetrackService NewService(string sql)
        {
            // The steps run in order: the folders and database are recreated empty, the SQL seeds
            // them, and the settings are written before the service is constructed.
            ServiceFixture.NewFolder(In);
            ServiceFixture.NewFolder(Out);
            ServiceFixture.NewDatabase();
            ServiceFixture.Execute(sql);
            // Positional settings values; the connection string points the service at the database
            // just seeded, and In and Out are the last two.
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False", "", "", "", "", "", "", "False", "", "False", "9999",
                "False", "False", "False", "False", "False", "False", "False", "30", "True", "False", "False", In, Out);
            return new time.track.timetrackService("");
        }

        static string D(DateTime date, string time = "00:00:00")
        {
            // Gives the "yyyy-MM-dd HH:mm:ss" text that both the seeded rows and the expected
            // export lines use, at midnight unless a time is passed, so D(Yesterday) is yesterday
            // at 00:00:00.
            return date.ToString("yyyy-MM-dd") + " " + time;
        }

        static string[] Lines(string name)
        {
            // File.ReadAllLines throws if the file is absent, so each call also checks that the
            // export created the file, even an empty one such as 2_AltHorario.txt.
            return File.ReadAllLines(Path.Combine(Out, name));
        }

        /// <summary>
        /// All four people have rh numbers. e1 reports to s1 and e2 to s2, so alerts about each
        /// employee go to a different superior's address. The superiors are set by UPDATE once all
        /// four rows exist.
        /// </summary>
        const string Employees = @"INSERT INTO Employees (idEmployees, number, name, rhEmployeeNumber, cardNumber, idDepartments, companyEmail) VALUES
            ('e1', 1, 'Ana', 'R1', 'C1', 'department-default', ''), ('e2', 2, 'Rui', 'R2', 'C2', 'department-default', ''),
            ('s1', 3, 'Chefe Um', 'R3', '', 'department-default', 'chefe1@empresa.pt'), ('s2', 4, 'Chefe Dois', 'R4', '', 'department-default', 'chefe2@empresa.pt');
            UPDATE Employees SET idSuperior = 's1' WHERE idEmployees = 'e1'; UPDATE Employees SET idSuperior = 's2' WHERE idEmployees = 'e2';";

        [Fact]
        public void TheExportTaskWritesYesterdaysFilesForTheTasksEmployees()
        {
            // Both employees get an absence, but only e1 is linked to the export task
            // (allEmployees is 0), so every file must hold R1 lines only. The movements run from
            // 21:00 yesterday to 02:00 today.
            var service = NewService(Employees + string.Format(@"
                INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate) VALUES
                    ('a1', 'e1', 'reason-fault', '{0}', '{1}'), ('a2', 'e2', 'reason-fault', '{0}', '{1}');
                INSERT INTO WorkResume (idWorkResume, idEmployees, date, extraHours) VALUES ('w1', 'e1', '{0}', '2001-01-01 01:30:00');
                INSERT INTO Moviments (idMoviments, idEmployees, date, idMovimentsType, idDevices, treated) VALUES
                    ('m1', 'e1', '{2}', 'movtype-entry-work', 'device-default', 1), ('m2', 'e1', '{3}', 'movtype-exit-work', 'device-default', 1);
                INSERT INTO Vacations (idVacations, idEmployees, startDate, endDate, numberDays) VALUES ('v1', 'e1', '{4}-08-03 00:00:00', '{4}-08-07 00:00:00', 5);
                INSERT INTO EmployeesSchedules (idEmployeesSchedules, idEmployees, idSchedules, startDate) VALUES ('es1', 'e1', 'schedule-default', '{0}');
                INSERT INTO CloudService (idCloudService, idCloudServiceType, allEmployees) VALUES ('exp', 'service-export-files', 0);
                INSERT INTO CloudServiceEmployees (idCloudService, idEmployees) VALUES ('exp', 'e1');
                INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, createdAt) VALUES ('t1', 'exp', '{0}');",
                D(Yesterday), D(Yesterday, "23:59:59"), D(Yesterday, "21:00:00"), D(Yesterday.AddDays(1), "02:00:00"), Yesterday.Year));

            // One worker pass picks up task t1, writes every export file for yesterday and removes
            // the task row, as the last assertion checks.
            ServiceFixture.RunWorker(service);

            string day = Yesterday.ToString("yyyy-MM-dd");
            Assert.Equal(new[] { "R1;Ana;" + D(Yesterday) + ";" + D(Yesterday, "23:59:59") + ";Falta;F" }, Lines("3_ausencias.txt"));
            // The extraHours time of 01:30 is written as decimal hours, 1.5.
            Assert.Equal(new[] { "R1;Ana;" + day + ";1.5" }, Lines("6_TrabalhoSuplementar.txt"));
            // Only the entry is listed: the exit at 02:00 falls on today, outside the exported
            // day.
            Assert.Equal(new[] { "R1;Ana;" + D(Yesterday, "21:00:00") + ";Entrada;Default" }, Lines("8_marcacoes.txt"));
            // The 21:00 to 02:00 pair spans five hours, of which four are expected as night work.
            Assert.Equal(new[] { "R1;Ana;" + day + ";4" }, Lines("7_TrabalhoNocturno.txt"));
            // Presence is the full five hours of that pair, credited to yesterday.
            Assert.Equal(new[] { "R1;Ana;" + day + ";5" }, Lines("4_presencas.txt"));
            // The vacation is listed with its start date, end date and numberDays, although its
            // dates need not include yesterday.
            Assert.Equal(new[] { "R1;Ana;" + Yesterday.Year + "-08-03;" + Yesterday.Year + "-08-07;5" }, Lines("5_contingentes.txt"));
            Assert.Equal(new[] { "R1;Ana;;Default;" + day + ";" }, Lines("2_Subst.txt"));
            Assert.Equal(new[] { "R1;Ana;1;C1" }, Lines("9_IDs.txt"));
            Assert.Empty(Lines("2_AltHorario.txt"));
            Assert.Equal(0, ServiceFixture.Query("SELECT * FROM CloudServiceTask").Rows.Count);
        }

        [Fact]
        public void TheMonthNamesTakeTheMonthAndTheMonthToDateQueriesAndAnEmptyNameSkipsItsFile()
        {
            // first is day one of yesterday's month; the late absence and the extra hours sit
            // there, so only a month-to-date query finds them.
            DateTime first = new DateTime(Yesterday.Year, Yesterday.Month, 1);
            // a2 falls on yesterday but has approved = 0, and the expected absences file leaves it
            // out.
            var service = NewService(Employees + string.Format(@"
                INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate) VALUES ('a1', 'e1', 'reason-late', '{0}', '{0}');
                INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate, approved) VALUES ('a2', 'e1', 'reason-fault', '{1}', '{1}', 0);
                INSERT INTO WorkResume (idWorkResume, idEmployees, date, extraHours) VALUES ('w1', 'e1', '{0}', '2001-01-01 02:00:00');",
                D(first, "09:00:00"), D(Yesterday, "09:00:00")));
            // Blanking every NameFile* property turns off all exports except the two named below;
            // the file count on the out folder checks this.
            foreach (PropertyInfo property in service.GetType().GetProperties().Where(p => p.Name.StartsWith("NameFile")))
            {
                property.SetValue(service, "");
            }
            // The MM in these names is replaced by the current month number, as the expected names
            // built from DateTime.Now show.
            service.NameFileAbsences = "AusenciasMM.txt";
            service.NameFileExtraHours = "PresencasExtrasMM.txt";
            DataTable employees = ServiceFixture.Query("SELECT idEmployees FROM Employees WHERE idEmployees = 'e1'");

            // Calls the private export step directly with a one-row table of employee ids, without
            // any task or worker pass.
            ServiceFixture.InvokePrivate(service, "ProcessOutFiles", Out, employees);

            string month = DateTime.Now.ToString("MM");
            // Only the two named files exist, compared in name order; a file whose name is empty
            // is not written.
            Assert.Equal(new[] { "Ausencias" + month + ".txt", "PresencasExtras" + month + ".txt" }, Directory.GetFiles(Out).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "R1;Ana;" + D(first, "09:00:00") + ";" + D(first, "09:00:00") + ";Atraso;A" }, Lines("Ausencias" + month + ".txt"));
            // The 02:00 of extra hours at the start of the month appears as 2.
            Assert.Equal(new[] { "R1;Ana;" + first.ToString("yyyy-MM-dd") + ";2" }, Lines("PresencasExtras" + month + ".txt"));
        }

        [Fact]
        public void FilesDroppedInTheInFolderAreImportedByNameAndDeleted()
        {
            // R8 already exists as 'old', so the later employee file must update that row rather
            // than add a new one.
            var service = NewService("INSERT INTO Employees (idEmployees, number, name, rhEmployeeNumber) VALUES ('old', 8, 'Old Name', 'R8');");
            // Department lines are code;name;parent code. D2 names D1 as its parent, and the
            // trailing empty line must not break the import.
            File.WriteAllLines(Path.Combine(In, "departamentos.txt"), new[] { "D1;Vendas;", "D2;Loja Norte;D1", "" });
            // Schedule lines give code, name, weekday digits, start and end, and an optional
            // break; S7's seven digits yield seven lines and S5's five digits yield five.
            File.WriteAllLines(Path.Combine(In, "PlanHorTrabDiario.txt"), new[] { "S7;Todos os dias;1234567;09:00;18:00;13:00;14:00", "S5;Semana;23456;08:00;12:00" });
            // Neither this unrecognized name nor the Funcionarios file dated yesterday may create
            // R9, yet both are still removed from the folder.
            File.WriteAllText(Path.Combine(In, "other.txt"), "R9;9;Nobody;D1;;;");
            File.WriteAllText(Path.Combine(In, string.Format("Funcionarios{0:MMdd}.txt", Yesterday)), "R9;Nobody;D1;;;");

            // Three passes with files added between them: D2 exists before the employee file
            // refers to it, and R7 exists before the hierarchy file names it as a superior.
            ServiceFixture.RunWorker(service);
            File.WriteAllLines(Path.Combine(In, "colaboradores.txt"), new[] { "R7;7;Eva Lopes;D2;eva@empresa.pt;2020-01-01;", "R8;8;New Name;;;;" });
            ServiceFixture.RunWorker(service);
            // The hierarchy line puts R8 under R7, and the file name carries today's month and
            // day.
            File.WriteAllLines(Path.Combine(In, string.Format("Hierarquias{0:MMdd}.txt", DateTime.Now)), new[] { "R8;R7" });
            ServiceFixture.RunWorker(service);

            Assert.Empty(Directory.GetFiles(In));
            // D2's parent is found by its code, D1, whose name is Vendas.
            Assert.Equal("Vendas", ServiceFixture.Query("SELECT p.name FROM Departments d JOIN Departments p ON p.idDepartments = d.idDepartmentsParent WHERE d.code = 'D2'").Rows[0][0]);
            DataTable eva = ServiceFixture.Query("SELECT e.*, d.code FROM Employees e JOIN Departments d ON d.idDepartments = e.idDepartments WHERE rhEmployeeNumber = 'R7'");
            Assert.Equal(new object[] { 7, "Eva Lopes", "eva@empresa.pt", "D2" }, new[] { eva.Rows[0]["number"], eva.Rows[0]["name"], eva.Rows[0]["companyEmail"], eva.Rows[0]["code"] });
            DataTable updated = ServiceFixture.Query("SELECT name, idSuperior FROM Employees WHERE idEmployees = 'old'");
            Assert.Equal("New Name", updated.Rows[0]["name"]);
            // idSuperior holds R7's generated id, not its rh number.
            Assert.Equal(eva.Rows[0]["idEmployees"], updated.Rows[0]["idSuperior"]);
            Assert.Equal(0, ServiceFixture.Query("SELECT * FROM Employees WHERE rhEmployeeNumber = 'R9'").Rows.Count);
            // Yields one row per imported schedule code: its number of lines, its smallest
            // minWorkHours and its number of breaks.
            DataTable lines = ServiceFixture.Query("SELECT s.code, COUNT(*), MIN(l.minWorkHours), (SELECT COUNT(*) FROM SchedulesBreaks b WHERE b.idSchedules = s.idSchedules) " +
                "FROM Schedules s JOIN SchedulesLines l ON l.idSchedules = s.idSchedules WHERE s.code IS NOT NULL GROUP BY s.code ORDER BY s.code");
            // S7 works 09:00 to 18:00 less the 13:00 to 14:00 break, which gives 8 hours and one
            // break; S5 works 08:00 to 12:00, which gives 4 hours and no break.
            Assert.Equal(new object[] { "S5", 5L, "2001-01-01 04:00:00", 0L, "S7", 7L, "2001-01-01 08:00:00", 1L }, lines.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
        }

        [Fact]
        public void TheAlertsTaskMailsTheSuperiorsOfTheEmployeesOverTheSAPLimits()
        {
            // The sink listens on a local port that the SmtpPort parameter points at, and it is
            // disposed after the checks.
            using (var smtp = new SmtpSink())
            {
                var sql = new List<string> { Employees, string.Format(@"INSERT INTO Parameters (name, value) VALUES ('SmtpHost', '127.0.0.1'), ('SmtpPort', '{0}'),
                    ('SmtpFrom', 'ponto@empresa.pt');", smtp.Port) };
                // e1: five late days in a row and 2.5 extra hours yesterday; e2: four late days after an
                // on-time one, exactly 2 extra hours, and four faults this month.
                for (int i = 0; i < 6; i++)
                {
                    // i runs from 0 to 5 over the days from five days before yesterday up to
                    // yesterday; late is 1 for e1 when i > 0 and for e2 when i > 1.
                    sql.Add(string.Format("INSERT INTO WorkResume (idWorkResume, idEmployees, date, late) VALUES ('a{0}', 'e1', '{1}', {2}), ('b{0}', 'e2', '{1}', {3});",
                        i, D(Yesterday.AddDays(i - 5)), i > 0 ? 1 : 0, i > 1 ? 1 : 0));
                }
                // Only yesterday's rows get extra hours: 2.5 for e1 and 2 for e2.
                sql.Add(string.Format("UPDATE WorkResume SET extraHours = CASE idEmployees WHEN 'e1' THEN '2001-01-01 02:30:00' ELSE '2001-01-01 02:00:00' END WHERE date = '{0}';", D(Yesterday)));
                for (int i = 0; i < 4; i++)
                {
                    // Four fault absences, all on yesterday, with the distinct ids f0 to f3.
                    sql.Add(string.Format("INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate) VALUES ('f{0}', 'e2', 'reason-fault', '{1}', '{1}');", i, D(Yesterday)));
                }
                var service = NewService(string.Join("\n", sql));

                // Runs the private alert step on its own, without a worker pass.
                ServiceFixture.InvokePrivate(service, "processAlertsSAP");

                List<string> mails = smtp.Messages.Select(m => m.Data).ToList();
                // Keeps the mails whose data has a To: header for the address and returns their
                // Subject values, without the 9-character "Subject: " prefix, in sorted order.
                Func<string, IEnumerable<string>> subjects = to => mails.Where(m => m.Contains("To: " + to))
                    .Select(m => m.Split('\n').First(l => l.StartsWith("Subject: ")).Substring(9).Trim()).OrderBy(s => s);
                Assert.Equal(new[] { "Aviso de atrasos", "Aviso de horas extra" }, subjects("chefe1@empresa.pt"));
                Assert.Equal(new[] { "Aviso de faltas mensais" }, subjects("chefe2@empresa.pt"));
                // Three mails in all, so e2's four late days and its exactly 2 extra hours raise
                // nothing.
                Assert.Equal(3, mails.Count);
            }
        }
    }
}
