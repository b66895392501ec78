-- Schema of the service's database (SQLite, standing in for SQL Server) and its seed rows.
-- Ids are strings; the fixed ids are the constants of time.track.logic.Oids.
-- Make a database:  sqlite3 <folder>/<name>.db < src/Database/timetrack.sql

-- ---- start: parameters, users, employees, devices, versions, cloud accounts ----

CREATE TABLE Parameters (
    name NVARCHAR PRIMARY KEY,
    value NVARCHAR
);

CREATE TABLE Users (
    idUsers NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    idEmployees NVARCHAR
);

CREATE TABLE Roles (
    idRoles NVARCHAR PRIMARY KEY,
    name NVARCHAR
);

CREATE TABLE UsersRoles (
    idUsers NVARCHAR,
    idRoles NVARCHAR
);

CREATE TABLE Functions (
    idFunctions NVARCHAR PRIMARY KEY,
    name NVARCHAR
);

CREATE TABLE RolesFunctions (
    idRoles NVARCHAR,
    idFunctions NVARCHAR
);

CREATE TABLE Departments (
    idDepartments NVARCHAR PRIMARY KEY,
    code NVARCHAR,
    name NVARCHAR
);

CREATE TABLE CostCenters (
    idCostCenters NVARCHAR PRIMARY KEY,
    code NVARCHAR,
    name NVARCHAR
);

CREATE TABLE Employees (
    idEmployees NVARCHAR PRIMARY KEY,
    number INT,
    name NVARCHAR,
    shortName NVARCHAR,
    active BIT DEFAULT 1,
    deleted BIT DEFAULT 0,
    idDepartments NVARCHAR,
    idCostCenters NVARCHAR,
    idSuperior NVARCHAR,
    idCity NVARCHAR,
    idCountry NVARCHAR,
    idNationality NVARCHAR,
    idProfile NVARCHAR,
    dateBegin DATETIME,
    dateEnd DATETIME,
    dateBirth NVARCHAR,
    joinDate NVARCHAR,
    address NVARCHAR,
    postalCode NVARCHAR,
    city NVARCHAR,
    companyEmail NVARCHAR,
    personalEmail NVARCHAR,
    companyPhone NVARCHAR,
    companyMobilePhone NVARCHAR,
    personalMobilePhone NVARCHAR,
    personalHousePhone NVARCHAR,
    maritalStatus NVARCHAR,
    dependenceNumber INT,
    vigilantNumber NVARCHAR,
    identityTicket NVARCHAR,
    identityTicketDate DATETIME,
    identityTicketCity NVARCHAR,
    passportNumber NVARCHAR,
    socialSecurity NVARCHAR,
    fiscalNumber NVARCHAR,
    nib NVARCHAR,
    rhEmployeeNumber NVARCHAR,
    cardNumber NVARCHAR,
    ignoreHolidays BIT DEFAULT 0,
    ignoreExtraHours BIT DEFAULT 0,
    createdAt DATETIME,
    updatedAt DATETIME
);

CREATE TABLE Devices (
    idDevices NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    ethernet BIT DEFAULT 1,
    password INT DEFAULT 0,
    ipAddress NVARCHAR,
    port INT DEFAULT 4370,
    type NVARCHAR,
    number INT DEFAULT 1,
    enable BIT DEFAULT 1,
    location NVARCHAR,
    gprsPort INT DEFAULT 0,
    isGPRS BIT DEFAULT 0,
    timerInterval INT DEFAULT 0,
    portNumber INT DEFAULT 0,
    serialNumber NVARCHAR DEFAULT '0',
    code NVARCHAR,
    valueAddInSummerTime INT DEFAULT 0,
    communicationLogin NVARCHAR,
    communicationPassword NVARCHAR,
    deviceTimeZone INT DEFAULT 0,
    anvizMode INT DEFAULT 0,
    supremaMode INT DEFAULT 0,
    isTimeDevice BIT DEFAULT 1,
    isAccessDevice BIT DEFAULT 1,
    isAdms BIT DEFAULT 0,
    deleteMovimentsAfterImport BIT DEFAULT 0,
    isIntegrated BIT DEFAULT 0,
    needCardConversion BIT DEFAULT 0,
    needSentTwoCards BIT DEFAULT 0,
    numberToAddTwoCards INT DEFAULT 0,
    useGroups BIT DEFAULT 0,
    addHoursInDaylightSavings INT DEFAULT 0,
    timeAndAccessMovementDefinedInDevice BIT DEFAULT 0,
    exclusiveTaskDevice BIT DEFAULT 0,
    lastCommunication DATETIME,
    lastEmailSend DATETIME
);

