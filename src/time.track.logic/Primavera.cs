using System;
using System.Data;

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

        public void generateFile(DataTable dtData, string fileName, string folderLocation, string separator)
        {
            throw new NotImplementedException();
        }
    }
}
