/*
 * Keeps the ids that the code looks up or branches on as compile-time string constants, grouped as
 * fixed rows, absence reasons, and movement, cloud service, device and alert types. DbMethods
 * passes them as SQL parameters and matches them by equality against id columns. So a value that
 * differs from the stored id makes a query find nothing rather than fail: with other task type
 * values, GetTaskMovimentsNotTreated would return an empty table. Because they are const, the
 * compiler copies each value into every assembly that uses it, so an edited value only reaches
 * callers once they are rebuilt. Being constants also lets them serve as case labels in switch
 * statements over a type id.
 */
using System;

namespace time.track.logic
{
    /// <summary>
    /// Fixed ids of rows that the database seeds (src/Database/timetrack.sql): the service user,
    /// the default device, schedule, cost center and the like, and the ids of the types the code
    /// branches on (alerts, cloud services, devices, movements, reasons). They are compared as
    /// strings with the id columns, which are NVARCHAR.
    /// </summary>
    public static class Oids
    {
        // Defaults and fixed rows
        public const string Default = "taskunit-default";
        public const string oidUsers = "user-admin";
        /// <summary>
        /// getAllEmployeesDetails filters this id out with &lt;&gt;, so this employee never appears
        /// in the employee details list, whatever includeInactive is.
        /// </summary>
        public const string oidEmployee = "employee-admin";
        public const string oidDevices = "device-default";
        public const string oidSchedules = "schedule-default";
        public const string oidCostCenter = "costcenter-default";
        public const string oidDepartment = "department-default";
        public const string oidCity = "city-default";
        public const string oidCountry = "country-default";
        public const string oidNationality = "nationality-default";
        public const string oidProfile = "profile-default";
        public const string oidAcademicDegree = "degree-default";
        public const string oidTaskManagementProfileTask = "taskprofile-task";

        // Absence reasons
        public const string oidReasonsFault = "reason-fault";
        /// <summary>
        /// Ids are compared whole, so reason-fault does not match this value even though this one
        /// starts with it.
        /// </summary>
        public const string oidReasonsFaultFixedSchedule = "reason-fault-fixed-schedule";
        public const string oidReasonsLate = "reason-late";

        // Movement types
        public const string oidMovimentsTypeEntryWork = "movtype-entry-work";
        /// <summary>
        /// GetTaskMovimentsNotTreated asks only for the task start and stop types, so movements of
        /// these work, break and extra-hours types are never returned by it, even when isTask is
        /// set.
        /// </summary>
        public const string oidMovimentsTypeExitBreak = "movtype-exit-break";
        public const string oidMovimentsTypeEntryAfterBreak = "movtype-entry-after-break";
        public const string oidMovimentsTypeEntryExtraHours = "movtype-entry-extra-hours";
        public const string oidMovimentsTypeExitWork = "movtype-exit-work";
        public const string oidMovimentsTypeExitExtraHours = "movtype-exit-extra-hours";
        /// <summary>
        /// Paired with oidMovimentsTypeTaskStop in the IN list of GetTaskMovimentsNotTreated. Its
        /// rows come grouped by employee and in date order, so each start is followed by that
        /// employee's next start or stop.
        /// </summary>
        public const string oidMovimentsTypeTaskStart = "movtype-task-start";
        /// <summary>
        /// If the stored stop type id differs from this value, its punches keep taskTreated = 0 but
        /// never come back from GetTaskMovimentsNotTreated. The starts are then read without their
        /// stops.
        /// </summary>
        public const string oidMovimentsTypeTaskStop = "movtype-task-stop";

        // Cloud service (scheduled task) types
        public const string oidCloudServiceTypeAlerts = "service-alerts";
        public const string oidCloudServiceTypeBackupDatabase = "service-backup-database";
        public const string oidCloudServiceTypeExportFiles = "service-export-files";
        public const string oidCloudServiceTypeExportTasksSGM = "service-export-tasks-sgm";
        public const string oidCloudServiceTypeImportMoviments = "service-import-moviments";
        public const string oidCloudServiceTypeImportPhcTaks = "service-import-phc-tasks";
        public const string oidCloudServiceTypeRecalcData = "service-recalc-data";
        public const string oidCloudServiceTypeRecalcMovimets = "service-recalc-moviments";
        public const string oidCloudServiceTypeRecalcStatistics = "service-recalc-statistics";
        public const string oidCloudServiceTypeSendTaskToDevices = "service-send-tasks-devices";
        public const string oidCloudServiceTypeSyncTime = "service-sync-time";

