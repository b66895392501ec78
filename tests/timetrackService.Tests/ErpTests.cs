/*
 * Runs the worker's ERP flows against an HTTP server started per test on a free local port.
 * Received reads each endpoint's requests as JSON lines under Folder, and Serve writes the JSON an
 * endpoint answers with. Each test builds a service on a new database with NewService, turning on
 * only the flows it needs by setting their URLs. It then seeds task, movement or employee rows,
 * runs the worker once or more, and checks both the requests received and the database. Static
 * timers and cookies of the service are reset or back-dated by reflection so that time-gated steps
 * run or are skipped on demand.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace timetrackService.Tests
{
    /// <summary>The worker's ERP flows against the ERP stand-in, hosted here; the ERP settings, which the licence blanks, are set on the service.</summary>
    [Collection("service")]
    public class ErpTests : IDisposable
    {
        /// <summary>
        /// One folder shared by every test.
        /// </summary>
        static readonly string Folder = Path.Combine(ServiceFixture.Bin, "erp");
        readonly ErpServer.Server erp;
        readonly string url;

        public ErpTests()
        {
            // Cleared before the server starts, so files from an earlier test cannot show up in
            // Received or in the empty-folder check.
            ServiceFixture.DeleteFolder(Folder);
            int port = ServiceFixture.FreePort();
            url = "http://127.0.0.1:" + port + "/api/";
            // A new server per test instance, stopped in Dispose, which xUnit calls after each
            // test.
            erp = new ErpServer.Server(port, Folder);
            erp.Start();
        }

        public void Dispose()
        {
            erp.Stop();
        }

        /// <summary>A service on a new database, with the ERP settings of the flows asked for set after construction.</summary>
        time.track.timetrackService NewService(bool currentApi, bool gop, bool employees)
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.WriteSettings("PT", "False", ServiceFixture.ConnectionString(), "False");
            var service = new time.track.timetrackService("");
            // The fields are static, set with a null target, so they outlive a service instance;
            // clearing cookies keeps a session from carrying over from the previous test.
            ServiceFixture.PrivateField("cookies").SetValue(null, null);
            // Back-dated a day so the first worker run is due to import.
            ServiceFixture.PrivateField("lastEticadataImport").SetValue(null, DateTime.Now.AddDays(-1));
            ServiceFixture.PrivateField("lastEticadataImportEmployees").SetValue(null, DateTime.Now.AddDays(-1));
            // The written settings leave the login URL empty, so everything below is set after
            // construction.
            Assert.Equal("", service.URLLogin);
            service.URLLogin = url + "login";
            service.URLOpenCompany = url + "openCompany";
            service.URLLogout = url + "logout";
            service.EticadataLogin = "api";
            // A chained assignment gives all four settings the same value.
            service.EticadataPassword = service.EticadataLanguage = service.EticadataServer = service.EticadataSystem = "x";
            service.EticadataCompany = "EMP";
            service.EticadataExercise = "2024";
            service.EticadataSection = "A";
            // The task, state and finish endpoints are set only for the current-API flow.
            if (currentApi)
            {
                service.URLGetTasks = url + "tasks";
                service.URLGetTasksByID = url + "tasksById";
                service.URLUpdateState = url + "updateState";
                service.URLFinish = url + "finish";
            }
            // Flows not asked for get an empty URL.
            service.URLGop = gop ? url + "gop" : "";
            service.URLGopEmployees = gop ? url + "gopEmployees" : "";
            service.URLEmployees = employees ? url + "employees" : "";
            return service;
        }

        static JObject[] Received(string endpoint)
        {
            string file = Path.Combine(Folder, endpoint + ".jsonl");
            // A missing file means the endpoint was never called, which yields an empty array;
            // blank lines are skipped.
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l != "").Select(JObject.Parse).ToArray() : new JObject[0];
        }

        static void Serve(string endpoint, string json) => File.WriteAllText(Path.Combine(Folder, endpoint + ".json"), json);

        static string Date(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Reads the first column of the first row, so the query must return at least one row.
        /// </summary>
        static object Value(string sql) => ServiceFixture.Query(sql).Rows[0][0];

        /// <summary>A task whose work sheet is A/2024/numDoc/FO, with a sector worked by employee 101 (90 min) and a machine (30 min at 25/h).</summary>
        static void AddWorkedTask(string id, int numDoc, bool lastSectorDone)
        {
            // One timestamp for both rows, so the employee movement runs exactly from now-95 to
            // now-5 minutes.
            DateTime now = DateTime.Now;
            // INSERT OR IGNORE lets the helper run twice in a test without clashing on the shared
            // employee and machine. The machine's 30 minutes at 25 per hour give the 12.5 machine
            // cost, and the employee's 90 minutes give the 1.5 labour figure.
            ServiceFixture.Execute(string.Format(@"
                INSERT OR IGNORE INTO Employees (idEmployees, number, name, rhEmployeeNumber) VALUES ('e101', 101, 'Ana Costa', '101');
                INSERT OR IGNORE INTO Machines (idMachines, name, costPerHour) VALUES ('m1', 'Serra', 25);
                INSERT INTO TaskManagement (idTaskManagement, code, name, createdAt, codSeccao, codExercicio, numDoc, tipoDoc, codSeccao_encomenda, codExercicio_encomenda, numDoc_encomenda, tipoDoc_encomenda)
                    VALUES ('{0}', '{0}', 'Obra', '{2}', 'A', '2024', '{1}', 'FO', 'A', '2024', '3', 'ENC');
                INSERT INTO TaskManagementSectors (idTaskManagementSectors, idTaskManagement, position, codeEticadata) VALUES ('{0}s1', '{0}', 1, 'CORTE');
                INSERT INTO TaskManagementSectors (idTaskManagementSectors, idTaskManagement, position, codeEticadata, lastSector, done) VALUES ('{0}s2', '{0}', 2, 'FIM', 1, {3});
                INSERT INTO TaskManagementMoviments (idTaskManagementMoviments, idTaskManagement, idTaskManagementSectors, idEmployees, startDate, endDate, minutes)
                    VALUES ('{0}e', '{0}', '{0}s1', 'e101', '{4}', '{2}', 90);
                INSERT INTO TaskManagementMoviments (idTaskManagementMoviments, idTaskManagement, idTaskManagementSectors, idMachines, startDate, endDate, minutes)
                    VALUES ('{0}m', '{0}', '{0}s1', 'm1', '{4}', '{4}', 30)",
                id, numDoc, Date(now.AddMinutes(-5)), lastSectorDone ? 1 : 0, Date(now.AddMinutes(-95))));
        }

        [Fact]
        public void CurrentApiSendsStatesFinishesDoneWorkSheetsOnceAndDeactivatesOldTasks()
        {
            var service = NewService(true, false, false);
            // The served list holds the work sheet A/2024/7/FO, matching task t7.
            Serve("tasks", "[{\"codSeccao\":\"A\",\"codExercicio\":\"2024\",\"numDoc\":\"7\",\"tipoDoc\":\"FO\"}]");
            ServiceFixture.Execute("INSERT INTO Parameters (name, value) VALUES ('NumberOfMonthsToKeepInEticadataTasksIntegration', '12')");
            // Stored in the database and also set on the in-memory parameters, at 12 months.
            service.Logic.Parameters.NumberOfMonthsToKeepInEticadataTasksIntegration = 12;
            AddWorkedTask("t7", 7, true);
            // A paused sector updated two minutes ago, and a task created 13 months ago, which is
            // past the 12 kept.
            ServiceFixture.Execute(string.Format(@"INSERT INTO TaskManagement (idTaskManagement, code, createdAt, codSeccao, numDoc, numDoc_encomenda) VALUES ('paused', 'paused', '{0}', 'B', '8', '0');
                INSERT INTO TaskManagementSectors (idTaskManagementSectors, idTaskManagement, codeEticadata, paused, updatedAt) VALUES ('p1', 'paused', 'PAUSA', 1, '{0}');
                INSERT INTO TaskManagement (idTaskManagement, code, createdAt) VALUES ('old', 'old', '{1}')", Date(DateTime.Now.AddMinutes(-2)), Date(DateTime.Now.AddMonths(-13))));

            ServiceFixture.RunWorker(service);
            // Two runs check that states and the finish are not repeated: one login, two states,
            // and one finish in total.
            ServiceFixture.RunWorker(service);

            Assert.Single(Received("login"));
            Assert.Equal("EMP", (string)Received("openCompany").Single()["codEmpresa"]);
            JObject[] states = Received("updateState");
            Assert.Equal(new[] { "CORTE", "PAUSA" }, states.Select(s => (string)s["CA_estado"]));
            Assert.Equal("7", (string)states[0]["numDoc"]);
            JObject finish = Received("finish").Single();
            Assert.Equal(7, (int)finish["numDoc"]);
            Assert.Equal("FIM", (string)finish["CA_estado"]);
            Assert.Equal("12.5", (string)finish["custoMaquina"]);
            // 1.5 is the 90 worked minutes expressed in hours.
            Assert.Equal("[{\"codFuncionario\":\"101\",\"custoMaoObra\":\"1.5\"}]", finish["linesMaoObra"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.True(Convert.ToBoolean(Value("SELECT sendedEticadata FROM TaskManagement WHERE idTaskManagement = 't7'")));
            // The 13-month-old task is deactivated.
            Assert.False(Convert.ToBoolean(Value("SELECT active FROM TaskManagement WHERE idTaskManagement = 'old'")));
        }

        [Fact]
        public void AFinishNotAnsweredWithSucessoIsSentAgainAndTheSessionIsRenewedAfterNineMinutes()
        {
            var service = NewService(true, false, false);
            // No finish answer is served for this test.
            Serve("tasks", "[]");
            AddWorkedTask("t9", 9, true);

            ServiceFixture.RunWorker(service);
            // Eight minutes since the last login is under the nine-minute limit, so the session is
            // reused.
            ServiceFixture.PrivateField("lastEticadataLogin").SetValue(null, DateTime.Now.AddMinutes(-8));
            ServiceFixture.RunWorker(service);
            Assert.Single(Received("login"));
            // Ten minutes is over the limit, so the next run logs in again.
            ServiceFixture.PrivateField("lastEticadataLogin").SetValue(null, DateTime.Now.AddMinutes(-10));
            ServiceFixture.RunWorker(service);

            Assert.Equal(2, Received("login").Length);
            // One finish per run, since none was accepted, and the task stays unmarked.
            Assert.Equal(3, Received("finish").Length);
            Assert.False(Convert.ToBoolean(Value("SELECT sendedEticadata FROM TaskManagement WHERE idTaskManagement = 't9'")));
        }

        [Fact]
        public void GopWorksBecomeTasksWithLinesCostCentreAndZoneAndATaskPunchPairIsSentOnce()
        {
            var service = NewService(false, true, false);
            Serve("gop", @"[{""strCodSeccao"":""A"",""strCodExercicio"":""2024"",""strAbrevTpDoc"":""OBR"",""intNumero"":15,""strDescricao"":""Obra 15"",""strDescricaoDet"":""Det"",
                ""strNumDescricaoObra"":"""",""intWorkDirector"":101,""GopProjectosLines"":[{""intNumLinha"":1,""strItem"":""IT1"",""strDescricao"":""Linha 0""}]}]");
            // Midnight yesterday. The start-stop pair spans 08:00 to 09:45, 1.75 hours, and the
            // unmatched 10:00 start is left out.
            DateTime day = DateTime.Now.Date.AddDays(-1);
            ServiceFixture.Execute(string.Format(@"INSERT INTO Employees (idEmployees, number, name) VALUES ('e101', 101, 'Ana Costa');
                INSERT INTO Moviments (idMoviments, idEmployees, date, idMovimentsType, workCode) VALUES
                ('start', 'e101', '{0}', 'movtype-task-start', 'A,2024,OBR,15,IT1,1'), ('stop', 'e101', '{1}', 'movtype-task-stop', 'A,2024,OBR,15,IT1,1'),
                ('running', 'e101', '{2}', 'movtype-task-start', 'A,2024,OBR,15')", Date(day.AddHours(8)), Date(day.AddHours(9.75)), Date(day.AddHours(10))));

            ServiceFixture.RunWorker(service);
            // Rewrites the served work so that the second import has a changed line name.
            Serve("gop", File.ReadAllText(Path.Combine(Folder, "gop.json")).Replace("Linha 0", "Linha 1"));
            // 31 minutes is past the 30-minute gate, so the second run imports again.
            ServiceFixture.PrivateField("lastEticadataImport").SetValue(null, DateTime.Now.AddMinutes(-31));
            ServiceFixture.RunWorker(service);

            DataTable tasks = ServiceFixture.Query("SELECT * FROM TaskManagement ORDER BY code");
            // The work's code is section, exercise, document type and number; its line appends the
            // item and line number.
            Assert.Equal(new[] { "A,2024,OBR,15", "A,2024,OBR,15,IT1,1" }, tasks.Rows.Cast<DataRow>().Select(r => r["code"].ToString()));
            DataRow work = tasks.Rows[0], line = tasks.Rows[1];
            // Work director 101 resolves to employee e101 by number.
            Assert.Equal(new[] { "Obra 15", "Det", "e101", "A", "2024" }, new[] { "name", "notes", "idEticadataEmployee", "codSeccao", "codExercicio" }.Select(c => work[c].ToString()));
            Assert.Equal(work["idTaskManagement"], line["idTaskManagementParent"]);
            // The second import updates the existing line, leaving one row.
            Assert.Equal("Linha 1", line["name"]);
            Assert.Equal("Obra 15", Value("SELECT name FROM CostCenters WHERE idCostCenters = '" + work["idCostCenter"] + "' AND code = 'A,2024,OBR,15'"));
            Assert.Equal("Obra 15", Value("SELECT z.name FROM Zones z INNER JOIN ZonesTaskManagement zt ON zt.idZones = z.idZones WHERE zt.idTaskManagement = '" + work["idTaskManagement"] + "'"));

            // One record across both runs, so the pair is sent once and the running start not at
            // all.
            JObject record = Received("gopEmployees").Single();
            Assert.Equal(new[] { "A", "OBR", "15", "101", day.ToString("yyyy-MM-dd"), "08:00", "09:45", "1.75", "1" },
                new[] { "strCodSeccao", "strAbrevTpDoc", "intNumero", "intCodFichaFuncionario", "strData", "strHoraInicio", "strHoraFim", "strTotalHoras", "intStamp" }.Select(k => (string)record[k]));
            // Both punches of the sent pair are flagged.
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM Moviments WHERE sentToEticadata = 1 AND idMoviments IN ('start', 'stop')"));
        }

        [Fact]
        public void GopWorksAreImportedEvery30MinutesAndEmployeesEvery120()
        {
            var service = NewService(false, true, true);
            Serve("gop", "[{\"strCodSeccao\":\"A\",\"strCodExercicio\":\"2024\",\"strAbrevTpDoc\":\"OBR\",\"intNumero\":1,\"strDescricao\":\"Old\",\"strDescricaoDet\":\"\",\"GopProjectosLines\":[]}]");
            Serve("employees", "[]");
            // With both timers a day old, the first run imports "Old" and the empty employee list.
            ServiceFixture.RunWorker(service);
            Serve("gop", "[{\"strCodSeccao\":\"A\",\"strCodExercicio\":\"2024\",\"strAbrevTpDoc\":\"OBR\",\"intNumero\":1,\"strDescricao\":\"New\",\"strDescricaoDet\":\"\",\"GopProjectosLines\":[]}]");
            Serve("employees", "[{\"intCodigo\":7,\"strNome\":\"Rui\"}]");
            // e7 is added after the first run, with number 7, which the second list matches.
            ServiceFixture.Execute("INSERT INTO Employees (idEmployees, number, name) VALUES ('e7', 7, 'Old')");

            // 29 and 119 minutes are just inside the 30- and 120-minute gates, so nothing changes.
            ServiceFixture.PrivateField("lastEticadataImport").SetValue(null, DateTime.Now.AddMinutes(-29));
            ServiceFixture.PrivateField("lastEticadataImportEmployees").SetValue(null, DateTime.Now.AddMinutes(-119));
            ServiceFixture.RunWorker(service);
            Assert.Equal("Old", Value("SELECT name FROM TaskManagement"));
            Assert.Equal("Old", Value("SELECT name FROM Employees WHERE idEmployees = 'e7'"));

            // 31 and 121 minutes pass both gates, so the work is renamed and e7 is updated by its
            // number.
            ServiceFixture.PrivateField("lastEticadataImport").SetValue(null, DateTime.Now.AddMinutes(-31));
            ServiceFixture.PrivateField("lastEticadataImportEmployees").SetValue(null, DateTime.Now.AddMinutes(-121));
            ServiceFixture.RunWorker(service);
            Assert.Equal("New", Value("SELECT name FROM TaskManagement"));
            Assert.Equal("Rui", Value("SELECT name FROM Employees WHERE idEmployees = 'e7'"));
        }

        [Fact]
        public void ErpEmployeesAreAddedWithThisYearsVacationSummaryOrUpdated()
        {
            var service = NewService(false, false, true);
            // 101 is new; 5 already exists as e5 and is marked inactive.
            Serve("employees", @"[{""intCodigo"":101,""strNome"":""Ana Maria Costa"",""strCidade"":""Lisboa"",""strEmail"":""a@x.pt"",""bitInativo"":false},
                {""intCodigo"":5,""strNome"":""Rui Sousa"",""strMorada1"":""Rua 1"",""strCidade"":""Porto"",""strTelemovel"":""912"",""bitInativo"":true}]");
            // Cities named in the list resolve to these ids.
            ServiceFixture.Execute(@"INSERT INTO Cities (idCity, name) VALUES ('lx', 'Lisboa'), ('po', 'Porto');
                INSERT INTO Employees (idEmployees, number, name) VALUES ('e5', 5, 'Rui')");

            ServiceFixture.RunWorker(service);

            DataRow added = ServiceFixture.Query("SELECT * FROM Employees WHERE number = 101").Rows[0];
            // The short name keeps the first and last words of the full name.
            Assert.Equal(new[] { "Ana Maria Costa", "Ana Costa", "lx" }, new[] { "name", "shortName", "idCity" }.Select(c => added[c].ToString()));
            DataRow vacations = ServiceFixture.Query("SELECT * FROM VacationsResume WHERE year = " + DateTime.Now.Year + " AND idEmployees = '" + added["idEmployees"] + "'").Rows[0];
            // A new employee gets 22 days for the current year, with none used.
            Assert.Equal(22, Convert.ToDouble(vacations["days"]));
            Assert.Equal(0, Convert.ToDouble(vacations["used"]));
            DataRow updated = ServiceFixture.Query("SELECT * FROM Employees WHERE idEmployees = 'e5'").Rows[0];
            Assert.Equal(new[] { "Rui Sousa", "Rua 1", "po", "912" }, new[] { "name", "address", "idCity", "companyMobilePhone" }.Select(c => updated[c].ToString()));
            // bitInativo true turns active off.
            Assert.False(Convert.ToBoolean(updated["active"]));
        }

        [Fact]
        public void WithTheSettingsAsTheLicenceLeavesThemTheErpIsNotCalled()
        {
            ServiceFixture.NewDatabase();
            // 68 values: indexes 48 and up, except 63 and 64, get the server URL plus the index;
            // 13 and 21 get "30"; 10 to 24, 41, 42, 47 and 63 get "False"; the rest are empty.
            string[] slots = Enumerable.Range(0, 68).Select(i => i >= 48 && i != 63 && i != 64 ? url + i
                : i == 13 || i == 21 ? "30" : (i >= 10 && i <= 24) || i == 41 || i == 42 || i == 47 || i == 63 ? "False" : "").ToArray();
            // The first four take the same values NewService writes.
            slots[0] = "PT"; slots[1] = "False"; slots[2] = ServiceFixture.ConnectionString(); slots[3] = "False";
            ServiceFixture.WriteSettings(slots);
            // No URL is set after construction here, unlike in NewService.
            var service = new time.track.timetrackService("");
            ServiceFixture.PrivateField("cookies").SetValue(null, null);

            ServiceFixture.RunWorker(service);

            // No endpoint received a request or wrote a file.
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
