using System;
using System.Collections.Generic;
using System.Data;
using time.track.utils;

namespace time.track.logic
{
    /// <summary>
    /// The attendance rules: movement classification, schedules, holidays, vacations and the
    /// recalculation of worked days.
    /// </summary>
    public class Core
    {
        private Logic _logic;

        /// <summary>
        /// Ids of the employees that calcStatistics found late.
        /// </summary>
        public List<string> EmployeesLATEOUT { get; set; }

        public Core(Logic logic)
        {
            _logic = logic;
            EmployeesLATEOUT = new List<string>();
        }

        private string Prefix
        {
            get { return _logic.UseCloud ? _logic.ClientId : ""; }
        }

        /// <summary>
        /// Recalculates today's work resume of every employee, then writes today's statistics
        /// (employees, present, late, faults, on vacations, on absences) and keeps in
        /// EmployeesLATEOUT the ids of the employees late today.
        /// </summary>
        public void calcStatistics()
        {
            DateTime today = DateTime.Now.Date;
            recalcData(_logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false), "", today, today, false, false);

            DataTable dtResume = _logic.DbMethods.GetWorkResume(today, today, "", "", false, false, false, false, false);
            List<string> late = new List<string>();
            int present = 0, faults = 0, onVacations = 0, onAbsences = 0;
            foreach (DataRow row in dtResume.Rows)
            {
                present += Convert.ToInt32(row["moviments"]) > 0 ? 1 : 0;
                faults += Convert.ToBoolean(row["fault"]) ? 1 : 0;
                onVacations += Convert.ToBoolean(row["isOnVacancies"]) ? 1 : 0;
                onAbsences += Convert.ToBoolean(row["isOnAbsences"]) && !Convert.ToBoolean(row["fault"]) ? 1 : 0;
                if (Convert.ToBoolean(row["late"]))
                {
                    late.Add(row["idEmployees"].ToString());
                }
            }
            EmployeesLATEOUT = late;
            _logic.DbMethods.saveStatistics(today, dtResume.Rows.Count, present, late.Count, faults, onVacations, onAbsences);
        }