CREATE TABLE AppsVersion (
    appName NVARCHAR,
    version NVARCHAR,
    hardwareId NVARCHAR,
    ipAddress NVARCHAR,
    updatedAt DATETIME
);

CREATE TABLE Accounts (
    Account_id NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    AccountType_id NVARCHAR,
    state INT,
    ModuleService BIT,
    ExpirationDate DATETIME
);

INSERT INTO Users (idUsers, name, idEmployees) VALUES ('user-admin', 'admin', 'employee-admin');
INSERT INTO Roles (idRoles, name) VALUES ('role-admin', 'Administrator');
INSERT INTO UsersRoles (idUsers, idRoles) VALUES ('user-admin', 'role-admin');
INSERT INTO Functions (idFunctions, name) VALUES ('function-all', 'All');
INSERT INTO RolesFunctions (idRoles, idFunctions) VALUES ('role-admin', 'function-all');
INSERT INTO Departments (idDepartments, code, name) VALUES ('department-default', '0', 'Default');
INSERT INTO CostCenters (idCostCenters, code, name) VALUES ('costcenter-default', '0', 'Default');
INSERT INTO Employees (idEmployees, number, name, idDepartments, idCostCenters) VALUES ('employee-admin', 0, 'admin', 'department-default', 'costcenter-default');
INSERT INTO Devices (idDevices, name, ipAddress, type) VALUES ('device-default', 'Default', '127.0.0.1', '');

-- ---- queues of the messages to send: e-mails and SMS (filled by the alerts, sent every cycle) ----

CREATE TABLE AlertsEmail (
    idAlertsEmail NVARCHAR PRIMARY KEY,
    idAlerts NVARCHAR,
    idAlertType NVARCHAR,
    emailsToSend NVARCHAR,
    subjecToSend NVARCHAR,
    bodyToSend NVARCHAR,
    attachPath NVARCHAR DEFAULT '',
    createdAt DATETIME,
    sendDate DATETIME
);

CREATE TABLE AlertsSMS (
    idAlertsSMS NVARCHAR PRIMARY KEY,
    idAlerts NVARCHAR,
    idAlertType NVARCHAR,
    numberToSend NVARCHAR,
    messageToSend NVARCHAR,
    createdAt DATETIME,
    sendDate DATETIME,
    confirmationDate DATETIME,
    id INT
);

-- ---- scheduled services and their task queue ----

CREATE TABLE CloudServiceType (
    idCloudServiceType NVARCHAR PRIMARY KEY,
    name NVARCHAR
);

CREATE TABLE CloudService (
    idCloudService NVARCHAR PRIMARY KEY,
    idCloudServiceType NVARCHAR,
    name NVARCHAR,
    active BIT DEFAULT 1,
    time NVARCHAR DEFAULT '00:00:00',
    date DATETIME DEFAULT '1900-01-01 00:00:00',
    repeat BIT DEFAULT 0,
    daysToRepeat NVARCHAR DEFAULT '',
    repeatTime BIT DEFAULT 0,
    timeToRepeat NVARCHAR DEFAULT '00:00:00',
    repeatDuration NVARCHAR DEFAULT '00:00:00',
    allEmployees BIT DEFAULT 1,
    numberDaysBack INT DEFAULT 1,
    companyCode NVARCHAR DEFAULT '',
    onlyFromLastExport BIT DEFAULT 0,
    fileName NVARCHAR DEFAULT '',
    apiUrl NVARCHAR DEFAULT '',
    sqlInstance NVARCHAR DEFAULT '',
    sqlDatabase NVARCHAR DEFAULT '',
    sqlLogin NVARCHAR DEFAULT '',
    sqlPass NVARCHAR DEFAULT '',
    lastRun DATETIME,
    lastRunSuccess BIT
);

CREATE TABLE CloudServiceEmployees (
    idCloudService NVARCHAR,
    idEmployees NVARCHAR
);

CREATE TABLE CloudServiceTask (
    idCloudServiceTask NVARCHAR PRIMARY KEY,
    idCloudService NVARCHAR,
    createdAt DATETIME
);

INSERT INTO CloudServiceType (idCloudServiceType, name) VALUES
    ('service-alerts', 'Alerts'),
    ('service-backup-database', 'Backup database'),
    ('service-export-files', 'Export files'),
    ('service-export-tasks-sgm', 'Export tasks SGM'),
    ('service-import-moviments', 'Import movements'),
    ('service-import-phc-tasks', 'Import PHC tasks'),
    ('service-recalc-data', 'Recalculate data'),
    ('service-recalc-moviments', 'Recalculate movements'),
    ('service-recalc-statistics', 'Recalculate statistics'),
    ('service-send-tasks-devices', 'Send tasks to devices'),
    ('service-sync-time', 'Sync time');

