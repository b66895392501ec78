/*
 * Pushes pending employee data changes from the local database to a remote HR web service.
 * processSapWS reads change rows, one per changed field, and walks them employee by employee,
 * relying on the rows of each employee being adjacent. It gathers each employee's new values in
 * local variables. When that employee's last row is reached, it sends address, bank, fiscal,
 * personal, communication and identity-document updates, but only those whose fields changed. It
 * then resets the variables and deletes that employee's rows. updateDocument fills empty document
 * fields from the row's current values before sending. processSapWSTeste sends one fixed request
 * of each kind, and GetCurrentDirectory returns the assembly's folder with a trailing backslash.
 */
using System;
using System.IO;
using System.Data;
using System.Net;
using System.Reflection;
using time.track.logic;
using static time.track.utils.Shared;
using timetrackService.TalrirelSAP;

namespace time.track
{
    partial class timetrackService
    {
        /// <summary>
        /// Builds the folder path from the running assembly's file location rather than the process
        /// working directory, so the result does not depend on how the service was started. The
        /// trailing backslash lets callers append a file name directly. Example: an assembly at
        /// C:\svc\app.dll yields "C:\svc\".
        /// </summary>
        public static string GetCurrentDirectory()
        {
            // GetDirectoryName strips the file name from the assembly's full path, leaving only
            // its folder.
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Appends the separator only when it is absent, so a path that already ends in one is
            // not doubled.
            if (!dir.EndsWith("\\"))
            {
                dir = dir + "\\";
            }

            return dir;
        }

        #region SAP WS

