using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// What the reports job reads besides the attendance data: the access movements.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>
        /// The employee's movements in [startDate, endDate] on access devices (Devices.isAccessDevice),
        /// oldest first, with the employee's number and name, the department's name (depName) and the
        /// device's name (deviceName).
        /// </summary>
        public DataTable GetAccessMovimentsFrominterval(string idEmployees, DateTime startDate, DateTime endDate)
        {
            return Query(@"SELECT m.idMoviments, m.idEmployees, e.number, e.name, dep.name AS depName, m.date, m.idDevices, d.name AS deviceName
                FROM Moviments m
                INNER JOIN Employees e ON e.idEmployees = m.idEmployees
                INNER JOIN Devices d ON d.idDevices = m.idDevices
                LEFT JOIN Departments dep ON dep.idDepartments = e.idDepartments
                WHERE m.idEmployees = @idEmployees AND d.isAccessDevice = 1 AND m.date >= @startDate AND m.date <= @endDate
                ORDER BY m.date",
                P("@idEmployees", idEmployees), P("@startDate", startDate), P("@endDate", endDate));
        }
    }
}