-- ---- attendance: movements, schedules, holidays, absences, vacations, work resume, statistics ----
-- Times of day (entryHour, exitHour, tolerances, hourToChangeDay) are DATETIME whose time part counts;
-- durations (minWorkHours, minWeekWorkHours, efectiveWorkHours, extraHours, lateTime) are
-- '2001-01-01' plus the duration.

CREATE TABLE MovimentsType (
    idMovimentsType NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    isEntry BIT DEFAULT 0
);

CREATE TABLE Moviments (
    idMoviments NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    date DATETIME,
    idMovimentsType NVARCHAR,
    idDevices NVARCHAR,
    idReasons NVARCHAR DEFAULT '',
    idUsers NVARCHAR DEFAULT '',
    description NVARCHAR DEFAULT '',
    workCode NVARCHAR DEFAULT '',
    latitude NVARCHAR DEFAULT '',
    longitude NVARCHAR DEFAULT '',
    verifyMode INT DEFAULT 0,
    manualyClassified BIT DEFAULT 0,
    approved BIT DEFAULT 1,
    isTask BIT DEFAULT 0,
    isAutomatic BIT DEFAULT 0,
    treated BIT DEFAULT 0,
    notes NVARCHAR DEFAULT '',
    createdAt DATETIME,
    updatedAt DATETIME
);

CREATE TABLE Schedules (
    idSchedules NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    weekSchedule BIT DEFAULT 0,
    minWeekWorkHours DATETIME DEFAULT '2001-01-01 00:00:00'
);

-- One line per worked weekday (weekDay 1 = Sunday ... 7 = Saturday); a weekday without a line is a day off.
CREATE TABLE SchedulesLines (
    idSchedulesLines NVARCHAR PRIMARY KEY,
    idSchedules NVARCHAR,
    weekDay INT,
    entryHour DATETIME,
    startEntryHour DATETIME DEFAULT '2001-01-01 00:00:00',
    stopEntryHour DATETIME DEFAULT '2001-01-01 00:00:00',
    exitHour DATETIME,
    startExitHour DATETIME DEFAULT '2001-01-01 00:00:00',
    stopExitHour DATETIME DEFAULT '2001-01-01 00:00:00',
    hourToChangeDay DATETIME DEFAULT '2001-01-01 00:00:00',
    startPreviousDay BIT DEFAULT 0,
    isento BIT DEFAULT 0,
    minWorkHours DATETIME DEFAULT '2001-01-01 00:00:00'
);

CREATE TABLE SchedulesBreaks (
    idSchedulesBreaks NVARCHAR PRIMARY KEY,
    idSchedules NVARCHAR,
    exitHour DATETIME,
    entryHour DATETIME,
    startExitHour DATETIME DEFAULT '2001-01-01 00:00:00',
    stopExitHour DATETIME DEFAULT '2001-01-01 00:00:00',
    startEntryHour DATETIME DEFAULT '2001-01-01 00:00:00',
    stopEntryHour DATETIME DEFAULT '2001-01-01 00:00:00'
);

-- An employee without a row here follows the default schedule (Oids.oidSchedules).
CREATE TABLE EmployeesSchedules (
    idEmployeesSchedules NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    idSchedules NVARCHAR,
    startDate DATETIME,
    endDate DATETIME
);

CREATE TABLE Holidays (
    idHolidays NVARCHAR PRIMARY KEY,
    date DATETIME,
    description NVARCHAR,
    isTolerance BIT DEFAULT 0
);

CREATE TABLE Reasons (
    idReasons NVARCHAR PRIMARY KEY,
    code NVARCHAR,
    name NVARCHAR,
    alertsWhenMovements BIT DEFAULT 0
);

CREATE TABLE Absences (
    idAbsences NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    idReason NVARCHAR,
    startDate DATETIME,
    endDate DATETIME,
    description NVARCHAR DEFAULT '',
    approved BIT DEFAULT 1,
    createdAt DATETIME
);

CREATE TABLE Vacations (
    idVacations NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    startDate DATETIME,
    endDate DATETIME,
    numberDays FLOAT,
    approved BIT DEFAULT 1,
    createdAt DATETIME
);

-- One row per employee and day, written by Core.recalcData.
CREATE TABLE WorkResume (
    idWorkResume NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    date DATETIME,
    idSchedule NVARCHAR,
    minWorkHours DATETIME,
    efectiveWorkHours DATETIME,
    extraHours DATETIME,
    late BIT DEFAULT 0,
    lateTime DATETIME,
    fault BIT DEFAULT 0,
    isOnAbsences BIT DEFAULT 0,
    isOnVacancies BIT DEFAULT 0,
    isHoliday BIT DEFAULT 0,
    weekSchedule BIT DEFAULT 0,
    monthIsento BIT DEFAULT 0,
    moviments INT DEFAULT 0,
    updatedAt DATETIME
);

