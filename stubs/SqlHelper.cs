// Stand-in for Microsoft.ApplicationBlocks.Data.SqlHelper (the Data Access Application Block) and
// the SQL Server behind it, which are not available here. For now only the overloads the code
// calls are declared; a later issue runs them on SQLite (see DESIGN.md).
using System;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    public static class SqlHelper
    {
        /// <summary>
        /// Runs commandText on the database of connection and returns its result sets.
        /// </summary>
        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText)
        {
            throw new NotImplementedException();
        }
    }
}
