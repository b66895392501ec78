using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// The task-management jobs' data: task punches turned into task movements, their approval,
    /// and the time worked on tasks in a period that the SGM export sends.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>
        /// The task start and stop punches not yet turned into task movements (idMoviments,
        /// idEmployees, idMovimentsType, workCode, date), each employee's in time order.
        /// </summary>
        public DataTable GetTaskMovimentsNotTreated()
        {
            return Query(@"SELECT idMoviments, idEmployees, idMovimentsType, workCode, date FROM Moviments
                WHERE isTask = 1 AND taskTreated = 0 AND idMovimentsType IN (@start, @stop)
                ORDER BY idEmployees, date", P("@start", Oids.oidMovimentsTypeTaskStart), P("@stop", Oids.oidMovimentsTypeTaskStop));
        }

        public void updateMovimentTaskTreated(string idMoviments)
        {
            Execute("UPDATE Moviments SET taskTreated = 1, updatedAt = @now WHERE idMoviments = @idMoviments", P("@now", DateTime.Now), P("@idMoviments", idMoviments));
        }

        /// <summary>Adds the time the employee worked on the task, from startDate to endDate.</summary>
        public void AddTaskManagementMoviments(string idTaskManagement, string idEmployees, DateTime startDate, DateTime endDate)
        {
            Execute(@"INSERT INTO TaskManagementMoviments (idTaskManagementMoviments, idTaskManagement, idTaskManagementSectors, idEmployees, idMachines, startDate, endDate, minutes, createdAt)
                VALUES (@id, @idTaskManagement, '', @idEmployees, '', @startDate, @endDate, @minutes, @now)",
                P("@id", Guid.NewGuid().ToString()), P("@idTaskManagement", idTaskManagement), P("@idEmployees", idEmployees), P("@startDate", startDate),
                P("@endDate", endDate), P("@minutes", (endDate - startDate).TotalMinutes), P("@now", DateTime.Now));
        }

        public void updateMovimentApproved(string idMoviments, bool approved)
        {
            Execute("UPDATE Moviments SET approved = @approved, updatedAt = @now WHERE idMoviments = @idMoviments",
                P("@approved", approved), P("@now", DateTime.Now), P("@idMoviments", idMoviments));
        }

        /// <summary>
        /// The time employees and machines worked on the task (every task when idTaskManagement is
        /// empty) between startDate and endDate: one row per task movement with the task's code,
        /// name, auxiliary code and cost centre, the employee's number and name or the machine's
        /// name, startDate, endDate and minutes.
        /// </summary>
        public DataTable GetTaskManagementMovimentsFromInterval(string idTaskManagement, DateTime startDate, DateTime endDate)
        {
            return Query(@"SELECT t.code, t.name, t.codeAuxiliar, c.code AS costCenterCode, e.number AS employeeNumber, e.name AS employeeName,
                    mc.name AS machineName, m.startDate, m.endDate, m.minutes
                FROM TaskManagementMoviments m
                INNER JOIN TaskManagement t ON t.idTaskManagement = m.idTaskManagement
                LEFT JOIN CostCenters c ON c.idCostCenters = t.idCostCenter
                LEFT JOIN Employees e ON e.idEmployees = m.idEmployees
                LEFT JOIN Machines mc ON mc.idMachines = m.idMachines
                WHERE (@idTaskManagement = '' OR m.idTaskManagement = @idTaskManagement) AND m.startDate <= @endDate AND m.endDate >= @startDate
                ORDER BY t.code, m.startDate", P("@idTaskManagement", idTaskManagement), P("@startDate", startDate), P("@endDate", endDate));
        }
    }
}