-- One row per day, written by Core.calcStatistics.
CREATE TABLE Statistics (
    idStatistics NVARCHAR PRIMARY KEY,
    date DATETIME,
    employees INT,
    present INT,
    late INT,
    faults INT,
    onVacations INT,
    onAbsences INT,
    createdAt DATETIME
);

ALTER TABLE Employees ADD COLUMN automaticInsOuts BIT DEFAULT 0;

INSERT INTO MovimentsType (idMovimentsType, name, isEntry) VALUES ('movtype-entry-work', 'Entrada', 1);
INSERT INTO MovimentsType (idMovimentsType, name, isEntry) VALUES ('movtype-exit-break', 'Saída para intervalo', 0);
INSERT INTO MovimentsType (idMovimentsType, name, isEntry) VALUES ('movtype-entry-after-break', 'Entrada após intervalo', 1);
INSERT INTO MovimentsType (idMovimentsType, name, isEntry) VALUES ('movtype-exit-work', 'Saída', 0);
INSERT INTO MovimentsType (idMovimentsType, name, isEntry) VALUES ('movtype-entry-extra-hours', 'Entrada horas extra', 1);
INSERT INTO MovimentsType (idMovimentsType, name, isEntry) VALUES ('movtype-exit-extra-hours', 'Saída horas extra', 0);
INSERT INTO MovimentsType (idMovimentsType, name, isEntry) VALUES ('movtype-task-start', 'Início de tarefa', 1);
INSERT INTO MovimentsType (idMovimentsType, name, isEntry) VALUES ('movtype-task-stop', 'Fim de tarefa', 0);
INSERT INTO Reasons (idReasons, code, name) VALUES ('reason-fault', 'F', 'Falta');
INSERT INTO Reasons (idReasons, code, name) VALUES ('reason-fault-fixed-schedule', 'FH', 'Falta de horário fixo');
INSERT INTO Reasons (idReasons, code, name) VALUES ('reason-late', 'A', 'Atraso');
INSERT INTO Schedules (idSchedules, name) VALUES ('schedule-default', 'Default');
INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour, minWorkHours) VALUES ('schedule-default-2', 'schedule-default', 2, '2001-01-01 09:00:00', '2001-01-01 18:00:00', '2001-01-01 08:00:00');
INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour, minWorkHours) VALUES ('schedule-default-3', 'schedule-default', 3, '2001-01-01 09:00:00', '2001-01-01 18:00:00', '2001-01-01 08:00:00');
INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour, minWorkHours) VALUES ('schedule-default-4', 'schedule-default', 4, '2001-01-01 09:00:00', '2001-01-01 18:00:00', '2001-01-01 08:00:00');
INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour, minWorkHours) VALUES ('schedule-default-5', 'schedule-default', 5, '2001-01-01 09:00:00', '2001-01-01 18:00:00', '2001-01-01 08:00:00');
INSERT INTO SchedulesLines (idSchedulesLines, idSchedules, weekDay, entryHour, exitHour, minWorkHours) VALUES ('schedule-default-6', 'schedule-default', 6, '2001-01-01 09:00:00', '2001-01-01 18:00:00', '2001-01-01 08:00:00');
INSERT INTO SchedulesBreaks (idSchedulesBreaks, idSchedules, exitHour, entryHour) VALUES ('schedule-default-break', 'schedule-default', '2001-01-01 13:00:00', '2001-01-01 14:00:00');

-- ---- alerts: alert types, alerts, employees' alerts, superiors and the employee records the alerts read ----

CREATE TABLE AlertTypes (
    idAlertType NVARCHAR PRIMARY KEY,
    name NVARCHAR
);

-- An alert: its type, limit (properties), recipients and templates. General alerts are stamped here
-- (lastProcess); employee alerts are stamped on EmployeesAlerts.
CREATE TABLE Alerts (
    idAlerts NVARCHAR PRIMARY KEY,
    idAlertType NVARCHAR,
    name NVARCHAR,
    properties NVARCHAR DEFAULT '',
    sendToEmployees BIT DEFAULT 0,
    sendToEmployeesSMS BIT DEFAULT 0,
    sendToSuperior BIT DEFAULT 0,
    sendToSuperiorSMS BIT DEFAULT 0,
    sendToSpecificEmail NVARCHAR DEFAULT '',
    sendToSpecificSMS NVARCHAR DEFAULT '',
    employeesSubjectTemplate NVARCHAR DEFAULT '',
    employeesBodyTemplate NVARCHAR DEFAULT '',
    superiorSubjectTemplate NVARCHAR DEFAULT '',
    superiorBodyTemplate NVARCHAR DEFAULT '',
    active BIT DEFAULT 1,
    lastProcess DATETIME
);

