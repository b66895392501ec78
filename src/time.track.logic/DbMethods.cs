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

        public string AddCentrosCusto(string idCostCenter, string name, string description, string notes, string code)
        {
            throw new NotImplementedException();
        }

        public bool delEmployee(string idEmployee, bool deleteFromDevices)
        {
            throw new NotImplementedException();
        }


        public DataTable getCitiesByName(string name)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCostCenterByCode(string code)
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

        public void UpdateEmployee(string idEmployees, int number, string name, string address, string zipCode, string idCity, string phone, string mobilePhone, string email, bool isActive)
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

        public DataTable GetEmployeeYearVacationsResume(string idEmployees, int year)
        {
            throw new NotImplementedException();
        }


        public void UpdateVacationsResume(string idVacationsResume, string idEmployees, int year, int days, double used, double older, string code, string notes)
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

        public void UpdateMovimentsSentToEticadata(string idsMoviments)
        {
            throw new NotImplementedException();
        }

        // ---- task management ----

        public string AddOrUpdateTaskManagement(string idTaskManagement, string code, string name, string idTaskManagementProfile, int level, string externalCode, string idTaskManagementParent, string idEmployees, string idTaskManagementUnits, int estimatedHours, int estimatedQuantity, int executedQuantity, double price, string idCostCenter, string description, string notes, DateTime startDate, string idClient, string idMachine, byte[] image, string immobileCode, string idEticadataEmployee, string sectionCode, string exerciseCode, string extra1, string extra2, string extra3, string extra4, string extra5, string extra6, bool sendedEticadata)
        {
            throw new NotImplementedException();
        }

        public void addTaskManagementUnits(string name)
        {
            throw new NotImplementedException();
        }

        public string AddZones(string name, string coordinates, string radius, string externalCode)
        {
            throw new NotImplementedException();
        }

        public void AddZonesTaskManagement(string idZones, string idTaskManagement)
        {
            throw new NotImplementedException();
        }

        public DataTable getAllTaskManagementUnits()
        {
            throw new NotImplementedException();
        }

        public DataTable GetLastTaskManagementEmployeesOrMachinesMovements(string idTaskManagement, DateTime since)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTaskEmployeesHours(string idTaskManagement)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTaskMachinesCost(string idTaskManagement)
        {
            throw new NotImplementedException();
        }


        public DataTable GetTaskManagementSectors(string idTaskManagement)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTaskManagementUpdatedInLastSector(DateTime since)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTaskMovementsNotSentToEticadata()
        {
            throw new NotImplementedException();
        }

        public void UpdateTaskManagementActiveByCreatedAt(bool active, DateTime createdBefore)
        {
            throw new NotImplementedException();
        }

        public void UpdateTaskManagementName(string idTaskManagement, string name, string externalCode)
        {
            throw new NotImplementedException();
        }

        public void UpdateTaskManagementSendedEticadata(string idTaskManagement, bool sended)
        {
            throw new NotImplementedException();
        }
    }
}
