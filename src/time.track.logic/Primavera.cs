using System;
using System.Data;
using System.IO;
using System.Text;

namespace time.track.logic
{
    /// <summary>
    /// Primavera export: writes the prepared rows to the Primavera import file.
    /// </summary>
    public class Primavera
    {
        private Logic _logic;

        public Primavera(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// Writes folderLocation\fileName (Primavera.txt when no name is set): one line per row, its
        /// columns in order joined by separator (";" when empty). An existing file is replaced.
        /// </summary>
        public void generateFile(DataTable dtData, string fileName, string folderLocation, string separator)
        {
            if (separator == "")
                separator = ";";
            if (fileName == "")
                fileName = "Primavera.txt";
            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in dtData.Rows)
            {
                sb.AppendLine(string.Join(separator, row.ItemArray));
            }
            File.WriteAllText(folderLocation + "\\" + fileName, sb.ToString());
        }
    }
}
