/*
 * Stores and reads the attendance data: punches, schedules, holidays, absences, vacations, the
 * daily work resume and the daily statistics, all through Query and Execute with named parameters
 * built by P. A movement stored with recalc keeps treated at 0, so GetMovimentsNotTrated returns
 * it until updateMovimentsNotTrated marks it. Durations are written as DurationBase plus a
 * TimeSpan, and readers compare against or subtract DurationBase. saveWorkResume and
 * saveStatistics replace a day's row by deleting it and then inserting a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using time.track.utils;

namespace time.track.logic
{
    /// <summary>
    /// Movements, schedules, holidays, absences, vacations, the daily work resume and the
    /// statistics: what Core reads and writes.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>Durations are stored as 2001-01-01 plus the duration.</summary>
        static readonly DateTime DurationBase = new DateTime(2001, 1, 1);

        // ---- movements ----

        const string MovimentsColumns = @"SELECT m.idMoviments, m.idEmployees, m.idEmployees AS idEmployee, e.name, e.number, m.date,
                m.idMovimentsType, m.idMovimentsType AS movimentType, m.idDevices AS device, m.workCode, m.manualyClassified,
                m.latitude, m.longitude, m.isTask, m.approved, m.treated
                FROM Moviments m INNER JOIN Employees e ON e.idEmployees = m.idEmployees ";

        /// <summary>
        /// Stores a movement. With recalc it is left untreated, so the next cycle analyses it.
        /// </summary>
        public void addMoviment(DateTime date, string idEmployees, string idMovimentsType, string idDevices, string idReasons, string idUser, string description, string workCode, string latitude, string longitude, bool manualyClassified, bool approved, bool isTask, bool isAutomatic, int verifyMode, bool recalc, string notes)
        {
            // treated is stored as the opposite of recalc: with recalc false the row is already
            // treated and never comes back from GetMovimentsNotTrated. Each call makes a new Guid
            // id, and createdAt and updatedAt share one @now.
            Execute(@"INSERT INTO Moviments (idMoviments, idEmployees, date, idMovimentsType, idDevices, idReasons, idUsers, description, workCode,
                    latitude, longitude, verifyMode, manualyClassified, approved, isTask, isAutomatic, treated, notes, createdAt, updatedAt)
                VALUES (@idMoviments, @idEmployees, @date, @idMovimentsType, @idDevices, @idReasons, @idUsers, @description, @workCode,
                    @latitude, @longitude, @verifyMode, @manualyClassified, @approved, @isTask, @isAutomatic, @treated, @notes, @now, @now)",
                P("@idMoviments", Guid.NewGuid().ToString()), P("@idEmployees", idEmployees), P("@date", date), P("@idMovimentsType", idMovimentsType),
                P("@idDevices", idDevices), P("@idReasons", idReasons), P("@idUsers", idUser), P("@description", description), P("@workCode", workCode),
                P("@latitude", latitude), P("@longitude", longitude), P("@verifyMode", verifyMode), P("@manualyClassified", manualyClassified),
                P("@approved", approved), P("@isTask", isTask), P("@isAutomatic", isAutomatic), P("@treated", !recalc), P("@notes", notes), P("@now", DateTime.Now));
        }

        public void updateMovimentType(string idMoviments, string idMovimentsType)
        {
            // Only the type and updatedAt change; treated is left as it was, so this call alone
            // does not send the movement back for analysis.
            Execute("UPDATE Moviments SET idMovimentsType = @idMovimentsType, updatedAt = @now WHERE idMoviments = @idMoviments",
                P("@idMovimentsType", idMovimentsType), P("@now", DateTime.Now), P("@idMoviments", idMoviments));
        }

        /// <summary>The employee's attendance movements (task movements left out) in [startDate, endDate], oldest first.</summary>
        public DataTable GetAllLastEmployeeMovimentsFrominterval(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // Both bounds are inclusive and isTask = 0 drops task movements. MovimentsColumns ends
            // in a space, so the WHERE can be appended directly.
            return Query(MovimentsColumns + "WHERE m.idEmployees = @idEmployees AND m.isTask = 0 AND m.date >= @startDate AND m.date <= @endDate ORDER BY m.date",
                P("@idEmployees", idEmployee), P("@startDate", startDate), P("@endDate", endDate));
        }

        /// <summary>All movements of the employees in [startDate, endDate], by employee and date.</summary>
        public DataTable GetMovimentsFromIntervalByEmp(List<string> employeesIds, DateTime startDate, DateTime endDate)
        {
            // An empty list would give "IN ()", which SQL Server rejects, so the query is skipped.
            // The returned table has no columns, not even those of MovimentsColumns.
            if (employeesIds.Count == 0)
            {
                return new DataTable();
            }
            // The same list goes to InList with the prefix "e". C# evaluates arguments left to
            // right, so ToArray runs after InList and includes whatever it appended along with the
            // two dates.
            List<SqlParameter> parameters = new List<SqlParameter> { P("@startDate", startDate), P("@endDate", endDate) };
            return Query(MovimentsColumns + "WHERE m.idEmployees IN " + InList("e", employeesIds, parameters) + " AND m.date >= @startDate AND m.date <= @endDate ORDER BY m.idEmployees, m.date",
                parameters.ToArray());
        }

        public DataTable GetMovimentsNotTrated()
        {
            // Untreated movements of every employee, oldest first, with the same columns as the
            // other movement reads.
            return Query(MovimentsColumns + "WHERE m.treated = 0 ORDER BY m.date");
        }

        public void updateMovimentsNotTrated(string idMoviments)
        {
            // The counterpart of GetMovimentsNotTrated: once a movement is set to treated = 1,
            // that query no longer returns it.
            Execute("UPDATE Moviments SET treated = 1, updatedAt = @now WHERE idMoviments = @idMoviments", P("@now", DateTime.Now), P("@idMoviments", idMoviments));
        }

        /// <summary>The number of stored movements, -1 when it can't be read.</summary>
        public int getMovimentsCount()
        {
            try
            {
                // COUNT(*) comes back as a single row with a single cell.
                return Convert.ToInt32(Query("SELECT COUNT(*) FROM Moviments").Rows[0][0]);
            }
            catch (Exception ex)
            {
                // Any failure, such as a lost connection, is logged and reported as -1 instead of
                // thrown, so callers must treat -1 as unknown and not as a count.
                Shared.Log.Error("getMovimentsCount: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>The employee's movements at that very time.</summary>
        public DataTable GetMovimentInDB(string idEmployees, DateTime date)
        {
            // The timestamp must match exactly; a movement one second earlier or later is not
            // returned.
            return Query(MovimentsColumns + "WHERE m.idEmployees = @idEmployees AND m.date = @date", P("@idEmployees", idEmployees), P("@date", date));
        }

        /// <summary>The punches at that very time that the terminals' log holds for the employee's number.</summary>
        public DataTable GetMovimentLog(string idEmployees, DateTime date)
        {
            // The terminal log is joined on the employee's number (dwEnrollNumber), not on
            // idEmployees, so the id is first turned into a number through Employees.
            return Query(@"SELECT d.* FROM MovimentsFromDevice d INNER JOIN Employees e ON e.number = d.dwEnrollNumber
                WHERE e.idEmployees = @idEmployees AND d.dwDate = @date", P("@idEmployees", idEmployees), P("@date", date));
        }

        /// <summary>The employees that get automatic ins and outs (column idEmployee).</summary>
        public DataTable GetEmployeesAutomaticInsOutsGroupWithDate()
        {
            // Only employees that are active and not deleted are included; the alias gives callers
            // an idEmployee column.
            return Query("SELECT idEmployees AS idEmployee FROM Employees WHERE automaticInsOuts = 1 AND deleted = 0 AND active = 1 ORDER BY number");
        }

        // ---- schedules, holidays, absences, vacations ----

        /// <summary>
        /// The employee's schedule on that date (the EmployeesSchedules row in force, otherwise the
        /// default schedule) with the line of the date's weekday; the line's columns are null on a
        /// day off.
        /// </summary>
        public DataTable GetEmployeeScheduleFromDate(string idEmployee, DateTime date)
        {
            // The time of day is dropped. When several assignments are in force on the date, the
            // one with the latest startDate is first and wins; a null endDate means it is still
            // open.
            DataTable dtEmployeeSchedules = Query(@"SELECT idSchedules FROM EmployeesSchedules WHERE idEmployees = @idEmployees AND startDate <= @date
                AND (endDate IS NULL OR endDate >= @date) ORDER BY startDate DESC", P("@idEmployees", idEmployee), P("@date", date.Date));
            // With no assignment in force, the default schedule id Oids.oidSchedules is used, so a
            // schedule row is still looked up.
            string idSchedules = dtEmployeeSchedules.Rows.Count > 0 ? dtEmployeeSchedules.Rows[0]["idSchedules"].ToString() : Oids.oidSchedules;
            // weekDay is DayOfWeek + 1, so Sunday (0) maps to 1 and Saturday (6) to 7. The LEFT
            // JOIN still returns the schedule when it has no line for that day, and isento becomes
            // 0 instead of null.
            return Query(@"SELECT s.idSchedules, s.name, s.weekSchedule, s.minWeekWorkHours, l.idSchedulesLines, l.weekDay, l.entryHour, l.startEntryHour,
                    l.stopEntryHour, l.exitHour, l.startExitHour, l.stopExitHour, l.hourToChangeDay, l.startPreviousDay, COALESCE(l.isento, 0) AS isento, l.minWorkHours
                FROM Schedules s LEFT JOIN SchedulesLines l ON l.idSchedules = s.idSchedules AND l.weekDay = @weekDay
                WHERE s.idSchedules = @idSchedules", P("@weekDay", (int)date.DayOfWeek + 1), P("@idSchedules", idSchedules));
        }

        public DataTable getSchedulesBreaks(string idSchedules)
        {
            // The breaks are returned in order of exitHour.
            return Query("SELECT * FROM SchedulesBreaks WHERE idSchedules = @idSchedules ORDER BY exitHour", P("@idSchedules", idSchedules));
        }

        /// <summary>The holidays in [startDate, endDate], none for an employee who ignores holidays.</summary>
        public DataTable GetEmployeeHolidays(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // When the employee has ignoreHolidays = 1, NOT EXISTS removes every row. An id that
            // matches no employee gets all the holidays in the range.
            return Query(@"SELECT * FROM Holidays WHERE date >= @startDate AND date <= @endDate
                AND NOT EXISTS (SELECT 1 FROM Employees e WHERE e.idEmployees = @idEmployees AND e.ignoreHolidays = 1) ORDER BY date",
                P("@startDate", startDate), P("@endDate", endDate), P("@idEmployees", idEmployee));
        }

        /// <summary>The employee's approved vacations that touch [startDate, endDate].</summary>
        public DataTable GetEmployeeVacationsFromDate(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // Overlap test: a vacation running from the 10th to the 20th matches a period from the
            // 15th to the 25th, because its start is at or before the period's end and its end is
            // at or after the period's start.
            return Query(@"SELECT * FROM Vacations WHERE idEmployees = @idEmployees AND approved = 1 AND startDate <= @endDate AND endDate >= @startDate ORDER BY startDate",
                P("@idEmployees", idEmployee), P("@startDate", startDate), P("@endDate", endDate));
        }

        /// <summary>
        /// The employee's absences that touch [startDate, endDate] (with includeFullDay, also those
        /// touching the whole calendar day of date), with their reason. isExempt changes nothing:
        /// exempt days get no late or fault absence.
        /// </summary>
        public DataTable GetEmployeeAbsencesFromDate(string idEmployee, DateTime startDate, DateTime endDate, DateTime date, bool isExempt, bool onlyApproved, bool includeFullDay)
        {
            // The range is only ever widened, never narrowed, so the absences of the whole
            // calendar day of date are also found.
            if (includeFullDay)
            {
                // The start moves back to midnight of date only when that is earlier than
                // startDate.
                startDate = date.Date < startDate ? date.Date : startDate;
                // The end moves to 23:59:59 of date when that is later; a period from 09:00 to
                // 17:00 on date becomes 00:00:00 to 23:59:59.
                endDate = date.Date.AddDays(1).AddSeconds(-1) > endDate ? date.Date.AddDays(1).AddSeconds(-1) : endDate;
            }
            // The LEFT JOIN keeps absences whose reason row is missing, with null reason columns.
            // With onlyApproved false, unapproved absences are returned too.
            return Query(@"SELECT a.*, r.name AS reasonName, r.code AS reasonCode, r.alertsWhenMovements FROM Absences a LEFT JOIN Reasons r ON r.idReasons = a.idReason
                WHERE a.idEmployees = @idEmployees AND a.startDate <= @endDate AND a.endDate >= @startDate AND (@onlyApproved = 0 OR a.approved = 1) ORDER BY a.startDate",
                P("@idEmployees", idEmployee), P("@endDate", endDate), P("@startDate", startDate), P("@onlyApproved", onlyApproved));
        }

        /// <summary>
        /// Absences added here are stored as already approved, with a new Guid id.
        /// </summary>
        public void addAbsence(string idEmployees, string idReason, DateTime startDate, DateTime endDate, string description)
        {
            Execute(@"INSERT INTO Absences (idAbsences, idEmployees, idReason, startDate, endDate, description, approved, createdAt)
                VALUES (@idAbsences, @idEmployees, @idReason, @startDate, @endDate, @description, 1, @now)",
                P("@idAbsences", Guid.NewGuid().ToString()), P("@idEmployees", idEmployees), P("@idReason", idReason), P("@startDate", startDate),
                P("@endDate", endDate), P("@description", description), P("@now", DateTime.Now));
        }

        /// <summary>Deletes the employee's absences of that reason that touch [startDate, endDate].</summary>
        public void deleteEmployeeAbsencesByReason(string idEmployees, DateTime startDate, DateTime endDate, string idReason)
        {
            // Whole rows are removed even when they extend beyond the range; they are not trimmed
            // to it.
            Execute("DELETE FROM Absences WHERE idEmployees = @idEmployees AND idReason = @idReason AND startDate <= @endDate AND endDate >= @startDate",
                P("@idEmployees", idEmployees), P("@idReason", idReason), P("@endDate", endDate), P("@startDate", startDate));
        }

        // ---- work resume, statistics ----

        /// <summary>
        /// The work resume in [startDate, endDate] of one employee (all when ""), of one department
        /// (all when ""), one row per employee and day in date order (by department first when
        /// groupByDepartment); each only* flag keeps the days that have it.
        /// </summary>
        public DataTable GetWorkResume(DateTime startDate, DateTime endDate, string idEmployee, string idDepartment, bool groupByDepartment, bool onlyWithAbsences, bool onlyWithExtraHours, bool onlyWithDelays, bool onlyWithMovements)
        {
            // A null id is turned into "", which means all. The ORDER BY is built only from fixed
            // text chosen by groupByDepartment. extraHours > @zero compares against DurationBase,
            // so days with zero extra hours are left out.
            return Query(@"SELECT w.*, e.number, e.name, e.idDepartments FROM WorkResume w INNER JOIN Employees e ON e.idEmployees = w.idEmployees
                WHERE w.date >= @startDate AND w.date <= @endDate AND (@idEmployees = '' OR w.idEmployees = @idEmployees)
                AND (@idDepartments = '' OR e.idDepartments = @idDepartments) AND (@onlyWithAbsences = 0 OR w.isOnAbsences = 1)
                AND (@onlyWithExtraHours = 0 OR w.extraHours > @zero) AND (@onlyWithDelays = 0 OR w.late = 1) AND (@onlyWithMovements = 0 OR w.moviments > 0)
                ORDER BY " + (groupByDepartment ? "e.idDepartments, " : "") + "e.number, w.idEmployees, w.date",
                P("@startDate", startDate), P("@endDate", endDate), P("@idEmployees", idEmployee ?? ""), P("@idDepartments", idDepartment ?? ""),
                P("@onlyWithAbsences", onlyWithAbsences), P("@onlyWithExtraHours", onlyWithExtraHours), P("@zero", DurationBase),
                P("@onlyWithDelays", onlyWithDelays), P("@onlyWithMovements", onlyWithMovements));
        }

        /// <summary>Writes the employee's resume of that day, replacing the one there was.</summary>
        public void saveWorkResume(string idEmployees, DateTime date, string idSchedule, TimeSpan minWorkHours, TimeSpan efectiveWorkHours, TimeSpan extraHours,
                                   bool late, TimeSpan lateTime, bool fault, bool isOnAbsences, bool isOnVacancies, bool isHoliday, bool weekSchedule,
                                   bool monthIsento, int moviments)
        {
            // Deleting by date.Date before inserting keeps at most one row per employee and day.
            // Both statements use the date without its time.
            Execute("DELETE FROM WorkResume WHERE idEmployees = @idEmployees AND date = @date", P("@idEmployees", idEmployees), P("@date", date.Date));
            // Each TimeSpan is stored as DurationBase plus the duration, so 1 h 30 min becomes
            // 2001-01-01 01:30. GetEmployeeDatePeriodExtraHours subtracts the base again to get
            // hours.
            Execute(@"INSERT INTO WorkResume (idWorkResume, idEmployees, date, idSchedule, minWorkHours, efectiveWorkHours, extraHours, late, lateTime, fault,
                    isOnAbsences, isOnVacancies, isHoliday, weekSchedule, monthIsento, moviments, updatedAt)
                VALUES (@idWorkResume, @idEmployees, @date, @idSchedule, @minWorkHours, @efectiveWorkHours, @extraHours, @late, @lateTime, @fault,
                    @isOnAbsences, @isOnVacancies, @isHoliday, @weekSchedule, @monthIsento, @moviments, @now)",
                P("@idWorkResume", Guid.NewGuid().ToString()), P("@idEmployees", idEmployees), P("@date", date.Date), P("@idSchedule", idSchedule),
                P("@minWorkHours", DurationBase + minWorkHours), P("@efectiveWorkHours", DurationBase + efectiveWorkHours), P("@extraHours", DurationBase + extraHours),
                P("@late", late), P("@lateTime", DurationBase + lateTime), P("@fault", fault), P("@isOnAbsences", isOnAbsences), P("@isOnVacancies", isOnVacancies),
                P("@isHoliday", isHoliday), P("@weekSchedule", weekSchedule), P("@monthIsento", monthIsento), P("@moviments", moviments), P("@now", DateTime.Now));
        }

        /// <summary>Writes the statistics of that day, replacing the ones there were.</summary>
        public void saveStatistics(DateTime date, int employees, int present, int late, int faults, int onVacations, int onAbsences)
        {
            // Replaces the day's statistics the same way: delete by date.Date, then insert.
            // Statistics is bracketed because it is a T-SQL keyword.
            Execute("DELETE FROM [Statistics] WHERE date = @date", P("@date", date.Date));
            // The counts are stored exactly as given, with a new Guid id and the current time as
            // createdAt.
            Execute(@"INSERT INTO [Statistics] (idStatistics, date, employees, present, late, faults, onVacations, onAbsences, createdAt)
                VALUES (@idStatistics, @date, @employees, @present, @late, @faults, @onVacations, @onAbsences, @now)",
                P("@idStatistics", Guid.NewGuid().ToString()), P("@date", date.Date), P("@employees", employees), P("@present", present), P("@late", late),
                P("@faults", faults), P("@onVacations", onVacations), P("@onAbsences", onAbsences), P("@now", DateTime.Now));
        }
    }
}
