/*
 * Pulls attendance logs from network time devices, stages them in the MovimentsFromDevice table
 * and turns them into movements. It also builds scheduled Excel reports and queues them as email
 * alerts, and imports employees from a spreadsheet. VerifyNewMovsDevice runs the device path: it
 * screens the device and connects, reads its log, writes rows not seen before in batches, passes
 * each remaining row to _logic.Core.NewMoviment, and marks the successful rows as imported.
 * processAccessReport and processPDFs read the report definitions in _dtAccessReport and
 * _dtEmployeesReport. They write files under SaveReportsFiles and record them through
 * AddAlertsEmail. Every step shares _logic for database access and parameters, and log lines are
 * prefixed with ClientId when UseCloud is set.
 */
using ClosedXML.Excel;
using ExcelDataReader;
using DeviceConnections;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using time.track.framework;
using time.track.logic;
using time.track.utils;

namespace time.track
{
    internal partial class timetrackService
    {

        /// <summary>
        /// Escapes a value for a quoted literal in SQL text or in a DataTable.Select filter by
        /// doubling single quotes, so O'Neil becomes O''Neil. Convert.ToString turns a null object
        /// into an empty string, so null values become ''.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Imports new log records from one device. The device is skipped without connecting when
        /// it is a USB, USB face or Biostar device, when OnlyTimeDevices is set and it is not a
        /// time device, when it is ADMS or disabled, or when CheckPing is on and the ping fails. In
        /// cloud demo mode the run also stops once the stored movement count exceeds
        /// CloudDemoMovsLimit. A count of -1 is not compared, so a failed count does not block the
        /// import.
        /// </summary>
        public void VerifyNewMovsDevice(DeviceConnection device, int daysBack)
        {
            if (UseCloud && fLicence.CloudDemo)
            {
                var movsCount = _logic.DbMethods.getMovimentsCount();
                if (movsCount != -1)
                {
                    if (movsCount > fLicence.CloudDemoMovsLimit)
                    {
                        Shared.Log.Warn("Service in cloud demo mode, movement limit reached: " + fLicence.CloudDemoMovsLimit);
                        return;
                    }
                }
            }

            Shared.Log.Info("(VerifyNewMovsDevice) Verifing new logs in device:" + device.Name);

            if (device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.USBDevice 
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.USBDeviceFace
                || device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.BiostarDevice
                )
            {
                Shared.Log.Info("USB device, not process");
                return;
            }

            if (OnlyTimeDevices && !device.IsTimeDevice)
            {
                Shared.Log.Info("Not time device");
                return;
            }

            if (device.IsAdms)
            {
                Shared.Log.Info("Device is ADMS, ignore import");
                return;
            }

            if (!device.Enable)
            {
                Shared.Log.Info("Device is disable, ignore import");
                return;
            }

            if (CheckPing)
            {
                if (!Utils.PingHost(device.Ip))
                {
                    Shared.Log.Info("device not ping, ignore");
                    return;
                }
            }
            else
            {
                Shared.Log.Info("ignore ping to devices, connect anyway");
            }

            

            // A single try covers connecting, reading, staging and importing, so an exception
            // anywhere in it is logged and the disconnect below still runs. The early returns
            // above this try skip that disconnect.
            try
            {
                // A device already marked Connected is reused. Otherwise one Ethernet connect is
                // attempted, and the Connected check below decides whether any work is done.
                if (!device.Connected)
                {
                    Shared.Log.Info("Device not connected, try to connect");
                    bool connectResult = device.ConnectEthernet();
                    Shared.Log.Debug(((UseCloud) ? ClientId : "") + " result of the connect: " + connectResult);
                }

                if (device.Connected)
                {
                    DataTable deviceMovs = new DataTable();
                    int countMovs = 0;

                    // The status count decides whether the log is read at all. A count of zero
                    // disconnects and returns, so no staging or import happens for this device.
                    countMovs = device.GetDeviceStatus(6);

                    bool isRange = false;
                    // fromTime and toTime matter only when isRange is true, but they are also
                    // passed to ClearLog later, so they must stay the values used for reading.
                    DateTime fromTime = DateTime.Now;
                    DateTime toTime = DateTime.Now;

                    if (countMovs != 0)
                    {
                        Shared.Log.Debug(((UseCloud) ? ClientId : "") + " countMovs: " + countMovs);

                        if (device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ControlIDDevice) {
                            // ControlID devices wait three seconds after the status query and then
                            // read only new records through GetNewRecords, so no date range is
                            // applied to them.
                            Thread.Sleep(3000);
                            deviceMovs = device.GetNewRecords();
                        }
                        else
                        {
                            if(device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ZKUniversal)
                            {
                                Shared.Log.Debug(((UseCloud) ? ClientId : "") + " Device is ZK Universal");
                                // Only ZK Universal devices with daysBack above zero read a date
                                // range. It runs from midnight daysBack days ago up to now, so
                                // daysBack = 3 at 14:00 reads from 00:00 three days earlier. All
                                // other devices read the whole log.
                                if (daysBack > 0)
                                {
                                    isRange = true;
                                    DateTime d = DateTime.Now;
                                    d = d.AddDays(-daysBack);
                                    fromTime = d.Date;
                                    toTime = DateTime.Now;
                                    Shared.Log.Debug(((UseCloud) ? ClientId : "") + " get moviments per period, number days back: " + daysBack);
                                }
                            }
                            deviceMovs = device.GetGeneralLogData(isRange, fromTime, toTime);
                        }
                    }
                    else
                    {
                        device.Disconnect();
                        return;
                    }

                    //Verify duplicates
                    try
                    {
                        // The cutoff starts at a fixed early date. If the device already has
                        // stored rows, it is replaced by the dwDate of the last row that
                        // GetMovimentsFromDevice returns. A conversion failure is logged and the
                        // fixed date is kept.
                        DateTime cutoffDate = new DateTime(2000, 1, 1);
                        DataTable deviceLastMovs = _logic.DbMethods.GetMovimentsFromDevice(device.IdDevice, false, false, cutoffDate, cutoffDate);

                        if (deviceLastMovs != null && deviceLastMovs.Rows.Count > 0)
                        {
                            try
                            {
                                cutoffDate = Convert.ToDateTime(deviceLastMovs.Rows[deviceLastMovs.Rows.Count - 1]["dwDate"]);
                            }
                            catch (Exception ex) {
                                Shared.Log.Error(((UseCloud) ? ClientId : "") + " ", ex);
                            }
                        }

                        // A future date taken from stored rows is pulled back to now, so the
                        // window below never starts after the current time.
                        if(cutoffDate > DateTime.Now)
                        {
                            cutoffDate = DateTime.Now;
                        }

                        // Moves the cutoff back TimeToCheckOnStart days so recent records are
                        // checked again. With a stored last date at 10:00 today and a value of 2,
                        // rows after 10:00 two days ago are considered.
                        cutoffDate = cutoffDate.AddDays(-_logic.Parameters.TimeToCheckOnStart);

                        int countRecord = 0;
                        // Set when a 100-row batch fails, so the device log is then kept.
                        bool batchFailed = false;
                        // The Select filter compares the formatted cutoff in a filter expression.
                        // The loop then checks each matching row again with a DateTime comparison
                        // before building an insert for it.
                        DataRow[] foundRows = deviceMovs.Select(string.Format("dwDate > '{0}'", Utils.DateTimeToString(cutoffDate)));
                        // The SQL buffer starts with SET DATEFORMAT ymd so the date strings built
                        // by Utils.DateTimeToString are read year-month-day. Each batch restarts
                        // with this prefix.
                        string strSQL = "SET DATEFORMAT ymd ";
                        
                        foreach (DataRow row in foundRows)
                        {
                            if (Convert.ToDateTime(row["dwDate"]) > cutoffDate)
                            {
                                Shared.Log.Debug(String.Format("dwEnrollNumber: {0}, dwVerifyMode: {1}, dwInOUTMode: {2}, dwWorkCode: {3}, dwDate: {4}, doorID: {5}, tnaEvent: {6}, eventType: {7} ",
                                    row["dwEnrollNumber"].ToString(),
                                        row["dwVerifyMode"].ToString(),
                                        row["dwInOUTMode"].ToString(),
                                        row["dwWorkCode"].ToString(),
                                        Convert.ToDateTime(row["dwDate"]).ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                        row["doorID"].ToString(),
                                        row["tnaEvent"].ToString(),
                                        row["eventType"].ToString()
                                    ));

                                // Each row becomes an insert guarded by "if not exists" on every
                                // stored column. Records already staged from an earlier run,
                                // including those in the overlap window, are not inserted twice.
                                // New rows start with imported = 0 and a createdAt of now.
                                strSQL += String.Format(@"
                                if not exists (select * from MovimentsFromDevice WHERE [idDevices] = '{0}' AND dwEnrollNumber = '{1}' AND dwVerifyMode = '{2}' AND dwInOUTMode = '{3}' AND dwWorkCode = '{4}' AND dwDate = '{5}' AND doorID = '{6}' AND tnaEvent = '{7}' AND eventType = '{8}')
                                INSERT INTO [MovimentsFromDevice] (idDevices, dwEnrollNumber, dwVerifyMode, dwInOUTMode, dwWorkCode, dwDate, doorID, tnaEvent, eventType, imported, createdAt) 
                                VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}');
                                ", EscapeSqlValue(device.IdDevice),
                                        EscapeSqlValue(row["dwEnrollNumber"]),
                                        EscapeSqlValue(row["dwVerifyMode"]),
                                        EscapeSqlValue(row["dwInOUTMode"]),
                                        EscapeSqlValue(row["dwWorkCode"]),
                                        Utils.DateTimeToString(Convert.ToDateTime(row["dwDate"])),
                                        EscapeSqlValue(row["doorID"]),
                                        EscapeSqlValue(row["tnaEvent"]),
                                        EscapeSqlValue(row["eventType"]),
                                        0,
                                        Utils.DateTimeNowToString());

                                countRecord++;
                                // Every 100 rows the buffer is sent in one ExecuteQueries call and
                                // reset. A negative result counts as a failed batch. The remaining
                                // rows go out in the final call after the loop.
                                if (countRecord >= 100)
                                {
                                    if (_logic.DbMethods.ExecuteQueries(strSQL, true) < 0)
                                    {
                                        batchFailed = true;
                                    }
                                    countRecord = 0;
                                    strSQL = "SET DATEFORMAT ymd ";
                                }
                            }
                        }
                        // The device log is cleared only when this final batch and every 100-row
                        // batch flushed earlier succeeded. ClearLog gets the same range flag and
                        // bounds used for reading, so a ZK Universal range read clears the same
                        // window.
                        if (_logic.DbMethods.ExecuteQueries(strSQL, true) >= 0 && !batchFailed)
                        {
                            if (device.DeleteMovimentsAfterImport)
                            {
                                device.ClearLog(isRange, fromTime, toTime);
                            }
                        }

                        // deviceMovs is replaced by a second GetMovimentsFromDevice call for this
                        // device with the cutoff, so the later steps work on what that call
                        // returns and not on the raw device log. If anything in this block throws,
                        // deviceMovs keeps the rows read from the device.
                        deviceMovs = _logic.DbMethods.GetMovimentsFromDevice(device.IdDevice, true, false, cutoffDate, cutoffDate);
                    }
                    catch (Exception ex)
                    {
                        Shared.Log.Error(((UseCloud) ? ClientId : "") + " ", ex);
                    }

                    //Find the date of the last employee moviment in the device
                    DataTable deviceLastMoviments = _logic.DbMethods.GetDeviceLastMoviment(device.IdDevice);
                    // A default DateTime marks "no last movement known". It stays default when the
                    // query returns null, returns no rows or holds a date that cannot be
                    // converted, and in those cases no date filter is applied below.
                    DateTime dateLastMoviment = new DateTime();
                    if (deviceLastMoviments != null)
                    {
                        if (deviceLastMoviments.Rows.Count != 0)
                        {
                            try
                            {
                                dateLastMoviment = Convert.ToDateTime(deviceLastMoviments.Rows[0]["date"]);
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error(((UseCloud) ? ClientId : "") + " Error converting last log moviment date:" + deviceLastMoviments.Rows[0]["date"].ToString(), ex);
                            }
                        }
                        else
                        {
                            Shared.Log.Error(((UseCloud) ? ClientId : "") + " Not exist any moviment for the device");
                        }
                    }
                    else
                    {
                        Shared.Log.Error(((UseCloud) ? ClientId : "") + " Error selecting last device moviment.");
                    }

                    if (dateLastMoviment != new DateTime())
                    {
                        if (dateLastMoviment > DateTime.Now)
                        {
                            dateLastMoviment = DateTime.Now;
                        }

                        // Like the staging cutoff, the last movement date is clamped to now and
                        // then moved back TimeToCheckOnStart days.
                        dateLastMoviment = dateLastMoviment.AddDays(-_logic.Parameters.TimeToCheckOnStart);

                        //Select device movs with date > lastMovimentDate in the system that came in the second select
                        String strsqlmoviments = String.Format("dwDate > '{0}'", dateLastMoviment.AddDays(-_logic.Parameters.TimeToCheckOnStart).ToString("yyyy-MM-dd HH:mm:ss"));
                        // The filter string moves the date back by TimeToCheckOnStart again. With
                        // a value of 2 and a last movement at noon today, rows after noon four
                        // days ago are kept.
                        Shared.Log.Debug(((UseCloud) ? ClientId : "") + " strSQL to verifyNewMovsDevices : " + strsqlmoviments);
                        if (deviceMovs != null && deviceMovs.Rows.Count > 0)
                        {
                            Shared.Log.Debug(((UseCloud) ? ClientId : "") + " deviceMovs.Count : " + deviceMovs.Rows.Count);
                            Shared.Log.Debug(((UseCloud) ? ClientId : "") + " dwDate : " + deviceMovs.Rows[deviceMovs.Rows.Count - 1]["dwDate"]);

                            DataRow[] foundRows;
                            foundRows = deviceMovs.Select(strsqlmoviments);
                            // Rebuilds a table with the original schema from the selected rows,
                            // because Select returns loose rows. A failed copy returns null, and
                            // the loop below then throws into the outer catch.
                            deviceMovs = ConvertDataRowToTable(foundRows, deviceMovs);

                            Shared.Log.Debug(((UseCloud) ? ClientId : "") + " deviceMovs.Count : " + deviceMovs.Rows.Count);
                        }
                        else
                        {
                            Shared.Log.Error(((UseCloud) ? ClientId : "") + " deviceMovs = dev.GetGeneralLogData() has return null or not have movs!");
                        }
                    }

                    // Collects one UPDATE per row that NewMoviment accepts, so every imported flag
                    // is written in a single call after the loop.
                    String strSQLImported = "SET DATEFORMAT ymd ";

                    //Load new movs createds
                    for (int i = 0; i < deviceMovs.Rows.Count; i++)
                    {
                        // Each row has its own try, so a row that fails conversion or import is
                        // logged and skipped while the rest continue. That row keeps imported = 0.
                        try
                        {
                            int tnaEvent = -1;
                            // A missing or non-numeric tnaEvent is passed on as -1. The other
                            // columns must convert, or the row is skipped by the catch below.
                            try {tnaEvent = Convert.ToInt32(deviceMovs.Rows[i]["tnaEvent"]);} catch { }

                            if (_logic.Core.NewMoviment(device.IdDevice, //idDevice
                                Convert.ToInt32(deviceMovs.Rows[i]["dwVerifyMode"]), //verifyType
                                Convert.ToDateTime(deviceMovs.Rows[i]["dwDate"]), //date
                                Convert.ToInt32(deviceMovs.Rows[i]["dwEnrollNumber"]), //employeeNumber
                                Convert.ToInt32(deviceMovs.Rows[i]["dwInOUTMode"]), //inoutMode
                                true, //showMsgError
                                deviceMovs.Rows[i]["dwWorkCode"].ToString(), //workCode
                                false, //deleteFile
                                tnaEvent,
                                "",//SourcePosID
                                ""//SourcePosName
                            ))
                            {

                                // The UPDATE finds the staged row by device, enroll number and
                                // date only. It sets imported = 1 with a fixed description and an
                                // updatedAt of now.
                                strSQLImported += string.Format("UPDATE [MovimentsFromDevice] SET imported = 1, description = '{0}', updatedAt = '{1}' WHERE idDevices = '{2}' AND dwEnrollNumber = '{3}' AND dwDate = '{4}';\n", "Movimento importado com sucesso", Utils.DateTimeNowToString(), EscapeSqlValue(device.IdDevice), EscapeSqlValue(deviceMovs.Rows[i]["dwEnrollNumber"]), Utils.DateTimeToString(Convert.ToDateTime(deviceMovs.Rows[i]["dwDate"])));
                            }

                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error(((UseCloud) ? ClientId : "") + " Error loading mov from device.", ex);
                        }
                    }

                    // Runs all collected updates together. When no row was accepted, only the
                    // DATEFORMAT prefix is sent.
                    _logic.DbMethods.ExecuteQueries(strSQLImported, true);
                }
                else
                {
                    Shared.Log.Info("The device " + device.Name + " is not connected and cant be syncronized.");
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((UseCloud) ? ClientId : "") + " Error VerifyNewMovsDevice: " + ex.Message, ex);
            }

