/*
 * Turns configured alert rows into queued email and SMS messages. processAlertsVisitors walks
 * visitor alert rows and checks each computed rule against the visitor's data: reactivation,
 * annuity, birthday, monthly payment and days without moviments. For a match it calls
 * needToSendEmailsVisitors, then writes a last-process time for the row, while the remaining
 * listed types only get a last-process time. needToSendEmails fills subject and body templates for
 * one employee alert and queues messages for the employee, their superiors and fixed recipients,
 * or merges the emails into the shared first row of _dtEmployeesMissingSchedule. processAlertsSAP
 * checks each employee's lates, absences and extra hours up to yesterday against fixed limits and
 * calls processEmail with a rule name, and each method logs and swallows its own exceptions.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using time.track.utils;
using time.track.logic;
using time.track.framework;
using System.Data;
using System.Net.Mail;

namespace time.track
{
    internal partial class timetrackService
    {
        /// <summary>
        /// Needs dtAlerts rows with idAlertType, idVisitors, idVisitorsAlerts and properties
        /// columns, plus idEmployeesAlerts for rows that needToExecute holds back. Rows are handled
        /// in table order. The outer catch sits outside the loop, so an exception that escapes a
        /// branch ends the pass for all later rows. The inner try blocks of the computed rules keep
        /// a lookup failure local to one row. A null dtAlerts throws at the loop condition and is
        /// only logged.
        /// </summary>
        private void processAlertsVisitors(DataTable dtAlerts)
        {
            try
            {
                // Captured once so needToExecute judges every gated row against the same moment,
                // however long the pass takes.
                DateTime alertsDate = DateTime.Now;

                // Today at 04:00. It is written as the last-process time of the computed visitor
                // rules and of rows held back by needToExecute. The time part is fixed, so a pass
                // at any hour of the day stores the same value for that day.
                DateTime hourProcess = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 4, 0, 0);
                for (int i = 0; i < dtAlerts.Rows.Count; i++)
                {
                    // Compared as a string with == against the Oids constants, so the value must
                    // match exactly, with no case or spacing differences.
                    string idAlertType = dtAlerts.Rows[i]["idAlertType"].ToString();

                    bool alertIsToProcess = true;
                    

                    // Only these three types are gated by needToExecute. Every other type is
                    // processed on each pass that sees its row.
                    if (idAlertType == Oids.oidAlertsTypeDocumentsEnding || idAlertType == Oids.oidAlertsTypePackageHoursAvailable || idAlertType == Oids.oidAlertsTypeReportsAvailaible)
                    {
                        // needToExecute receives the whole row and the shared alertsDate. A false
                        // result sends the row to the else branch at the end of the loop.
                        alertIsToProcess = needToExecute(dtAlerts.Rows[i], alertsDate);
                    }

                    if (alertIsToProcess)
                    {
                        // Read only by the computed visitor rules below, to load the visitor or
                        // their moviments.
                        string idVisitor = dtAlerts.Rows[i]["idVisitors"].ToString();

                        // In this chain the listed types run no check and queue nothing. Each only
                        // stores a last-process time one year after now through
                        // UpdateEmployeesAlertsLastProcess, passing the row's idVisitorsAlerts. A
                        // type that matches no branch at all is left untouched.
                        if (idAlertType == Oids.oidAlertsTypeApprovedRejectedInfo)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeConsecutiveFaults)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeConsecutivesLates)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeDayExtraHours)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeDocumentsEnding)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeEmployeesVacationsFaults)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeLateLimite)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMonthExtraHours)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMonthFaults)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypePackageHoursAvailable)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeReportsAvailaible)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeYearExtraHours)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeYearFaults)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMovimentFailure)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMonthLate)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMarkVacations)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeApproveVacations)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMarkAbsences)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeApproveAbences)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMarkMoviments)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeApproveMoviments)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeReactivation)
                        {
                            // Reactivation sends when the visitor's lastPayment plus properties
                            // days falls before today. With properties 30 and a lastPayment 40
                            // days ago, the sum lands 10 days ago, earlier than today, so the
                            // alert is queued. A lastPayment 20 days ago gives a date 10 days
                            // ahead, and nothing is sent. A missing visitor sends nothing, and a
                            // null lastPayment or non-numeric properties throws into the empty
                            // catch, so nothing is sent either.
                            try
                            {
                                // The visitor is reloaded for each row, so several alert rows for
                                // one visitor each make their own lookup.
                                DataTable dtVisitor = _logic.DbMethods.getVisitor(idVisitor);
                                if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                                {
                                    DateTime lastPayment = Convert.ToDateTime(dtVisitor.Rows[0]["lastPayment"]);
                                    // properties holds a day count here. A value such as "30"
                                    // converts, while an empty or non-numeric value throws a
                                    // format error into the catch below.
                                    int dayToPay = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);

                                    lastPayment = lastPayment.AddDays(dayToPay);

                                    // Only the date parts are compared, so the time of day stored
                                    // in lastPayment and the time of the pass do not matter.
                                    if (lastPayment.Date < DateTime.Now.Date)
                                    {
                                        // occurrenceDate is now. movimentFailure, alertLimit,
                                        // hoursTotal, daysTotal and attachPath are passed as empty
                                        // strings.
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Runs whether or not a message was queued and whether or not the
                            // lookup failed. Each processed reactivation row is therefore stamped
                            // with today 04:00.
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), hourProcess);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeAnnuity)
                        {
                            // Annuity sends on the day the stored annuity month and day recur in
                            // the current year. The shift is the current year minus the stored
                            // year, so a value nine years back is moved by AddYears(9).
                            try
                            {
                                DataTable dtVisitor = _logic.DbMethods.getVisitor(idVisitor);
                                if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                                {
                                    // The stored month and day are moved into the current year
                                    // before comparing with today. A 29 February date falls on 28
                                    // February in a non-leap year.
                                    DateTime annuityDate = Convert.ToDateTime(dtVisitor.Rows[0]["annuity"]);
                                    annuityDate = annuityDate.AddYears(DateTime.Now.Year - annuityDate.Year).Date;

                                    // An exact date match, so the alert is queued only when a pass
                                    // runs on that very day.
                                    if (annuityDate.Date == DateTime.Now.Date)
                                    {
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), hourProcess);

                        }
                        else if (idAlertType == Oids.oidAlertsTypeBirthday)
                        {
                            // Birthday uses the same move-into-the-current-year test as the
                            // annuity rule, applied to dateBirth.
                            try
                            {
                                DataTable dtVisitor = _logic.DbMethods.getVisitor(idVisitor);
                                if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                                {
                                    // A null dateBirth throws into the catch, so such a visitor
                                    // gets no birthday alert, but the row is still stamped below.
                                    DateTime birthDate = Convert.ToDateTime(dtVisitor.Rows[0]["dateBirth"]);
                                    birthDate = birthDate.AddYears(DateTime.Now.Year - birthDate.Year).Date;

                                    if (birthDate.Date == DateTime.Now.Date)
                                    {
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }
                            
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), hourProcess);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMonthlyPayment)
                        {
                            // Monthly payment sends exactly properties days before the stored
                            // monthlyPayment date. With properties 3, the alert fires on the pass
                            // when the payment date is three days ahead. A payment date five days
                            // ahead gives two days ahead after the subtraction, not today, so
                            // nothing is sent. With properties 0 it sends on the payment day
                            // itself, and a negative value moves the alert after the payment date.
                            try
                            {
                                DataTable dtVisitor = _logic.DbMethods.getVisitor(idVisitor);
                                if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                                {
                                    DateTime lastPayment = Convert.ToDateTime(dtVisitor.Rows[0]["monthlyPayment"]);
                                    int dayToPay = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);

                                    lastPayment = lastPayment.AddDays(-dayToPay);

                                    if (lastPayment.Date == DateTime.Now.Date)
                                    {
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), hourProcess);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeUntrainedDays)
                        {
                            // Untrained days sends when the visitor has no moviments in the last
                            // properties whole days before today. With properties 7, the window
                            // runs from 00:00 seven days ago to 23:59:59 yesterday. That is seven
                            // full calendar days, and today is left out.
                            try
                            {
                                int daysLimit = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                DateTime startDate = DateTime.Now.AddDays(-daysLimit);
                                startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);

                                DateTime endDate = DateTime.Now.AddDays(-1);
                                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

                                // The moviments are fetched for the whole window at once, and only
                                // their row count is used.
                                DataTable dtMoviments = _logic.DbMethods.getVisitorMoviments(idVisitor, startDate, endDate);
                                // A null table sends nothing. Only a returned table with zero rows
                                // triggers the alert.
                                if (dtMoviments != null)
                                {
                                    if (dtMoviments.Rows.Count == 0)
                                    {
                                        needToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }
                            _logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), hourProcess);
                        }
                        else if (idAlertType == Oids.oidAlertsTypeScheduleFailure)
                        {
                            // The remaining employee-style types get the same stamp as the earlier
                            // chain, one year after now, and queue nothing.
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeFixedScheduleFailure)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeLate)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMovimentMissing)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (idAlertType == Oids.oidAlertsTypeMovementsTasksToBeApproved)
                        {
                            _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }

                    }
                    else
                    {
                        // Rows held back by needToExecute are stamped with today 04:00, read from
                        // the idEmployeesAlerts column. dtAlerts must therefore have that column
                        // whenever one of the three gated types is skipped.
                        _logic.DbMethods.UpdateEmployeesAlertsLastProcess(dtAlerts.Rows[i]["idEmployeesAlerts"].ToString(), hourProcess);
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Queues the messages of one employee alert row. It loads the employee named by
        /// idEmployees and handles three audiences in turn: the employee, each superior from
        /// GetEmployeeSuperior, and the fixed addresses and numbers in sendToSpecificEmail and
        /// sendToSpecificSMS. checkOnlyEmail reaches AddAlertsEmail unchanged, and
        /// checkEmailSendOnDate reaches both AddAlertsEmail and AddAlertsSMS unchanged. With
        /// sendEmailScheduleFailure false, superior and specific emails are merged into
        /// _dtEmployeesMissingSchedule.Rows[0] instead of being queued. That table must then
        /// already hold a row with idEmployeesAlerts, subject, body and emails columns, or the
        /// indexer throws into the catch.
        /// </summary>
        private void needToSendEmails(DataRow drAlert, DateTime occurrenceDate, string movimentFailure,
                                      string alertLimit, string hoursTotal, string daysTotal, string attachPath, bool checkOnlyEmail, bool checkEmailSendOnDate, string documentType = "", bool sendEmailScheduleFailure = true, string deviceName="")
        {
            try
            {
                // idEmployees must exist in drAlert. A missing column throws and is logged by the
                // catch at the end.
                string idEmployee = drAlert["idEmployees"].ToString();
                DataTable dtEmployee = _logic.DbMethods.getEmployee(idEmployee, true);
                // An unknown employee or an empty result skips all three audiences and queues
                // nothing.
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    //EMAIL/SMS COLABORADOR
                    if (Convert.ToBoolean(drAlert["sendToEmployees"]) || Convert.ToBoolean(drAlert["sendToEmployeesSMS"]))
                    {
                        // Subject and body are filled once from the employee templates and reused
                        // for both channels. The SMS gets the body text, not the subject.
                        string emailSubject = Utils.replaceStringTemplates(dtEmployee, drAlert["employeesSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL);
                        string emailBody = Utils.replaceStringTemplates(dtEmployee, drAlert["employeesBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "",TimetrackPortalURL);
                     
                        if (Convert.ToBoolean(drAlert["sendToEmployees"]))
                        {
                            // The company address is used when it has at least 6 characters.
                            // Otherwise the personal one is tried, and if that is also shorter
                            // than 6 characters, no email is queued. For example, a 5-character
                            // company address falls back to the personal address.
                            string emailEmployee = dtEmployee.Rows[0]["companyEmail"].ToString();
                            if (emailEmployee == "" || emailEmployee.Length < 6)
                            {
                                emailEmployee = dtEmployee.Rows[0]["personalEmail"].ToString();
                            }

                            if (emailEmployee != "" && emailEmployee.Length >= 6)
                            {
                                // Every message this method queues carries the row's
                                // idEmployeesAlerts as its alert id.
                                _logic.DbMethods.AddAlertsEmail(drAlert["idEmployeesAlerts"].ToString(), emailEmployee, emailSubject, emailBody, attachPath, checkOnlyEmail, checkEmailSendOnDate);
                            }
                        }

                        if (Convert.ToBoolean(drAlert["sendToEmployeesSMS"]))
                        {
                            // Mobile numbers follow the same 6-character rule and the same
                            // company-then-personal order as the email.
                            string smsEmployee = dtEmployee.Rows[0]["companyMobilePhone"].ToString();
                            if (smsEmployee == "" || smsEmployee.Length < 6)
                            {
                                smsEmployee = dtEmployee.Rows[0]["personalMobilePhone"].ToString();
                            }

                            if (smsEmployee != "" && smsEmployee.Length >= 6)
                            {
                                _logic.DbMethods.AddAlertsSMS(drAlert["idEmployeesAlerts"].ToString(), smsEmployee, emailBody, checkEmailSendOnDate);
                            }
                        }
                    }


                    // Superior messages use the superior templates, but they are still filled from
                    // the employee's own record in dtEmployee, not from the superior's.
                    if (Convert.ToBoolean(drAlert["sendToSuperior"]) || Convert.ToBoolean(drAlert["sendToSuperiorSMS"]))
                    {
                        DataTable dtSuper = _logic.DbMethods.GetEmployeeSuperior(idEmployee);
                        // With no superiors found, this audience is skipped and the method goes on
                        // to the specific recipients.
                        if (dtSuper != null && dtSuper.Rows.Count > 0)
                        {
                            string emailSubject = Utils.replaceStringTemplates(dtEmployee, drAlert["superiorSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "",deviceName,"", TimetrackPortalURL);
                            string emailBody = Utils.replaceStringTemplates(dtEmployee, drAlert["superiorBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName,"", TimetrackPortalURL);


                            // Each superior's address is appended with a following ';', so two
                            // superiors give "a;b;". All superiors share one email, while an SMS
                            // is queued for each superior inside the loop.
                            string listEmailSup = "";


                            for (int i = 0; i < dtSuper.Rows.Count; i++)
                            {
                                // Each superior id is loaded as an employee record. A superior
                                // that cannot be loaded is skipped without affecting the others.
                                DataTable dtSuperEmp = _logic.DbMethods.getEmployee(dtSuper.Rows[i]["idEmployeesSuperior"].ToString(), true);


                                if (dtSuperEmp != null && dtSuperEmp.Rows.Count > 0)
                                {
                                    //Email object
                                    if (Convert.ToBoolean(drAlert["sendToSuperior"]))
                                    {
                                        string emailSuper = dtSuperEmp.Rows[0]["companyEmail"].ToString();
                                        if (emailSuper == "" || emailSuper.Length < 6)
                                        {
                                            emailSuper = dtSuperEmp.Rows[0]["personalEmail"].ToString();
                                        }

                                        if (emailSuper != "" && emailSuper.Length >= 6)
                                        {
                                            listEmailSup += emailSuper + ";";
                                        }
                                    }

                                    //SMS object
                                    if (Convert.ToBoolean(drAlert["sendToSuperiorSMS"]))
                                    {
                                        string smsSuper = dtSuperEmp.Rows[0]["companyMobilePhone"].ToString();
                                        if (smsSuper == "" || smsSuper.Length < 6)
                                        {
                                            smsSuper = dtSuperEmp.Rows[0]["personalMobilePhone"].ToString();
                                        }

                                        if (smsSuper != "" && smsSuper.Length >= 6)
                                        {
                                            // SMS is queued right away even when
                                            // sendEmailScheduleFailure is false. Only emails go
                                            // through the merge.
                                            _logic.DbMethods.AddAlertsSMS(drAlert["idEmployeesAlerts"].ToString(), smsSuper, emailBody, checkEmailSendOnDate);
                                        }
                                    }
                                }

                            }

                            //send email to Sup
                            if (!(listEmailSup == ""))
                            {

                                // Runs only when at least one superior had a usable address. true
                                // queues one email to all collected superiors at once, and false
                                // merges into the shared first row instead.
                                if (sendEmailScheduleFailure)
                                {
                                    _logic.DbMethods.AddAlertsEmail(drAlert["idEmployeesAlerts"].ToString(), listEmailSup, emailSubject, emailBody, attachPath, checkOnlyEmail, checkEmailSendOnDate);
                                }
                                else
                                {
                                    // The first alert id and subject merged into the row are kept.
                                    // Later calls leave them alone and only grow the body and the
                                    // address list.
                                    if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                    {
                                        _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                    }

                                    if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                    {
                                        _dtEmployeesMissingSchedule.Rows[0]["subject"] = emailSubject;
                                    }

                                    DataRow dr = _dtEmployeesMissingSchedule.Rows[0];
                                    // Bodies are joined in call order, with an HTML line-break gap
                                    // between them.
                                    dr["body"] = dr["body"] + emailBody + "<br/><br/>";
                                    string[] sendto = listEmailSup.Split(';');

                                    // Split always returns at least one item, so this check passes
                                    // for any list.
                                    if (sendto.Length > 0)
                                    {
                                        foreach (string em in sendto)
                                        {
                                            // A trailing ";" in listEmailSup yields an empty last
                                            // item. The emails split on ";" always hold an empty
                                            // item, so that empty item is never added. Each new
                                            // address is added with its own trailing ";".
                                            if (Array.IndexOf(_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Split(';'), em) < 0)
                                            {
                                                dr = _dtEmployeesMissingSchedule.Rows[0];
                                                dr["emails"] = dr["emails"] + em + ";";
                                            }
                                        }
                                    }
                                }

                                   

                                
                            }
                        }
                    }


                    //EMAIL to Specific person
                    if (drAlert["sendToSpecificEmail"].ToString() != "" || drAlert["sendToSpecificSMS"].ToString() != "")
                    {
                        // Specific recipients get two messages per call. The first is built from
                        // the superior templates and the second from the employee templates, each
                        // going to the same address list and each SMS number. Both emails are
                        // queued with no attachment, and an email is skipped when its filled
                        // subject or body is empty.
                        string emailSubject = Utils.replaceStringTemplates(dtEmployee, drAlert["superiorSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName,"", TimetrackPortalURL);
                        string emailBody = Utils.replaceStringTemplates(dtEmployee, drAlert["superiorBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName,"", TimetrackPortalURL);

                        // Commas are turned into ';', so a list such as "a,b" is queued as "a;b".
                        if (drAlert["sendToSpecificEmail"].ToString() != "" && emailSubject != "" && emailBody != "")
                        {
                            // The same choice as for superiors: queue one email now, or merge it
                            // into the shared row.
                            if (sendEmailScheduleFailure)
                            {
                                // The attachment slot is empty here, so attachPath reaches only
                                // the employee and superior emails.
                                _logic.DbMethods.AddAlertsEmail(drAlert["idEmployeesAlerts"].ToString(), drAlert["sendToSpecificEmail"].ToString().Replace(',', ';'), emailSubject, emailBody, "", checkOnlyEmail, checkEmailSendOnDate);
                            }
                            else
                            {
                                if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                }

                                if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["subject"] = emailSubject;
                                }

                                DataRow dr = _dtEmployeesMissingSchedule.Rows[0];
                                // Here bodies are joined with two newlines, not with the HTML
                                // break used for superiors.
                                dr["body"] = dr["body"] + emailBody + "\n\n";
                                string[] sendto = drAlert["sendToSpecificEmail"].ToString().Replace(',', ';').Split(';');

                                if (sendto.Length > 0)
                                {
                                    foreach (string em in sendto)
                                    {
                                        // An address already present in emails is not added again,
                                        // so repeated calls with the same specific list leave one
                                        // copy of each address.
                                        if (Array.IndexOf(_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Split(';'), em) < 0)
                                        {
                                            dr = _dtEmployeesMissingSchedule.Rows[0];
                                            dr["emails"] = dr["emails"] + em + ";";
                                        }
                                    }
                                }
                            }
                        }

                        if (drAlert["sendToSpecificSMS"].ToString() != "")
                        {
                            // Numbers are split on ';' only, and empty items are skipped. Unlike
                            // the email list, commas are not turned into separators here.
                            string[] sentsms = drAlert["sendToSpecificSMS"].ToString().Split(';');

                            foreach (string smsNumber in sentsms)
                            {
                                if (smsNumber != "")
                                {
                                    // At this point the SMS text is the body built from the
                                    // superior template.
                                    _logic.DbMethods.AddAlertsSMS(drAlert["idEmployeesAlerts"].ToString(), smsNumber, emailBody, checkEmailSendOnDate);
                                }
                            }

                        }

                        // Subject and body are rebuilt from the employee templates, so the same
                        // recipients get a second email and SMS with the employee's wording.
                        emailSubject = Utils.replaceStringTemplates(dtEmployee, drAlert["employeesSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "",deviceName, "", TimetrackPortalURL);
                        emailBody = Utils.replaceStringTemplates(dtEmployee, drAlert["employeesBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, "", "", deviceName, "", TimetrackPortalURL);

                        // Checked again because the employee templates can fill to an empty
                        // subject or body even when the superior ones did not.
                        if (drAlert["sendToSpecificEmail"].ToString() != "" && emailSubject != "" && emailBody != "")
                        {
                            if (sendEmailScheduleFailure)
                            {
                                _logic.DbMethods.AddAlertsEmail(drAlert["idEmployeesAlerts"].ToString(), drAlert["sendToSpecificEmail"].ToString().Replace(',', ';'), emailSubject, emailBody, "", checkOnlyEmail, checkEmailSendOnDate);
                            }
                            else
                            {
                                if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                }

                                if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["subject"] = emailSubject;
                                }

                                DataRow dr = _dtEmployeesMissingSchedule.Rows[0];
                                dr["body"] = dr["body"] + emailBody + "\n\n";
                                string[] sendto = drAlert["sendToSpecificEmail"].ToString().Replace(',', ';').Split(';');

                                if (sendto.Length > 0)
                                {
                                    foreach (string em in sendto)
                                    {
                                        if (Array.IndexOf(_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Split(';'), em) < 0)
                                        {
                                            dr = _dtEmployeesMissingSchedule.Rows[0];
                                            dr["emails"] = dr["emails"] + em + ";";
                                        }
                                    }
                                }
                            }
                        }

                        if (drAlert["sendToSpecificSMS"].ToString() != "")
                        {
                            string[] sentsms = drAlert["sendToSpecificSMS"].ToString().Split(';');

                            foreach (string smsNumber in sentsms)
                            {
                                if (smsNumber != "")
                                {
                                    // This SMS carries the body built from the employee template.
                                    _logic.DbMethods.AddAlertsSMS(drAlert["idEmployeesAlerts"].ToString(), smsNumber, emailBody, checkEmailSendOnDate);
                                }
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Queues an email for one visitor alert row. The visitor named by idVisitors is loaded,
        /// and the visitor's email column is the only address used. Only the sendToEmployees flag
        /// leads to a queued message. The row's idVisitorsAlerts is the alert id, and both check
        /// flags of AddAlertsEmail are passed as false.
        /// </summary>
        private void needToSendEmailsVisitors(DataRow drAlert, DateTime occurrenceDate, string movimentFailure,
                                     string alertLimit, string hoursTotal, string daysTotal, string attachPath)
        {
            try
            {
                string idVisitors = drAlert["idVisitors"].ToString();
                DataTable dtVisitor = _logic.DbMethods.getVisitor(idVisitors);
                if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                {
                    if (Convert.ToBoolean(drAlert["sendToEmployees"]))
                    {
                        // The employee table argument is null, and the visitor row fills the
                        // visitor slot. documentType and deviceName are passed empty.
                        string emailSubject = Utils.replaceStringTemplates(null, drAlert["employeesSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, "", dtVisitor.Rows[0], "", "", "", "",TimetrackPortalURL);
                        string emailBody = Utils.replaceStringTemplates(null, drAlert["employeesBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal,"", dtVisitor.Rows[0], "", "", "", "", TimetrackPortalURL);

                        string emailVisitor = dtVisitor.Rows[0]["email"].ToString();

                        // An address shorter than 6 characters counts as missing, and visitors
                        // have no fallback address.
                        if (emailVisitor != "" && emailVisitor.Length >= 6)
                        {
                            _logic.DbMethods.AddAlertsEmail(drAlert["idVisitorsAlerts"].ToString(), emailVisitor, emailSubject, emailBody, attachPath, false, false);
                        }


                    }


                    if (Convert.ToBoolean(drAlert["sendToSuperior"]))
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Checks each employee returned by getAllEmployeesDetails against fixed limits up to the
        /// end of yesterday. For each limit passed, it calls processEmail with a rule name. The
        /// limits are built in: 5 consecutive lates, more than 3 monthly or 12 yearly fault
        /// absences, and more than 2, 40 or 200 extra hours in the day, month or year. The single
        /// catch is outside the employee loop, so one failing lookup ends the pass for all later
        /// employees.
        /// </summary>
        private void processAlertsSAP()
        {
            try
            {
                // Every window ends at 23:59:59 of yesterday, so today's partial data is never
                // counted.
                DateTime lastVerifyDate = DateTime.Now.AddDays(-1);

                // The employee list is fetched once per pass with Oids.oidUsers and two false
                // flags. A null result throws and is logged.
                DataTable dtEmployees = _logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false);

                for (int i = 0; i < dtEmployees.Rows.Count; i++)
                {
                    // One employee can trigger several rules in the same pass, since every check
                    // runs regardless of earlier results.
                    string idEmployee = dtEmployees.Rows[i]["idEmployees"].ToString();

                    // The lates window spans 31 calendar days, from 00:00 thirty days before
                    // yesterday through the end of yesterday.
                    DateTime vStart = lastVerifyDate.AddDays(-30);
                    vStart = new DateTime(vStart.Year, vStart.Month, vStart.Day, 0, 0, 0);
                    DateTime vEnd = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, lastVerifyDate.Day, 23, 59, 59);

                    // The five false flags are passed as they stand. Each returned row must have a
                    // late column, and a null late value throws.
                    DataTable dtResume = _logic.DbMethods.GetWorkResume(vStart, vEnd, idEmployee, "", false, false, false, false, false);

                    //Atraso consecutivo
                    int lates = 0;

                    // Counts the run of late rows that ends at the table's last row and stops at
                    // the first row that is not late. Rows late, late, on time, late, late, late
                    // from first to last give 3.
                    for (int j = dtResume.Rows.Count - 1; j >= 0; j--)
                    {
                        if (Convert.ToBoolean(dtResume.Rows[j]["late"]))
                        {
                            lates++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Five or more fires, so a run of 4 does not. processEmail is called again on
                    // each pass while the run lasts.
                    if (lates >= 5)
                    {
                        processEmail(idEmployee, "ConsecutiveLates");
                    }

                    //Faltas mensais
                    vStart = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, 1, 0, 0, 0);

                    // The month window runs from the 1st of yesterday's month to the end of
                    // yesterday. On the 1st of a month, the whole previous month is checked.
                    vEnd = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, lastVerifyDate.Day, 23, 59, 59);

                    // Only absences with the Oids.oidReasonsFault reason are counted.
                    DataTable dtFaults = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, vStart, vEnd, Oids.oidReasonsFault);

                    // Counts returned rows: 4 or more fire MonthFaults, and 3 do not.
                    if (dtFaults != null && dtFaults.Rows.Count > 3)
                    {
                        processEmail(idEmployee, "MonthFaults");
                    }


                    //Faltas anuais
                    vStart = new DateTime(lastVerifyDate.Year, 01, 01, 0, 0, 0);

                    // The year window starts on 1 January of yesterday's year. On 1 January, the
                    // full previous year is checked.
                    vEnd = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, lastVerifyDate.Day, 23, 59, 59);

                    dtFaults = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, vStart, vEnd, Oids.oidReasonsFault);

                    // 13 or more returned rows fire YearFaults.
                    if (dtFaults != null && dtFaults.Rows.Count > 12)
                    {
                        processEmail(idEmployee, "YearFaults");
                    }

                    //Horas extras diárias
                    vStart = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, lastVerifyDate.Day, 0, 0, 0);

                    // The day window covers all of yesterday. A total above 2 hours fires, and
                    // exactly 2 does not.
                    vEnd = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, lastVerifyDate.Day, 23, 59, 59);

                    double hoursLimit = 2;

                    // Extra hours come from sap rather than _logic.DbMethods, and each row must
                    // have a quantity column.
                    DataTable dtExtraHours = sap.getExtraHours(idEmployee, vStart, vEnd);

                    // A null or empty result skips the check, the same outcome as a zero total.
                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {

                        double totalHours = 0;

                        for (int j = 0; j < dtExtraHours.Rows.Count; j++)
                        {

                            // Quantities from all returned rows are added. For rows of 1.5 and
                            // 1.0, the total 2.5 exceeds 2 and fires ExtraHoursDay. A null
                            // quantity throws and ends the pass.
                            totalHours = totalHours + Convert.ToDouble(dtExtraHours.Rows[j]["quantity"]);

                        }

                        if (totalHours > hoursLimit)
                        {
                            processEmail(idEmployee, "ExtraHoursDay");
                        }

                    }

                    //Horas extras mensais
                    vStart = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, 1, 0, 0, 0);

                    vEnd = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, lastVerifyDate.Day, 23, 59, 59);

                    // The month-to-yesterday total must exceed 40 hours, so exactly 40 does not
                    // fire ExtraHoursMonth.
                    hoursLimit = 40;

                    dtExtraHours = sap.getExtraHours(idEmployee, vStart, vEnd);

                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {

                        double totalHours = 0;

                        for (int j = 0; j < dtExtraHours.Rows.Count; j++)
                        {

                            totalHours = totalHours + Convert.ToDouble(dtExtraHours.Rows[j]["quantity"]);

                        }

                        if (totalHours > hoursLimit)
                        {
                            processEmail(idEmployee, "ExtraHoursMonth");
                        }

                    }

                    //Horas extras anuais
                    vStart = new DateTime(lastVerifyDate.Year, 01, 01, 0, 0, 0);

                    vEnd = new DateTime(lastVerifyDate.Year, lastVerifyDate.Month, lastVerifyDate.Day, 23, 59, 59);

                    // The year-to-yesterday total must exceed 200 hours before ExtraHoursYear is
                    // sent.
                    hoursLimit = 200;

                    dtExtraHours = sap.getExtraHours(idEmployee, vStart, vEnd);

                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {

                        double totalHours = 0;

                        for (int j = 0; j < dtExtraHours.Rows.Count; j++)
                        {

                            totalHours = totalHours + Convert.ToDouble(dtExtraHours.Rows[j]["quantity"]);

                        }

                        if (totalHours > hoursLimit)
                        {
                            processEmail(idEmployee, "ExtraHoursYear");
                        }

                    }

                }

            }
            catch (Exception ex)
            {

                // Unlike the other catches, ex.Message is not added to the text, but the exception
                // object is still passed to the log.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alerts: ", ex);


            }
        }
    }
}
