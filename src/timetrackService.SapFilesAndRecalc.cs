/*
 * Moves time-tracking data between the service's database and flat files, and keeps daily
 * attendance results consistent. ProcessInFiles imports one dropped file chosen by its name and
 * then deletes it. ProcessOutFiles gathers yesterday's data for every employee row it is given
 * into one table per export kind, then writes one file for each kind whose configured name is not
 * empty. deleteFromSAP removes local employees missing from an incoming list, using the
 * number-to-id map built by LoadHashtableEmployeesTime. recalcData, recalcMoviments and
 * importMoviments rebuild results from stored or device movements, switching the shared
 * AutomaticRecalcData flag off while movements are fed in one by one, and processEmail mails an
 * alert about an employee to that employee's superiors.
 */
using DeviceConnections;
using log4net;
using RestSharp;
using SuportedDevices;
using System;
using System.Data;
using System.ServiceProcess;
using System.Timers;
using System.Collections;
using static time.track.utils.Shared;
using Newtonsoft.Json;
using time.track.logic;
using System.IO;
using time.track.utils;

namespace time.track
{
    partial class timetrackService
    {

        #region private methods

        /// <summary>
        /// Sends one alert mail about an employee to every superior of that employee who has a
        /// usable address. Nothing is sent when the employee lookup or the superior list comes back
        /// null or empty, or when type is not one of the six known alert names. Any exception, from
        /// the lookups or from the mail call, is logged and swallowed, so a caller never sees a
        /// failure.
        /// </summary>
        private void processEmail(string idEmployee, string type)
        {
            try
            {

                Log.Debug($"Employee with ID: {idEmployee}, have an alert. Type of alert: {type} ");
                DataTable dtemployees = _logic.DbMethods.getEmployee(idEmployee, true);
                DataTable dtSuperiors = _logic.DbMethods.GetEmployeeSuperior(idEmployee);

                // Both lookups must return rows: the employee row supplies the name and staff
                // number for the body, and the superior rows supply the recipients.
                if (dtSuperiors != null && dtSuperiors.Rows.Count > 0 && dtemployees != null && dtemployees.Rows.Count > 0)
                {
                    string to = "";

                    for (int i = 0; i < dtSuperiors.Rows.Count; i++)
                    {
                        // Each superior id is resolved to a full employee row by its own query. A
                        // superior whose lookup is empty is skipped without affecting the others.
                        DataTable dtSuperior = _logic.DbMethods.getEmployee(dtSuperiors.Rows[i]["idEmployeesSuperior"].ToString(), true);

                        if (dtSuperior != null && dtSuperior.Rows.Count > 0)
                        {
                            // The company address is preferred. The personal address is used only
                            // when the company value is empty or shorter than six characters, and
                            // the second check drops the superior when the fallback is also that
                            // short, e.g. a five-character value.
                            string email = dtSuperior.Rows[0]["companyEmail"].ToString();
                            if (email == "" || email.Length < 6)
                            {
                                email = dtSuperior.Rows[0]["personalEmail"].ToString();
                            }
                            if (email != "" && email.Length >= 6)
                            {
                                // Each address is followed by a semicolon, so two superiors give
                                // "x;y;". If no superior had a usable address, to stays empty and
                                // is still passed to SendEmail.
                                to = to + email + ";";
                                Log.Debug(((UseCloud ? ClientId: "") + " Send mail to: " + email));
                            }
                        }
                    }

                    string name = dtemployees.Rows[0]["name"].ToString();
                    string number = dtemployees.Rows[0]["rhEmployeeNumber"].ToString();
                    string subject = "";
                    string body = "";


                    // The type string selects a fixed Portuguese subject and body. The thresholds
                    // quoted in the texts, such as 5 consecutive days or 3 and 12 absences, are
                    // only wording here; this method does not check them.
                    switch (type)
                    {
                        case "ConsecutiveLates":
                            subject = "Aviso de atrasos";
                            body = $"Bom dia, o funcionário {name}, com o número {number} teve atrasos em 5 dias consecutivos!";
                            break;

                        case "MonthFaults":
                            subject = "Aviso de faltas mensais";
                            body = $"Bom dia, o funcionário {name}, com o número {number} teve 3 faltas injustificadas este mês!";
                            break;

                        case "YearFaults":
                            subject = "Aviso de faltas anuais";
                            body = $"Bom dia, o funcionário {name}, com o número {number} teve 12 faltas injustificadas este ano!";
                            break;

                        case "ExtraHoursDay":
                            subject = "Aviso de horas extra";
                            body = $"Bom dia, o funcionário {name}, com o número {number} atingiu o limite de horas extra diárias permitidas por lei!";
                            break;

                        case "ExtraHoursMonth":
                            subject = "Aviso de horas extra";
                            body = $"Bom dia, o funcionário {name}, com o número {number} atingiu o limite de horas extra mensais permitidas por lei!";
                            break;

                        case "ExtraHoursYear":
                            subject = "Aviso de horas extra";
                            body = $"Bom dia, o funcionário {name}, com o número {number} atingiu o limite de horas extra anuais permitidas por lei!";
                            break;

                        // An unknown alert type leaves the method before SendEmail, with nothing
                        // sent and nothing logged.
                        default:
                            return;
                    }

                    logic.Utils.SendEmail(_logic, subject, body, to, "");

                }
            }
            catch (Exception ex)
            {
                Log.Error((UseCloud ? ClientId: "") + " Error send email: ", ex);
            }
        }

