using System;
using System.Linq;
using System.Data;
using time.track.logic;
using time.track.utils;
using System.Diagnostics;
using Data;

namespace time.track
{
#if LINUX
    class timetrackService
#else
    partial class timetrackService : System.ServiceProcess.ServiceBase
#endif
    {
        private void processAlerts(DataTable dtAlerts)
        {
            try
            {
                DateTime now = DateTime.Now;
                DateTime dtBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);
                DateTime dtPackageSentMessageDate = DateTime.Now;

                for (int i = 0; i < dtAlerts.Rows.Count; i++)
                {
                    string idAlertType = dtAlerts.Rows[i]["idAlertType"].ToString();
                    bool needToExecute = true;

                    if (idAlertType == Oids.oidAlertsTypeDocumentsEnding ||
                        idAlertType == Oids.oidAlertsTypePackageHoursAvailable ||
                        idAlertType == Oids.oidAlertsTypeReportsAvailaible ||
                        idAlertType == Oids.oidAlertsTypeDocumentsNotFilled ||
                        idAlertType == Oids.oidAlertsTypeInfoOfSchedule)
                    {
                        needToExecute = this.needToExecute(dtAlerts.Rows[i], now);
                    }

                    if (needToExecute)
                    {
                        string idEmployee = dtAlerts.Rows[i]["idEmployees"].ToString();
                        DateTime eval_date = DateTime.Now.AddDays(-1);

                        if (idAlertType == Oids.oidAlertsTypeApprovedRejectedInfo)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeConsecutiveFaults)
                        {
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    DateTime dtLimitedDate = DateTime.Now.AddDays(-1);
                                    dtLimitedDate = dtLimitedDate.AddDays(-30);
                                    dtLimitedDate = new DateTime(dtLimitedDate.Year, dtLimitedDate.Month, dtLimitedDate.Day, 0, 0, 0);
                                    DateTime dtLimitedDateTime = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);

                                    DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(dtLimitedDate, dtLimitedDateTime, idEmployee, "", false, false, false, false, false);
                                    int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                    int iCountFaults = 0;
                                    for (int k = dtWorkResume.Rows.Count - 1; k >= 0; k--)
                                    {
                                        if (Convert.ToBoolean(dtWorkResume.Rows[k]["fault"]) == true)
                                        {
                                            iCountFaults++;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    if (iCountFaults >= properties)
                                    {
                                        needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), "", "", "", false, false, "", true, "");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ConsecutiveFaults, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                                }
                                DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);
                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                            }
                        }
                        else if (idAlertType == Oids.oidAlertsTypeConsecutivesLates)
                        {
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    DateTime dtLimitedDate = DateTime.Now.AddDays(-1);
                                    dtLimitedDate = dtLimitedDate.AddDays(-30);
                                    dtLimitedDate = new DateTime(dtLimitedDate.Year, dtLimitedDate.Month, dtLimitedDate.Day, 0, 0, 0);
                                    DateTime dtLimitedDateTime = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);

                                    DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(dtLimitedDate, dtLimitedDateTime, idEmployee, "", false, false, false, false, false);

