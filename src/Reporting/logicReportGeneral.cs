using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using time.track.logic;

namespace Reporting
{
    /// <summary>
    /// Gathers the data of the general attendance report (employees' days, movements and their
    /// descriptions) for a list of employees and a period.
    /// </summary>
    public static class logicReportGeneral
    {
        /// <summary>
        /// Fills the report tables from the work resume (Core.recalcData), the absences and the
        /// movements of each workday from startDate to endDate of the employees idEmployees:
        /// <list type="bullet">
        /// <item>groupDt: the employees found with at least one day listed (idEmployees, number,
        /// name, department).</item>
        /// <item>dtReportDescriptions: one row per employee and day listed (number, name, day,
        /// movements, worked time, extra hours, late time, absences; highlight marks the days with
        /// absences when showAbsencesColor).</item>
        /// <item>dtReportDescriptionsSintetic: the same days with only the first and last movement.</item>
        /// <item>dtReportMainDescriptionsHour: each employee's totals as decimal hours.</item>
        /// </list>
        /// A day is listed when it has movements, a fault or a late. The other tables are not
        /// filled, and showVacations, showAbsences, showHolidays, showRests, showOnlyErrors,
        /// sintetic and byCostCenter are not used.
        /// </summary>
        public static void ConsultData(Logic logic, ArrayList idEmployees, DateTime startDate, DateTime endDate,
                                       bool showAbsencesColor, bool showVacations, bool showAbsences, bool showHolidays,
                                       bool showRests, bool showOnlyErrors,
                                       ref DataTable groupDt, ref DataTable userDt, ref DataTable generalDescriptionsDt,
                                       ref DataTable dtReportMainDescriptions, ref DataTable dtReportMainDescriptionsHour,
                                       ref DataTable dtReportDescriptions, ref DataTable allMovsReport,
                                       ref DataTable dtReportMainDescriptionsTotals, ref DataTable dtReportMainDescriptionsSintetic,
                                       ref DataTable dtReportDescriptionsSintetic, bool sintetic, bool byCostCenter)
        {
            string[] employeeColumns = { "idEmployees", "number:Int32:Número", "name::Nome", "department::Departamento" };
            groupDt = Table(employeeColumns);
            dtReportDescriptions = Table("idEmployees", "number:Int32:Número", "name::Nome", "day::Dia", "movements::Movimentos", "workedTime::Tempo trabalhado",
                                         "extraHours::Horas extra", "lateTime::Atraso", "absences::Ausências", "highlight:Boolean");
            dtReportDescriptionsSintetic = Table("idEmployees", "number:Int32:Número", "name::Nome", "day::Dia", "entry::Entrada", "exit::Saída",
                                                 "workedTime::Tempo trabalhado", "absences::Ausências", "highlight:Boolean");
            dtReportMainDescriptionsHour = Table(employeeColumns.Concat(new[] { "days:Int32:Dias", "workedHours:Double:Horas trabalhadas", "extraHours:Double:Horas extra",
                                                                                "lateHours:Double:Horas de atraso", "faults:Int32:Faltas", "absences:Int32:Ausências" }).ToArray());

            foreach (object id in idEmployees)
            {
                string idEmployee = id.ToString();
                DataTable dtEmployee = logic.DbMethods.getEmployee(idEmployee, false);
                if (dtEmployee == null || dtEmployee.Rows.Count == 0)
                {
                    continue;
                }
                int number = Convert.ToInt32(dtEmployee.Rows[0]["number"]);
                string name = dtEmployee.Rows[0]["name"].ToString();
                string department = dtEmployee.Rows[0]["departmentName"].ToString();

                Dictionary<DateTime, DataRow> resumes = new Dictionary<DateTime, DataRow>();
                foreach (DataRow dr in logic.DbMethods.GetWorkResume(startDate.Date, endDate, idEmployee, "", false, false, false, false, false).Rows)
                {
                    resumes[Convert.ToDateTime(dr["date"]).Date] = dr;
                }

                int days = 0, faults = 0, absences = 0;
                TimeSpan worked = TimeSpan.Zero, extra = TimeSpan.Zero, late = TimeSpan.Zero;
                for (DateTime day = startDate.Date; day <= endDate.Date; day = day.AddDays(1))
                {
                    DataTable dtSchedule;
                    bool isTolerance;
                    logic.Core.HasEmployeeSchedule(idEmployee, day, out dtSchedule, out isTolerance, out isTolerance);
                    DateTime startOfDay = dtSchedule.Rows.Count > 0 ? (DateTime)dtSchedule.Rows[0]["startOfDay"] : day;
                    DateTime endOfDay = startOfDay.AddDays(1).AddSeconds(-1);
                    DataTable dtMovs = logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startOfDay, endOfDay);
                    DataTable dtAbsences = logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, startOfDay, endOfDay, day, false, true, false);
                    DataRow resume = resumes.ContainsKey(day) ? resumes[day] : null;
                    bool fault = resume != null && Convert.ToBoolean(resume["fault"]);
                    bool isLate = resume != null && Convert.ToBoolean(resume["late"]);
                    if (dtMovs.Rows.Count == 0 && !fault && !isLate)
                    {
                        continue;
                    }

                    TimeSpan dayExtra = resume != null ? Duration(resume["extraHours"]) : TimeSpan.Zero;
                    TimeSpan dayWorked = resume != null ? Duration(resume["efectiveWorkHours"]) + dayExtra : TimeSpan.Zero;
                    TimeSpan dayLate = resume != null ? Duration(resume["lateTime"]) : TimeSpan.Zero;
                    List<string> movements = dtMovs.Rows.Cast<DataRow>().Select(mov => Convert.ToDateTime(mov["date"]).ToString("HH:mm")).ToList();
                    List<string> dayAbsences = new List<string>();
                    foreach (DataRow absence in dtAbsences.Rows)
                    {
                        DateTime from = Convert.ToDateTime(absence["startDate"]) > startOfDay ? Convert.ToDateTime(absence["startDate"]) : startOfDay;
                        DateTime to = Convert.ToDateTime(absence["endDate"]) < endOfDay ? Convert.ToDateTime(absence["endDate"]) : endOfDay;
                        dayAbsences.Add(absence["reasonName"] + " " + from.ToString("HH:mm") + "-" + to.ToString("HH:mm"));
                    }

                    bool highlight = showAbsencesColor && dtAbsences.Rows.Count > 0;
                    dtReportDescriptions.Rows.Add(idEmployee, number, name, day.ToString("yyyy-MM-dd"), string.Join(" ", movements), Hours(dayWorked),
                                                  Hours(dayExtra), Hours(dayLate), string.Join("; ", dayAbsences), highlight);
                    dtReportDescriptionsSintetic.Rows.Add(idEmployee, number, name, day.ToString("yyyy-MM-dd"), movements.Count > 0 ? movements[0] : "",
                                                          movements.Count > 1 ? movements[movements.Count - 1] : "", Hours(dayWorked),
                                                          string.Join("; ", dayAbsences), highlight);
                    days++;
                    faults += fault ? 1 : 0;
                    absences += dtAbsences.Rows.Count;
                    worked += dayWorked;
                    extra += dayExtra;
                    late += dayLate;
                }

