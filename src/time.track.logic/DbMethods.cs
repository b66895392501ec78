using System;
using System.Collections.Generic;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// Database access of the service. Later work adds partial files by area.
    /// </summary>
    public partial class DbMethods
    {
        private readonly Logic _logic;

        public DbMethods(Logic logic)
        {
            _logic = logic;
        }

        // ---- alerts, e-mail and SMS ----

        public DataTable getAlertsByLastProcess(DateTime lastProcess, bool onlyActive)
        {
            throw new NotImplementedException();
        }

        public DataTable getEmployeesAlertsByAlerts(string idAlerts)
        {
            throw new NotImplementedException();
        }

        public DataTable getVisitorsAlertsByLastProcess(DateTime lastProcess)
        {
            throw new NotImplementedException();
        }

        public DataTable GetVisitorsToNotify()
        {
            throw new NotImplementedException();
        }

        public void UpdateAlertsLastProcess(string idAlerts, DateTime lastProcess)
        {
            throw new NotImplementedException();
        }

        public void UpdateLastEmailSend(string idDevices)
        {
            throw new NotImplementedException();
        }

        public void UpdateVisitorsAlertsLastProcess(string idVisitorsAlerts, DateTime lastProcess)
        {
            throw new NotImplementedException();
        }

        public void UpdateVisitorsNotification(string idVisitorsNotification)
        {
            throw new NotImplementedException();
        }

        // ---- application, users, parameters, services ----

        public DataTable GetCloudServiceTaskByName(string name)
        {
            throw new NotImplementedException();
        }

        public DataTable GetInbioDoorName(string idDevices, int doorID)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTemperatureRecord(int type, DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        // ---- employees, visitors, cities, cost centers ----

        public bool delEmployee(string idEmployee, bool deleteFromDevices)
        {
            throw new NotImplementedException();
        }

        public DataTable GetEmployeeRfidCards(string idEmployee, bool onlyActive)
        {
            throw new NotImplementedException();
        }

        public DataTable getVisitor(string idVisitor)
        {
            throw new NotImplementedException();
        }

        public DataTable getVisitorMoviments(string idVisitor, DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        // ---- schedules, absences, vacations, work resume ----

        public DataTable GetEmployeeDatePeriodAbsencesAll(string idEmployee, DateTime startDate, DateTime endDate, bool includeAll)
        {
            throw new NotImplementedException();
        }

        public DataTable getEmployeeVacationsByPeriodToPrimavera(string idEmployee, DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        // ---- movements ----

        public DataTable GetEmployeesMovimentsWithoutWorkCodeFrominterval(string idEmployees, DateTime startDate, DateTime endDate, bool withWorkCode)
        {
            throw new NotImplementedException();
        }

        public DataTable GetMovimentsDenied(DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        public DataTable GetMovimentsFromIntervalByCreatedAt(List<string> employeesNumbers, DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        public DataTable GetMovimentsVisitorsDenied(DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        public void updateMovimentApproved(string idMoviments, bool approved)
        {
            throw new NotImplementedException();
        }

        // ---- task management ----

    }
}
