using System;
using System.Data;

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

        public DataTable getMovimentsByCreatedDate(string idEmployee, DateTime startDate)
        {
            throw new NotImplementedException();
        }

        public DataTable getMoviments(string idEmployee, DateTime dateBegin, DateTime dateEnd)
        {
            throw new NotImplementedException();
        }

        public void generateFileRenova(string fileName, DataTable dtMoviments)
        {
            throw new NotImplementedException();
        }
    }
}
