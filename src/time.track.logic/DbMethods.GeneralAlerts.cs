using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace time.track.logic
{
    /// <summary>
    /// General alerts (stamped on Alerts) and what they read: denied accesses, door names,
    /// temperature records, device communication; visitors, their notifications, movements and
    /// alerts.
    /// </summary>
    public partial class DbMethods
    {
        // ---- general alerts ----

        /// <summary>
        /// The alerts due at lastProcess: never processed or stamped no later than it (only the
        /// active ones with onlyActive). An alert never processed reads lastProcess as given, so its
        /// first window is empty.
        /// </summary>
        public DataTable getAlertsByLastProcess(DateTime lastProcess, bool onlyActive)
        {
            return Query(@"SELECT idAlerts, idAlertType, name, properties, sendToEmployees, sendToEmployeesSMS, sendToSuperior, sendToSuperiorSMS,
                    sendToSpecificEmail, sendToSpecificSMS, employeesSubjectTemplate, employeesBodyTemplate, superiorSubjectTemplate, superiorBodyTemplate,
                    active, COALESCE(lastProcess, @lastProcess) AS lastProcess
                FROM Alerts
                WHERE (@onlyActive = 0 OR active = 1) AND (lastProcess IS NULL OR lastProcess <= @lastProcess)
                ORDER BY idAlertType, idAlerts", P("@lastProcess", lastProcess), P("@onlyActive", onlyActive));
        }

        public void UpdateAlertsLastProcess(string idAlerts, DateTime lastProcess)
        {
            Execute("UPDATE Alerts SET lastProcess = @lastProcess WHERE idAlerts = @idAlerts", P("@lastProcess", lastProcess), P("@idAlerts", idAlerts));
        }

        /// <summary>The alert's rows for its active employees, as needToSendEmails reads them.</summary>
        public DataTable getEmployeesAlertsByAlerts(string idAlerts)
        {
            return Query(EmployeesAlertsSelect + @"
                WHERE ea.idAlerts = @idAlerts AND e.active = 1 AND e.deleted = 0
                ORDER BY e.number", P("@idAlerts", idAlerts));
        }

        /// <summary>
        /// The employees' accesses refused in [startDate, endDate): idEmployee, the device (id and
        /// name) and its doorID.
        /// </summary>
        public DataTable GetMovimentsDenied(DateTime startDate, DateTime endDate)
        {
            return Query(@"SELECT md.idMovimentsDenied, md.idEmployees AS idEmployee, md.date, md.idDevices AS device, d.name AS deviceName, md.doorID
                FROM MovimentsDenied md LEFT JOIN Devices d ON d.idDevices = md.idDevices
                WHERE md.idEmployees IS NOT NULL AND md.idEmployees <> '' AND md.date >= @startDate AND md.date < @endDate
                ORDER BY md.date", P("@startDate", startDate), P("@endDate", endDate));
        }

        /// <summary>The visitors' accesses refused in [startDate, endDate).</summary>
        public DataTable GetMovimentsVisitorsDenied(DateTime startDate, DateTime endDate)
        {
            return Query(@"SELECT md.idMovimentsDenied, md.idVisitors, md.date, md.idDevices AS device, d.name AS deviceName, md.doorID
                FROM MovimentsDenied md LEFT JOIN Devices d ON d.idDevices = md.idDevices
                WHERE md.idVisitors IS NOT NULL AND md.idVisitors <> '' AND md.date >= @startDate AND md.date < @endDate
                ORDER BY md.date", P("@startDate", startDate), P("@endDate", endDate));
        }

        /// <summary>The name of a door (doorID 1, 2...) of an access controller.</summary>
        public DataTable GetInbioDoorName(string idDevices, int doorID)
        {
            return Query("SELECT doorName FROM InbioDoors WHERE idDevices = @idDevices AND doorID = @doorID",
                P("@idDevices", idDevices), P("@doorID", doorID));
        }

        /// <summary>Stamps the device's last communication-failure notice now.</summary>
        public void UpdateLastEmailSend(string idDevices)
        {
            Execute("UPDATE Devices SET lastEmailSend = @now WHERE idDevices = @idDevices", P("@now", DateTime.Now), P("@idDevices", idDevices));
        }

        /// <summary>
        /// The temperature records of the type (1: above the limit) taken in [startDate, endDate),
        /// with the name of their device as device.
        /// </summary>
        public DataTable GetTemperatureRecord(int type, DateTime startDate, DateTime endDate)
        {
            return Query(@"SELECT t.idTemperatureRecords, t.idEmployees, t.temperature, t.date, t.idDevices, COALESCE(d.name, t.idDevices) AS device
                FROM TemperatureRecords t LEFT JOIN Devices d ON d.idDevices = t.idDevices
                WHERE t.type = @type AND t.date >= @startDate AND t.date < @endDate
                ORDER BY t.date", P("@type", type), P("@startDate", startDate), P("@endDate", endDate));
        }

        /// <summary>
        /// The movements without a work code of the employees in (startDate, endDate] (all of them
        /// with withWorkCode). idEmployees is a list of quoted ids: 'a', 'b'.
        /// </summary>
        public DataTable GetEmployeesMovimentsWithoutWorkCodeFrominterval(string idEmployees, DateTime startDate, DateTime endDate, bool withWorkCode)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { P("@startDate", startDate), P("@endDate", endDate), P("@withWorkCode", withWorkCode) };
            return Query(@"SELECT * FROM Moviments
                WHERE idEmployees IN " + InList("e", QuotedIds(idEmployees), parameters) + @" AND date > @startDate AND date <= @endDate
                AND (@withWorkCode = 1 OR isTask = 0)
                ORDER BY idEmployees, date", parameters.ToArray());
        }

        // ---- visitors ----

        public DataTable getVisitor(string idVisitor)
        {
            return Query("SELECT * FROM Visitors WHERE idVisitors = @idVisitors", P("@idVisitors", idVisitor));
        }

        /// <summary>The visitor's accepted entries in [startDate, endDate].</summary>
        public DataTable getVisitorMoviments(string idVisitor, DateTime startDate, DateTime endDate)
        {
            return Query("SELECT * FROM VisitorsMoviments WHERE idVisitors = @idVisitors AND date >= @startDate AND date <= @endDate ORDER BY date",
                P("@idVisitors", idVisitor), P("@startDate", startDate), P("@endDate", endDate));
        }

        /// <summary>
        /// The visits not notified yet: the visitor's columns, the visit (idVisitorsNotification,
        /// visitDate) and the visited employee's name and addresses (companyEmail, personalEmail).
        /// </summary>
        public DataTable GetVisitorsToNotify()
        {
            return Query(@"SELECT v.*, n.idVisitorsNotification, n.createdAt AS visitDate, n.idEmployees, e.name AS employeeName,
                    e.companyEmail, e.personalEmail
                FROM VisitorsNotification n
                INNER JOIN Visitors v ON v.idVisitors = n.idVisitors
                LEFT JOIN Employees e ON e.idEmployees = n.idEmployees
                WHERE n.notifiedAt IS NULL
                ORDER BY n.createdAt");
        }

        public void UpdateVisitorsNotification(string idVisitorsNotification)
        {
            Execute("UPDATE VisitorsNotification SET notifiedAt = @now WHERE idVisitorsNotification = @id",
                P("@now", DateTime.Now), P("@id", idVisitorsNotification));
        }

        /// <summary>
        /// The visitor alerts due at lastProcess: active alerts of active visitors never processed or
        /// processed a day or more before (processAlertsVisitors stamps today's 04:00, so they run
        /// once a day from 04:00). idEmployeesAlerts repeats idVisitorsAlerts for the stamp of the
        /// scheduled types that are not due.
        /// </summary>
        public DataTable getVisitorsAlertsByLastProcess(DateTime lastProcess)
        {
            return Query(@"SELECT va.idVisitorsAlerts, va.idVisitorsAlerts AS idEmployeesAlerts, va.idAlerts, va.idVisitors, va.lastProcess,
                    va.oneTimePerMonth, va.dayOfMonth, va.[repeat], va.daysToRepeat, va.[date], va.[time],
                    a.idAlertType, a.name, a.properties, a.sendToEmployees, a.sendToSuperior, a.employeesSubjectTemplate, a.employeesBodyTemplate,
                    a.superiorSubjectTemplate, a.superiorBodyTemplate
                FROM VisitorsAlerts va
                INNER JOIN Alerts a ON a.idAlerts = va.idAlerts
                INNER JOIN Visitors v ON v.idVisitors = va.idVisitors
                WHERE a.active = 1 AND v.active = 1 AND (va.lastProcess IS NULL OR va.lastProcess <= @dayBefore)
                ORDER BY v.name, a.idAlertType", P("@dayBefore", lastProcess.AddDays(-1)));
        }

        public void UpdateVisitorsAlertsLastProcess(string idVisitorsAlerts, DateTime lastProcess)
        {
            Execute("UPDATE VisitorsAlerts SET lastProcess = @lastProcess WHERE idVisitorsAlerts = @idVisitorsAlerts",
                P("@lastProcess", lastProcess), P("@idVisitorsAlerts", idVisitorsAlerts));
        }
    }
}
