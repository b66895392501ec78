using System;
using System.Collections.Generic;
using System.Data;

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
        }

        public void calcStatistics()
        {
            throw new NotImplementedException();
        }

        public bool VerifyHolidays(DateTime date, string idEmployee, out bool isTolerance, out string holidayDescription)
        {
            throw new NotImplementedException();
        }

        public bool HasEmployeeSchedule(string idEmployee, DateTime date, out DataTable dtSchedule, out bool isTolerance, out bool isValidTolerance)
        {
            throw new NotImplementedException();
        }

        public bool NewMoviment(string idDevice, int verifyType, DateTime date, int employeeNumber, int inoutMode, bool showMsgError,
                                string workCode, bool deleteFile, int tnaEvent, string sourcePosID, string sourcePosName)
        {
            throw new NotImplementedException();
        }

        public void CheckMovementsParameters(string idEmployee, string workCode, DateTime date, string idDevice, string latitude,
                                             string longitude, DataTable dtSchedule, bool recalcData)
        {
            throw new NotImplementedException();
        }

        public void verifyAutomaticInsOuts(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public void processTaskMoviments()
        {
            throw new NotImplementedException();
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

        public void automaticCloseDays(string idEmployee, DateTime evalDate, DataTable dtMoviments, DataTable dtSchedule,
                                       DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        public bool GetHolidayFromWorkResume(DataRow drWorkResume, DateTime date, string idEmployee)
        {
            throw new NotImplementedException();
        }

        public bool isEmployeeOnVacations(string idEmployee, DateTime date, out int totalDaysVacations)
        {
            throw new NotImplementedException();
        }

        public bool IsDuplicatedMoviment(DateTime date, string idEmployee, bool showMsgError)
        {
            throw new NotImplementedException();
        }

        public void recalcData(DataTable dtEmployees, string idEmployee, DateTime startDate, DateTime stopDate, bool recalcMoviments,
                               bool showProgress)
        {
            throw new NotImplementedException();
        }
    }
}
