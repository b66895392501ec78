using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// Employee alerts: the alerts due, their stamps, and the e-mail and SMS queues they fill.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>
        /// An employee's alert row as needToSendEmails reads it: the employee's link (stamp and the
        /// schedule of the scheduled types) with its alert's type, limit, recipients and templates.
        /// </summary>
        internal const string EmployeesAlertsSelect = @"SELECT ea.idEmployeesAlerts, ea.idAlerts, ea.idEmployees, ea.lastProcess,
                ea.oneTimePerMonth, ea.dayOfMonth, ea.[repeat], ea.daysToRepeat, ea.[date], ea.[time],
                a.idAlertType, a.name, a.properties, a.sendToEmployees, a.sendToEmployeesSMS, a.sendToSuperior, a.sendToSuperiorSMS,
                a.sendToSpecificEmail, a.sendToSpecificSMS, a.employeesSubjectTemplate, a.employeesBodyTemplate,
                a.superiorSubjectTemplate, a.superiorBodyTemplate
                FROM EmployeesAlerts ea
                INNER JOIN Alerts a ON a.idAlerts = ea.idAlerts
                INNER JOIN Employees e ON e.idEmployees = ea.idEmployees";

        /// <summary>
        /// The employee alerts due at lastProcess: active alerts of active employees whose stamp is
        /// empty or not later than lastProcess.
        /// </summary>
        public DataTable getEmployeesAlertsByLastProcess(DateTime lastProcess)
        {
            return Query(EmployeesAlertsSelect + @"
                WHERE a.active = 1 AND e.active = 1 AND e.deleted = 0 AND (ea.lastProcess IS NULL OR ea.lastProcess <= @lastProcess)
                ORDER BY e.number, a.idAlertType", P("@lastProcess", lastProcess));
        }

        public void UpdateEmployeesAlertsLastProcess(string idEmployeesAlerts, DateTime lastProcess)
        {
            Execute("UPDATE EmployeesAlerts SET lastProcess = @lastProcess WHERE idEmployeesAlerts = @idEmployeesAlerts",
                P("@lastProcess", lastProcess), P("@idEmployeesAlerts", idEmployeesAlerts));
        }

        /// <summary>
        /// Queues an e-mail. idAlerts is the employee alert's or the alert's id; the alert type is
        /// taken from it. With checkOnlyEmail, nothing is queued when the same key already queued an
        /// e-mail to the same addresses today; with checkEmailSendOnDate, when it already queued the
        /// same e-mail (addresses, subject and body) today.
        /// </summary>
        public void AddAlertsEmail(string idAlerts, string emailTo, string subject, string body, string attachPath, bool checkOnlyEmail, bool checkEmailSendOnDate)
        {
            if (checkOnlyEmail || checkEmailSendOnDate)
            {
                DataTable dt = Query(@"SELECT idAlertsEmail FROM AlertsEmail
                    WHERE idAlerts = @idAlerts AND emailsToSend = @emailTo AND createdAt >= @today AND createdAt < @tomorrow
                    AND (@checkOnlyEmail = 1 OR (subjecToSend = @subject AND bodyToSend = @body))",
                    P("@idAlerts", idAlerts), P("@emailTo", emailTo), P("@today", DateTime.Today), P("@tomorrow", DateTime.Today.AddDays(1)),
                    P("@checkOnlyEmail", checkOnlyEmail), P("@subject", subject), P("@body", body));
                if (dt.Rows.Count > 0)
                {
                    return;
                }
            }
            Execute(@"INSERT INTO AlertsEmail (idAlertsEmail, idAlerts, idAlertType, emailsToSend, subjecToSend, bodyToSend, attachPath, createdAt)
                VALUES (@idAlertsEmail, @idAlerts, @idAlertType, @emailTo, @subject, @body, @attachPath, @createdAt)",
                P("@idAlertsEmail", Guid.NewGuid().ToString()), P("@idAlerts", idAlerts), P("@idAlertType", GetAlertType(idAlerts)),
                P("@emailTo", emailTo), P("@subject", subject), P("@body", body), P("@attachPath", attachPath ?? ""), P("@createdAt", DateTime.Now));
        }

        /// <summary>
        /// Queues an SMS. With checkSendOnDate, nothing is queued when the same key already queued
        /// the same text to the same number today.
        /// </summary>
        public void AddAlertsSMS(string idAlerts, string number, string body, bool checkSendOnDate)
        {
            if (checkSendOnDate)
            {
                DataTable dt = Query(@"SELECT idAlertsSMS FROM AlertsSMS
                    WHERE idAlerts = @idAlerts AND numberToSend = @number AND messageToSend = @body AND createdAt >= @today AND createdAt < @tomorrow",
                    P("@idAlerts", idAlerts), P("@number", number), P("@body", body), P("@today", DateTime.Today), P("@tomorrow", DateTime.Today.AddDays(1)));
                if (dt.Rows.Count > 0)
                {
                    return;
                }
            }
            Execute(@"INSERT INTO AlertsSMS (idAlertsSMS, idAlerts, idAlertType, numberToSend, messageToSend, createdAt)
                VALUES (@idAlertsSMS, @idAlerts, @idAlertType, @number, @body, @createdAt)",
                P("@idAlertsSMS", Guid.NewGuid().ToString()), P("@idAlerts", idAlerts), P("@idAlertType", GetAlertType(idAlerts)),
                P("@number", number), P("@body", body), P("@createdAt", DateTime.Now));
        }

        /// <summary>The alert type of an employee alert's, a visitor alert's or an alert's id ("" when unknown).</summary>
        string GetAlertType(string idAlerts)
        {
            DataTable dt = Query(@"SELECT a.idAlertType FROM EmployeesAlerts ea INNER JOIN Alerts a ON a.idAlerts = ea.idAlerts WHERE ea.idEmployeesAlerts = @id
                UNION ALL SELECT a.idAlertType FROM VisitorsAlerts va INNER JOIN Alerts a ON a.idAlerts = va.idAlerts WHERE va.idVisitorsAlerts = @id
                UNION ALL SELECT idAlertType FROM Alerts WHERE idAlerts = @id", P("@id", idAlerts));
            return dt.Rows.Count > 0 ? dt.Rows[0]["idAlertType"].ToString() : "";
        }

        // ---- what the alerts count in a period ----

        /// <summary>
        /// The employee's days with extra hours in the period (work resume): date, code, quantity in
        /// hours, with the employee's number and rhEmployeeNumber.
        /// </summary>
        public DataSet GetEmployeeDatePeriodExtraHours(string idEmployee, DateTime startDate, DateTime endDate)
        {
            DataTable dt = Query(@"SELECT w.idEmployees, w.date, w.extraHours, '' AS code, e.number, e.rhEmployeeNumber
                FROM WorkResume w INNER JOIN Employees e ON e.idEmployees = w.idEmployees
                WHERE w.idEmployees = @idEmployees AND w.date >= @startDate AND w.date <= @endDate AND w.extraHours > @zero
                ORDER BY w.date", P("@idEmployees", idEmployee), P("@startDate", startDate), P("@endDate", endDate), P("@zero", DurationBase)).Copy();
            dt.Columns.Add("quantity", typeof(double));
            foreach (DataRow dr in dt.Rows)
            {
                dr["quantity"] = Math.Round((Convert.ToDateTime(dr["extraHours"]) - DurationBase).TotalHours, 2);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>The employee's absences that overlap the period, with their reason (alertsWhenMovements).</summary>
        public DataTable GetEmployeeDatePeriodAbsences(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return GetEmployeeAbsencesFromDate(idEmployee, startDate, endDate, startDate, false, false, false);
        }

        /// <summary>As GetEmployeeDatePeriodAbsences, only those of the reason.</summary>
        public DataTable GetEmployeeDatePeriodAbsencesByReason(string idEmployee, DateTime startDate, DateTime endDate, string idReasons)
        {
            DataTable dt = GetEmployeeDatePeriodAbsences(idEmployee, startDate, endDate);
            return new DataView(dt, "idReason = '" + idReasons.Replace("'", "''") + "'", "", DataViewRowState.CurrentRows).ToTable();
        }

        /// <summary>The employee's approved vacations that overlap the period.</summary>
        public DataTable getEmployeeVacationsByPeriod(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return GetEmployeeVacationsFromDate(idEmployee, startDate, endDate);
        }

        /// <summary>The employee's movements in the interval, the latest first; without withWorkCode, only those without a work code.</summary>
        public DataTable GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployee, DateTime startDate, DateTime endDate, bool withWorkCode)
        {
            return Query(@"SELECT * FROM Moviments
                WHERE idEmployees = @idEmployees AND date >= @startDate AND date <= @endDate AND (@withWorkCode = 1 OR isTask = 0)
                ORDER BY date DESC", P("@idEmployees", idEmployee), P("@startDate", startDate), P("@endDate", endDate), P("@withWorkCode", withWorkCode));
        }

        /// <summary>The task movements still waiting for approval dated before until, of the employee (all when idEmployee is "").</summary>
        public DataTable GetTaskManagementMovementsToApprove(string idEmployee, DateTime until)
        {
            return Query(@"SELECT * FROM Moviments
                WHERE isTask = 1 AND approved = 0 AND date < @until AND (@idEmployees = '' OR idEmployees = @idEmployees)
                ORDER BY date", P("@idEmployees", idEmployee), P("@until", until));
        }
    }
}
