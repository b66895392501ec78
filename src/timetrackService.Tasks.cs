/*
 * Runs one pass of the service's periodic background work. It takes the first pending cloud
 * service task, dispatches it by type and deletes it with a success flag. It then walks a fixed
 * sequence of sweeps: inbound files, alert rules that queue email and SMS rows, delivery of those
 * queues, housekeeping on movements and tasks, and REST exchanges of tasks, hours and employees.
 * Fields such as lastImportMovements, cookies and lastEticadataLogin carry state from one pass to
 * the next. Most sweeps have their own try/catch; errors elsewhere reach the outer catch, which
 * ends the pass, and m_shutdownEvent is always signalled last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using time.track.logic;
using time.track.utils;
using RestSharp;
using time.track.framework;
using System.IO;
using DeviceConnections;
using UNCAccessWithCredentials;
using Microsoft.ApplicationBlocks.Data;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace time.track
{
    partial class timetrackService
    {
        /// <summary>
        /// One worker pass with no return value. It reports only through log lines, database
        /// updates and m_shutdownEvent. The sections run strictly in the order written, so a slow
        /// branch delays every later sweep on the same pass, including email and SMS delivery. Slow
        /// branches include the export retry loop, device time syncing and sending tasks to
        /// devices.
        /// </summary>
        private void executeTasks()
        {
            // These schedule tables and flags are out targets for VerifyHolidays and
            // HasEmployeeSchedule in the alert branches below. Declaring them once lets every
            // alert type reuse them, and each call overwrites whatever the previous employee or
            // alert left in them. None of them is read before one of those calls has assigned it.
            DataTable dtLineSchedule = null;
            DataTable dtLineSchedule2 = null;
            bool isHoliday = false;
            bool isRest = false;
            string descHoliday = null;

            // Outer guard for the whole pass. An exception from a step with no try/catch of its
            // own lands in the final catch and skips every step after it. Such steps include
            // processSapWS and the three REST integration blocks. m_shutdownEvent is still set
            // after that catch.
            try
            {
                // The connection string is split on ';' only for this log line. It needs at least
                // two segments; otherwise sConn[1] throws, and the outer catch ends the pass
                // before any task or sweep runs. For "Data Source=x;Initial Catalog=y;..." the log
                // shows the first two key=value pairs after the client id.
                string[] sConn = _logic.DbMethods.ConnectionString.Split(new char[] { ';' });
                Shared.Log.Debug("Check tasks: " + (UseCloud ? ClientId : "") + " " + sConn[0] + " " + sConn[1]);

                // Only row 0 of this table is handled on a pass. Any further pending tasks wait
                // for later passes, one per call, in whatever order getAllServiceTask returns
                // them.
                DataTable dt = _logic.DbMethods.getAllServiceTask();

                if (dt != null && dt.Rows.Count > 0)
                {
                    // bSucess starts true. It is cleared by an exception in the dispatch below or
                    // by a true result from ProcessInfosMULTIFiles, and is finally handed to
                    // deleteServiceTask. No other branch changes it, so a branch that quietly does
                    // nothing still counts as a success.
                    bool bSucess = true;

                    try
                    {
                        // The row's idCloudServiceType is compared with the Oids constants in
                        // turn. A type that matches none of the branches runs nothing, yet the row
                        // is still deleted with bSucess true.
                        string typeTask = dt.Rows[0]["idCloudServiceType"].ToString();
                        if (typeTask == Oids.oidCloudServiceTypeAlerts) //ALERTS SAP
                        {
                            // Start and finish lines bracket each branch so the log shows how long
                            // the work took. processAlertsSAP receives nothing from the task row.
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Start Process alerts SAP " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            processAlertsSAP();
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish Process alerts SAP " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeExportFiles)
                        {
                            // The export-files type can drive up to four independent exports in
                            // one task. Each non-empty target setting (FolderSAPOut,
                            // FolderRenovaExport, PrimaveraFolderLocation,
                            // InfosMULTIFolderLocation) runs its own block in that order. Every
                            // block reloads its own employee table. An exception in an early block
                            // skips the later ones and marks the task failed.
                            if (FolderSAPOut != "")
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start export files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                                DataTable dtEmployees;
                                // allEmployees false limits the work to the employees linked to
                                // this cloud service row through idCloudService. True takes every
                                // employee from getAllEmployeesDetails. The same choice is
                                // repeated in each export and recalculation branch below.
                                if (!Convert.ToBoolean(dt.Rows[0]["allEmployees"]))
                                {
                                    dtEmployees = _logic.DbMethods.GetCloudServiceEmployees(dt.Rows[0]["idCloudService"].ToString());
                                }
                                else
                                {
                                    dtEmployees = _logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false);
                                }


                                // With NeedNetworkCredentials set, the share is mapped with
                                // credentials before any file is written. If NetUseWithCredentials
                                // returns false, ProcessOutFiles is skipped without a log line or
                                // a change to bSucess. The using block releases the mapping when
                                // the block ends.
                                if (NeedNetworkCredentials)
                                {
                                    using (UNCAccessWithCredentials.UNCAccessWithCredentials unc = new UNCAccessWithCredentials.UNCAccessWithCredentials())
                                    {
                                        if (unc.NetUseWithCredentials(FolderSAPOut,
                                                                     "USER_PLACEHOLDER",
                                                                     "DOMAIN_PLACEHOLDER",
                                                                     "PASSWORD_PLACEHOLDER"))
                                        {
                                            ProcessOutFiles(FolderSAPOut, dtEmployees);
                                        }
                                    }
                                }
                                else
                                {
                                    ProcessOutFiles(FolderSAPOut, dtEmployees);
                                }


                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish export files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }

                            if (FolderRenovaExport != "")
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start export Drarilin files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                                // ProcessOutRenovaFiles is called once and then retried while it
                                // returns false, up to 20 more times, one minute apart. A target
                                // that keeps failing can hold this thread for about 20 minutes
                                // before the pass moves on. A final false is not logged and leaves
                                // bSucess untouched.
                                int tries = 0;
                                int numberDaysBack = Convert.ToInt32(dt.Rows[0]["numberDaysBack"]);
                                DataTable dtEmployees;
                                if (!Convert.ToBoolean(dt.Rows[0]["allEmployees"]))
                                {
                                    dtEmployees = _logic.DbMethods.GetCloudServiceEmployees(dt.Rows[0]["idCloudService"].ToString());
                                }
                                else
                                {
                                    dtEmployees = _logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false);
                                }
                                bool retSucess = ProcessOutRenovaFiles(FolderRenovaExport, numberDaysBack, dtEmployees);
                                while (!retSucess && tries < 20)
                                {
                                    Thread.Sleep(60000); // 1 minutos
                                    retSucess = ProcessOutRenovaFiles(FolderRenovaExport, numberDaysBack, dtEmployees);
                                    tries += 1;
                                }

                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish export Drarilin files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }

                            // Same employee selection as the other exports. The task's
                            // numberDaysBack is handed to ProcessPrimaveraFiles unchanged.
                            if (PrimaveraFolderLocation != "")
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start export Primavera files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                int numberDaysBack = Convert.ToInt32(dt.Rows[0]["numberDaysBack"]);
                                DataTable dtEmployees;
                                if (!Convert.ToBoolean(dt.Rows[0]["allEmployees"]))
                                {
                                    dtEmployees = _logic.DbMethods.GetCloudServiceEmployees(dt.Rows[0]["idCloudService"].ToString());
                                }
                                else
                                {
                                    dtEmployees = _logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false);
                                }
                                bool retSucess = ProcessPrimaveraFiles(numberDaysBack, dtEmployees);
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish export Primavera files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }

                            if (InfosMULTIFolderLocation != "")
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start export InfosMULTI files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                                // The default window runs from midnight numberDaysBack days ago up
                                // to now. With numberDaysBack 2 and a run at 14:20, startDate is
                                // 00:00 two days earlier and endDate is 14:20 today. A value of 0
                                // gives today from midnight.
                                int numberDaysBack = Convert.ToInt32(dt.Rows[0]["numberDaysBack"]);
                                var startDate = DateTime.Now.AddDays(-numberDaysBack);
                                startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                                var endDate = DateTime.Now;
                                // companyCode comes straight from the task row and is passed
                                // unchanged to ProcessInfosMULTIFiles.
                                string companyCode = dt.Rows[0]["companyCode"].ToString();

                                // With onlyFromLastExport, the window becomes the span between the
                                // createdAt of the two rows returned for this task name: Rows[1]
                                // is the start and Rows[0] the end. The start precedes the end
                                // only when the query lists the newest row first. With fewer than
                                // two rows, the default window above is kept.
                                if (Convert.ToBoolean(dt.Rows[0]["onlyFromLastExport"]))
                                {
                                    DataTable lastCloudServiceTask = _logic.DbMethods.GetCloudServiceTaskByName(dt.Rows[0]["name"].ToString());
                                    if (lastCloudServiceTask != null && lastCloudServiceTask.Rows.Count > 1)
                                    {
                                        startDate = Convert.ToDateTime(lastCloudServiceTask.Rows[1]["createdAt"]);
                                        endDate = Convert.ToDateTime(lastCloudServiceTask.Rows[0]["createdAt"]);
                                    }
                                }
                             
                                // The chosen window is logged to the minute before any import or
                                // export, so the log shows exactly what was exported even if a
                                // later step fails.
                                Shared.Log.Debug(string.Format("{0} startDate: {1:yyyy-MM-dd HH:mm},  endDate: {2:yyyy-MM-dd HH:mm}", (UseCloud ? ClientId : ""), startDate, endDate));

                                //ANTES DO EXPORT VAI PROCESSAR MOVIMENTOS, SENÃO OS ACESSOS PODEM NÃO SER PROCESSADOS
                                try
                                {
                                    // Device movements are imported first so that today's accesses
                                    // are stored before they are exported. The nested try means an
                                    // import failure is only logged and the export still runs with
                                    // the window chosen above.
                                    if (ImportMovementsBeforeExport)
                                    {
                                        Shared.Log.Debug((UseCloud ? ClientId : "") + " Need to import before export");
                                        DateTime now = DateTime.Now;
                                        // d is today's date joined with the task's time column. A
                                        // time text that DateTime.Parse cannot read throws into
                                        // the catch below, which skips the import but not the
                                        // export.
                                        DateTime d = DateTime.Parse(now.ToString("yyyy-MM-dd ") + dt.Rows[0]["time"].ToString());
                                        // The import runs only when the last one happened before
                                        // today's threshold d. lastImportMovements is set to now
                                        // before importing, so after one attempt past the
                                        // threshold the next attempt waits for tomorrow's
                                        // threshold, even if this one failed.
                                        if (lastImportMovements < d)
                                        {
                                            Shared.Log.Debug((UseCloud ? ClientId : "") + " last import was before the date of process, start import: " + lastImportMovements.ToString("yyyy-MM-dd HH:mm") + " " + d.ToString("yyyy-MM-dd HH:mm"));
                                            lastImportMovements = DateTime.Now;
                                            //IF USE MONITOR IGNORE IMPORT
                                            if (_logic.Parameters.UseMonitor)
                                            {
                                                // With the monitor active, nothing is imported.
                                                // lastImportMovements has already moved forward, so
                                                // no import is attempted again until the next day's
                                                // threshold, and endDate keeps its earlier value.
                                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Use of monitor is active, ignore import of moviments");
                                            }
                                            else
                                            {
                                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start Import moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                                isImportingMoviments = true;

                                                // The argument is a number of days back; 1 covers
                                                // the current day only, unlike the numberDaysBack
                                                // used by the import task type.
                                                importMoviments(1);  //IMPORT MOVIMENTS OF TODAY
                                                isImportingMoviments = false;
                                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish Import moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


                                                // endDate is pushed to the moment the import
                                                // finished, so the export covers movements just
                                                // pulled from the devices. This overrides the end of
                                                // whichever window was chosen above, including the
                                                // onlyFromLastExport one.
                                                endDate = DateTime.Now; //JÁ IMPORTOU OS MOVIMENTOS ATÉ AO MOMENTO
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Import errors are logged with the client id only. Control
                                    // falls through to the employee selection and the export.
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }

                                DataTable dtEmployees;
                                if (!Convert.ToBoolean(dt.Rows[0]["allEmployees"]))
                                {
                                    dtEmployees = _logic.DbMethods.GetCloudServiceEmployees(dt.Rows[0]["idCloudService"].ToString());
                                }
                                else
                                {
                                    dtEmployees = _logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false);
                                }

                                if (NeedNetworkCredentials)
                                {
                                    // Unlike the out-folder export, the share mapped here is the
                                    // directory part of the task's fileName, and the credentials
                                    // come from the NetworkCredentials settings.
                                    // Path.GetDirectoryName turns a full file path into its
                                    // folder, which is what NetUseWithCredentials needs.
                                    string fullname = dt.Rows[0]["fileName"].ToString();
                                    string path = Path.GetDirectoryName(fullname);
                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " trying to login in path: " + path);
                                    using (UNCAccessWithCredentials.UNCAccessWithCredentials unc = new UNCAccessWithCredentials.UNCAccessWithCredentials())
                                    {
                                        if (unc.NetUseWithCredentials(path,
                                                                     NetworkCredentialsLogin,
                                                                     NetworkCredentialsDomain,
                                                                     NetworkCredentialsPassword))
                                        {
                                            Shared.Log.Debug((UseCloud ? ClientId : "") + " succes in login on folder");
                                            // A true return from ProcessInfosMULTIFiles clears
                                            // bSucess, so the run is recorded as not successful; a
                                            // false return leaves it successful. The full fileName
                                            // from the task row is passed along with the window,
                                            // company code and employees.
                                            if (ProcessInfosMULTIFiles(startDate, endDate, companyCode, dtEmployees, dt.Rows[0]["fileName"].ToString()))
                                            {
                                                bSucess = false; //manual processing
                                            }
                                        }
                                        else
                                        {
                                            // A failed mapping logs unc.LastError and skips the
                                            // export. bSucess stays true, so the task is still
                                            // recorded as successful.
                                            Shared.Log.Debug((UseCloud ? ClientId : "") + " error in login on folder: " + unc.LastError);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without credentials the same call runs directly against the
                                    // configured fileName, with the same meaning for its return
                                    // value.
                                    if (ProcessInfosMULTIFiles(startDate, endDate, companyCode, dtEmployees, dt.Rows[0]["fileName"].ToString()))
                                    {
                                        bSucess = false; //manual processing
                                    }
                                }

                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish export InfosMULTI files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeImportMoviments)
                        {
                          
                            // Device movements are imported for numberDaysBack days, unless the
                            // monitor is active. In that case the task ends and is deleted as
                            // successful without importing anything.
                            if (_logic.Parameters.UseMonitor)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Use of monitor is active, ignore import of moviments");
                            }
                            else
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start Import moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                // isImportingMoviments is raised for the duration of the import
                                // and lowered after it returns. It is a field, so other code can
                                // read it while this thread is inside importMoviments.
                                isImportingMoviments = true;
                                int numberDaysBack = Convert.ToInt32(dt.Rows[0]["numberDaysBack"]);
                                importMoviments(numberDaysBack);
                                isImportingMoviments = false;
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish Import moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeRecalcData)
                        {
                            // Data recalculation takes the same employee selection and day count
                            // as the exports. recalcData receives both unchanged.
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Start Recalc data " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            DataTable dtEmployees;
                            if (!Convert.ToBoolean(dt.Rows[0]["allEmployees"]))
                            {
                                dtEmployees = _logic.DbMethods.GetCloudServiceEmployees(dt.Rows[0]["idCloudService"].ToString());
                            }
                            else
                            {
                                dtEmployees = _logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false);
                            }
                            int numberDaysBack = Convert.ToInt32(dt.Rows[0]["numberDaysBack"]);
                            recalcData(numberDaysBack, dtEmployees);
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish Recalc data " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeRecalcMovimets)
                        {
                            // Movement recalculation mirrors data recalculation. Only the method
                            // called differs, so both branches read allEmployees, idCloudService
                            // and numberDaysBack from the task row.
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Start Recalc moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            DataTable dtEmployees;
                            if (!Convert.ToBoolean(dt.Rows[0]["allEmployees"]))
                            {
                                dtEmployees = _logic.DbMethods.GetCloudServiceEmployees(dt.Rows[0]["idCloudService"].ToString());
                            }
                            else
                            {
                                dtEmployees = _logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, false, false);
                            }
                            int numberDaysBack = Convert.ToInt32(dt.Rows[0]["numberDaysBack"]);
                            recalcMoviments(numberDaysBack, dtEmployees);
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish Recalc moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeRecalcStatistics)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Start Recalc statistics " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            // Statistics take nothing from the task row; the same calcStatistics
                            // call is also made by the immediate-late alert further down.
                            _logic.Core.calcStatistics();
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish Recalc statistics " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeSyncTime)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Start SyncTime " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            // Every device in AllDevices is visited in list order, except ADMS
                            // ones. A device that is not connected gets one Ethernet connection
                            // attempt, and one that stays offline is skipped without an error.
                            for (int i = 0; i < _logic.Parameters.AllDevices.Count; i++)
                            {
                                DeviceConnection dev = (DeviceConnection)_logic.Parameters.AllDevices[i];
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " dev.name: " + dev.Name);
                                if (!dev.IsAdms)
                                {
                                    if (!dev.Connected)
                                    {
                                        Shared.Log.Debug((UseCloud ? ClientId : "") + " device not connected, try to connect");
                                        dev.ConnectEthernet();
                                    }

                                    if (dev.Connected)
                                    {
                                        Shared.Log.Debug((UseCloud ? ClientId : "") + " device connected, sync time");
                                        // The result of SetDeviceTime is only logged; a false does
                                        // not change bSucess.
                                        bool resultSync = dev.SetDeviceTime(99);
                                        Shared.Log.Debug((UseCloud ? ClientId : "") + " resultSync: " + resultSync.ToString());
                                        // The device is disconnected after the sync even if it was
                                        // already connected before this loop started.
                                        dev.Disconnect();
                                    }
                                }
                            }
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish SyncTime " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeBackupDatabase)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Start backup database " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                            // The backup is written only when PathSaveBackupFiles names an
                            // existing folder; otherwise only the two log lines appear and the
                            // task still counts as successful. A trailing backslash is added when
                            // missing so the file name joins onto the folder, giving
                            // folder\timetrackDB_yyyyMMdd_HHmmss.bak.
                            String backupFullNameFile = PathSaveBackupFiles;
                            if (Directory.Exists(backupFullNameFile))
                            {
                                if (!backupFullNameFile.EndsWith("\\"))
                                {
                                    backupFullNameFile = backupFullNameFile + "\\";
                                }

                                backupFullNameFile = backupFullNameFile + String.Format("timetrackDB_{0}.bak", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                                // The database name is the value of the second key=value pair of
                                // SqlConnectionString: "Data Source=srv;Initial Catalog=db;..."
                                // yields "db". If that segment has no '=', the indexing throws and
                                // the task is marked failed. A BackupDB result of 0 or more counts
                                // as success.
                                if (_logic.DbMethods.BackupDB(backupFullNameFile, SqlConnectionString.Split(new char[] { ';' })[1].Split(new char[] { '=' })[1]) >= 0)
                                {
                                    if (File.Exists(backupFullNameFile))
                                    {
                                        // The .bak is zipped beside itself under the same name
                                        // with .zip and then deleted, so only the archive remains
                                        // in the folder. The File.Exists check skips zipping when
                                        // BackupDB reported success but left no file.
                                        Utils.ZipPack(backupFullNameFile, backupFullNameFile.Replace(".bak", ".zip"));
                                        File.Delete(backupFullNameFile);
                                    }
                                }
                            }
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish backup database " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeSendTaskToDevices)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Start send task to devices " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            // Scheduling rows for today are read. For each row, today's task list
                            // is sent to the device named in idDevices.
                            DataTable dtSchedulingTasks = _logic.DbMethods.GetAllSchedulingTasksByDate(DateTime.Now);

                            if (dtSchedulingTasks != null && dtSchedulingTasks.Rows.Count > 0)
                            {
                                for (int i = 0; i < dtSchedulingTasks.Rows.Count; i++)
                                {
                                    // idDevices identifies a single device, compared as text with
                                    // each connection's IdDevice.
                                    string idDevice = dtSchedulingTasks.Rows[i]["idDevices"].ToString();

                                    for (int j = 0; j < _logic.Parameters.AllDevices.Count; j++)
                                    {
                                        DeviceConnection dev = (DeviceConnection)_logic.Parameters.AllDevices[j];
                                        // Only enabled devices whose IdDevice matches and whose
                                        // type is one of the seven listed receive tasks. Every
                                        // other type is skipped silently, and so is a scheduling
                                        // row whose device is missing from AllDevices.
                                        if ((dev.Enable) && (dev.IdDevice == idDevice)
                                            && ((dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.EDUA) || (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.X990) || (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.EFR01) || (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.AC150_SERIES) || (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.X419_SERIES) || (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.INBIO) || (dev.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SUPREMA)))
                                        {
                                            if (!dev.Connected)
                                            {
                                                dev.ConnectEthernet();
                                            }

                                            if (dev.Connected)
                                            {
                                                // The task table is re-read for every matching
                                                // device. dev.deleteWorkCode("-1") runs before
                                                // anything is sent, so whatever it clears is gone
                                                // before the day's list arrives.
                                                DataTable dtTasks = _logic.DbMethods.getAllTaskManagement("", false, "", true, false, false);

                                                dev.deleteWorkCode("-1");

                                                // The seven cases differ only in the column read,
                                                // from mondayTasks to sundayTasks. Each column holds
                                                // comma-separated idTaskManagement values. Each
                                                // value is trimmed and looked up in dtTasks; unknown
                                                // ids are skipped, and an empty column sends
                                                // nothing.
                                                switch (DateTime.Now.DayOfWeek)
                                                {
                                                    case DayOfWeek.Monday:
                                                        if (dtSchedulingTasks.Rows[i]["mondayTasks"].ToString() != "")
                                                        {
                                                            string[] mondayTasks = dtSchedulingTasks.Rows[i]["mondayTasks"].ToString().Split(new char[] { ',' });

                                                            for (int t = 0; t < mondayTasks.Length; t++)
                                                            {
                                                                // The id goes into a DataTable.Select filter between
                                                                // single quotes; only the first matching row is
                                                                // used.
                                                                DataRow[] drTask = dtTasks.Select(String.Format(" idTaskManagement = '{0}' ", mondayTasks[t].Trim()));
                                                                if (drTask.Length > 0)
                                                                {
                                                                    string resultSend;
                                                                    // With TasksAreExportedAsEmployees, the task is
                                                                    // written as a device user: the task code is its
                                                                    // number, the task name its name, and the task card
                                                                    // its card. A code that is not an integer makes
                                                                    // Convert.ToInt32 throw, which stops the whole task
                                                                    // and marks it failed. SetUserInfo's boolean becomes
                                                                    // "ok" or "nok" for the log.
                                                                    if (_logic.Parameters.TasksAreExportedAsEmployees)
                                                                    {
                                                                        if (dev.SetUserInfo(Convert.ToInt32(drTask[0]["code"].ToString()), drTask[0]["name"].ToString(), "", 0, true, drTask[0]["card"].ToString(), "", ""))
                                                                            resultSend = "ok";
                                                                        else
                                                                            resultSend = "nok";
                                                                    }
                                                                    else
                                                                    {
                                                                        // Otherwise the code and name are sent as a work
                                                                        // code, and the string setWorkCode returns is logged
                                                                        // as the result.
                                                                        resultSend = dev.setWorkCode(drTask[0]["code"].ToString(), drTask[0]["name"].ToString());
                                                                    }


                                                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Send code: " + drTask[0]["code"].ToString() + ", to device. Result:  " + resultSend);
                                                                    try
                                                                    {
                                                                        // 200 ms pause between consecutive sends to the same
                                                                        // device. The empty catch only covers the sleep
                                                                        // itself.
                                                                        System.Threading.Thread.Sleep(200);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case DayOfWeek.Tuesday:
                                                        if (dtSchedulingTasks.Rows[i]["tuesdayTasks"].ToString() != "")
                                                        {
                                                            string[] tuesdayTasks = dtSchedulingTasks.Rows[i]["tuesdayTasks"].ToString().Split(new char[] { ',' });

                                                            for (int t = 0; t < tuesdayTasks.Length; t++)
                                                            {
                                                                DataRow[] drTask = dtTasks.Select(String.Format(" idTaskManagement = '{0}' ", tuesdayTasks[t].Trim()));
                                                                if (drTask.Length > 0)
                                                                {
                                                                    string resultSend;
                                                                    if (_logic.Parameters.TasksAreExportedAsEmployees)
                                                                    {
                                                                        if (dev.SetUserInfo(Convert.ToInt32(drTask[0]["code"].ToString()), drTask[0]["name"].ToString(), "", 0, true, drTask[0]["card"].ToString(), "", ""))
                                                                            resultSend = "ok";
                                                                        else
                                                                            resultSend = "nok";
                                                                    }
                                                                    else
                                                                    {
                                                                        resultSend = dev.setWorkCode(drTask[0]["code"].ToString(), drTask[0]["name"].ToString());
                                                                    }
                                                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Send code: " + drTask[0]["code"].ToString() + ", to device. Result:  " + resultSend);
                                                                    try
                                                                    {
                                                                        System.Threading.Thread.Sleep(200);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case DayOfWeek.Wednesday:
                                                        if (dtSchedulingTasks.Rows[i]["wednesdayTasks"].ToString() != "")
                                                        {
                                                            string[] wednesdayTasks = dtSchedulingTasks.Rows[i]["wednesdayTasks"].ToString().Split(new char[] { ',' });

                                                            for (int t = 0; t < wednesdayTasks.Length; t++)
                                                            {
                                                                DataRow[] drTask = dtTasks.Select(String.Format(" idTaskManagement = '{0}' ", wednesdayTasks[t].Trim()));
                                                                if (drTask.Length > 0)
                                                                {
                                                                    string resultSend;
                                                                    if (_logic.Parameters.TasksAreExportedAsEmployees)
                                                                    {
                                                                        if (dev.SetUserInfo(Convert.ToInt32(drTask[0]["code"].ToString()), drTask[0]["name"].ToString(), "", 0, true, drTask[0]["card"].ToString(), "", ""))
                                                                            resultSend = "ok";
                                                                        else
                                                                            resultSend = "nok";
                                                                    }
                                                                    else
                                                                    {
                                                                        resultSend = dev.setWorkCode(drTask[0]["code"].ToString(), drTask[0]["name"].ToString());
                                                                    }
                                                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Send code: " + drTask[0]["code"].ToString() + ", to device. Result:  " + resultSend);
                                                                    try
                                                                    {
                                                                        System.Threading.Thread.Sleep(200);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case DayOfWeek.Thursday:
                                                        if (dtSchedulingTasks.Rows[i]["thursdayTasks"].ToString() != "")
                                                        {
                                                            string[] thursdayTasks = dtSchedulingTasks.Rows[i]["thursdayTasks"].ToString().Split(new char[] { ',' });

                                                            for (int t = 0; t < thursdayTasks.Length; t++)
                                                            {
                                                                DataRow[] drTask = dtTasks.Select(String.Format(" idTaskManagement = '{0}' ", thursdayTasks[t].Trim()));
                                                                if (drTask.Length > 0)
                                                                {
                                                                    string resultSend;
                                                                    if (_logic.Parameters.TasksAreExportedAsEmployees)
                                                                    {
                                                                        if (dev.SetUserInfo(Convert.ToInt32(drTask[0]["code"].ToString()), drTask[0]["name"].ToString(), "", 0, true, drTask[0]["card"].ToString(), "", ""))
                                                                            resultSend = "ok";
                                                                        else
                                                                            resultSend = "nok";
                                                                    }
                                                                    else
                                                                    {
                                                                        resultSend = dev.setWorkCode(drTask[0]["code"].ToString(), drTask[0]["name"].ToString());
                                                                    }
                                                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Send code: " + drTask[0]["code"].ToString() + ", to device. Result:  " + resultSend);
                                                                    try
                                                                    {
                                                                        System.Threading.Thread.Sleep(200);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case DayOfWeek.Friday:
                                                        if (dtSchedulingTasks.Rows[i]["fridayTasks"].ToString() != "")
                                                        {
                                                            string[] fridayTasks = dtSchedulingTasks.Rows[i]["fridayTasks"].ToString().Split(new char[] { ',' });

                                                            for (int t = 0; t < fridayTasks.Length; t++)
                                                            {
                                                                DataRow[] drTask = dtTasks.Select(String.Format(" idTaskManagement = '{0}' ", fridayTasks[t].Trim()));
                                                                if (drTask.Length > 0)
                                                                {
                                                                    string resultSend;
                                                                    if (_logic.Parameters.TasksAreExportedAsEmployees)
                                                                    {
                                                                        if (dev.SetUserInfo(Convert.ToInt32(drTask[0]["code"].ToString()), drTask[0]["name"].ToString(), "", 0, true, drTask[0]["card"].ToString(), "", ""))
                                                                            resultSend = "ok";
                                                                        else
                                                                            resultSend = "nok";
                                                                    }
                                                                    else
                                                                    {
                                                                        resultSend = dev.setWorkCode(drTask[0]["code"].ToString(), drTask[0]["name"].ToString());
                                                                    }
                                                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Send code: " + drTask[0]["code"].ToString() + ", to device. Result:  " + resultSend);
                                                                    try
                                                                    {
                                                                        System.Threading.Thread.Sleep(200);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case DayOfWeek.Saturday:
                                                        if (dtSchedulingTasks.Rows[i]["saturdayTasks"].ToString() != "")
                                                        {
                                                            string[] saturdayTasks = dtSchedulingTasks.Rows[i]["saturdayTasks"].ToString().Split(new char[] { ',' });

                                                            for (int t = 0; t < saturdayTasks.Length; t++)
                                                            {
                                                                DataRow[] drTask = dtTasks.Select(String.Format(" idTaskManagement = '{0}' ", saturdayTasks[t].Trim()));
                                                                if (drTask.Length > 0)
                                                                {
                                                                    string resultSend;
                                                                    if (_logic.Parameters.TasksAreExportedAsEmployees)
                                                                    {
                                                                        if (dev.SetUserInfo(Convert.ToInt32(drTask[0]["code"].ToString()), drTask[0]["name"].ToString(), "", 0, true, drTask[0]["card"].ToString(), "", ""))
                                                                            resultSend = "ok";
                                                                        else
                                                                            resultSend = "nok";
                                                                    }
                                                                    else
                                                                    {
                                                                        resultSend = dev.setWorkCode(drTask[0]["code"].ToString(), drTask[0]["name"].ToString());
                                                                    }
                                                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Send code: " + drTask[0]["code"].ToString() + ", to device. Result:  " + resultSend);
                                                                    try
                                                                    {
                                                                        System.Threading.Thread.Sleep(200);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case DayOfWeek.Sunday:
                                                        if (dtSchedulingTasks.Rows[i]["sundayTasks"].ToString() != "")
                                                        {
                                                            string[] sundayTasks = dtSchedulingTasks.Rows[i]["sundayTasks"].ToString().Split(new char[] { ',' });

                                                            for (int t = 0; t < sundayTasks.Length; t++)
                                                            {
                                                                DataRow[] drTask = dtTasks.Select(String.Format(" idTaskManagement = '{0}' ", sundayTasks[t].Trim()));
                                                                if (drTask.Length > 0)
                                                                {
                                                                    string resultSend;
                                                                    if (_logic.Parameters.TasksAreExportedAsEmployees)
                                                                    {
                                                                        if (dev.SetUserInfo(Convert.ToInt32(drTask[0]["code"].ToString()), drTask[0]["name"].ToString(), "", 0, true, drTask[0]["card"].ToString(), "", ""))
                                                                            resultSend = "ok";
                                                                        else
                                                                            resultSend = "nok";
                                                                    }
                                                                    else
                                                                    {
                                                                        resultSend = dev.setWorkCode(drTask[0]["code"].ToString(), drTask[0]["name"].ToString());
                                                                    }
                                                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Send code: " + drTask[0]["code"].ToString() + ", to device. Result:  " + resultSend);
                                                                    try
                                                                    {
                                                                        System.Threading.Thread.Sleep(200);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                }

                                                // Each device is disconnected once its day's list
                                                // has been sent, whether it was connected before or
                                                // was connected just above.
                                                dev.Disconnect();
                                            }
                                        }
                                    }
                                }
                            }
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish send task to devices " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeImportPhcTaks)
                        {
                            // The four source connection settings come from the task row itself
                            // rather than from service configuration.
                            string sqlInstance = dt.Rows[0]["sqlInstance"].ToString();
                            string sqlDatabase = dt.Rows[0]["sqlDatabase"].ToString();
                            string sqlLogin = dt.Rows[0]["sqlLogin"].ToString();
                            string sqlPass = dt.Rows[0]["sqlPass"].ToString();

                            // All four values must be non-empty; otherwise the task does nothing
                            // and is deleted as successful.
                            if ((!String.IsNullOrEmpty(sqlInstance)) && (!String.IsNullOrEmpty(sqlDatabase)) && (!String.IsNullOrEmpty(sqlLogin)) && (!String.IsNullOrEmpty(sqlPass)))
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start import PHC tasks " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                // The values are placed into the connection string as given, each
                                // after "= ", which SqlConnection accepts because the surrounding
                                // whitespace is trimmed from values.
                                string connectionString = String.Format("Data Source= {0};Initial Catalog= {1};User ID= {2};Password= {3}", sqlInstance, sqlDatabase, sqlLogin, sqlPass);
                                // Selects every active row of obras (inactivo = '0') ordered by
                                // fref. SET DATEFORMAT ymd runs in the same text batch.
                                string commandString = @"SET DATEFORMAT ymd SELECT * FROM obras WHERE inactivo = '0' ORDER BY fref";

                                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                                {
                                    // The using block closes the connection after the import. A
                                    // connection or query error throws out to the task catch and
                                    // marks the task failed.
                                    var ds = SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, commandString);

                                    if ((ds != null) && (ds.Tables.Count > 0))
                                    {
                                        DataTable dtResult = ds.Tables[0];
                                        if (dtResult.Rows.Count > 0)
                                        {
                                            // Existing tasks are read once before the loop. Tasks
                                            // added during the loop are not in dtTasks, so later
                                            // rows are checked only against what existed before
                                            // this run.
                                            DataTable dtTasks = _logic.DbMethods.getAllTaskManagement("", true, Oids.oidUsers, false, false, false);
                                            foreach (DataRow drPHC in dtResult.Rows)
                                            {
                                                // Names and the designation lose any single quotes;
                                                // the codes are only trimmed. Columns u_nos, fref,
                                                // nmfref, u_nome, u_no and u_desc must exist, or the
                                                // indexer throws and the task fails.
                                                string codeTask = drPHC["u_nos"].ToString().Trim(); //CODIGO ADICIONAL
                                                string codeImmobile = drPHC["fref"].ToString().Trim(); //CODIGO DA OBRA
                                                string nameTask = drPHC["nmfref"].ToString().Trim().Replace("'", ""); //NOME DA OBRA
                                                string nameCCusto = drPHC["u_nome"].ToString().Trim().Replace("'", ""); //NOME CENTRO DE CUSTO
                                                string codeCCusto = drPHC["u_no"].ToString().Trim(); //CODIGO CENTRO DE CUSTO
                                                string desigTask = drPHC["u_desc"].ToString().Trim().Replace("'", ""); //CODIGO DESIGNACAO

                                                // A missing, "0" or "." u_nos falls back to fref as
                                                // the task code. That keeps every new task coded
                                                // even when the additional code is not filled in.
                                                if ((String.IsNullOrEmpty(codeTask)) || (codeTask == "0") || codeTask == ".")
                                                {
                                                    codeTask = codeImmobile;
                                                }

                                                //ADICIONAR CENTRO DE CUSTO SE NÃO EXISTIR
                                                string idCCusto;

                                                // The cost center is looked up by u_no and created
                                                // with u_nome as its name when absent.
                                                // AddCentrosCusto returning "-1" makes the row
                                                // skipped entirely, so no task is created without a
                                                // cost center.
                                                DataTable dtCCusto = _logic.DbMethods.GetCostCenterByCode(codeCCusto);
                                                if (dtCCusto != null && dtCCusto.Rows.Count > 0)
                                                {
                                                    idCCusto = dtCCusto.Rows[0]["idCostCenter"].ToString();
                                                }
                                                else
                                                {
                                                    idCCusto = _logic.DbMethods.AddCentrosCusto(Oids.oidCostCenter, nameCCusto, "", "", codeCCusto);

                                                }

                                                if (idCCusto != "-1")
                                                {
                                                    //ADICIONAR TAREFA COMPLETA
                                                    DataRow[] drTask = dtTasks.Select("code = '" + codeTask + "' OR code = '" + codeImmobile + "' OR codeAuxiliar = '" + codeImmobile + "'");
                                                    // A source row counts as already imported when an
                                                    // existing task has code equal to codeTask or to
                                                    // fref, or codeAuxiliar equal to fref. Existing
                                                    // tasks are never updated by this import; only
                                                    // missing ones are added.
                                                    if (drTask.Length == 0)
                                                    {
                                                        // When fref is longer than ten characters, the new
                                                        // task is attached to a cost center coded with fref
                                                        // minus its last two characters, found or created
                                                        // here. A 12-character "ABCDEFGHIJ01" uses
                                                        // "ABCDEFGHIJ"; a fref of ten characters or fewer
                                                        // keeps the u_no cost center.
                                                        if (codeImmobile.Length > 10)
                                                        {
                                                            string centroFerramenta = codeImmobile.Substring(0, codeImmobile.Length - 2);

                                                            dtCCusto = _logic.DbMethods.GetCostCenterByCode(centroFerramenta);
                                                            if (dtCCusto != null && dtCCusto.Rows.Count > 0)
                                                            {
                                                                idCCusto = dtCCusto.Rows[0]["idCostCenter"].ToString();
                                                            }
                                                            else
                                                            {
                                                                idCCusto = _logic.DbMethods.AddCentrosCusto(idCCusto, centroFerramenta, "", "", centroFerramenta);

                                                            }

                                                        }

                                                        //ADICIONAR
                                                        _logic.DbMethods.AddOrUpdateTaskManagement("-1", codeTask, nameTask, Oids.oidTaskManagementProfileTask, 0, codeTask, "", "", Oids.Default, 0, 0, 0, 0.00, idCCusto, nameTask, "",
                                                                DateTime.Now.Date, string.Empty, string.Empty, null, codeImmobile, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);

                                                    }
                                                }
                                            }


                                        }
                                    }
                                }


                                // The finish line is written only when the connection settings
                                // were present, so a task skipped for missing settings leaves no
                                // start or finish line.
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish import PHC tasks " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                        }
                        else if (typeTask == Oids.oidCloudServiceTypeExportTasksSGM)
                        {
                            // The export runs only when the task row carries an apiUrl.
                            string url = dt.Rows[0]["apiUrl"].ToString();
                            if (!String.IsNullOrEmpty(url))
                            {
                                // The window runs from midnight numberDaysBack days ago until now.
                                // An empty result skips the ExportTasks call, and the task still
                                // ends as successful.
                                int numberDaysBack = Convert.ToInt32(dt.Rows[0]["numberDaysBack"]);
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start export SGM tasks " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                // SgmApi is built per task from the shared logic object and this
                                // row's URL, so a URL change in the task row applies on the next
                                // run without other configuration.
                                SgmApi sgm = new SgmApi(_logic, url);
                                DataTable dtTasks = sgm.GetTasksToExport(null, DateTime.Now.AddDays(-numberDaysBack).Date, DateTime.Now);

                                if ((dtTasks != null) && (dtTasks.Rows.Count > 0))
                                {
                                    sgm.ExportTasks(dtTasks);
                                }
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish export SGM tasks " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception inside the dispatch marks the task failed and is logged
                        // with its idCloudServiceTask. Execution then carries on with the sweeps
                        // below.
                        bSucess = false;
                        Shared.Log.Error((UseCloud ? ClientId : "") + " Error process task: " + dt.Rows[0]["idCloudServiceTask"].ToString(), e);
                    }

                    // The task row is deleted even after an exception, so a failing task is not
                    // picked up again; its service's lastRunSuccess then records the failure.
                    _logic.DbMethods.deleteServiceTask(dt.Rows[0]["idCloudServiceTask"].ToString(), bSucess);
                }

                //ALL ALERTS
                try
                {
                    // Every file in FolderSAPIn goes to ProcessInFiles in the order
                    // Directory.GetFiles returns them. One failing file throws out of the loop, so
                    // the remaining files wait for the next pass.
                    if (FolderSAPIn != "")  //TRATAR FICHEIRO DE ALERTAS DO SAP
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " folder sap in");
                        // Same credential mapping as for the outgoing folder. If the mapping
                        // fails, the folder is not read at all and nothing is logged.
                        if (NeedNetworkCredentials)
                        {
                            using (UNCAccessWithCredentials.UNCAccessWithCredentials unc = new UNCAccessWithCredentials.UNCAccessWithCredentials())
                            {
                                
                                if (unc.NetUseWithCredentials(FolderSAPIn,
                                                             "USER_PLACEHOLDER",
                                                             "DOMAIN_PLACEHOLDER",
                                                             "PASSWORD_PLACEHOLDER"))
                                {
                                    string[] files = Directory.GetFiles(FolderSAPIn);
                                    foreach (string fullname in files)
                                    {
                                        ProcessInFiles(fullname);
                                    }
                                }
                            }
                        }
                        else
                        {
                            string[] files = Directory.GetFiles(FolderSAPIn);
                            foreach (string fullname in files)
                            {
                                ProcessInFiles(fullname);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors from the inbound files stop only this sweep; the alert sweep below
                    // still runs.
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error process IN files from SAP", e);
                }

                //WORK ALERTS
                try
                {
                    // The three report tables are recreated empty on every pass. processPDFs and
                    // processAccessReport below run only when rows are present after
                    // processAlerts, so nothing left from an earlier pass is reported again.
                    _dtEmployeesReport = new DataTable();
                    _dtEmployeesReport.Columns.Add("idEmployees", typeof(string));
                    _dtEmployeesReport.Columns.Add("idSuperior", typeof(string));
                    _dtEmployeesReport.Columns.Add("sendToEmployees", typeof(string));
                    _dtEmployeesReport.Columns.Add("employeesSubjectTemplate", typeof(string));
                    _dtEmployeesReport.Columns.Add("employeesBodyTemplate", typeof(string));
                    _dtEmployeesReport.Columns.Add("idEmployeesAlerts", typeof(string));
                    _dtEmployeesReport.Columns.Add("sendToSuperior", typeof(string));
                    _dtEmployeesReport.Columns.Add("superiorSubjectTemplate", typeof(string));
                    _dtEmployeesReport.Columns.Add("superiorBodyTemplate", typeof(string));
                    _dtEmployeesReport.Columns.Add("report", typeof(string));
                    _dtEmployeesReport.Columns.Add("sendToSpecificEmail", typeof(string));

                    _dtAccessReport = new DataTable();
                    // The access report table has the same columns as the employees report except
                    // idSuperior.
                    _dtAccessReport.Columns.Add("idEmployees", typeof(string));
                    _dtAccessReport.Columns.Add("sendToEmployees", typeof(string));
                    _dtAccessReport.Columns.Add("employeesSubjectTemplate", typeof(string));
                    _dtAccessReport.Columns.Add("employeesBodyTemplate", typeof(string));
                    _dtAccessReport.Columns.Add("idEmployeesAlerts", typeof(string));
                    _dtAccessReport.Columns.Add("sendToSuperior", typeof(string));
                    _dtAccessReport.Columns.Add("superiorSubjectTemplate", typeof(string));
                    _dtAccessReport.Columns.Add("superiorBodyTemplate", typeof(string));
                    _dtAccessReport.Columns.Add("report", typeof(string));
                    _dtAccessReport.Columns.Add("sendToSpecificEmail", typeof(string));

                    // _dtEmployeesMissingSchedule always holds exactly one row, seeded with four
                    // empty strings. A non-empty idEmployeesAlerts in that row after processAlerts
                    // is what queues the single combined email further down.
                    _dtEmployeesMissingSchedule = new DataTable();
                    _dtEmployeesMissingSchedule.Columns.Add("idEmployeesAlerts", typeof(string));
                    _dtEmployeesMissingSchedule.Columns.Add("subject", typeof(string));
                    _dtEmployeesMissingSchedule.Columns.Add("body", typeof(string));
                    _dtEmployeesMissingSchedule.Columns.Add("emails", typeof(string));
                    _dtEmployeesMissingSchedule.Rows.Add(new String[] { "", "", "", "" });

                    // now is captured once and used for both the employee and visitor alert
                    // queries, so both see the same cut-off.
                    DateTime now = DateTime.Now;
                    DataTable dtEmployeesAlerts = _logic.DbMethods.getEmployeesAlertsByLastProcess(now);
                    if (dtEmployeesAlerts != null && dtEmployeesAlerts.Rows.Count > 0)
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " Process alerts");
                        // processAlerts runs only when getEmployeesAlertsByLastProcess returned
                        // rows. The report tables and the missing-schedule row are read only
                        // inside this block.
                        processAlerts(dtEmployeesAlerts);
                        if (_dtEmployeesReport.Rows.Count > 0)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " dtEmployeesReport have data");
                            processPDFs();
                        }
                        if (_dtAccessReport.Rows.Count > 0)
                        {
                            processAccessReport();
                        }

                        // A single email carries the whole missing-schedule row: its emails,
                        // subject and body go to AddAlertsEmail under the alert id the row stores.
                        if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() != "")
                        {
                            _logic.DbMethods.AddAlertsEmail(_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString(),
                                                            _dtEmployeesMissingSchedule.Rows[0]["emails"].ToString(),
                                                            _dtEmployeesMissingSchedule.Rows[0]["subject"].ToString(),
                                                            _dtEmployeesMissingSchedule.Rows[0]["body"].ToString(), "", false, false);
                        }
                    }

                    // Visitor alerts are handled by processAlertsVisitors with the same cut-off as
                    // the employee alerts.
                    DataTable dtVisitorsAlerts = _logic.DbMethods.getVisitorsAlertsByLastProcess(now);
                    if (dtVisitorsAlerts != null && dtVisitorsAlerts.Rows.Count > 0)
                    {
                        processAlertsVisitors(dtVisitorsAlerts);
                    }

                    // General alerts are handled one at a time by idAlertType. Types without a
                    // branch here are left untouched, including their lastProcess. Every handled
                    // type ends with UpdateAlertsLastProcess, even after its own catch has logged
                    // an error.
                    DataTable dtAlerts = _logic.DbMethods.getAlertsByLastProcess(DateTime.Now, true);
                    if (dtAlerts != null && dtAlerts.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtAlerts.Rows.Count; i++)
                        {
                            // newLast is the value written back as lastProcess. It is taken when
                            // the alert's turn begins, so events recorded while the alert is being
                            // processed belong to the next window.
                            DateTime newLast = DateTime.Now;
                            string alertType = dtAlerts.Rows[i]["idAlertType"].ToString();
                            if (alertType == Oids.oidAlertsTypeVisitorRegister)
                            {
                                //vai buscar os visitantes registados
                                try
                                {
                                    // Visitor registrations come from a pending-notification list
                                    // rather than from the lastProcess window. newLast is
                                    // refreshed after reading that list.
                                    DateTime lastProcess = Convert.ToDateTime(dtAlerts.Rows[i]["lastProcess"]);
                                    DataTable dtVisitorsToNotify = _logic.DbMethods.GetVisitorsToNotify();
                                    newLast = DateTime.Now;
                                    if (dtVisitorsToNotify != null && dtVisitorsToNotify.Rows.Count > 0)
                                    {
                                        for (int j = 0; j < dtVisitorsToNotify.Rows.Count; j++)
                                        {
                                            // Addresses are stored encrypted. The company address
                                            // is preferred, and the personal one is used only when
                                            // the company address decrypts to an empty string. A
                                            // visitor with neither gets no email or SMS.
                                            string email = Data.CryptorEngine.Decrypt(dtVisitorsToNotify.Rows[j]["companyEmail"].ToString());
                                            if (email == "")
                                            {
                                                email = Data.CryptorEngine.Decrypt(dtVisitorsToNotify.Rows[j]["personalEmail"].ToString());
                                            }
                                            if (email != "")
                                            {
                                                // Subject and body come from the alert's superior
                                                // templates, filled with the visitor row. An email
                                                // is queued only when both come out non-empty, while
                                                // an SMS needs only a non-empty body.
                                                string subject = Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now, "", "", "", "", "", dtVisitorsToNotify.Rows[j], "", "", "", "", TimetrackPortalURL);
                                                string body = Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now, "", "", "", "", "", dtVisitorsToNotify.Rows[j], "", "", "", "", TimetrackPortalURL);
                                                if ((subject != "") && (body != ""))
                                                {
                                                    _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), email, subject, body, "", false, false);
                                                }
                                                if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != ""&& body != "")
                                                {
                                                    // sendToSpecificSMS is a ';'-separated list, and
                                                    // empty entries such as the one after a trailing ';'
                                                    // are skipped. "a;b;" queues two messages.
                                                    string[] sendToSpecificNumbers = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(new char[] { ';' });
                                                    foreach (string number in sendToSpecificNumbers)
                                                    {
                                                        if (number != "")
                                                        {
                                                            _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), number, body, false);
                                                        }
                                                    }
                                                }
                                            }
                                            // Each visitor row is marked notified once handled,
                                            // whether or not an address or message was found, so
                                            // it is not offered again.
                                            _logic.DbMethods.UpdateVisitorsNotification(dtVisitorsToNotify.Rows[j]["idVisitorsNotification"].ToString());
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }
                                // lastProcess is updated even when the visitor loop threw. Any
                                // visitors not yet marked stay in the pending list for the next
                                // pass.
                                _logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), newLast);
                            }
                            else if (alertType == Oids.oidAlertsTypeAccessOnUnauthorizedDoors)
                            {
                                try
                                {
                                    // Denied movements between the alert's lastProcess and now are
                                    // reported, first for employees and then for visitors. They go
                                    // only to the fixed addresses and numbers configured on the
                                    // alert.
                                    DateTime lastProcess = Convert.ToDateTime(dtAlerts.Rows[i]["lastProcess"]);
                                    DataTable dtMovimentsDenied = _logic.DbMethods.GetMovimentsDenied(lastProcess, DateTime.Now);
                                    if (dtMovimentsDenied != null && dtMovimentsDenied.Rows.Count > 0)
                                    {
                                        for (int j = 0; j < dtMovimentsDenied.Rows.Count; j++)
                                        {
                                            // Nothing is looked up for a denied movement when the
                                            // alert has neither a specific email nor a specific
                                            // SMS target.
                                            if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "")
                                            {
                                                DataTable dtEmployee = _logic.DbMethods.getEmployee(dtMovimentsDenied.Rows[j]["idEmployee"].ToString(), true);
                                                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                                {
                                                    string nameDevice = dtMovimentsDenied.Rows[j]["deviceName"].ToString();
                                                    // doorID stays -1 when the column is null or not
                                                    // numeric. Only a positive id triggers the door
                                                    // lookup, which turns a device name "Gate" into
                                                    // "Gate - Door A" when GetInbioDoorName finds a
                                                    // door.
                                                    int doorID = -1;
                                                    try
                                                    {
                                                        doorID = Convert.ToInt32(dtMovimentsDenied.Rows[j]["doorID"]);
                                                    }
                                                    catch { }
                                                    if (doorID > 0)
                                                    {
                                                        DataTable dtDoor = _logic.DbMethods.GetInbioDoorName(dtMovimentsDenied.Rows[j]["device"].ToString(), doorID);
                                                        if ((dtDoor != null) && (dtDoor.Rows.Count > 0))
                                                        {
                                                            nameDevice = nameDevice + " - " + dtDoor.Rows[0]["doorName"].ToString();
                                                        }
                                                    }

                                                    // The device name, with any door appended, fills the
                                                    // device slot of both templates. The employee table
                                                    // fills the employee fields.
                                                    string subject = Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now, "", "", "", "", "", null, "", "", nameDevice, "", TimetrackPortalURL);
                                                    string body = Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now, "", "", "", "", "", null, "", "", nameDevice, "", TimetrackPortalURL);
                                                    if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && subject != "" && body != "")
                                                    {
                                                        // Commas in the configured address list become
                                                        // semicolons, so "a@x,b@y" is stored as "a@x;b@y".
                                                        // The email and the SMS are each gated on their own
                                                        // target being set.
                                                        _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), subject, body, "", false, false);
                                                    }
                                                    if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && body != "")
                                                    {
                                                        string[] sendToSpecificNumbers = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(new char[] { ';' });
                                                        foreach (string number in sendToSpecificNumbers)
                                                        {
                                                            if (number != "")
                                                            {
                                                                _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), number, body, false);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Visitor denials use the same window and the same targets.
                                    // The visitor row fills the templates instead of an employee
                                    // table.
                                    dtMovimentsDenied = _logic.DbMethods.GetMovimentsVisitorsDenied(lastProcess, DateTime.Now);
                                    if (dtMovimentsDenied != null && dtMovimentsDenied.Rows.Count > 0)
                                    {
                                        for (int j = 0; j < dtMovimentsDenied.Rows.Count; j++)
                                        {
                                            // sendToSpecificSms differs from sendToSpecificSMS
                                            // only in letter case. DataRow lookup by column name
                                            // falls back to a case-insensitive match, so both read
                                            // the same column.
                                            if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSms"].ToString() != "")
                                            {
                                                DataTable dtVisitor = _logic.DbMethods.getVisitor(dtMovimentsDenied.Rows[j]["idVisitors"].ToString());
                                                if (dtVisitor != null && dtVisitor.Rows.Count > 0)
                                                {
                                                    string subject = Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now, "", "", "", "", "", dtVisitor.Rows[0], "", "", "", "", TimetrackPortalURL);
                                                    string body = Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now, "", "", "", "", "", dtVisitor.Rows[0], "", "", "", "", TimetrackPortalURL);
                                                    if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && subject != "" && body != "")
                                                    {
                                                        _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), subject, body, "", false, false);
                                                    }
                                                    if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && body != "")
                                                    {
                                                        string[] sendToSpecificNumbers = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(new char[] { ';' });
                                                        foreach (string number in sendToSpecificNumbers)
                                                        {
                                                            if (number != "")
                                                            {
                                                                _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), number, body, false);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }
                                // Unauthorized-door alerts always move lastProcess to newLast.
                                // Denials recorded while this alert was running are therefore
                                // picked up next time.
                                _logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), newLast);
                            }
                            else if (alertType == Oids.oidAlertsTypeNetworkFailure)
                            {
                                try
                                {
                                    int timeOfMinutes = 30;
                                    string devices = "";
                                    int timeEmailSend = 30;

                                    // properties is a '|'-separated triple. The first value is the
                                    // minutes without communication before a device counts as down
                                    // (default 30). The second is an optional device id list,
                                    // where empty means all devices. The third is the minutes
                                    // between repeated notices (default 30).
                                    string[] properties = dtAlerts.Rows[i]["properties"].ToString().Split('|');
                                    // "45|idA,idB|120" gives 45, "idA,idB" and 120. A value that
                                    // fails to convert throws, is logged, and leaves that field
                                    // and the ones after it at their defaults. An empty properties
                                    // string takes this path too: every default applies and an
                                    // error is logged.
                                    try
                                    {
                                        if (properties.Length > 0)
                                        {
                                            timeOfMinutes = Convert.ToInt32(properties[0]);
                                        }
                                        if (properties.Length > 1)
                                        {
                                            devices = properties[1];
                                        }
                                        if (properties.Length > 2)
                                        {
                                            timeEmailSend = Convert.ToInt32(properties[2]);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                    }
                                    // Every device row is checked on each pass. The notice
                                    // throttle is kept per device in lastEmailSend, not in the
                                    // alert's lastProcess.
                                    DataTable dtDevices = _logic.DbMethods.getAllDevices();
                                    if (dtDevices != null && dtDevices.Rows.Count > 0)
                                    {
                                        foreach (DataRow dr in dtDevices.Rows)
                                        {
                                            string communicationDate = dr["lastCommunication"].ToString();
                                            // A device qualifies when the id list is empty or
                                            // contains its id, its id is not Oids.oidDevices, it
                                            // is enabled, and it has a lastCommunication value.
                                            // devices.Contains is a substring test on the raw list
                                            // text, not a split on commas.
                                            if ((devices == "" || devices.Contains(dr["idDevices"].ToString())) && dr["idDevices"].ToString() != Oids.oidDevices && Convert.ToBoolean(dr["enable"]) && communicationDate != "")
                                            {
                                                DateTime dateCommunicationDate = Convert.ToDateTime(communicationDate);
                                                // With lastCommunication at 10:00 and timeOfMinutes
                                                // 30, the device counts as down only on passes
                                                // strictly after 10:30.
                                                if (DateTime.Now > dateCommunicationDate.AddMinutes(timeOfMinutes))
                                                {
                                                    string lastEmailSend = dr["lastEmailSend"].ToString();
                                                    // A missing or unreadable lastEmailSend is treated
                                                    // as a year ago, so the first notice for a device
                                                    // that just went down goes out at once.
                                                    DateTime dateLastSend = DateTime.Now.AddYears(-1);
                                                    try
                                                    {
                                                        if (lastEmailSend != "")
                                                        {
                                                            dateLastSend = Convert.ToDateTime(lastEmailSend);
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                                    }
                                                    // With timeEmailSend 60 and a notice at 10:05, the
                                                    // next notice for the same device can go out only on
                                                    // a pass after 11:05, however long the device stays
                                                    // down.
                                                    if(DateTime.Now > dateLastSend.AddMinutes(timeEmailSend))
                                                    {
                                                        // lastEmailSend is stamped before anything is
                                                        // queued, and even when the alert has no email or
                                                        // SMS target. The throttle therefore advances
                                                        // whether or not a message is produced.
                                                        _logic.DbMethods.UpdateLastEmailSend(dr["idDevices"].ToString());
                                                        if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSMS"].ToString()!="")
                                                        {
                                                            // The device's name fills the device slot of both
                                                            // templates, and no employee or visitor data is
                                                            // supplied.
                                                            string subject = Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now, "", "", "", "", "", null, "", "", dr["name"].ToString(), "", TimetrackPortalURL);
                                                            string body = Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now, "", "", "", "", "", null, "", "", dr["name"].ToString(), "", TimetrackPortalURL);
                                                            if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && subject != "" && body != "")
                                                            {
                                                                _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), subject, body, "", false, true);
                                                            }
                                                            if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && body != "")
                                                            {
                                                                string[] sendToSpecificNumbers = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(new char[] { ';' });
                                                                foreach (string number in sendToSpecificNumbers)
                                                                {
                                                                    if (number != "")
                                                                    {
                                                                        _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), number, body, false);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }
                                // Network-failure alerts always advance lastProcess; their own
                                // timing comes from lastCommunication and lastEmailSend, not from
                                // that field.
                                _logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), newLast);
                            }
                            else if (alertType == Oids.oidAlertsTypeImmediateLate)
                            {
                                try
                                {
                                    //WORK ALERTS
                                    DataTable dtEmployeesAlerts2 = _logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                    // Nothing happens unless employees are linked to this alert.
                                    if (dtEmployeesAlerts2 != null && dtEmployeesAlerts2.Rows.Count > 0)
                                    {
                                        // Statistics are recomputed first so that
                                        // _logic.Core.EmployeesLATEOUT reflects the latest
                                        // movements. An alert is queued through needToSendEmails
                                        // for each linked employee found in that collection.
                                        _logic.Core.calcStatistics();

                                        foreach (DataRow drEmployeesAlerts in dtEmployeesAlerts2.Rows)
                                        {
                                            if (_logic.Core.EmployeesLATEOUT.Contains(drEmployeesAlerts["idEmployees"].ToString()))
                                            {
                                                needToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, true, "", true, "");
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }
                                // Late alerts advance lastProcess like the others; the check
                                // itself reads the current statistics rather than any time window.
                                _logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), newLast);
                            }
                            else if (alertType == Oids.oidAlertsTypeTemperature)
                            {
                                try
                                {
                                 
                                    // The window runs from lastTemperatureNotificationCheck to
                                    // now. The field moves forward only after the loop completes,
                                    // so if queuing throws, the same records are offered again on
                                    // the next pass. Each record's device name fills the
                                    // templates.
                                    DataTable dtRecord = _logic.DbMethods.GetTemperatureRecord(1, lastTemperatureNotificationCheck, DateTime.Now);
                                    if ((dtRecord != null) && (dtRecord.Rows.Count > 0))
                                    {
                                        Shared.Log.Debug((UseCloud ? ClientId : "") + " Have temperature records to notify");
                                        for (int j = 0; j < dtRecord.Rows.Count; j++)
                                        {
                                            // Records produce messages only when the alert has a
                                            // specific email or SMS target. The recipients and
                                            // message texts are written to the debug log before
                                            // queuing.
                                            if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "")
                                            {
                                                string subject = Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now, "", "", "", "", "", null, "", "", dtRecord.Rows[j]["device"].ToString(), "", TimetrackPortalURL);
                                                string body = Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now, "", "", "", "", "", null, "", "", dtRecord.Rows[j]["device"].ToString(), "", TimetrackPortalURL);
                                                if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && subject != "" && body != "")
                                                {
                                                    Shared.Log.Debug(String.Format("Send email to {0}, body {1} ",dtAlerts.Rows[i]["sendToSpecificEmail"].ToString(),body));
                                                    _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), subject, body, "", false, true);
                                                }
                                                if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && body != "")
                                                {
                                                    string[] sendToSpecificNumbers = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(new char[] { ';' });
                                                    foreach (string number in sendToSpecificNumbers)
                                                    {
                                                        if (number != "")
                                                        {
                                                            Shared.Log.Debug(String.Format("Send SMS to {0}, body {1} ", number, body));
                                                            _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), number, body, false);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Moving the mark after the loop keeps records that arrive
                                    // while the loop runs inside the next window rather than
                                    // skipping them.
                                    lastTemperatureNotificationCheck = DateTime.Now;
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }
                                _logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), newLast);
                            }
                            else if (alertType == Oids.oidAlertsTypeImmediateWhenMovementsOutsideSchedule)
                            {
                                try
                                {
                                    //WORK ALERTS
                                    DataTable dtEmployeesAlerts2 = _logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                    // Only employees linked to this alert are checked.
                                    if (dtEmployeesAlerts2 != null && dtEmployeesAlerts2.Rows.Count > 0)
                                    {
                                        // Builds a quoted, comma-separated id list for the query:
                                        // ids A and B give "'A', 'B'". An empty result leaves the
                                        // string empty and skips the query.
                                        string employeeIds = "";
                                        foreach (DataRow drEmployeesAlerts in dtEmployeesAlerts2.Rows)
                                        {
                                            employeeIds += employeeIds == "" ? string.Format("'{0}'", drEmployeesAlerts["idEmployees"].ToString()) : string.Format(", '{0}'", drEmployeesAlerts["idEmployees"].ToString());
                                        }

                                        if (employeeIds != "")
                                        {
                                            // Movements without a work code are read from
                                            // lastImmediateWhenMovementsOutsideSchedule up to
                                            // newLast. The start mark moves to newLast right away,
                                            // so an exception later in the loop does not cause
                                            // that window to be read again.
                                            DataTable dtMoviments = _logic.DbMethods.GetEmployeesMovimentsWithoutWorkCodeFrominterval(employeeIds, lastImmediateWhenMovementsOutsideSchedule, newLast, false);
                                            lastImmediateWhenMovementsOutsideSchedule = newLast;
                                            if ((dtMoviments != null) && (dtMoviments.Rows.Count > 0))
                                            {
                                                foreach (DataRow drMov in dtMoviments.Rows)
                                                {
                                                    DateTime timeMov = Convert.ToDateTime(drMov["date"]);
                                                    // The movement is matched back to its alert-employee
                                                    // row, which needToSendEmails receives to decide
                                                    // recipients and templates.
                                                    DataRow[] rows = dtEmployeesAlerts2.Select(string.Format("idEmployees = '{0}' ", drMov["idEmployees"].ToString()));
                                                    if (rows.Length > 0)
                                                    {
                                                        // An alert is sent when the day is a holiday for the
                                                        // employee or HasEmployeeSchedule finds no schedule
                                                        // (the final else). Otherwise it is sent when isento
                                                        // is false and the movement lies outside the allowed
                                                        // windows. With isento true nothing is sent.
                                                        if (!_logic.Core.VerifyHolidays(newLast, drMov["idEmployees"].ToString(), out isHoliday, out descHoliday) &&
                                                            _logic.Core.HasEmployeeSchedule(drMov["idEmployees"].ToString(), newLast, out dtLineSchedule, out isHoliday, out isRest))
                                                        {
                                                            if (!Convert.ToBoolean(dtLineSchedule.Rows[0]["isento"]))
                                                            {
                                                                //RECALCULA SCHEDULE
                                                                DateTime tEntryHour = Convert.ToDateTime(dtLineSchedule.Rows[0]["entryHour"]);
                                                                // Each window is built on newLast's calendar day:
                                                                // the schedule's anchor hour, with a tolerance
                                                                // stored as a time of day subtracted for the start
                                                                // and added for the stop. Entry 09:00 with
                                                                // startEntryHour 01:00 and stopEntryHour 00:30 gives
                                                                // an entry window of 08:00 to 09:30.
                                                                tEntryHour = new DateTime(newLast.Year, newLast.Month, newLast.Day, tEntryHour.Hour, tEntryHour.Minute, tEntryHour.Second);
                                                                DateTime tStartEntryHour = Convert.ToDateTime(dtLineSchedule.Rows[0]["startEntryHour"]);
                                                                tStartEntryHour = tEntryHour.AddHours(-tStartEntryHour.Hour).AddMinutes(-tStartEntryHour.Minute).AddSeconds(-tStartEntryHour.Second);
                                                                DateTime tStopEntryHour = Convert.ToDateTime(dtLineSchedule.Rows[0]["stopEntryHour"]);
                                                                tStopEntryHour = tEntryHour.AddHours(tStopEntryHour.Hour).AddMinutes(tStopEntryHour.Minute).AddSeconds(tStopEntryHour.Second);

                                                                DateTime tExitHour = Convert.ToDateTime(dtLineSchedule.Rows[0]["exitHour"]);
                                                                // The exit window follows the same rule. Exit 18:00
                                                                // with startExitHour 00:15 and stopExitHour 00:30
                                                                // gives 17:45 to 18:30.
                                                                tExitHour = new DateTime(newLast.Year, newLast.Month, newLast.Day, tExitHour.Hour, tExitHour.Minute, tExitHour.Second);
                                                                DateTime tStartExitHour = Convert.ToDateTime(dtLineSchedule.Rows[0]["startExitHour"]);
                                                                tStartExitHour = tExitHour.AddHours(-tStartExitHour.Hour).AddMinutes(-tStartExitHour.Minute).AddSeconds(-tStartExitHour.Second);
                                                                DateTime tStopExitHour = Convert.ToDateTime(dtLineSchedule.Rows[0]["stopExitHour"]);
                                                                tStopExitHour = tExitHour.AddHours(tStopExitHour.Hour).AddMinutes(tStopExitHour.Minute).AddSeconds(tStopExitHour.Second);

                                                                // Before the entry window opens, the movement is an
                                                                // alert. Inside the entry window, inside the exit
                                                                // window, or exactly on a boundary, nothing is sent.
                                                                // Strictly between the two windows it is checked
                                                                // against the breaks, and strictly after the exit
                                                                // window it is an alert.
                                                                if (timeMov < tStartEntryHour) //ANTES DA ENTRADA
                                                                {
                                                                    //SEND OUTSIDE SCHEDULE!!
                                                                    needToSendEmails(rows[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                                }
                                                                else if (timeMov > tStopEntryHour && timeMov < tStartExitHour)
                                                                {
                                                                    //VER SE TEM INTERVALOS E SE MOVIMENTO ESTA DENTRO DOS INTERVALOS
                                                                    DataTable dtBreaks = _logic.DbMethods.getSchedulesBreaks(dtLineSchedule.Rows[0]["idSchedules"].ToString());
                                                                    // A schedule with no breaks treats every movement
                                                                    // between the entry and exit windows as outside the
                                                                    // schedule.
                                                                    if (dtBreaks != null && dtBreaks.Rows.Count > 0)
                                                                    {
                                                                        // flagIsBreak starts true and is cleared when the
                                                                        // movement lies inside any break's exit or entry
                                                                        // window, bounds included. Only a movement outside
                                                                        // every break window sends the alert.
                                                                        bool flagIsBreak = true;
                                                                        foreach (DataRow drBreaks in dtBreaks.Rows)
                                                                        {
                                                                            DateTime tEx = Convert.ToDateTime(drBreaks["exitHour"]);
                                                                            tEx = new DateTime(newLast.Year, newLast.Month, newLast.Day, tEx.Hour, tEx.Minute, tEx.Second);
                                                                            DateTime tEn = Convert.ToDateTime(drBreaks["entryHour"]);
                                                                            tEn = new DateTime(newLast.Year, newLast.Month, newLast.Day, tEn.Hour, tEn.Minute, tEn.Second);

                                                                            DateTime tExS = Convert.ToDateTime(drBreaks["startExitHour"]);
                                                                            // A break exit at 13:00 with 00:15 tolerances gives
                                                                            // 12:45 to 13:15, so a movement at 13:10 sends
                                                                            // nothing.
                                                                            tExS = tEx.AddHours(-tExS.Hour).AddMinutes(-tExS.Minute).AddSeconds(-tExS.Second);
                                                                            DateTime tExE = Convert.ToDateTime(drBreaks["stopExitHour"]);
                                                                            tExE = tEx.AddHours(tExE.Hour).AddMinutes(tExE.Minute).AddSeconds(tExE.Second);
                                                                            DateTime tEnS = Convert.ToDateTime(drBreaks["startEntryHour"]);
                                                                            tEnS = tEn.AddHours(-tEnS.Hour).AddMinutes(-tEnS.Minute).AddSeconds(-tEnS.Second);
                                                                            DateTime tEnE = Convert.ToDateTime(drBreaks["stopEntryHour"]);
                                                                            tEnE = tEn.AddHours(tEnE.Hour).AddMinutes(tEnE.Minute).AddSeconds(tEnE.Second);

                                                                            if (timeMov >= tExS && timeMov <= tExE)
                                                                            {
                                                                                flagIsBreak = false;
                                                                                break;
                                                                            }
                                                                            else if (timeMov >= tEnS && timeMov <= tEnE)
                                                                            {
                                                                                flagIsBreak = false;
                                                                                break;
                                                                            }
                                                                        }
                                                                        if (flagIsBreak)
                                                                        {
                                                                            // SEND OUTSIDE SCHEDULE!!
                                                                            needToSendEmails(rows[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        //SEND OUTSIDE SCHEDULE!!
                                                                        needToSendEmails(rows[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                                    }
                                                                }
                                                                else if (timeMov > tStopExitHour) //APÓS SAIDA
                                                                {
                                                                    //SEND OUTSIDE SCHEDULE!!
                                                                    needToSendEmails(rows[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //NO SCHEDULE
                                                            needToSendEmails(rows[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }
                                // lastProcess advances as well, although this alert's own window
                                // is tracked in lastImmediateWhenMovementsOutsideSchedule.
                                _logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), newLast);
                            }
                            else if (alertType == Oids.oidAlertsTypeImmediateWhenMissingMovementsOnSchedule)
                            {
                                try
                                {
                                    //VER SE TEM MOVIMENTOS NO HORARIO DO DIA
                                    //WORK ALERTS
                                    DataTable dtEmployeesAlerts2 = _logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                    // Every employee linked to this alert is checked on each pass
                                    // against today's schedule.
                                    if (dtEmployeesAlerts2 != null && dtEmployeesAlerts2.Rows.Count > 0)
                                    {
                                        foreach (DataRow drEmployeesAlerts in dtEmployeesAlerts2.Rows)
                                        {
                                            // The check fires only in the minute right after a
                                            // window closes. When newLast is strictly between a
                                            // window's stop and one minute later, that window is
                                            // searched for movements. Because of that one-minute
                                            // slot, an alert can come only from a pass that runs
                                            // inside it.
                                            if (!_logic.Core.VerifyHolidays(newLast, drEmployeesAlerts["idEmployees"].ToString(), out isRest, out descHoliday) &&
                                                _logic.Core.HasEmployeeSchedule(drEmployeesAlerts["idEmployees"].ToString(), newLast, out dtLineSchedule2, out isRest, out isHoliday))
                                            {
                                                // Employees with isento true get no missing-movement
                                                // checks.
                                                if (!Convert.ToBoolean(dtLineSchedule2.Rows[0]["isento"]))
                                                {
                                                    //RECALCULA SCHEDULE
                                                    DateTime tEntryHour = Convert.ToDateTime(dtLineSchedule2.Rows[0]["entryHour"]);
                                                    // The windows are rebuilt exactly as in the
                                                    // outside-schedule alert, this time from
                                                    // dtLineSchedule2.
                                                    tEntryHour = new DateTime(newLast.Year, newLast.Month, newLast.Day, tEntryHour.Hour, tEntryHour.Minute, tEntryHour.Second);
                                                    DateTime tStartEntryHour = Convert.ToDateTime(dtLineSchedule2.Rows[0]["startEntryHour"]);
                                                    tStartEntryHour = tEntryHour.AddHours(-tStartEntryHour.Hour).AddMinutes(-tStartEntryHour.Minute).AddSeconds(-tStartEntryHour.Second);
                                                    DateTime tStopEntryHour = Convert.ToDateTime(dtLineSchedule2.Rows[0]["stopEntryHour"]);
                                                    tStopEntryHour = tEntryHour.AddHours(tStopEntryHour.Hour).AddMinutes(tStopEntryHour.Minute).AddSeconds(tStopEntryHour.Second);

                                                    DateTime tExitHour = Convert.ToDateTime(dtLineSchedule2.Rows[0]["exitHour"]);
                                                    tExitHour = new DateTime(newLast.Year, newLast.Month, newLast.Day, tExitHour.Hour, tExitHour.Minute, tExitHour.Second);
                                                    DateTime tStartExitHour = Convert.ToDateTime(dtLineSchedule2.Rows[0]["startExitHour"]);
                                                    tStartExitHour = tExitHour.AddHours(-tStartExitHour.Hour).AddMinutes(-tStartExitHour.Minute).AddSeconds(-tStartExitHour.Second);
                                                    DateTime tStopExitHour = Convert.ToDateTime(dtLineSchedule2.Rows[0]["stopExitHour"]);
                                                    tStopExitHour = tExitHour.AddHours(tStopExitHour.Hour).AddMinutes(tStopExitHour.Minute).AddSeconds(tStopExitHour.Second);

                                                    //VERIFICA SE MOVIMENTO NA HORA DE SAIDA PARA PAUSAS
                                                    if (newLast > tStopEntryHour && newLast < (tStopEntryHour.AddMinutes(1)))
                                                    {
                                                        // The entry window is searched from its start to its
                                                        // stop. A null table sends nothing; only an empty
                                                        // table counts as a missing movement.
                                                        DataTable dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(drEmployeesAlerts["idEmployees"].ToString(), tStartEntryHour, tStopEntryHour, false);
                                                        if (dtMoviments != null && dtMoviments.Rows.Count == 0)
                                                        {
                                                            //SEND OUTSIDE SCHEDULE!!
                                                            needToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                        }
                                                    }
                                                    else if (newLast > tStopExitHour && newLast < (tStopExitHour.AddMinutes(1)))
                                                    {
                                                        // Exit 18:00 with stopExitHour 00:30 is checked only
                                                        // on a pass between 18:30 and 18:31. Any movement
                                                        // between the start of the exit window and 18:30
                                                        // prevents the alert.
                                                        DataTable dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(drEmployeesAlerts["idEmployees"].ToString(), tStartExitHour, tStopExitHour, false);
                                                        if (dtMoviments != null && dtMoviments.Rows.Count == 0)
                                                        {
                                                            //SEND OUTSIDE SCHEDULE!!
                                                            needToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                        }
                                                    }
                                                    else if (newLast > tStopEntryHour && newLast < tStartExitHour)
                                                    {
                                                        //VER SE TEM INTERVALOS E SE MOVIMENTO ESTA DENTRO DOS INTERVALOS
                                                        DataTable dtBreaks = _logic.DbMethods.getSchedulesBreaks(dtLineSchedule2.Rows[0]["idSchedules"].ToString());
                                                        // Between the entry and exit windows, each break's
                                                        // exit window and entry window get the same
                                                        // one-minute-after-close check. Each break can
                                                        // produce its own alert.
                                                        if (dtBreaks != null && dtBreaks.Rows.Count > 0)
                                                        {
                                                            foreach (DataRow drBreaks in dtBreaks.Rows)
                                                            {
                                                                DateTime tEx = Convert.ToDateTime(drBreaks["exitHour"]);
                                                                tEx = new DateTime(newLast.Year, newLast.Month, newLast.Day, tEx.Hour, tEx.Minute, tEx.Second);
                                                                DateTime tEn = Convert.ToDateTime(drBreaks["entryHour"]);
                                                                tEn = new DateTime(newLast.Year, newLast.Month, newLast.Day, tEn.Hour, tEn.Minute, tEn.Second);

                                                                DateTime tExS = Convert.ToDateTime(drBreaks["startExitHour"]);
                                                                tExS = tEx.AddHours(-tExS.Hour).AddMinutes(-tExS.Minute).AddSeconds(-tExS.Second);
                                                                DateTime tExE = Convert.ToDateTime(drBreaks["stopExitHour"]);
                                                                tExE = tEx.AddHours(tExE.Hour).AddMinutes(tExE.Minute).AddSeconds(tExE.Second);
                                                                DateTime tEnS = Convert.ToDateTime(drBreaks["startEntryHour"]);
                                                                tEnS = tEn.AddHours(-tEnS.Hour).AddMinutes(-tEnS.Minute).AddSeconds(-tEnS.Second);
                                                                DateTime tEnE = Convert.ToDateTime(drBreaks["stopEntryHour"]);
                                                                tEnE = tEn.AddHours(tEnE.Hour).AddMinutes(tEnE.Minute).AddSeconds(tEnE.Second);


                                                                //VERIFICA SE MOVIMENTO NA HORA DE SAIDA PARA PAUSAS
                                                                if (newLast > tExE && newLast < (tExE.AddMinutes(1)))
                                                                {
                                                                    // Break exit 13:00 with stopExitHour 00:15 is
                                                                    // checked between 13:15 and 13:16, searching from
                                                                    // the start of that exit window.
                                                                    DataTable dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(drEmployeesAlerts["idEmployees"].ToString(), tExS, tExE, false);
                                                                    if (dtMoviments != null && dtMoviments.Rows.Count == 0)
                                                                    {
                                                                        //SEND OUTSIDE SCHEDULE!!
                                                                        needToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                                    }
                                                                }
                                                                else if (newLast > tEnE && newLast < (tEnE.AddMinutes(1)))
                                                                {
                                                                    DataTable dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(drEmployeesAlerts["idEmployees"].ToString(), tEnS, tEnE, false);
                                                                    if (dtMoviments != null && dtMoviments.Rows.Count == 0)
                                                                    {
                                                                        //SEND OUTSIDE SCHEDULE!!
                                                                        needToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "", true, "");
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }
                                // As with the other types, lastProcess advances even if the loop
                                // threw.
                                _logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), newLast);
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    // Any error escaping the alert sweep ends it, so alerts later in dtAlerts wait
                    // for the next pass. Delivery below still runs.
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error recalc data: " + e.Message, e);
                }

                //BEGIN SEND EMAILS
                try
                {
                    // Every queued email is examined. A null table would throw here and skip email
                    // delivery for this pass.
                    DataTable dtEmails = _logic.DbMethods.getEmailsToSend();
                    for (int i = 0; i < dtEmails.Rows.Count; i++)
                    {
                        bool sendNow = false;
                        // From 08:00 onward every queued email may be sent. Before 08:00 only the
                        // listed immediate alert types go out, and the rest stay queued until a
                        // pass at or after 08:00.
                        if (DateTime.Now.Hour >= 8)
                        {
                            sendNow = true;
                        }
                        else
                        {
                            try
                            {
                                // An error while reading idAlertType is logged and leaves sendNow
                                // false, so that email simply waits.
                                if (dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeAccessOnUnauthorizedDoors ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeVisitorRegister ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeImmediateLate ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeNetworkFailure ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeTemperature ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeReportsAvailaible ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeImmediateWhenMovementsOutsideSchedule ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeImmediateWhenMissingMovementsOnSchedule ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeDocumentsEnding ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypePackageHoursAvailable ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeDocumentsNotFilled ||
                                    dtEmails.Rows[i]["idAlertType"].ToString() == Oids.oidAlertsTypeInfoOfSchedule)
                                {
                                    sendNow = true;
                                }
                            }
                            catch (Exception e)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                            }
                        }

                        if (sendNow)
                        {
                            bool canSend = true;
                            // With SendAttachEmails off, emails that carry an attachPath are not
                            // sent. UpdateAlertsEmail still stamps them with the current time,
                            // just like the ones that were sent.
                            if (!SendAttachEmails)
                            {
                                if (dtEmails.Rows[i]["attachPath"].ToString() != "")
                                {
                                    canSend = false;
                                }
                            }
                            
                            if (canSend)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " SendEmail");
                                // Subject, body, recipients and attachment path come from the
                                // queued row unchanged; recipients use the ';'-joined form built
                                // when the alert was queued.
                                Utils.SendEmail(_logic, dtEmails.Rows[i]["subjecToSend"].ToString(), dtEmails.Rows[i]["bodyToSend"].ToString(), dtEmails.Rows[i]["emailsToSend"].ToString(), dtEmails.Rows[i]["attachPath"].ToString());
                            }

                            // The stamp is written only after SendEmail returns. An exception from
                            // SendEmail skips the stamp and ends the email loop through the catch,
                            // so that email and the later ones are tried again on the next pass.
                            _logic.DbMethods.UpdateAlertsEmail(dtEmails.Rows[i]["idAlertsEmail"].ToString(), DateTime.Now);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Email errors stop only the email loop; SMS handling below still runs.
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error sendEmails: " + e.Message, e);
                }

                //BEGIN SEND SMS
                try
                {
                    // The licence is read only when alert SMS are queued.
                    DataTable dtSMS = _logic.DbMethods.GetSMSToSend();
                    if (dtSMS != null && dtSMS.Rows.Count > 0)
                    {
                        Licence licence = new Licence();
                        time.track.logic.Version Ver = licence.GetLicenceInfo("Service");
                        // If UpdateLicence(GetCurrentDirectory()) returns true, the service
                        // licence info is read again so the SMS allowance reflects it.
                        if (licence.UpdateLicence(GetCurrentDirectory()))
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " licence updated");
                            Ver = licence.GetLicenceInfo("Service");
                        }
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " numberOfSMS available: " + licence.NumberSms);

                        // In cloud mode the cloud allowance NumberSMSCloud is read as well. Both
                        // limits are checked before each message.
                        if (UseCloud)
                        {
                            Ver = licence.GetLicenceInfoCloud(ClientId, _logic, "Service");
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " numberOfSMS CLOUD available: " + licence.NumberSMSCloud);
                        }

                        for (int j = 0; j < dtSMS.Rows.Count; j++)
                        {
                            bool sendNow = false;
                            // The sent count is read again before each message, so the limit
                            // applies while messages go out. Once the count reaches NumberSms, or
                            // NumberSMSCloud in cloud mode, each remaining queued SMS is deleted
                            // rather than kept. With NumberSms 100 and 100 already sent, every
                            // pending alert SMS is removed on this pass.
                            int numberOfMessageSended = _logic.DbMethods.GetTotalOfSMSSended();
                            if (numberOfMessageSended >= licence.NumberSms)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " No SMS from licence available");
                                _logic.DbMethods.DeleteAlertsSMS(dtSMS.Rows[j]["idAlertsSMS"].ToString());
                            }
                            else if (UseCloud && numberOfMessageSended >= licence.NumberSMSCloud)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " No SMS from CLOUD available");
                                _logic.DbMethods.DeleteAlertsSMS(dtSMS.Rows[j]["idAlertsSMS"].ToString());
                            }
                            else
                            {
                                // The 08:00 rule and the type list match the email sweep. SMS held
                                // back stay queued for a later pass.
                                if (DateTime.Now.Hour >= 8)
                                {
                                    sendNow = true;
                                }
                                else
                                {
                                    try
                                    {
                                        if (dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeAccessOnUnauthorizedDoors ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeVisitorRegister ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeImmediateLate ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeNetworkFailure ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeTemperature ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeImmediateWhenMovementsOutsideSchedule ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeImmediateWhenMissingMovementsOnSchedule ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeDocumentsEnding ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypePackageHoursAvailable ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeReportsAvailaible ||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeDocumentsNotFilled||
                                        dtSMS.Rows[j]["idAlertType"].ToString() == Oids.oidAlertsTypeInfoOfSchedule)
                                        {
                                            sendNow = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                    }
                                }
                                if (sendNow)
                                {
                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " SendSMS");
                                    int responseCode = 0;
                                    // responseCode is filled by SendSMS. When SendSMS returns
                                    // false, nothing is recorded and the row is tried again on the
                                    // next pass.
                                    if (Utils.SendSMS(dtSMS.Rows[j]["numberToSend"].ToString(), dtSMS.Rows[j]["messageToSend"].ToString(), ClientSMS, ref responseCode))
                                    {
                                        // Each successful send is recorded on the _licence field
                                        // with the client id, and the alert row gets the send time
                                        // and response code.
                                        _licence.AddMessage("time Alert SMS",
                                                            dtSMS.Rows[j]["numberToSend"].ToString(),
                                                            dtSMS.Rows[j]["messageToSend"].ToString(),
                                                            ClientSMS);
                                        _logic.DbMethods.UpdateAlertsSMS(dtSMS.Rows[j]["idAlertsSMS"].ToString(), DateTime.Now, responseCode);
                                    }
                                }
                            }
                        }
                    }

                    //6.4.270+ confirmar que o sms foi enviado
                    dtSMS = _logic.DbMethods.GetManualSMSPendingConfirmation();
                    // Sent manual SMS still waiting for confirmation are looked up by their stored
                    // id through GetMessageOut. A non-null dateSend confirms the row with that
                    // time; otherwise it stays pending for the next pass.
                    if ((dtSMS != null) && (dtSMS.Rows.Count > 0))
                    {
                        for (int j = 0; j < dtSMS.Rows.Count; j++)
                        {
                            Utils.messageOut mess = Utils.GetMessageOut(Convert.ToInt32(dtSMS.Rows[j]["id"]));
                            if (mess.dateSend != null)
                            {
                                _logic.DbMethods.UpdateManualSMSConfirmation(dtSMS.Rows[j]["idManualSMS"].ToString(), mess.dateSend.Value);
                            }
                        }
                    }

                    // Alert SMS are confirmed the same way, matched by their own id column.
                    dtSMS = _logic.DbMethods.GetAlertsSMSPendingConfirmation();
                    if ((dtSMS != null) && (dtSMS.Rows.Count > 0))
                    {
                        for (int j = 0; j < dtSMS.Rows.Count; j++)
                        {
                            Utils.messageOut mess = Utils.GetMessageOut(Convert.ToInt32(dtSMS.Rows[j]["id"]));
                            if (mess.dateSend != null)
                            {
                                _logic.DbMethods.UpdateAlertsSMSConfirmation(dtSMS.Rows[j]["idAlertsSMS"].ToString(), mess.dateSend.Value);
                            }
                        }
                    }

                    // Manual SMS use the same licence reload and limits as alert SMS. They are
                    // sent at any hour, and rows over the limit are deleted.
                    dtSMS = _logic.DbMethods.GetManualSMSToSend();
                    if (dtSMS != null && dtSMS.Rows.Count > 0)
                    {
                        Licence licence = new Licence();
                        time.track.logic.Version Ver = licence.GetLicenceInfo("Service");
                        if (licence.UpdateLicence(GetCurrentDirectory()))
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " licence updated");
                            Ver = licence.GetLicenceInfo("Service");
                        }
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " numberOfSMS available: " + licence.NumberSms);

                        if (UseCloud)
                        {
                            Ver = licence.GetLicenceInfoCloud(ClientId, _logic, "Service");
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " numberOfSMS CLOUD available: " + licence.NumberSMSCloud);
                        }

                        for (int j = 0; j < dtSMS.Rows.Count; j++)
                        {
                            //6.4.260++ Verificar se o cliente tem SMS disponiveis
                            int numberOfMessageSended = _logic.DbMethods.GetTotalOfSMSSended();
                            if (numberOfMessageSended >= licence.NumberSms)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " No SMS from licence available");
                                _logic.DbMethods.DeleteManualSMS(dtSMS.Rows[j]["idManualSMS"].ToString());
                            }
                            else if (UseCloud && numberOfMessageSended >= licence.NumberSMSCloud)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " No SMS from CLOUD available");
                                _logic.DbMethods.DeleteManualSMS(dtSMS.Rows[j]["idManualSMS"].ToString());
                            }
                            else
                            {

                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Send manual SMS");
                                int responseCode = 0;
                                // Only a successful send is recorded against the licence and
                                // stamped with the time and response code; a failed one stays
                                // queued.
                                if (Utils.SendSMS(dtSMS.Rows[j]["number"].ToString(), dtSMS.Rows[j]["message"].ToString(), ClientSMS, ref responseCode))
                                {
                                    _licence.AddMessage("time Manual SMS",
                                                        dtSMS.Rows[j]["number"].ToString(),
                                                        dtSMS.Rows[j]["message"].ToString(),
                                                        ClientSMS);

                                    //6.4.280++
                                    _logic.DbMethods.UpdateManualSMS(dtSMS.Rows[j]["idManualSMS"].ToString(), DateTime.Now, responseCode);
                                }
                            }
                        }
                    }

                    //RECEIVDED SMS 
                    if (ProccessReceivedSMS)
                    {
                        //6.4.280+
                        List<Utils.messageIn> listSmsIn = Utils.GetMessagesIn();
                        // Each incoming message is matched to a manual SMS by sender number. A
                        // match stores the reply under the first matching manual SMS and marks the
                        // message processed for this SMS client.
                        foreach (Utils.messageIn item in listSmsIn)
                        {
                            DataTable dtManualSMS = _logic.DbMethods.GetManualSMSByNumber(item.number);
                            if (dtManualSMS != null && dtManualSMS.Rows.Count > 0)
                            {
                                // createdAt is cast to DateTime directly, so the reply keeps the
                                // time the message was received, not the time of this pass.
                                _logic.DbMethods.AddManualSMSResponses(dtManualSMS.Rows[0]["idManualSMS"].ToString(), item.number, item.message, (DateTime)item.createdAt);

                                item.dateProcessed = DateTime.Now;
                                item.client = ClientSMS;
                                Utils.UpdateMessageIn(item);                                
                            }
                            else if (((DateTime)item.createdAt) < DateTime.Now.Date)
                            {
                                // An unmatched message from before today is marked processed
                                // without being stored. An unmatched one from today is left for
                                // later passes, where a matching manual SMS may still appear.
                                item.dateProcessed = DateTime.Now;
                                item.client = ClientSMS;
                                Utils.UpdateMessageIn(item);                            
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any SMS error ends the whole SMS sweep, including the confirmation and
                    // received-message steps after the failure.
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error sendSMS: " + e.Message, e);
                }

                //update employees deleted in access
                try
                {
                    // UpdateInactiveUsersInAccess runs on any pass from 00:00 through the end of
                    // minute 5. Several passes inside that span each run it.
                    if (NeedToProcessEmployeesDeleted)
                    {
                        if (DateTime.Now.Hour == 0 && DateTime.Now.Minute <= 5)
                        {
                            _logic.DbMethods.UpdateInactiveUsersInAccess();
                        }
                    }
                }
                catch (Exception e)
                {
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error update employees deleted: " + e.Message, e);
                }

                //PROCESS NOT TRATED MOVIMENTS
                try
                {
                    if (NeedToProcessNotTratedMoviments)
                    {
                        // Only rows GetMovimentsNotTrated returns are visited, and each is marked
                        // treated once handled.
                        DataTable dtMovimentsNotTrated = _logic.DbMethods.GetMovimentsNotTrated();
                        if (dtMovimentsNotTrated != null && dtMovimentsNotTrated.Rows.Count > 0)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Moviments not trated: " + dtMovimentsNotTrated.Rows.Count);
                            // loadParameters runs once before the loop so AutomaticAnalyseMovs and
                            // the other settings are current.
                            loadParameters();
                            for (int j = 0; j < dtMovimentsNotTrated.Rows.Count; j++)
                            {
                                // With AutomaticAnalyseMovs off, rows are marked treated without
                                // any analysis.
                                if (_logic.Parameters.AutomaticAnalyseMovs)
                                {
                                    // Rows not classified by hand are fed through NewMoviment
                                    // again with their device, date, number, work code, employee
                                    // and name. Rows classified by hand only get
                                    // CheckMovementsParameters with their location.
                                    if (!Convert.ToBoolean(dtMovimentsNotTrated.Rows[j]["manualyClassified"]))
                                    {
                                        _logic.Core.NewMoviment(dtMovimentsNotTrated.Rows[j]["device"].ToString(),
                                                                        0,
                                                                        Convert.ToDateTime(dtMovimentsNotTrated.Rows[j]["date"]),
                                                                        Convert.ToInt32(dtMovimentsNotTrated.Rows[j]["number"]),
                                                                        0,
                                                                        false,
                                                                        dtMovimentsNotTrated.Rows[j]["workCode"].ToString(),
                                                                        true,
                                                                        -1,
                                                                        dtMovimentsNotTrated.Rows[j]["idEmployee"].ToString(),
                                                                        dtMovimentsNotTrated.Rows[j]["name"].ToString());
                                    }
                                    else
                                    {
                                        _logic.Core.CheckMovementsParameters(dtMovimentsNotTrated.Rows[j]["idEmployee"].ToString(),
                                                                        dtMovimentsNotTrated.Rows[j]["workCode"].ToString(),
                                                                        Convert.ToDateTime(dtMovimentsNotTrated.Rows[j]["date"]),
                                                                        dtMovimentsNotTrated.Rows[j]["device"].ToString(),
                                                                        dtMovimentsNotTrated.Rows[j]["latitude"].ToString(),
                                                                        dtMovimentsNotTrated.Rows[j]["longitude"].ToString(), null, true);
                                    }
                                }

                                // The treated mark is set after each row's analysis. A row whose
                                // analysis threw stays untreated, and the loop stops there until
                                // the next pass.
                                _logic.DbMethods.updateMovimentsNotTrated(dtMovimentsNotTrated.Rows[j]["idMoviments"].ToString());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error need to process not trated moviments: " + e.Message, e);
                }

                //PROCESS EXCELS IN RENSANEX LOCATION
                try
                {
                    // Each file in ExcelLocation goes to ProcessRensanexExcelFile. An exception on
                    // one file stops the rest until the next pass.
                    if (ExcelLocation != "")
                    {
                        string[] files = Directory.GetFiles(ExcelLocation);
                        foreach (string fullname in files)
                        {
                            ProcessRensanexExcelFile(fullname);
                        }
                    }
                }
                catch (Exception e)
                {
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error process RENSANEX files: " + e.Message, e);
                }

                //PROCESS AUTOMATIC INS AND OUTS
                try
                {
                    // Runs only from 09:00 onward, since the hour must be greater than 8.
                    if (DateTime.Now.Hour > 8)
                    {
                        bool bResultado = true;
                        //CLOUD DEMO CHECK: NUMBER MOVIMENTS LIMIT
                        if (UseCloud && fLicence.CloudDemo)
                        {
                            // In cloud demo mode, automatic ins and outs stop once the movement
                            // count exceeds CloudDemoMovsLimit. A count of -1 is not treated as
                            // over the limit.
                            int numMovs = _logic.DbMethods.getMovimentsCount();
                            if (numMovs != -1 && numMovs > fLicence.CloudDemoMovsLimit)
                            {
                                Shared.Log.Warn("Service in cloud demo mode, movement limit reached: " + fLicence.CloudDemoMovsLimit);

                                bResultado = false; //LIMITE ATINGIDO
                            }
                        }

                        if (bResultado)
                        {
                            DataTable dtEmployeesAutomaticInsOuts = _logic.DbMethods.GetEmployeesAutomaticInsOutsGroupWithDate();
                            for (int j = 0; j < dtEmployeesAutomaticInsOuts.Rows.Count; j++)
                            {
                                // Each employee row from the grouped query is handed to
                                // verifyAutomaticInsOuts once per pass, in row order.
                                _logic.Core.verifyAutomaticInsOuts(dtEmployeesAutomaticInsOuts.Rows[j]["idEmployee"].ToString());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error process automatic ins and outs files: " + e.Message, e);
                }

                // processSapWS has no try/catch here. An exception from it reaches the outer catch
                // and skips every step below.
                if (NeedToProcessSAPWS)
                {
                    processSapWS();
                }

                //need to process not trated task moviments
                try
                {
                    if (NeedToProcessNotTratedTaskMoviments)
                    {
                        // Parameters are reloaded before processTaskMoviments, as for the
                        // untreated movements above.
                        loadParameters();
                        _logic.Core.processTaskMoviments();

                    }
                }
                catch (Exception e)
                {
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error need to process not trated moviments: " + e.Message, e);
                }

                //automatic approve task management movements after xDays
                if (lastApproveTaskManagementMovementsAfterXDays < DateTime.Now)
                {
                    // Runs at most once per calendar day, because the next run is set to the
                    // following midnight. Parameters are reloaded first so the approval setting is
                    // current.
                    _logic.Parameters.AllAuxTab.Parameters = _logic.DbMethods.getAllParameters();
                    _logic.Parameters.LoadConfigurationParametro("");
                    if (_logic.Parameters.AutomaticallyApproveTaskManagementMovementsAfterXDays > 0)
                    {
                        // With the setting at 5, the cut-off passed is midnight five days before
                        // today. A value of 0 or less approves nothing, but the daily mark still
                        // advances.
                        DataTable dtMovimentsToApprove = _logic.DbMethods.GetTaskManagementMovementsToApprove("", DateTime.Now.Date.AddDays(-_logic.Parameters.AutomaticallyApproveTaskManagementMovementsAfterXDays));
                        if ((dtMovimentsToApprove != null) && (dtMovimentsToApprove.Rows.Count > 0))
                        {
                            foreach (DataRow dr in dtMovimentsToApprove.Rows)
                            {
                                // Each returned movement is approved on its own, so an error
                                // part-way leaves the earlier ones approved and ends the pass
                                // through the outer catch.
                                _logic.DbMethods.updateMovimentApproved(dr["idMoviments"].ToString(),true);
                            }
                        }
                    }
                    lastApproveTaskManagementMovementsAfterXDays = DateTime.Now.Date.AddDays(1);
                }

                //eticadataIntegrator
                if (URLLogin != "" &&
                    URLOpenCompany != "" &&
                    URLGetTasks != "" &&
                    URLGetTasksByID != "" &&
                    URLUpdateState != "" &&
                    URLFinish != "" &&
                    EticadataLogin != "" &&
                    EticadataPassword != "" &&
                    EticadataLanguage != "" &&
                    EticadataServer != "" &&
                    EticadataSystem != "" &&
                    EticadataCompany != "" &&
                    EticadataExercise != "" &&
                    EticadataSection != "" &&
                    URLLogout != "")
                {
                    // The first integration block runs when all its URL and login settings are
                    // non-empty. The second block runs only when this one is not configured. The
                    // employee import after both is independent. All three share cookies and
                    // lastEticadataLogin.
                    Shared.Log.Debug((UseCloud ? ClientId : "") + " eticadata process: " + lastEticadataUpdate);
                    // Once a day, tasks created more than
                    // NumberOfMonthsToKeepInEticadataTasksIntegration months ago are set inactive.
                    // lastUpdateTaskDisable then moves a day ahead of now.
                    if (lastUpdateTaskDisable.Date <= DateTime.Now.Date)
                    {
                        _logic.DbMethods.UpdateTaskManagementActiveByCreatedAt(false, DateTime.Now.AddMonths(-_logic.Parameters.NumberOfMonthsToKeepInEticadataTasksIntegration));
                        lastUpdateTaskDisable = DateTime.Now.AddDays(1);
                    }
                    // The session is reused for up to nine minutes after the last login. After
                    // that, or when there are no cookies, the service logs in again, keeps the
                    // returned cookies and opens the configured company with them.
                    if (cookies == null || lastEticadataLogin.AddMinutes(9) < DateTime.Now)
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " need to do login in eticadata");
                        cookies = null;

                        //LOGIN
                        var client2 = new RestClient(URLLogin);
                        var request2 = new RestRequest(Method.POST);
                        // Redirects are not followed, so the cookies read below come from the
                        // login response itself rather than from a redirect target.
                        client2.FollowRedirects = false;
                        request2.AddHeader("content-type", "application/json; charset=UTF-8");
                        request2.AddJsonBody(new { login = EticadataLogin, password = EticadataPassword, language = EticadataLanguage, server = EticadataServer, system = EticadataSystem });
                        IRestResponse response2 = client2.Execute(request2);
                        // The login time is stamped before the reply is parsed. JObject.Parse
                        // throws on a non-JSON body, which reaches the outer catch and ends the
                        // pass.
                        lastEticadataLogin = DateTime.Now;
                        var loginJson = JObject.Parse(response2.Content);
                        cookies = response2.Cookies;

                        //OPEN COMPANY
                        var client3 = new RestClient(URLOpenCompany);
                        var request3 = new RestRequest(Method.POST);
                        request3.AddHeader("content-type", "application/json; charset=UTF-8");
                        // Every later call re-sends all session cookies by name and value, so each
                        // request builds its cookie set by hand.
                        foreach (RestResponseCookie restCookie in cookies)
                        {
                            request3.AddCookie(restCookie.Name, restCookie.Value);
                        }
                        // Opening the company uses the configured company, exercise and section
                        // codes. Its reply is parsed but nothing is read from it.
                        request3.AddJsonBody(new { blnBlockCompanyOnLogin = "true", blnIsCompanySystemTest = "false", codEmpresa = EticadataCompany, codExercicio = EticadataExercise, codSeccao = EticadataSection });
                        IRestResponse response3 = client3.Execute(request3);
                        var openCompanyJson = JObject.Parse(response3.Content);
                    }

                    //get tasks
                    var client4 = new RestClient(URLGetTasks);
                    // The remote task list is fetched with the session cookies and deserialized
                    // into a list of objects.
                    var request4 = new RestRequest(Method.GET);
                    request4.AddHeader("content-type", "application/json; charset=UTF-8");
                    foreach (RestResponseCookie restCookie in cookies)
                    {
                        request4.AddCookie(restCookie.Name, restCookie.Value);
                    }
                    IRestResponse response4 = client4.Execute(request4);
                    List<object> tasks = JsonConvert.DeserializeObject<List<object>>(response4.Content);
                    // Every local task is checked for employee or machine movements newer than
                    // lastEticadataUpdate. A task with one has its state sent.
                    DataTable dtTasks = _logic.DbMethods.getAllTaskManagement("", false, Oids.oidUsers, false, false, false);
                    foreach (DataRow tmRow in dtTasks.Rows)
                    {
                        // atualizar estado
                        DataTable dtLastestMoviment = _logic.DbMethods.GetLastTaskManagementEmployeesOrMachinesMovements(tmRow["idTaskManagement"].ToString(), lastEticadataUpdate);
                        if ((dtLastestMoviment != null) && (dtLastestMoviment.Rows.Count > 0))
                        {
                            var client6 = new RestClient(URLUpdateState);
                            var request6 = new RestRequest(Method.POST);
                            request6.AddHeader("content-type", "application/json; charset=UTF-8");
                            foreach (RestResponseCookie restCookie in cookies)
                            {
                                request6.AddCookie(restCookie.Name, restCookie.Value);
                            }
                            // The task is identified remotely by its stored section, exercise,
                            // document number and type, together with the matching order fields.
                            // CA_estado carries the codeEticadata of the first movement row
                            // returned.
                            request6.AddJsonBody(new
                            {
                                codSeccao = tmRow["codSeccao"].ToString(),
                                codExercicio = tmRow["codExercicio"].ToString(),
                                numDoc = tmRow["numDoc"].ToString(),
                                tipoDoc = tmRow["tipoDoc"].ToString(),
                                codSeccao_encomenda = tmRow["codSeccao_encomenda"].ToString(),
                                codExercicio_encomenda = tmRow["codExercicio_encomenda"].ToString(),
                                numDoc_encomenda = tmRow["numDoc_encomenda"].ToString(),
                                tipoDoc_encomenda = tmRow["tipoDoc_encomenda"].ToString(),
                                atualizaTimes = true,
                                CA_estado = dtLastestMoviment.Rows[0]["codeEticadata"].ToString()
                            });
                            IRestResponse response6 = client6.Execute(request6);
                            var updateJson = JObject.Parse(response6.Content);
                            // Request body and reply are logged for every update. A reply that is
                            // not JSON throws before these lines.
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " body update: " + request6.Body.Value.ToString());
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " response update: " + updateJson.ToString());
                        }

                        // finalizar tarefa
                        DataTable dtSectors = _logic.DbMethods.GetTaskManagementSectors(tmRow["idTaskManagement"].ToString());
                        // A finish call is sent for each sector row flagged both done and
                        // lastSector. UpdateTaskManagementSendedEticadata is set only on a
                        // successful reply.
                        foreach (DataRow rowSector in dtSectors.Rows)
                        {
                            if ((Convert.ToBoolean(rowSector["done"])) && ((Convert.ToBoolean(rowSector["lastSector"]))))
                            {
                                // Machine cost comes from the first column of the first row. A
                                // null or unparsable value becomes 0.
                                double custoMaquina = 0;
                                DataTable dtMachineCost = _logic.DbMethods.GetTaskMachinesCost(tmRow["idTaskManagement"].ToString());
                                if ((dtMachineCost != null) && (dtMachineCost.Rows.Count > 0))
                                {
                                    //6.4.280+ se moviment não tem maquina associada, então faz null crash
                                    if (!double.TryParse(dtMachineCost.Rows[0][0].ToString(), out custoMaquina))
                                    {
                                        custoMaquina = 0;
                                    }
                                }

                                // Numbers are written with at most two decimals and a dot. 12.345
                                // becomes "12.35", and a comma culture's "12,35" is turned into
                                // "12.35".
                                string custoMaquinafinal = String.Format("{0:0.##}", custoMaquina).Replace(",", ".");

                                //get task employees
                                FinalizarFolhaObra finalizarFolhaObra = new FinalizarFolhaObra
                                {
                                    codSeccao = tmRow["codSeccao"].ToString(),
                                    codExercicio = tmRow["codExercicio"].ToString(),
                                    numDoc = Convert.ToInt32(tmRow["numDoc"]),
                                    tipoDoc = tmRow["tipoDoc"].ToString(),
                                    codSeccao_encomenda = tmRow["codSeccao_encomenda"].ToString(),
                                    codExercicio_encomenda = tmRow["codExercicio_encomenda"].ToString(),
                                    numDoc_encomenda = Convert.ToInt32(tmRow["numDoc_encomenda"]),
                                    tipoDoc_encomenda = tmRow["tipoDoc_encomenda"].ToString(),
                                    CA_estado = rowSector["codeEticadata"].ToString(),
                                    custoMaquina = custoMaquinafinal,
                                    linesMaoObra = new List<FinalizarFolhaObraLines>(),
                                };


                                // Employee lines are added only when GetTaskEmployeesHours returns
                                // a table. A null table sends the finish call with no labour
                                // lines.
                                DataTable dtEmployees = _logic.DbMethods.GetTaskEmployeesHours(tmRow["idTaskManagement"].ToString());
                                if (dtEmployees != null)
                                {
                                    foreach (DataRow rowEmployee in dtEmployees.Rows)
                                    {
                                        // The minutes column is sent as hours: 90 minutes becomes
                                        // "1.5". Employees with zero or negative minutes are left
                                        // out, and rhEmployeeNumber identifies the employee
                                        // remotely.
                                        double hours = Convert.ToDouble(rowEmployee["minutes"]);
                                        if (hours > 0)
                                        {
                                            string hoursFinal = String.Format("{0:0.##}", hours / 60).Replace(",", ".");
                                            finalizarFolhaObra.linesMaoObra.Add(
                                               new FinalizarFolhaObraLines
                                               {
                                                   codFuncionario = rowEmployee["rhEmployeeNumber"].ToString(), //6.4.250++
                                                   custoMaoObra = hoursFinal,
                                               }
                                           );
                                        }
                                    }
                                }

                                var client5 = new RestClient(URLFinish);
                                var request5 = new RestRequest(Method.POST);
                                request5.AddHeader("content-type", "application/json; charset=UTF-8");
                                foreach (RestResponseCookie restCookie in cookies)
                                {
                                    request5.AddCookie(restCookie.Name, restCookie.Value);
                                }
                                // The FinalizarFolhaObra object is serialized as the JSON body,
                                // including the custoMaquina text and the list of labour lines.
                                request5.AddJsonBody(finalizarFolhaObra);

                                IRestResponse response5 = client5.Execute(request5);
                                var finishJson = JObject.Parse(response5.Content);
                               

                                Shared.Log.Debug((UseCloud ? ClientId : "") + " body close: " + request5.Body.Value.ToString());
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " response close: " + finishJson.ToString());

                                // Success is read from the reply text. JObject.ToString writes
                                // indented JSON as "name": value, so a reply with sucesso true
                                // contains "\"sucesso\": true" and the task is flagged as sent.
                                string strCheck = finishJson.ToString();
                                if (strCheck.Contains("\"sucesso\": true"))
                                {
                                    _logic.DbMethods.UpdateTaskManagementSendedEticadata(tmRow["idTaskManagement"].ToString(), true);
                                }
                            }
                        }
                    }

                    //6.4.280++
                    //atualizar o estado de tarefas quando porem tarefa em pausa numa seção que não a ultima, e nesse estado não integrava
                    DataTable dtTaskManagementUpdatedInLastSectorPause = _logic.DbMethods.GetTaskManagementUpdatedInLastSector(lastEticadataUpdate);
                    // Tasks changed in their last sector since lastEticadataUpdate get another
                    // state update, with the same body shape but their own codeEticadata.
                    if ((dtTaskManagementUpdatedInLastSectorPause != null) && (dtTaskManagementUpdatedInLastSectorPause.Rows.Count > 0))
                    {
                        foreach (DataRow tmRow in dtTaskManagementUpdatedInLastSectorPause.Rows)
                        {
                            var client6 = new RestClient(URLUpdateState);
                            var request6 = new RestRequest(Method.POST);
                            request6.AddHeader("content-type", "application/json; charset=UTF-8");
                            foreach (RestResponseCookie restCookie in cookies)
                            {
                                request6.AddCookie(restCookie.Name, restCookie.Value);
                            }
                            request6.AddJsonBody(new
                            {
                                codSeccao = tmRow["codSeccao"].ToString(),
                                codExercicio = tmRow["codExercicio"].ToString(),
                                numDoc = tmRow["numDoc"].ToString(),
                                tipoDoc = tmRow["tipoDoc"].ToString(),
                                codSeccao_encomenda = tmRow["codSeccao_encomenda"].ToString(),
                                codExercicio_encomenda = tmRow["codExercicio_encomenda"].ToString(),
                                numDoc_encomenda = tmRow["numDoc_encomenda"].ToString(),
                                tipoDoc_encomenda = tmRow["tipoDoc_encomenda"].ToString(),
                                atualizaTimes = true,
                                CA_estado = tmRow["codeEticadata"].ToString()
                            });
                            IRestResponse response6 = client6.Execute(request6);
                            var updateJson = JObject.Parse(response6.Content);
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " body update 2: " + request6.Body.Value.ToString());
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " response update 2: " + updateJson.ToString());
                        }
                    }
                    // The mark drops whole seconds but keeps milliseconds. 10:15:42.250 becomes
                    // 10:15:00.250, so the next pass's queries start near the minute boundary.
                    lastEticadataUpdate = DateTime.Now;
                    lastEticadataUpdate = lastEticadataUpdate.AddSeconds(-lastEticadataUpdate.Second);
                }
                else
                //eticadataIntegratorOlderVersion
                if (URLLogin != "" &&
                    URLOpenCompany != "" &&
                    URLGop != "" &&
                    URLGopEmployees != "" &&
                    EticadataLogin != "" &&
                    EticadataPassword != "" &&
                    EticadataLanguage != "" &&
                    EticadataServer != "" &&
                    EticadataSystem != "" &&
                    EticadataCompany != "" &&
                    EticadataExercise != "" &&
                    EticadataSection != "" &&
                    URLLogout != "")
                {
                    // Login works as in the block above; the two blocks never both run on the same
                    // pass.
                    Shared.Log.Debug((UseCloud ? ClientId : "") + " eticadata process: " + lastEticadataUpdate);
                    if (cookies == null || lastEticadataLogin.AddMinutes(9) < DateTime.Now)
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " need to do login in eticadata");
                        cookies = null;

                        //LOGIN
                        var client2 = new RestClient(URLLogin);
                        var request2 = new RestRequest(Method.POST);
                        client2.FollowRedirects = false;
                        request2.AddHeader("content-type", "application/json; charset=UTF-8");
                        request2.AddJsonBody(new { login = EticadataLogin, password = EticadataPassword, language = EticadataLanguage, server = EticadataServer, system = EticadataSystem });
                        IRestResponse response2 = client2.Execute(request2);
                        lastEticadataLogin = DateTime.Now;
                        var loginJson = JObject.Parse(response2.Content);
                        cookies = response2.Cookies;

                        //OPEN COMPANY
                        var client3 = new RestClient(URLOpenCompany);
                        var request3 = new RestRequest(Method.POST);
                        request3.AddHeader("content-type", "application/json; charset=UTF-8");
                        foreach (RestResponseCookie restCookie in cookies)
                        {
                            request3.AddCookie(restCookie.Name, restCookie.Value);
                        }
                        request3.AddJsonBody(new { blnBlockCompanyOnLogin = "true", blnIsCompanySystemTest = "false", codEmpresa = EticadataCompany, codExercicio = EticadataExercise, codSeccao = EticadataSection });
                        IRestResponse response3 = client3.Execute(request3);
                        var openCompanyJson = JObject.Parse(response3.Content);
                    }

                    // Remote projects are imported at most every 30 minutes. The mark is set
                    // before the request, so a failure waits out the interval. Uploading movements
                    // below runs on every pass.
                    if (lastEticadataImport.AddMinutes(30) < DateTime.Now)
                    {
                        lastEticadataImport = DateTime.Now;
                        //get tasks
                        var client4 = new RestClient(URLGop);
                        var request4 = new RestRequest(Method.GET);
                        request4.AddHeader("content-type", "application/json; charset=UTF-8");
                        foreach (RestResponseCookie restCookie in cookies)
                        {
                            request4.AddCookie(restCookie.Name, restCookie.Value);
                        }
                        IRestResponse response4 = client4.Execute(request4);
                        List<object> tasks = JsonConvert.DeserializeObject<List<object>>(response4.Content);

                        // An empty units table gets one unit named "Padrão", so
                        // dtTaskManagementUnits.Rows[0] always has a unit for new tasks.
                        DataTable dtTaskManagementUnits = _logic.DbMethods.getAllTaskManagementUnits();
                        if (dtTaskManagementUnits != null && dtTaskManagementUnits.Rows.Count == 0)
                        {
                            _logic.DbMethods.addTaskManagementUnits("Padrão");
                            dtTaskManagementUnits = _logic.DbMethods.getAllTaskManagementUnits();
                        }

                        // Existing tasks are read once for the whole import; tasks added in this
                        // loop are not in dtTasks.
                        DataTable dtTasks = _logic.DbMethods.getAllTaskManagement("", true, Oids.oidUsers, false, false, false);

                        for (int i = 0; i < tasks.Count; i++)
                        {
                            // Each remote project becomes a task coded
                            // "section,exercise,docType,number", for example "S,E,OB,15". When
                            // strNumDescricaoObra is present it replaces the description.
                            dynamic task = JObject.Parse(tasks[i].ToString());
                            string strCodSeccao = task["strCodSeccao"];
                            string strCodExercicio = task["strCodExercicio"];
                            string strAbrevTpDoc = task["strAbrevTpDoc"];
                            string intNumero = task["intNumero"];
                            string strDescricao = task["strDescricao"];
                            string strDescricaoDet = task["strDescricaoDet"];
                            string strNumDescricaoObra = task["strNumDescricaoObra"];

                            Shared.Log.Debug("strNumDescricaoObra " + strNumDescricaoObra + " ");
                            if (!string.IsNullOrEmpty(strNumDescricaoObra))
                            {
                                strDescricao = strNumDescricaoObra;
                            }

                            // Single quotes are removed from both descriptions before they are
                            // stored.
                            strDescricao = strDescricao.Replace("'", "");
                            strDescricaoDet = strDescricaoDet.Replace("'", "");

                            // intWorkDirector, when numeric, is matched against employee numbers.
                            // A match supplies the responsible employee id for the task and its
                            // zone; otherwise an empty id is used.
                            string intEmployeeRespNumber = task["intWorkDirector"];
                            string idEticadataEmployee = "";
                            int intEmployeeRespNumberInt;
                            if (Int32.TryParse(intEmployeeRespNumber, out intEmployeeRespNumberInt))
                            {
                                DataTable dtEmpResp = _logic.DbMethods.GetEmployeeFromNumber(intEmployeeRespNumberInt, false, true);
                                if (dtEmpResp != null && dtEmpResp.Rows.Count > 0)
                                {
                                    idEticadataEmployee = dtEmpResp.Rows[0]["idEmployees"].ToString();
                                }
                            }


                            string taskCode = strCodSeccao + "," + strCodExercicio + "," + strAbrevTpDoc + "," + intNumero;

                            //ADICIONAR CENTRO DE CUSTO SE NÃO EXISTIR
                            string idCCusto;

                            // The task code also serves as the cost center code. A missing cost
                            // center is created with the project description as its name.
                            DataTable dtCCusto = _logic.DbMethods.GetCostCenterByCode(taskCode);
                            if (dtCCusto != null && dtCCusto.Rows.Count > 0)
                            {
                                idCCusto = dtCCusto.Rows[0]["idCostCenter"].ToString();
                            }
                            else
                            {
                                idCCusto = _logic.DbMethods.AddCentrosCusto(Oids.oidCostCenter, strDescricao, "", "", taskCode);

                            }

                            //ADICIONAR TAREFA COMPLETA
                            string idTaskManagement = "-1";
                            // The code goes into a Select filter between single quotes, and only
                            // an exact code match counts as existing.
                            DataRow[] drTask = dtTasks.Select(string.Format("code = '{0}' ", taskCode));

                            if (drTask.Length == 0)
                            {
                                Shared.Log.Debug("new task, code " + taskCode + ", strDescricao " + strDescricao + " ");
                                // A new parent task takes the first unit, the cost center found
                                // above, the detailed description and the section and exercise
                                // codes.
                                idTaskManagement = _logic.DbMethods.AddOrUpdateTaskManagement("-1", taskCode, strDescricao, Oids.oidTaskManagementProfileTask, 1, "", "", "", 
                                    dtTaskManagementUnits.Rows[0]["idTaskManagementUnits"].ToString(), 0, 0, 0, 0.00, idCCusto, "", strDescricaoDet,
                                    DateTime.Now.Date, string.Empty, string.Empty, null, string.Empty, idEticadataEmployee, strCodSeccao, strCodExercicio, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);

                                Shared.Log.Debug("create zone for task, code " + taskCode + ", strDescricao " + strDescricao + " ");

                                // Each new task gets a zone named after its description. The zone
                                // is linked to the task only when neither id came back as "-1".
                                string idZoneTaskManagement = _logic.DbMethods.AddZones(strDescricao, "0.0, 0.0", "50", idEticadataEmployee);

                                if (idZoneTaskManagement != "-1" && idTaskManagement != "-1")
                                    _logic.DbMethods.AddZonesTaskManagement(idZoneTaskManagement, idTaskManagement);
                            }
                            else
                            {
                                // An existing task keeps its row, and only its name and
                                // responsible employee are refreshed.
                                idTaskManagement = drTask[0]["idTaskManagement"].ToString();
                                _logic.DbMethods.UpdateTaskManagementName(idTaskManagement, strDescricao, idEticadataEmployee);
                            }

                            //ADICIONAR TAREFAS MULTI CODE
                            if (idTaskManagement != "-1")
                            {
                                // Each project line becomes a child of the parent task, coded with
                                // the parent code plus item and line number, for example
                                // "S,E,OB,15,ITEM,3". Existing children are renamed instead.
                                for (int j = 0; j < task["GopProjectosLines"].Count; j++)
                                {
                                    string intNumLinha = task["GopProjectosLines"][j]["intNumLinha"].Value.ToString();
                                    string strItem = task["GopProjectosLines"][j]["strItem"].Value.ToString();
                                    string strDescricaoDetChild = task["GopProjectosLines"][j]["strDescricao"].Value.ToString();
                                    string childCode = strCodSeccao + "," + strCodExercicio + "," + strAbrevTpDoc + "," + intNumero + "," + strItem + "," + intNumLinha;

                                    // The child's name is cut to its first 50 characters, while
                                    // the full text is kept as its detail.
                                    string desigChild = strDescricaoDetChild.Length > 50 ? strDescricaoDetChild.Substring(0, 50) : strDescricaoDetChild;


                                    drTask = dtTasks.Select(string.Format("code = '{0}' ", childCode));
                                    if (drTask.Length == 0)
                                    {
                                        Shared.Log.Debug("new task, code child " + childCode + ", strDescricao " + strDescricaoDetChild + " ");
                                        string idTaskManagementChild = _logic.DbMethods.AddOrUpdateTaskManagement("-1", childCode, desigChild, Oids.oidTaskManagementProfileTask, 1, "", idTaskManagement, "", dtTaskManagementUnits.Rows[0]["idTaskManagementUnits"].ToString(), 0, 0, 0, 0.00, idCCusto, "", strDescricaoDetChild,
                                             DateTime.Now.Date, string.Empty, string.Empty, null, string.Empty, idEticadataEmployee, strCodSeccao, strCodExercicio, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);
                                    }
                                    else
                                    {
                                        Shared.Log.Debug("update task, code child " + childCode + ", strDescricao " + strDescricaoDetChild + " ");
                                        _logic.DbMethods.UpdateTaskManagementName(drTask[0]["idTaskManagement"].ToString(), desigChild, idEticadataEmployee);
                                    }
                                }
                            }
                        }
                    }
                    // Movements not yet sent are paired by position: row i must be a task start
                    // and row i+1 a task stop for the same employee number and work code. A start
                    // with no matching follower is skipped and stays unsent.
                    DataTable dtMoviments = _logic.DbMethods.GetTaskMovementsNotSentToEticadata();
                    for (int i = 0; i < dtMoviments.Rows.Count; i++)
                    {
                        //t2 workcode = id tarefa, data 
                        //t1 data
                        if (i+1 < dtMoviments.Rows.Count)
                        {
                            string movimentType = Convert.ToString(dtMoviments.Rows[i]["movimentType"]);
                            int number = Convert.ToInt32(dtMoviments.Rows[i]["number"]);
                            string workCode = dtMoviments.Rows[i]["workCode"].ToString();
                            if (movimentType == Oids.oidMovimentsTypeTaskStart && number == Convert.ToInt32(dtMoviments.Rows[i + 1]["number"]) && Convert.ToString(dtMoviments.Rows[i + 1]["movimentType"]) == Oids.oidMovimentsTypeTaskStop && workCode == Convert.ToString(dtMoviments.Rows[i + 1]["workCode"]))
                            {
                                DateTime timeStart = Convert.ToDateTime(dtMoviments.Rows[i]["date"]);
                                DateTime timeEnd = Convert.ToDateTime(dtMoviments.Rows[i + 1]["date"]);

                                // The work code is the child task code built above, split on
                                // commas.
                                string[] workCodeSplit = workCode.Split(new char[] { ',' });
                                string idStart = Convert.ToString(dtMoviments.Rows[i]["idMoviments"]);
                                string idStop = Convert.ToString(dtMoviments.Rows[i+1]["idMoviments"]);
                                // At least four comma parts are needed. The sixth part, when
                                // present, becomes intStamp: "S,E,OB,15,ITEM,3" gives intNumero 15
                                // and intStamp 3. Shorter codes are never sent and stay unsent.
                                if (workCodeSplit.Length > 3)
                                {
                                    var client = new RestClient(URLGopEmployees);
                                    var request = new RestRequest(Method.POST);
                                    request.AddHeader("content-type", "application/json; charset=UTF-8");
                                    foreach (RestResponseCookie restCookie in cookies)
                                    {
                                        request.AddCookie(restCookie.Name, restCookie.Value);
                                    }

                                    string strCodSeccao = workCodeSplit.Length > 0 ? workCodeSplit[0] : "";
                                    string strCodExercicio = workCodeSplit.Length > 1 ? workCodeSplit[1] : "";
                                    string strAbrevTpDoc = workCodeSplit.Length > 2 ? workCodeSplit[2] : "";
                                    int intNumero = workCodeSplit.Length > 3 ? Convert.ToInt32(workCodeSplit[3]) : 0;
                                    int intCodFichaFuncionario = number;
                                    string strData = timeStart.ToString("yyyy-MM-dd");
                                    string strHoraInicio = timeStart.ToString("HH:mm");
                                    // A start at 09:00 and a stop at 11:20 give strTotalHoras
                                    // "2.33", strHoraInicio "09:00" and strHoraFim "11:20". Only
                                    // the start's date is sent.
                                    string strTotalHoras = String.Format("{0:0.##}", (timeEnd - timeStart).TotalHours).Replace(",", ".");
                                    string strHoraFim = timeEnd.ToString("HH:mm");
                                    int intStamp = workCodeSplit.Length > 5 ? Convert.ToInt32(workCodeSplit[5]) : 0;

                                    // The employee number from the movement becomes
                                    // intCodFichaFuncionario, and the configured login is sent as
                                    // the user.
                                    request.AddJsonBody(new
                                    {
                                        intCaPasso = "1",
                                        strCodSeccao = strCodSeccao,
                                        strCodExercicio = strCodExercicio,
                                        strAbrevTpDoc = strAbrevTpDoc,
                                        intNumero = intNumero,
                                        intCodFichaFuncionario = intCodFichaFuncionario,
                                        intCodFichaMaquina = 0,
                                        strData = strData,
                                        strHoraInicio = strHoraInicio,
                                        strTotalHoras = strTotalHoras,
                                        strHoraFim = strHoraFim,
                                        strUserOS = "0",
                                        strUserAplicacao = "API Lorvenex-Dalbevia",
                                        strUtilizador = EticadataLogin,
                                        strTimeUpdated = DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
                                        strCodSeccao2 = "0",
                                        strNumero2 = "0",
                                        strObservacoes = "",
                                        intStamp = intStamp,
                                        strCampoObrigatorio = "",
                                    });
                                    IRestResponse response = client.Execute(request);
                                    var responseJson = JObject.Parse(response.Content);
                                    
                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " body update 2: " + request.Body.Value.ToString());
                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " response update 2: " + responseJson.ToString());

                                    // Both movement ids are marked sent after the request,
                                    // whatever the reply says. A non-JSON reply throws before this
                                    // line, so neither is marked.
                                    _logic.DbMethods.UpdateMovimentsSentToEticadata("'" + idStart + "', '" + idStop + "'");
                                }
                            }
                        }
                    }
                    // Same seconds truncation as in the first integration block.
                    lastEticadataUpdate = DateTime.Now;
                    lastEticadataUpdate = lastEticadataUpdate.AddSeconds(-lastEticadataUpdate.Second);
                }

                // The employee import runs at most every 120 minutes and needs its own
                // URLEmployees setting besides the shared login settings.
                if (URLLogin != "" &&
                    URLOpenCompany != "" &&
                    URLEmployees != "" &&
                    EticadataLogin != "" &&
                    EticadataPassword != "" &&
                    EticadataLanguage != "" &&
                    EticadataServer != "" &&
                    EticadataSystem != "" &&
                    EticadataCompany != "" &&
                    EticadataExercise != "" &&
                    EticadataSection != "" &&
                    URLLogout != "" &&
                    lastEticadataImportEmployees.AddMinutes(120) < DateTime.Now)
                {
                    //each 120 min - process employees import
                    lastEticadataImportEmployees = DateTime.Now;
                    // The mark is moved before any work, so a failure waits the full 120 minutes
                    // before retrying.
                    Shared.Log.Debug((UseCloud ? ClientId : "") + " eticadata import employees process: " + lastEticadataImportEmployees);
                    // The same nine-minute session reuse applies; a login made by a block above on
                    // this pass is reused here.
                    if (cookies == null || lastEticadataLogin.AddMinutes(9) < DateTime.Now)
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " need to do login in eticadata");
                        cookies = null;

                        //LOGIN
                        var client2 = new RestClient(URLLogin);
                        var request2 = new RestRequest(Method.POST);
                        client2.FollowRedirects = false;
                        request2.AddHeader("content-type", "application/json; charset=UTF-8");
                        request2.AddJsonBody(new { login = EticadataLogin, password = EticadataPassword, language = EticadataLanguage, server = EticadataServer, system = EticadataSystem });
                        IRestResponse response2 = client2.Execute(request2);
                        lastEticadataLogin = DateTime.Now;
                        var loginJson = JObject.Parse(response2.Content);
                        cookies = response2.Cookies;

                        //OPEN COMPANY
                        var client3 = new RestClient(URLOpenCompany);
                        var request3 = new RestRequest(Method.POST);
                        request3.AddHeader("content-type", "application/json; charset=UTF-8");
                        foreach (RestResponseCookie restCookie in cookies)
                        {
                            request3.AddCookie(restCookie.Name, restCookie.Value);
                        }
                        request3.AddJsonBody(new { blnBlockCompanyOnLogin = "true", blnIsCompanySystemTest = "false", codEmpresa = EticadataCompany, codExercicio = EticadataExercise, codSeccao = EticadataSection });
                        IRestResponse response3 = client3.Execute(request3);
                        var openCompanyJson = JObject.Parse(response3.Content);
                    }

                    //get employees
                    var client4 = new RestClient(URLEmployees);
                    var request4 = new RestRequest(Method.GET);
                    request4.AddHeader("content-type", "application/json; charset=UTF-8");
                    foreach (RestResponseCookie restCookie in cookies)
                    {
                        request4.AddCookie(restCookie.Name, restCookie.Value);
                    }
                    IRestResponse response4 = client4.Execute(request4);
                    List<object> employees = JsonConvert.DeserializeObject<List<object>>(response4.Content);
                    // Existing employees are read once, including inactive ones as requested by
                    // the second argument.
                    DataTable dtEmployees = _logic.DbMethods.getAllEmployeesDetails(Oids.oidUsers, true, false);

                    for (int i = 0; i < employees.Count; i++)
                    {
                        dynamic employee = JObject.Parse(employees[i].ToString());
                        // intCodigo is the employee number used for matching. Matches are updated;
                        // other records create a new employee.
                        int intCodigo = Convert.ToInt32(employee["intCodigo"]);
                        string strNome = employee["strNome"];
                        string strMorada1 = employee["strMorada1"];
                        string strCodPostal = employee["strCodPostal"];
                        string strCidade = employee["strCidade"];
                        string idCity = Oids.oidCity;
                        // An unknown city name falls back to Oids.oidCity.
                        DataTable dtCity = _logic.DbMethods.getCitiesByName(strCidade);
                        if (dtCity != null && dtCity.Rows.Count > 0)
                        {
                            idCity = dtCity.Rows[0]["idCity"].ToString();
                        }
                        string strTelefone = employee["strTelefone"];
                        string strTelemovel = employee["strTelemovel"];
                        string strEmail = employee["strEmail"];
                        // bitInativo is inverted, so an inactive remote employee is stored as not
                        // active.
                        bool isActive = !Convert.ToBoolean(employee["bitInativo"]);

                        string strShotName;
                        // The short name keeps the first and last words: "First Middle Last" gives
                        // "First Last". A single word is kept whole.
                        string[] vsName = strNome.Split(new char[] { ' ' });
                        if(vsName.Length > 1)
                        {
                            strShotName = vsName[0] + " " + vsName[vsName.Length - 1];
                        }
                        else
                        {
                            strShotName = strNome;
                        }

                        // Matching uses the number column through a quoted Select filter, and only
                        // the first match is updated.
                        DataRow[] drEmployee = dtEmployees.Select(string.Format("number = '{0}'", intCodigo));
                        if (drEmployee != null && drEmployee.Length > 0)
                        {
                            // Updates overwrite name, address, postal code, city, phones, email
                            // and active state with the remote values.
                            _logic.DbMethods.UpdateEmployee(drEmployee[0]["idEmployees"].ToString(), intCodigo, strNome, strMorada1, strCodPostal, idCity, strTelefone, strTelemovel, strEmail, isActive);
                        }
                        else
                        {
                            // A new employee gets defaults for everything the remote record lacks.
                            // Its number is also its card number, and the time bank follows
                            // UseHourPackage.
                            string idEmployees = _logic.DbMethods.AddOrUpdateEmployee(intCodigo, //int number
                                                                    strNome, //string name
                                                                    0,//int taxTableIRS 
                                                                    0,//int numberOfHolidays 
                                                                    new DateTime(2000, 01, 01), //DateTime fiscalIncapacityBegin 
                                                                    Oids.oidDepartment, //string idDepartment 
                                                                    "",//string cellNumber 
                                                                    "", //string nameEmergencyContact 
                                                                    DateTime.Now, //DateTime birthDate 
                                                                    Oids.oidCity, //string idCityBirthPlace 
                                                                    "0", //string districtOfBirth 
                                                                    Oids.oidCountry, //string idCountryBirthPlace 
                                                                    DateTime.Now, //DateTime admissionOnCompany 
                                                                    Oids.oidNationality, //string idNationality 
                                                                    strMorada1, //string residenceAddress 
                                                                    strCodPostal, //string zipCode 
                                                                    string.Empty, //string closeTo 
                                                                    idCity, //string idCity 
                                                                    Oids.oidCountry, //string idCountry 
                                                                    strTelefone,
                                                                    strTelemovel,
                                                                    strEmail,
                                                                    string.Empty, //string nifOfSpouse 
                                                                    string.Empty, //string namesOfChilds 
                                                                    "0", //string numberOfDependentes 
                                                                    "defaultMen.gif",//string photo 
                                                                    string.Empty, //string iRSOccupation 
                                                                    string.Empty, //string iRSEntityPayPoint 
                                                                    string.Empty, //string sSType 
                                                                    string.Empty,//string sSPalace 
                                                                    string.Empty, //string sSDelegation 
                                                                    isActive,
                                                                    string.Empty, //string email 
                                                                    "0", //DateTime lastAlertSendDate 
                                                                    true, //bool confirm 
                                                                    Oids.oidProfile,//string idProfile 
                                                                    "", //string password 
                                                                    Oids.oidAcademicDegree,//string idAcademicDegree 
                                                                    "Full-Time", //string description 
                                                                    strShotName, //string shortName 
                                                                    1,//int passwordType 
                                                                    string.Empty, //string license 
                                                                    intCodigo.ToString(), //string cardNumber 
                                                                    string.Empty, //string totalExtraHours 
                                                                    System.Convert.ToInt32(_logic.Parameters.UseHourPackage), //int useTimeBank 
                                                                    0, //int postalCode 
                                                                    "0", //string bankAccount 
                                                                    "", //string imagePath
                                                                    0, //int vacationsTypeCalc 
                                                                    4,//int vacationsAlertDays 
                                                                    0, //int vacationsAlertPeriod 
                                                                    string.Empty, //string netBankAccount 
                                                                    0,//int grossSalary 
                                                                    "1",//string socialSecurityContribPerc 
                                                                    0, //int vacationsAllowSubsDiscountDaysPerc 
                                                                    "",
                                                                    "",
                                                                    "",
                                                                    Oids.oidCity, //string IdPortCityOnEmployeeEstabelecement
                                                                    _logic.Parameters.IgnoreHolidays,  //bool IgnoreUseLegalHolidaysTolerance
                                                                    new DateTime(1900, 1, 1).Date,
                                                                    "",
                                                                    "",
                                                                    _logic.Parameters.IgnoreExtraHours, //ignoreAutomaticAssignExtraHours
                                                                    false, 0, 0, 0, false, false, "", true, true, "", Oids.oidCostCenter, "", "", "", "", "",
                                                                    new DateTime(1900, 1, 1),new DateTime(1900, 1, 1),new DateTime(2100, 12, 31), new DateTime(2100, 12, 31), //6.4.290++
                                                                    false, true, "");

                            //ADICIONAR FERIAS
                            if (idEmployees != "-1")
                            {
                                // For a new employee with no vacation summary for the current
                                // year, one is calculated. Its days are then set to VacationsDays,
                                // keeping the used, older, code and notes values from the
                                // calculated row.
                                DataTable dtVacations = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployees, DateTime.Now.Year);
                                if (dtVacations == null || dtVacations.Rows.Count == 0)
                                {
                                    _logic.Core.CalcVacationsResume(idEmployees, DateTime.Now.Year);

                                    dtVacations = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployees, DateTime.Now.Year);
                                    if (dtVacations != null && dtVacations.Rows.Count > 0)
                                    {
                                        _logic.DbMethods.UpdateVacationsResume(dtVacations.Rows[0]["idVacationsResume"].ToString(), idEmployees, DateTime.Now.Year,
                                                                                            _logic.Parameters.VacationsDays,
                                                                                            Convert.ToDouble(dtVacations.Rows[0]["used"]),
                                                                                            Convert.ToDouble(dtVacations.Rows[0]["older"]),
                                                                                            dtVacations.Rows[0]["code"].ToString(),
                                                                                            dtVacations.Rows[0]["notes"].ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs any error that escaped the sections above, with its message in the text.
                Shared.Log.Error((UseCloud ? ClientId : "") + " CheckChanges ERROR: " + ex.Message, ex);
            }
            // m_shutdownEvent is set at the end of every pass, whether the pass finished normally
            // or through the outer catch, so anything waiting on it is released.
            m_shutdownEvent.Set();

            Shared.Log.Debug((UseCloud ? ClientId : "") + " End running thread: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}