                                    int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);

                                    int iCountLates = 0;
                                    for (int k = dtWorkResume.Rows.Count - 1; k >= 0; k--)
                                    {
                                        if (Convert.ToBoolean(dtWorkResume.Rows[k]["late"]) == true)
                                        {
                                            iCountLates++;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    if (iCountLates >= properties)
                                    {
                                        needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), "", iCountLates.ToString(), "", false, false, "", true, "");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ConsecutiveLates, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                                }
                                DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                            }

                        }
                        else if (idAlertType == Oids.oidAlertsTypeDayExtraHours)
                        {
                            try
                            {
                                DateTime dtIniDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 00, 00, 00);
                                DateTime dtEndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                                dtIniDate = dtIniDate.AddDays(-1);
                                dtEndDate = dtEndDate.AddDays(-1);

                                int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DataTable dtExtraHours = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, dtIniDate, dtEndDate).Tables[0];
                                int days = 0;
                                if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                                {
                                    double hours = 0;
                                    for (int k = 0; k < dtExtraHours.Rows.Count; k++)
                                    {
                                        days++;
                                        hours += Convert.ToDouble(dtExtraHours.Rows[k]["quantity"]);
                                    }
                                    if (hours > properties)
                                    {
                                        needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), hours.ToString(), days.ToString(), "", false, false, "", true, "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert DayExtraHours, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeDocumentsEnding)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Documents");
                            try
                            {
                                string allProperties = dtAlerts.Rows[i]["properties"].ToString();
                                string types = "";
                                int time = 0;
                                string[] spliter = allProperties.Split(':');
                                if (spliter.Length > 1)
                                {
                                    string[] timeParts = spliter[0].Split('=');
                                    if (timeParts.Length > 1)
                                    {
                                        time = Convert.ToInt32(timeParts[1]);
                                    }
                                    types = spliter[1];
                                }

                                if (types != "")
                                {
                                    DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployee, true);
                                    if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                    {
                                        DateTime dateLimited = DateTime.Now.Date.AddDays(time);

                                        if (types.Contains("1"))
                                        {
                                            DataTable dtContracts = _logic.DbMethods.GetEmployeeContracts(idEmployee);
                                            if (dtContracts != null && dtContracts.Rows.Count > 0)
                                            {
                                                if (Convert.ToDateTime(dtContracts.Rows[dtContracts.Rows.Count - 1]["endDate"]).Date == dateLimited.Date)
                                                {
                                                    needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                }
                                            }
                                        }
                                        if (types.Contains("2"))
                                        {
                                            DataTable dtSkills = _logic.DbMethods.GetEmployeeSkills(idEmployee);
                                            if (dtSkills != null && dtSkills.Rows.Count > 0)
                                            {
                                                for (int k = 0; k < dtSkills.Rows.Count; k++)
                                                {
                                                    if (Convert.ToDateTime(dtSkills.Rows[k]["dateEnd"]).Date == dateLimited.Date)
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (types.Contains("3"))
                                        {
                                            DataTable dtCareers = _logic.DbMethods.GetEmployeeCareerFunction(idEmployee);
                                            if (dtCareers != null && dtCareers.Rows.Count > 0)
                                            {
                                                if (Convert.ToDateTime(dtCareers.Rows[dtCareers.Rows.Count - 1]["endDate"]).Date == dateLimited.Date)
                                                {
                                                    needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                }
                                            }
                                        }
                                        if (types.Contains("4"))
                                        {
                                            DataTable dtAptitude = _logic.DbMethods.getAllAptitudeExamsEmployee(idEmployee);
                                            if (dtAptitude != null && dtAptitude.Rows.Count > 0)
                                            {
                                                for (int k = 0; k < dtAptitude.Rows.Count; k++)
                                                {
                                                    if (Convert.ToDateTime(dtAptitude.Rows[k]["expirationDate"]).Date == dateLimited.Date)
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                    }
                                                }
                                            }
                                        }
                                        if (types.Contains("5"))
                                        {
                                            DataTable dtOpSkills = _logic.DbMethods.GetEmployeeOperationalSkills(idEmployee);
                                            if (dtOpSkills != null && dtOpSkills.Rows.Count > 0)
                                            {
                                                for (int k = 0; k < dtOpSkills.Rows.Count; k++)
                                                {
                                                    if (Convert.ToDateTime(dtOpSkills.Rows[k]["dateEnd"]).Date == dateLimited.Date)
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                    }
                                                }
                                            }
                                        }
                                        if (types.Contains("6"))
                                        {
                                            if (Convert.ToDateTime(dtEmployee.Rows[0]["identityTicketDate"]).Date == dateLimited.Date)
                                            {
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                            }
                                        }
                                        if (types.Contains("7"))
                                        {
                                            DataTable dtDocuments = _logic.DbMethods.GetEmployeeDocuments(idEmployee);
                                            if (dtDocuments != null && dtDocuments.Rows.Count > 0)
                                            {
                                                for (int k = 0; k < dtDocuments.Rows.Count; k++)
                                                {
                                                    if (Convert.ToDateTime(dtDocuments.Rows[k]["expirationDate"]).Date == dateLimited.Date)
                                                    {
                                                        needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert DocumentsEnding, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeEmployeesVacationsFaults)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeLateLimite)
                        {
                            try
                            {
                                DateTime dtIniDate = new DateTime(eval_date.Year, eval_date.Month, 1, 00, 00, 00);
                                DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);

                                int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(dtIniDate, dtEndDate, idEmployee, "", false, false, false, false, false);
                                int minutes = 0;
                                int days = 0;

                                for (int t = 0; t < dtWorkResume.Rows.Count; t++)
                                {
                                    if (Convert.ToBoolean(dtWorkResume.Rows[t]["late"]) == true)
                                    {
                                        days++;
                                        DateTime lateTime = Convert.ToDateTime(dtWorkResume.Rows[t]["lateTime"]);
                                        minutes += (lateTime.Hour * 60);
                                        minutes += lateTime.Minute;
                                    }
                                }
                                if (minutes > properties)
                                {
                                    double hours = Math.Round((minutes / 60.0), 2);
                                    needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), hours.ToString(), days.ToString(), "", false, false, "", true, "");
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert LateLimite, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeMonthExtraHours)
                        {
                            try
                            {
                                DateTime dtIniDate = new DateTime(eval_date.Year, eval_date.Month, 1, 00, 00, 00);
                                DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);
                                int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DataTable dtExtraHours = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, dtIniDate, dtEndDate).Tables[0];
                                int days = 0;
                                if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                                {
                                    double hours = 0;
                                    for (int k = 0; k < dtExtraHours.Rows.Count; k++)
                                    {
                                        days++;
                                        hours += Convert.ToDouble(dtExtraHours.Rows[k]["quantity"]);
                                    }
                                    if (hours > properties)
                                    {
                                        needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), hours.ToString(), days.ToString(), "", false, false, "", true, "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthExtraHours, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeMonthFaults)
                        {
                            try
                            {
                                DateTime dtIniDate = new DateTime(eval_date.Year, eval_date.Month, 1, 00, 00, 00);
                                DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);
                                int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DataTable dtFaults = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, dtIniDate, dtEndDate, Oids.oidReasonsFault);
                                if (dtFaults != null && dtFaults.Rows.Count > properties)
                                {
                                    needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), "", dtFaults.Rows.Count.ToString(), "", false, false, "", true, "");
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthFaults, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypePackageHoursAvailable)
                        {
                            try
                            {
                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert PackageHoursAvailable, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeReportsAvailaible)
                        {
                            try
                            {
                                if (dtAlerts.Rows[i]["properties"].ToString().Contains("5"))
                                {
                                    _dtAccessReport.Rows.Add(new object[] { idEmployee,
                                                            dtAlerts.Rows[i]["sendToEmployees"].ToString(),dtAlerts.Rows[i]["employeesSubjectTemplate"].ToString(),
                                                            dtAlerts.Rows[i]["employeesBodyTemplate"].ToString(), dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(),
                                                            dtAlerts.Rows[i]["sendToSuperior"].ToString(), dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(),
                                                            dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(),dtAlerts.Rows[i]["properties"].ToString(),
                                                            dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() });
                                }
                                else if (dtAlerts.Rows[i]["properties"].ToString().Contains("1") ||
                                    dtAlerts.Rows[i]["properties"].ToString().Contains("2") ||
                                    dtAlerts.Rows[i]["properties"].ToString().Contains("3") ||
                                    dtAlerts.Rows[i]["properties"].ToString().Contains("4"))
                                {
                                    DataTable dtSuperiors = _logic.DbMethods.GetEmployeeSuperior(idEmployee);
                                    if (dtSuperiors != null && dtSuperiors.Rows.Count > 0)
                                    {
                                        for (int j = 0; j < dtSuperiors.Rows.Count; j++)
                                        {
                                            DataTable dtEmployee = _logic.DbMethods.getEmployee(dtSuperiors.Rows[j]["idEmployeesSuperior"].ToString(), false);
                                            if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                            {
                                                _dtEmployeesReport.Rows.Add(new object[] { idEmployee, dtSuperiors.Rows[j]["idEmployeesSuperior"].ToString(),
                                                dtAlerts.Rows[i]["sendToEmployees"].ToString(),dtAlerts.Rows[i]["employeesSubjectTemplate"].ToString(),
                                                dtAlerts.Rows[i]["employeesBodyTemplate"].ToString(), dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(),
                                                dtAlerts.Rows[i]["sendToSuperior"].ToString(), dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(),
                                                dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(),dtAlerts.Rows[i]["properties"].ToString(),
                                                dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() });
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ReportsAvailaible, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeYearExtraHours)
                        {
                            try
                            {
                                DateTime dtIniDate = new DateTime(eval_date.Year, 1, 1, 00, 00, 00);
                                DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);
                                int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DataTable dtExtraHours = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, dtIniDate, dtEndDate).Tables[0];
                                int days = 0;
                                if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                                {
                                    double hours = 0;
                                    for (int k = 0; k < dtExtraHours.Rows.Count; k++)
                                    {
                                        days++;
                                        hours += Convert.ToDouble(dtExtraHours.Rows[k]["quantity"]);
                                    }
                                    if (hours > properties)
                                    {
                                        needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), hours.ToString(), days.ToString(), "", false, false, "", true, "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert YearExtraHours, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeYearFaults)
                        {
                            try
                            {
                                DateTime dtIniDate = new DateTime(eval_date.Year, 1, 1, 00, 00, 00);
                                DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);
                                int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DataTable dtFaults = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, dtIniDate, dtEndDate, Oids.oidReasonsFault);
                                if (dtFaults != null && dtFaults.Rows.Count > properties)
                                {
                                    needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), "", dtFaults.Rows.Count.ToString(), "", false, false, "", true, "");
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert YearFaults, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeMovimentFailure)
                        {
                            try
                            {
                                DateTime dtIniDate = new DateTime(eval_date.Year,
                                                                eval_date.Month, eval_date.Day, 0, 0, 0);
                                DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month,
                                                                    eval_date.Day, 23, 59, 59);

                                if (!(eval_date.DayOfWeek.ToString().ToLower() == "saturday" || eval_date.DayOfWeek.ToString().ToLower() == "sunday" || _logic.Core.VerifyHolidays(eval_date, idEmployee, out bool isTolerance, out string holidayDescription)))
                                {
                                    if (_logic.Core.HasEmployeeSchedule(idEmployee, eval_date, out DataTable dtSchedule, out isTolerance, out bool isValidTolerance))
                                    {
                                        if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                                        {
                                            string idSchedule = dtSchedule.Rows[0]["idSchedules"].ToString();
                                            if (idSchedule != Oids.oidSchedules)
                                            {
                                                DateTime dtChangeDay = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 0, 0, 0);
                                                bool startPreviousDay = false;
                                                try
                                                {
                                                    dtChangeDay = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error: hourToChangeDay not defined. Use default (00:00)", ex);
                                                }
                                                try
                                                {
                                                    startPreviousDay = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    startPreviousDay = false;
                                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error: startPreviousDay not defined. Use default false", ex);
                                                }

                                                dtIniDate = dtIniDate.AddHours(dtChangeDay.Hour).AddMinutes(dtChangeDay.Minute);
                                                if (startPreviousDay)
                                                {
                                                    dtIniDate = dtIniDate.AddDays(-1);
                                                }
                                                dtEndDate = dtIniDate.AddDays(1).AddSeconds(-1);
                                            }

                                            DataTable dtMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, dtIniDate, dtEndDate);
                                            if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                                            {
                                                if (_logic.Parameters.AutomaticOutOnDayEnd && (dtMoviments.Rows.Count % 2) != 0)
                                                {
                                                    if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                                                    {
                                                        if (!Convert.ToBoolean(dtSchedule.Rows[0]["isento"]))
                                                        {
                                                            _logic.Core.automaticCloseDays(idEmployee, eval_date, dtMoviments, dtSchedule, dtIniDate, dtEndDate);
                                                            dtMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, dtIniDate, dtEndDate);
                                                        }
                                                    }
                                                }
                                                if ((dtMoviments.Rows.Count % 2) != 0)
                                                {
                                                    needToSendEmails(dtAlerts.Rows[i], eval_date, Oids.oidMovimentsTypeEntryWork, "", "", "", "", true, false, "", true, "");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MovimentFailure, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeMonthLate)
                        {
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    DateTime dtIniDate = new DateTime(eval_date.Year, eval_date.Month, 1, 00, 00, 00);
                                    DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);

                                    int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                    DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(dtIniDate, dtEndDate, idEmployee, "", false, false, false, false, false);
                                    int minutes = 0;
                                    int days = 0;

                                    for (int t = 0; t < dtWorkResume.Rows.Count; t++)
                                    {
                                        if (Convert.ToBoolean(dtWorkResume.Rows[t]["late"]) == true)
                                        {
                                            days++;
                                            DateTime lateTime = Convert.ToDateTime(dtWorkResume.Rows[t]["lateTime"]);
                                            minutes += (lateTime.Hour * 60);
                                            minutes += lateTime.Minute;
                                        }
                                    }
                                    if (days > properties)
                                    {
                                        double hours = Math.Round((minutes / 60.0), 2);
                                        needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), hours.ToString(), days.ToString(), "", false, false, "", true, "");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                                }
                                DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                            }
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMarkVacations)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeApproveVacations)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMarkAbsences)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeApproveAbences)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMarkMoviments)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeApproveMoviments)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeReactivation ||
                                 idAlertType == Oids.oidAlertsTypeAnnuity)
                        {
                        }
                        else if (idAlertType == Oids.oidAlertsTypeBirthday)
                        {
                            try
                            {
                                DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployee, false);
                                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                {
                                    string sDate = Data.CryptorEngine.Decrypt(dtEmployee.Rows[0]["dateBirth"].ToString());
                                    DateTime dtBirth = Convert.ToDateTime(sDate);

                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " dateBirth:" + dtBirth.ToString("yyyy-MM-dd"));

                                    if (dtBirth.Day == DateTime.Now.Day && dtBirth.Month == DateTime.Now.Month)
                                    {
                                        needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert Birthday, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtBatchDate);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMonthlyPayment ||
                            idAlertType == Oids.oidAlertsTypeUntrainedDays)
                        {
                        }
                        else if (idAlertType == Oids.oidAlertsTypeScheduleFailure)
                        {
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(eval_date.Date, eval_date.Date.AddDays(1).AddSeconds(-1), idEmployee, "", false, false, false, false, false);
                                    for (int t = 0; t < dtWorkResume.Rows.Count; t++)
                                    {
                                        if (dtWorkResume.Rows[t]["idSchedule"].ToString() != Oids.oidSchedules &&
                                            !Convert.ToBoolean(dtWorkResume.Rows[t]["weekSchedule"]) &&
                                            !Convert.ToBoolean(dtWorkResume.Rows[t]["monthIsento"]) &&
                                            !_logic.Core.GetHolidayFromWorkResume(dtWorkResume.Rows[t], eval_date, idEmployee))
                                        {
                                            bool isOnAbsences = Convert.ToBoolean(dtWorkResume.Rows[t]["isOnAbsences"]) && !Convert.ToBoolean(dtWorkResume.Rows[t]["fault"]);
                                            bool isOnVacancies = Convert.ToBoolean(dtWorkResume.Rows[t]["isOnVacancies"]);
                                            if (!isOnAbsences && !isOnVacancies)
                                            {
                                                int minFormmated = 0;
                                                int workMinutes = 0;
                                                DateTime minWorkHours = Convert.ToDateTime(dtWorkResume.Rows[t]["minWorkHours"]);
                                                DateTime efectiveWorkHours = Convert.ToDateTime(dtWorkResume.Rows[t]["efectiveWorkHours"]);
                                                DateTime extraHours = Convert.ToDateTime(dtWorkResume.Rows[t]["extraHours"]);
                                                minFormmated = minWorkHours.Hour * 60 + minWorkHours.Minute;
                                                workMinutes = efectiveWorkHours.Hour * 60 + efectiveWorkHours.Minute + extraHours.Hour * 60 + extraHours.Minute;

                                                if (minFormmated > 0)
                                                {
                                                    if (workMinutes < minFormmated)
                                                    {
                                                        bool.TryParse(dtAlerts.Rows[i]["properties"].ToString(), out bool incomplete);
                                                        needToSendEmails(dtAlerts.Rows[i], eval_date, "", "", "", "", "", false, false, "", !incomplete, "");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                catch (Exception ex)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                                }
                                DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                            }
                        }
                        else if (idAlertType == Oids.oidAlertsTypeLate)
                        {
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    if (!(eval_date.DayOfWeek.ToString().ToLower() == "saturday" || eval_date.DayOfWeek.ToString().ToLower() == "sunday" || _logic.Core.VerifyHolidays(eval_date, idEmployee, out bool _, out string _)))
                                    {
                                        if (_logic.Core.HasEmployeeSchedule(idEmployee, eval_date, out DataTable dtSchedule, out bool _, out bool isValidTolerance))
                                        {
                                            if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                                            {
                                                DateTime dtIniDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 00, 00, 00);
                                                DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);
                                                string idSchedule = dtSchedule.Rows[0]["idSchedules"].ToString();
                                                if (idSchedule != Oids.oidSchedules)
                                                {
                                                    DateTime dtChangeDay = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 00, 00, 00);
                                                    bool startPreviousDay = false;

                                                    dtChangeDay = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
                                                    startPreviousDay = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);

                                                    dtIniDate = dtIniDate.AddHours(dtChangeDay.Hour).AddMinutes(dtChangeDay.Minute);
                                                    if (startPreviousDay)
                                                    {
                                                        dtIniDate = dtIniDate.AddDays(-1);
                                                    }
                                                    dtEndDate = dtIniDate.AddDays(1).AddSeconds(-1);
                                                }

                                                DataTable dtAbsence = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, dtIniDate, dtEndDate, eval_date.Date, Convert.ToBoolean(dtSchedule.Rows[0]["isento"]), false, true);

                                                bool huboAtraso = false;
                                                for (int n = 0; n < dtAbsence.Rows.Count; n++)
                                                {
                                                    if (dtAbsence.Rows[n]["idReason"].ToString() == Oids.oidReasonsLate)
                                                        huboAtraso = true;
                                                }

                                                if (huboAtraso)
                                                {
                                                    needToSendEmails(dtAlerts.Rows[i], eval_date.Date, "", "", "", "", "", true, false, "", true, "");
                                                }
                                                else
                                                {
                                                    DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(eval_date.Date, eval_date.Date.AddDays(1).AddSeconds(-1), idEmployee, "", false, false, false, false, false);
                                                    for (int t = 0; t < dtWorkResume.Rows.Count; t++)
                                                    {
                                                        if (Convert.ToBoolean(dtWorkResume.Rows[t]["late"]))
                                                        {
                                                            needToSendEmails(dtAlerts.Rows[i], eval_date, "", "", "", "", "", true, false, "", true, "");
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                catch (Exception ex)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                                }
                                DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                            }
                        }
                        else if (idAlertType == Oids.oidAlertsTypeWeekScheduleFailure)
                        {
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {
                                    if (eval_date.DayOfWeek.ToString().ToLower() == "sunday")
                                    {
                                        DateTime dtIniDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 00, 00, 00);
                                        dtIniDate = dtIniDate.AddDays(-6);
                                        DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month,
                                                                            eval_date.Day, 23, 59, 59);
                                        DataTable dtSchedule = _logic.DbMethods.GetEmployeeScheduleFromDate(idEmployee, dtIniDate);
                                        if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                                        {
                                            bool isWeekSchedule = Convert.ToBoolean(dtSchedule.Rows[0]["weekSchedule"]);
                                            if (isWeekSchedule == true)
                                            {
                                                string idSchedule = dtSchedule.Rows[0]["idSchedules"].ToString();
                                                DateTime minweekWorkHoursDate = Convert.ToDateTime(dtSchedule.Rows[0]["minWeekWorkHours"]);
                                                TimeSpan minweekWorkHours = minweekWorkHoursDate - new DateTime(2001, 1, 1);

                                                DateTime dtDate = dtIniDate;
                                                while (dtDate < dtEndDate)
                                                {
                                                    DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(
                                                        idEmployee,
                                                        dtDate,
                                                        dtDate.AddDays(1).AddSeconds(-1),
                                                        dtDate,
                                                        Convert.ToBoolean(dtSchedule.Rows[0]["isento"]),
                                                        false,
                                                        true);
                                                    for (int j = 0; j < dtAbsences.Rows.Count; j++)
                                                    {
                                                        if (dtAbsences.Rows[j]["idReason"].ToString() != Oids.oidReasonsFault &&
                                                            dtAbsences.Rows[j]["idReason"].ToString() != Oids.oidReasonsLate)
                                                        {
                                                            minweekWorkHours = minweekWorkHours.Subtract(
                                                                TimeSpan.FromHours(8));
                                                        }
                                                    }
                                                    if (_logic.Core.isEmployeeOnVacations(idEmployee, dtDate, out int totalDaysVacations))
                                                    {
                                                        minweekWorkHours = minweekWorkHours.Subtract(
                                                            TimeSpan.FromHours(8));
                                                    }
                                                    if (_logic.Core.VerifyHolidays(dtDate, idEmployee, out bool _, out string _))
                                                    {
                                                        minweekWorkHours = minweekWorkHours.Subtract(
                                                            TimeSpan.FromHours(8));
                                                    }
                                                    dtDate = dtDate.AddDays(1);
                                                }
                                                int workMinutes = 0;
                                                DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(dtIniDate,
                                                    dtEndDate,
                                                    idEmployee,
                                                    "", false, false, false, false, false);
                                                for (int t = 0; t < dtWorkResume.Rows.Count; t++)
                                                {
                                                    DateTime efectiveWorkHours = Convert.ToDateTime(dtWorkResume.Rows[t]["efectiveWorkHours"]);
                                                    DateTime extraHours = Convert.ToDateTime(dtWorkResume.Rows[t]["extraHours"]);
                                                    workMinutes += efectiveWorkHours.Hour * 60 + efectiveWorkHours.Minute +
                                                                extraHours.Hour * 60 + extraHours.Minute;
                                                }

                                                if (workMinutes < minweekWorkHours.TotalMinutes)
                                                {
                                                    needToSendEmails(dtAlerts.Rows[i], eval_date, "", "", "", "", "", true, false, "", true, "");
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                                }
                                DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                            }
                        }
                        else if (idAlertType == Oids.oidAlertsTypeDocumentsNotFilled)
                        {
                            try
                            {
                                string allProperties = dtAlerts.Rows[i]["properties"].ToString();
                                if (allProperties != "")
                                {
                                    // The ";"-separated field codes are matched whole, so
                                    // "12" does not also ask for 1 and 2.
                                    string[] codes = allProperties.Split(';');
                                    DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployee, true);
                                    if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                    {
                                        if (codes.Contains("1"))
                                            if (dtEmployee.Rows[0]["fiscalNumber"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "NIF", true, "");
                                            }
                                        if (codes.Contains("2"))
                                            if (dtEmployee.Rows[0]["identityTicket"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "CC/BI", true, "");
                                            }
                                        if (codes.Contains("3"))
                                            if (dtEmployee.Rows[0]["passportNumber"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Passaporte", true, "");
                                            }
                                        if (codes.Contains("4"))
                                            if (dtEmployee.Rows[0]["address"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Morada", true, "");
                                            }
                                        if (codes.Contains("5"))
                                            if (dtEmployee.Rows[0]["postalCode"].ToString() == "")
                                            {
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Código-Postal", true, "");
                                            }
                                        if (codes.Contains("6"))
                                            if (dtEmployee.Rows[0]["personalMobilePhone"].ToString() == "")
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Telemóvel Pessoal", true, "");
                                        if (codes.Contains("7"))
                                            if (dtEmployee.Rows[0]["companyMobilePhone"].ToString() == "")
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Telemóvel Empresa", true, "");
                                        if (codes.Contains("8"))
                                            if (dtEmployee.Rows[0]["personalHousePhone"].ToString() == "")
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Telefone Pessoal", true, "");
                                        if (codes.Contains("9"))
                                            if (dtEmployee.Rows[0]["companyPhone"].ToString() == "")
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Telefone Empresa", true, "");
                                        if (codes.Contains("10"))
                                            if (dtEmployee.Rows[0]["personalEmail"].ToString() == "")
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Email Pessoal", true, "");
                                        if (codes.Contains("11"))
                                            if (dtEmployee.Rows[0]["companyEmail"].ToString() == "")
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Email Empresa", true, "");
                                        if (codes.Contains("12"))
                                            if (dtEmployee.Rows[0]["nib"].ToString() == "")
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "NIB", true, "");
                                        if (codes.Contains("13"))
                                            if (dtEmployee.Rows[0]["socialSecurity"].ToString() == "")
                                                needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "Segurança Social", true, "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert DocumentsNotFilled, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeHomeYears)
                        {
                            try
                            {
                                int homeYeas = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployee, false);
                                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                {
                                    string sDate = Data.CryptorEngine.Decrypt(dtEmployee.Rows[0]["joinDate"].ToString());
                                    DateTime dtjoinDate = Convert.ToDateTime(sDate);
                                    DateTime dtEmployeeHomeDate = dtjoinDate.AddYears(homeYeas);

                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " joinDate:" + dtEmployeeHomeDate.ToString("yyyy-MM-dd"));

                                    if (dtEmployeeHomeDate.Date == DateTime.Now.Date)
                                    {
                                        needToSendEmails(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert HomeYears, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtBatchDate);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeFixedScheduleFailure)
                        {
                            try
                            {
                                DateTime dtIniDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 00, 00, 00);
                                DateTime dtEndDate = new DateTime(eval_date.Year, eval_date.Month, eval_date.Day, 23, 59, 59);

                                DataTable dtFixedScheduleFaults = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, dtIniDate, dtEndDate, Oids.oidReasonsFaultFixedSchedule);
                                if (dtFixedScheduleFaults != null && dtFixedScheduleFaults.Rows.Count > 0)
                                {
                                    needToSendEmails(dtAlerts.Rows[i], eval_date, "", "", "", dtFixedScheduleFaults.Rows.Count.ToString(), "", false, false, "", true, "");
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthFaults, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMovementsWithReasons)
                        {
                            DateTime date = dtBatchDate;
                            try
                            {
                                DateTime dtNow = DateTime.Now;
                                DateTime dtIniDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 00, 00, 00);
                                DateTime dtEndDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 23, 59, 59);
                                bool todosOsMovimentosEncontradosNoRegulamento = false;
                                bool encontramMovimentosSemJustificacao = false;
                                DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsences(idEmployee, dtIniDate, dtEndDate);
                                if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                                {
                                    foreach(DataRow drAbsence in dtAbsences.Rows)
                                    {
                                        bool isOnRegulament = Convert.ToBoolean(drAbsence["alertsWhenMovements"]);
                                        if (isOnRegulament)
                                        {
                                            todosOsMovimentosEncontradosNoRegulamento = true;

                                            DataTable dtMovements = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, dtIniDate, dtEndDate, false);

                                            if (dtMovements != null && dtMovements.Rows.Count > 0)
                                            {
                                                todosOsMovimentosEncontradosNoRegulamento = false;
                                                encontramMovimentosSemJustificacao = true;
                                                needToSendEmails(dtAlerts.Rows[i], dtNow, "", "", "", "", "", false, false, "", true, "");
                                                // One alert for the day's movements, however many absences.
                                                break;
                                            }
                                        }
                                    }
                                }
                                // se nao foram encontrados os moviementos no regulamento continua a procurar pelas ferias
                                if (todosOsMovimentosEncontradosNoRegulamento == false && encontramMovimentosSemJustificacao == false)
                                {
                                    if (_logic.Parameters.VacationsAlertsWhenMovements)
                                    {

                                        todosOsMovimentosEncontradosNoRegulamento = true;
                                        DataTable dtVacations = _logic.DbMethods.getEmployeeVacationsByPeriod(idEmployee, dtIniDate, dtEndDate);
                                        if (dtVacations != null && dtVacations.Rows.Count > 0)
                                        {
                                            todosOsMovimentosEncontradosNoRegulamento = true;

                                            DataTable dtMovements = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, dtIniDate, dtEndDate, false);

                                            if (dtMovements != null && dtMovements.Rows.Count > 0)
                                            {
                                                todosOsMovimentosEncontradosNoRegulamento = false;
                                                needToSendEmails(dtAlerts.Rows[i], dtNow, "", "", "", "", "", false, false, "", true, "");
                                            }
                                        }
                                    }
                                }
                                if (todosOsMovimentosEncontradosNoRegulamento)
                                {
                                    date = dtNow;
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthFaults, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), date);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeInfoOfSchedule)
                        {
                            try
                            {

                                int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DateTime dtToDay = DateTime.Now.AddDays(properties);
                                string devicesDesignations = "";
                                DataTable dtEmployeeTimeZones = _logic.DbMethods.GetTimeZonesOfEmployeeForDate(idEmployee, dtToDay) ;
                                if (dtEmployeeTimeZones != null && dtEmployeeTimeZones.Rows.Count > 0)
                                {
                                    foreach (DataRow drTimeZone in dtEmployeeTimeZones.Rows)
                                    {
                                        devicesDesignations += devicesDesignations == "" ? string.Format("{0}", drTimeZone["device"]) : string.Format("; {0}", drTimeZone["device"]);
                                    }
                                    needToSendEmails(dtAlerts.Rows[i], dtToDay, "", "", "", "", "", false, false, "", true, devicesDesignations);
                                }

                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ReportsAvailaible, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtBatchDate);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMovimentMissing)
                        {
                            try
                            {
                                if (!_logic.Core.VerifyHolidays(eval_date, idEmployee, out bool isTolerance, out string holidayDescription) && _logic.Core.HasEmployeeSchedule(idEmployee, eval_date, out DataTable dtSchedule, out isTolerance, out bool isValidTolerance))
                                {
                                    if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                                    {
                                        DateTime startOfDay = Convert.ToDateTime(dtSchedule.Rows[0]["startOfDay"]);
                                        DateTime endOfDay = Convert.ToDateTime(dtSchedule.Rows[0]["endOfDay"]);

                                        DataTable dtMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startOfDay, endOfDay);

                                        if (dtMoviments != null && dtMoviments.Rows.Count == 0)
                                        {
                                            needToSendEmails(dtAlerts.Rows[i], eval_date, "", "", "", "", "", true, false, "", true, "");
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MovimentFailure, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                            }
                            DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMovementsTasksToBeApproved)
                        {
                            if (DateTime.Now.Hour >= 8)
                            {
                                try
                                {

                                    int properties = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                    DataTable movementsToApprove = _logic.DbMethods.GetTaskManagementMovementsToApprove(idEmployee, DateTime.Now.AddDays(-properties));

                                    if (movementsToApprove != null && movementsToApprove.Rows.Count > 0)
                                    {
                                        needToSendEmails(dtAlerts.Rows[i], eval_date, "", properties.ToString(), "", "", "", false, false, "", true, "");
                                    }
                                }

                                catch (Exception ex)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + ex.Message, ex);
                                }
                                DateTime dtNextBatchDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 04, 00, 00).AddDays(1);

                                _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtNextBatchDate);
                            }
                        }
                    }
                    else
                    {
                        _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), dtPackageSentMessageDate);
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + ex.Message, ex);
            }
        }
    }
}