                if (days == 0)
                {
                    continue;
                }
                groupDt.Rows.Add(idEmployee, number, name, department);
                dtReportMainDescriptionsHour.Rows.Add(idEmployee, number, name, department, days, Math.Round(worked.TotalHours, 2), Math.Round(extra.TotalHours, 2),
                                                      Math.Round(late.TotalHours, 2), faults, absences);
            }
        }

        /// <summary>A table of columns "name[:type[:caption]]" (type of System, String by default).</summary>
        private static DataTable Table(params string[] columns)
        {
            DataTable dt = new DataTable();
            foreach (string column in columns)
            {
                string[] parts = column.Split(':');
                DataColumn dc = dt.Columns.Add(parts[0], Type.GetType("System." + (parts.Length > 1 && parts[1] != "" ? parts[1] : "String")));
                if (parts.Length > 2)
                {
                    dc.Caption = parts[2];
                }
            }
            return dt;
        }

        /// <summary>A day's stored duration (2001-01-01 plus the duration).</summary>
        private static TimeSpan Duration(object value)
        {
            return value == DBNull.Value ? TimeSpan.Zero : Convert.ToDateTime(value).TimeOfDay;
        }

        /// <summary>The duration as hours and minutes (HH:mm, the hours may pass 24).</summary>
        private static string Hours(TimeSpan time)
        {
            return string.Format("{0:00}:{1:00}", (int)time.TotalHours, time.Minutes);
        }
    }
}