        // Device types
        public const string oidDevicesTypeAnviz = "devtype-anviz";
        /// <summary>
        /// Each terminal model has its own value, and variants of one family are separate values:
        /// the ZK iClock and its work-code variant are an example. Code that branches on one of
        /// them does not cover the other.
        /// </summary>
        public const string oidDevicesTypeAnvizT50 = "devtype-anviz-t50";
        public const string oidDevicesTypeKMTronic = "devtype-kmtronic";
        public const string oidDevicesTypeMobile = "devtype-mobile";
        public const string oidDevicesTypePC = "devtype-pc";
        public const string oidDevicesTypeSuprema2 = "devtype-suprema2";
        public const string oidDevicesTypeSupremaBioEntry = "devtype-suprema-bioentry";
        public const string oidDevicesTypeSupremaBioEntryW = "devtype-suprema-bioentry-w";
        public const string oidDevicesTypeSupremaBiolite = "devtype-suprema-biolite";
        public const string oidDevicesTypeSupremaBiostation = "devtype-suprema-biostation";
        public const string oidDevicesTypeSupremaBiostation2 = "devtype-suprema-biostation2";
        public const string oidDevicesTypeSupremaFacestation = "devtype-suprema-facestation";
        public const string oidDevicesTypeSupremaUSB = "devtype-suprema-usb";
        public const string oidDevicesTypeSupremaXPass = "devtype-suprema-xpass";
        public const string oidDevicesTypeSupremaXPassSlim = "devtype-suprema-xpass-slim";
        public const string oidDevicesTypeT58 = "devtype-t58";
        public const string oidDevicesTypeZKBio = "devtype-zk-bio";
        public const string oidDevicesTypeZKBioRFID = "devtype-zk-bio-rfid";
        public const string oidDevicesTypeZKInbio = "devtype-zk-inbio";
        public const string oidDevicesTypeZKRFID = "devtype-zk-rfid";
        public const string oidDevicesTypeZKUSBv10 = "devtype-zk-usb-v10";
        public const string oidDevicesTypeZKUSBv9 = "devtype-zk-usb-v9";
        public const string oidDevicesTypeZKWorkCode = "devtype-zk-workcode";
        public const string oidDevicesTypeZKiClock = "devtype-zk-iclock";
        public const string oidDevicesTypeZKiClockWorkCode = "devtype-zk-iclock-workcode";
        public const string oidDevicesTypeZKiFace = "devtype-zk-iface";
        public const string oidDevicesTypeZkUniversal = "devtype-zk-universal";

        // Alert types
        public const string oidAlertsTypeAccessOnUnauthorizedDoors = "alert-access-unauthorized-doors";
        /// <summary>
        /// The alert values are all distinct, so a switch over these ids can give each its own case
        /// without a duplicate-label error.
        /// </summary>
        public const string oidAlertsTypeAnnuity = "alert-annuity";
        public const string oidAlertsTypeApproveAbences = "alert-approve-absences";
        public const string oidAlertsTypeApproveMoviments = "alert-approve-moviments";
        public const string oidAlertsTypeApproveVacations = "alert-approve-vacations";
        public const string oidAlertsTypeApprovedRejectedInfo = "alert-approved-rejected-info";
        public const string oidAlertsTypeBirthday = "alert-birthday";
        public const string oidAlertsTypeConsecutiveFaults = "alert-consecutive-faults";
        public const string oidAlertsTypeConsecutivesLates = "alert-consecutive-lates";
        public const string oidAlertsTypeDayExtraHours = "alert-day-extra-hours";
        public const string oidAlertsTypeDocumentsEnding = "alert-documents-ending";
        public const string oidAlertsTypeDocumentsNotFilled = "alert-documents-not-filled";
        public const string oidAlertsTypeEmployeesVacationsFaults = "alert-vacations-faults";
        public const string oidAlertsTypeFixedScheduleFailure = "alert-fixed-schedule-failure";
        public const string oidAlertsTypeHomeYears = "alert-home-years";
        public const string oidAlertsTypeImmediateLate = "alert-immediate-late";
        public const string oidAlertsTypeImmediateWhenMissingMovementsOnSchedule = "alert-immediate-missing-movements";
        public const string oidAlertsTypeImmediateWhenMovementsOutsideSchedule = "alert-immediate-outside-schedule";
        public const string oidAlertsTypeInfoOfSchedule = "alert-info-of-schedule";
        public const string oidAlertsTypeLate = "alert-late";
        public const string oidAlertsTypeLateLimite = "alert-late-limit";
        public const string oidAlertsTypeMarkAbsences = "alert-mark-absences";
        public const string oidAlertsTypeMarkMoviments = "alert-mark-moviments";
        public const string oidAlertsTypeMarkVacations = "alert-mark-vacations";
        public const string oidAlertsTypeMonthExtraHours = "alert-month-extra-hours";
        public const string oidAlertsTypeMonthFaults = "alert-month-faults";
        public const string oidAlertsTypeMonthLate = "alert-month-late";
        public const string oidAlertsTypeMonthlyPayment = "alert-monthly-payment";
        public const string oidAlertsTypeMovementsTasksToBeApproved = "alert-task-movements-to-approve";
        public const string oidAlertsTypeMovementsWithReasons = "alert-movements-with-reasons";
        public const string oidAlertsTypeMovimentFailure = "alert-moviment-failure";
        public const string oidAlertsTypeMovimentMissing = "alert-moviment-missing";
        public const string oidAlertsTypeNetworkFailure = "alert-network-failure";
        public const string oidAlertsTypePackageHoursAvailable = "alert-package-hours-available";
        public const string oidAlertsTypeReactivation = "alert-reactivation";
        public const string oidAlertsTypeReportsAvailaible = "alert-reports-available";
        public const string oidAlertsTypeScheduleFailure = "alert-schedule-failure";
        public const string oidAlertsTypeTemperature = "alert-temperature";
        public const string oidAlertsTypeUntrainedDays = "alert-untrained-days";
        public const string oidAlertsTypeVisitorRegister = "alert-visitor-register";
        public const string oidAlertsTypeWeekScheduleFailure = "alert-week-schedule-failure";
        public const string oidAlertsTypeYearExtraHours = "alert-year-extra-hours";
        public const string oidAlertsTypeYearFaults = "alert-year-faults";
    }
}
