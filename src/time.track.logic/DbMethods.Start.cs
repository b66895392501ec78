using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using time.track.utils;

namespace time.track.logic
{
    /// <summary>
    /// The connection, the query helpers every area uses, and what the service loads at start.
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>
        /// The connection string of this client's database (Logic's).
        /// </summary>
        public string ConnectionString
        {
            get { return _logic.ConnectionString; }
        }

        /// <summary>The first table of the query's result (empty when it has none).</summary>
        DataTable Query(string sql, params SqlParameter[] parameters)
        {
            DataSet ds = SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, sql, parameters);
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        int Execute(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.Text, sql, parameters);
        }

        static SqlParameter P(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>"(@prefix0, @prefix1, ...)" for the values, each added to parameters.</summary>
        static string InList(string prefix, IEnumerable<string> values, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string value in values)
            {
                names.Add("@" + prefix + names.Count);
                parameters.Add(P(names[names.Count - 1], value));
            }
            return "(" + string.Join(", ", names) + ")";
        }

        /// <summary>The ids of a quoted, comma-separated list: 'a', 'b'.</summary>
        static IEnumerable<string> QuotedIds(string list)
        {
            return list.Split(',').Select(id => id.Trim().Trim('\''));
        }

        /// <summary>Runs a batch of statements; the rows changed (≥ 0), or -1 on error.</summary>
        public int ExecuteQueries(string sql, bool logErrors)
        {
            try
            {
                return Math.Max(0, Execute(sql));
            }
            catch (Exception ex)
            {
                if (logErrors)
                {
                    Shared.Log.Error("ExecuteQueries: " + ex.Message + " " + sql, ex);
                }
                return -1;
            }
        }

        public AllAuxTab getAllAuxTables(bool onlyActive, bool loadDevices, string idUser)
        {
            AllAuxTab allAuxTab = new AllAuxTab();
            allAuxTab.Devices = loadDevices ? getAllDevices() : new DataTable();
            allAuxTab.Parameters = getAllParameters();
            return allAuxTab;
        }

        public DataTable getAllDevices()
        {
            return Query("SELECT * FROM Devices ORDER BY name");
        }

        public DataTable getAllParameters()
        {
            return Query("SELECT name, value FROM Parameters");
        }

        public DataTable GetUserRoles(string idUser)
        {
            return Query("SELECT r.idRoles, r.name FROM UsersRoles ur INNER JOIN Roles r ON r.idRoles = ur.idRoles WHERE ur.idUsers = @idUsers", P("@idUsers", idUser));
        }

        public DataTable GetUserFunctions(string idUser)
        {
            return Query(@"SELECT DISTINCT f.idFunctions, f.name FROM UsersRoles ur
                INNER JOIN RolesFunctions rf ON rf.idRoles = ur.idRoles
                INNER JOIN Functions f ON f.idFunctions = rf.idFunctions
                WHERE ur.idUsers = @idUsers", P("@idUsers", idUser));
        }

        /// <summary>
        /// The employees the user sees, with their department, cost center and superior; deleted
        /// employees are left out unless includeInactive.
        /// </summary>
        public DataTable getAllEmployeesDetails(string idUser, bool includeInactive, bool onlyVisible)
        {
            return Query(EmployeesDetailsSelect + " WHERE e.idEmployees <> @oidEmployee AND (@includeInactive = 1 OR (e.deleted = 0 AND e.active = 1)) ORDER BY e.number",
                P("@oidEmployee", Oids.oidEmployee), P("@includeInactive", includeInactive));
        }

        const string EmployeesDetailsSelect = @"SELECT e.*, d.name AS departmentName, c.name AS costCenterName
                FROM Employees e
                LEFT JOIN Departments d ON d.idDepartments = e.idDepartments
                LEFT JOIN CostCenters c ON c.idCostCenters = e.idCostCenters";

        /// <summary>Records the version of an application on this machine (one row per app and machine).</summary>
        public void UpdateAppsVersion(string appName, string version, string hardwareId, string ipAddress)
        {
            SqlParameter[] values = { P("@appName", appName), P("@version", version), P("@hardwareId", hardwareId), P("@ipAddress", ipAddress), P("@updatedAt", DateTime.Now) };
            if (Execute("UPDATE AppsVersion SET version = @version, ipAddress = @ipAddress, updatedAt = @updatedAt WHERE appName = @appName AND hardwareId = @hardwareId", values) == 0)
            {
                Execute("INSERT INTO AppsVersion (appName, version, hardwareId, ipAddress, updatedAt) VALUES (@appName, @version, @hardwareId, @ipAddress, @updatedAt)", values);
            }
        }
    }
}
