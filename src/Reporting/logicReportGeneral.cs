using System;
using System.Collections;
using System.Data;
using time.track.logic;

namespace Reporting
{
    /// <summary>
    /// Gathers the data of the general attendance report (employees' days, movements and their
    /// descriptions) for a list of employees and a period.
    /// </summary>
    public static class logicReportGeneral
    {
        public static void ConsultData(Logic logic, ArrayList idEmployees, DateTime startDate, DateTime endDate,
                                       bool showAbsencesColor, bool showVacations, bool showAbsences, bool showHolidays,
                                       bool showRests, bool showOnlyErrors,
                                       ref DataTable groupDt, ref DataTable userDt, ref DataTable generalDescriptionsDt,
                                       ref DataTable dtReportMainDescriptions, ref DataTable dtReportMainDescriptionsHour,
                                       ref DataTable dtReportDescriptions, ref DataTable allMovsReport,
                                       ref DataTable dtReportMainDescriptionsTotals, ref DataTable dtReportMainDescriptionsSintetic,
                                       ref DataTable dtReportDescriptionsSintetic, bool sintetic, bool byCostCenter)
        {
            throw new NotImplementedException();
        }
    }
}