        /// <summary>
        /// Builds the day's export files. For each employee row it queries every export kind whose
        /// configured file name is non-empty over yesterday and accumulates the rows per kind.
        /// After the loop it writes each kind to folderSAPOut joined with a backslash and the
        /// configured name. Any exception aborts the rest of the run, including files not yet
        /// written, and is only logged.
        /// </summary>
        private void ProcessOutFiles(string folderSAPOut, DataTable dtEmployees)
        {
            try
            {
                // Absences use a fixed six-column string schema, so every appended query row must
                // carry its values in this order. DataRowCollection.Add with an object array
                // throws when the array holds more values than the table has columns.
                DataTable dtAbsences = new DataTable();
                dtAbsences.Columns.Add("rhEmployeeNumber", typeof(string));
                dtAbsences.Columns.Add("emplName", typeof(string));
                dtAbsences.Columns.Add("startDate", typeof(string));
                dtAbsences.Columns.Add("endDate", typeof(string));
                dtAbsences.Columns.Add("reasonName", typeof(string));
                dtAbsences.Columns.Add("codereason", typeof(string));

                // These accumulators start without columns. The first non-empty query result is
                // copied into them together with its schema, and later results are appended by
                // value order onto that schema. A kind for which no employee returned rows reaches
                // its generator as an empty table with no columns.
                var dtExtraHours = new DataTable();
                var dtMoviments = new DataTable();
                var dtChangeScale = new DataTable();
                var dtChangeSchedule = new DataTable();
                var dtIDs = new DataTable();
                var dtNightWork = new DataTable();
                var dtPresences = new DataTable();
                var dtVacations = new DataTable();

                // The export window is the whole previous calendar day on the local clock. If the
                // run happens at any time on day D, start is D-1 00:00:00 and stop is D-1
                // 23:59:59. The same window is used for every employee in the run.
                DateTime startDate = DateTime.Now.AddDays(-1);
                DateTime start = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                DateTime stop = new DateTime(startDate.Year, startDate.Month, startDate.Day, 23, 59, 59);

                for (int i = 0; i < dtEmployees.Rows.Count; i++)
                {
                    string idEmployees = dtEmployees.Rows[i]["idEmployees"].ToString();
                    // Each export kind is guarded by the same non-empty-name test used when
                    // writing, so a kind is gathered exactly when its file will be written.
                    if (NameFileAbsences != "")
                    {
                        // The configured name also selects the mode. The exact name
                        // AusenciasMM.txt selects the AO query here and the AO file generator
                        // further down; any other non-empty name uses the plain variants.
                        DataTable result =
                          NameFileAbsences == "AusenciasMM.txt" ? sap.getAbsencesAO(idEmployees, start, stop): sap.getAbsences(idEmployees, start, stop);
                        if (result != null && result.Rows.Count > 0)
                        {
                            for (int j = 0; j < result.Rows.Count; j++)
                            {
                                dtAbsences.Rows.Add(result.Rows[j].ItemArray);
                            }
                        }
                    }

                    if (NameFileExtraHours != "")
                    {
                        DataTable result =
                             NameFileExtraHours == "PresencasExtrasMM.txt" ? sap.getExtraHoursAO(idEmployees, start, stop) : sap.getExtraHours(idEmployees, start, stop);

                        if (result != null && result.Rows.Count > 0)
                        {
                            // Since result is non-empty at this point, the accumulator is never
                            // empty again after the first copy. This branch therefore runs at most
                            // once per kind, and every later employee's rows take the append path.
                            if (dtExtraHours == null || dtExtraHours.Rows.Count == 0)
                            {
                                dtExtraHours = result.Copy();
                            }
                            else
                            {
                                for (int j = 0; j < result.Rows.Count; j++)
                                {
                                    dtExtraHours.Rows.Add(result.Rows[j].ItemArray);
                                }
                            }
                        }
                    }

                    if (NameFileMoviments != "")
                    {
                        // Three exclusive modes choose the movement query.
                        // MovimentsWithouTreatment takes precedence over MovimentsByCreatedAt, and
                        // the plain query over yesterday's window is used when neither flag is
                        // set.
                        if (MovimentsWithouTreatment)
                        {
                            DataTable result = sap.getMovimentsAll(idEmployees, start, stop);
                            if (result != null && result.Rows.Count > 0)
                            {
                                if (dtMoviments == null || dtMoviments.Rows.Count == 0)
                                {
                                    dtMoviments = result.Copy();
                                }
                                else
                                {
                                    for (int j = 0; j < result.Rows.Count; j++)
                                    {
                                        dtMoviments.Rows.Add(result.Rows[j].ItemArray);
                                    }
                                }
                            }
                        }
                        else if (MovimentsByCreatedAt)
                        {
                            // This mode ignores the day window. It passes only yesterday at
                            // 07:00:00 to the created-date query, with no stop time.
                            DateTime startDate2 = DateTime.Now.AddDays(-1);
                            DateTime start2 = new DateTime(startDate2.Year, startDate2.Month, startDate2.Day, 7, 0, 0);

                            DataTable result = sap.getMovimentsByCreatedDate(idEmployees, start2);
                            if (result != null && result.Rows.Count > 0)
                            {
                                if (dtMoviments == null || dtMoviments.Rows.Count == 0)
                                {
                                    dtMoviments = result.Copy();
                                }
                                else
                                {
                                    for (int j = 0; j < result.Rows.Count; j++)
                                    {
                                        dtMoviments.Rows.Add(result.Rows[j].ItemArray);
                                    }
                                }
                            }
                        }
                        else
                        {
                            DataTable result = sap.getMoviments(idEmployees, start, stop);
                            if (result != null && result.Rows.Count > 0)
                            {
                                if (dtMoviments == null || dtMoviments.Rows.Count == 0)
                                {
                                    dtMoviments = result.Copy();
                                }
                                else
                                {
                                    for (int j = 0; j < result.Rows.Count; j++)
                                    {
                                        dtMoviments.Rows.Add(result.Rows[j].ItemArray);
                                    }
                                }
                            }
                        }
                    }

                    if (NameFileChangeScale != "")
                    {
                        // Scale changes, and the IDs below, are queried per employee with no date
                        // window, so they are not limited to yesterday.
                        DataTable result = sap.getChangeScale(idEmployees);
                        if (result != null && result.Rows.Count > 0)
                        {
                            if (dtChangeScale == null || dtChangeScale.Rows.Count == 0)
                            {
                                dtChangeScale = result.Copy();
                            }
                            else
                            {
                                for (int j = 0; j < result.Rows.Count; j++)
                                {
                                    dtChangeScale.Rows.Add(result.Rows[j].ItemArray);
                                }
                            }
                        }
                    }

                    if (NameFileChangeSchedules != "")
                    {
                        // Schedule changes, night work and presences use the same yesterday window
                        // as absences.
                        DataTable result = sap.getChangeSchedule(idEmployees, start, stop);
                        if (result != null && result.Rows.Count > 0)
                        {
                            if (dtChangeSchedule == null || dtChangeSchedule.Rows.Count == 0)
                            {
                                dtChangeSchedule = result.Copy();
                            }
                            else
                            {
                                for (int j = 0; j < result.Rows.Count; j++)
                                {
                                    dtChangeSchedule.Rows.Add(result.Rows[j].ItemArray);
                                }
                            }
                        }
                    }

                    if (NameFileIDs != "")
                    {
                        DataTable result = sap.getIDs(idEmployees);
                        if (result != null && result.Rows.Count > 0)
                        {
                            if (dtIDs == null || dtIDs.Rows.Count == 0)
                            {
                                dtIDs = result.Copy();
                            }
                            else
                            {
                                for (int j = 0; j < result.Rows.Count; j++)
                                {
                                    dtIDs.Rows.Add(result.Rows[j].ItemArray);
                                }
                            }
                        }
                    }

                    if (NameFileNightWork != "")
                    {
                        DataTable result = sap.getNightWork(idEmployees, start, stop);
                        if (result != null && result.Rows.Count > 0)
                        {
                            if (dtNightWork == null || dtNightWork.Rows.Count == 0)
                            {
                                dtNightWork = result.Copy();
                            }
                            else
                            {
                                for (int j = 0; j < result.Rows.Count; j++)
                                {
                                    dtNightWork.Rows.Add(result.Rows[j].ItemArray);
                                }
                            }
                        }
                    }
                    if (NameFilePresences != "")
                    {
                        DataTable result = sap.getPresences(idEmployees, start, stop);
                        if (result != null && result.Rows.Count > 0)
                        {
                            if (dtPresences == null || dtPresences.Rows.Count == 0)
                            {
                                dtPresences = result.Copy();
                            }
                            else
                            {
                                for (int j = 0; j < result.Rows.Count; j++)
                                {
                                    dtPresences.Rows.Add(result.Rows[j].ItemArray);
                                }
                            }
                        }
                    }
                    if (NameFileVacations != "")
                    {
                        // Vacations are queried by the year of the exported day, so a run on the
                        // first day of a year fetches the previous year.
                        DataTable result = sap.getVacations(idEmployees, start.Year);
                        if (result != null && result.Rows.Count > 0)
                        {
                            if (dtVacations == null || dtVacations.Rows.Count == 0)
                            {
                                dtVacations = result.Copy();
                            }
                            else
                            {
                                for (int j = 0; j < result.Rows.Count; j++)
                                {
                                    dtVacations.Rows.Add(result.Rows[j].ItemArray);
                                }
                            }
                        }
                    }
                }

                // Files are written only after all employees have been gathered, so each file
                // holds every employee's rows for its kind.
                if (NameFileAbsences != "")
                {
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of absences"));
                    if (NameFileAbsences == "AusenciasMM.txt")
                    {
                        // The MM placeholder is replaced by the two-digit month of the run time,
                        // e.g. a run in month 3 writes Ausencias03.txt. On the first day of a
                        // month, this is the month after the exported day.
                        string file = NameFileAbsences.Replace("MM", DateTime.Now.ToString("MM"));
                        sap.generateFileAbsencesAO(folderSAPOut + "\\" + file, dtAbsences);
                    }
                    else
                    {
                        string file = NameFileAbsences;
                        sap.generateFileAbsences(folderSAPOut + "\\" + file, dtAbsences);
                    }
                    
                }

                if (NameFileExtraHours != "")
                {
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of extra hours"));
                    // Both extra-hours branches call the same generator. The special name only
                    // changes the month substitution in the file name and the query variant chosen
                    // above.
                    if(NameFileExtraHours == "PresencasExtrasMM.txt")
                    {
                        string file = NameFileExtraHours.Replace("MM", DateTime.Now.ToString("MM"));
                        sap.generateFileExtraHours(folderSAPOut + "\\" + file, dtExtraHours);
                    }
                    else
                    {
                        string file = NameFileExtraHours;
                        sap.generateFileExtraHours(folderSAPOut + "\\" + file, dtExtraHours);
                    }
                   
                }

                if (NameFileMoviments != "")
                {
                    string file = NameFileMoviments;
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of moviments"));
                    // The movement file is written the same way whichever of the three modes
                    // filled dtMoviments.
                    sap.generateFileMoviments(folderSAPOut + "\\" + file, dtMoviments);
                }

                if (NameFileChangeScale != "")
                {
                    string file = NameFileChangeScale;
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of ChangeScale"));
                    sap.generateFileChangeScale(folderSAPOut + "\\" + file, dtChangeScale);
                }

                if (NameFileChangeSchedules != "")
                {
                    string file = NameFileChangeSchedules;
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of ChangeSchedule"));
                    sap.generateFileChangeSchedule(folderSAPOut + "\\" + file, dtChangeSchedule);
                }

                if (NameFileIDs != "")
                {
                    string file = NameFileIDs;
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of IDs"));
                    sap.generateFileIDs(folderSAPOut + "\\" + file, dtIDs);
                }

                if (NameFileNightWork != "")
                {
                    string file = NameFileNightWork;
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of NightWork"));
                    sap.generateFileNightWork(folderSAPOut + "\\" + file, dtNightWork);
                }

                if (NameFilePresences != "")
                {
                    string file = NameFilePresences;
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of Presences"));
                    sap.generateFilePresences(folderSAPOut + "\\" + file, dtPresences);
                }

                if (NameFileVacations != "")
                {
                    string file = NameFileVacations;
                    Log.Debug(((UseCloud ? ClientId : "") + " Generate file of Vacations"));
                    sap.generateFileVacations(folderSAPOut + "\\" + file, dtVacations);
                }

            }
            catch (Exception ex)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error processing Out Files", ex);
            }
        }

