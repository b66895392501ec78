using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using time.track.utils;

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
            Language = logic.Language;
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

        public string CompanyName { get; set; } = "";

        public string IpServer { get; set; } = "";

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

        public int TimeToCheckOnStart { get; set; } = 1;

        public int VacationsDays { get; set; } = 22;

        /// <summary>SMTP server of the e-mails (parameters SmtpHost, SmtpPort, SmtpSsl, SmtpUser, SmtpPassword, SmtpFrom).</summary>
        public string SmtpHost { get; set; } = "";

        public int SmtpPort { get; set; } = 25;

        public bool SmtpSsl { get; set; }

        public string SmtpUser { get; set; } = "";

        public string SmtpPassword { get; set; } = "";

        public string SmtpFrom { get; set; } = "";

        /// <summary>
        /// Sets the configuration properties from AllAuxTab.Parameters: the row of each property's
        /// name (all of them when name is ""); a property without a row keeps its value.
        /// </summary>
        public void LoadConfigurationParametro(string name)
        {
            Load(name, false);
        }

        /// <summary>Sets the SMTP properties (names starting with "Smtp") from AllAuxTab.Parameters.</summary>
        public void LoadAuxiliarParameters()
        {
            Load("", true);
        }

        void Load(string name, bool smtp)
        {
            foreach (DataRow row in AllAuxTab.Parameters.Rows)
            {
                string rowName = row["name"].ToString();
                PropertyInfo property = GetType().GetProperty(rowName);
                if (property == null || rowName.StartsWith("Smtp") != smtp || (name != "" && name != rowName)
                    || !(property.PropertyType == typeof(string) || property.PropertyType == typeof(int) || property.PropertyType == typeof(bool)))
                {
                    continue;
                }
                try
                {
                    property.SetValue(this, Convert.ChangeType(row["value"].ToString(), property.PropertyType, CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    Shared.Log.Error("Parameter " + rowName + " has an invalid value: " + row["value"], ex);
                }
            }
        }

        /// <summary>The culture name of a language code (PT, EN, ES, FR, BR); Portuguese otherwise.</summary>
        public string GetStringLanguage(string language)
        {
            switch ((language ?? "").ToUpperInvariant())
            {
                case "EN": return "en-GB";
                case "ES": return "es-ES";
                case "FR": return "fr-FR";
                case "BR": return "pt-BR";
                default: return "pt-PT";
            }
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
