/*
 * Builds export files of attendance data for three external formats from the employees passed in.
 * The Renova export lists movements with each employee's card number, the Primavera export lists
 * extra hours and absences as hour lines, and the InfosMULTI export writes fixed-width punch
 * records. Each method fills an in-memory table or record list from `_logic.DbMethods` queries for
 * a date window and hands it to a writer. Each method catches every exception, logs it with the
 * client id in cloud mode, and returns false; it returns true once the file has been written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Data;
using System.Diagnostics;
using log4net;
using time.track.logic;
using time.track.utils;
using System.IO;
using System.ServiceProcess;
using System.Net.Mail;
using System.Web.Services.Protocols;
using System.Web;
using System.Web.Services;
using RestSharp;
using Newtonsoft.Json;

namespace time.track
{
    partial class timetrackService
    {
        /// <summary>
        /// Static, so shared by every `timetrackService` instance in the process.
        /// </summary>
        private static bool isImportingMoviments = false;
        private static IList<RestResponseCookie> cookies = null;

        #region Out Renova 

        /// <summary>
        /// For each employee, every movement becomes one row with device, 12-digit card number,
        /// entry/exit code, yyMMdd date and HHmmss time; all rows go to one file named
        /// `NameFileRenova` in `folderRenovaExport`.
        /// </summary>
        private bool ProcessOutRenovaFiles(string folderRenovaExport, int daysBack, DataTable dtEmployees)
        {
            
            try
            {
                DataTable dtAux = new DataTable();
                dtAux.Columns.Add("device", typeof(String));
                dtAux.Columns.Add("card", typeof(String));
                dtAux.Columns.Add("entryExit", typeof(String));
                dtAux.Columns.Add("date", typeof(String));
                dtAux.Columns.Add("time", typeof(String));

                // The window starts at 03:00 on the day `daysBack` days ago and ends `daysBack`
                // days later minus one second. With `daysBack` = 2 it runs from 03:00 two days ago
                // to 02:59:59 today.
                DateTime dateEnd = DateTime.Now.AddDays(-daysBack);

                DateTime dateBegin = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, 3, 0, 0);

                DateTime dateEndTemp = dateBegin.AddDays(daysBack).AddSeconds(-1);

                for (int i = 0; i < dtEmployees.Rows.Count; i++)
                {
                    string idEmployee = dtEmployees.Rows[i]["idEmployees"].ToString();
                    DataTable dtMoviments;
                    // In this mode the end of the window is ignored; movements are selected by
                    // creation time from 07:00 `daysBack` days ago.
                    if (MovimentsByCreatedAt)
                    {
                        DateTime startDate = DateTime.Now.AddDays(-daysBack);
                        startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 7, 0, 0);
                        dtMoviments = renova.getMovimentsByCreatedDate(idEmployee, startDate);

                    }
                    else
                        dtMoviments = renova.getMoviments(idEmployee, dateBegin, dateEndTemp);
                        for (int j = 0; j < dtMoviments.Rows.Count; j++)
                    {
                        dtAux.Rows.Add();
                        dtAux.Rows[dtAux.Rows.Count-1]["device"] = dtMoviments.Rows[j]["codeDevice"].ToString();

                        string employeeCardNumber = "";
                        // The card is looked up again for every movement row. Only the first card
                        // row is used, and a stored number of "-1" or a failed read leaves the
                        // card empty.
                        DataTable dtRfidCards = this._logic.DbMethods.GetEmployeeRfidCards(idEmployee,true);
                        if (dtRfidCards.Rows.Count > 0)
                        {
                            try
                            {
                                if (dtRfidCards.Rows[0]["number"].ToString() != "-1")
                                {
                                    employeeCardNumber = dtRfidCards.Rows[0]["number"].ToString();
                                }   
                            }
                            catch (Exception)
                            {
                                employeeCardNumber = "";
                            }
                            
                            
                        }
                        // Reverses the byte order of the card number. For example, 305419896 is
                        // hex 12345678; taking two hex digits at a time from the end gives
                        // "78563412", which parses back to 2018915346. An odd digit count gets a
                        // leading zero, so "abc" becomes "bc0a". A non-numeric card makes
                        // `long.Parse` throw, which aborts the whole export.
                        if(employeeCardNumber!="" && this.ConvertCardRenova == true)
                        {
                            long number = long.Parse(employeeCardNumber);
                            string hex = number.ToString("x");
                            string reversedHex = "";
                            while (hex.Length > 0)
                            {
                                if(hex.Length==1)
                                    hex = "0"+hex;                                
                                reversedHex += hex.Substring(hex.Length - 2, 2);
                                hex = hex.Substring(0, hex.Length - 2);
                            }
                            employeeCardNumber = long.Parse(reversedHex,NumberStyles.HexNumber).ToString();
                        }
                        // Left-pads to at least 12 digits, e.g. "2018915346" becomes
                        // "002018915346"; longer numbers are left as they are.
                        while (employeeCardNumber.Length < 12)
                            employeeCardNumber = "0" + employeeCardNumber;

                        dtAux.Rows[dtAux.Rows.Count - 1]["card"] = employeeCardNumber;
                        dtAux.Rows[dtAux.Rows.Count - 1]["entryExit"] = dtMoviments.Rows[j]["movimentTypeRenova"].ToString();
                        dtAux.Rows[dtAux.Rows.Count - 1]["date"] = Convert.ToDateTime(dtMoviments.Rows[j]["date"]).ToString("yyMMdd");
                        dtAux.Rows[dtAux.Rows.Count - 1]["time"] = Convert.ToDateTime(dtMoviments.Rows[j]["date"]).ToString("HHmmss");
                    }
                }
                time.track.utils.Shared.Log.Debug((UseCloud ? ClientId:"")+" Generate file of moviments");
                // The path is built with a backslash separator; the writer receives every row
                // collected across all employees.
                renova.generateFileRenova(folderRenovaExport +"\\"+ NameFileRenova, dtAux);
                return true;
            }
            catch (Exception e)
            {
                time.track.utils.Shared.Log.Error((UseCloud?ClientId:"")+" Error processing Out Files", e);
                return false;
            }
        }

        #endregion

        #region Out Primavera 

        /// <summary>
        /// Builds Primavera lines per employee: "H" lines for extra hours, and "F" lines for
        /// absences and for vacation days. Each line carries the RH employee number, date, code,
        /// duration in hours with a comma decimal, and meal-allowance flag. Rows with a blank RH
        /// number are skipped.
        /// </summary>
        private bool ProcessPrimaveraFiles(int daysBack, DataTable dtEmployees)
        {
            bool isValidTolerance = false, isHolidayTolerance = false;
            string holidayName = null;
            try
            {
                DataTable dtAux = new DataTable();
                dtAux.Columns.Add("HorasFaltas", typeof(String));
                dtAux.Columns.Add("Funcionario", typeof(String));
                dtAux.Columns.Add("Data", typeof(String));
                dtAux.Columns.Add("Codigo", typeof(String));
                dtAux.Columns.Add("Duracao", typeof(String));
                dtAux.Columns.Add("Horas", typeof(String));
                dtAux.Columns.Add("Subs.Alimentacao", typeof(String));
                dtAux.Columns.Add("Subs.Turno", typeof(String));
                dtAux.Columns.Add("ExcluiEstatisticas", typeof(String));
                dtAux.Columns.Add("ExcluiProcessamento", typeof(String));


                // The window runs from midnight `daysBack` days ago to one second before midnight
                // today; with `daysBack` = 1 that is the whole of yesterday.
                DateTime dtNow = DateTime.Now.AddDays(-daysBack);
                DateTime dateBegin = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);
                DateTime dateEndTemp = dateBegin.AddDays(daysBack).AddSeconds(-1);
                for (int i = 0; i < dtEmployees.Rows.Count; i++)
                {
                    int alim = 0;
                    string idEmployee = dtEmployees.Rows[i]["idEmployees"].ToString();
                    DataTable dtExtraHours = this._logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, dateBegin, dateEndTemp).Tables[0];
                    DataTable dt;

                    #region Extra hours
                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {
                        for (int j = 0; j < dtExtraHours.Rows.Count; j++)
                        {
                            if (dtExtraHours.Rows[j]["rhEmployeeNumber"].ToString().Trim() == string.Empty) continue;
                            dtAux.Rows.Add();
                            dtAux.Rows[dtAux.Rows.Count - 1]["HorasFaltas"] = "H";
                            dtAux.Rows[dtAux.Rows.Count - 1]["Funcionario"] = dtExtraHours.Rows[j]["rhEmployeeNumber"];
                            dtAux.Rows[dtAux.Rows.Count - 1]["Data"] = dtExtraHours.Rows[j]["date"];
                            dtAux.Rows[dtAux.Rows.Count - 1]["Codigo"] = dtExtraHours.Rows[j]["code"];
                            // Extra hours are copied with the stored quantity as duration and no
                            // meal allowance.
                            dtAux.Rows[dtAux.Rows.Count - 1]["Duracao"] = dtExtraHours.Rows[j]["quantity"].ToString();
                            dtAux.Rows[dtAux.Rows.Count - 1]["Horas"] = "1";
                            dtAux.Rows[dtAux.Rows.Count - 1]["Subs.Alimentacao"] = "0";
                            dtAux.Rows[dtAux.Rows.Count - 1]["Subs.Turno"] = "0";
                            dtAux.Rows[dtAux.Rows.Count - 1]["ExcluiEstatisticas"] = "0";
                            dtAux.Rows[dtAux.Rows.Count - 1]["ExcluiProcessamento"] = "0";
                        }
                    }

                    #endregion
                    #region Absences all
                    dt = this._logic.DbMethods.GetEmployeeDatePeriodAbsencesAll(idEmployee, dateBegin, dateEndTemp,true);
                    if (dt != null && dt.Rows.Count>0)
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            for (int j = 0; j < dt.Rows.Count; j++)
                            {
                                if (dt.Rows[j]["rhEmployeeNumber"].ToString().Trim() == string.Empty) continue;
                                dtAux.Rows.Add();
                                dtAux.Rows[dtAux.Rows.Count - 1]["HorasFaltas"] = "F";
                                dtAux.Rows[dtAux.Rows.Count - 1]["Funcionario"] = dt.Rows[j]["rhEmployeeNumber"];
                                dtAux.Rows[dtAux.Rows.Count - 1]["Data"] = dt.Rows[j]["endDate"];
                                dtAux.Rows[dtAux.Rows.Count - 1]["Codigo"] = dt.Rows[j]["codeReason"];
                                // Hours and minutes become decimal hours rounded to two places,
                                // e.g. 7 h 30 min gives 7.5, written "7,5". If the current culture
                                // already prints a comma, the `Replace` has no effect.
                                TimeSpan ts = new TimeSpan(Convert.ToInt32(dt.Rows[j]["hours"]), Convert.ToInt32(dt.Rows[j]["minutes"]), 0);
                                double totalHours = ts.TotalHours;
                                totalHours = Math.Round(totalHours, 2);
                                dtAux.Rows[dtAux.Rows.Count - 1]["Duracao"] = totalHours.ToString().Replace('.', ',');
                                dtAux.Rows[dtAux.Rows.Count - 1]["Horas"] = "1";
                                // Only the whole-hours column decides the meal flag: 8 h 0 min
                                // gives 1, 7 h 59 min gives 0.
                                if (Convert.ToInt32(dt.Rows[j]["hours"].ToString()) >= 8)
                                    alim = 1;
                                else
                                    alim = 0;

                                dtAux.Rows[dtAux.Rows.Count - 1]["Subs.Alimentacao"] = alim.ToString();
                                dtAux.Rows[dtAux.Rows.Count - 1]["Subs.Turno"] = "0";
                                dtAux.Rows[dtAux.Rows.Count - 1]["ExcluiEstatisticas"] = "0";
                                dtAux.Rows[dtAux.Rows.Count - 1]["ExcluiProcessamento"] = "0";
                            }
                        }
                    }
                    #endregion
                    #region Absences Vacations dias uteis
                    //FALTAS VACÕES e vai dias a dias e so calcula para dias uteis

                    dt = this._logic.DbMethods.getEmployeeVacationsByPeriodToPrimavera(idEmployee, dateBegin, dateEndTemp);
                    // Each vacation row yields at most one line, dated by its start date. Nothing
                    // is written for a start date that has no schedule, is a holiday, or falls on
                    // Saturday or Sunday.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            if (dt.Rows[j]["rhEmployeeNumber"].ToString().Trim() == string.Empty) continue;

                            DateTime startDate = Convert.ToDateTime(dt.Rows[j]["startDate"]);
                            double numberDays = Convert.ToDouble(dt.Rows[j]["numberDays"]);
                            DataTable dtSchedule = new DataTable();
                            bool isTolerance = false;
                            // The date is skipped if the employee has no schedule on that day.
                            // When a schedule exists, dtSchedule is filled and its first row supplies
                            // minWorkHours below.
                            if (!this._logic.Core.HasEmployeeSchedule(idEmployee, startDate, out dtSchedule, out isTolerance, out isValidTolerance))
                                continue;
                            if (this._logic.Core.VerifyHolidays(startDate, idEmployee, out isHolidayTolerance, out holidayName))
                                continue;
                            if (startDate.DayOfWeek.ToString().Equals("Saturday") || startDate.DayOfWeek.ToString().Equals("Sunday"))
                                continue;

                            dtAux.Rows.Add();

                            dtAux.Rows[dtAux.Rows.Count - 1]["HorasFaltas"] = "F";
                            dtAux.Rows[dtAux.Rows.Count - 1]["Funcionario"] = dt.Rows[j]["rhEmployeeNumber"];
                            // `ToString()` with no format writes the full date and time in the
                            // current culture.
                            dtAux.Rows[dtAux.Rows.Count - 1]["Data"] = startDate.ToString();
                            dtAux.Rows[dtAux.Rows.Count - 1]["Codigo"] = "F50";
                            // The schedule's `minWorkHours` time of day is the day's length; 08:00
                            // gives 8 hours.
                            DateTime dtMinHours = Convert.ToDateTime(dtSchedule.Rows[0]["minWorkHours"]);
                            TimeSpan ts = new TimeSpan(dtMinHours.Hour, dtMinHours.Minute, dtMinHours.Second);
                            double totalHours;
                            totalHours = ts.TotalHours;
                            // A fractional day count halves the duration, e.g. 8 hours for 0.5
                            // days gives 4, which then sets no meal allowance.
                            if (numberDays < 1)
                                totalHours = totalHours / 2;
                            totalHours = Math.Round(totalHours, 2);
                            dtAux.Rows[dtAux.Rows.Count - 1]["Duracao"] = totalHours.ToString().Replace('.', ',');

                            dtAux.Rows[dtAux.Rows.Count - 1]["Horas"] = "1";
                            // The meal flag here is set only when the line's duration is 8 hours or
                            // more.
                            if (totalHours >= 8)
                                alim = 1;
                            else
                                alim = 0;

                            dtAux.Rows[dtAux.Rows.Count - 1]["Subs.Alimentacao"] = alim.ToString();
                            dtAux.Rows[dtAux.Rows.Count - 1]["Subs.Turno"] = "0";
                            dtAux.Rows[dtAux.Rows.Count - 1]["ExcluiEstatisticas"] = "0";
                            dtAux.Rows[dtAux.Rows.Count - 1]["ExcluiProcessamento"] = "0";
                            
                        }
                    }
                    #endregion
                }
                time.track.utils.Shared.Log.Debug((UseCloud ? ClientId : "") + " Generate file of moviments");
                // All employees' lines are written in one call to the file named by
                // `PrimaveraFilename` in `PrimaveraFolderLocation`.
                primavera.generateFile(dtAux, PrimaveraFilename, PrimaveraFolderLocation,"");
                
                return true;
            }
            catch (Exception e)
            {
                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing Out Files", e);
                return false;
            }
        }

        #endregion

        #region Out InfosMULTI InfosMULTIMAPS

        /// <summary>
        /// Writes one fixed-width line per movement of the given employees whose creation time lies
        /// in the interval. Returns false if the query yields null, and false after logging on any
        /// exception.
        /// </summary>
        private bool ProcessInfosMULTIFiles(DateTime startDate, DateTime endDate,string companyCode, DataTable dtEmployees, string fileName)
        {
            StreamWriter file = null;
            try
            {
                DateTime dt = DateTime.Now;
                
                // Date tokens in the name are replaced case-sensitively, so
                // "mov_yyyyMMdd_HHmmss.txt" gets the current year, month, day, hour, minute and
                // second. "MM" is month and "mm" is minute.
                fileName = fileName.Replace("yyyy", dt.ToString("yyyy")).Replace("MM", dt.ToString("MM")).Replace("dd", dt.ToString("dd"))
                                   .Replace("HH", dt.ToString("HH")).Replace("mm", dt.ToString("mm")).Replace("ss", dt.ToString("ss"));

                
                List<string> employeesIds = new List<string>();
                foreach(DataRow dr in dtEmployees.Rows)
                {
                    employeesIds.Add(dr["idEmployees"].ToString());
                }
                
                DataTable dtMoviments = this._logic.DbMethods.GetMovimentsFromIntervalByCreatedAt(employeesIds, startDate, endDate);
                if (dtMoviments == null) return false;

                // A name with no backslash is placed in `InfosMULTIFolderLocation`; any name
                // containing one is used as given.
                if (!fileName.Contains(@"\"))
                { 
                    fileName = InfosMULTIFolderLocation + @"\" + fileName;
                }
                // `CreateText` overwrites an existing file of the same name.
                file = File.CreateText(fileName);

                StringBuilder sb = new StringBuilder();
                for(int i= 0 ;i < dtMoviments.Rows.Count;i++)
                {
                    sb.Append("@");
                    // The first character of the device number is shifted up by 16 code points, so
                    // '1' (49) becomes 'A' (65). An empty device number throws here, which ends in
                    // the catch.
                    char ch = dtMoviments.Rows[i]["deviceNumber"].ToString()[0];
                    int charCode = Convert.ToInt32(ch);
                    charCode = charCode + 16;
                    ch = Convert.ToChar(charCode);
                    sb.Append(ch);
                    sb.Append("0");

                    string movimentType = dtMoviments.Rows[i]["movimentType"].ToString(); 
                    // The three entry movement types write "B1"; every other type, exits included,
                    // writes "B2".
                    if ((movimentType == Oids.oidMovimentsTypeEntryWork) ||
                        (movimentType == Oids.oidMovimentsTypeEntryAfterBreak) ||
                        (movimentType == Oids.oidMovimentsTypeEntryExtraHours))
                    {
                        sb.Append("B1");
                    }
                    else
                    {
                        sb.Append("B2");
                    }    
                    
                    sb.Append("1");

                    DateTime movimentDate = Convert.ToDateTime(dtMoviments.Rows[i]["date"]);
                    // The date and time are written as yyMMddHHmm without seconds, followed by a
                    // "0" and six zeros.
                    sb.Append(String.Format("{0:yy}", movimentDate));
                    sb.Append(String.Format("{0:MM}", movimentDate));
                    sb.Append(String.Format("{0:dd}", movimentDate));
                    sb.Append(String.Format("{0:HH}", movimentDate));
                    sb.Append(String.Format("{0:mm}", movimentDate));
                    sb.Append("0");
                    sb.Append("000000");
                    // The company code is cut or left-padded to exactly two characters: "123"
                    // becomes "12" and "7" becomes "07".
                    string companyCodeTemp = companyCode;
                    if (companyCodeTemp.Length>2)
                        companyCodeTemp = companyCodeTemp.Substring(0, 2);
                    while (companyCodeTemp.Length < 2)
                        companyCodeTemp = "0" + companyCodeTemp;
                    sb.Append(companyCodeTemp);

                    // The employee number is written with at least five digits, e.g. 42 as
                    // "00042"; longer numbers are written in full.
                    int employeeNumber = Convert.ToInt32(dtMoviments.Rows[i]["number"]);
                    sb.Append(employeeNumber.ToString("#00000"));

                    file.WriteLine(sb);

                    // A new builder per movement keeps each line separate.
                    sb = new StringBuilder("");
                }
                if(dtMoviments!=null)
                    dtMoviments.Dispose();
                if(file!=null)
                    file.Close();
                
                return true;
            }
            catch (Exception e)
            {
                if (file != null)
                    file.Close();
                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing Out Files", e);
                return false;
            }
        }

        #endregion
    }
}
