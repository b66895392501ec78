/*
 * Checks the service's three movement exports by the lines of the files they write. NewService
 * renews the database and seeds employee 42 (RH42) and device dev, with number 1 and code 7;
 * AddMoviment inserts punches with their creation times. The Primavera test and the first
 * InfosMULTI test queue an export-files cloud task with RunExportTask and let the worker run it.
 * The Renova and layout tests instead call the worker's private export methods through reflection
 * and check their bool result.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class ExportsTests
    {
        /// <summary>
        /// Read once when the class is initialised, so every test's punch times, task time and
        /// lastRun are relative to the same moment.
        /// </summary>
        static readonly DateTime Now = DateTime.Now;

        static string Stamp(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        static string NewFolder(string name)
        {
            return ServiceFixture.NewFolder(Path.Combine(ServiceFixture.Bin, "exports", name));
        }

        /// <summary>A service on a new database with employee 42 (RH42) and device 1 (code 7).</summary>
        static time.track.timetrackService NewService()
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False");
            ServiceFixture.Execute(@"INSERT INTO Employees (idEmployees, number, name, rhEmployeeNumber) VALUES ('emp', 42, 'Ana', 'RH42');
                INSERT INTO Devices (idDevices, name, ipAddress, type, number, code) VALUES ('dev', 'Door', '127.0.0.1', '', 1, '7');");
            return new time.track.timetrackService("");
        }

        static void AddMoviment(string id, DateTime date, string type, DateTime createdAt, string idEmployees = "emp", string idDevices = "dev")
        {
            // Dates go in as yyyy-MM-dd HH:mm:ss text through Stamp; employee and device default
            // to the seeded emp and dev.
            ServiceFixture.Execute(string.Format("INSERT INTO Moviments (idMoviments, idEmployees, date, idMovimentsType, idDevices, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')",
                id, idEmployees, Stamp(date), type, idDevices, Stamp(createdAt)));
        }

        /// <summary>Queues an "export files" task of service Payroll and lets the worker run it.</summary>
        static void RunExportTask(time.track.timetrackService service, int daysBack, string columns = "", string values = "")
        {
            // columns must start with a comma and values must match it, so by default only
            // numberDaysBack is set; the task's createdAt is Now.
            ServiceFixture.Execute(string.Format(@"INSERT INTO CloudService (idCloudService, idCloudServiceType, name, numberDaysBack{0}) VALUES ('payroll', 'service-export-files', 'Payroll', {1}{2});
                INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, createdAt) VALUES ('task', 'payroll', '{3}')", columns, daysBack, values, Stamp(Now)));
            ServiceFixture.RunWorker(service);
        }

        [Fact]
        public void TheRenovaExportWritesALinePerMovementWithTheEmployeesConvertedCard()
        {
            var service = NewService();
            service.FolderRenovaExport = NewFolder("renova");
            service.ConvertCardRenova = true;
            DateTime yesterday = Now.Date.AddDays(-1);
            // The inactive card is the newer one, yet the expected lines carry the active card
            // 305419896.
            ServiceFixture.Execute(@"INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number, active, createdAt) VALUES
                ('old', 'emp', '111', 0, '2026-01-02 00:00:00'), ('card', 'emp', '305419896', 1, '2026-01-01 00:00:00')");
            AddMoviment("in", yesterday.AddHours(8), "movtype-entry-work", Now);
            AddMoviment("out", yesterday.AddHours(17).AddSeconds(5), "movtype-exit-work", Now);
            // A 02:00 entry on the same day, which the expected file leaves out.
            AddMoviment("before", yesterday.AddHours(2), "movtype-entry-work", Now);

            // The worker's method itself: a failing export would be retried for 20 minutes.
            object written = ServiceFixture.InvokePrivate(service, "ProcessOutRenovaFiles",
                service.FolderRenovaExport, 1, service.Logic.DbMethods.getAllEmployeesDetails("user-admin", false, false));

            Assert.True((bool)written);
            // 305419896 is 0x12345678; its bytes reversed, 0x78563412, are 2018915346.
            string day = yesterday.ToString("yyMMdd");
            // Each line is 007, the converted card padded to twelve digits, E for entry or S for
            // exit, then yyMMdd and HHmmss; 17:00:05 becomes 170005.
            Assert.Equal(new[] { "007002018915346E" + day + "080000", "007002018915346S" + day + "170005" },
                File.ReadAllLines(Path.Combine(service.FolderRenovaExport, "Renova.txt")));
        }

        [Fact]
        public void ThePrimaveraExportWritesExtraHoursAbsencesAndWorkingDayVacations()
        {
            var service = NewService();
            service.PrimaveraFolderLocation = NewFolder("primavera");
            service.PrimaveraFilename = "faltas.txt";
            DateTime day = Now.Date.AddDays(-1);
            // Walks back from yesterday to the latest earlier Wednesday: on a Wednesday that is a
            // week ago, on a Thursday it is yesterday.
            while (day.DayOfWeek != DayOfWeek.Wednesday)
            {
                day = day.AddDays(-1);
            }
            // An unapproved absence from 09:00 to 16:30, a four-day vacation ending on the
            // Wednesday, and two extra hours kept as a time of day.
            ServiceFixture.Execute(string.Format(@"INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate, approved) VALUES ('abs', 'emp', 'reason-fault', '{0} 09:00:00', '{0} 16:30:00', 0);
                INSERT INTO Vacations (idVacations, idEmployees, startDate, endDate, numberDays) VALUES ('vac', 'emp', '{1} 00:00:00', '{0} 00:00:00', 4);
                INSERT INTO WorkResume (idWorkResume, idEmployees, date, extraHours) VALUES ('wr', 'emp', '{0} 00:00:00', '2001-01-01 02:00:00')",
                day.ToString("yyyy-MM-dd"), day.AddDays(-3).ToString("yyyy-MM-dd")));

            // The number of days from the Wednesday to today, so the window starts on it; on a
            // Friday that is 2.
            RunExportTask(service, (Now.Date - day).Days);

            string[] lines = File.ReadAllLines(Path.Combine(service.PrimaveraFolderLocation, "faltas.txt"));
            Assert.Equal(3, lines.Length);
            Assert.Equal("H;RH42;" + day + ";;2;1;0;0;0;0", lines[0]);
            // The absence line carries its end time and 7,5 hours, the 7.5 hours between 09:00 and
            // 16:30, written with a comma separator.
            Assert.Equal("F;RH42;" + day.AddHours(16.5) + ";F;7,5;1;0;0;0;0", lines[1]);
            // Of the vacation from Sunday to Wednesday, only the Wednesday lies in the window.
            Assert.Equal("F;RH42;" + day + ";F50;8;1;1;0;0;0", lines[2]);
        }

        [Fact]
        public void TheInfosMultiExportWritesTheMovementsCreatedSinceTheLastExportOnTheShare()
        {
            var service = NewService();
            service.InfosMULTIFolderLocation = NewFolder("infos");
            service.NeedNetworkCredentials = true;
            // Created three hours ago, before the lastRun of two hours ago, so onlyFromLastExport
            // leaves it out; the next punch was created an hour ago.
            AddMoviment("exported", Now.Date.AddHours(8), "movtype-entry-work", Now.AddHours(-3));
            AddMoviment("new", Now.Date.AddHours(8).AddMinutes(5), "movtype-exit-break", Now.AddHours(-1));

            // The yyyyMMdd in the fileName pattern is replaced by today's date, as the path read
            // below shows.
            RunExportTask(service, 1, ", companyCode, onlyFromLastExport, lastRun, fileName",
                string.Format(", '7', 1, '{0}', '{1}\\infos_yyyyMMdd.txt'", Stamp(Now.AddHours(-2)), service.InfosMULTIFolderLocation));

            string file = Path.Combine(service.InfosMULTIFolderLocation, "infos_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // The line is @, device A, 0B, 2 for the break exit, 1, yyMMddHHmm, seven zeros,
            // company 7 as 07, and number 42 padded to 00042.
            Assert.Equal(new[] { "@A0B21" + Now.Date.AddHours(8).AddMinutes(5).ToString("yyMMddHHmm") + "0000000" + "07" + "00042" }, File.ReadAllLines(file));
            // A written file leaves the run marked for manual processing.
            Assert.False((bool)ServiceFixture.Query("SELECT lastRunSuccess FROM CloudService").Rows[0][0]);
        }

        [Fact]
        public void AnInfosMultiLineCodesDeviceEntryOrExitCompanyAndNumberInFixedPositions()
        {
            var service = NewService();
            service.InfosMULTIFolderLocation = NewFolder("infos-layout");
            // A six-digit number, wider than the five digits 42 filled, and a second employee
            // whose punch must not be exported.
            ServiceFixture.Execute(@"UPDATE Employees SET number = 123456 WHERE idEmployees = 'emp';
                INSERT INTO Employees (idEmployees, number, name) VALUES ('other', 7, 'Rui')");
            DateTime at = new DateTime(2026, 3, 4, 9, 7, 59);
            // By the expected coding below, entries write 1 and exits 2, and the task start writes
            // 2.
            string[] types = { "movtype-entry-work", "movtype-exit-break", "movtype-entry-after-break", "movtype-exit-work", "movtype-entry-extra-hours", "movtype-exit-extra-hours", "movtype-task-start" };
            for (int i = 0; i < types.Length; i++)
            {
                // Each punch is one minute after the last and was created ten minutes ago, inside
                // the one-hour window; the first has no device.
                AddMoviment("m" + i, at.AddMinutes(i), types[i], Now.AddMinutes(-10), "emp", i == 0 ? "" : "dev");
            }
            AddMoviment("notChosen", at, "movtype-entry-work", Now.AddMinutes(-10), "other");
            DataTable employees = ServiceFixture.Query("SELECT idEmployees FROM Employees WHERE idEmployees = 'emp'");

            // The window runs from an hour ago to now, with company 123, the employees table
            // holding only emp, and the output file name.
            object written = ServiceFixture.InvokePrivate(service, "ProcessInfosMULTIFiles", Now.AddHours(-1), Now, "123", employees, "layout.txt");

            Assert.True((bool)written);
            string[] lines = File.ReadAllLines(Path.Combine(service.InfosMULTIFolderLocation, "layout.txt"));
            // A movement without a device counts as device 0, written '@'; device 1 is 'A'.
            string[] coding = { "@0B1", "A0B2", "A0B1", "A0B2", "A0B1", "A0B2", "A0B2" };
            Assert.Equal(coding.Length, lines.Length);
            for (int i = 0; i < coding.Length; i++)
            {
                // Seconds are dropped (09:07:59 writes 0907), company 123 is cut to 12, and 123456
                // is written in full.
                Assert.Equal("@" + coding[i] + "1" + at.AddMinutes(i).ToString("yyMMddHHmm") + "0000000" + "12" + "123456", lines[i]);
            }
        }
    }
}