-- An alert given to an employee: when it is next processed (lastProcess) and, for the scheduled types,
-- when it is due (monthly on dayOfMonth, or on the weekdays of daysToRepeat 1=Sunday..7=Saturday, or on
-- date; at time H:M).
CREATE TABLE EmployeesAlerts (
    idEmployeesAlerts NVARCHAR PRIMARY KEY,
    idAlerts NVARCHAR,
    idEmployees NVARCHAR,
    lastProcess DATETIME,
    oneTimePerMonth BIT DEFAULT 0,
    dayOfMonth INT DEFAULT 1,
    repeat BIT DEFAULT 0,
    daysToRepeat NVARCHAR DEFAULT '',
    date DATETIME,
    time NVARCHAR DEFAULT ''
);

-- Superiors of an employee besides Employees.idSuperior.
CREATE TABLE EmployeesSuperiors (
    idEmployees NVARCHAR,
    idEmployeesSuperior NVARCHAR
);

CREATE TABLE EmployeesContracts (
    idEmployeesContracts NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    name NVARCHAR,
    startDate DATETIME,
    endDate DATETIME
);

CREATE TABLE EmployeesSkills (
    idEmployeesSkills NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    name NVARCHAR,
    dateBegin DATETIME,
    dateEnd DATETIME
);

CREATE TABLE EmployeesCareerFunction (
    idEmployeesCareerFunction NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    name NVARCHAR,
    startDate DATETIME,
    endDate DATETIME
);

CREATE TABLE AptitudeExams (
    idAptitudeExams NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    name NVARCHAR,
    examDate DATETIME,
    expirationDate DATETIME
);

CREATE TABLE EmployeesOperationalSkills (
    idEmployeesOperationalSkills NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    name NVARCHAR,
    dateBegin DATETIME,
    dateEnd DATETIME
);

CREATE TABLE EmployeesDocuments (
    idEmployeesDocuments NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    name NVARCHAR,
    expirationDate DATETIME
);

-- Access time zones: a device open on the weekdays of daysOfWeek (1=Sunday..7=Saturday) between
-- startHour and endHour; EmployeesTimeZones gives them to employees for a period (endDate empty: open).
CREATE TABLE TimeZones (
    idTimeZones NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    idDevices NVARCHAR,
    daysOfWeek NVARCHAR DEFAULT '1234567',
    startHour NVARCHAR DEFAULT '00:00',
    endHour NVARCHAR DEFAULT '23:59'
);

CREATE TABLE EmployeesTimeZones (
    idEmployeesTimeZones NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    idTimeZones NVARCHAR,
    startDate DATETIME,
    endDate DATETIME
);

INSERT INTO AlertTypes (idAlertType, name) VALUES
    ('alert-access-unauthorized-doors', 'AccessOnUnauthorizedDoors'),
    ('alert-annuity', 'Annuity'),
    ('alert-approve-absences', 'ApproveAbences'),
    ('alert-approve-moviments', 'ApproveMoviments'),
    ('alert-approve-vacations', 'ApproveVacations'),
    ('alert-approved-rejected-info', 'ApprovedRejectedInfo'),
    ('alert-birthday', 'Birthday'),
    ('alert-consecutive-faults', 'ConsecutiveFaults'),
    ('alert-consecutive-lates', 'ConsecutivesLates'),
    ('alert-day-extra-hours', 'DayExtraHours'),
    ('alert-documents-ending', 'DocumentsEnding'),
    ('alert-documents-not-filled', 'DocumentsNotFilled'),
    ('alert-vacations-faults', 'EmployeesVacationsFaults'),
    ('alert-fixed-schedule-failure', 'FixedScheduleFailure'),
    ('alert-home-years', 'HomeYears'),
    ('alert-immediate-late', 'ImmediateLate'),
    ('alert-immediate-missing-movements', 'ImmediateWhenMissingMovementsOnSchedule'),
    ('alert-immediate-outside-schedule', 'ImmediateWhenMovementsOutsideSchedule'),
    ('alert-info-of-schedule', 'InfoOfSchedule'),
    ('alert-late', 'Late'),
    ('alert-late-limit', 'LateLimite'),
    ('alert-mark-absences', 'MarkAbsences'),
    ('alert-mark-moviments', 'MarkMoviments'),
    ('alert-mark-vacations', 'MarkVacations'),
    ('alert-month-extra-hours', 'MonthExtraHours'),
    ('alert-month-faults', 'MonthFaults'),
    ('alert-month-late', 'MonthLate'),
    ('alert-monthly-payment', 'MonthlyPayment'),
    ('alert-task-movements-to-approve', 'MovementsTasksToBeApproved'),
    ('alert-movements-with-reasons', 'MovementsWithReasons'),
    ('alert-moviment-failure', 'MovimentFailure'),
    ('alert-moviment-missing', 'MovimentMissing'),
    ('alert-network-failure', 'NetworkFailure'),
    ('alert-package-hours-available', 'PackageHoursAvailable'),
    ('alert-reactivation', 'Reactivation'),
    ('alert-reports-available', 'ReportsAvailaible'),
    ('alert-schedule-failure', 'ScheduleFailure'),
    ('alert-temperature', 'Temperature'),
    ('alert-untrained-days', 'UntrainedDays'),
    ('alert-visitor-register', 'VisitorRegister'),
    ('alert-week-schedule-failure', 'WeekScheduleFailure'),
    ('alert-year-extra-hours', 'YearExtraHours'),
    ('alert-year-faults', 'YearFaults');