        /// <summary>
        /// True when the date is a holiday for the employee (none for an employee who ignores
        /// holidays), with the holiday's tolerance flag and description.
        /// </summary>
        public bool VerifyHolidays(DateTime date, string idEmployee, out bool isTolerance, out string holidayDescription)
        {
            DataTable dt = _logic.DbMethods.GetEmployeeHolidays(idEmployee, date.Date, date.Date.AddDays(1).AddSeconds(-1));
            isTolerance = dt.Rows.Count > 0 && Convert.ToBoolean(dt.Rows[0]["isTolerance"]);
            holidayDescription = dt.Rows.Count > 0 ? dt.Rows[0]["description"].ToString() : "";
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// The employee's schedule line for the date (GetEmployeeScheduleFromDate) with two more
        /// columns, startOfDay and endOfDay: the workday runs from the date at hourToChangeDay (one
        /// day earlier with startPreviousDay) for 24 hours less a second. True when the date's
        /// weekday has a line, i.e. the day is worked. The two flags stay false.
        /// </summary>
        public bool HasEmployeeSchedule(string idEmployee, DateTime date, out DataTable dtSchedule, out bool isTolerance, out bool isValidTolerance)
        {
            isTolerance = false;
            isValidTolerance = false;
            dtSchedule = _logic.DbMethods.GetEmployeeScheduleFromDate(idEmployee, date);
            dtSchedule.Columns.Add("startOfDay", typeof(DateTime));
            dtSchedule.Columns.Add("endOfDay", typeof(DateTime));
            if (dtSchedule.Rows.Count == 0)
            {
                return false;
            }
            DataRow schedule = dtSchedule.Rows[0];
            DateTime startOfDay = date.Date;
            if (schedule["hourToChangeDay"] != DBNull.Value)
            {
                startOfDay = startOfDay.Add(Convert.ToDateTime(schedule["hourToChangeDay"]).TimeOfDay);
            }
            if (schedule["startPreviousDay"] != DBNull.Value && Convert.ToBoolean(schedule["startPreviousDay"]))
            {
                startOfDay = startOfDay.AddDays(-1);
            }
            schedule["startOfDay"] = startOfDay;
            schedule["endOfDay"] = startOfDay.AddDays(1).AddSeconds(-1);
            return schedule["idSchedulesLines"] != DBNull.Value;
        }

        /// <summary>
        /// Stores a punch as a movement of the employee whose number it carries, unless a
        /// movement of that employee is already stored at that time; then the movements of that
        /// workday are typed again (CheckMovementsParameters). A punch with a work code is a task
        /// movement: a start, or the stop of the same task started last; a stored one not
        /// classified by hand is typed so again. True when stored.
        /// </summary>
        public bool NewMoviment(string idDevice, int verifyType, DateTime date, int employeeNumber, int inoutMode, bool showMsgError,
                                string workCode, bool deleteFile, int tnaEvent, string sourcePosID, string sourcePosName)
        {
            DataTable dtEmployee = _logic.DbMethods.GetEmployeeFromNumber(employeeNumber, false, false);
            if (dtEmployee.Rows.Count == 0)
            {
                if (showMsgError)
                {
                    Shared.Log.Warn(Prefix + " Movement of an unknown employee number " + employeeNumber + " at " + Utils.DateTimeToString(date));
                }
                return false;
            }

            string idEmployee = dtEmployee.Rows[0]["idEmployees"].ToString();
            bool isTask = workCode != "" && workCode != "0";
            bool stored = false;
            if (!IsDuplicatedMoviment(date, idEmployee, showMsgError))
            {
                string idMovimentsType = isTask ? TaskMovimentType(idEmployee, date, workCode) : Oids.oidMovimentsTypeEntryWork;
                _logic.DbMethods.addMoviment(date, idEmployee, idMovimentsType, idDevice, "", _logic.Parameters.UserAutentication.IdUser, "", workCode, "", "",
                                             false, true, isTask, false, verifyType, false, "");
                stored = true;
            }
            else if (isTask)
            {
                DataRow moviment = _logic.DbMethods.GetMovimentInDB(idEmployee, date).Rows[0];
                if (!Convert.ToBoolean(moviment["manualyClassified"]))
                {
                    _logic.DbMethods.updateMovimentType(moviment["idMoviments"].ToString(), TaskMovimentType(idEmployee, date, workCode));
                }
            }
            if (!isTask)
            {
                CheckMovementsParameters(idEmployee, workCode, date, idDevice, "", "", null, true);
            }
            return stored;
        }

        /// <summary>
        /// Types again the movements of the workday the movement belongs to and, with recalcData
        /// and Parameters.AutomaticRecalcData, recalculates that day's work resume.
        /// </summary>
        public void CheckMovementsParameters(string idEmployee, string workCode, DateTime date, string idDevice, string latitude,
                                             string longitude, DataTable dtSchedule, bool recalcData)
        {
            DateTime day = WorkdayOf(idEmployee, date);
            ClassifyDay(idEmployee, day);
            if (recalcData && _logic.Parameters.AutomaticRecalcData)
            {
                this.recalcData(null, idEmployee, day, day, false, false);
            }
        }

        /// <summary>
        /// For an employee with automatic ins and outs, on a worked day that is not a holiday, a
        /// vacation or an absence: adds each movement of the schedule (entry, breaks, exit) whose
        /// time has come and is not stored yet.
        /// </summary>
        public void verifyAutomaticInsOuts(string idEmployee)
        {
            DateTime now = DateTime.Now;
            DataTable dtSchedule;
            bool isTolerance;
            string description;
            int days;
            if (!HasEmployeeSchedule(idEmployee, now.Date, out dtSchedule, out isTolerance, out isTolerance) || VerifyHolidays(now, idEmployee, out isTolerance, out description)
                || isEmployeeOnVacations(idEmployee, now, out days))
            {
                return;
            }
            DataRow schedule = dtSchedule.Rows[0];
            if (_logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, (DateTime)schedule["startOfDay"], (DateTime)schedule["endOfDay"], now, false, true, false).Rows.Count > 0)
            {
                return;
            }

            DateTime entry, exit;
            ScheduledHours(schedule, out entry, out exit);
            List<KeyValuePair<DateTime, string>> planned = new List<KeyValuePair<DateTime, string>>();
            planned.Add(new KeyValuePair<DateTime, string>(entry, Oids.oidMovimentsTypeEntryWork));
            foreach (DataRow drBreak in _logic.DbMethods.getSchedulesBreaks(schedule["idSchedules"].ToString()).Rows)
            {
                DateTime breakExit = At(entry, drBreak["exitHour"]);
                planned.Add(new KeyValuePair<DateTime, string>(breakExit, Oids.oidMovimentsTypeExitBreak));
                planned.Add(new KeyValuePair<DateTime, string>(At(breakExit, drBreak["entryHour"]), Oids.oidMovimentsTypeEntryAfterBreak));
            }
            planned.Add(new KeyValuePair<DateTime, string>(exit, Oids.oidMovimentsTypeExitWork));

            foreach (KeyValuePair<DateTime, string> moviment in planned)
            {
                if (moviment.Key <= now && !IsDuplicatedMoviment(moviment.Key, idEmployee, false))
                {
                    _logic.DbMethods.addMoviment(moviment.Key, idEmployee, moviment.Value, Oids.oidDevices, "", _logic.Parameters.UserAutentication.IdUser,
                                                 "Movimento automático", "0", "", "", true, true, false, true, 0, true, "");
                    Shared.Log.Info(Prefix + " Automatic movement added for employee (" + idEmployee + ") at " + Utils.DateTimeToString(moviment.Key));
                }
            }
        }

