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

        // ---- application, users, parameters, services ----

        // ---- employees, visitors, cities, cost centers ----

        // ---- schedules, absences, vacations, work resume ----

        // ---- movements ----



        // ---- task management ----

    }
}
