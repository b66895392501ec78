// Stand-in for the AsDataSet() extension of the ExcelDataReader.DataSet package, which is not
// available here (ExcelDataReader itself is referenced). Each sheet becomes a DataTable named
// after the sheet, with untyped columns Column0..ColumnN-1 and one row per sheet row.
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// Reads every sheet of reader, from the first, into a DataSet.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader reader)
        {
            DataSet dataSet = new DataSet();
            reader.Reset();
            do
            {
                DataTable table = new DataTable(reader.Name);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add("Column" + i, typeof(object));
                }

                while (reader.Read())
                {
                    // Some formats report a wider row later in the sheet.
                    while (table.Columns.Count < reader.FieldCount)
                    {
                        table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                    }

                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        row[i] = value ?? System.DBNull.Value;
                    }
                    table.Rows.Add(row);
                }

                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());

            return dataSet;
        }
    }
}
