using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// Product parameters (the database's Parameters table) and the lists loaded at start.
    /// </summary>
    public class Parameters
    {
        private readonly Logic _logic;

        public Parameters(Logic logic)
        {
            _logic = logic;
        }

        public AllAuxTab AllAuxTab { get; set; }

        /// <summary>
        /// The loaded terminals, each a DeviceConnections.DeviceConnection.
        /// </summary>
        public ArrayList AllDevices { get; set; }

        /// <summary>
        /// Anviz device serial number to device id.
        /// </summary>
        public Dictionary<string, string> AnvizSerialRelations { get; set; }

        public AutUser UserAutentication { get; set; }

        public Version TimeTrackPermitions { get; set; }

        public string Language { get; set; }

        public string CompanyName { get; set; }

        public string IpServer { get; set; }

        public bool AutomaticAnalyseMovs { get; set; }

        public bool AutomaticOutOnDayEnd { get; set; }

        public bool AutomaticRecalcData { get; set; }

        public bool IgnoreExtraHours { get; set; }

        public bool IgnoreHolidays { get; set; }

        public bool ScheduleEntryAndExitHourFixed { get; set; }

        public bool ShowAbsencesColor { get; set; }

        public bool TasksAreExportedAsEmployees { get; set; }

        public bool UseHourPackage { get; set; }

        public bool UseMonitor { get; set; }

        public bool VacationsAlertsWhenMovements { get; set; }

        public int AutomaticallyApproveTaskManagementMovementsAfterXDays { get; set; }

        public int NumberOfMonthsToKeepInEticadataTasksIntegration { get; set; }

        public int TimeToCheckOnStart { get; set; }

        public int VacationsDays { get; set; }

        public void LoadConfigurationParametro(string name)
        {
            throw new NotImplementedException();
        }

        public void LoadAuxiliarParameters()
        {
            throw new NotImplementedException();
        }

        public string GetStringLanguage(string language)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Auxiliary tables loaded at start.
    /// </summary>
    public class AllAuxTab
    {
        public DataTable Devices { get; set; }

        public DataTable Employees { get; set; }

        public DataTable Parameters { get; set; }
    }
}
