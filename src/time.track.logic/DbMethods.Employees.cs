/*
 * Finds, writes and soft-deletes rows in Employees by employee number or id. The shorter
 * AddOrUpdateEmployee overload only forwards to the longer one, which looks the employee up
 * through GetEmployeeFromNumber and then either updates that row or inserts a new one. Both
 * statements share one parameter array. The joinDate argument decides which of joinDate or
 * dateBegin/dateEnd is written and which keeps its stored value. UpdateEmployeeRensanex and
 * delEmployee work on a single row by idEmployees, and delEmployee's soft delete hides the row
 * from later number lookups that leave out deleted employees.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using time.track.utils;

namespace time.track.logic
{
    /// <summary>
    /// Employees found by number, added or updated by the imports (the Excel import and the ERP
    /// employee import).
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>
        /// The employee (all columns) with that number, the service's own employee left out; with
        /// onlyActive only an active one, and deleted ones only with includeDeleted.
        /// </summary>
        public DataTable GetEmployeeFromNumber(int number, bool onlyActive, bool includeDeleted)
        {
            // The flags go in as parameters, so one statement covers every combination: onlyActive
            // false makes "@onlyActive = 0" true and lets inactive rows through. The
            // Oids.oidEmployee row is never returned. The ORDER BY puts non-deleted rows first
            // and, within them, the oldest createdAt first, so callers reading Rows[0] get that
            // row. For example, with includeDeleted, a deleted number 12 created earlier sorts
            // after a live number 12 created later.
            return Query(@"SELECT * FROM Employees
                WHERE number = @number AND idEmployees <> @oidEmployee AND (@onlyActive = 0 OR active = 1) AND (@includeDeleted = 1 OR deleted = 0)
                ORDER BY deleted, createdAt", P("@number", number), P("@oidEmployee", Oids.oidEmployee), P("@onlyActive", onlyActive), P("@includeDeleted", includeDeleted));
        }

        /// <summary>
        /// The Excel import's update: number, name and the validity (dateBegin from validFrom,
        /// dateEnd from cardValidUntil).
        /// </summary>
        public void UpdateEmployeeRensanex(int number, string name, DateTime cardValidUntil, DateTime validFrom, string idEmployees)
        {
            // The row is matched by idEmployees, not by number, so number itself is overwritten
            // here. updatedAt takes the local time from DateTime.Now.
            Execute("UPDATE Employees SET number = @number, name = @name, dateBegin = @dateBegin, dateEnd = @dateEnd, updatedAt = @now WHERE idEmployees = @idEmployees",
                P("@number", number), P("@name", name), P("@dateBegin", validFrom), P("@dateEnd", cardValidUntil), P("@now", DateTime.Now), P("@idEmployees", idEmployees));
        }

        /// <summary>
        /// The ERP import's call: as the overload below, without a second e-mail, admissionOnCompany
        /// as the joinDate (fiscalIncapacityBegin is not stored).
        /// </summary>
        public string AddOrUpdateEmployee(
            int number,
            string name,
            int taxTableIRS,
            int numberOfHolidays,
            DateTime fiscalIncapacityBegin,
            string idDepartment,
            string cellNumber,
            string nameEmergencyContact,
            DateTime birthDate,
            string idCityBirthPlace,
            string districtOfBirth,
            string idCountryBirthPlace,
            DateTime admissionOnCompany,
            string idNationality,
            string residenceAddress,
            string zipCode,
            string closeTo,
            string idCity,
            string idCountry,
            string phone,
            string mobilePhone,
            string email,
            string nifOfSpouse,
            string namesOfChilds,
            string numberOfDependentes,
            string photo,
            string irsOccupation,
            string irsEntityPayPoint,
            string ssType,
            string ssPalace,
            string ssDelegation,
            bool isActive,
            string contactEmail,
            string lastAlertSendDate,
            bool confirm,
            string idProfile,
            string password,
            string idAcademicDegree,
            string description,
            string shortName,
            int passwordType,
            string license,
            string cardNumber,
            string totalExtraHours,
            int useTimeBank,
            int postalCode,
            string bankAccount,
            string imagePath,
            int vacationsTypeCalc,
            int vacationsAlertDays,
            int vacationsAlertPeriod,
            string netBankAccount,
            int grossSalary,
            string socialSecurityContribPerc,
            int vacationsAllowSubsDiscountDaysPerc,
            string employeeFlexible,
            string employeeOnLeft,
            string reportSendEmail,
            string idPortCityOnEmployeeEstabelecement,
            bool ignoreUseLegalHolidaysTolerance,
            DateTime nextAdmissionDate,
            string navision,
            string fototag,
            bool ignoreAutomaticAssignExtraHours,
            bool alternateSuperior,
            int pisCredit,
            int pisDebit,
            int fiscalInscricao,
            bool isIregular,
            bool extraFlag1,
            string biometricOid,
            bool extraFlag2,
            bool alertOldAdmission,
            string personalEmail,
            string costCenter,
            string mobilePhone2,
            string acessToken,
            string accountNumber,
            string accountNumberDigit,
            string accessCardNumber,
            DateTime accessDateFrom,
            DateTime accessDateUntil,
            DateTime accessAuxDateFrom,
            DateTime accessAuxDateUntil,
            bool pppAuthorization,
            bool requireRegisterPPP,
            string mesId)
        {
            // Argument mapping: string.Empty fills the email2 slot, which the longer overload
            // never stores. fiscalIncapacityBegin fills the dateBegin slot and admissionOnCompany
            // fills dateEnd as well as joinDate. Because joinDate is then non-null, the longer
            // overload sends null for dateBegin and dateEnd, so neither of those two values
            // reaches the database.
            return AddOrUpdateEmployee(number, name, taxTableIRS, numberOfHolidays, fiscalIncapacityBegin, idDepartment, cellNumber, nameEmergencyContact, birthDate, idCityBirthPlace, districtOfBirth, idCountryBirthPlace, admissionOnCompany, idNationality, residenceAddress, zipCode, closeTo, idCity, idCountry, phone, mobilePhone, email, string.Empty, nifOfSpouse, namesOfChilds, numberOfDependentes, photo, irsOccupation, irsEntityPayPoint, ssType, ssPalace, ssDelegation, isActive, contactEmail, lastAlertSendDate, confirm, idProfile, password, idAcademicDegree, description, shortName, passwordType, license, cardNumber, totalExtraHours, useTimeBank, postalCode, bankAccount, imagePath, vacationsTypeCalc, vacationsAlertDays, vacationsAlertPeriod, netBankAccount, grossSalary, socialSecurityContribPerc, vacationsAllowSubsDiscountDaysPerc, employeeFlexible, employeeOnLeft, reportSendEmail, idPortCityOnEmployeeEstabelecement, ignoreUseLegalHolidaysTolerance, nextAdmissionDate, navision, fototag, ignoreAutomaticAssignExtraHours, alternateSuperior, pisCredit, pisDebit, fiscalInscricao, isIregular, extraFlag1, biometricOid, extraFlag2, alertOldAdmission, personalEmail, costCenter, mobilePhone2, acessToken, accountNumber, accountNumberDigit, accessCardNumber, accessDateFrom, accessDateUntil, accessAuxDateFrom, accessAuxDateUntil, pppAuthorization, requireRegisterPPP, mesId, admissionOnCompany);
        }

        /// <summary>
        /// The Excel import's call, also reached by the ERP's with its joinDate: adds the employee,
        /// or updates the one (not deleted) with that number, storing the arguments that have
        /// columns in Employees (phone, mobilePhone and email are the company ones; birthDate and
        /// joinDate are stored as yyyy-MM-dd text in dateBirth and joinDate). The validity
        /// (dateBegin, dateEnd) is stored only without a joinDate. Returns the employee's id, "-1"
        /// on failure.
        /// </summary>
        public string AddOrUpdateEmployee(
            int number,
            string name,
            int taxTableIRS,
            int numberOfHolidays,
            DateTime dateBegin,
            string idDepartment,
            string cellNumber,
            string nameEmergencyContact,
            DateTime birthDate,
            string idCityBirthPlace,
            string districtOfBirth,
            string idCountryBirthPlace,
            DateTime dateEnd,
            string idNationality,
            string residenceAddress,
            string zipCode,
            string closeTo,
            string idCity,
            string idCountry,
            string phone,
            string mobilePhone,
            string email,
            string email2,
            string nifOfSpouse,
            string namesOfChilds,
            string numberOfDependentes,
            string photo,
            string irsOccupation,
            string irsEntityPayPoint,
            string ssType,
            string ssPalace,
            string ssDelegation,
            bool isActive,
            string contactEmail,
            string lastAlertSendDate,
            bool confirm,
            string idProfile,
            string password,
            string idAcademicDegree,
            string description,
            string shortName,
            int passwordType,
            string license,
            string cardNumber,
            string totalExtraHours,
            int useTimeBank,
            int postalCode,
            string bankAccount,
            string imagePath,
            int vacationsTypeCalc,
            int vacationsAlertDays,
            int vacationsAlertPeriod,
            string netBankAccount,
            int grossSalary,
            string socialSecurityContribPerc,
            int vacationsAllowSubsDiscountDaysPerc,
            string employeeFlexible,
            string employeeOnLeft,
            string reportSendEmail,
            string idPortCityOnEmployeeEstabelecement,
            bool ignoreUseLegalHolidaysTolerance,
            DateTime nextAdmissionDate,
            string navision,
            string fototag,
            bool ignoreAutomaticAssignExtraHours,
            bool alternateSuperior,
            int pisCredit,
            int pisDebit,
            int fiscalInscricao,
            bool isIregular,
            bool extraFlag1,
            string biometricOid,
            bool extraFlag2,
            bool alertOldAdmission,
            string personalEmail,
            string costCenter,
            string mobilePhone2,
            string acessToken,
            string accountNumber,
            string accountNumberDigit,
            string accessCardNumber,
            DateTime accessDateFrom,
            DateTime accessDateUntil,
            DateTime accessAuxDateFrom,
            DateTime accessAuxDateUntil,
            bool pppAuthorization,
            bool requireRegisterPPP,
            string mesId,
            DateTime? joinDate = null)
        {
            // Every exception from the lookup or the writes is caught here and turned into the
            // "-1" return, so callers learn of a failure only by comparing the result with "-1".
            try
            {
                // onlyActive false and includeDeleted false: an inactive employee with this number
                // is still found and updated, with active set from isActive. A number held only by
                // deleted rows is not found, so a new row with a new id is inserted beside them.
                DataTable dtEmployee = GetEmployeeFromNumber(number, false, false);
                bool exists = dtEmployee.Rows.Count > 0;
                // An existing match keeps its id, taken from Rows[0], the oldest non-deleted row
                // by the lookup's ordering. A new employee gets a fresh GUID string here, before
                // the insert, and that same string is returned.
                string idEmployees = exists ? dtEmployee.Rows[0]["idEmployees"].ToString() : Guid.NewGuid().ToString();
                // Shared by the UPDATE and the INSERT. numberOfDependentes is parsed with
                // int.TryParse, so "2" is stored as 2 and any non-numeric text, e.g. "two" or "",
                // as 0. birthDate and joinDate are formatted as yyyy-MM-dd text, e.g.
                // "1985-03-07". dateBegin and dateEnd get null whenever joinDate is given, and
                // joinDate's parameter is null when it is not.
                SqlParameter[] values =
                {
                    P("@number", number), P("@name", name), P("@shortName", shortName), P("@active", isActive),
                    P("@idDepartments", idDepartment), P("@idCostCenters", costCenter), P("@idCity", idCity), P("@idCountry", idCountry),
                    P("@idNationality", idNationality), P("@idProfile", idProfile), P("@dateBirth", birthDate.ToString("yyyy-MM-dd")),
                    P("@joinDate", joinDate?.ToString("yyyy-MM-dd")),
                    P("@dateBegin", joinDate == null ? dateBegin : (DateTime?)null), P("@dateEnd", joinDate == null ? dateEnd : (DateTime?)null), P("@address", residenceAddress), P("@postalCode", zipCode),
                    P("@companyPhone", phone), P("@companyMobilePhone", mobilePhone), P("@companyEmail", email), P("@personalEmail", personalEmail),
                    P("@dependenceNumber", int.TryParse(numberOfDependentes, out int dependents) ? dependents : 0), P("@cardNumber", cardNumber),
                    P("@ignoreHolidays", ignoreUseLegalHolidaysTolerance), P("@ignoreExtraHours", ignoreAutomaticAssignExtraHours), P("@now", DateTime.Now),
                    P("@idEmployees", idEmployees)
                };

                // exists comes from the number lookup above, and idEmployees is the row found
                // there or the new GUID.
                if (exists)
                {
                    // number is not in the SET list, since the row was found by it, and deleted is
                    // left as is. The COALESCE wraps make a null parameter keep the stored value.
                    // With a joinDate, dateBegin and dateEnd stay unchanged; without one, joinDate
                    // stays unchanged. All other listed columns are overwritten with whatever was
                    // passed, empty strings included.
                    Execute(@"UPDATE Employees SET name = @name, shortName = @shortName, active = @active, idDepartments = @idDepartments,
                        idCostCenters = @idCostCenters, idCity = @idCity, idCountry = @idCountry, idNationality = @idNationality, idProfile = @idProfile,
                        dateBirth = @dateBirth, joinDate = COALESCE(@joinDate, joinDate),
                        dateBegin = COALESCE(@dateBegin, dateBegin), dateEnd = COALESCE(@dateEnd, dateEnd), address = @address, postalCode = @postalCode, companyPhone = @companyPhone,
                        companyMobilePhone = @companyMobilePhone, companyEmail = @companyEmail, personalEmail = @personalEmail,
                        dependenceNumber = @dependenceNumber, cardNumber = @cardNumber, ignoreHolidays = @ignoreHolidays,
                        ignoreExtraHours = @ignoreExtraHours, updatedAt = @now
                        WHERE idEmployees = @idEmployees", values);
                }
                else
                {
                    // New rows are always written with deleted = 0 and with createdAt equal to
                    // updatedAt (the same @now). Columns whose parameter is null here (joinDate
                    // without a joinDate argument, or dateBegin/dateEnd with one) receive that
                    // null value.
                    Execute(@"INSERT INTO Employees (idEmployees, number, name, shortName, active, deleted, idDepartments, idCostCenters, idCity,
                        idCountry, idNationality, idProfile, dateBirth, joinDate, dateBegin, dateEnd, address, postalCode, companyPhone, companyMobilePhone, companyEmail,
                        personalEmail, dependenceNumber, cardNumber, ignoreHolidays, ignoreExtraHours, createdAt, updatedAt)
                        VALUES (@idEmployees, @number, @name, @shortName, @active, 0, @idDepartments, @idCostCenters, @idCity,
                        @idCountry, @idNationality, @idProfile, @dateBirth, @joinDate, @dateBegin, @dateEnd, @address, @postalCode, @companyPhone, @companyMobilePhone, @companyEmail,
                        @personalEmail, @dependenceNumber, @cardNumber, @ignoreHolidays, @ignoreExtraHours, @now, @now)", values);
                }
                // The same id is returned for an insert or an update. The row counts from Execute
                // are not checked at this point.
                return idEmployees;
            }
            catch (Exception ex)
            {
                // The log text carries the employee number and the message, and the exception
                // object is passed along with it. Nothing is rethrown.
                Shared.Log.Error("AddOrUpdateEmployee " + number + ": " + ex.Message, ex);
                return "-1";
            }
        }

        /// <summary>Marks the employee deleted (the caller removes them from the terminals); whether a row changed.</summary>
        public bool delEmployee(string idEmployee, bool deleteFromDevices)
        {
            // A soft delete: the row stays, with deleted = 1 and active = 0. GetEmployeeFromNumber
            // without includeDeleted then no longer returns it, so a later AddOrUpdateEmployee
            // with the same number inserts a new row. The result is false when no row has that id.
            return Execute("UPDATE Employees SET deleted = 1, active = 0, updatedAt = @updatedAt WHERE idEmployees = @idEmployees",
                P("@updatedAt", DateTime.Now), P("@idEmployees", idEmployee)) > 0;
        }
    }
}