        /// <summary>
        /// Runs one synchronisation pass over the change table. Each update request has its own
        /// try, so a failed request is logged and the employee's other requests still run. The
        /// outer try catches what escapes those, such as a parse error in the field switch or a
        /// failed delete. That ends the pass, and unprocessed rows stay in the table for the next
        /// call.
        /// </summary>
        private void processSapWS()
        {
            try
            {
                // Each row carries one changed field (name, value, oldValue) and also the
                // employee's current stored columns (address, city, postalCode, phones,
                // maritalStatus, dependenceNumber, vigilantNumber, identity-ticket fields). The
                // group-end sections use those stored columns to complete a request. The grouping
                // test further down compares idEmployees with the next row only, so an employee
                // whose rows were not adjacent would be handled as several groups.
                DataTable dtEmployeesDataChanged = _logic.DbMethods.getEmployeesDataChanged(true, false, "");

                // With a null or empty table nothing is done, and no web service client is
                // created.
                if (dtEmployeesDataChanged != null && dtEmployeesDataChanged.Rows.Count > 0)
                {
                    // One client is shared by every employee and every request in this pass.
                    ZWS_HR_EMPLOYEE wsEmployee = new ZWS_HR_EMPLOYEE();
                    wsEmployee.Credentials = new NetworkCredential(SapWSLogin, SapWSPassword);
                    // The proxy timeout is in milliseconds: 3600000 ms allows each call up to one
                    // hour.
                    wsEmployee.Timeout = 3600000;

                    // Per-employee accumulators. An empty string means no change row for that
                    // field has been seen in the current employee's group. They are filled by the
                    // switch and reset after the group is sent.
                    string identityTicketCity = "";
                    string identityTicketDate = "";
                    string emissionDate = "";
                    string numberDoc = "";
                    string passportNumber = "";
                    string email = "";
                    string personalMaritalStatus = "";
                    // Uses -1 rather than an empty string as its "no change" marker, because it
                    // holds an int that is sent as PChildNr.
                    int vigilantNumber = -1;
                    // maritalStatus holds the one-letter code for the fiscal request, while
                    // personalMaritalStatus holds the numeric code for the personal-data request.
                    // Both are set from one change row.
                    string maritalStatus = "";
                    string dependenceNumber = "";
                    string iban = "";
                    string bankl = "";
                    string bankn = "";
                    string bkont = "";
                    string address = "";
                    string Location = "";
                    string postalCode = "";
                    string mobilePhone = "";
                    string housePhone = "";
                    // First row of the employee whose changes are being collected.
                    int firstRowOfEmployee = 0;

                    for (int i = 0; i < dtEmployeesDataChanged.Rows.Count; i++)
                    {
                        //get dados da mudanca e formatar datas
                        string number = dtEmployeesDataChanged.Rows[i]["number"].ToString();
                        // employeeName and oldValue are only written to the debug log; they do not
                        // affect any request.
                        string employeeName = dtEmployeesDataChanged.Rows[i]["employeeName"].ToString();
                        // The "name" column holds the changed field's name, and that name selects
                        // the case below. A name with no matching case is logged, and its row is
                        // still deleted with the employee's other rows.
                        string fieldName = dtEmployeesDataChanged.Rows[i]["name"].ToString();
                        string value = dtEmployeesDataChanged.Rows[i]["value"].ToString();
                        string oldValue = dtEmployeesDataChanged.Rows[i]["oldValue"].ToString();

                        Log.Debug(string.Format("number: {0}, employeeName: {1}, name: {2}, value: {3}, oldValue: {4}", number, employeeName, fieldName, value, oldValue));
                        // A later row for the same field within one group overwrites the earlier
                        // value, so the last change row of that field is the one sent.
                        switch (fieldName)
                        {
                            case "address":
                                {
                                    address = value;
                                    break;
                                }
                            case "postalCode":
                                {
                                    postalCode = value;
                                    break;
                                }
                            case "city":
                                {
                                    // The changed city value is an id, which is resolved to a name
                                    // through the cities lookup. If no city row is found, Location
                                    // keeps its prior value. When that value is empty, the
                                    // group-end fallback reads the stored city column instead.
                                    DataTable dtCity = _logic.DbMethods.getCitiesById(value);
                                    if (dtCity != null && dtCity.Rows.Count > 0)
                                    {
                                        Location = dtCity.Rows[0]["name"].ToString();
                                    }
                                    break;
                                }
                            case "personalHousePhone":
                                {
                                    housePhone = value;
                                    break;
                                }
                            case "personalMobilePhone":
                                {
                                    mobilePhone = value;
                                    break;
                                }
                            case "nib":
                                {
                                    // Takes the last 21 characters of the IBAN (the changed value)
                                    // and splits them into bank key (8), account number (11) and
                                    // check digits (2).
                                    // Example: "PT50003509950066660053019" (25 characters) loses
                                    // its first 4 characters. That leaves bankl "00350995", bankn
                                    // "00666600530" and bkont "19". Anything of 21 characters or
                                    // fewer is not split, only logged: the bank update still sends
                                    // the IBAN, and the three parts keep their previous values.
                                    iban = value;
                                    if (iban.Length > 21)
                                    {
                                        string nib = iban;
                                        while (nib.Length > 21)
                                        {
                                            nib = nib.Remove(0, 1);
                                        }
                                        bankl = nib.Substring(0, 8);
                                        bankn = nib.Substring(8, 11);
                                        bkont = nib.Substring(19, 2);
                                    }
                                    else
                                    {
                                        // Messages are prefixed with ClientId only when UseCloud
                                        // is set; otherwise the prefix is empty.
                                        Log.Debug((UseCloud ? ClientId : "") + " IBAN less than 21, not possible obtain bank data");
                                    }
                                    break;
                                }
                            case "dependenceNumber":
                                {
                                    dependenceNumber = value;
                                    break;
                                }

                            case "maritalStatus":
                                {
                                    // One stored code sets both marital fields. Code "1" gives "M"
                                    // and every other listed code gives "S". The numeric code is
                                    // passed through for "0", "1" and "5", while "2" and "3" swap
                                    // and "4" becomes "6". A value outside "0" to "5" matches no
                                    // case, leaves both fields unchanged and so triggers neither
                                    // request.
                                    switch (value)
                                    {
                                        case "0":
                                            {
                                                personalMaritalStatus = "0";
                                                maritalStatus = "S";
                                                break;
                                            }
                                        case "1":
                                            {
                                                personalMaritalStatus = "1";
                                                maritalStatus = "M";
                                                break;
                                            }
                                        case "2":
                                            {
                                                personalMaritalStatus = "3";
                                                maritalStatus = "S";
                                                break;
                                            }
                                        case "3":
                                            {
                                                personalMaritalStatus = "2";
                                                maritalStatus = "S";
                                                break;
                                            }
                                        case "4":
                                            {
                                                personalMaritalStatus = "6";
                                                maritalStatus = "S";
                                                break;
                                            }
                                        case "5":
                                            {
                                                personalMaritalStatus = "5";
                                                maritalStatus = "S";
                                                break;
                                            }
                                    }
                                    break;
                                }
                            case "numberOfChilds":
                                {
                                    // Any value that is not an integer throws here. That escapes
                                    // to the outer catch, which ends the whole run. Employees
                                    // already sent have their rows deleted, and the rest are kept
                                    // for a later run.
                                    vigilantNumber = Convert.ToInt32(value);
                                    break;
                                }
                            case "personalEmail":
                                {
                                    email = value;
                                    break;
                                }
                            case "identityTicket":
                                {
                                    numberDoc = value;
                                    break;
                                }
                            case "identityTicketDate":
                                {
                                    // Convert.ToDateTime parses with the current culture, so an
                                    // unparsable value throws and ends the pass through the outer
                                    // catch. The date is reformatted to yyyy-MM-dd and copied into
                                    // emissionDate.
                                    identityTicketDate = Convert.ToDateTime(value).ToString("yyyy-MM-dd");
                                    emissionDate = identityTicketDate;
                                    break;
                                }
                            case "identityTicketCity":
                                {
                                    // Resolved the same way as the address city: the id is looked
                                    // up, and the name is kept only if a city row exists.
                                    DataTable dtCity = _logic.DbMethods.getCitiesById(value);
                                    if (dtCity != null && dtCity.Rows.Count > 0)
                                    {
                                        identityTicketCity = dtCity.Rows[0]["name"].ToString();
                                    }
                                    break;
                                }
                            case "passportNumber":
                                {
                                    passportNumber = value;
                                    break;
                                }
                        }
                        //CASO TENHA MUDANCAS, PROCURAR COLUNA QUE NAO ESTEJA NULA, COLOCANDO-A E ENVIANDO-A
                        if (i == dtEmployeesDataChanged.Rows.Count - 1 || dtEmployeesDataChanged.Rows[i]["idEmployees"].ToString() != dtEmployeesDataChanged.Rows[i + 1]["idEmployees"].ToString())
                        {
                            //SAP UPDATE ADDRESS
                            try
                            {
                                // Reached once per employee, on the group's last row: either the
                                // row is last in the table, or the next row has a different
                                // idEmployees. The address request is sent only if at least one of
                                // its five fields changed. Fields that did not change are then
                                // taken from this row's stored columns, so the request carries a
                                // complete address rather than blanks.
                                if (address != "" || Location != "" || postalCode != "" || mobilePhone != "" || housePhone != "")
                                {
                                    if (address == "")
                                    {
                                        address = dtEmployeesDataChanged.Rows[i]["address"].ToString();
                                    }
                                    if (Location == "")
                                    {
                                        // The stored city is also an id. If the lookup finds no
                                        // row, Location stays as the raw id string and is sent
                                        // that way.
                                        Location = dtEmployeesDataChanged.Rows[i]["city"].ToString();
                                        DataTable dtCity = _logic.DbMethods.getCitiesById(Location);
                                        if (dtCity != null && dtCity.Rows.Count > 0)
                                        {
                                            Location = dtCity.Rows[0]["name"].ToString();
                                        }
                                    }
                                    if (postalCode == "")
                                    {
                                        postalCode = dtEmployeesDataChanged.Rows[i]["postalCode"].ToString();
                                    }
                                    if (mobilePhone == "")
                                    {
                                        mobilePhone = dtEmployeesDataChanged.Rows[i]["personalMobilePhone"].ToString();
                                    }
                                    if (housePhone == "")
                                    {
                                        housePhone = dtEmployeesDataChanged.Rows[i]["personalHousePhone"].ToString();
                                    }
                                    // The begin date is today and the end date is left empty. The
                                    // mobile phone is sent twice, as PTelnr and as the "CELL"
                                    // number, while the house phone goes in as the "TEL2" number.
                                    ZhrFmUpdateAddressData lv_updateAddressData = new ZhrFmUpdateAddressData();
                                    lv_updateAddressData.PPernr = number;
                                    lv_updateAddressData.PBegda = DateTime.Now.ToString("yyyy-MM-dd");
                                    lv_updateAddressData.PEndda = "";
                                    lv_updateAddressData.PName2 = "";
                                    lv_updateAddressData.PStras = address;
                                    lv_updateAddressData.PLocat = Location;
                                    lv_updateAddressData.PPstlz = postalCode;
                                    lv_updateAddressData.PLand1 = "PT";
                                    lv_updateAddressData.PTelnr = mobilePhone;
                                    lv_updateAddressData.PCom01 = "TEL2";
                                    lv_updateAddressData.PNum01 = housePhone;
                                    lv_updateAddressData.PCom02 = "CELL";
                                    lv_updateAddressData.PNum02 = mobilePhone;
                                    lv_updateAddressData.PCom03 = "";
                                    lv_updateAddressData.PNum03 = "";
                                    ZhrFmUpdateAddressDataResponse myhrFmUpdateAddressDataResponse = wsEmployee.ZhrFmUpdateAddressData(lv_updateAddressData);
                                    // The request counts as successful when the response is not
                                    // null and its ObjReturn is null or has an empty Id. Anything
                                    // else logs the returned message fields. The same check is
                                    // used for every request in this file.
                                    if (myhrFmUpdateAddressDataResponse != null && (myhrFmUpdateAddressDataResponse.ObjReturn == null || myhrFmUpdateAddressDataResponse.ObjReturn.Id == ""))
                                    {
                                        Log.Debug((UseCloud ? ClientId : "") + " Change UPDATE ADDRESS DATA data success");
                                    }
                                    else
                                    {
                                        Log.Error(string.Format("Error UPDATE ADDRESS DATA: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateAddressDataResponse.ObjReturn.Message, myhrFmUpdateAddressDataResponse.ObjReturn.MessageV1, myhrFmUpdateAddressDataResponse.ObjReturn.MessageV2, myhrFmUpdateAddressDataResponse.ObjReturn.MessageV3, myhrFmUpdateAddressDataResponse.ObjReturn.MessageV4));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catching here keeps one failing request from stopping the bank,
                                // fiscal, personal, communication and document updates for the
                                // same employee.
                                Log.Error((UseCloud ? ClientId : "") + " Error update address data: " + ex.Message, ex);
                            }
                            //SAP UPDATE BANK DATA
                            try
                            {
                                //IF THERE IS A NIB OR IBAN ON TABLE, SENT TO SAP AND DELETED THE DATA CHANGED
                                if (iban != "")
                                {
                                    // Sent whenever a nib change row set iban. If that IBAN had 21
                                    // characters or fewer, the split did not run, so bankl, bankn
                                    // and bkont are empty unless an earlier nib row of the same
                                    // group filled them.
                                    ZhrFmUpdateBankData lv_updateBankData = new ZhrFmUpdateBankData();
                                    lv_updateBankData.PBankl = bankl;
                                    lv_updateBankData.PBankn = bankn;
                                    // The country and currency ("PT", "EUR") and the remaining
                                    // codes are fixed values sent with every bank request; only
                                    // the bank parts, IBAN, personnel number and begin date vary.
                                    lv_updateBankData.PBanks = "PT";
                                    lv_updateBankData.PBegda = DateTime.Now.ToString("yyyy-MM-dd");
                                    lv_updateBankData.PBkont = bkont;
                                    lv_updateBankData.PBnksa = "0";
                                    lv_updateBankData.PEmftx = "";
                                    lv_updateBankData.PEndda = "";
                                    lv_updateBankData.PIban = iban;
                                    lv_updateBankData.PPernr = number;
                                    lv_updateBankData.PWaers = "EUR";
                                    lv_updateBankData.PZlsch = "P";
                                    lv_updateBankData.PZweck = "SALA";
                                    ZhrFmUpdateBankDataResponse myhrFmUpdateBankDataResponse = wsEmployee.ZhrFmUpdateBankData(lv_updateBankData);
                                    if (myhrFmUpdateBankDataResponse != null && (myhrFmUpdateBankDataResponse.ObjReturn == null || myhrFmUpdateBankDataResponse.ObjReturn.ID == ""))
                                    {
                                        Log.Debug((UseCloud ? ClientId : "") + " Change UPDATE BANK DATA success");
                                    }
                                    else
                                    {
                                        Log.Error(string.Format("Error UPDATE BANK DATA: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE, myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE_V1, myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE_V2, myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE_V3, myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE_V4));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " Error update bank data: " + ex.Message, ex);
                            }
                            //SAP UPDATE FISCAL DATA
                            try
                            {
                                //IF THERE IS A MARITAL STATUS OR DEPENDENCE NUMBER ON TABLE, SENT TO SAP AND DELETED THE DATA CHANGED
                                if (maritalStatus != "" || dependenceNumber != "")
                                {
                                    //ONLY IF THERE IS ONE OF THEM, GET THE OTHER TO SENT
                                    if (maritalStatus == "")
                                    {
                                        // Fallback for when only the number of dependants changed:
                                        // stored code "1" gives "M", and any other stored value,
                                        // including empty, gives "S". These are the same letters
                                        // the switch chooses.
                                        if (dtEmployeesDataChanged.Rows[i]["maritalStatus"].ToString() == "1")
                                        {
                                            maritalStatus = "M";
                                        }
                                        else
                                        {
                                            maritalStatus = "S";
                                        }

                                    }
                                    if (dependenceNumber == "")
                                    {
                                        // May be empty if the stored column is null; the request
                                        // is still sent with whatever this yields.
                                        dependenceNumber = dtEmployeesDataChanged.Rows[i]["dependenceNumber"].ToString();
                                    }
                                    // Only begin date, marital status, number of dependants and
                                    // personnel number are filled; every other field is sent
                                    // empty.
                                    ZhrFmUpdateFiscalData lv_updateFiscalData = new ZhrFmUpdateFiscalData();
                                    lv_updateFiscalData.PBegda = DateTime.Now.ToString("yyyy-MM-dd");
                                    lv_updateFiscalData.PCodrf = "";
                                    lv_updateFiscalData.PEndda = "";
                                    lv_updateFiscalData.PFname = "";
                                    lv_updateFiscalData.PHspse = "";
                                    lv_updateFiscalData.PIncat = "";
                                    lv_updateFiscalData.PMstat = maritalStatus;
                                    lv_updateFiscalData.PNdeph = "";
                                    lv_updateFiscalData.PNrdep = dependenceNumber;
                                    lv_updateFiscalData.PPernr = number;
                                    lv_updateFiscalData.PResid = "";
                                    lv_updateFiscalData.PWspse = "";
                                    ZhrFmUpdateFiscalDataResponse myhrFmUpdateFiscalData = wsEmployee.ZhrFmUpdateFiscalData(lv_updateFiscalData);
                                    if (myhrFmUpdateFiscalData != null && (myhrFmUpdateFiscalData.ObjReturn == null || myhrFmUpdateFiscalData.ObjReturn.ID == ""))
                                    {
                                        Log.Debug((UseCloud ? ClientId : "") + " Change UPDATE FISCAL DATA success");
                                    }
                                    else
                                    {
                                        Log.Error(string.Format("Error UPDATE FISCAL DATA: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateFiscalData.ObjReturn.MESSAGE, myhrFmUpdateFiscalData.ObjReturn.MESSAGE_V1, myhrFmUpdateFiscalData.ObjReturn.MESSAGE_V2, myhrFmUpdateFiscalData.ObjReturn.MESSAGE_V3, myhrFmUpdateFiscalData.ObjReturn.MESSAGE_V4));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " Error update fiscal data: " + ex.Message, ex);
                            }
                            //SAP UPDATE PERSONAL DATA
                            try
                            {
                                //IF THERE IS A Vigilantes OR MARITAL STATUS ON TABLE, SENT TO SAP AND DELETED THE DATA CHANGED
                                if (vigilantNumber != -1 || personalMaritalStatus != "")
                                {
                                    //ONLY IF THERE ARE ONE OF THEM, GET THE OTHER TO SENT
                                    if (vigilantNumber == -1)
                                    {
                                        // Convert.ToInt32 throws on a null (DBNull) or non-numeric
                                        // stored value. In that case this request is skipped and
                                        // logged by the catch below, while the employee's other
                                        // requests still run.
                                        vigilantNumber = Convert.ToInt32(dtEmployeesDataChanged.Rows[i]["vigilantNumber"]);
                                    }
                                    if (personalMaritalStatus == "")
                                    {
                                        // Fallback for when only the number of children changed.
                                        // It applies the same code mapping as the switch, for
                                        // example stored "3" gives "2". A stored value outside "0"
                                        // to "5" leaves personalMaritalStatus empty, and the
                                        // request is sent with it empty.
                                        if (dtEmployeesDataChanged.Rows[i]["maritalStatus"].ToString() == "0")
                                        {
                                            personalMaritalStatus = "0";
                                        }
                                        else if (dtEmployeesDataChanged.Rows[i]["maritalStatus"].ToString() == "1")
                                        {
                                            personalMaritalStatus = "1";
                                        }
                                        else if (dtEmployeesDataChanged.Rows[i]["maritalStatus"].ToString() == "2")
                                        {
                                            personalMaritalStatus = "3";
                                        }
                                        else if (dtEmployeesDataChanged.Rows[i]["maritalStatus"].ToString() == "3")
                                        {
                                            personalMaritalStatus = "2";
                                        }
                                        else if (dtEmployeesDataChanged.Rows[i]["maritalStatus"].ToString() == "4")
                                        {
                                            personalMaritalStatus = "6";
                                        }
                                        else if (dtEmployeesDataChanged.Rows[i]["maritalStatus"].ToString() == "5")
                                        {
                                            personalMaritalStatus = "5";
                                        }
                                    }
                                    ZhrFmUpdatePersonalData lv_updatePersonalData = new ZhrFmUpdatePersonalData();
                                    lv_updatePersonalData.PBegda = DateTime.Now.ToString("yyyy-MM-dd");
                                    lv_updatePersonalData.PChildNr = vigilantNumber;
                                    // The generated proxy serialises an int field only when its
                                    // matching Specified flag is true. Without this line PChildNr
                                    // would be left out of the message.
                                    lv_updatePersonalData.PChildNrSpecified = true;
                                    lv_updatePersonalData.PEndda = "";
                                    lv_updatePersonalData.PMaritalStatus = personalMaritalStatus;
                                    lv_updatePersonalData.PPernr = number;
                                    ZhrFmUpdatePersonalDataResponse myhrFmUpdatePersonalData = wsEmployee.ZhrFmUpdatePersonalData(lv_updatePersonalData);
                                    if (myhrFmUpdatePersonalData != null && (myhrFmUpdatePersonalData.ObjReturn == null || myhrFmUpdatePersonalData.ObjReturn.ID == ""))
                                    {
                                        Log.Debug((UseCloud ? ClientId : "") + " Change UPDATE PERSONAL DATA success");
                                    }
                                    else
                                    {
                                        Log.Error(string.Format("Error UPDATE PERSONAL DATA: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdatePersonalData.ObjReturn.MESSAGE, myhrFmUpdatePersonalData.ObjReturn.MESSAGE_V1, myhrFmUpdatePersonalData.ObjReturn.MESSAGE_V2, myhrFmUpdatePersonalData.ObjReturn.MESSAGE_V3, myhrFmUpdatePersonalData.ObjReturn.MESSAGE_V4));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " Error update personal data: " + ex.Message, ex);
                            }
                            //SAP UPDATE COMM DATA
                            try
                            {
                                // Sent only when the email changed. There is no fallback from
                                // stored columns because this request carries that single value.
                                if (email != "")
                                {
                                    ZhrFmUpdateCommData lv_updateCommData = new ZhrFmUpdateCommData();
                                    lv_updateCommData.PBegda = DateTime.Now.ToString("yyyy-MM-dd");
                                    lv_updateCommData.PEndda = "";
                                    lv_updateCommData.PPernr = number;
                                    lv_updateCommData.PUsrid = "";
                                    lv_updateCommData.PUsridLong = email;
                                    lv_updateCommData.PUsrty = "0010";
                                    ZhrFmUpdateCommDataResponse myhrFmUpdateCommData = wsEmployee.ZhrFmUpdateCommData(lv_updateCommData);
                                    if (myhrFmUpdateCommData != null && (myhrFmUpdateCommData.ObjReturn == null || myhrFmUpdateCommData.ObjReturn.ID == ""))
                                    {
                                        Log.Debug((UseCloud ? ClientId : "") + " Change UPDATE COMM DATA success");
                                    }
                                    else
                                    {
                                        Log.Error(string.Format("Error UPDATE COMM DATA: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateCommData.ObjReturn.MESSAGE, myhrFmUpdateCommData.ObjReturn.MESSAGE_V1, myhrFmUpdateCommData.ObjReturn.MESSAGE_V2, myhrFmUpdateCommData.ObjReturn.MESSAGE_V3, myhrFmUpdateCommData.ObjReturn.MESSAGE_V4));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " Error update comm data: " + ex.Message, ex);
                            }
                            //SAP UPDATE DOCUMENT
                            try
                            {
                                //IF THERE IS A passport ON TABLE, SENT TO SAP AND DELETED THE DATA CHANGED
                                if (passportNumber != "")
                                {
                                    // Passport update, type code "02". The identity-ticket city
                                    // and date go with it too, filled from stored columns by
                                    // updateDocument when they did not change.
                                    updateDocument(wsEmployee, identityTicketCity, identityTicketDate, emissionDate, passportNumber, "02", number, dtEmployeesDataChanged, i);
                                }
                                //IF THERE IS A citizencard ON TABLE, SENT TO SAP AND DELETED THE DATA CHANGED
                                if ((numberDoc != "" || identityTicketDate != "") || identityTicketCity != "")
                                {
                                    // Citizen-card update, type code "06", sent when the card
                                    // number, date or city changed. Both document calls share one
                                    // try, so if the passport call throws, this one is skipped for
                                    // this employee.
                                    updateDocument(wsEmployee, identityTicketCity, identityTicketDate, emissionDate, numberDoc, "06", number, dtEmployeesDataChanged, i);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " Error update document: " + ex.Message, ex);
                            }
                            // Clears every accumulator before the next employee's group starts;
                            // without this, one employee's changes would be sent again with the
                            // next employee's requests.
                            identityTicketCity = "";
                            identityTicketDate = "";
                            emissionDate = "";
                            numberDoc = "";
                            passportNumber = "";
                            email = "";
                            personalMaritalStatus = "";
                            vigilantNumber = -1;
                            maritalStatus = "";
                            dependenceNumber = "";
                            iban = "";
                            bankl = "";
                            bankn = "";
                            bkont = "";
                            address = "";
                            Location = "";
                            postalCode = "";
                            mobilePhone = "";
                            housePhone = "";

                            // The employee's change rows are deleted once its requests were made,
                            // whatever their outcome. A failed update is therefore recorded only
                            // in the log. Rows of an employee whose group ends in an exception are
                            // kept for a later run.
                            for (int r = firstRowOfEmployee; r <= i; r++)
                            {
                                // Each row is deleted by its own idEmployeesDataChanged, covering
                                // all rows from the group's first row to the current one.
                                _logic.DbMethods.deleteEmployeesDataChanged(dtEmployeesDataChanged.Rows[r]["idEmployeesDataChanged"].ToString());
                            }
                            // Moves the group start to the next row, so the next employee's delete
                            // loop begins where this one ended.
                            firstRowOfEmployee = i + 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception reaching here ends the pass for the remaining employees; only the
                // groups already finished had their rows deleted.
                Log.Error((UseCloud ? ClientId : "") + " ERROR: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Sends one identity-document request of the given type code. Parameters left empty by the
        /// caller are filled from row i, the group's last row. The city comes from the cities
        /// lookup of the stored id, the date is parsed and reformatted to yyyy-MM-dd, and the
        /// number is read from the identityTicket column. The strings are passed by value, so these
        /// fills do not change the caller's accumulators. Exceptions are not caught here and reach
        /// the caller's document catch.
        /// </summary>
        private void updateDocument(ZWS_HR_EMPLOYEE lv_ws_employee, string identityTicketCity, string identityTicketDate, string emissionDate, string numberDoc, string code, string number, DataTable dtEmployeesDataChanged, int i)
        {
            if (identityTicketCity == "")
            {
                // If the stored city id has no match, identityTicketCity stays empty and is sent
                // empty as PAuth1.
                DataTable dtCity = _logic.DbMethods.getCitiesById(dtEmployeesDataChanged.Rows[i]["identityTicketCity"].ToString());
                if (dtCity != null && dtCity.Rows.Count > 0)
                {
                    identityTicketCity = dtCity.Rows[0]["name"].ToString();
                }
            }
            if (identityTicketDate == "")
            {
                // Convert.ToDateTime on a null (DBNull) stored date throws, and the caller logs
                // it. For passport and card alike, this means no document request is sent unless a
                // date is available.
                identityTicketDate = Convert.ToDateTime(dtEmployeesDataChanged.Rows[i]["identityTicketDate"]).ToString("yyyy-MM-dd");
                emissionDate = identityTicketDate;
            }
            if (numberDoc == "")
            {
                numberDoc = dtEmployeesDataChanged.Rows[i]["identityTicket"].ToString();
            }

            ZhrFmUpdateDocument lv_updateDocument = new ZhrFmUpdateDocument();
            lv_updateDocument.PAuth1 = identityTicketCity;
            lv_updateDocument.PBegda = DateTime.Now.ToString("yyyy-MM-dd");
            lv_updateDocument.PEndda = "";
            // The identity-ticket date is the value sent as PExpid, while PBegda is always today's
            // date.
            lv_updateDocument.PExpid = identityTicketDate;
            lv_updateDocument.PFpdat = "";
            lv_updateDocument.PIcnum = numberDoc;
            lv_updateDocument.PIctyp = code;
            lv_updateDocument.PIscot = "PT";
            lv_updateDocument.PPernr = number;
            ZhrFmUpdateDocumentResponse myhrFmUpdateDocument = lv_ws_employee.ZhrFmUpdateDocument(lv_updateDocument);
            if (myhrFmUpdateDocument != null && (myhrFmUpdateDocument.ObjReturn == null || myhrFmUpdateDocument.ObjReturn.ID == ""))
            {
                Log.Debug((UseCloud ? ClientId : "") + " Change UPDATE Document success");
            }
            else
            {
                Log.Error(string.Format("Error UPDATE Document: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateDocument.ObjReturn.MESSAGE, myhrFmUpdateDocument.ObjReturn.MESSAGE_V1, myhrFmUpdateDocument.ObjReturn.MESSAGE_V2, myhrFmUpdateDocument.ObjReturn.MESSAGE_V3, myhrFmUpdateDocument.ObjReturn.MESSAGE_V4));
            }
        }

        //teste
        private void processSapWSTeste()
        {
            // Sends one request of each of the six kinds with fixed literal values and logs each
            // outcome. It does not read or delete anything in the change table. All calls share
            // one try, so the first exception stops the rest of the sequence.
            try
            {
                // Set up exactly as in processSapWS: same credentials and one-hour timeout.
                ZWS_HR_EMPLOYEE wsEmployee = new ZWS_HR_EMPLOYEE();
                wsEmployee.Credentials = new NetworkCredential(SapWSLogin, SapWSPassword);
                wsEmployee.Timeout = 3600000;

                ZhrFmUpdateAddressData lv_updateAddressData = new ZhrFmUpdateAddressData();
                lv_updateAddressData.PPernr = "10067";
                lv_updateAddressData.PBegda = "2018-01-01";
                lv_updateAddressData.PEndda = "";
                lv_updateAddressData.PName2 = "";
                lv_updateAddressData.PStras = " Rua Dalbevia";
                lv_updateAddressData.PLocat = "Avenida";
                lv_updateAddressData.PPstlz = "1000-001";
                lv_updateAddressData.PLand1 = "PT";
                lv_updateAddressData.PTelnr = "+351200000000";
                lv_updateAddressData.PCom01 = "TEL2";
                lv_updateAddressData.PNum01 = "+351900000000";
                lv_updateAddressData.PCom02 = "";
                lv_updateAddressData.PNum02 = "";
                lv_updateAddressData.PCom03 = "";
                lv_updateAddressData.PNum03 = "";
                // Unlike processSapWS, this request leaves the "CELL" slot empty and puts the
                // second literal number in the "TEL2" slot.
                ZhrFmUpdateAddressDataResponse myhrFmUpdateAddressDataResponse = wsEmployee.ZhrFmUpdateAddressData(lv_updateAddressData);

                if (myhrFmUpdateAddressDataResponse != null && (myhrFmUpdateAddressDataResponse.ObjReturn == null || myhrFmUpdateAddressDataResponse.ObjReturn.Id == ""))
                {
                    Log.Debug((UseCloud ? ClientId : "") + " Change data success");
                }
                else
                {
                    Log.Error(string.Format("Error change data in SAP: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateAddressDataResponse.ObjReturn.Message, myhrFmUpdateAddressDataResponse.ObjReturn.MessageV1, myhrFmUpdateAddressDataResponse.ObjReturn.MessageV2, myhrFmUpdateAddressDataResponse.ObjReturn.MessageV3, myhrFmUpdateAddressDataResponse.ObjReturn.MessageV4));
                }

                // The three bank parts below are the split of the literal IBAN set further down,
                // the same result the nib case computes for it: last 21 characters, then 8, 11 and
                // 2.
                ZhrFmUpdateBankData lv_updateBankData = new ZhrFmUpdateBankData();
                lv_updateBankData.PBankl = "00350995";
                lv_updateBankData.PBankn = "00666600530";
                lv_updateBankData.PBanks = "PT";
                // Begin date is sent empty here, while processSapWS always sends today's date.
                lv_updateBankData.PBegda = "";
                lv_updateBankData.PBkont = "19";
                lv_updateBankData.PBnksa = "0";
                lv_updateBankData.PEmftx = "";
                lv_updateBankData.PEndda = "";
                lv_updateBankData.PIban = "PT50003509950066660053019";
                lv_updateBankData.PPernr = "10067";
                lv_updateBankData.PWaers = "EUR";
                lv_updateBankData.PZlsch = "P";
                lv_updateBankData.PZweck = "SALA";
                ZhrFmUpdateBankDataResponse myhrFmUpdateBankDataResponse = wsEmployee.ZhrFmUpdateBankData(lv_updateBankData);

                if (myhrFmUpdateBankDataResponse != null && (myhrFmUpdateBankDataResponse.ObjReturn == null || myhrFmUpdateBankDataResponse.ObjReturn.ID == ""))
                {
                    Log.Debug((UseCloud ? ClientId : "") + " Change data success");
                }
                else
                {
                    Log.Error(string.Format("Error change data in SAP: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE, myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE_V1, myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE_V2, myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE_V3, myhrFmUpdateBankDataResponse.ObjReturn.MESSAGE_V4));
                }

                // Only marital status, number of dependants and personnel number carry values,
                // matching the fields processSapWS fills apart from the begin date.
                ZhrFmUpdateFiscalData lv_updateFiscalData = new ZhrFmUpdateFiscalData();
                lv_updateFiscalData.PBegda = "";
                lv_updateFiscalData.PCodrf = "";
                lv_updateFiscalData.PEndda = "";
                lv_updateFiscalData.PFname = "";
                lv_updateFiscalData.PHspse = "";
                lv_updateFiscalData.PIncat = "";
                lv_updateFiscalData.PMstat = "S";
                lv_updateFiscalData.PNdeph = "";
                lv_updateFiscalData.PNrdep = "7";
                lv_updateFiscalData.PPernr = "10067";
                lv_updateFiscalData.PResid = "";
                lv_updateFiscalData.PWspse = "";
                ZhrFmUpdateFiscalDataResponse myhrFmUpdateFiscalData = wsEmployee.ZhrFmUpdateFiscalData(lv_updateFiscalData);

                if (myhrFmUpdateFiscalData != null && (myhrFmUpdateFiscalData.ObjReturn == null || myhrFmUpdateFiscalData.ObjReturn.ID == ""))
                {
                    Log.Debug((UseCloud ? ClientId : "") + " Change data success");
                }
                else
                {
                    Log.Error(string.Format("Error change data in SAP: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateFiscalData.ObjReturn.MESSAGE, myhrFmUpdateFiscalData.ObjReturn.MESSAGE_V1, myhrFmUpdateFiscalData.ObjReturn.MESSAGE_V2, myhrFmUpdateFiscalData.ObjReturn.MESSAGE_V3, myhrFmUpdateFiscalData.ObjReturn.MESSAGE_V4));
                }
                // PChildNrSpecified is set so the proxy serialises PChildNr, as in processSapWS.
                ZhrFmUpdatePersonalData lv_updatePersonalData = new ZhrFmUpdatePersonalData();
                lv_updatePersonalData.PBegda = "2018-03-23";
                lv_updatePersonalData.PChildNrSpecified = true;
                lv_updatePersonalData.PChildNr = 3;
                lv_updatePersonalData.PEndda = "";
                lv_updatePersonalData.PMaritalStatus = "3";
                lv_updatePersonalData.PPernr = "10298";
                ZhrFmUpdatePersonalDataResponse myhrFmUpdatePersonalData = wsEmployee.ZhrFmUpdatePersonalData(lv_updatePersonalData);

                if (myhrFmUpdatePersonalData != null && (myhrFmUpdatePersonalData.ObjReturn == null || myhrFmUpdatePersonalData.ObjReturn.ID == ""))
                {
                    Log.Debug((UseCloud ? ClientId : "") + " Change data success");
                }
                else
                {
                    Log.Error(string.Format("Error change data in SAP: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdatePersonalData.ObjReturn.MESSAGE, myhrFmUpdatePersonalData.ObjReturn.MESSAGE_V1, myhrFmUpdatePersonalData.ObjReturn.MESSAGE_V2, myhrFmUpdatePersonalData.ObjReturn.MESSAGE_V3, myhrFmUpdatePersonalData.ObjReturn.MESSAGE_V4));
                }
                // Sends both a begin and an end date, whereas processSapWS leaves the end date
                // empty.
                ZhrFmUpdateCommData lv_updateCommData = new ZhrFmUpdateCommData();
                lv_updateCommData.PBegda = "2018-01-01";
                lv_updateCommData.PEndda = "9999-12-31";
                lv_updateCommData.PPernr = "10067";
                lv_updateCommData.PUsrid = "";
                lv_updateCommData.PUsridLong = "teste@teste.com";
                lv_updateCommData.PUsrty = "0010";
                ZhrFmUpdateCommDataResponse myhrFmUpdateCommData = wsEmployee.ZhrFmUpdateCommData(lv_updateCommData);

                if (myhrFmUpdateCommData != null && (myhrFmUpdateCommData.ObjReturn == null || myhrFmUpdateCommData.ObjReturn.ID == ""))
                {
                    Log.Debug((UseCloud ? ClientId : "") + " Change data success");
                }
                else
                {
                    Log.Error(string.Format("Error change data in SAP: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateCommData.ObjReturn.MESSAGE, myhrFmUpdateCommData.ObjReturn.MESSAGE_V1, myhrFmUpdateCommData.ObjReturn.MESSAGE_V2, myhrFmUpdateCommData.ObjReturn.MESSAGE_V3, myhrFmUpdateCommData.ObjReturn.MESSAGE_V4));
                }
                // Uses the citizen-card type code "06", the same code processSapWS passes to
                // updateDocument for card changes.
                ZhrFmUpdateDocument lv_updateDocument = new ZhrFmUpdateDocument();
                lv_updateDocument.PAuth1 = "Felgueiras";
                lv_updateDocument.PBegda = "2018-03-21";
                lv_updateDocument.PEndda = "";
                lv_updateDocument.PExpid = "2030-03-10";
                lv_updateDocument.PFpdat = "";
                lv_updateDocument.PIcnum = "12345678";
                lv_updateDocument.PIctyp = "06";
                lv_updateDocument.PIscot = "PT";
                lv_updateDocument.PPernr = "10298";
                ZhrFmUpdateDocumentResponse myhrFmUpdateDocument = wsEmployee.ZhrFmUpdateDocument(lv_updateDocument);

                if (myhrFmUpdateDocument != null && (myhrFmUpdateDocument.ObjReturn == null || myhrFmUpdateDocument.ObjReturn.ID == ""))
                {
                    Log.Debug((UseCloud ? ClientId : "") + " Change data success");
                }
                else
                {
                    Log.Error(string.Format("Error change data in SAP: \n{0}\n{1}\n{2}\n{3}\n{4}\n ", myhrFmUpdateDocument.ObjReturn.MESSAGE, myhrFmUpdateDocument.ObjReturn.MESSAGE_V1, myhrFmUpdateDocument.ObjReturn.MESSAGE_V2, myhrFmUpdateDocument.ObjReturn.MESSAGE_V3, myhrFmUpdateDocument.ObjReturn.MESSAGE_V4));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the client setup or a call ends up here and is logged with
                // the optional client prefix.
                Log.Error((UseCloud ? ClientId : "") + " ERROR: " + ex.Message, ex);
            }
        }
        #endregion
    }
}
