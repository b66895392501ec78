using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace time.track.logic
{
    /// <summary>
    /// The payroll exports (Renova, Primavera, InfosMULTI): cards, movements, absences and vacations
    /// as the export files read them, and the runs of a scheduled service.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>The employee's RFID cards, newest first (only the active ones when asked).</summary>
        public DataTable GetEmployeeRfidCards(string idEmployee, bool onlyActive)
        {
            return Query("SELECT * FROM EmployeesRfidCards WHERE idEmployees = @idEmployees AND (@onlyActive = 0 OR active = 1) ORDER BY createdAt DESC",
                P("@idEmployees", idEmployee), P("@onlyActive", onlyActive));
        }

        /// <summary>
        /// The employee's movements in date order (only the treated ones when onlyTreated): by movement
        /// date, or with byCreatedAt by creation date, from start on and up to stop when given; with the
        /// movement type (movimentType, isEntry, its Renova code movimentTypeRenova) and the device
        /// (deviceName, codeDevice).
        /// </summary>
        public DataTable GetEmployeeMoviments(string idEmployee, DateTime start, DateTime? stop, bool byCreatedAt, bool onlyTreated)
        {
            string column = byCreatedAt ? "m.createdAt" : "m.date";
            List<SqlParameter> parameters = new List<SqlParameter> { P("@idEmployees", idEmployee), P("@start", start), P("@onlyTreated", onlyTreated) };
            if (stop.HasValue)
            {
                parameters.Add(P("@stop", stop.Value));
            }
            return Query(@"SELECT m.date, mt.name AS movimentType, mt.isEntry, COALESCE(mt.codeRenova, '') AS movimentTypeRenova,
                d.name AS deviceName, COALESCE(d.code, '') AS codeDevice
                FROM Moviments m
                LEFT JOIN MovimentsType mt ON mt.idMovimentsType = m.idMovimentsType
                LEFT JOIN Devices d ON d.idDevices = m.idDevices
                WHERE m.idEmployees = @idEmployees AND (@onlyTreated = 0 OR m.treated = 1) AND " + column + " >= @start" +
                (stop.HasValue ? " AND " + column + " <= @stop" : "") + " ORDER BY m.date", parameters.ToArray());
        }

        /// <summary>
        /// The movements created from startDate to endDate of the given employees (idEmployees), with the
        /// employee's number, the device's number (0 without a device) and the movement type.
        /// </summary>
        public DataTable GetMovimentsFromIntervalByCreatedAt(List<string> employeesIds, DateTime startDate, DateTime endDate)
        {
            DataTable dt = Query(@"SELECT m.idMoviments, m.idEmployees, e.number, m.date, m.idMovimentsType AS movimentType, COALESCE(d.number, 0) AS deviceNumber
                FROM Moviments m
                INNER JOIN Employees e ON e.idEmployees = m.idEmployees
                LEFT JOIN Devices d ON d.idDevices = m.idDevices
                WHERE m.createdAt >= @startDate AND m.createdAt <= @endDate ORDER BY m.date, e.number",
                P("@startDate", startDate), P("@endDate", endDate));
            HashSet<string> employees = new HashSet<string>(employeesIds);
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                if (!employees.Contains(dt.Rows[i]["idEmployees"].ToString()))
                {
                    dt.Rows.RemoveAt(i);
                }
            }
            return dt;
        }

        /// <summary>
        /// The employee's absences ending in the period (approved or not when includeAll, else only the
        /// approved ones), with the reason's code and the length of each in hours and minutes.
        /// </summary>
        public DataTable GetEmployeeDatePeriodAbsencesAll(string idEmployee, DateTime startDate, DateTime endDate, bool includeAll)
        {
            DataTable dt = Query(@"SELECT a.idAbsences, a.idEmployees, e.rhEmployeeNumber, a.startDate, a.endDate, a.approved, r.code AS codeReason, r.name AS reasonName
                FROM Absences a
                INNER JOIN Employees e ON e.idEmployees = a.idEmployees
                LEFT JOIN Reasons r ON r.idReasons = a.idReason
                WHERE a.idEmployees = @idEmployees AND a.endDate >= @startDate AND a.endDate <= @endDate AND (@includeAll = 1 OR a.approved = 1)
                ORDER BY a.startDate",
                P("@idEmployees", idEmployee), P("@startDate", startDate), P("@endDate", endDate), P("@includeAll", includeAll));
            dt.Columns.Add("hours", typeof(int));
            dt.Columns.Add("minutes", typeof(int));
            foreach (DataRow row in dt.Rows)
            {
                TimeSpan length = Convert.ToDateTime(row["endDate"]) - Convert.ToDateTime(row["startDate"]);
                row["hours"] = (int)length.TotalHours;
                row["minutes"] = length.Minutes;
            }
            return dt;
        }

        /// <summary>
        /// One row per day of the employee's approved vacations inside the period: the day (startDate)
        /// and its part of a day (numberDays: 1, or the vacation's numberDays when below 1).
        /// </summary>
        public DataTable getEmployeeVacationsByPeriodToPrimavera(string idEmployee, DateTime startDate, DateTime endDate)
        {
            DataTable dtVacations = Query(@"SELECT v.idVacations, v.startDate, v.endDate, v.numberDays, e.rhEmployeeNumber
                FROM Vacations v
                INNER JOIN Employees e ON e.idEmployees = v.idEmployees
                WHERE v.idEmployees = @idEmployees AND v.approved = 1 AND v.startDate <= @endDate AND v.endDate >= @startDate
                ORDER BY v.startDate",
                P("@idEmployees", idEmployee), P("@startDate", startDate), P("@endDate", endDate));
            DataTable dt = new DataTable();
            dt.Columns.Add("idVacations", typeof(string));
            dt.Columns.Add("rhEmployeeNumber", typeof(string));
            dt.Columns.Add("startDate", typeof(DateTime));
            dt.Columns.Add("numberDays", typeof(double));
            foreach (DataRow vacation in dtVacations.Rows)
            {
                double numberDays = Math.Min(1, Convert.ToDouble(vacation["numberDays"]));
                DateTime last = Convert.ToDateTime(vacation["endDate"]).Date;
                for (DateTime day = Convert.ToDateTime(vacation["startDate"]).Date; day <= last && day <= endDate; day = day.AddDays(1))
                {
                    if (day >= startDate.Date)
                    {
                        dt.Rows.Add(vacation["idVacations"], vacation["rhEmployeeNumber"], day, numberDays);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// The runs of the scheduled service with this name, newest first: its queued tasks, then its
        /// last finished run (the service's lastRun, as the queue keeps no finished task).
        /// </summary>
        public DataTable GetCloudServiceTaskByName(string name)
        {
            DataTable dt = Query(@"SELECT t.idCloudServiceTask, t.idCloudService, t.createdAt FROM CloudServiceTask t
                INNER JOIN CloudService s ON s.idCloudService = t.idCloudService
                WHERE s.name = @name ORDER BY t.createdAt DESC", P("@name", name));
            DataTable dtService = Query("SELECT idCloudService, lastRun FROM CloudService WHERE name = @name AND lastRun IS NOT NULL", P("@name", name));
            if (dtService.Rows.Count > 0)
            {
                dt.Rows.Add(null, dtService.Rows[0]["idCloudService"], dtService.Rows[0]["lastRun"]);
            }
            return dt;
        }
    }
}
