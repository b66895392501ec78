using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace time.track.logic
{
    /// <summary>
    /// What the SAP file interface reads for its exports and writes from its imports: employees
    /// by their SAP number (rhEmployeeNumber), departments, schedules, scales and their rules,
    /// employees' departments and scales, organisational data and structure.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>The employee's schedules (EmployeesSchedules) that begin in the period, with the schedule's code and name.</summary>
        public DataTable GetSAPEmployeeSchedulesChanges(string idEmployee, DateTime start, DateTime stop)
        {
            return Query(@"SELECT s.code, s.name, es.startDate, es.endDate
                FROM EmployeesSchedules es INNER JOIN Schedules s ON s.idSchedules = es.idSchedules
                WHERE es.idEmployees = @idEmployees AND es.startDate >= @start AND es.startDate <= @stop
                ORDER BY es.startDate", P("@idEmployees", idEmployee), P("@start", start), P("@stop", stop));
        }

        /// <summary>The employee's scales (EmployeesScales) with the scale's code and name, the latest last.</summary>
        public DataTable GetSAPEmployeeScales(string idEmployee)
        {
            return Query(@"SELECT s.code, s.name, es.startDate, es.endDate
                FROM EmployeesScales es INNER JOIN Scales s ON s.idScales = es.idScales
                WHERE es.idEmployees = @idEmployees
                ORDER BY es.startDate", P("@idEmployees", idEmployee));
        }

        /// <summary>
        /// Adds the employee of the SAP number, or updates its number, name, department (by code,
        /// left as it is when the code is unknown), e-mail and dates; an updated employee is
        /// active again. Its id.
        /// </summary>
        public string AddOrUpdateSAPEmployee(string rhEmployeeNumber, int number, string name, string departmentCode, string companyEmail, DateTime? dateBegin, DateTime? dateEnd)
        {
            string idDepartments = GetSAPId("Departments", "idDepartments", "code", departmentCode);
            string idEmployees = GetSAPId("Employees", "idEmployees", "rhEmployeeNumber", rhEmployeeNumber);
            bool exists = idEmployees != "";
            if (!exists)
            {
                idEmployees = Guid.NewGuid().ToString();
            }
            SqlParameter[] values = { P("@rhEmployeeNumber", rhEmployeeNumber), P("@number", number), P("@name", name),
                P("@shortName", name.Length > 10 ? name.Substring(0, 10) : name), P("@companyEmail", companyEmail),
                P("@dateBegin", dateBegin), P("@dateEnd", dateEnd), P("@idDepartments", idDepartments == "" ? Oids.oidDepartment : idDepartments),
                P("@idCostCenters", Oids.oidCostCenter), P("@idEmployees", idEmployees), P("@now", DateTime.Now) };
            if (exists)
            {
                Execute(@"UPDATE Employees SET number = @number, name = @name, shortName = @shortName, companyEmail = @companyEmail,
                    dateBegin = @dateBegin, dateEnd = @dateEnd, active = 1, deleted = 0, updatedAt = @now" +
                    (idDepartments != "" ? ", idDepartments = @idDepartments" : "") + " WHERE idEmployees = @idEmployees", values);
            }
            else
            {
                Execute(@"INSERT INTO Employees (idEmployees, rhEmployeeNumber, number, name, shortName, companyEmail, dateBegin, dateEnd,
                    idDepartments, idCostCenters, createdAt, updatedAt)
                    VALUES (@idEmployees, @rhEmployeeNumber, @number, @name, @shortName, @companyEmail, @dateBegin, @dateEnd,
                    @idDepartments, @idCostCenters, @now, @now)", values);
            }
            return idEmployees;
        }

        /// <summary>
        /// Makes the employee of superiorRhEmployeeNumber the superior (Employees.idSuperior) of the
        /// employee of rhEmployeeNumber; an empty or unknown superior clears it. False when the
        /// employee is unknown.
        /// </summary>
        public bool UpdateSAPEmployeeSuperior(string rhEmployeeNumber, string superiorRhEmployeeNumber)
        {
            return Execute(@"UPDATE Employees SET idSuperior = (SELECT s.idEmployees FROM Employees s WHERE s.rhEmployeeNumber = @superior AND @superior <> ''),
                updatedAt = @now WHERE rhEmployeeNumber = @rhEmployeeNumber", P("@rhEmployeeNumber", rhEmployeeNumber),
                P("@superior", superiorRhEmployeeNumber), P("@now", DateTime.Now)) > 0;
        }

        /// <summary>
        /// Records the employee's department from startDate (EmployeesDepartments, one row per
        /// employee and start date) and makes it the employee's department when it has begun. False
        /// when the employee or the department is unknown.
        /// </summary>
        public bool AddSAPEmployeeDepartment(string rhEmployeeNumber, string departmentCode, DateTime startDate)
        {
            string idEmployees = GetSAPId("Employees", "idEmployees", "rhEmployeeNumber", rhEmployeeNumber);
            string idDepartments = GetSAPId("Departments", "idDepartments", "code", departmentCode);
            if (idEmployees == "" || idDepartments == "")
            {
                return false;
            }
            SaveSAPRow("EmployeesDepartments", "idEmployeesDepartments", 2, P("@idEmployees", idEmployees), P("@startDate", startDate), P("@idDepartments", idDepartments));
            if (startDate <= DateTime.Now)
            {
                Execute("UPDATE Employees SET idDepartments = @idDepartments, updatedAt = @now WHERE idEmployees = @idEmployees",
                    P("@idDepartments", idDepartments), P("@idEmployees", idEmployees), P("@now", DateTime.Now));
            }
            return true;
        }

        /// <summary>
        /// Gives the employee the scale of scaleCode from startDate to endDate (EmployeesScales, one
        /// row per employee and start date). False when the employee or the scale is unknown.
        /// </summary>
        public bool AddOrUpdateSAPEmployeeScale(string rhEmployeeNumber, string scaleCode, DateTime startDate, DateTime? endDate)
        {
            string idEmployees = GetSAPId("Employees", "idEmployees", "rhEmployeeNumber", rhEmployeeNumber);
            string idScales = GetSAPId("Scales", "idScales", "code", scaleCode);
            if (idEmployees == "" || idScales == "")
            {
                return false;
            }
            SaveSAPRow("EmployeesScales", "idEmployeesScales", 2, P("@idEmployees", idEmployees), P("@startDate", startDate), P("@idScales", idScales), P("@endDate", endDate));
            return true;
        }

        /// <summary>Adds or updates the department of the code, under the department of parentCode ("" for none).</summary>
        public string AddOrUpdateSAPDepartment(string code, string name, string parentCode)
        {
            return SaveSAPRow("Departments", "idDepartments", 1, P("@code", code), P("@name", name),
                P("@idDepartmentsParent", GetSAPId("Departments", "idDepartments", "code", parentCode)));
        }

        /// <summary>
        /// Adds or updates the schedule of the code, worked on the weekdays given as digits (1 Sunday
        /// ... 7 Saturday) from entryHour to exitHour, with the break from breakExit to breakEntry
        /// when given; its lines and break are replaced. The time to work is the time between entry
        /// and exit less the break.
        /// </summary>
        public string AddOrUpdateSAPSchedule(string code, string name, string weekDays, TimeSpan entryHour, TimeSpan exitHour, TimeSpan? breakExit, TimeSpan? breakEntry)
        {
            string idSchedules = SaveSAPRow("Schedules", "idSchedules", 1, P("@code", code), P("@name", name));
            Execute("DELETE FROM SchedulesLines WHERE idSchedules = @idSchedules; DELETE FROM SchedulesBreaks WHERE idSchedules = @idSchedules", P("@idSchedules", idSchedules));
            TimeSpan minWorkHours = exitHour - entryHour + (exitHour > entryHour ? TimeSpan.Zero : TimeSpan.FromDays(1));
            if (breakExit.HasValue && breakEntry.HasValue)
            {
                minWorkHours -= breakEntry.Value - breakExit.Value;
                Execute("INSERT INTO SchedulesBreaks (idSchedulesBreaks, idSchedules, exitHour, entryHour) VALUES (@idSchedulesBreaks, @idSchedules, @exitHour, @entryHour)",
                    P("@idSchedulesBreaks", Guid.NewGuid().ToString()), P("@idSchedules", idSchedules), P("@exitHour", DurationBase + breakExit.Value), P("@entryHour", DurationBase + breakEntry.Value));
            }
            foreach (char weekDay in weekDays.Where(char.IsDigit).Distinct())
            {
                Execute(@"INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour, minWorkHours)
                    VALUES (@idSchedulesLines, @idSchedules, @weekDay, @entryHour, @exitHour, @minWorkHours)",
                    P("@idSchedulesLines", Guid.NewGuid().ToString()), P("@idSchedules", idSchedules), P("@weekDay", weekDay - '0'),
                    P("@entryHour", DurationBase + entryHour), P("@exitHour", DurationBase + exitHour), P("@minWorkHours", DurationBase + minWorkHours));
            }
            return idSchedules;
        }

        /// <summary>
        /// Adds or updates the scale of scaleCode and its rule for the weekday: the schedule of
        /// scheduleCode ("" or unknown: a day off). Its rule's id.
        /// </summary>
        public string AddOrUpdateSAPScaleRule(string scaleCode, string scaleName, int weekDay, string scheduleCode)
        {
            string idScales = SaveSAPRow("Scales", "idScales", 1, P("@code", scaleCode), P("@name", scaleName));
            return SaveSAPRow("ScalesRules", "idScalesRules", 2, P("@idScales", idScales), P("@weekDay", weekDay),
                P("@idSchedules", GetSAPId("Schedules", "idSchedules", "code", scheduleCode)));
        }

        /// <summary>Adds or updates the organisational data of the employee of the SAP number (one row per employee).</summary>
        public string AddOrUpdateSAPOrganizationalData(string rhEmployeeNumber, string company, string personnelArea, string personnelSubarea, string costCenter, string position)
        {
            return SaveSAPRow("OrganizationalData", "idOrganizationalData", 1, P("@rhEmployeeNumber", rhEmployeeNumber), P("@company", company),
                P("@personnelArea", personnelArea), P("@personnelSubarea", personnelSubarea), P("@costCenter", costCenter), P("@position", position));
        }

        /// <summary>Adds or updates the organisational unit of the code.</summary>
        public string AddOrUpdateSAPOrganizationalStructure(string code, string name, string parentCode, string managerRhEmployeeNumber)
        {
            return SaveSAPRow("OrganizationalStructure", "idOrganizationalStructure", 1, P("@code", code), P("@name", name),
                P("@parentCode", parentCode), P("@managerRhEmployeeNumber", managerRhEmployeeNumber));
        }

        /// <summary>The id of the table's row whose keyColumn is value, "" when there is none or value is "".</summary>
        string GetSAPId(string table, string idColumn, string keyColumn, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            DataTable dt = Query("SELECT " + idColumn + " FROM " + table + " WHERE " + keyColumn + " = @value", P("@value", value));
            return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "";
        }

        /// <summary>
        /// Updates the table's row whose first keyCount columns (the parameters' names without '@')
        /// have these values with the other values, or adds it with a new id. The row's id.
        /// </summary>
        string SaveSAPRow(string table, string idColumn, int keyCount, params SqlParameter[] values)
        {
            string[] columns = values.Select(v => v.ParameterName.Substring(1)).ToArray();
            string where = string.Join(" AND ", columns.Take(keyCount).Select(c => c + " = @" + c));
            DataTable dt = Query("SELECT " + idColumn + " FROM " + table + " WHERE " + where, values.Take(keyCount).Select(v => P(v.ParameterName, v.Value)).ToArray());
            string id = dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : Guid.NewGuid().ToString();
            SqlParameter[] all = values.Select(v => P(v.ParameterName, v.Value)).Concat(new[] { P("@id", id) }).ToArray();
            if (dt.Rows.Count > 0)
            {
                Execute("UPDATE " + table + " SET " + string.Join(", ", columns.Skip(keyCount).Select(c => c + " = @" + c).DefaultIfEmpty(idColumn + " = @id")) +
                    " WHERE " + idColumn + " = @id", all);
            }
            else
            {
                Execute("INSERT INTO " + table + " (" + idColumn + ", " + string.Join(", ", columns) + ") VALUES (@id, @" + string.Join(", @", columns) + ")", all);
            }
            return id;
        }
    }
}
