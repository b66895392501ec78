/*
 * Holds the authenticated user's id and name, DataTables of its roles, functions and departments,
 * and its permission and state flags; the constructor sets every property, and each stays
 * changeable through its public setter.
 */
using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// The authenticated user the service acts as.
    /// </summary>
    public class AutUser
    {
        /// <summary>
        /// Each argument is stored as given, with no check or copy, so null tables or ids stay
        /// null; the eight boolean flags are positional, so callers must pass them in exactly this
        /// order.
        /// </summary>
        public AutUser(string idUser, string userName, DataTable roles, DataTable functions, DataTable departments,
            bool isSupervisor, bool isAdministrator, bool isActive, string idEmployee, bool mustChangePassword,
            bool seeAllEmployees, bool seeAllDevices)
        {
            IdUser = idUser;
            UserName = userName;
            Roles = roles;
            Functions = functions;
            Departments = departments;
            IsSupervisor = isSupervisor;
            IsAdministrator = isAdministrator;
            IsActive = isActive;
            IdEmployee = idEmployee;
            MustChangePassword = mustChangePassword;
            SeeAllEmployees = seeAllEmployees;
            SeeAllDevices = seeAllDevices;
        }

        public string IdUser { get; set; }

        public string UserName { get; set; }

        public DataTable Roles { get; set; }

        public DataTable Functions { get; set; }

        public DataTable Departments { get; set; }

        public bool IsSupervisor { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsActive { get; set; }

        public string IdEmployee { get; set; }

        public bool MustChangePassword { get; set; }

        public bool SeeAllEmployees { get; set; }

        public bool SeeAllDevices { get; set; }
    }
}
