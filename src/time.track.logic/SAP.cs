using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace time.track.logic
{
    /// <summary>
    /// SAP integration through files: the export queries and file writers (out folder) and the
    /// import readers and loaders (in folder).
    /// </summary>
    public class SAP
    {
        private Logic _logic;

        public SAP(Logic logic)
        {
            _logic = logic;
        }

        // ---- exports: one row per record, with the employee's SAP number and name first ----

        /// <summary>The employee's approved absences that overlap the period (the six columns of the absences file).</summary>
        public DataTable getAbsences(string idEmployee, DateTime start, DateTime stop)
        {
            object[] employee = Employee(idEmployee);
            DataTable dt = NewTable("startDate", "endDate", "reasonName", "codereason");
            foreach (DataRow dr in _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, start, stop, start, false, true, false).Rows)
            {
                dt.Rows.Add(employee[0], employee[1], Text(dr["startDate"]), Text(dr["endDate"]), dr["reasonName"].ToString(), dr["reasonCode"].ToString());
            }
            return dt;
        }

        /// <summary>As getAbsences, for the month of start up to stop (the month's file is written whole each day).</summary>
        public DataTable getAbsencesAO(string idEmployee, DateTime start, DateTime stop)
        {
            return getAbsences(idEmployee, new DateTime(start.Year, start.Month, 1), stop);
        }

        /// <summary>The employee's extra hours per day of the period (quantity in hours).</summary>
        public DataTable getExtraHours(string idEmployee, DateTime start, DateTime stop)
        {
            object[] employee = Employee(idEmployee);
            DataTable dt = NewTable("date", "quantity");
            foreach (DataRow dr in _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, start, stop).Tables[0].Rows)
            {
                dt.Rows.Add(employee[0], employee[1], Day(dr["date"]), Convert.ToDouble(dr["quantity"]));
            }
            return dt;
        }

        /// <summary>As getExtraHours, for the month of start up to stop.</summary>
        public DataTable getExtraHoursAO(string idEmployee, DateTime start, DateTime stop)
        {
            return getExtraHours(idEmployee, new DateTime(start.Year, start.Month, 1), stop);
        }

        /// <summary>All the employee's movements of the period, treated or not.</summary>
        public DataTable getMovimentsAll(string idEmployee, DateTime start, DateTime stop)
        {
            return Moviments(idEmployee, _logic.DbMethods.GetEmployeeMoviments(idEmployee, start, stop, false, false));
        }

        /// <summary>The employee's movements created since start.</summary>
        public DataTable getMovimentsByCreatedDate(string idEmployee, DateTime start)
        {
            return Moviments(idEmployee, _logic.DbMethods.GetEmployeeMoviments(idEmployee, start, null, true, false));
        }

        /// <summary>The employee's treated movements of the period.</summary>
        public DataTable getMoviments(string idEmployee, DateTime start, DateTime stop)
        {
            return Moviments(idEmployee, _logic.DbMethods.GetEmployeeMoviments(idEmployee, start, stop, false, true));
        }

        /// <summary>The employee's scales (code, name, from, until).</summary>
        public DataTable getChangeScale(string idEmployee)
        {
            return Periods(idEmployee, _logic.DbMethods.GetSAPEmployeeScales(idEmployee));
        }

        /// <summary>The employee's schedules that begin in the period (code, name, from, until).</summary>
        public DataTable getChangeSchedule(string idEmployee, DateTime start, DateTime stop)
        {
            return Periods(idEmployee, _logic.DbMethods.GetSAPEmployeeSchedulesChanges(idEmployee, start, stop));
        }

        /// <summary>The employee's SAP number with the product's number and card.</summary>
        public DataTable getIDs(string idEmployee)
        {
            DataTable dt = NewTable("number", "cardNumber");
            DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployee, false);
            if (dtEmployee.Rows.Count > 0)
            {
                DataRow dr = dtEmployee.Rows[0];
                dt.Rows.Add(dr["rhEmployeeNumber"].ToString(), dr["name"].ToString(), dr["number"].ToString(), dr["cardNumber"].ToString());
            }
            return dt;
        }

        /// <summary>The employee's night work (22:00 to 07:00) per day of the period, in hours.</summary>
        public DataTable getNightWork(string idEmployee, DateTime start, DateTime stop)
        {
            return HoursPerDay(idEmployee, start, stop, (entry, exit) =>
                Overlap(entry, exit, entry.Date.AddHours(-2), entry.Date.AddHours(7)) + Overlap(entry, exit, entry.Date.AddHours(22), entry.Date.AddHours(31)));
        }

        /// <summary>The employee's time at work per day of the period, in hours.</summary>
        public DataTable getPresences(string idEmployee, DateTime start, DateTime stop)
        {
            return HoursPerDay(idEmployee, start, stop, (entry, exit) => (exit - entry).TotalHours);
        }

        /// <summary>The employee's approved vacations of the year (from, until, days).</summary>
        public DataTable getVacations(string idEmployee, int year)
        {
            object[] employee = Employee(idEmployee);
            DataTable dt = NewTable("startDate", "endDate", "numberDays");
            foreach (DataRow dr in _logic.DbMethods.getEmployeeVacationsByPeriod(idEmployee, new DateTime(year, 1, 1), new DateTime(year, 12, 31, 23, 59, 59)).Rows)
            {
                dt.Rows.Add(employee[0], employee[1], Day(dr["startDate"]), Day(dr["endDate"]), Text(dr["numberDays"]));
            }
            return dt;
        }

        public void generateFileAbsences(string fileName, DataTable dtAbsences)
        {
            WriteFile(fileName, dtAbsences);
        }

        public void generateFileAbsencesAO(string fileName, DataTable dtAbsences)
        {
            WriteFile(fileName, dtAbsences);
        }

        public void generateFileExtraHours(string fileName, DataTable dtExtraHours)
        {
            WriteFile(fileName, dtExtraHours);
        }

        public void generateFileMoviments(string fileName, DataTable dtMoviments)
        {
            WriteFile(fileName, dtMoviments);
        }

        public void generateFileChangeScale(string fileName, DataTable dtChangeScale)
        {
            WriteFile(fileName, dtChangeScale);
        }

        public void generateFileChangeSchedule(string fileName, DataTable dtChangeSchedule)
        {
            WriteFile(fileName, dtChangeSchedule);
        }

        public void generateFileIDs(string fileName, DataTable dtIDs)
        {
            WriteFile(fileName, dtIDs);
        }

        public void generateFileNightWork(string fileName, DataTable dtNightWork)
        {
            WriteFile(fileName, dtNightWork);
        }

        public void generateFilePresences(string fileName, DataTable dtPresences)
        {
            WriteFile(fileName, dtPresences);
        }

        public void generateFileVacations(string fileName, DataTable dtVacations)
        {
            WriteFile(fileName, dtVacations);
        }

        // ---- imports: one row per line, the fields ';'-separated in the order README.md gives ----

        /// <summary>FuncionariosMMdd.txt: SAP number, name, department code, e-mail, from, until (the SAP number is also the clock number).</summary>
        public DataTable importFileEmployeesAO(string fileName)
        {
            DataTable dt = ReadFile(fileName, "rhEmployeeNumber", "name", "departmentCode", "companyEmail", "dateBegin", "dateEnd");
            dt.Columns.Add("number", typeof(string), "rhEmployeeNumber");
            return dt;
        }

        public int importDataTableEmployeesAO(DataTable dtEmployees, bool deleteMissing)
        {
            return importDataTableEmployees(dtEmployees, deleteMissing);
        }

        /// <summary>HierarquiasMMdd.txt: SAP number, superior's SAP number.</summary>
        public DataTable importFileHierarchiesAO(string fileName)
        {
            return ReadFile(fileName, "rhEmployeeNumber", "superiorRhEmployeeNumber");
        }

        /// <summary>Sets each employee's superior (deleteMissing is not used).</summary>
        public int importDataTableHierarchiesAO(DataTable dtHierarchies, bool deleteMissing)
        {
            int result = 0;
            foreach (DataRow dr in dtHierarchies.Rows)
            {
                if (_logic.DbMethods.UpdateSAPEmployeeSuperior(dr["rhEmployeeNumber"].ToString(), dr["superiorRhEmployeeNumber"].ToString()))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>colaboradores.txt: SAP number, clock number, name, department code, e-mail, from, until.</summary>
        public DataTable importFileEmployees(string fileName)
        {
            return ReadFile(fileName, "rhEmployeeNumber", "number", "name", "departmentCode", "companyEmail", "dateBegin", "dateEnd");
        }

        /// <summary>Adds or updates each employee by SAP number (deleteMissing is not used).</summary>
        public int importDataTableEmployees(DataTable dtEmployees, bool deleteMissing)
        {
            int result = 0;
            foreach (DataRow dr in dtEmployees.Rows)
            {
                _logic.DbMethods.AddOrUpdateSAPEmployee(dr["rhEmployeeNumber"].ToString(), Convert.ToInt32(dr["number"]), dr["name"].ToString(),
                    dr["departmentCode"].ToString(), dr["companyEmail"].ToString(), Date(dr["dateBegin"]), Date(dr["dateEnd"]));
                result++;
            }
            return result;
        }

        /// <summary>colaboradordepartamentos.txt: SAP number, department code, from.</summary>
        public DataTable importFileEmployeesDepartment(string fileName)
        {
            return ReadFile(fileName, "rhEmployeeNumber", "departmentCode", "startDate");
        }

        public int importDataTableEmployeesDepartment(DataTable dtEmployeesDepartment)
        {
            int result = 0;
            foreach (DataRow dr in dtEmployeesDepartment.Rows)
            {
                if (_logic.DbMethods.AddSAPEmployeeDepartment(dr["rhEmployeeNumber"].ToString(), dr["departmentCode"].ToString(), Date(dr["startDate"]) ?? DateTime.Today))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>colaboradorregrapht.txt: SAP number, scale code, from, until.</summary>
        public DataTable importFileEmployeesScales(string fileName)
        {
            return ReadFile(fileName, "rhEmployeeNumber", "scaleCode", "startDate", "endDate");
        }

        public int importDataTableEmployeesScales(DataTable dtEmployeesScales)
        {
            int result = 0;
            foreach (DataRow dr in dtEmployeesScales.Rows)
            {
                if (_logic.DbMethods.AddOrUpdateSAPEmployeeScale(dr["rhEmployeeNumber"].ToString(), dr["scaleCode"].ToString(),
                    Date(dr["startDate"]) ?? DateTime.Today, Date(dr["endDate"])))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>departamentos.txt: code, name, parent department's code.</summary>
        public DataTable importFileDepartments(string fileName)
        {
            return ReadFile(fileName, "code", "name", "parentCode");
        }

        public int importDataTableDepartments(DataTable dtDepartments)
        {
            foreach (DataRow dr in dtDepartments.Rows)
            {
                _logic.DbMethods.AddOrUpdateSAPDepartment(dr["code"].ToString(), dr["name"].ToString(), dr["parentCode"].ToString());
            }
            return dtDepartments.Rows.Count;
        }

        /// <summary>
        /// planhortrabdiario.txt: code, name, weekdays worked (digits 1 Sunday ... 7 Saturday), entry
        /// hour, exit hour, and optionally the break's exit and entry hours (HH:mm).
        /// </summary>
        public DataTable importFileSchedules(string fileName)
        {
            return ReadFile(fileName, "code", "name", "weekDays", "entryHour", "exitHour", "breakExit", "breakEntry");
        }

        public int importDataTableSchedules(DataTable dtSchedules)
        {
            foreach (DataRow dr in dtSchedules.Rows)
            {
                _logic.DbMethods.AddOrUpdateSAPSchedule(dr["code"].ToString(), dr["name"].ToString(), dr["weekDays"].ToString(),
                    Time(dr["entryHour"]).Value, Time(dr["exitHour"]).Value, Time(dr["breakExit"]), Time(dr["breakEntry"]));
            }
            return dtSchedules.Rows.Count;
        }

        /// <summary>regrasplanhortrab.txt: scale code, scale name, weekday (1 Sunday ... 7 Saturday), schedule code (empty: day off).</summary>
        public DataTable importFileScales(string fileName)
        {
            return ReadFile(fileName, "code", "name", "weekDay", "scheduleCode");
        }

        public int importDataTableScales(DataTable dtScales)
        {
            foreach (DataRow dr in dtScales.Rows)
            {
                _logic.DbMethods.AddOrUpdateSAPScaleRule(dr["code"].ToString(), dr["name"].ToString(), Convert.ToInt32(dr["weekDay"]), dr["scheduleCode"].ToString());
            }
            return dtScales.Rows.Count;
        }

        /// <summary>dadosorganizacionais.txt: SAP number, company, personnel area, personnel subarea, cost center, position.</summary>
        public DataTable importFileOrganizationalData(string fileName)
        {
            return ReadFile(fileName, "rhEmployeeNumber", "company", "personnelArea", "personnelSubarea", "costCenter", "position");
        }

        /// <summary>Keeps one row per employee (deleteMissing is not used).</summary>
        public int importDataTableOrganizationalData(DataTable dtOrganizationalData, bool deleteMissing)
        {
            foreach (DataRow dr in dtOrganizationalData.Rows)
            {
                _logic.DbMethods.AddOrUpdateSAPOrganizationalData(dr["rhEmployeeNumber"].ToString(), dr["company"].ToString(), dr["personnelArea"].ToString(),
                    dr["personnelSubarea"].ToString(), dr["costCenter"].ToString(), dr["position"].ToString());
            }
            return dtOrganizationalData.Rows.Count;
        }

        /// <summary>estruturaorganizacional.txt: unit code, name, parent unit's code, manager's SAP number.</summary>
        public DataTable importFileOrganizationalStructure(string fileName)
        {
            return ReadFile(fileName, "code", "name", "parentCode", "managerRhEmployeeNumber");
        }

        /// <summary>Keeps one row per unit (deleteMissing is not used).</summary>
        public int importDataTableOrganizationalStructure(DataTable dtOrganizationalStructure, bool deleteMissing)
        {
            foreach (DataRow dr in dtOrganizationalStructure.Rows)
            {
                _logic.DbMethods.AddOrUpdateSAPOrganizationalStructure(dr["code"].ToString(), dr["name"].ToString(), dr["parentCode"].ToString(),
                    dr["managerRhEmployeeNumber"].ToString());
            }
            return dtOrganizationalStructure.Rows.Count;
        }

        // ---- helpers ----

        /// <summary>The employee's SAP number and name.</summary>
        object[] Employee(string idEmployee)
        {
            DataTable dt = _logic.DbMethods.getEmployee(idEmployee, false);
            return dt.Rows.Count > 0 ? new object[] { dt.Rows[0]["rhEmployeeNumber"].ToString(), dt.Rows[0]["name"].ToString() } : new object[] { "", "" };
        }

        /// <summary>A table of rhEmployeeNumber, emplName and the columns (strings; quantity a number).</summary>
        static DataTable NewTable(params string[] columns)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("rhEmployeeNumber", typeof(string));
            dt.Columns.Add("emplName", typeof(string));
            foreach (string column in columns)
            {
                dt.Columns.Add(column, column == "quantity" ? typeof(double) : typeof(string));
            }
            return dt;
        }

        DataTable Moviments(string idEmployee, DataTable dtMoviments)
        {
            object[] employee = Employee(idEmployee);
            DataTable dt = NewTable("date", "movimentType", "deviceName");
            foreach (DataRow dr in dtMoviments.Rows)
            {
                dt.Rows.Add(employee[0], employee[1], Text(dr["date"]), dr["movimentType"].ToString(), dr["deviceName"].ToString());
            }
            return dt;
        }

        /// <summary>Rows of code, name, startDate, endDate (a schedule's or scale's period).</summary>
        DataTable Periods(string idEmployee, DataTable dtPeriods)
        {
            object[] employee = Employee(idEmployee);
            DataTable dt = NewTable("code", "name", "startDate", "endDate");
            foreach (DataRow dr in dtPeriods.Rows)
            {
                dt.Rows.Add(employee[0], employee[1], dr["code"].ToString(), dr["name"].ToString(), Day(dr["startDate"]), Day(dr["endDate"]));
            }
            return dt;
        }

        /// <summary>
        /// Rows of date and quantity: per day, the hours that count(entry, exit) gives for each entry
        /// of the period and the exit that follows it (days without hours left out).
        /// </summary>
        DataTable HoursPerDay(string idEmployee, DateTime start, DateTime stop, Func<DateTime, DateTime, double> count)
        {
            object[] employee = Employee(idEmployee);
            DataTable dt = NewTable("date", "quantity");
            DataTable dtMoviments = _logic.DbMethods.GetEmployeeMoviments(idEmployee, start, stop.AddDays(1), false, false);
            SortedDictionary<DateTime, double> days = new SortedDictionary<DateTime, double>();
            for (int i = 0; i < dtMoviments.Rows.Count - 1; i++)
            {
                DateTime entry = Convert.ToDateTime(dtMoviments.Rows[i]["date"]);
                if (entry <= stop && Convert.ToBoolean(dtMoviments.Rows[i]["isEntry"]) && !Convert.ToBoolean(dtMoviments.Rows[i + 1]["isEntry"]))
                {
                    double hours = count(entry, Convert.ToDateTime(dtMoviments.Rows[i + 1]["date"]));
                    days[entry.Date] = (days.ContainsKey(entry.Date) ? days[entry.Date] : 0) + hours;
                }
            }
            foreach (KeyValuePair<DateTime, double> day in days.Where(d => d.Value > 0))
            {
                dt.Rows.Add(employee[0], employee[1], Day(day.Key), Math.Round(day.Value, 2));
            }
            return dt;
        }

        static double Overlap(DateTime start, DateTime end, DateTime windowStart, DateTime windowEnd)
        {
            double hours = ((end < windowEnd ? end : windowEnd) - (start > windowStart ? start : windowStart)).TotalHours;
            return hours > 0 ? hours : 0;
        }

        /// <summary>A date as yyyy-MM-dd HH:mm:ss, a number with a '.' decimal point; "" for none.</summary>
        static string Text(object value)
        {
            if (value is DateTime)
            {
                return Utils.DateTimeToString((DateTime)value);
            }
            return value is IFormattable ? ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(value);
        }

        /// <summary>A date as yyyy-MM-dd; "" for none.</summary>
        static string Day(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
        }

        /// <summary>A file's field as a date (yyyy-MM-dd, optionally with HH:mm:ss); null when empty.</summary>
        static DateTime? Date(object value)
        {
            string text = value.ToString();
            if (text == "")
            {
                return null;
            }
            return DateTime.ParseExact(text, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>A file's field as a time of day (HH:mm); null when empty.</summary>
        static TimeSpan? Time(object value)
        {
            string text = value.ToString();
            return text == "" ? (TimeSpan?)null : TimeSpan.ParseExact(text, @"hh\:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>One line per row, its values ';'-separated in column order, no header (an empty file for no rows).</summary>
        static void WriteFile(string fileName, DataTable dt)
        {
            File.WriteAllLines(fileName, dt.Rows.Cast<DataRow>().Select(dr => string.Join(";", dr.ItemArray.Select(Text))));
        }

        /// <summary>
        /// The file's lines (blank ones skipped) as rows of the columns, from its ';'-separated
        /// fields in that order, trimmed; missing fields are "". A line with an empty first field is
        /// skipped.
        /// </summary>
        static DataTable ReadFile(string fileName, params string[] columns)
        {
            DataTable dt = new DataTable();
            foreach (string column in columns)
            {
                dt.Columns.Add(column, typeof(string));
            }
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] fields = line.Split(';');
                if (fields[0].Trim() == "")
                {
                    continue;
                }
                dt.Rows.Add(columns.Select((column, i) => i < fields.Length ? fields[i].Trim() : "").ToArray());
            }
            return dt;
        }
    }
}
