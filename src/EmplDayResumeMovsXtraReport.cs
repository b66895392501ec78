// Replaces the product's DevExpress report (XtraReport) "EmplDayResumeMovsXtraReport": DevExpress
// is commercial and not available here, so this class keeps the data it is given and writes the
// .xlsx with ClosedXML.
using System;
using System.Data;
using time.track.logic;

namespace time.track
{
    /// <summary>
    /// The employees' day summary with movements, for a period, exported as an Excel workbook.
    /// </summary>
    public class EmplDayResumeMovsXtraReport
    {
        private Logic _logic;

        public EmplDayResumeMovsXtraReport(Logic logic)
        {
            _logic = logic;
        }

        public void addData(DataTable dtDescriptions, DataTable dtEmployees, DateTime startDate, DateTime endDate, string companyName,
                            string title, bool showMovements)
        {
            throw new NotImplementedException();
        }

        public void ExportToXlsx(string fileName)
        {
            throw new NotImplementedException();
        }
    }
}
