using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// Client of the SGM REST API: collects the tasks worked in a period and sends them.
    /// </summary>
    public class SgmApi
    {
        private Logic _logic;
        private string _url;

        public SgmApi(Logic logic, string url)
        {
            _logic = logic;
            _url = url;
        }

        public DataTable GetTasksToExport(string idTaskManagement, DateTime startDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        public void ExportTasks(DataTable dtTasks)
        {
            throw new NotImplementedException();
        }
    }
}