        /// <summary>
        /// Imports one incoming file chosen by its file name, compared case-insensitively, and then
        /// deletes it. Two names carry today's month and day, and the rest are fixed names in the
        /// switch. There is no try/catch, so an exception from a reader or an importer reaches the
        /// caller and the File.Delete at the end is skipped, leaving the file in place.
        /// </summary>
        private void ProcessInFiles(String fileName)
        {
            Log.Debug(((UseCloud ? ClientId :"") + " Proccess file: " + fileName));
            DataTable dtTemp;
            int result;

            // Only today's stamp matches: on month 3, day 7, the lower-cased name must equal
            // funcionarios0307.txt. A file stamped for any other day falls through to the switch,
            // reaches the default branch and is deleted without being imported.
            if (Path.GetFileName(fileName).ToLower().Equals(
                    string.Format("Funcionarios{0:MMdd}.txt", DateTime.Now).ToLower()))
            {
                Log.Debug((UseCloud ? ClientId : "") + " Proccess Employees");
                dtTemp = sap.importFileEmployeesAO(fileName);
                // Each import pairs a reader that turns the file into a DataTable with a matching
                // importer that takes that table and returns the count logged afterwards.
                result = sap.importDataTableEmployeesAO(dtTemp, false);
                Log.Debug((UseCloud ? ClientId : "") + " End process Employees. total number of imports: " + result);
            }
            else if (Path.GetFileName(fileName).ToLower().Equals(
                string.Format("Hierarquias{0:MMdd}.txt", DateTime.Now).ToLower()))
            {
                Log.Debug((UseCloud ? ClientId : "") + " Proccess Hierarquias");
                dtTemp = sap.importFileHierarchiesAO(fileName);
                result = sap.importDataTableHierarchiesAO(dtTemp, false);
                Log.Debug((UseCloud ? ClientId : "") + " End process Hierarquias. total number of imports: " + result);
            }
            else
                switch (Path.GetFileName(fileName).ToLower())
            {
                // Cost centre, employee cost centre and company files are recognised and logged
                // only. They are not read, but they are still deleted after the switch.
                case "centros_custo.txt":
                        Log.Debug((UseCloud ? ClientId : "") + " Proccess cost center");
                        break;
                case "colaboradores.txt":
                        Log.Debug((UseCloud ? ClientId : "") + " Proccess Employees");
                        dtTemp = sap.importFileEmployees(fileName);
                        result = sap.importDataTableEmployees(dtTemp, false);                    
                        Log.Debug((UseCloud ? ClientId :"") + " End process Employees. total number of imports: " + result);
                        break;
                case "colaboradordepartamentos.txt":
                        Log.Debug((UseCloud ? ClientId :"") + " Proccess Employees Departments");
                        dtTemp = sap.importFileEmployeesDepartment(fileName);
                        // The department, scale and schedule importers take only the table. The
                        // employee, hierarchy and organizational importers also receive false as a
                        // second argument.
                        result = sap.importDataTableEmployeesDepartment(dtTemp);
                        Log.Debug((UseCloud ? ClientId :"") + " End process Employees Departments. total number of imports: " + result);
                        break;
                case "colaboradorregrapht.txt":
                        Log.Debug((UseCloud ? ClientId : "") + " Proccess employees scales");
                        dtTemp = sap.importFileEmployeesScales(fileName);
                        result = sap.importDataTableEmployeesScales(dtTemp);
                        Log.Debug((UseCloud ? ClientId :"") + " End process employees scales. total number of imports: " + result);
                        break;
                case "departamentos.txt":
                        Log.Debug((UseCloud ? ClientId : "") + " Proccess departments");
                        dtTemp = sap.importFileDepartments(fileName);
                        result = sap.importDataTableDepartments(dtTemp);
                        Log.Debug((UseCloud ? ClientId :"") + " End process departments. total number of imports: " + result);
                        break;
                case "empreg_centro_custo.txt":
                        Log.Debug((UseCloud ? ClientId :"") + " Proccess employees cost center");
                        break;
                case "empresas.txt":
                        Log.Debug((UseCloud ? ClientId :"") + " Proccess companies");
                        break;
                case "planhortrabdiario.txt":
                        Log.Debug((UseCloud ? ClientId : "") + " Proccess schedules");
                        dtTemp = sap.importFileSchedules(fileName);
                        result = sap.importDataTableSchedules(dtTemp);
                        Log.Debug((UseCloud ? ClientId :"") + " End process schedules. total number of imports: " + result);
                        break;
                case "regrasplanhortrab.txt":
                        Log.Debug((UseCloud ? ClientId :"") + " Proccess scales");
                        dtTemp = sap.importFileScales(fileName);
                        result = sap.importDataTableScales(dtTemp);
                        Log.Debug((UseCloud ? ClientId :"") + " End process scales. total number of imports: " + result);
                        break;                
                // Both organizational files log the same sapOrganizationalData label, so the log
                // does not tell them apart; only the reader and importer calls differ.
                case "dadosorganizacionais.txt":
                        Log.Debug((UseCloud ? ClientId : "") + " Proccess sapOrganizationalData ");
                        dtTemp = sap.importFileOrganizationalData(fileName);
                        result = sap.importDataTableOrganizationalData(dtTemp, false);
                        Log.Debug((UseCloud ? ClientId : "") + " End process sapOrganizationalData . total number of imports: " + result);
                        break;
                case "estruturaorganizacional.txt":
                        Log.Debug((UseCloud ? ClientId : "") + " Proccess sapOrganizationalData ");
                        dtTemp = sap.importFileOrganizationalStructure(fileName);
                        result = sap.importDataTableOrganizationalStructure(dtTemp, false);
                        Log.Debug((UseCloud ? ClientId : "") + " End process sapOrganizationalData . total number of imports: " + result);
                        break;
                default:
                    Log.Debug((UseCloud ? ClientId : "") + " File does not recognized");
                    break;
                }

            // Runs for every name that gets this far, recognised or not, so each processed file is
            // removed even when nothing was imported from it.
            File.Delete(fileName);
        }


