using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// An employee's record and what hangs on it: superiors, contracts, skills, career functions,
    /// aptitude exams, operational skills, documents and access time zones.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>
        /// The employee's row with its department and cost center names. With decrypt, the fields
        /// kept encrypted (dateBirth, joinDate) come back as text; without it, as stored.
        /// </summary>
        public DataTable getEmployee(string idEmployee, bool decrypt)
        {
            DataTable dt = Query(@"SELECT e.*, d.name AS departmentName, c.name AS costCenterName
                FROM Employees e
                LEFT JOIN Departments d ON d.idDepartments = e.idDepartments
                LEFT JOIN CostCenters c ON c.idCostCenters = e.idCostCenters
                WHERE e.idEmployees = @idEmployees", P("@idEmployees", idEmployee));
            if (decrypt)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    dr["dateBirth"] = Data.CryptorEngine.Decrypt(dr["dateBirth"].ToString());
                    dr["joinDate"] = Data.CryptorEngine.Decrypt(dr["joinDate"].ToString());
                }
            }
            return dt;
        }

        /// <summary>The employee's superiors (idEmployeesSuperior): Employees.idSuperior and the EmployeesSuperiors rows.</summary>
        public DataTable GetEmployeeSuperior(string idEmployee)
        {
            return Query(@"SELECT idEmployeesSuperior FROM EmployeesSuperiors WHERE idEmployees = @idEmployees
                UNION SELECT idSuperior FROM Employees WHERE idEmployees = @idEmployees AND idSuperior IS NOT NULL AND idSuperior <> '' ORDER BY 1",
                P("@idEmployees", idEmployee));
        }

        /// <summary>The employee's contracts with an end date, the latest last.</summary>
        public DataTable GetEmployeeContracts(string idEmployee)
        {
            return EmployeeRecords("EmployeesContracts", idEmployee, "endDate", "startDate, endDate");
        }

        public DataTable GetEmployeeSkills(string idEmployee)
        {
            return EmployeeRecords("EmployeesSkills", idEmployee, "dateEnd", "dateEnd");
        }

        /// <summary>The employee's career functions with an end date, the latest last.</summary>
        public DataTable GetEmployeeCareerFunction(string idEmployee)
        {
            return EmployeeRecords("EmployeesCareerFunction", idEmployee, "endDate", "startDate, endDate");
        }

        public DataTable getAllAptitudeExamsEmployee(string idEmployee)
        {
            return EmployeeRecords("AptitudeExams", idEmployee, "expirationDate", "expirationDate");
        }

        public DataTable GetEmployeeOperationalSkills(string idEmployee)
        {
            return EmployeeRecords("EmployeesOperationalSkills", idEmployee, "dateEnd", "dateEnd");
        }

        public DataTable GetEmployeeDocuments(string idEmployee)
        {
            return EmployeeRecords("EmployeesDocuments", idEmployee, "expirationDate", "expirationDate");
        }

        /// <summary>The employee's rows of the table that have an end (dateColumn), in the given order.</summary>
        DataTable EmployeeRecords(string table, string idEmployee, string dateColumn, string orderBy)
        {
            return Query("SELECT * FROM " + table + " WHERE idEmployees = @idEmployees AND " + dateColumn + " IS NOT NULL ORDER BY " + orderBy,
                P("@idEmployees", idEmployee));
        }

        /// <summary>
        /// The devices (device: the device's name) that the employee's access time zones open on
        /// the date's weekday (1 = Sunday .. 7 = Saturday), for the zones given on that date.
        /// </summary>
        public DataTable GetTimeZonesOfEmployeeForDate(string idEmployee, DateTime date)
        {
            return Query(@"SELECT DISTINCT d.idDevices, d.name AS device
                FROM EmployeesTimeZones etz
                INNER JOIN TimeZones tz ON tz.idTimeZones = etz.idTimeZones
                INNER JOIN Devices d ON d.idDevices = tz.idDevices
                WHERE etz.idEmployees = @idEmployees AND (etz.startDate IS NULL OR etz.startDate < @dayEnd)
                AND (etz.endDate IS NULL OR etz.endDate >= @day) AND tz.daysOfWeek LIKE @weekDay
                ORDER BY d.name",
                P("@idEmployees", idEmployee), P("@day", date.Date), P("@dayEnd", date.Date.AddDays(1)),
                P("@weekDay", "%" + ((int)date.DayOfWeek + 1) + "%"));
        }
    }
}
