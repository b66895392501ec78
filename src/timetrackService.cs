/*
 * Sets up the time tracking service for one client. The constructor decodes AppSettings.txt, found
 * next to the entry assembly, splits it on '|' and fills the properties from it. It then builds
 * Logic from the connection string and language, runs loadParameters, creates the SAP, Renova and
 * Primavera helpers, records the service version and applies licence permissions. The static
 * CheckCloud and GetAccounts read the same file to decide whether cloud mode is on, and if it is,
 * list the active accounts from the database. loadParameters must run after Logic exists, because
 * it fills Logic.Parameters with aux tables, configuration, culture, devices, an admin user and
 * employees.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using time.track.framework;
using time.track.logic;
using time.track.utils;
using static time.track.utils.Shared;

namespace time.track
{
    partial class timetrackService
    {
        /// <summary>
        /// ThreadStatic, so each thread that touches this field has its own slot, and a value set
        /// on one thread is not seen by another.
        /// </summary>
        [ThreadStatic]
        private static System.Threading.Thread workerThread = null;
        protected ManualResetEvent m_shutdownEvent;
        /// <summary>
        /// Also ThreadStatic, so this start time is kept per thread rather than per service
        /// instance.
        /// </summary>
        [ThreadStatic]
        private static DateTime threadStarted;
        /// <summary>
        /// Stays null if the constructor returns early because the settings file is missing or
        /// unreadable. Everything reached through Logic depends on it.
        /// </summary>
        private Logic _logic = null;


        private System.Collections.Generic.List<Thread> threads = new System.Collections.Generic.List<Thread>();
        private System.Collections.Generic.List<Thread> threadsCompleted = new System.Collections.Generic.List<Thread>();
        private DataTable _dtEmployeesReport = new DataTable();
        private DataTable _dtAccessReport = new DataTable();
        private DataTable _dtEmployeesMissingSchedule = new DataTable();

        /// <summary>
        /// These three helpers are created by the constructor from _logic after loadParameters.
        /// They stay null when the constructor exits early.
        /// </summary>
        SAP sap;
        Renova renova;
        Primavera primavera;


        /// <summary>
        /// The constructor uses these licence checks to fill TimeTrackPermitions and to decide
        /// whether the Eticadata and GOP settings are kept.
        /// </summary>
        private Licence _licence = new Licence();
        public time.track.framework.Licence fLicence
        {
            get
            {
                return _licence;
            }
        }

        /// <summary>
        /// Returns null when the constructor returned before building Logic.
        /// </summary>
        public Logic Logic
        {
            get
            {
                return _logic;
            }
        }

        #region Propriedades

        /// <summary>
        /// dbToUse
        /// </summary>
        public Boolean UseSQLLite { get; set; }
        /// <summary>
        /// SqlConnectionString
        /// </summary>
        public string SqlConnectionString { get; set; }
        /// <summary>
        /// Usar service na cloud
        /// </summary>
        public Boolean UseCloud { get; set; }
        /// <summary>
        /// PathToExe
        /// </summary>
        public string PathToExe { get; set; }
        /// <summary>
        /// Language
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// URL Portal Timetrack
        /// </summary>
        public string TimetrackPortalURL { get; set; }

        /// <summary>
        /// Path Save Pictures
        /// </summary>
        public string Pictures { get; set; }
        public string PathSaveBackupFiles { get; set; }
        /// <summary>
        /// Path para relatorios do servico
        /// </summary>
        public string SaveReportsFiles { get; set; }
        public Boolean SendAttachEmails { get; set; }
        public Boolean ForceAbort { get; set; }
        public int TimeToKillThread { get; set; }
        public Boolean CheckPing { get; set; }
        /// <summary>
        ///  Para enviar alarmes apenas na hora criados para os dois device
        /// </summary>
        public Boolean OnlyTimeDevices { get; set; }

        /// <summary>
        ///  Para processar movimentos puncados alarmes questionados como "ok"
        /// </summary>
        public Boolean NeedToProcessPlayAlarm { get; set; }
        /// <summary>
        ///  Para processar utilizadores apagados (soft delete)
        /// </summary>
        public Boolean NeedToProcessEmployeesDeleted { get; set; }
        /// <summary>
        ///   Para fechar o dia
        /// </summary>
        public Boolean CloseDays { get; set; }
        /// <summary>
        ///    Para processar movimentos não tratados
        /// </summary>
        public Boolean NeedToProcessNotTratedMoviments { get; set; }
        /// <summary>
        ///    Para processar movimentos tarefas não tratados
        /// </summary>
        public Boolean NeedToProcessNotTratedTaskMoviments { get; set; }
        /// <summary>
        ///    Tolerancia de quantas horas o movimento nao foi senviado 
        /// </summary>
        public int ToleranceToSendSMS { get; set; }
        /// <summary>
        ///    Movimentos sem tratamento
        /// </summary>
        public Boolean MovimentsWithouTreatment { get; set; }
        /// <summary>
        ///  Importar movimentos por created at
        /// </summary>
        public Boolean MovimentsByCreatedAt { get; set; }

        public Boolean NeedToProcessSAPWS { get; set; }
        public String SapWSLogin { get; set; }
        public String SapWSPassword { get; set; }
        public String FolderSAPIn { get; set; }
        public String FolderSAPOut { get; set; }
        public String NameFileAbsences { get; set; }
        public String NameFileChangeScale { get; set; }
        public String NameFileChangeSchedules { get; set; }
        public String NameFileExtraHours { get; set; }
        public String NameFileIDs { get; set; }
        public String NameFileMoviments { get; set; }
        public String NameFileNightWork { get; set; }
        public String NameFilePresences { get; set; }
        public String NameFileVacations { get; set; }

        public String PrimaveraFolderLocation { get; set; }
        public String PrimaveraFilename { get; set; }
        public String ExcelLocation { get; set; }

        public string FolderRenovaExport { get; set; }
        public string NameFileRenova { get; set; }
        public Boolean ConvertCardRenova { get; set; }
        public String ClientId { get; set; }
        //MULTI
        public string InfosMULTIFolderLocation { get; set; }
        public string NetworkCredentialsLogin { get; set; }
        public string NetworkCredentialsPassword { get; set; }
        public string NetworkCredentialsDomain { get; set; }
        public Boolean NeedNetworkCredentials { get; set; }

        public Boolean ImportMovementsBeforeExport { get; set; }

        #endregion

        #region Eticadata
        public string URLLogin { get; set; }
        public string URLLogout { get; set; }
        public string URLOpenCompany { get; set; }
        public string URLGetTasks { get; set; }
        public string URLGetTasksByID { get; set; }
        public string URLUpdateState { get; set; }
        public string URLFinish { get; set; }

        public string EticadataLogin { get; set; }
        public string EticadataPassword { get; set; }
        public string EticadataLanguage { get; set; }
        public string EticadataServer { get; set; }
        public string EticadataSystem { get; set; }
        public string EticadataCompany { get; set; }
        public string EticadataExercise { get; set; }
        public string EticadataSection { get; set; }

        public Boolean ProccessReceivedSMS { get; set; }
        public string ClientSMS { get; set; }

        public string URLGop { get; set; }
        public string URLGopEmployees { get; set; }
        public string URLEmployees { get; set; }

        DateTime lastTemperatureNotificationCheck;
        DateTime lastImmediateWhenMovementsOutsideSchedule;
        /// <summary>
        /// Static, so one value is shared by every timetrackService instance in the process.
        /// Constructing another instance resets these timestamps for all instances.
        /// </summary>
        static DateTime lastImportMovements;
        static DateTime lastEticadataUpdate;
        static DateTime lastEticadataLogin;
        static DateTime lastEticadataImport;
        static DateTime lastEticadataImportEmployees;
        static DateTime lastUpdateTaskDisable;

        /// <summary>
        /// Instance field, set to midnight of the construction day.
        /// </summary>
        private DateTime lastApproveTaskManagementMovementsAfterXDays;
        #endregion

        #region construtor
        public timetrackService(string clientId)
        {
            ClientId = clientId;
            Log.Info("timetrackService work");
            // AppSettings.txt, the default Images, BD and ServiceReports folders and PathToExe are
            // all looked up in the entry assembly's folder, not in the working directory.
            string pathToExecutable = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string nameExe = "timetrackService.exe";
            PathToExe = pathToExecutable + "\\" + nameExe;

            Log.Debug("CurrentDirectory: " + Environment.CurrentDirectory);
            Log.Debug("BaseDirectory: " + AppDomain.CurrentDomain.BaseDirectory);

            // Pins the working directory to the application base folder, so later relative paths
            // resolve there and not against wherever the process was started.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                // Without the file the constructor logs and returns early. That leaves _logic,
                // sap, renova and primavera null and the timestamps at their defaults.
                if (File.Exists(pathToExecutable + "\\AppSettings.txt"))
                {
                    string settings = File.ReadAllText(pathToExecutable + "\\AppSettings.txt");
                    // The content goes through Globals.Decode with the exe folder as second
                    // argument and is split on '|'. Each field is read by position, and any
                    // position past the array length falls back to the default after the colon.
                    // Example: a file with only four fields sets Language, UseSQLLite,
                    // SqlConnectionString and UseCloud, and Pictures becomes the exe folder plus
                    // \Images.
                    string[] appSettings = Globals.Decode(settings, pathToExecutable).Split('|');
                    Language = appSettings.Length > 0 ? appSettings[0] : "PT";
                    // Convert.ToBoolean accepts only True or False text, in any case. An empty or
                    // other value throws FormatException, and the catch below turns that into an
                    // early return. Fields parsed before the failure keep their values.
                    UseSQLLite = appSettings.Length > 1 ? Convert.ToBoolean(appSettings[1]) : false;
                    SqlConnectionString = appSettings.Length > 2 ? appSettings[2] : "";
                    UseCloud = appSettings.Length > 3 ? Convert.ToBoolean(appSettings[3]) : false;
                    // Positions 4, 9 and 11 are not read here, so TimetrackPortalURL comes from
                    // position 5.
                    TimetrackPortalURL = appSettings.Length > 5 ? appSettings[5] : "";
                    Pictures = appSettings.Length > 6 ? appSettings[6] : pathToExecutable + "\\Images";
                    PathSaveBackupFiles = appSettings.Length > 7 ? appSettings[7] : pathToExecutable + "\\BD";
                    SaveReportsFiles = appSettings.Length > 8 ? appSettings[8] : pathToExecutable + "\\ServiceReports";


                    SendAttachEmails = appSettings.Length > 10 ? Convert.ToBoolean(appSettings[10]) : true;

                    ForceAbort = appSettings.Length > 12 ? Convert.ToBoolean(appSettings[12]) : false;
                    // Convert.ToInt32 throws on non-numeric text and leads to the same early
                    // return. When the field is absent the value is 9999.
                    TimeToKillThread = appSettings.Length > 13 ? Convert.ToInt32(appSettings[13]) : 9999;
                    CheckPing = appSettings.Length > 14 ? Convert.ToBoolean(appSettings[14]) : true;

                    OnlyTimeDevices = appSettings.Length > 15 ? Convert.ToBoolean(appSettings[15]) : false;
                    NeedToProcessPlayAlarm = appSettings.Length > 16 ? Convert.ToBoolean(appSettings[16]) : false;
                    NeedToProcessEmployeesDeleted = appSettings.Length > 17 ? Convert.ToBoolean(appSettings[17]) : false;
                    CloseDays = appSettings.Length > 18 ? Convert.ToBoolean(appSettings[18]) : false;
                    NeedToProcessNotTratedMoviments = appSettings.Length > 19 ? Convert.ToBoolean(appSettings[19]) : true;
                    NeedToProcessNotTratedTaskMoviments = appSettings.Length > 20 ? Convert.ToBoolean(appSettings[20]) : true;
                    ToleranceToSendSMS = appSettings.Length > 21 ? Convert.ToInt32(appSettings[21]) : 30;
                    MovimentsWithouTreatment = appSettings.Length > 22 ? Convert.ToBoolean(appSettings[22]) : true;
                    MovimentsByCreatedAt = appSettings.Length > 23 ? Convert.ToBoolean(appSettings[23]) : false;
                    NeedToProcessSAPWS = appSettings.Length > 24 ? Convert.ToBoolean(appSettings[24]) : false;

                    FolderSAPIn = appSettings.Length > 25 ? appSettings[25] : "";
                    FolderSAPOut = appSettings.Length > 26 ? appSettings[26] : "";
                    // The fixed default file names apply only when the file is too short to reach
                    // that position. A present but empty field still replaces the default with an
                    // empty string.
                    NameFileAbsences = appSettings.Length > 27 ? appSettings[27] : "3_ausencias.txt";
                    NameFileChangeScale = appSettings.Length > 28 ? appSettings[28] : "2_AltHorario.txt";
                    NameFileChangeSchedules = appSettings.Length > 29 ? appSettings[29] : "2_Subst.txt";
                    NameFileExtraHours = appSettings.Length > 30 ? appSettings[30] : "6_TrabalhoSuplementar.txt";
                    NameFileIDs = appSettings.Length > 31 ? appSettings[31] : "9_IDs.txt";
                    NameFileMoviments = appSettings.Length > 32 ? appSettings[32] : "8_marcacoes.txt";
                    NameFileNightWork = appSettings.Length > 33 ? appSettings[33] : "7_TrabalhoNocturno.txt";
                    NameFilePresences = appSettings.Length > 34 ? appSettings[34] : "4_presencas.txt";
                    NameFileVacations = appSettings.Length > 35 ? appSettings[35] : "5_contingentes.txt";
                    PrimaveraFolderLocation = appSettings.Length > 36 ? appSettings[36] : "";
                    PrimaveraFilename = appSettings.Length > 37 ? appSettings[37] : "";
                    ExcelLocation = appSettings.Length > 38 ? appSettings[38] : "";

                    FolderRenovaExport = appSettings.Length > 39 ? appSettings[39] : "";
                    NameFileRenova = appSettings.Length > 40 ? appSettings[40] : "Renova.txt";
                    ConvertCardRenova = appSettings.Length > 41 ? Convert.ToBoolean(appSettings[41]) : false;

                    NeedNetworkCredentials = appSettings.Length > 42 ? Convert.ToBoolean(appSettings[42]) : false;
                    InfosMULTIFolderLocation = appSettings.Length > 43 ? appSettings[43] : "";
                    NetworkCredentialsLogin = appSettings.Length > 44 ? appSettings[44] : "";
                    NetworkCredentialsPassword = appSettings.Length > 45 ? appSettings[45] : "";
                    NetworkCredentialsDomain = appSettings.Length > 46 ? appSettings[46] : "";

                    ImportMovementsBeforeExport = appSettings.Length > 47 ? Convert.ToBoolean(appSettings[47]) : false;

                    URLLogin = appSettings.Length > 48 ? appSettings[48] : "";

                    URLOpenCompany = appSettings.Length > 49 ? appSettings[49] : "";
                    URLGetTasks = appSettings.Length > 50 ? appSettings[50] : "";
                    URLGetTasksByID = appSettings.Length > 51 ? appSettings[51] : "";
                    URLUpdateState = appSettings.Length > 52 ? appSettings[52] : "";
                    URLFinish = appSettings.Length > 53 ? appSettings[53] : "";
                    EticadataLogin = appSettings.Length > 54 ? appSettings[54] : "";
                    EticadataPassword = appSettings.Length > 55 ? appSettings[55] : "";
                    EticadataLanguage = appSettings.Length > 56 ? appSettings[56] : "";
                    EticadataServer = appSettings.Length > 57 ? appSettings[57] : "";
                    EticadataSystem = appSettings.Length > 58 ? appSettings[58] : "";
                    EticadataCompany = appSettings.Length > 59 ? appSettings[59] : "";
                    EticadataExercise = appSettings.Length > 60 ? appSettings[60] : "";
                    EticadataSection = appSettings.Length > 61 ? appSettings[61] : "";

                    URLLogout = appSettings.Length > 62 ? appSettings[62] : "";

                    ProccessReceivedSMS= appSettings.Length > 63 ? Convert.ToBoolean(appSettings[63]) : false;
                    ClientSMS = appSettings.Length > 64 ? appSettings[64] : "";

                    URLGop = appSettings.Length > 65 ? appSettings[65] : "";
                    URLGopEmployees = appSettings.Length > 66 ? appSettings[66] : "";
                    URLEmployees = appSettings.Length > 67 ? appSettings[67] : "";

                    // Both SAP web service credentials fall back to built-in defaults when the
                    // file has fewer than 69 or 70 fields.
                    SapWSLogin = appSettings.Length > 68 ? appSettings[68] : "RFC_EMPLOYEE";
                    SapWSPassword = appSettings.Length > 69 ? appSettings[69] : "<SAP_PASSWORD>";
                }
                else
                {
                    // On this path UseCloud still holds its default false, so the message carries
                    // no client id prefix.
                    Log.Error((UseCloud ? ClientId : "") + " App Settings does not exist, run service configuration first!");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any decode or parse failure lands here. The client id prefix appears only if
                // position 3 was read as true before the failure.
                Log.Error((UseCloud ? ClientId : "") + " Error processing App Settings, run service configuration first!" + ex.Message, ex);
                return;
            }

            // Timestamps are set only after the settings load succeeds. The import, Eticadata and
            // approval ones start at midnight today, the others at the current moment.
            lastTemperatureNotificationCheck = DateTime.Now;
            lastImmediateWhenMovementsOutsideSchedule = DateTime.Now;
            lastImportMovements = DateTime.Now.Date;
            lastEticadataUpdate = DateTime.Now.Date;
            lastEticadataLogin = DateTime.Now.Date;
            lastEticadataImport = DateTime.Now.Date;
            lastEticadataImportEmployees = DateTime.Now.Date;
            lastApproveTaskManagementMovementsAfterXDays = DateTime.Now.Date;
            lastUpdateTaskDisable = DateTime.Now;
            // Logic is built from the parsed connection string, cloud flag, exe folder and
            // language, plus the executing assembly version. It must exist before loadParameters
            // and before the SAP, Renova and Primavera helpers, which all use it.
            _logic = new Logic("", clientId, "", false, SqlConnectionString, UseCloud, pathToExecutable, Language, Assembly.GetExecutingAssembly().GetName().Version.ToString());

            loadParameters();
            sap = new time.track.logic.SAP(_logic);
            renova = new time.track.logic.Renova(_logic);
            primavera = new time.track.logic.Primavera(_logic);


            // Records this service's version, the licence hardware id and the local IP address
            // through DbMethods.
            _logic.DbMethods.UpdateAppsVersion("Service", Assembly.GetExecutingAssembly().GetName().Version.ToString(), time.track.framework.Licence.GetHardwareID(), Utils.LocalIPAddress());

            // The local licence result is always computed first. In cloud mode the per-client
            // cloud result then replaces it.
            _logic.Parameters.TimeTrackPermitions = fLicence.GetLicenceInfo("Service");
            if (UseCloud)
            {
                _logic.Parameters.TimeTrackPermitions = fLicence.GetLicenceInfoCloud(ClientId, _logic, "Service");
            }

            // When the licence does not allow Eticadata processing, every Eticadata and GOP URL
            // and credential is blanked, so whatever the settings file held for them is discarded.
            if (!fLicence.EticadataProcess)
            {
                URLLogin = "";
                URLOpenCompany = "";
                URLGetTasks = "";
                URLGetTasksByID = "";
                URLUpdateState = "";
                URLFinish = "";
                EticadataLogin = "";
                EticadataPassword = "";
                EticadataLanguage = "";
                EticadataServer = "";
                EticadataSystem = "";
                EticadataCompany = "";
                EticadataExercise = "";
                EticadataSection = "";
                URLLogout = "";
                URLGop = "";
                URLGopEmployees = "";
                URLEmployees = "";
            }

            Log.Info("timetrackService working");
        }

        /// <summary>
        /// Reads only positions 2 and 3 of the same settings file. Returns false with an empty list
        /// when the file is missing or cloud mode is off. In cloud mode each active account becomes
        /// an entry of the form account id, '|', ModuleService. Any exception is logged and makes
        /// the result false, though entries already added stay in the list.
        /// </summary>
        public static Boolean CheckCloud(out List<string> clients)
        {
            clients = new List<string>();

            Boolean useCloud = false;
            try
            {
                string pathToExecutable = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

                string dbConnectionString = "";
                if (File.Exists(pathToExecutable + "\\AppSettings.txt"))
                {
                    string settings = File.ReadAllText(pathToExecutable + "\\AppSettings.txt");

                    string[] appSettings = Globals.Decode(settings, pathToExecutable).Split('|');

                    dbConnectionString = appSettings.Length > 2 ? appSettings[2] : "";
                    useCloud = appSettings.Length > 3 ? Convert.ToBoolean(appSettings[3]) : false;
                }

                if (useCloud)
                {
                    // GetAccounts returns an empty table for an empty connection string, a query
                    // error or no matching rows, so in those cases the loop adds nothing.
                    DataTable dtAccounts = GetAccounts(dbConnectionString);

                    for (int i = 0; i < dtAccounts.Rows.Count; i++)
                    {
                        clients.Add(dtAccounts.Rows[i]["Account_id"].ToString() + "|" + dtAccounts.Rows[i]["ModuleService"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                useCloud = false;
                Log.Error("", ex);
            }
            return useCloud;
        }

        /// <summary>
        /// Selects accounts with state above zero, the TIMETRACK_CLOUD type and an expiration on or
        /// after today's midnight. The date is formatted as yyyy-MM-dd HH:mm:ss, so its time part
        /// is always 00:00:00. Example: at any hour of a given day, an account expiring at 10:00
        /// that day is still returned. Errors are logged and yield the empty table instead of an
        /// exception.
        /// </summary>
        public static DataTable GetAccounts(string connectionString)
        {
            DataTable dtAccounts = new DataTable();
            string sqlAccounts = @"select * from Accounts where state > 0 AND AccountType_id = 'TIMETRACK_CLOUD' AND ExpirationDate >= '{0}' ";
            string sql = string.Format(sqlAccounts, DateTime.Now.Date.ToString("yyyy-MM-dd HH:mm:ss"));
            try
            {
                if (connectionString != "")
                {
                    try
                    {
                        DataSet dss;
                        using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                        {
                            dss = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connection, CommandType.Text, sql);
                        }
                        // A result with no rows keeps the fresh empty table, which also has no
                        // columns.
                        if (dss != null && dss.Tables.Count > 0 && dss.Tables[0].Rows.Count > 0)
                        {
                            dtAccounts = dss.Tables[0];
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetAccounts: " + ex.Message, ex);
            }
            return dtAccounts;
        }
        #endregion

        #region parameters
        /// <summary>
        /// carrega parametros user, aux, device, params
        /// </summary>
        public void loadParameters()
        {
            // Aux tables and configuration are loaded first. The culture below is taken from
            // Parameters.Language after these two loads.
            _logic.Parameters.AllAuxTab = _logic.DbMethods.getAllAuxTables(false, true, "");
            _logic.Parameters.LoadConfigurationParametro("");

            System.Globalization.CultureInfo cul = new System.Globalization.CultureInfo(_logic.Parameters.GetStringLanguage(_logic.Parameters.Language));
            // Culture is set only on the calling thread, so other threads keep their own culture
            // settings.
            System.Threading.Thread.CurrentThread.CurrentCulture = cul;
            System.Threading.Thread.CurrentThread.CurrentUICulture = cul;

            _logic.Parameters.LoadAuxiliarParameters();
            // Devices are loaded only when none are held yet, so a repeated call keeps the
            // existing device list.
            if (_logic.Parameters.AllDevices == null)
            {
                LoadDevices();
            }

            // Builds the service's own authenticated user from the fixed Oids.oidUsers id, named
            // admin, with its roles and functions. The employee load below passes that user's
            // IdUser, so it has to come after this step.
            string oid_user = Oids.oidUsers;
            DataTable roles = _logic.DbMethods.GetUserRoles(oid_user);
            DataTable functions = _logic.DbMethods.GetUserFunctions(oid_user);
            _logic.Parameters.UserAutentication = new AutUser(oid_user, "admin", roles, functions, new DataTable(), false, true, true, Oids.oidEmployee, false, true, true);
            _logic.Parameters.AllAuxTab.Employees = _logic.DbMethods.getAllEmployeesDetails(_logic.Parameters.UserAutentication.IdUser, false, false);
        }
        #endregion
    }
}
