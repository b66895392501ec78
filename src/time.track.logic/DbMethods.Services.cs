using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// Scheduled services (CloudService), their queue of tasks (CloudServiceTask) and the backup.
    /// </summary>
    public partial class DbMethods
    {
        public DataTable getAllServiceEnabled()
        {
            return Query("SELECT * FROM CloudService WHERE active = 1");
        }

        public void AddServiceTask(string idCloudService)
        {
            Execute("INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, createdAt) VALUES (@id, @idCloudService, @createdAt)",
                P("@id", Guid.NewGuid().ToString()), P("@idCloudService", idCloudService), P("@createdAt", DateTime.Now));
        }

        /// <summary>The queued tasks with their service's columns, oldest first.</summary>
        public DataTable getAllServiceTask()
        {
            return Query(@"SELECT s.*, t.idCloudServiceTask, t.createdAt AS taskCreatedAt FROM CloudServiceTask t
                INNER JOIN CloudService s ON s.idCloudService = t.idCloudService ORDER BY t.createdAt");
        }

        /// <summary>The task leaves the queue; its service keeps the time and result of its last run.</summary>
        public void deleteServiceTask(string idCloudServiceTask, bool success)
        {
            Execute(@"UPDATE CloudService SET lastRun = @lastRun, lastRunSuccess = @success
                WHERE idCloudService IN (SELECT idCloudService FROM CloudServiceTask WHERE idCloudServiceTask = @id)",
                P("@lastRun", DateTime.Now), P("@success", success), P("@id", idCloudServiceTask));
            Execute("DELETE FROM CloudServiceTask WHERE idCloudServiceTask = @id", P("@id", idCloudServiceTask));
        }

        /// <summary>The employees chosen for a service, with the columns of getAllEmployeesDetails.</summary>
        public DataTable GetCloudServiceEmployees(string idCloudService)
        {
            return Query(EmployeesDetailsSelect + " INNER JOIN CloudServiceEmployees ce ON ce.idEmployees = e.idEmployees WHERE ce.idCloudService = @idCloudService ORDER BY e.number",
                P("@idCloudService", idCloudService));
        }

        /// <summary>Backs the database up into a file; ≥ 0 on success, -1 on error.</summary>
        public int BackupDB(string backupFullNameFile, string databaseName)
        {
            try
            {
                return Math.Max(0, Execute("BACKUP DATABASE @database TO DISK = @file", P("@database", databaseName), P("@file", backupFullNameFile)));
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error("BackupDB: " + ex.Message, ex);
                return -1;
            }
        }
    }
}
