/*
 * Tests of the worker's task-management jobs: pairing task punches into TaskManagementMoviments,
 * approving old task movements, posting a period's task times to an HTTP endpoint, and importing
 * works from a second SQLite database as tasks and cost centres. Each test builds a fresh database
 * with two employees and two tasks, and queues a CloudService with its CloudServiceTask where the
 * job needs one. It then runs one worker cycle through ServiceFixture.RunWorker and reads the
 * tables back as '|'-joined strings.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace timetrackService.Tests
{
    /// <summary>The task-management jobs: task punches, their approval, the SGM export and the PHC import, each through the worker's cycle.</summary>
    [Collection("service")]
    public class TaskJobsTests
    {
        static time.track.timetrackService NewService()
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False");
            // Task codes 101 and 102 are what punches carry as workCode; employee numbers 7 and 8
            // are what the export sends.
            ServiceFixture.Execute(@"INSERT INTO Employees (idEmployees, number, name) VALUES ('e7', 7, 'Rui Sousa'), ('e8', 8, 'Ana Costa');
                INSERT INTO TaskManagement (idTaskManagement, code, name) VALUES ('tk101', '101', 'Obra 101'), ('tk102', '102', 'Obra 102')");
            return new time.track.timetrackService("");
        }

        static void Queue(string type, string columns, string values)
        {
            // One Guid serves as the id of both the service and its task. columns and values must
            // each start with a comma.
            string id = Guid.NewGuid().ToString();
            ServiceFixture.Execute(string.Format(@"INSERT INTO CloudService (idCloudService, idCloudServiceType{0}) VALUES ('{1}', '{2}'{3});
                INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, createdAt) VALUES ('{1}', '{1}', '2026-01-01 00:00:00')", columns, id, type, values));
        }

        /// <summary>A task punch as the terminals' import stores it (start or stop).</summary>
        static void Punch(string id, string idEmployees, string time, bool start, string workCode)
        {
            // Every punch is stored with isTask and treated set, on 2026-03-02 at the given HH:mm.
            // Afterwards the tests look for taskTreated = 0 to find the punches still waiting.
            ServiceFixture.Execute(string.Format(@"INSERT INTO Moviments (idMoviments, idEmployees, date, idMovimentsType, workCode, isTask, treated)
                VALUES ('{0}', '{1}', '2026-03-02 {2}:00', '{3}', '{4}', 1, 1)", id, idEmployees, time, start ? "movtype-task-start" : "movtype-task-stop", workCode));
        }

        /// <summary>
        /// One string per movement: task id, employee id, start, end and whole minutes, in start
        /// order.
        /// </summary>
        const string TaskTimes = "SELECT idTaskManagement || '|' || idEmployees || '|' || startDate || '|' || endDate || '|' || CAST(minutes AS INT) FROM TaskManagementMoviments ORDER BY startDate";

        static string[] Column(string sql)
        {
            return ServiceFixture.Query(sql).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public void AStartStopPairOfTaskPunchesBecomesATaskMovementOfThatTask()
        {
            var service = NewService();
            Punch("s1", "e7", "08:00", true, "101");
            Punch("p1", "e7", "10:30", false, "101");
            Punch("s2", "e7", "11:00", true, "102");

            ServiceFixture.RunWorker(service);

            // 08:00 to 10:30 is 150 minutes, booked to tk101 because 101 is that task's code.
            Assert.Equal(new[] { "tk101|e7|2026-03-02 08:00:00|2026-03-02 10:30:00|150" }, Column(TaskTimes));
            // The open start waits for its stop, which closes it in a later cycle.
            Assert.Equal(new[] { "s2" }, Column("SELECT idMoviments FROM Moviments WHERE taskTreated = 0"));
            Punch("p2", "e7", "12:00", false, "102");
            ServiceFixture.RunWorker(service);
            // The new stop pairs with the start left over from the first cycle: 11:00 to 12:00 is
            // 60 minutes.
            Assert.Equal("tk102|e7|2026-03-02 11:00:00|2026-03-02 12:00:00|60", Column(TaskTimes).Last());
            Assert.Empty(Column("SELECT idMoviments FROM Moviments WHERE taskTreated = 0"));
        }

        [Fact]
        public void PunchesWithoutTheirPairOrOfAnUnknownWorkCodeGiveNoTimeAndAreHandledOnce()
        {
            var service = NewService();
            Punch("a1", "e7", "08:00", true, "101");
            Punch("a2", "e7", "09:00", true, "102");    // another task started: the first start is never stopped
            Punch("a3", "e7", "10:00", false, "102");
            Punch("b1", "e8", "08:00", false, "101");   // a stop without its start
            Punch("b2", "e8", "09:00", true, "999");    // no task has this code
            Punch("b3", "e8", "10:00", false, "999");

            ServiceFixture.RunWorker(service);

            // Only a2 and a3 pair up. a1, the lone stop b1 and the pair on the unknown code 999
            // give no time, yet none is left with taskTreated = 0, so none is looked at again.
            Assert.Equal(new[] { "tk102|e7|2026-03-02 09:00:00|2026-03-02 10:00:00|60" }, Column(TaskTimes));
            Assert.Empty(Column("SELECT idMoviments FROM Moviments WHERE taskTreated = 0"));
        }

        [Fact]
        public void TaskMovementsOlderThanTheParameterAreApprovedByTheDaysFirstRun()
        {
            var service = NewService();
            // With the parameter at 3 days, the movement from four days back is approved and the
            // one from two days back is not.
            ServiceFixture.Execute(string.Format(@"INSERT INTO Parameters (name, value) VALUES ('AutomaticallyApproveTaskManagementMovementsAfterXDays', '3');
                INSERT INTO Moviments (idMoviments, idEmployees, date, idMovimentsType, workCode, isTask, approved, treated, taskTreated) VALUES
                ('old', 'e7', '{0:yyyy-MM-dd} 09:00:00', 'movtype-task-start', '101', 1, 0, 1, 1),
                ('new', 'e7', '{1:yyyy-MM-dd} 09:00:00', 'movtype-task-start', '101', 1, 0, 1, 1)", DateTime.Now.AddDays(-4), DateTime.Now.AddDays(-2)));

            ServiceFixture.RunWorker(service);

            Assert.Equal(new[] { "new|False", "old|True" }, Column("SELECT idMoviments || '|' || CASE approved WHEN 1 THEN 'True' ELSE 'False' END FROM Moviments ORDER BY idMoviments"));
        }

        [Fact]
        public void TheSgmExportPostsThePeriodsTaskTimesToTheApi()
        {
            string folder = Path.Combine(ServiceFixture.Bin, "sgm");
            // The ErpServer on a free port keeps what it is sent in exportTasks.jsonl in this
            // folder. Deleting the folder first leaves only this test's posts.
            ServiceFixture.DeleteFolder(folder);
            int port = ServiceFixture.FreePort();
            var sgm = new ErpServer.Server(port, folder);
            sgm.Start();
            try
            {
                var service = NewService();
                // in1 and in2 are a day old and out is three days old, so with numberDaysBack 2
                // only the first two fall in the period.
                ServiceFixture.Execute(string.Format(@"INSERT INTO Machines (idMachines, name) VALUES ('m1', 'Serra');
                    INSERT INTO TaskManagementMoviments (idTaskManagementMoviments, idTaskManagement, idEmployees, idMachines, startDate, endDate, minutes) VALUES
                    ('in1', 'tk101', 'e7', '', '{0:yyyy-MM-dd} 09:00:00', '{0:yyyy-MM-dd} 11:00:00', 120),
                    ('in2', 'tk101', '', 'm1', '{0:yyyy-MM-dd} 09:00:00', '{0:yyyy-MM-dd} 09:30:00', 30),
                    ('out', 'tk102', 'e8', '', '{1:yyyy-MM-dd} 09:00:00', '{1:yyyy-MM-dd} 10:00:00', 60)", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(-3)));
                Queue("service-export-tasks-sgm", ", numberDaysBack, apiUrl", ", 2, 'http://127.0.0.1:" + port + "/sgm/exportTasks'");

                ServiceFixture.RunWorker(service);

                string[] posts = File.ReadAllLines(Path.Combine(folder, "exportTasks.jsonl"));
                Assert.Single(posts);
                JArray rows = JArray.Parse(posts[0]);
                // Both rows come in one post. The employee row carries number and name with an
                // empty machine name; the machine row carries the machine name with empty employee
                // fields. Minutes are sent as stored.
                Assert.Equal(new[] { "101|7|Rui Sousa||120", "101|||Serra|30" },
                    rows.Select(r => string.Join("|", r["code"], r["employeeNumber"], r["employeeName"], r["machineName"], (int)r["minutes"])).OrderBy(s => s, StringComparer.Ordinal));
            }
            finally
            {
                // Stopped in finally, so a failed assertion does not leave the port held.
                sgm.Stop();
            }
        }

        /// <summary>The PHC database the import task names: obras rows (fref, nmfref, u_nos, u_no, u_nome, inactivo).</summary>
        static void Obras(params string[] rows)
        {
            // Deleting the file first makes each call build the obras table anew, holding only the
            // rows given.
            File.Delete(Path.Combine(ServiceFixture.DbFolder, "PHC.db"));
            ServiceFixture.Execute("CREATE TABLE obras (fref NVARCHAR, nmfref NVARCHAR, u_nos NVARCHAR, u_no NVARCHAR, u_nome NVARCHAR, u_desc NVARCHAR, inactivo BIT);"
                + string.Concat(rows.Select(r => "INSERT INTO obras VALUES (" + r + ");")), "PHC");
        }

        static void QueuePhcImport()
        {
            // sqlInstance is the db folder and sqlDatabase names the file that Obras wrote there,
            // so the import reads those rows.
            Queue("service-import-phc-tasks", ", sqlInstance, sqlDatabase, sqlLogin, sqlPass", ", '" + ServiceFixture.DbFolder + "', 'PHC', 'sa', 'x'");
        }

        [Fact]
        public void ThePhcImportAddsATaskPerActiveWorkWithItsCostCentreOnce()
        {
            var service = NewService();
            // Values follow the column order fref, nmfref, u_nos, u_no, u_nome, u_desc, inactivo.
            // OB300 has inactivo 1.
            Obras("'OB200', 'Armazém Norte', 'AN', 'CC10', 'Obras Norte', '', 0", "'OB300', 'Escola', 'ES', 'CC10', 'Obras Norte', '', 1");
            QueuePhcImport();

            ServiceFixture.RunWorker(service);

            // The active work becomes task AN, taken from u_nos and named from nmfref, with fref
            // kept in codeAuxiliar. It sits under cost centre CC10, named from u_nome and hung
            // under costcenter-default. OB300 is skipped.
            Assert.Equal(new[] { "AN|Armazém Norte|OB200|CC10|Obras Norte|costcenter-default" }, Column(@"SELECT t.code || '|' || t.name || '|' || t.codeAuxiliar || '|' || c.code || '|' || c.name || '|' || c.idCostCenterParent
                FROM TaskManagement t INNER JOIN CostCenters c ON c.idCostCenters = t.idCostCenter"));
            QueuePhcImport();
            ServiceFixture.RunWorker(service);
            // A second import adds nothing: three tasks (the two seeded plus AN) and two cost
            // centres.
            Assert.Equal(new[] { "3", "2" }, new[] { Column("SELECT COUNT(*) FROM TaskManagement")[0], Column("SELECT COUNT(*) FROM CostCenters")[0] });
        }

        [Fact]
        public void PhcCodesAnEmptyZeroOrDotAdditionalCodeFallsBackToTheWorkCodeALongWorkCodeGetsASubCostCentre()
        {
            var service = NewService();
            // u_nos values of '', '0' and '.' count as no code. OB2010000001 is twelve characters
            // long.
            Obras("'OB1', 'A', '', 'CC1', 'N', '', 0", "'OB2', 'B', '0', 'CC1', 'N', '', 0", "'OB3', 'C', '.', 'CC1', 'N', '', 0",
                  "'OB2010000001', 'D', 'PS1', 'CC2', 'S', '', 0");
            QueuePhcImport();

            ServiceFixture.RunWorker(service);

            // The first three fall back to fref as their code, under CC1. OB2010000001 keeps PS1
            // and gets cost centre OB20100000, its first ten characters.
            Assert.Equal(new[] { "OB1|CC1", "OB2|CC1", "OB3|CC1", "PS1|OB20100000" },
                Column("SELECT t.code || '|' || c.code FROM TaskManagement t INNER JOIN CostCenters c ON c.idCostCenters = t.idCostCenter ORDER BY t.code"));
            // That cost centre hangs under CC2, the work's u_no.
            Assert.Equal(new[] { "CC2" }, Column("SELECT p.code FROM CostCenters c INNER JOIN CostCenters p ON p.idCostCenters = c.idCostCenterParent WHERE c.code = 'OB20100000'"));
        }
    }
}