            try
            {
                // Runs after both success and a caught failure, and resets Connected so the next
                // call connects again.
                device.Disconnect();
                device.Connected = false;
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((UseCloud) ? ClientId : "") + " ", ex);
            }
        }

        
        /// <summary>
        /// Counts the rows whose enroll number is a key in assiduityEmps. A value that fails to
        /// convert is logged and looked up as 0. The lookup goes through the boxed int, so keys
        /// stored as another type, such as strings, never match.
        /// </summary>
        private int GetQuantityNewDeviceMovs(DataTable deviceMovs, Hashtable assiduityEmps)
        {
            int numberMovs = 0;
            foreach (DataRow movRow in deviceMovs.Rows)
            {
                int dwEnrollNumber = 0;

                try
                {
                    dwEnrollNumber = Convert.ToInt32(movRow["dwEnrollNumber"]);
                }
                catch (Exception ex)
                {
                    Shared.Log.Error(((UseCloud) ? ClientId : "") + " Error Getting QuantityNewDeviceMovs!! enroll number : " + movRow["dwEnrollNumber"].ToString(), ex);
                }

                if (assiduityEmps.ContainsKey(dwEnrollNumber))
                {
                    numberMovs++;
                }
            }
            return numberMovs;
        }

        /// <summary>
        /// Clone copies only the schema, and ImportRow copies each given row with its values into
        /// the new table, so the rows keep their original table. Any exception is logged and null
        /// is returned.
        /// </summary>
        private DataTable ConvertDataRowToTable(DataRow[] rows, DataTable orig)
        {
            try
            {
                DataTable result = orig.Clone();
                foreach (DataRow row in rows)
                {
                    result.ImportRow(row);
                }

                return result;
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((UseCloud) ? ClientId : "") + " Error converting ConvertDataRowToTable on Verify new movs!!!!!", ex);
                return null;
            }
        }

        //Verify if the device moviments dont exist in db
        private DataTable FilterExistingMovs(DataTable deviceMovs, System.Collections.Hashtable hashEmployees)
        {
            // Copy followed by Rows.Clear leaves an empty table with the same columns to collect
            // the kept rows.
            DataTable result = new DataTable();

            result = deviceMovs.Copy();
            result.Rows.Clear();

            foreach (DataRow movRow in deviceMovs.Rows)
            {
                // An enroll number that cannot be converted is logged and treated as 0, so that
                // row is kept only if 0 is a key in hashEmployees.
                int dwEnrollNumber = 0;
                try
                {
                    dwEnrollNumber = Convert.ToInt32(movRow["dwEnrollNumber"]);
                }
                catch
                {
                    Shared.Log.Error(((UseCloud) ? ClientId : "") + " Error getting enroll number from logs!!! number : " + movRow["dwEnrollNumber"].ToString());
                    dwEnrollNumber = 0;
                }

                DateTime dateMov = Convert.ToDateTime(movRow["dwDate"]);

                // Keeps a row only if its enroll number is a key in hashEmployees and
                // MovAlreadyExist finds no stored movement for the mapped value at that date. Rows
                // of unknown employees are dropped.
                if (hashEmployees.ContainsKey(dwEnrollNumber) == true)
                {
                    //Verify if the moviment dont exist in db
                    if (!MovAlreadyExist(hashEmployees[dwEnrollNumber].ToString(), dateMov))
                    {
                        result.ImportRow(movRow);
                    }
                }
            }

            // The input table is disposed before returning, so callers must use only the returned
            // table afterwards.
            deviceMovs.Dispose();

            return result;

        }

        /// <summary>
        /// Picks GetMovimentLog when ScheduleEntryAndExitHourFixed is set and GetMovimentInDB
        /// otherwise. Only a table with at least one row counts as existing, so a null result is
        /// treated as not found.
        /// </summary>
        private bool MovAlreadyExist(string idEmp, DateTime dateMov)
        {
            DataTable movsFromDB = null;

            if (_logic.Parameters.ScheduleEntryAndExitHourFixed)
            {
                movsFromDB = _logic.DbMethods.GetMovimentLog(idEmp, dateMov);
            }
            else
            {
                movsFromDB = _logic.DbMethods.GetMovimentInDB(idEmp, dateMov);
            }

            if (movsFromDB == null)
            {
                return false;
            }
            else if(movsFromDB.Rows.Count == 0)
            {
                movsFromDB.Dispose();
                return false;
            }

            movsFromDB.Dispose();

            return true;
        }

        /// <summary>
        /// Builds one Excel access report for each distinct sendToSpecificEmail value in
        /// _dtAccessReport. Nothing runs when SaveReportsFiles is empty, and any exception stops
        /// the remaining recipients and is logged.
        /// </summary>
        private void processAccessReport()
        {

            try
            {
                if (SaveReportsFiles == "")
                {
                    Shared.Log.Debug(((UseCloud) ? ClientId : "") + " saveReportFiles is not defined");
                    return;
                }

                List<string> emailList = new List<string>();


                for (int i = 0; i < _dtAccessReport.Rows.Count; i++)
                {
                    // Collects each distinct recipient value once, including an empty one. An
                    // empty recipient still gets a file written but no alert.
                    if (!emailList.Contains(_dtAccessReport.Rows[i]["sendToSpecificEmail"].ToString()))
                    {
                        emailList.Add(_dtAccessReport.Rows[i]["sendToSpecificEmail"].ToString());
                    }
                }

              
                
                // get yesterday
                DateTime dStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,0,0,0);
                // The range runs from midnight yesterday to 23:59:59 today, so it covers two
                // calendar days.
                dStart = dStart.AddDays(-1);
                DateTime dEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                // The table and its columns are created once and cleared per recipient. Its column
                // names become the sheet's header row.
                DataTable dt = new DataTable();
                dt.Columns.Add("Número",typeof(string));
                dt.Columns.Add("Nome", typeof(string));
                dt.Columns.Add("Departamento", typeof(string));
                dt.Columns.Add("Data", typeof(string));
                
                dt.Columns.Add("Hora", typeof(string));
                dt.Columns.Add("Terminal", typeof(string));

                for (int j = 0; j < emailList.Count; j++)
                {
                    try
                    {
                        // Pausing one second per recipient means each file name, which has a
                        // timestamp to the second, differs from the previous one.
                        Thread.Sleep(1000);
                    }
                    catch { }

                    dt.Rows.Clear();
                  
                    // Every definition row for this recipient adds the access movements of its
                    // idEmployees within the range, so employees from several rows end up in one
                    // sheet.
                    DataRow[] foundRows = _dtAccessReport.Select(string.Format("sendToSpecificEmail = '{0}' ", EscapeSqlValue(emailList[j])));
                    foreach (DataRow drOp in foundRows)
                    {
                        string[] nrs = drOp["report"].ToString().Split(new char[] { '|' });
                        string numbersArr = "";
                        if(nrs.Length > 1)
                        {
                            string[] nrsNext = nrs[1].Split(new char[] { ';'});
                            foreach (string nr in nrsNext)
                            {
                                if(nr != "")
                                {
                                    if(numbersArr != "")
                                    {
                                        numbersArr += ", ";
                                    }
                                    numbersArr += "'" +nr + "'";
                                }
                            }
                        }

             
                        // Each returned movement becomes one sheet row, with the date and time
                        // split into separate text columns.
                        DataTable dtMovs = _logic.DbMethods.GetAccessMovimentsFrominterval(drOp["idEmployees"].ToString(), dStart, dEnd);

                        if(dtMovs != null && dtMovs.Rows.Count > 0)
                        {
                            for(int i = 0; i < dtMovs.Rows.Count; i++)
                            {
                                string numberR = dtMovs.Rows[i]["number"].ToString();
                                string name = dtMovs.Rows[i]["name"].ToString();
                                string depName = dtMovs.Rows[i]["depName"].ToString();
                                DateTime date = Convert.ToDateTime(dtMovs.Rows[i]["date"]);
                                string deviceName = dtMovs.Rows[i]["deviceName"].ToString();
                                dt.Rows.Add(numberR,name,depName, date.ToString("yyyy-MM-dd"), date.ToString("HH:mm:ss"), deviceName);
                            }
                        }
                    }

                    // The workbook is saved under SaveReportsFiles with a timestamped name and
                    // disposed before its path is handed to the alert.
                    var wb = new XLWorkbook();
                    wb.Worksheets.Add(dt, "Movimentos de acesso");
                    string fileNamePath = SaveReportsFiles + "\\Relatorio_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";
                    wb.SaveAs(fileNamePath);
                    wb.Dispose();

                    // The subject, body and alert id come from the first definition row for this
                    // recipient, so other rows for the same address do not change them.
                    string subject = foundRows[0]["superiorSubjectTemplate"].ToString();
                    string body = foundRows[0]["superiorBodyTemplate"].ToString();

                   
                    //Add an alert to send by email
                    string emailTo = emailList[j];
                    if (emailTo != "")
                    {
                        _logic.DbMethods.AddAlertsEmail(foundRows[0]["idEmployeesAlerts"].ToString(), emailTo, subject, body, fileNamePath, false, false);
                    }
                }
                
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((UseCloud) ? ClientId : "") + " ", ex);
            }
        }

        /// <summary>
        /// Builds attendance reports for each distinct idSuperior in _dtEmployeesReport, exports
        /// them to xlsx and queues email alerts. The report type dayS is read only from the first
        /// row's report field, with one trailing semicolon removed, and applies to all supervisors.
        /// If parsing fails, dayS stays 1.
        /// </summary>
        private void processPDFs()
        {
            try
            {
                List<string> supervisorList = new List<string>();

                int dayS = 1;
                for (int i = 0; i < _dtEmployeesReport.Rows.Count; i++)
                {
                    if (i == 0)
                    {
                        try
                        {
                            string strReport = _dtEmployeesReport.Rows[i]["report"].ToString();
                            if (strReport.EndsWith(";"))
                            {
                                strReport = strReport.Remove(strReport.Length - 1);
                            }
                            dayS = Convert.ToInt32(strReport);
                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error(((UseCloud) ? ClientId : "") + " ", ex);
                        }
                    }


                    if (!supervisorList.Contains(_dtEmployeesReport.Rows[i]["idSuperior"].ToString()))
                    {
                        supervisorList.Add(_dtEmployeesReport.Rows[i]["idSuperior"].ToString());
                    }
                }

                // get last 7 days
                DateTime dStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,0,0,0);
                // Default range is the seven days before today, from midnight seven days ago to
                // 23:59:59 yesterday. The branches below replace it for dayS 1 to 4.
                dStart = dStart.AddDays(-7);
                DateTime dEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                dEnd = dEnd.AddDays(-1);

                // dayS 1 or 4 covers yesterday only. dayS 2 keeps the seven-day window. dayS 3
                // runs from one month and one day before today up to the end of yesterday. Any
                // other value keeps the default seven days.
                if (dayS == 1 || dayS == 4)
                {
                    dStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    dStart = dStart.AddDays(-1);
                    dEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                    dEnd = dEnd.AddDays(-1);
                }
                else if (dayS == 2)
                {
                    dStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    dStart = dStart.AddDays(-7);
                    dEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                    dEnd = dEnd.AddDays(-1);
                }
                else if (dayS == 3)
                {
                    dStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    dStart = dStart.AddDays(-1).AddMonths(-1);
                    dEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                    dEnd = dEnd.AddDays(-1);
                }

                // These tables are created once and passed by ref to ConsultData for every
                // supervisor. Only groupDt and dtReportDescriptions are cleared between
                // supervisors.
                DataTable groupDt = new DataTable();
                DataTable userDt = new DataTable();
                DataTable generalDescriptionsDt = new DataTable();
                DataTable dtReportMainDescriptions = new DataTable();
                DataTable dtReportMainDescriptionsHour = new DataTable();
                DataTable dtReportDescriptions = new DataTable();
                DataTable allMovsReport = new DataTable();
                DataTable dtReportMainDescriptionsTotals = new DataTable();
                DataTable dtReportMainDescriptionsSintetic = new DataTable();
                DataTable dtReportDescriptionsSintetic = new DataTable();





                for (int j = 0; j < supervisorList.Count; j++)
                {
                    try
                    {
                        // The one-second pause keeps consecutive exported file names, which carry
                        // a timestamp to the second, from being equal.
                        Thread.Sleep(1000);
                    }
                    catch { }

                    groupDt.Rows.Clear();
                    dtReportDescriptions.Rows.Clear();
                    DataRow[] foundRows = _dtEmployeesReport.Select(string.Format("idSuperior = '{0}' ", EscapeSqlValue(supervisorList[j])));


                    //Monter arraylist de employees
                    ArrayList tmpEmpl = new ArrayList();
                    // Gathers the idEmployees of every row under this supervisor, so one
                    // ConsultData call covers all of that supervisor's employees for the shared
                    // range.
                    for (int d = 0; d < foundRows.Length; d++)
                    {
                        tmpEmpl.Add(foundRows[d]["idEmployees"].ToString());
                    }

                    Shared.Log.Debug(string.Format("Process report {0}, on dates {1} and {2} to superior {3} ", dayS, Utils.DateTimeToString(dStart), Utils.DateTimeToString(dEnd), supervisorList[j]));

                    Reporting.logicReportGeneral.ConsultData(_logic, tmpEmpl, dStart, dEnd,
                                        _logic.Parameters.ShowAbsencesColor, false, false, false, false, false,
                                         ref groupDt, ref userDt, ref generalDescriptionsDt, ref dtReportMainDescriptions, ref dtReportMainDescriptionsHour,
                                         ref dtReportDescriptions, ref allMovsReport, ref dtReportMainDescriptionsTotals, ref dtReportMainDescriptionsSintetic,
                                         ref dtReportDescriptionsSintetic, false, false);

                    // Copies are taken so the sorting and export below do not change the ref
                    // tables. For dayS 4 the hourly main table and the synthetic description table
                    // are used instead.
                    DataTable copyDt = groupDt.Copy();
                    DataTable copyRes = dtReportDescriptions.Copy();

                    if (dayS == 1)
                    {

                    }else if (dayS == 2)
                    {

                    }
                    else if (dayS == 3)
                    {

                    }
                    else if (dayS == 4)
                    {
                        copyDt = dtReportMainDescriptionsHour.Copy();
                        copyRes = dtReportDescriptionsSintetic.Copy();
                    }

                    // A report is produced only when both the main table and the description table
                    // have rows. Otherwise this supervisor gets no file and no alert.
                    if (copyDt.Rows.Count > 0 && copyRes.Rows.Count > 0)
                    {
                        Shared.Log.Debug(string.Format("Report has data to process"));

                        EmplDayResumeMovsXtraReport rpt = new EmplDayResumeMovsXtraReport(_logic);

                        DataView dv = copyDt.DefaultView;
                        // Rows are sorted by the number column before they are passed to the
                        // report.
                        dv.Sort = "number asc";
                        DataTable sortedDT = dv.ToTable();
                        copyDt = sortedDT.Copy();

                        rpt.addData(copyRes, copyDt.Copy(), dStart, dEnd, _logic.Parameters.CompanyName, "", false);

                        Shared.Log.Debug(string.Format("Save file to folder {0} ",SaveReportsFiles));

                        if (SaveReportsFiles != "")
                        {

                            // The file is exported only when SaveReportsFiles is set, and alerts
                            // are queued only in that case.
                            string fileName = SaveReportsFiles + "\\Relatorio_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";
                            rpt.ExportToXlsx(fileName);

                            string subject = foundRows[0]["superiorSubjectTemplate"].ToString();
                            string body = foundRows[0]["superiorBodyTemplate"].ToString();

                            string strEmailsToSend = "";
                            // send to superior
                            if (Convert.ToBoolean(foundRows[0]["sendToSuperior"]))
                            {
                                // The supervisor's companyEmail is used unless it is empty or
                                // shorter than six characters. In that case personalEmail is
                                // tried, and it is added only if it passes the same length check.
                                Shared.Log.Debug(string.Format("Need to send to superior "));

                                DataTable dtEmp = _logic.DbMethods.getEmployee(supervisorList[j], true);

                                if(dtEmp != null && dtEmp.Rows.Count > 0)
                                {
                                    string emailSend = dtEmp.Rows[0]["companyEmail"].ToString();
                                    if (emailSend == "" || emailSend.Length < 6)
                                    {
                                        emailSend = dtEmp.Rows[0]["personalEmail"].ToString();
                                    }
                                    if (!(emailSend == "" || emailSend.Length < 6))
                                    {
                                        strEmailsToSend += emailSend + ";";
                                    }
                                }
                            }

                            // send to defined
                            if (foundRows[0]["sendToSpecificEmail"].ToString() != "")
                            {
                                // Recipients are joined with a trailing semicolon each, so both
                                // the supervisor and a specific address can be in one alert.
                                strEmailsToSend += foundRows[0]["sendToSpecificEmail"].ToString() + ";";
                            }

                            Shared.Log.Debug(string.Format("Emails to send: {0} ", strEmailsToSend));

                            // The subject, body and alert id come from the first row for this
                            // supervisor. No alert is added when no address was found.
                            if (strEmailsToSend != "")
                            {
                                _logic.DbMethods.AddAlertsEmail(foundRows[0]["idEmployeesAlerts"].ToString(), strEmailsToSend, subject, body, fileName, false,false);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Shared.Log.Error(((UseCloud) ? ClientId : "") + " Error in worker send email: ",ex);
            }
        }
        
        

        /// <summary>
        /// The ".xls" check ignores case and also matches ".xlsx" and any name containing ".xls".
        /// Only the first sheet is read, and rows whose first cell is not an integer are skipped.
        /// Columns are: 0 number, 1 name, 2 valid-from, 3 card-valid-until.
        /// </summary>
        private void ProcessRensanexExcelFile(string fileName)
        {
            // The file is deleted at the end whatever its extension, including names skipped by
            // the check. An exception while reading or saving leaves the method before the delete,
            // so the file stays in place.
            Shared.Log.Debug(((UseCloud) ? ClientId : "") + " Proccess file: " + fileName);

            if (fileName.ToLower().Contains(".xls"))
            {
                using (var fileStream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(fileStream))
                    {
                        System.Data.DataSet dataSetExcel = reader.AsDataSet();
                        if (dataSetExcel.Tables.Count > 0)
                        {
                            Shared.Log.Debug(((UseCloud) ? ClientId : "") + " Proccess excel file");

                            for (int i = 0; i < dataSetExcel.Tables[0].Rows.Count; i++)
                            {
                               
                                int numberEmp = 0;
                                // Header or blank rows fail the integer parse and are skipped. A
                                // date cell that is filled but cannot be converted throws and ends
                                // the whole import.
                                if (int.TryParse(dataSetExcel.Tables[0].Rows[i][0].ToString(), out numberEmp))
                                {
                                    Shared.Log.Debug(((UseCloud) ? ClientId : "") + " Process number: " + numberEmp);
                                    string name = dataSetExcel.Tables[0].Rows[i][1].ToString();

                                    // Without dates in the sheet, the employee is valid from one
                                    // year ago and the card is valid until now.
                                    DateTime validFrom = DateTime.Now.AddYears(-1);
                                    DateTime cardValidUntil = DateTime.Now;
                                    if (dataSetExcel.Tables[0].Rows[i][2].ToString() != "")
                                    {
                                        validFrom = Convert.ToDateTime(dataSetExcel.Tables[0].Rows[i][2]);
                                    }
                                    if (dataSetExcel.Tables[0].Rows[i][3].ToString() != "")
                                    {
                                        cardValidUntil = Convert.ToDateTime(dataSetExcel.Tables[0].Rows[i][3]);
                                    }

                                    // verify number
                                    DataTable employeeTable = _logic.DbMethods.GetEmployeeFromNumber(numberEmp, false, false);

                                    
                                    // An existing employee with this number is updated through
                                    // UpdateEmployeeRensanex with the sheet's name and dates,
                                    // using the idEmployees of the first match.
                                    if (employeeTable != null && employeeTable.Rows.Count > 0)
                                    {
                                        Shared.Log.Debug(((UseCloud) ? ClientId : "") + " Number exists, Update employee");
                                        _logic.DbMethods.UpdateEmployeeRensanex(numberEmp, name, cardValidUntil, validFrom, employeeTable.Rows[0]["idEmployees"].ToString());
                                    }
                                    else
                                    {

                                        // The short name is the first ten characters of the name,
                                        // so a 14-character name keeps only its first ten.
                                        string shortName = name;

                                        if (shortName.Length > 10)
                                        {
                                            shortName = shortName.Substring(0, 10);
                                        }

                                        Shared.Log.Debug(((UseCloud) ? ClientId : "") + " Number does not exists, insert employee");

                                        // A new employee is created with the sheet's number, name
                                        // and dates. Department, city, country, profile and the
                                        // other references come from Oids, most text fields are
                                        // empty and legalPIS is the number as text. IgnoreHolidays
                                        // and IgnoreExtraHours come from the current parameters.
                                        _logic.DbMethods.AddOrUpdateEmployee(numberEmp, //number
                                      name, //name
                                      0, //cardnumber2
                                      0, //CardNumber3
                                      validFrom, //dateBegin
                                      Oids.oidDepartment, //department
                                      "", //cbo
                                      "", //pis
                                      DateTime.Now, //birthdate
                                      Oids.oidCity, //city
                                      "", //neighbourhood
                                      Oids.oidCountry, //country
                                      cardValidUntil, //dateEnd
                                      Oids.oidNationality, //Nationality
                                      "", //rg
                                      "", //rgissuer
                                      "", //address
                                      Oids.oidCity, //comarca
                                      Oids.oidCountry, //country
                                      "", //phone1
                                      "", //phone2
                                      "", //email
                                      "", //email2
                                      "", //addressnumber
                                      "", //compl
                                      "", //tis
                                      "", //vehicle
                                      "", //vehiclemodel
                                      "", //VehiclePlate1
                                      "", //VehiclePlateUF1
                                      "", //VehiclePlate2
                                      "", //VehiclePlateUF2
                                      true, //hourtoBank
                                      "", //companyCNPJ
                                      "-1", //turno
                                      true,//decrescIntrajornada
                                      Oids.oidProfile, //profile
                                      "", //passportNumber
                                      Oids.oidAcademicDegree, //degree
                                      "", //employeeInternalNumber
                                      shortName, //shortName
                                      0, //pisType
                                      "", //vehiclePlateCity1
                                      numberEmp.ToString(), //legalPIS
                                      "", //reference
                                      0, //hoursPerDay
                                      0, //hoursPerWeek
                                      "", //functionDescription
                                      "", //profileDescription
                                      0, //atividadecnae
                                      0, //resposibleFunc
                                      0, //paysDSR
                                      "", //userCpf
                                      0, //showOnAssiduity
                                      "0", //personalType
                                      0, //superiorOID
                                      "", //employeeFlexible
                                      "", //employeeOnLeft
                                      "", //reportSendEmail
                                      Oids.oidCity, //fiscalCity
                                      _logic.Parameters.IgnoreHolidays,//ignoreHolidays
                                      new DateTime(1900,1,1),//NextAdmissionDate
                                      "",// navision
                                      "",//fototag
                                      _logic.Parameters.IgnoreExtraHours,// ignoreExtraHours
                                      false,//AlternateSuperior
                                      0,//PISCredit  
                                      0, //PISDebit
                                      0,//fiscalInscricao
                                      false,//isIregular
                                      false,
                                      "", //biometricOid
                                      true,
                                     true,//AlertOldAdmission
                                     "",// PersonalEmail
                                     Oids.oidCostCenter,//CostCenter
                                     "",//MobilePhone
                                     "",//AcessToken
                                     "",//AccountNumber
                                     "",//AccountNumberDigit
                                     "",//AccessCardNumber
                                     new DateTime(1900,1,1),//accessDateFrom
                                     new DateTime(1900, 1, 1),//accessDateUntil
                                     new DateTime(2100, 12, 31),//accessAuxDateFrom
                                     new DateTime(2100, 12, 31),//accessAuxDateUntil
                                     false,//pppAuthorization
                                     true,//requireRegisterPPP
                                     ""//MESId
                                        );
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Deleting the file after processing keeps the next run from reading the same file
            // again.
            System.IO.File.Delete(fileName);

        }
    }
}
