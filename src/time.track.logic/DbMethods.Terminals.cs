using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// The terminals' side of the database: the punches read from each terminal
    /// (MovimentsFromDevice), the alarms played on relays, the tasks scheduled onto terminals and
    /// the task list, and the employees deleted in the product.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>
        /// The punches stored from a terminal, oldest first, from startDate on (the callers pass
        /// the same date as startDate and endDate); only those not yet turned into movements with
        /// onlyNotImported, only those already turned with onlyImported.
        /// </summary>
        public DataTable GetMovimentsFromDevice(string idDevices, bool onlyNotImported, bool onlyImported, DateTime startDate, DateTime endDate)
        {
            return Query(@"SELECT * FROM MovimentsFromDevice
                WHERE idDevices = @idDevices AND dwDate >= @startDate
                AND (@onlyNotImported = 0 OR imported = 0) AND (@onlyImported = 0 OR imported = 1)
                ORDER BY dwDate", P("@idDevices", idDevices), P("@startDate", startDate),
                P("@onlyNotImported", onlyNotImported), P("@onlyImported", onlyImported));
        }

        /// <summary>
        /// The movements made from a terminal's punches, the latest first (column date).
        /// </summary>
        public DataTable GetDeviceLastMoviment(string idDevices)
        {
            return Query("SELECT idMoviments, idEmployees, date FROM Moviments WHERE idDevices = @idDevices ORDER BY date DESC",
                P("@idDevices", idDevices));
        }

        /// <summary>
        /// The alarms (sirens on relays), all of them or only the active ones.
        /// </summary>
        public DataTable getAllAlarms(bool onlyActive)
        {
            return Query("SELECT * FROM Alarms WHERE (@onlyActive = 0 OR active = 1) ORDER BY time",
                P("@onlyActive", onlyActive));
        }

        /// <summary>
        /// The schedulings of tasks onto terminals that hold on the date: one row per terminal
        /// and period, with the comma-separated task ids of each weekday (mondayTasks ...
        /// sundayTasks). An empty startDate or endDate leaves the period open on that side.
        /// </summary>
        public DataTable GetAllSchedulingTasksByDate(DateTime date)
        {
            return Query(@"SELECT * FROM SchedulingTasks
                WHERE (startDate IS NULL OR startDate <= @date) AND (endDate IS NULL OR endDate >= @day)
                ORDER BY idDevices", P("@date", date), P("@day", date.Date));
        }

        /// <summary>
        /// The tasks, or the one idTaskManagement when it is not empty; only the active ones, only
        /// the parents (tasks without idTaskManagementParent), only the children, only the
        /// finished ones as asked. Every user sees every task (idUser names the asking user).
        /// </summary>
        public DataTable getAllTaskManagement(string idTaskManagement, bool onlyActive, string idUser, bool onlyParents, bool onlyChildren, bool onlyFinished)
        {
            return Query(@"SELECT * FROM TaskManagement
                WHERE (@idTaskManagement = '' OR idTaskManagement = @idTaskManagement)
                AND (@onlyActive = 0 OR active = 1) AND (@onlyFinished = 0 OR finished = 1)
                AND (@onlyParents = 0 OR idTaskManagementParent IS NULL OR idTaskManagementParent = '')
                AND (@onlyChildren = 0 OR idTaskManagementParent <> '')
                ORDER BY code", P("@idTaskManagement", idTaskManagement ?? ""), P("@onlyActive", onlyActive),
                P("@onlyFinished", onlyFinished), P("@onlyParents", onlyParents), P("@onlyChildren", onlyChildren));
        }

        /// <summary>
        /// Employees deleted in the product lose their access: those still active are made
        /// inactive.
        /// </summary>
        public void UpdateInactiveUsersInAccess()
        {
            Execute("UPDATE Employees SET active = 0, updatedAt = @updatedAt WHERE deleted = 1 AND active = 1",
                P("@updatedAt", DateTime.Now));
        }
    }
}
