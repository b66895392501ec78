using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using time.track.utils;

namespace time.track.logic
{
    /// <summary>
    /// The ERP integration's data: the tasks (work sheets) with their ERP document, sectors, units,
    /// zones, machine costs and task movements; cost centres; the task punches sent to the ERP;
    /// the employees it updates and their vacation summaries.
    /// </summary>
    public partial class DbMethods
    {
        // ---- tasks and the ERP's current API ----

        /// <summary>
        /// The latest movement of an employee or a machine on the task that started or ended at or
        /// after since, with codeEticadata, the ERP state of its sector.
        /// </summary>
        public DataTable GetLastTaskManagementEmployeesOrMachinesMovements(string idTaskManagement, DateTime since)
        {
            return Query(@"SELECT m.*, s.codeEticadata FROM TaskManagementMoviments m
                INNER JOIN TaskManagementSectors s ON s.idTaskManagementSectors = m.idTaskManagementSectors
                WHERE m.idTaskManagement = @idTaskManagement AND (m.startDate >= @since OR m.endDate >= @since)
                ORDER BY COALESCE(m.endDate, m.startDate) DESC", P("@idTaskManagement", idTaskManagement), P("@since", since));
        }

        /// <summary>
        /// The task's sectors in order (done, lastSector, codeEticadata). A task whose work sheet
        /// the ERP has already finished (sendedEticadata) has none left, so it is finished once.
        /// </summary>
        public DataTable GetTaskManagementSectors(string idTaskManagement)
        {
            return Query(@"SELECT s.* FROM TaskManagementSectors s
                INNER JOIN TaskManagement t ON t.idTaskManagement = s.idTaskManagement
                WHERE s.idTaskManagement = @idTaskManagement AND t.sendedEticadata = 0
                ORDER BY s.position", P("@idTaskManagement", idTaskManagement));
        }

        /// <summary>The cost of the machines' time on the task (one row; NULL when no machine worked on it).</summary>
        public DataTable GetTaskMachinesCost(string idTaskManagement)
        {
            return Query(@"SELECT SUM(m.minutes * c.costPerHour / 60) AS cost FROM TaskManagementMoviments m
                INNER JOIN Machines c ON c.idMachines = m.idMachines
                WHERE m.idTaskManagement = @idTaskManagement", P("@idTaskManagement", idTaskManagement));
        }

        /// <summary>The minutes each employee worked on the task, with the employee's ERP number.</summary>
        public DataTable GetTaskEmployeesHours(string idTaskManagement)
        {
            return Query(@"SELECT e.idEmployees, e.rhEmployeeNumber, SUM(m.minutes) AS minutes FROM TaskManagementMoviments m
                INNER JOIN Employees e ON e.idEmployees = m.idEmployees
                WHERE m.idTaskManagement = @idTaskManagement
                GROUP BY e.idEmployees, e.rhEmployeeNumber
                ORDER BY e.rhEmployeeNumber", P("@idTaskManagement", idTaskManagement));
        }

        public void UpdateTaskManagementSendedEticadata(string idTaskManagement, bool sended)
        {
            Execute("UPDATE TaskManagement SET sendedEticadata = @sended, updatedAt = @now WHERE idTaskManagement = @idTaskManagement",
                P("@sended", sended), P("@now", DateTime.Now), P("@idTaskManagement", idTaskManagement));
        }

        /// <summary>
        /// The tasks paused since the date in a sector that is not the last one, with their ERP
        /// document and codeEticadata, the state of that sector.
        /// </summary>
        public DataTable GetTaskManagementUpdatedInLastSector(DateTime since)
        {
            return Query(@"SELECT t.*, s.codeEticadata FROM TaskManagementSectors s
                INNER JOIN TaskManagement t ON t.idTaskManagement = s.idTaskManagement
                WHERE s.paused = 1 AND s.lastSector = 0 AND s.updatedAt >= @since", P("@since", since));
        }

        /// <summary>Sets active on the tasks created before the date.</summary>
        public void UpdateTaskManagementActiveByCreatedAt(bool active, DateTime createdBefore)
        {
            Execute("UPDATE TaskManagement SET active = @active, updatedAt = @now WHERE createdAt < @createdBefore",
                P("@active", active), P("@now", DateTime.Now), P("@createdBefore", createdBefore));
        }

        // ---- tasks from the ERP's Gop API ----

        public DataTable getAllTaskManagementUnits()
        {
            return Query("SELECT * FROM TaskManagementUnits ORDER BY name");
        }

        public void addTaskManagementUnits(string name)
        {
            Execute("INSERT INTO TaskManagementUnits (idTaskManagementUnits, name) VALUES (@id, @name)", P("@id", Guid.NewGuid().ToString()), P("@name", name));
        }

        /// <summary>The cost centre of the code, its id as idCostCenter.</summary>
        public DataTable GetCostCenterByCode(string code)
        {
            return Query("SELECT idCostCenters AS idCostCenter, code, name, idCostCenterParent FROM CostCenters WHERE code = @code", P("@code", code));
        }

        /// <summary>Adds a cost centre under idCostCenter; its id, or "-1" on failure.</summary>
        public string AddCentrosCusto(string idCostCenter, string name, string description, string notes, string code)
        {
            string id = Guid.NewGuid().ToString();
            return Add("AddCentrosCusto", id, @"INSERT INTO CostCenters (idCostCenters, idCostCenterParent, code, name, description, notes)
                VALUES (@id, @idParent, @code, @name, @description, @notes)",
                P("@id", id), P("@idParent", idCostCenter), P("@code", code), P("@name", name), P("@description", description), P("@notes", notes));
        }

        /// <summary>
        /// Adds the task (idTaskManagement "-1") or updates it; its id, or "-1" on failure. card is
        /// what the terminals get when tasks are exported as employees, codeAuxiliar the work's
        /// code, codSeccao..tipoDoc_encomenda the ERP document of the work sheet. The image is not
        /// kept.
        /// </summary>
        public string AddOrUpdateTaskManagement(string idTaskManagement, string code, string name, string idTaskManagementProfile, int level, string card, string idTaskManagementParent, string idEmployees, string idTaskManagementUnits, int estimatedHours, int estimatedQuantity, int executedQuantity, double price, string idCostCenter, string description, string notes, DateTime startDate, string idClient, string idMachine, byte[] image, string codeAuxiliar, string idEticadataEmployee, string codSeccao, string codExercicio, string numDoc, string tipoDoc, string codSeccao_encomenda, string codExercicio_encomenda, string numDoc_encomenda, string tipoDoc_encomenda, bool sendedEticadata)
        {
            bool isNew = idTaskManagement == "-1";
            string id = isNew ? Guid.NewGuid().ToString() : idTaskManagement;
            string columns = "code, name, idTaskManagementProfile, level, card, idTaskManagementParent, idEmployees, idTaskManagementUnits, estimatedHours, estimatedQuantity, executedQuantity, price, idCostCenter, description, notes, startDate, idClient, idMachine, codeAuxiliar, idEticadataEmployee, codSeccao, codExercicio, numDoc, tipoDoc, codSeccao_encomenda, codExercicio_encomenda, numDoc_encomenda, tipoDoc_encomenda, sendedEticadata, updatedAt";
            string sql = isNew
                ? "INSERT INTO TaskManagement (idTaskManagement, active, createdAt, " + columns + ") VALUES (@idTaskManagement, 1, @updatedAt, @" + columns.Replace(", ", ", @") + ")"
                : "UPDATE TaskManagement SET " + string.Join(", ", columns.Split(new[] { ", " }, StringSplitOptions.None).Select(c => c + " = @" + c)) + " WHERE idTaskManagement = @idTaskManagement";
            return Add("AddOrUpdateTaskManagement", id, sql,
                P("@idTaskManagement", id), P("@code", code), P("@name", name), P("@idTaskManagementProfile", idTaskManagementProfile), P("@level", level),
                P("@card", card), P("@idTaskManagementParent", idTaskManagementParent), P("@idEmployees", idEmployees), P("@idTaskManagementUnits", idTaskManagementUnits),
                P("@estimatedHours", estimatedHours), P("@estimatedQuantity", estimatedQuantity), P("@executedQuantity", executedQuantity), P("@price", price),
                P("@idCostCenter", idCostCenter), P("@description", description), P("@notes", notes), P("@startDate", startDate), P("@idClient", idClient),
                P("@idMachine", idMachine), P("@codeAuxiliar", codeAuxiliar), P("@idEticadataEmployee", idEticadataEmployee), P("@codSeccao", codSeccao),
                P("@codExercicio", codExercicio), P("@numDoc", numDoc), P("@tipoDoc", tipoDoc), P("@codSeccao_encomenda", codSeccao_encomenda),
                P("@codExercicio_encomenda", codExercicio_encomenda), P("@numDoc_encomenda", numDoc_encomenda), P("@tipoDoc_encomenda", tipoDoc_encomenda),
                P("@sendedEticadata", sendedEticadata), P("@updatedAt", DateTime.Now));
        }

        public void UpdateTaskManagementName(string idTaskManagement, string name, string idEticadataEmployee)
        {
            Execute("UPDATE TaskManagement SET name = @name, idEticadataEmployee = @idEticadataEmployee, updatedAt = @now WHERE idTaskManagement = @idTaskManagement",
                P("@name", name), P("@idEticadataEmployee", idEticadataEmployee), P("@now", DateTime.Now), P("@idTaskManagement", idTaskManagement));
        }

        /// <summary>Adds a zone (its coordinates "lat, long" and radius); its id, or "-1" on failure.</summary>
        public string AddZones(string name, string coordinates, string radius, string idEmployees)
        {
            string id = Guid.NewGuid().ToString();
            return Add("AddZones", id, "INSERT INTO Zones (idZones, name, coordinates, radius, idEmployees, createdAt) VALUES (@id, @name, @coordinates, @radius, @idEmployees, @now)",
                P("@id", id), P("@name", name), P("@coordinates", coordinates), P("@radius", radius), P("@idEmployees", idEmployees), P("@now", DateTime.Now));
        }

        public void AddZonesTaskManagement(string idZones, string idTaskManagement)
        {
            Execute("INSERT INTO ZonesTaskManagement (idZones, idTaskManagement) VALUES (@idZones, @idTaskManagement)", P("@idZones", idZones), P("@idTaskManagement", idTaskManagement));
        }

        /// <summary>
        /// The task start and stop punches not yet sent to the ERP (movimentType, number, workCode,
        /// date, idMoviments), each employee's in time order, so a start is followed by its stop.
        /// </summary>
        public DataTable GetTaskMovementsNotSentToEticadata()
        {
            return Query(@"SELECT m.idMoviments, m.idMovimentsType AS movimentType, e.number, m.workCode, m.date FROM Moviments m
                INNER JOIN Employees e ON e.idEmployees = m.idEmployees
                WHERE m.idMovimentsType IN (@start, @stop) AND m.sentToEticadata = 0
                ORDER BY e.number, m.date", P("@start", Oids.oidMovimentsTypeTaskStart), P("@stop", Oids.oidMovimentsTypeTaskStop));
        }

        /// <summary>Marks the punches of the quoted list ("'id1', 'id2'") as sent to the ERP.</summary>
        public void UpdateMovimentsSentToEticadata(string idsMoviments)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            Execute("UPDATE Moviments SET sentToEticadata = 1 WHERE idMoviments IN " + InList("id", QuotedIds(idsMoviments), parameters), parameters.ToArray());
        }

        // ---- employees from the ERP ----

        public DataTable getCitiesByName(string name)
        {
            return Query("SELECT * FROM Cities WHERE name = @name", P("@name", name));
        }

        /// <summary>Updates the employee's number, name, address, company contacts (as AddOrUpdateEmployee keeps them) and whether active.</summary>
        public void UpdateEmployee(string idEmployees, int number, string name, string address, string zipCode, string idCity, string phone, string mobilePhone, string email, bool isActive)
        {
            Execute(@"UPDATE Employees SET number = @number, name = @name, address = @address, postalCode = @postalCode, idCity = @idCity,
                companyPhone = @phone, companyMobilePhone = @mobilePhone, companyEmail = @email, active = @active, updatedAt = @now
                WHERE idEmployees = @idEmployees",
                P("@number", number), P("@name", name), P("@address", address), P("@postalCode", zipCode), P("@idCity", idCity), P("@phone", phone),
                P("@mobilePhone", mobilePhone), P("@email", email), P("@active", isActive), P("@now", DateTime.Now), P("@idEmployees", idEmployees));
        }

        /// <summary>The employee's vacation summary of the year (days, used, older, code, notes).</summary>
        public DataTable GetEmployeeYearVacationsResume(string idEmployees, int year)
        {
            return Query("SELECT * FROM VacationsResume WHERE idEmployees = @idEmployees AND year = @year", P("@idEmployees", idEmployees), P("@year", year));
        }

        /// <summary>The days of the employee's approved vacations that start in the year.</summary>
        public double GetEmployeeYearVacationsDays(string idEmployees, int year)
        {
            object days = Query("SELECT SUM(numberDays) FROM Vacations WHERE idEmployees = @idEmployees AND approved = 1 AND startDate >= @from AND startDate < @to",
                P("@idEmployees", idEmployees), P("@from", new DateTime(year, 1, 1)), P("@to", new DateTime(year + 1, 1, 1))).Rows[0][0];
            return days == DBNull.Value ? 0 : Convert.ToDouble(days);
        }

        /// <summary>Sets the summary idVacationsResume, or adds it under that id when it does not exist.</summary>
        public void UpdateVacationsResume(string idVacationsResume, string idEmployees, int year, int days, double used, double older, string code, string notes)
        {
            SqlParameter[] values = { P("@id", idVacationsResume), P("@idEmployees", idEmployees), P("@year", year), P("@days", days), P("@used", used),
                P("@older", older), P("@code", code), P("@notes", notes), P("@now", DateTime.Now) };
            if (Execute(@"UPDATE VacationsResume SET idEmployees = @idEmployees, year = @year, days = @days, used = @used, older = @older, code = @code,
                notes = @notes, updatedAt = @now WHERE idVacationsResume = @id", values) == 0)
            {
                Execute(@"INSERT INTO VacationsResume (idVacationsResume, idEmployees, year, days, used, older, code, notes, updatedAt)
                    VALUES (@id, @idEmployees, @year, @days, @used, @older, @code, @notes, @now)", values);
            }
        }

        /// <summary>Runs an insert or update; id when it changed a row, else "-1" (errors logged).</summary>
        string Add(string method, string id, string sql, params SqlParameter[] parameters)
        {
            try
            {
                return Execute(sql, parameters) > 0 ? id : "-1";
            }
            catch (Exception ex)
            {
                Shared.Log.Error(method + ": " + ex.Message, ex);
                return "-1";
            }
        }
    }
}
