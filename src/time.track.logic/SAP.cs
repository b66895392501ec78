using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// SAP integration through files: the export queries and file writers (out folder) and the
    /// import readers and loaders (in folder).
    /// </summary>
    public class SAP
    {
        private Logic _logic;

        public SAP(Logic logic)
        {
            _logic = logic;
        }

        public DataTable getAbsences(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getAbsencesAO(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getExtraHours(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getExtraHoursAO(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getMovimentsAll(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getMovimentsByCreatedDate(string idEmployee, DateTime start)
        {
            throw new NotImplementedException();
        }

        public DataTable getMoviments(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getChangeScale(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public DataTable getChangeSchedule(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getIDs(string idEmployee)
        {
            throw new NotImplementedException();
        }

        public DataTable getNightWork(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getPresences(string idEmployee, DateTime start, DateTime stop)
        {
            throw new NotImplementedException();
        }

        public DataTable getVacations(string idEmployee, int year)
        {
            throw new NotImplementedException();
        }

        public void generateFileAbsences(string fileName, DataTable dtAbsences)
        {
            throw new NotImplementedException();
        }

        public void generateFileAbsencesAO(string fileName, DataTable dtAbsences)
        {
            throw new NotImplementedException();
        }

        public void generateFileExtraHours(string fileName, DataTable dtExtraHours)
        {
            throw new NotImplementedException();
        }

        public void generateFileMoviments(string fileName, DataTable dtMoviments)
        {
            throw new NotImplementedException();
        }

        public void generateFileChangeScale(string fileName, DataTable dtChangeScale)
        {
            throw new NotImplementedException();
        }

        public void generateFileChangeSchedule(string fileName, DataTable dtChangeSchedule)
        {
            throw new NotImplementedException();
        }

        public void generateFileIDs(string fileName, DataTable dtIDs)
        {
            throw new NotImplementedException();
        }

        public void generateFileNightWork(string fileName, DataTable dtNightWork)
        {
            throw new NotImplementedException();
        }

        public void generateFilePresences(string fileName, DataTable dtPresences)
        {
            throw new NotImplementedException();
        }

        public void generateFileVacations(string fileName, DataTable dtVacations)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileEmployeesAO(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableEmployeesAO(DataTable dtEmployees, bool deleteMissing)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileHierarchiesAO(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableHierarchiesAO(DataTable dtHierarchies, bool deleteMissing)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileEmployees(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableEmployees(DataTable dtEmployees, bool deleteMissing)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileEmployeesDepartment(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableEmployeesDepartment(DataTable dtEmployeesDepartment)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileEmployeesScales(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableEmployeesScales(DataTable dtEmployeesScales)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileDepartments(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableDepartments(DataTable dtDepartments)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileSchedules(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableSchedules(DataTable dtSchedules)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileScales(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableScales(DataTable dtScales)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileOrganizationalData(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableOrganizationalData(DataTable dtOrganizationalData, bool deleteMissing)
        {
            throw new NotImplementedException();
        }

        public DataTable importFileOrganizationalStructure(string fileName)
        {
            throw new NotImplementedException();
        }

        public int importDataTableOrganizationalStructure(DataTable dtOrganizationalStructure, bool deleteMissing)
        {
            throw new NotImplementedException();
        }
    }
}
