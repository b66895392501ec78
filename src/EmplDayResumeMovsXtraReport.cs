// Replaces the product's DevExpress report (XtraReport) "EmplDayResumeMovsXtraReport": DevExpress
// is commercial and not available here, so this class keeps the data it is given and writes the
// .xlsx with ClosedXML.
using System;
using System.Data;
using ClosedXML.Excel;
using time.track.logic;

namespace time.track
{
    /// <summary>
    /// The employees' day summary with movements, for a period, exported as an Excel workbook.
    /// </summary>
    public class EmplDayResumeMovsXtraReport
    {
        private Logic _logic;
        private DataTable _dtDescriptions;
        private DataTable _dtEmployees;
        private DateTime _startDate;
        private DateTime _endDate;
        private string _companyName;
        private string _title;

        public EmplDayResumeMovsXtraReport(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// Keeps the report's data: dtDescriptions, its lines (the days of logicReportGeneral,
        /// with idEmployees and a highlight flag), and dtEmployees, the employees in the order they
        /// are printed. showMovements, the product report's option to print each movement under its
        /// day, does not apply: the day's movements are a column of dtDescriptions.
        /// </summary>
        public void addData(DataTable dtDescriptions, DataTable dtEmployees, DateTime startDate, DateTime endDate, string companyName,
                            string title, bool showMovements)
        {
            _dtDescriptions = dtDescriptions;
            _dtEmployees = dtEmployees;
            _startDate = startDate;
            _endDate = endDate;
            _companyName = companyName;
            _title = title;
        }

        /// <summary>
        /// Writes one sheet: the company, the title and the period, then a header of the lines'
        /// column captions (idEmployees and highlight are not printed) and the lines of each
        /// employee in turn; highlighted lines get a coloured background.
        /// </summary>
        public void ExportToXlsx(string fileName)
        {
            using (XLWorkbook wb = new XLWorkbook())
            {
                IXLWorksheet ws = wb.Worksheets.Add("Relatório");
                ws.Cell(1, 1).SetValue(_companyName).Style.Font.Bold = true;
                ws.Cell(2, 1).SetValue(_title != "" ? _title : "Resumo diário com movimentos").Style.Font.Bold = true;
                ws.Cell(3, 1).SetValue("Período: " + _startDate.ToString("yyyy-MM-dd") + " a " + _endDate.ToString("yyyy-MM-dd"));

                int row = 5;
                int col = 1;
                foreach (DataColumn dc in _dtDescriptions.Columns)
                {
                    if (Printed(dc))
                    {
                        ws.Cell(row, col++).SetValue(dc.Caption).Style.Font.Bold = true;
                    }
                }

                string key = _dtDescriptions.Columns.Contains("idEmployees") && _dtEmployees.Columns.Contains("idEmployees") ? "idEmployees" : "number";
                foreach (DataRow employee in _dtEmployees.Rows)
                {
                    foreach (DataRow line in _dtDescriptions.Rows)
                    {
                        if (line[key].ToString() != employee[key].ToString())
                        {
                            continue;
                        }
                        row++;
                        col = 1;
                        foreach (DataColumn dc in _dtDescriptions.Columns)
                        {
                            if (Printed(dc))
                            {
                                IXLCell cell = ws.Cell(row, col++);
                                if (dc.DataType == typeof(string))
                                {
                                    cell.SetValue(line[dc].ToString()).SetDataType(XLDataType.Text);
                                }
                                else
                                {
                                    cell.Value = line[dc];
                                }
                            }
                        }
                        if (_dtDescriptions.Columns.Contains("highlight") && line["highlight"] != DBNull.Value && Convert.ToBoolean(line["highlight"]))
                        {
                            ws.Range(row, 1, row, col - 1).Style.Fill.BackgroundColor = XLColor.MistyRose;
                        }
                    }
                }
                ws.Columns().AdjustToContents();
                wb.SaveAs(fileName);
            }
        }

        private static bool Printed(DataColumn dc)
        {
            return dc.ColumnName != "idEmployees" && dc.ColumnName != "highlight";
        }
    }
}
