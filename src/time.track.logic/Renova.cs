using System;
using System.Data;
using System.IO;
using System.Text;

namespace time.track.logic
{
    /// <summary>
    /// Renova export: the employees' movements and the fixed-width movements file.
    /// </summary>
    public class Renova
    {
        private Logic _logic;

        public Renova(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>The employee's movements created from startDate on (codeDevice, movimentTypeRenova, date).</summary>
        public DataTable getMovimentsByCreatedDate(string idEmployee, DateTime startDate)
        {
            return _logic.DbMethods.GetEmployeeMoviments(idEmployee, startDate, null, true, false);
        }

        /// <summary>The employee's movements dated from dateBegin to dateEnd (codeDevice, movimentTypeRenova, date).</summary>
        public DataTable getMoviments(string idEmployee, DateTime dateBegin, DateTime dateEnd)
        {
            return _logic.DbMethods.GetEmployeeMoviments(idEmployee, dateBegin, dateEnd, false, false);
        }

        /// <summary>
        /// Writes one line per row, fields side by side without separators: device (3 characters,
        /// left-padded with zeros), card (12 digits), entryExit (1 character), date (yyMMdd), time
        /// (HHmmss). An existing file is replaced.
        /// </summary>
        public void generateFileRenova(string fileName, DataTable dtMoviments)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in dtMoviments.Rows)
            {
                sb.Append(row["device"].ToString().PadLeft(3, '0'));
                sb.Append(row["card"].ToString());
                sb.Append(row["entryExit"].ToString().PadRight(1));
                sb.Append(row["date"].ToString());
                sb.AppendLine(row["time"].ToString());
            }
            File.WriteAllText(fileName, sb.ToString());
        }
    }
}
