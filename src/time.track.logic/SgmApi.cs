using System;
using System.Data;
using Newtonsoft.Json;
using RestSharp;
using time.track.utils;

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

        /// <summary>
        /// The tasks worked between startDate and endDate (only idTaskManagement's when given):
        /// one row per time an employee or a machine worked on a task.
        /// </summary>
        public DataTable GetTasksToExport(string idTaskManagement, DateTime startDate, DateTime endDate)
        {
            return _logic.DbMethods.GetTaskManagementMovimentsFromInterval(idTaskManagement ?? "", startDate, endDate);
        }

        /// <summary>POSTs the rows to the SGM API as a JSON array and logs its answer.</summary>
        public void ExportTasks(DataTable dtTasks)
        {
            var client = new RestClient(_url);
            var request = new RestRequest(Method.POST);
            request.AddParameter("application/json; charset=UTF-8", JsonConvert.SerializeObject(dtTasks), ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            if (response.IsSuccessful)
            {
                Shared.Log.Info((_logic.UseCloud ? _logic.ClientId : "") + " SGM export of " + dtTasks.Rows.Count + " task times: " + response.Content);
            }
            else
            {
                Shared.Log.Error((_logic.UseCloud ? _logic.ClientId : "") + " SGM export of " + dtTasks.Rows.Count + " task times failed: " + (int)response.StatusCode + " "
                                 + response.Content + " " + response.ErrorMessage, response.ErrorException);
            }
        }
    }
}