        /// <summary>
        /// Turns the task punches not yet handled into task movements: a task start followed by
        /// the employee's stop of the same work code becomes the time the employee worked on the
        /// task of that code, from the start to the stop. The employee's last start waits for its
        /// stop; every other punch is marked handled (a start followed by another start, or a
        /// stop without its start, gives no time; nor does a work code of no task).
        /// </summary>
        public void processTaskMoviments()
        {
            DataTable dtTasks = _logic.DbMethods.getAllTaskManagement("", false, Oids.oidUsers, false, false, false);
            DataTable dtMoviments = _logic.DbMethods.GetTaskMovimentsNotTreated();
            for (int i = 0; i < dtMoviments.Rows.Count; i++)
            {
                DataRow row = dtMoviments.Rows[i];
                DataRow next = i + 1 < dtMoviments.Rows.Count && dtMoviments.Rows[i + 1]["idEmployees"].ToString() == row["idEmployees"].ToString()
                    ? dtMoviments.Rows[i + 1] : null;
                if (row["idMovimentsType"].ToString() == Oids.oidMovimentsTypeTaskStart)
                {
                    if (next == null)
                    {
                        continue;
                    }
                    string workCode = row["workCode"].ToString();
                    if (next["idMovimentsType"].ToString() == Oids.oidMovimentsTypeTaskStop && next["workCode"].ToString() == workCode)
                    {
                        DataRow[] drTask = dtTasks.Select("code = '" + workCode.Replace("'", "''") + "'");
                        if (drTask.Length > 0)
                        {
                            _logic.DbMethods.AddTaskManagementMoviments(drTask[0]["idTaskManagement"].ToString(), row["idEmployees"].ToString(),
                                                                        Convert.ToDateTime(row["date"]), Convert.ToDateTime(next["date"]));
                        }
                        else
                        {
                            Shared.Log.Warn(Prefix + " Task punches of an unknown work code " + workCode + " at " + Utils.DateTimeToString(Convert.ToDateTime(row["date"])));
                        }
                        _logic.DbMethods.updateMovimentTaskTreated(next["idMoviments"].ToString());
                        i++;
                    }
                }
                _logic.DbMethods.updateMovimentTaskTreated(row["idMoviments"].ToString());
            }
        }

