using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// The employees' recorded data changes that the SAP HR web-service job sends, and the cities
    /// whose names it sends.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>
        /// The recorded data changes (name of the changed field, value, oldValue) joined with the
        /// employee's current data, the rows of one employee consecutive, oldest change first
        /// (groupByEmployee, onlyApproved and idEmployee are not used).
        /// </summary>
        public DataTable getEmployeesDataChanged(bool groupByEmployee, bool onlyApproved, string idEmployee)
        {
            return Query(@"SELECT dc.idEmployeesDataChanged, dc.idEmployees, dc.name, dc.value, dc.oldValue, dc.approved, dc.createdAt,
                    e.number, e.name AS employeeName, e.address, e.idCity AS city, e.postalCode, e.personalMobilePhone, e.personalHousePhone,
                    e.maritalStatus, e.dependenceNumber, e.vigilantNumber, e.identityTicket, e.identityTicketDate, e.identityTicketCity
                FROM EmployeesDataChanged dc
                INNER JOIN Employees e ON e.idEmployees = dc.idEmployees
                ORDER BY e.number, dc.idEmployees, dc.createdAt, dc.idEmployeesDataChanged");
        }

        public void deleteEmployeesDataChanged(string idEmployeesDataChanged)
        {
            Execute("DELETE FROM EmployeesDataChanged WHERE idEmployeesDataChanged = @id", P("@id", idEmployeesDataChanged));
        }

        public DataTable getCitiesById(string idCity)
        {
            return Query("SELECT idCity, name FROM Cities WHERE idCity = @idCity", P("@idCity", idCity));
        }
    }
}