-- ---- terminals: punches read from the terminals, alarms on relays, tasks scheduled onto terminals, tasks ----

CREATE TABLE MovimentsFromDevice (
    idDevices NVARCHAR,
    dwEnrollNumber NVARCHAR,
    dwVerifyMode NVARCHAR,
    dwInOUTMode NVARCHAR,
    dwWorkCode NVARCHAR,
    dwDate DATETIME,
    doorID NVARCHAR,
    tnaEvent NVARCHAR,
    eventType NVARCHAR,
    imported BIT DEFAULT 0,
    description NVARCHAR,
    createdAt DATETIME,
    updatedAt DATETIME
);

CREATE TABLE Alarms (
    idAlarms NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    active BIT DEFAULT 1,
    repeat BIT DEFAULT 0,
    daysToRepeat NVARCHAR DEFAULT '',
    date DATETIME,
    time NVARCHAR,
    secondsToPlay INT DEFAULT 10,
    relay INT DEFAULT 1,
    allDevices BIT DEFAULT 0,
    devicesIds NVARCHAR DEFAULT '',
    createdAt DATETIME,
    updatedAt DATETIME
);

CREATE TABLE TaskManagement (
    idTaskManagement NVARCHAR PRIMARY KEY,
    code NVARCHAR,
    name NVARCHAR,
    card NVARCHAR DEFAULT '',
    idTaskManagementParent NVARCHAR,
    active BIT DEFAULT 1,
    finished BIT DEFAULT 0,
    createdAt DATETIME,
    updatedAt DATETIME
);

CREATE TABLE SchedulingTasks (
    idSchedulingTasks NVARCHAR PRIMARY KEY,
    idDevices NVARCHAR,
    startDate DATETIME,
    endDate DATETIME,
    mondayTasks NVARCHAR DEFAULT '',
    tuesdayTasks NVARCHAR DEFAULT '',
    wednesdayTasks NVARCHAR DEFAULT '',
    thursdayTasks NVARCHAR DEFAULT '',
    fridayTasks NVARCHAR DEFAULT '',
    saturdayTasks NVARCHAR DEFAULT '',
    sundayTasks NVARCHAR DEFAULT '',
    createdAt DATETIME
);

-- ---- SAP HR web service: employees' data changes, cities ----

CREATE TABLE Cities (
    idCity NVARCHAR PRIMARY KEY,
    name NVARCHAR
);

-- One row per changed field of an employee (name: the Employees column changed, e.g. address,
-- postalCode, city, nib, personalEmail); the SAP web-service job sends and then deletes them.
CREATE TABLE EmployeesDataChanged (
    idEmployeesDataChanged NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    name NVARCHAR,
    value NVARCHAR,
    oldValue NVARCHAR,
    approved BIT DEFAULT 0,
    createdAt DATETIME
);

INSERT INTO Cities (idCity, name) VALUES ('city-default', 'Default');

-- ---- sending: manual SMS and the replies to them ----

CREATE TABLE ManualSMS (
    idManualSMS NVARCHAR PRIMARY KEY,
    number NVARCHAR,
    message NVARCHAR,
    createdAt DATETIME,
    sendDate DATETIME,
    confirmationDate DATETIME,
    id INT
);

CREATE TABLE ManualSMSResponses (
    idManualSMSResponses NVARCHAR PRIMARY KEY,
    idManualSMS NVARCHAR,
    number NVARCHAR,
    message NVARCHAR,
    createdAt DATETIME
);

-- ---- ERP integration: task-management extras (sectors, units, zones, machines, task movements, ERP flags), cost centres, vacation summaries ----

