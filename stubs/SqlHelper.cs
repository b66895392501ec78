// Stand-in for the Microsoft Data Access Application Block (SqlHelper) and for the SQL Server
// behind it, which are not available here. "Data Source=<folder>;Initial Catalog=<name>" opens
// the SQLite file <folder>/<name>.db. It accepts the T-SQL that the service sends: a leading
// SET DATEFORMAT ymd (dropped), "if not exists (select ...) INSERT INTO t (...) VALUES (...)"
// (run as INSERT ... SELECT ... WHERE NOT EXISTS), [bracketed] names and BACKUP DATABASE ... TO
// DISK = '<file>' or @file (run as VACUUM INTO, backslashes as '/'). DateTime parameters are stored as yyyy-MM-dd HH:mm:ss.
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Microsoft.ApplicationBlocks.Data
{
    public static class SqlHelper
    {
        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText)
        {
            // Only the connection string is used: the command runs on a new SQLite connection, not
            // on the passed connection as in the Application Block.
            return ExecuteDataset(connection.ConnectionString, commandType, commandText);
        }

        /// <summary>
        /// commandType is ignored here and in ExecuteNonQuery, so the text always runs as SQL; the
        /// Application Block runs a stored procedure when it is StoredProcedure.
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqliteConnection connection = Open(connectionString))
            using (SqliteCommand command = CreateCommand(connection, commandText, commandParameters))
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqliteConnection connection = Open(connectionString))
            using (SqliteCommand command = CreateCommand(connection, commandText, commandParameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        static SqliteConnection Open(string connectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            string file = Path.Combine(builder.DataSource.Trim(), builder.InitialCatalog.Trim() + ".db");
            if (!File.Exists(file))
            {
                // A missing file throws FileNotFoundException here, where SqlClient reports a
                // failed connection as a SqlException.
                throw new FileNotFoundException("Database not found: " + file);
            }
            SqliteConnection connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            return connection;
        }

        static SqliteCommand CreateCommand(SqliteConnection connection, string commandText, SqlParameter[] commandParameters)
        {
            SqliteCommand command = new SqliteCommand(Translate(commandText), connection);
            if (commandParameters != null)
            {
                foreach (SqlParameter p in commandParameters)
                {
                    object value = p.Value ?? DBNull.Value;
                    if (value is DateTime)
                    {
                        value = time.track.logic.Utils.DateTimeToString((DateTime)value);
                    }
                    command.Parameters.Add(new SqliteParameter(p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName, value));
                }
            }
            return command;
        }

        /// <summary>The T-SQL forms the service sends, in SQLite's words.</summary>
        public static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"^\s*SET\s+DATEFORMAT\s+ymd\s*;?", "", RegexOptions.IgnoreCase);
            Match backup = Regex.Match(sql, @"^\s*BACKUP\s+DATABASE\s+\S+\s+TO\s+DISK\s*=\s*('[^']*'|@\w+)", RegexOptions.IgnoreCase);
            if (backup.Success)
            {
                return "VACUUM INTO replace(" + backup.Groups[1].Value + ", char(92), '/')";
            }
            StringBuilder result = new StringBuilder();
            int position = 0;
            Regex ifNotExists = new Regex(@"\bif\s+not\s+exists\s*\(", RegexOptions.IgnoreCase);
            Regex insert = new Regex(@"\G\s*INSERT\s+INTO\s+([^\s(]+)\s*(\([^)]*\))\s*VALUES\s*\(", RegexOptions.IgnoreCase);
            for (Match m = ifNotExists.Match(sql, position); m.Success; m = ifNotExists.Match(sql, position))
            {
                int selectEnd = Closing(sql, m.Index + m.Length);
                Match ins = insert.Match(sql, selectEnd + 1);
                if (!ins.Success)
                {
                    break;
                }
                int valuesEnd = Closing(sql, ins.Index + ins.Length);
                result.Append(sql, position, m.Index - position);
                result.Append("INSERT INTO ").Append(ins.Groups[1].Value).Append(' ').Append(ins.Groups[2].Value)
                    .Append(" SELECT ").Append(sql, ins.Index + ins.Length, valuesEnd - ins.Index - ins.Length)
                    .Append(" WHERE NOT EXISTS (").Append(sql, m.Index + m.Length, selectEnd - m.Index - m.Length).Append(')');
                position = valuesEnd + 1;
            }
            result.Append(sql, position, sql.Length - position);
            return result.ToString();
        }

        /// <summary>The index of the ')' closing the '(' just before start, skipping quoted text.</summary>
        static int Closing(string sql, int start)
        {
            int depth = 1;
            bool quoted = false;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')' && --depth == 0)
                {
                    return i;
                }
            }
            throw new ArgumentException("Unbalanced parentheses in: " + sql);
        }
    }
}