        /// <summary>
        /// Removes local employees who are absent from res, matched by staff number. The local map
        /// goes from rhEmployeeNumber to idEmployees. Every number found in res's number column is
        /// taken out of the map, and each entry left is deleted from the database and from each
        /// enabled, connected device. Local employees with a blank rhEmployeeNumber are never in
        /// the map, so they are never removed here.
        /// </summary>
        private void deleteFromSAP(DataTable res)
        {
            try
            {
                Hashtable EmployeesHashTimeTrack = LoadHashtableEmployeesTime();
                foreach (DataRow row in res.Rows)
                {
                    try
                    {                        
                        string number = row["number"].ToString();
                        // A number in res that has no local employee is ignored. A row that fails
                        // to read is logged, and the remaining rows continue.
                        if (EmployeesHashTimeTrack.ContainsKey(number))
                        {
                            EmployeesHashTimeTrack.Remove(number);
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.Error((UseCloud ? ClientId : "") + " Error: " + ex.Message, ex);
                    }
                }
                foreach (DictionaryEntry d in EmployeesHashTimeTrack)
                {
                    Log.Debug($"Remove employee with number: {d.Value}, and id: {d.Key}");
                    // Each remaining entry's value is the idEmployees to delete; its key is the
                    // staff number that was not found in res.
                    string idEmployee = d.Value.ToString();
                    // The database delete runs before the device loop. It is not wrapped per
                    // employee, so a failure here ends the whole removal through the outer catch.
                    _logic.DbMethods.delEmployee(idEmployee, true);
                    for (int k = 0; k < _logic.Parameters.AllDevices.Count; k++)
                    {
                        try
                        {
                            DeviceConnection device = ((DeviceConnection)_logic.Parameters.AllDevices[k]);
                            if (device.Enable && device.Connected)
                            {
                                // The enrol number for the devices is read back from the employee
                                // row by id after the delete call. When that lookup returns no
                                // row, or the number is -1, the device is left untouched.
                                DataTable dtEmployee =  _logic.DbMethods.getEmployee(idEmployee, true);
                                if(dtEmployee != null && dtEmployee.Rows.Count > 0)
                                {
                                    int enrollnumber = Convert.ToInt32(dtEmployee.Rows[0]["number"]);
                                    if(enrollnumber != -1)
                                    {
                                        // The follow-up call with enrol number 0 and the device
                                        // refresh run only when deleting the employee's own enrol
                                        // data reports success. A device error is logged, and the
                                        // loop moves on to the next device.
                                        if (device.DeleteEnrollData(enrollnumber, 12))
                                        {
                                            device.DeleteEnrollData(0, 12);
                                            device.RefreshData();
                                        }
                                    }
                                }                                
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error((UseCloud ? ClientId : "") + " Error trying to verify new movs in device id " + ((DeviceConnection)_logic.Parameters.AllDevices[k]).IdDevice + " name : " + ((DeviceConnection)_logic.Parameters.AllDevices[k]).Name, ex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error removing employee from SAP", ex);
            }
           
        }

        /// <summary>
        /// Optionally closes open days with an automatic exit, then recalculates all given
        /// employees from daysBack days ago to the end of yesterday. startDate keeps the current
        /// time of day, while stopDate is yesterday at 23:59:59. With daysBack 1 the day loop runs
        /// once, for yesterday; with daysBack 0, startDate falls after stopDate and no day is
        /// visited. Errors are logged, and the closing log line is written in every case.
        /// </summary>
        private void recalcData(int daysBack, DataTable dtEmployees)
        {
            DateTime startDate;
            DateTime stopDate;
            try
            {

                startDate = DateTime.Now.AddDays(-daysBack);
                stopDate = DateTime.Now.AddDays(-1);
                stopDate = new DateTime(stopDate.Year, stopDate.Month, stopDate.Day, 23, 59, 59);

                // Automatic exits are added only when CloseDays is set. The recalculation below
                // runs either way, after any exits have been written.
                if (CloseDays)
                {

                    for (int i = 0; i < dtEmployees.Rows.Count; i++)
                    {

                        string idEmployees = dtEmployees.Rows[i]["idEmployees"].ToString();
                        DateTime date = startDate;

                        while (date < stopDate)
                        {
                            DataTable dtEmployeeSchedule = null;
                            bool hasHolliday = false;
                            bool truantFaults = false;

                            // A day is skipped when it has no schedule, when its schedule id
                            // equals oidSchedules, or when the schedule's isento flag is true.
                            if (_logic.Core.HasEmployeeSchedule(idEmployees, date, out dtEmployeeSchedule, out hasHolliday, out truantFaults))
                            {
                                if (dtEmployeeSchedule != null && dtEmployeeSchedule.Rows.Count > 0)
                                {

                                    string idSchedule = dtEmployeeSchedule.Rows[0]["idSchedules"].ToString();
                                    if (idSchedule != logic.Oids.oidSchedules && !Convert.ToBoolean(dtEmployeeSchedule.Rows[0]["isento"]))
                                    {
                                        // The working day starts at hourToChangeDay instead of
                                        // midnight and lasts 24 hours minus one second, starting a
                                        // day earlier when startPreviousDay is set. For
                                        // hourToChangeDay 05:00 the window is 05:00:00 to 04:59:59
                                        // the next day; with startPreviousDay it runs from
                                        // 05:00:00 the previous day to 04:59:59 on the date
                                        // itself.
                                        DateTime dtEntryDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                                        DateTime dtEndDay = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

                                        DateTime hourToChangeDay = Convert.ToDateTime(dtEmployeeSchedule.Rows[0]["hourToChangeDay"]);
                                        bool startPreviousDay = Convert.ToBoolean(dtEmployeeSchedule.Rows[0]["startPreviousDay"]);
                                        dtEntryDay = dtEntryDay.AddHours(hourToChangeDay.Hour).AddMinutes(hourToChangeDay.Minute);
                                        if (startPreviousDay)
                                        {
                                            dtEntryDay = dtEntryDay.AddDays(-1);
                                        }
                                        dtEndDay = dtEntryDay.AddDays(1).AddSeconds(-1);

                                        DataTable dtDayMoviments = _logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployees, dtEntryDay, dtEndDay);
                                        // Only a day with exactly three movements whose last one
                                        // is an entry is treated as missing its final exit. Any
                                        // other count, or a last movement of another type, leaves
                                        // the day unchanged.
                                        if (dtDayMoviments != null && dtDayMoviments.Rows.Count == 3)
                                        {
                                            var lastMove = dtDayMoviments.Rows[dtDayMoviments.Rows.Count - 1]["movimentType"].ToString();
                                            if (lastMove == logic.Oids.oidMovimentsTypeEntryWork ||
                                                lastMove == logic.Oids.oidMovimentsTypeEntryAfterBreak ||
                                                lastMove == logic.Oids.oidMovimentsTypeEntryExtraHours)
                                            {

                                                DateTime exitHour = Convert.ToDateTime(dtEmployeeSchedule.Rows[0]["exitHour"]);
                                                // The scheduled exit is placed on the date of
                                                // dtEntryDay, which is the previous calendar day
                                                // when startPreviousDay is set.
                                                DateTime exitHourDay = new DateTime(dtEntryDay.Year, dtEntryDay.Month, dtEntryDay.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                                                DateTime dtMove = Convert.ToDateTime(dtDayMoviments.Rows[dtDayMoviments.Rows.Count - 1]["date"]);

                                                // An exit is added only if the last entry is more
                                                // than one hour before the scheduled exit. With exit
                                                // 17:00, a last entry at 14:00 gets an automatic
                                                // exit at 17:00, while a last entry at 16:30 does
                                                // not.
                                                DateTime exitHourDayMarginNextDay = exitHourDay.AddHours(-1);

                                                if (dtMove < exitHourDayMarginNextDay)
                                                {
                                                    // The exit is skipped when IsDuplicatedMoviment
                                                    // returns true for this time and employee, so a
                                                    // rerun over the same days relies on that check to
                                                    // avoid a second automatic exit.
                                                    if (!_logic.Core.IsDuplicatedMoviment(exitHourDay, idEmployees, false))
                                                    {
                                                        _logic.DbMethods.addMoviment(exitHourDay, idEmployees, logic.Oids.oidMovimentsTypeExitWork, logic.Oids.oidDevices, string.Empty, _logic.Parameters.UserAutentication.IdUser, "Saída automática de horário", "0", string.Empty, string.Empty, true, true, false, true, 0, true, "");
                                                        Log.Info("ApplicationCore (automaticOutEmployee) - automatic schedule out moviment added for employee (" + idEmployees + ")!");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            date = date.AddDays(1);
                        }
                    }
                }

                // recalc
                Log.Debug((UseCloud ? ClientId : "") + " Total employees: " + dtEmployees.Rows.Count);
                Log.Debug((UseCloud ? ClientId : "") + " startDate: " + startDate);
                Log.Debug((UseCloud ? ClientId : "") + " stopDate: " + stopDate);
                // One recalculation call covers all employees and the whole range, and it runs
                // after all automatic exits have been written.
                _logic.Core.recalcData(dtEmployees, "", startDate, stopDate, true, false);                
            }
            catch (Exception ex)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error recalc data: "+ ex.Message, ex);
            }
            Log.Debug((UseCloud ? ClientId : "") + " Fim recalc data");
        }

        /// <summary>
        /// Replays each employee's stored movements from midnight daysBack days ago up to now, one
        /// employee at a time. Rows not manually classified go back through NewMoviment with verify
        /// method and attendance state 0. Manually classified rows are only passed to
        /// CheckMovementsParameters. An exception restores the recalculation flag, ends the whole
        /// run and is logged.
        /// </summary>
        private void recalcMoviments(int daysBack, DataTable dtEmployees)
        {
            try
            {
                DateTime firstDay = DateTime.Now;
                firstDay = firstDay.AddDays(-daysBack);
                // Unlike recalcData, the range starts at midnight and ends at the current moment,
                // so today's movements are included. For example, daysBack 2 covers the day before
                // yesterday from 00:00:00 through now.
                DateTime startDate = firstDay.Date;
                DateTime stopDate = DateTime.Now;

                // recalc
                Log.Debug((UseCloud ? ClientId : "") + " Total employees: " + dtEmployees.Rows.Count);
                Log.Debug((UseCloud ? ClientId : "") + " startDate: " + startDate);
                Log.Debug((UseCloud ? ClientId : "") + " stopDate: " + stopDate);

                for (int i = 0; i < dtEmployees.Rows.Count; i++)
                {
                    var idEmployee = dtEmployees.Rows[i]["idEmployees"].ToString();
                    Log.Debug((UseCloud ? ClientId : "") + " idEmployee: " + idEmployee);
                    // The interval query takes a list of employees, so each employee is wrapped in
                    // a one-element list.
                    var lstEmp = new System.Collections.Generic.List<string>();
                    lstEmp.Add(idEmployee);
                    var employeeMoviments = _logic.DbMethods.GetMovimentsFromIntervalByEmp(lstEmp, startDate, stopDate);
                    if (employeeMoviments != null)
                    {
                        // Automatic recalculation is switched off while the movements are replayed
                        // and then restored to its previous value, also when a replay throws. This
                        // is done per employee, so each replayed movement does not trigger its own
                        // recalculation.
                        var currConfig = _logic.Parameters.AutomaticRecalcData;
                        _logic.Parameters.AutomaticRecalcData = false;

                        try
                        {
                            foreach (DataRow dr in employeeMoviments.Rows)
                            {
                                var idDevice = dr["device"].ToString();
                                int verifyMethod = 0;
                                DateTime date = Convert.ToDateTime(dr["date"]);
                                int enrollNumber = Convert.ToInt32(dr["number"]);
                                int attState = 0;
                                var workCode = dr["workCode"].ToString();

                                // manualyClassified decides the path. False rows are re-fed with
                                // the row's own device, date, number, work code, employee id and
                                // name. True rows are not re-fed through NewMoviment.
                                if (!Convert.ToBoolean(dr["manualyClassified"]))
                                {
                                    Log.Debug((UseCloud ? ClientId : "") + " main.Core.NewMoviment(idDevice, verifyMethod, date, enrollNumber, attState, false, workCode, true);");
                                    Log.Debug(idDevice + " " + verifyMethod + " " + date + " " + enrollNumber + " " + attState + " " + false.ToString() + " " + workCode + " " + true.ToString());

                                    _logic.Core.NewMoviment(idDevice, verifyMethod, date, enrollNumber, attState, false, workCode, true, -1, dr["idEmployees"].ToString(), dr["name"].ToString());
                                }

                                else
                                {
                                    _logic.Core.CheckMovementsParameters(dr["idEmployees"].ToString(), workCode, date, idDevice, dr["latitude"].ToString(), dr["longitude"].ToString(), null, true);
                                    Log.Debug((UseCloud ? ClientId : "") + " Moviment manualyClassified");
                                    Log.Debug((UseCloud ? ClientId : "") + " idDevice: " + idDevice + " verifyMethod: " + verifyMethod + " date: " + date + " enrollNumber: " + enrollNumber + " attState: " + attState);

                                }
                            }
                        }
                        finally
                        {
                            _logic.Parameters.AutomaticRecalcData = currConfig;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error recalc moviments: " + ex.Message, ex);
            }
            Log.Debug((UseCloud ? ClientId : "") + " Fim");



        }

        /// <summary>
        /// Polls every configured device for new movements over daysBack days, with automatic
        /// recalculation switched off, then restores the previous flag value. A failing device is
        /// logged with its id and name, and the loop continues with the next device, so one failing
        /// device does not block the others.
        /// </summary>
        protected void importMoviments(int daysBack)
        {
            try
            {
                bool previous = _logic.Parameters.AutomaticRecalcData;
                _logic.Parameters.AutomaticRecalcData = false;
                for (int i = 0; i < _logic.Parameters.AllDevices.Count; i++)
                    try
                    {
                        Log.Debug((UseCloud ? ClientId : "") + " _logic.Parameters.AllDevices [" + i + "]");
                        VerifyNewMovsDevice((DeviceConnection)_logic.Parameters.AllDevices[i], daysBack);
                        Log.Debug(string.Format("FormMain: after VerifyNewMovsDevice({0} )", i));
                    }
                    catch (Exception ex)
                    {
                        Log.Error((UseCloud ? ClientId : "") + " Error trying to verify new movs in device id " + ((DeviceConnection)_logic.Parameters.AllDevices[i]).IdDevice + " name : " + ((DeviceConnection)_logic.Parameters.AllDevices[i]).Name, ex);
                    }

                _logic.Parameters.AutomaticRecalcData = previous;
            }
            catch (Exception e)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error import moviments, thread: " + e.Message, e);
            }
        }

        /// <summary>
        /// Builds a map from rhEmployeeNumber to idEmployees over all employees returned for the
        /// current UserAutentication user. Blank numbers are skipped, and when a number appears
        /// more than once, the first row read wins. A failing row is logged and skipped. If the
        /// query result is null or cannot be read, the outer catch logs it and the map comes back
        /// empty or partial.
        /// </summary>
        public Hashtable LoadHashtableEmployeesTime()
        {
            Hashtable employeesByNumber = new Hashtable();
            DataTable dtAllEmployees = _logic.DbMethods.getAllEmployeesDetails(_logic.Parameters.UserAutentication.IdUser, false, false);
            try
            {
                Log.Debug((UseCloud ? ClientId : "") + " dtAllEmployees: " + dtAllEmployees.Rows.Count);
                if (dtAllEmployees == null)
                    return employeesByNumber;

                foreach (DataRow dr in dtAllEmployees.Rows)
                {
                    try
                    {
                        string rh = dr["rhEmployeeNumber"].ToString();
                        if (rh != "")
                        {
                            if (!employeesByNumber.ContainsKey(rh))
                            {
                                employeesByNumber.Add(rh, dr["idEmployees"].ToString());
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.Error((UseCloud ? ClientId : "") + " Error: " + ex.Message, ex);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error Loading HashtableAssiduityEmployees in form Main! " + ex.Message, ex);
            }

            // The source table is disposed after use; the map holds only the strings read out of
            // its rows.
            dtAllEmployees?.Dispose();
            return employeesByNumber;
        }

        #endregion
    }
}