ALTER TABLE TaskManagement ADD COLUMN idTaskManagementProfile NVARCHAR;
ALTER TABLE TaskManagement ADD COLUMN level INT DEFAULT 0;
ALTER TABLE TaskManagement ADD COLUMN idEmployees NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN idTaskManagementUnits NVARCHAR;
ALTER TABLE TaskManagement ADD COLUMN estimatedHours INT DEFAULT 0;
ALTER TABLE TaskManagement ADD COLUMN estimatedQuantity INT DEFAULT 0;
ALTER TABLE TaskManagement ADD COLUMN executedQuantity INT DEFAULT 0;
ALTER TABLE TaskManagement ADD COLUMN price FLOAT DEFAULT 0;
ALTER TABLE TaskManagement ADD COLUMN idCostCenter NVARCHAR;
ALTER TABLE TaskManagement ADD COLUMN description NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN notes NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN startDate DATETIME;
ALTER TABLE TaskManagement ADD COLUMN idClient NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN idMachine NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN codeAuxiliar NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN idEticadataEmployee NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN codSeccao NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN codExercicio NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN numDoc NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN tipoDoc NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN codSeccao_encomenda NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN codExercicio_encomenda NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN numDoc_encomenda NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN tipoDoc_encomenda NVARCHAR DEFAULT '';
ALTER TABLE TaskManagement ADD COLUMN sendedEticadata BIT DEFAULT 0;

-- The sectors a task (work sheet) passes through; codeEticadata is the ERP state of the task in
-- that sector. done / paused / updatedAt are kept by the product as the work goes on.
CREATE TABLE TaskManagementSectors (
    idTaskManagementSectors NVARCHAR PRIMARY KEY,
    idTaskManagement NVARCHAR,
    name NVARCHAR,
    position INT DEFAULT 0,
    codeEticadata NVARCHAR DEFAULT '',
    lastSector BIT DEFAULT 0,
    done BIT DEFAULT 0,
    paused BIT DEFAULT 0,
    updatedAt DATETIME
);

CREATE TABLE TaskManagementUnits (
    idTaskManagementUnits NVARCHAR PRIMARY KEY,
    name NVARCHAR
);

CREATE TABLE Machines (
    idMachines NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    costPerHour FLOAT DEFAULT 0
);

-- The time an employee (idEmployees) or a machine (idMachines) worked on a task in a sector.
CREATE TABLE TaskManagementMoviments (
    idTaskManagementMoviments NVARCHAR PRIMARY KEY,
    idTaskManagement NVARCHAR,
    idTaskManagementSectors NVARCHAR,
    idEmployees NVARCHAR,
    idMachines NVARCHAR,
    startDate DATETIME,
    endDate DATETIME,
    minutes FLOAT DEFAULT 0,
    createdAt DATETIME
);

CREATE TABLE Zones (
    idZones NVARCHAR PRIMARY KEY,
    name NVARCHAR,
    coordinates NVARCHAR,
    radius NVARCHAR,
    idEmployees NVARCHAR DEFAULT '',
    createdAt DATETIME
);

CREATE TABLE ZonesTaskManagement (
    idZones NVARCHAR,
    idTaskManagement NVARCHAR
);

-- An employee's vacation summary of a year: days due, days used, days left from earlier years.
CREATE TABLE VacationsResume (
    idVacationsResume NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    year INT,
    days FLOAT DEFAULT 0,
    used FLOAT DEFAULT 0,
    older FLOAT DEFAULT 0,
    code NVARCHAR DEFAULT '',
    notes NVARCHAR DEFAULT '',
    updatedAt DATETIME
);

ALTER TABLE CostCenters ADD COLUMN idCostCenterParent NVARCHAR DEFAULT '';
ALTER TABLE CostCenters ADD COLUMN description NVARCHAR DEFAULT '';
ALTER TABLE CostCenters ADD COLUMN notes NVARCHAR DEFAULT '';
ALTER TABLE Moviments ADD COLUMN sentToEticadata BIT DEFAULT 0;

INSERT INTO TaskManagementUnits (idTaskManagementUnits, name) VALUES ('taskunit-default', 'Padrão');

-- ---- SAP file interface: scales and their rules, employees' departments and scales, organisational data and structure ----
-- Employees are matched by their SAP number (Employees.rhEmployeeNumber), departments, schedules and scales by code.

ALTER TABLE Departments ADD COLUMN idDepartmentsParent NVARCHAR;
ALTER TABLE Schedules ADD COLUMN code NVARCHAR;

-- A scale: which schedule is worked on each weekday (ScalesRules, weekDay 1 = Sunday ... 7 = Saturday; no schedule: day off).
CREATE TABLE Scales (
    idScales NVARCHAR PRIMARY KEY,
    code NVARCHAR,
    name NVARCHAR
);

CREATE TABLE ScalesRules (
    idScalesRules NVARCHAR PRIMARY KEY,
    idScales NVARCHAR,
    weekDay INT,
    idSchedules NVARCHAR
);