        /// <summary>
        /// Sets the employee's vacation summary of the year: the days due (kept when the summary
        /// exists, Parameters.VacationsDays otherwise), the approved vacation days taken in the year,
        /// and the days left over from the year before (its days and older less its used).
        /// </summary>
        public void CalcVacationsResume(string idEmployee, int year)
        {
            double older = 0;
            DataTable dtPrevious = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year - 1);
            if (dtPrevious.Rows.Count > 0)
            {
                DataRow previous = dtPrevious.Rows[0];
                older = Math.Max(0, Convert.ToDouble(previous["days"]) + Convert.ToDouble(previous["older"]) - Convert.ToDouble(previous["used"]));
            }
            DataTable dtResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year);
            DataRow resume = dtResume.Rows.Count > 0 ? dtResume.Rows[0] : null;
            _logic.DbMethods.UpdateVacationsResume(resume != null ? resume["idVacationsResume"].ToString() : Guid.NewGuid().ToString(), idEmployee, year,
                                                   resume != null ? Convert.ToInt32(resume["days"]) : _logic.Parameters.VacationsDays,
                                                   _logic.DbMethods.GetEmployeeYearVacationsDays(idEmployee, year), older,
                                                   resume != null ? resume["code"].ToString() : "", resume != null ? resume["notes"].ToString() : "");
        }

        /// <summary>
        /// Closes a day left open: when the day's movements are odd in number and the last is an
        /// entry more than an hour before the scheduled exit, an exit at the scheduled exit time
        /// (on the date the workday starts) is added, unless one is stored at that time.
        /// </summary>
        public void automaticCloseDays(string idEmployee, DateTime evalDate, DataTable dtMoviments, DataTable dtSchedule,
                                       DateTime startDate, DateTime endDate)
        {
            if (dtMoviments == null || dtMoviments.Rows.Count % 2 == 0 || dtSchedule == null || dtSchedule.Rows.Count == 0)
            {
                return;
            }
            DataRow last = dtMoviments.Rows[dtMoviments.Rows.Count - 1];
            string lastMove = last["movimentType"].ToString();
            if (lastMove != Oids.oidMovimentsTypeEntryWork && lastMove != Oids.oidMovimentsTypeEntryAfterBreak && lastMove != Oids.oidMovimentsTypeEntryExtraHours)
            {
                return;
            }
            DateTime exitHourDay = startDate.Date.Add(Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]).TimeOfDay);
            if (Convert.ToDateTime(last["date"]) < exitHourDay.AddHours(-1) && !IsDuplicatedMoviment(exitHourDay, idEmployee, false))
            {
                _logic.DbMethods.addMoviment(exitHourDay, idEmployee, Oids.oidMovimentsTypeExitWork, Oids.oidDevices, "", _logic.Parameters.UserAutentication.IdUser,
                                             "Saída automática de horário", "0", "", "", true, true, false, true, 0, true, "");
                Shared.Log.Info(Prefix + " Automatic schedule out movement added for employee (" + idEmployee + ")");
            }
        }

        /// <summary>Whether the work resume row is of a holiday.</summary>
        public bool GetHolidayFromWorkResume(DataRow drWorkResume, DateTime date, string idEmployee)
        {
            return Convert.ToBoolean(drWorkResume["isHoliday"]);
        }

        /// <summary>True when an approved vacation of the employee covers the date, with the days it spans.</summary>
        public bool isEmployeeOnVacations(string idEmployee, DateTime date, out int totalDaysVacations)
        {
            DataTable dt = _logic.DbMethods.GetEmployeeVacationsFromDate(idEmployee, date.Date, date.Date.AddDays(1).AddSeconds(-1));
            totalDaysVacations = dt.Rows.Count > 0
                ? (Convert.ToDateTime(dt.Rows[0]["endDate"]).Date - Convert.ToDateTime(dt.Rows[0]["startDate"]).Date).Days + 1
                : 0;
            return dt.Rows.Count > 0;
        }

        /// <summary>Whether a movement of the employee is stored at that time.</summary>
        public bool IsDuplicatedMoviment(DateTime date, string idEmployee, bool showMsgError)
        {
            bool duplicated = _logic.DbMethods.GetMovimentInDB(idEmployee, date).Rows.Count > 0;
            if (duplicated && showMsgError)
            {
                Shared.Log.Info(Prefix + " Movement of employee (" + idEmployee + ") at " + Utils.DateTimeToString(date) + " already stored");
            }
            return duplicated;
        }

        /// <summary>
        /// Writes the work resume of each day from startDate to stopDate of the employee idEmployee
        /// (of every idEmployees of dtEmployees when it is ""); with recalcMoviments the day's
        /// movements are typed again first.
        /// </summary>
        public void recalcData(DataTable dtEmployees, string idEmployee, DateTime startDate, DateTime stopDate, bool recalcMoviments,
                               bool showProgress)
        {
            List<string> employees = new List<string>();
            if (idEmployee != "")
            {
                employees.Add(idEmployee);
            }
            else
            {
                foreach (DataRow row in dtEmployees.Rows)
                {
                    employees.Add(row["idEmployees"].ToString());
                }
            }

            foreach (string id in employees)
            {
                for (DateTime day = startDate.Date; day <= stopDate.Date; day = day.AddDays(1))
                {
                    try
                    {
                        if (recalcMoviments)
                        {
                            ClassifyDay(id, day);
                        }
                        CalcDay(id, day);
                    }
                    catch (Exception ex)
                    {
                        Shared.Log.Error(Prefix + " Error recalculating employee (" + id + ") on " + day.ToString("yyyy-MM-dd") + ": " + ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// The work resume of one day: worked time from the entry/exit pairs; extra hours are the
        /// time worked after the scheduled exit (when the last exit passes its tolerance), or all
        /// of it on a day off, holiday or vacation; on a real schedule (not the default, not
        /// exempt) without absence, a first entry after the entry tolerance is late (also stored
        /// as a late absence) and no movement once the exit time has passed is a fault (also
        /// stored as a fault absence).
        /// </summary>
        private void CalcDay(string idEmployee, DateTime day)
        {
            DataTable dtSchedule;
            bool isTolerance;
            string description;
            int days;
            bool hasSchedule = HasEmployeeSchedule(idEmployee, day, out dtSchedule, out isTolerance, out isTolerance);
            bool isHoliday = VerifyHolidays(day, idEmployee, out isTolerance, out description);
            bool isOnVacations = isEmployeeOnVacations(idEmployee, day, out days);
            DataRow schedule = dtSchedule.Rows.Count > 0 ? dtSchedule.Rows[0] : null;
            DateTime startOfDay = schedule != null ? (DateTime)schedule["startOfDay"] : day.Date;
            DateTime endOfDay = startOfDay.AddDays(1).AddSeconds(-1);

            List<DateTime> dates = new List<DateTime>();
            foreach (DataRow row in _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startOfDay, endOfDay).Rows)
            {
                dates.Add(Convert.ToDateTime(row["date"]));
            }
            TimeSpan worked = TimeSpan.Zero;
            for (int i = 0; i + 1 < dates.Count; i += 2)
            {
                worked += dates[i + 1] - dates[i];
            }

            _logic.DbMethods.deleteEmployeeAbsencesByReason(idEmployee, startOfDay, endOfDay, Oids.oidReasonsLate);
            _logic.DbMethods.deleteEmployeeAbsencesByReason(idEmployee, startOfDay, endOfDay, Oids.oidReasonsFault);
            bool isOnAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, startOfDay, endOfDay, day, false, true, false).Rows.Count > 0;

            TimeSpan extra = worked;
            TimeSpan lateTime = TimeSpan.Zero;
            bool late = false;
            bool fault = false;
            if (hasSchedule && !isHoliday && !isOnVacations)
            {
                DateTime entry, exit;
                ScheduledHours(schedule, out entry, out exit);
                extra = TimeSpan.Zero;
                if (dates.Count > 1 && dates[dates.Count - 1] > exit.Add(Duration(schedule["stopExitHour"])))
                {
                    for (int i = 0; i + 1 < dates.Count; i += 2)
                    {
                        DateTime from = dates[i] > exit ? dates[i] : exit;
                        extra += dates[i + 1] > from ? dates[i + 1] - from : TimeSpan.Zero;
                    }
                }

                bool realSchedule = schedule["idSchedules"].ToString() != Oids.oidSchedules && !Convert.ToBoolean(schedule["isento"]);
                if (realSchedule && !isOnAbsences)
                {
                    if (dates.Count > 0 && dates[0] > entry.Add(Duration(schedule["stopEntryHour"])))
                    {
                        late = true;
                        lateTime = dates[0] - entry;
                        _logic.DbMethods.addAbsence(idEmployee, Oids.oidReasonsLate, entry, dates[0], "");
                    }
                    else if (dates.Count == 0 && DateTime.Now > exit)
                    {
                        fault = true;
                        _logic.DbMethods.addAbsence(idEmployee, Oids.oidReasonsFault, entry, exit, "");
                    }
                }
            }

            _logic.DbMethods.saveWorkResume(idEmployee, day, schedule != null ? schedule["idSchedules"].ToString() : "",
                                            hasSchedule ? Duration(schedule["minWorkHours"]) : TimeSpan.Zero, worked - extra, extra, late, lateTime, fault,
                                            isOnAbsences || fault, isOnVacations, isHoliday,
                                            schedule != null && Convert.ToBoolean(schedule["weekSchedule"]),
                                            schedule != null && Convert.ToBoolean(schedule["isento"]), dates.Count);
        }

        /// <summary>
        /// Types the day's movements that were not classified by hand by their place in the day:
        /// on a worked day entry, then exit for break and entry after break for each break of the
        /// schedule, then exit; after those (and on a day off or holiday) extra hours entries and
        /// exits in turn.
        /// </summary>
        private void ClassifyDay(string idEmployee, DateTime day)
        {
            DataTable dtSchedule;
            bool isTolerance;
            string description;
            bool worked = HasEmployeeSchedule(idEmployee, day, out dtSchedule, out isTolerance, out isTolerance) && !VerifyHolidays(day, idEmployee, out isTolerance, out description);
            DateTime startOfDay = dtSchedule.Rows.Count > 0 ? (DateTime)dtSchedule.Rows[0]["startOfDay"] : day.Date;
            int exitPosition = worked ? 2 * _logic.DbMethods.getSchedulesBreaks(dtSchedule.Rows[0]["idSchedules"].ToString()).Rows.Count + 1 : -1;

            DataTable dtMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startOfDay, startOfDay.AddDays(1).AddSeconds(-1));
            for (int i = 0; i < dtMoviments.Rows.Count; i++)
            {
                string idMovimentsType;
                if (i == 0 && worked)
                {
                    idMovimentsType = Oids.oidMovimentsTypeEntryWork;
                }
                else if (i < exitPosition)
                {
                    idMovimentsType = i % 2 == 1 ? Oids.oidMovimentsTypeExitBreak : Oids.oidMovimentsTypeEntryAfterBreak;
                }
                else if (i == exitPosition)
                {
                    idMovimentsType = Oids.oidMovimentsTypeExitWork;
                }
                else
                {
                    idMovimentsType = (i - exitPosition) % 2 == 1 ? Oids.oidMovimentsTypeEntryExtraHours : Oids.oidMovimentsTypeExitExtraHours;
                }

                DataRow row = dtMoviments.Rows[i];
                if (!Convert.ToBoolean(row["manualyClassified"]) && row["movimentType"].ToString() != idMovimentsType)
                {
                    _logic.DbMethods.updateMovimentType(row["idMoviments"].ToString(), idMovimentsType);
                }
            }
        }

        /// <summary>Task stop when the employee's last task movement of the day started this task; task start otherwise.</summary>
        private string TaskMovimentType(string idEmployee, DateTime date, string workCode)
        {
            DataRow lastTask = null;
            foreach (DataRow row in _logic.DbMethods.GetMovimentsFromIntervalByEmp(new List<string> { idEmployee }, date.Date, date.AddSeconds(-1)).Rows)
            {
                lastTask = Convert.ToBoolean(row["isTask"]) ? row : lastTask;
            }
            bool started = lastTask != null && lastTask["movimentType"].ToString() == Oids.oidMovimentsTypeTaskStart && lastTask["workCode"].ToString() == workCode;
            return started ? Oids.oidMovimentsTypeTaskStop : Oids.oidMovimentsTypeTaskStart;
        }

        /// <summary>The date of the workday the time belongs to (the day whose window holds it).</summary>
        private DateTime WorkdayOf(string idEmployee, DateTime date)
        {
            DataTable dtSchedule;
            bool isTolerance;
            HasEmployeeSchedule(idEmployee, date.Date, out dtSchedule, out isTolerance, out isTolerance);
            DateTime startOfDay = dtSchedule.Rows.Count > 0 ? (DateTime)dtSchedule.Rows[0]["startOfDay"] : date.Date;
            if (date < startOfDay)
            {
                return date.Date.AddDays(-1);
            }
            return date > startOfDay.AddDays(1).AddSeconds(-1) ? date.Date.AddDays(1) : date.Date;
        }

        /// <summary>The scheduled entry (the first at its hour from the start of the workday) and exit (the first at its hour after the entry).</summary>
        private static void ScheduledHours(DataRow schedule, out DateTime entry, out DateTime exit)
        {
            entry = At((DateTime)schedule["startOfDay"], schedule["entryHour"]);
            exit = At(entry, schedule["exitHour"]);
        }

        /// <summary>The first moment from 'from' on whose time of day is the time's.</summary>
        private static DateTime At(DateTime from, object time)
        {
            DateTime result = from.Date.Add(Convert.ToDateTime(time).TimeOfDay);
            return result < from ? result.AddDays(1) : result;
        }

        /// <summary>A duration stored as a time of day (zero when null).</summary>
        private static TimeSpan Duration(object value)
        {
            return value == DBNull.Value ? TimeSpan.Zero : Convert.ToDateTime(value).TimeOfDay;
        }
    }
}
