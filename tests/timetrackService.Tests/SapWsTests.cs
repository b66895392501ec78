/*
 * Checks the SAP web service job, which turns rows of EmployeesDataChanged into calls to
 * web-service methods and then deletes those rows. Each test resets the database and settings with
 * NewSapDatabase and seeds employees and changes with AddChange. It then runs the private
 * processSapWS step through RunJob and reads the calls back, with Calls, from the per-method .log
 * files in the SapWs folder. The assertions cover which methods were called, the field values
 * sent, how one employee's changes merge into one call, and that an employee with an unreadable
 * change keeps its rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class SapWsTests
    {
        /// <summary>
        /// Calls to each method are logged here as &lt;method&gt;.log, and the folder is deleted on
        /// reset so one test's logs never show up in the next.
        /// </summary>
        static readonly string SapWsFolder = Path.Combine(ServiceFixture.Bin, "SapWs");

        /// <summary>A database with two cities and settings with the SAP web service on (slot 24).</summary>
        static void NewSapDatabase()
        {
            ServiceFixture.NewDatabase();
            ServiceFixture.Execute("INSERT INTO Cities (idCity, name) VALUES ('city-porto', 'Porto'), ('city-braga', 'Braga')");
            // Only slots 0, 2, 13, 21 and 24 differ from "False"; slot 2 points the service at the
            // database just created.
            string[] slots = Enumerable.Repeat("False", 25).ToArray();
            slots[0] = "PT";
            slots[2] = ServiceFixture.ConnectionString();
            slots[13] = slots[21] = "30";
            slots[24] = "True";
            ServiceFixture.WriteSettings(slots);
            ServiceFixture.DeleteFolder(SapWsFolder);
        }

        static void AddChange(string id, string idEmployees, string name, string value, string createdAt)
        {
            // Every change is dated the same day, so the createdAt time alone orders the changes,
            // which lets the tests interleave employees.
            ServiceFixture.Execute(string.Format("INSERT INTO EmployeesDataChanged (idEmployeesDataChanged, idEmployees, name, value, oldValue, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}', '', '2026-01-01 {4}')", id, idEmployees, name, value, createdAt));
        }

        static void RunJob()
        {
            var service = new time.track.timetrackService("");
            // The flag is checked right after construction, so the test fails early if slot 24 was
            // not read as on.
            Assert.True(service.NeedToProcessSAPWS);
            ServiceFixture.InvokePrivate(service, "processSapWS");
        }

        /// <summary>The calls the stand-in logged for a method, each as its field=value pairs.</summary>
        static List<Dictionary<string, string>> Calls(string method)
        {
            string file = Path.Combine(SapWsFolder, method + ".log");
            // A method that was never called leaves no log; the empty list stands for no calls, so
            // Assert.Empty can check it.
            if (!File.Exists(file))
            {
                return new List<Dictionary<string, string>>();
            }
            // The first ';'-separated field of each line is skipped, and each remaining field is
            // split only at its first '=', so a value may itself contain '='.
            return File.ReadAllLines(file).Select(line => line.Split(';').Skip(1).Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f[1])).ToList();
        }

        [Fact]
        public void ChangesBecomeAddressBankAndCommCallsAndTheRowsAreDeleted()
        {
            NewSapDatabase();
            // e2 has no number and empty address fields.
            ServiceFixture.Execute(@"INSERT INTO Employees (idEmployees, number, name, address, idCity, postalCode, personalMobilePhone, personalHousePhone)
                VALUES ('e1', 1001, 'Ana Silva', 'Rua A 1', 'city-porto', '4000-001', '912345678', '223456789'), ('e2', NULL, 'No Number', '', '', '', '', '')");
            AddChange("c1", "e1", "address", "Rua Nova 5", "08:00:00");
            AddChange("c2", "e1", "nib", "PT50003509950066660053019", "08:00:01");
            AddChange("c3", "e1", "personalEmail", "ana@example.com", "08:00:02");
            AddChange("c4", "e2", "city", "city-braga", "08:00:03");

            RunJob();

            var address = Calls("ZhrFmUpdateAddressData");
            // Two address calls, one for each employee with an address or city change.
            Assert.Equal(2, address.Count);
            var ana = address.Single(c => c["PPernr"] == "1001");
            // The new street is sent together with the unchanged values from e1's row, and the
            // city goes by name (city-porto becomes Porto), not by id.
            Assert.Equal(new[] { "Rua Nova 5", "Porto", "4000-001", "912345678", "223456789" }, new[] { ana["PStras"], ana["PLocat"], ana["PPstlz"], ana["PTelnr"], ana["PNum01"] });
            // The employee without a number is sent (and answered with an error) with the new city's name.
            Assert.Equal("Braga", address.Single(c => c["PPernr"] == "")["PLocat"]);

            var bank = Calls("ZhrFmUpdateBankData").Single();
            // After the 4-character PT50 prefix, the remaining 21 characters split into 8, 11 and
            // 2: 00350995, 00666600530 and 19.
            Assert.Equal(new[] { "1001", "PT50003509950066660053019", "00350995", "00666600530", "19" }, new[] { bank["PPernr"], bank["PIban"], bank["PBankl"], bank["PBankn"], bank["PBkont"] });
            var comm = Calls("ZhrFmUpdateCommData").Single();
            Assert.Equal("ana@example.com", comm["PUsridLong"]);
            // None of these changes touch fiscal, personal or document data, so those methods are
            // never called.
            Assert.Empty(Calls("ZhrFmUpdateFiscalData"));
            Assert.Empty(Calls("ZhrFmUpdatePersonalData"));
            Assert.Empty(Calls("ZhrFmUpdateDocument"));
            // Every processed row is removed, e2's included.
            Assert.Equal(0, ServiceFixture.Query("SELECT * FROM EmployeesDataChanged").Rows.Count);
        }

        [Fact]
        public void ChangesAreSentOncePerEmployeeWithTheMaritalStatusMapped()
        {
            NewSapDatabase();
            ServiceFixture.Execute(@"INSERT INTO Employees (idEmployees, number, name, maritalStatus, dependenceNumber, vigilantNumber) VALUES
                ('e1', 1001, 'A', '0', 1, '0'), ('e2', 1002, 'B', '3', 2, '1'), ('e3', 1003, 'C', '0', 0, '0'), ('e4', 1004, 'D', '0', 3, '2')");
            // e1's two changes are apart in time, with e2's between them.
            AddChange("c1", "e1", "maritalStatus", "2", "08:00:00");
            AddChange("c2", "e2", "numberOfChilds", "2", "08:00:01");
            AddChange("c3", "e1", "numberOfChilds", "3", "08:00:02");
            AddChange("c4", "e3", "maritalStatus", "4", "08:00:03");
            AddChange("c5", "e4", "maritalStatus", "1", "08:00:04");

            RunJob();

            // Personal data: one call per employee; e2's status comes from its row (3 → 2).
            var personal = Calls("ZhrFmUpdatePersonalData").Select(c => c["PPernr"] + ":" + c["PChildNr"] + ":" + c["PMaritalStatus"]);
            // Status values map 2 to 3, 3 to 2, 4 to 6 and 1 to 1. PChildNr takes the
            // numberOfChilds change where there is one; for e3 and e4 it matches the row's
            // vigilantNumber (0 and 2), not its dependenceNumber.
            Assert.Equal(new[] { "1001:3:3", "1002:2:2", "1003:0:6", "1004:2:1" }, personal);
            // Fiscal data only where the marital status changed: "M" for married (1), "S" otherwise.
            var fiscal = Calls("ZhrFmUpdateFiscalData").Select(c => c["PPernr"] + ":" + c["PMstat"] + ":" + c["PNrdep"]);
            // PNrdep is the row's dependenceNumber (1, 0 and 3); e2 has no marital change and gets
            // no fiscal call.
            Assert.Equal(new[] { "1001:S:1", "1003:S:0", "1004:M:3" }, fiscal);
            Assert.Equal(0, ServiceFixture.Query("SELECT * FROM EmployeesDataChanged").Rows.Count);
        }

        [Fact]
        public void AnEmployeeWhoseChangeCannotBeReadKeepsAllItsRows()
        {
            NewSapDatabase();
            ServiceFixture.Execute("INSERT INTO Employees (idEmployees, number, name) VALUES ('e1', 1001, 'Ana')");
            AddChange("c1", "e1", "address", "Rua Nova 5", "08:00:00");
            // "two" cannot be read as a number of children.
            AddChange("c2", "e1", "numberOfChilds", "two", "08:00:01");

            RunJob();

            // Not even the readable address change is sent, and both of e1's rows stay.
            Assert.Empty(Calls("ZhrFmUpdateAddressData"));
            Assert.Equal(2, ServiceFixture.Query("SELECT * FROM EmployeesDataChanged").Rows.Count);
        }
    }
}