CREATE TABLE EmployeesScales (
    idEmployeesScales NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    idScales NVARCHAR,
    startDate DATETIME,
    endDate DATETIME
);

-- The employee's departments by start date (the current one is also Employees.idDepartments).
CREATE TABLE EmployeesDepartments (
    idEmployeesDepartments NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    idDepartments NVARCHAR,
    startDate DATETIME
);

CREATE TABLE OrganizationalData (
    idOrganizationalData NVARCHAR PRIMARY KEY,
    rhEmployeeNumber NVARCHAR,
    company NVARCHAR,
    personnelArea NVARCHAR,
    personnelSubarea NVARCHAR,
    costCenter NVARCHAR,
    position NVARCHAR
);

CREATE TABLE OrganizationalStructure (
    idOrganizationalStructure NVARCHAR PRIMARY KEY,
    code NVARCHAR,
    name NVARCHAR,
    parentCode NVARCHAR,
    managerRhEmployeeNumber NVARCHAR
);

-- ---- general alerts and visitors: denied accesses, door names, temperature records, visitors ----

-- An access refused by a door controller, to an employee (idEmployees) or to a visitor (idVisitors);
-- doorID 1, 2... names the door through InbioDoors (0: the device as a whole).
CREATE TABLE MovimentsDenied (
    idMovimentsDenied NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    idVisitors NVARCHAR,
    idDevices NVARCHAR,
    doorID INT DEFAULT 0,
    date DATETIME
);

CREATE TABLE InbioDoors (
    idDevices NVARCHAR,
    doorID INT,
    doorName NVARCHAR
);

-- A temperature reading; type 1: above the limit (what the temperature alert reports), 0: normal.
CREATE TABLE TemperatureRecords (
    idTemperatureRecords NVARCHAR PRIMARY KEY,
    idDevices NVARCHAR,
    idEmployees NVARCHAR,
    temperature FLOAT,
    type INT DEFAULT 0,
    date DATETIME
);

CREATE TABLE Visitors (
    idVisitors NVARCHAR PRIMARY KEY,
    number INT,
    name NVARCHAR,
    company NVARCHAR DEFAULT '',
    email NVARCHAR DEFAULT '',
    mobile NVARCHAR DEFAULT '',
    dateBirth DATETIME,
    annuity DATETIME,
    monthlyPayment DATETIME,
    lastPayment DATETIME,
    active BIT DEFAULT 1,
    createdAt DATETIME
);

-- A visit registered for the visited employee (idEmployees), who is told once (notifiedAt).
CREATE TABLE VisitorsNotification (
    idVisitorsNotification NVARCHAR PRIMARY KEY,
    idVisitors NVARCHAR,
    idEmployees NVARCHAR,
    createdAt DATETIME,
    notifiedAt DATETIME
);

-- A visitor's accepted entry.
CREATE TABLE VisitorsMoviments (
    idVisitorsMoviments NVARCHAR PRIMARY KEY,
    idVisitors NVARCHAR,
    idDevices NVARCHAR,
    doorID INT DEFAULT 0,
    date DATETIME
);

-- An alert given to a visitor, with the schedule columns of EmployeesAlerts.
CREATE TABLE VisitorsAlerts (
    idVisitorsAlerts NVARCHAR PRIMARY KEY,
    idAlerts NVARCHAR,
    idVisitors NVARCHAR,
    lastProcess DATETIME,
    oneTimePerMonth BIT DEFAULT 0,
    dayOfMonth INT DEFAULT 1,
    repeat BIT DEFAULT 0,
    daysToRepeat NVARCHAR DEFAULT '',
    date DATETIME,
    time NVARCHAR DEFAULT ''
);

-- ---- payroll exports: Renova, Primavera, InfosMULTI ----
-- RFID cards of the employees; Renova writes the newest active one ('-1' counts as no card).
CREATE TABLE EmployeesRfidCards (
    idEmployeesRfidCards NVARCHAR PRIMARY KEY,
    idEmployees NVARCHAR,
    number NVARCHAR,
    active BIT DEFAULT 1,
    createdAt DATETIME
);

-- The entry/exit code Renova writes for each movement type (E entries, S exits). Renova writes the
-- device's code (Devices.code), InfosMULTI its number (Devices.number).
ALTER TABLE MovimentsType ADD COLUMN codeRenova NVARCHAR DEFAULT '';
UPDATE MovimentsType SET codeRenova = CASE WHEN isEntry = 1 THEN 'E' ELSE 'S' END;

-- ---- task management jobs: task punches turned into task movements ----

-- Set once processTaskMoviments has handled the task punch.
ALTER TABLE Moviments ADD COLUMN taskTreated BIT DEFAULT 0;
