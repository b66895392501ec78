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

        public void CalcVacationsResume(string idEmployee, int year)
        {
            throw new NotImplementedException();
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
