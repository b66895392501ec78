/*
 * Checks the worker's import of employees from an Excel workbook placed in the folder named by
 * settings slot 38. NewWorkbook renews the database, writes a 39-slot settings array and saves the
 * given rows, header first, as sheet Employees. Each test then runs the worker once and reads the
 * Employees table through Employee or a query. One test covers an update by number, an insert with
 * defaults and an upper-case extension; the other covers number cells that are empty, text or
 * fractional, and that the workbook is removed either way.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace timetrackService.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, and these share the fixture's database,
    /// settings file and folders.
    /// </summary>
    [Collection("service")]
    public class ExcelImportTests
    {
        static readonly string ExcelFolder = Path.Combine(ServiceFixture.Bin, "excel");

        /// <summary>Settings with the Excel folder (slot 38) and a workbook of the given rows in it.</summary>
        static string NewWorkbook(params object[][] rows)
        {
            ServiceFixture.NewDatabase();
            // Every slot starts as "False"; only slots 0, 2, 13, 21 and 38 get values, and slots
            // 25 to 37 are set to empty text.
            string[] slots = Enumerable.Repeat("False", 39).ToArray();
            slots[0] = "PT";
            slots[2] = ServiceFixture.ConnectionString();
            slots[13] = slots[21] = "30";
            for (int i = 25; i < 38; i++)
            {
                slots[i] = "";
            }
            slots[38] = ExcelFolder;
            ServiceFixture.WriteSettings(slots);
            ServiceFixture.NewFolder(ExcelFolder);

            string file = Path.Combine(ExcelFolder, "employees.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add("Employees");
                for (int r = 0; r < rows.Length; r++)
                {
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        // Array indexes are zero-based and cells one-based, so rows[0][0] lands in
                        // A1 and the header fills row 1.
                        sheet.Cell(r + 1, c + 1).Value = rows[r][c];
                    }
                }
                workbook.SaveAs(file);
            }
            return file;
        }

        static DataRow Employee(int number)
        {
            // SingleOrDefault gives null when no employee has the number and throws when two do.
            return ServiceFixture.Query("SELECT * FROM Employees WHERE number = " + number).Rows.Cast<DataRow>().SingleOrDefault();
        }

        [Fact]
        public void KnownNumbersAreUpdatedNewOnesAddedAndTheFileDeleted()
        {
            string file = NewWorkbook(
                new object[] { "Number", "Name", "Valid from", "Card valid until" },
                new object[] { 1001, "Ana Silva", new DateTime(2026, 1, 1), new DateTime(2027, 6, 30) },
                new object[] { 1002, "Bernardo Costa", new DateTime(2026, 2, 1), new DateTime(2026, 12, 31) });
            // The extension's case does not matter.
            File.Move(file, file = Path.ChangeExtension(file, ".XLSX"));
            // An existing employee 1001 with id e1: the import must update this row rather than
            // add another.
            ServiceFixture.Execute("INSERT INTO Employees (idEmployees, number, name, shortName) VALUES ('e1', 1001, 'Ana', 'Ana')");

            ServiceFixture.RunWorker(new time.track.timetrackService(""));

            DataRow ana = Employee(1001);
            Assert.Equal("e1", ana["idEmployees"]);
            Assert.Equal("Ana Silva", ana["name"]);
            Assert.Equal(new DateTime(2026, 1, 1), ana["dateBegin"]);
            Assert.Equal(new DateTime(2027, 6, 30), ana["dateEnd"]);

            DataRow bernardo = Employee(1002);
            // The new employee's short name is Bernardo C, the card number is the number as text,
            // and department, cost centre and city take their default ids.
            Assert.Equal(new object[] { "Bernardo Costa", "Bernardo C", "1002", "department-default", "costcenter-default", "city-default", true, false },
                new[] { bernardo["name"], bernardo["shortName"], bernardo["cardNumber"], bernardo["idDepartments"], bernardo["idCostCenters"], bernardo["idCity"], bernardo["active"], bernardo["deleted"] });
            Assert.Equal(new object[] { new DateTime(2026, 2, 1), new DateTime(2026, 12, 31), DBNull.Value }, new[] { bernardo["dateBegin"], bernardo["dateEnd"], bernardo["joinDate"] });
            // Three rows: Ana, Bernardo and the employee-admin row that a new database already
            // holds.
            Assert.Equal(3, ServiceFixture.Query("SELECT * FROM Employees").Rows.Count);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void RowsWhoseNumberIsNotAnIntegerAreSkipped()
        {
            // Only the text "7" counts as a whole number; the empty, non-numeric and 12.5 cells
            // leave their rows out.
            NewWorkbook(
                new object[] { "Number", "Name", "Valid from", "Card valid until" },
                new object[] { "", "No number" },
                new object[] { "abc", "Text" },
                new object[] { 12.5, "Decimal" },
                new object[] { "7", "Seven" });

            ServiceFixture.RunWorker(new time.track.timetrackService(""));

            var names = ServiceFixture.Query("SELECT name FROM Employees WHERE idEmployees <> 'employee-admin'").Rows.Cast<DataRow>().Select(r => r[0]);
            Assert.Equal(new object[] { "Seven" }, names);
            Assert.Empty(Directory.GetFiles(ExcelFolder));
        }
    }
}
