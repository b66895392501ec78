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
