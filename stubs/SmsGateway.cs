// Stand-in for the SMS gateway (the operator's service that sends the SMS, reports their
// delivery and receives the replies), which is not available here. No SMS leaves this machine:
// the gateway's messages lie in the SQLite file sms.db beside the exe, made on first use:
//   MessagesOut  id, number, message, client, createdAt, dateSend  - one row per SMS handed to
//                the gateway; dateSend stays NULL until the delivery is reported (a run sets it,
//                as the operator would: UPDATE MessagesOut SET dateSend = '...' WHERE id = ...)
//   MessagesIn   id, number, message, createdAt, dateProcessed, client - the replies received
//                (a run puts them in with dateProcessed NULL; the service marks them processed)
// Dates are text yyyy-MM-dd HH:mm:ss.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;
using time.track.logic;

namespace SmsGateway
{
    public static class Gateway
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly object fileLock = new object();

        /// <summary>sms.db beside the exe.</summary>
        public static string FilePath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sms.db");
            }
        }

        /// <summary>
        /// Accepts an SMS for the number and returns its id in the gateway. An empty number is
        /// refused (ArgumentException).
        /// </summary>
        public static int Send(string number, string message, string client)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentException("The gateway refuses an SMS without a number");
            }
            DataTable table = Run("INSERT INTO MessagesOut (number, message, client, createdAt) VALUES (@number, @message, @client, @createdAt); SELECT last_insert_rowid();",
                "@number", number.Trim(), "@message", message, "@client", client, "@createdAt", DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture));
            return Convert.ToInt32(table.Rows[0][0]);
        }

        /// <summary>The SMS of that id; dateSend is null until its delivery is reported (or when there is no such SMS).</summary>
        public static Utils.messageOut GetMessageOut(int id)
        {
            DataTable table = Run("SELECT dateSend FROM MessagesOut WHERE id = @id", "@id", id);
            Utils.messageOut message = new Utils.messageOut();
            if (table.Rows.Count > 0)
            {
                message.dateSend = ToDate(table.Rows[0]["dateSend"]);
            }
            return message;
        }

        /// <summary>The received SMS not yet processed, oldest first.</summary>
        public static List<Utils.messageIn> GetMessagesIn()
        {
            List<Utils.messageIn> messages = new List<Utils.messageIn>();
            foreach (DataRow row in Run("SELECT id, number, message, createdAt, client FROM MessagesIn WHERE dateProcessed IS NULL ORDER BY createdAt, id").Rows)
            {
                messages.Add(new Utils.messageIn
                {
                    id = Convert.ToInt32(row["id"]),
                    number = row["number"].ToString(),
                    message = row["message"].ToString(),
                    createdAt = ToDate(row["createdAt"]),
                    client = row["client"].ToString()
                });
            }
            return messages;
        }

        /// <summary>Stores the received SMS's dateProcessed and client.</summary>
        public static void UpdateMessageIn(Utils.messageIn message)
        {
            Run("UPDATE MessagesIn SET dateProcessed = @dateProcessed, client = @client WHERE id = @id",
                "@dateProcessed", message.dateProcessed.HasValue ? message.dateProcessed.Value.ToString(DateFormat, CultureInfo.InvariantCulture) : null,
                "@client", message.client, "@id", message.id);
        }

        static DateTime? ToDate(object value)
        {
            if (value == null || value == DBNull.Value || value.ToString() == "")
            {
                return null;
            }
            return DateTime.ParseExact(value.ToString(), DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>Runs the SQL on sms.db (made when missing) with name/value pairs; its result rows.</summary>
        static DataTable Run(string sql, params object[] parameters)
        {
            lock (fileLock)
            {
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + FilePath))
                {
                    connection.Open();
                    using (SqliteCommand create = new SqliteCommand(@"CREATE TABLE IF NOT EXISTS MessagesOut (id INTEGER PRIMARY KEY AUTOINCREMENT, number TEXT, message TEXT, client TEXT, createdAt TEXT, dateSend TEXT);
                        CREATE TABLE IF NOT EXISTS MessagesIn (id INTEGER PRIMARY KEY AUTOINCREMENT, number TEXT, message TEXT, createdAt TEXT, dateProcessed TEXT, client TEXT);", connection))
                    {
                        create.ExecuteNonQuery();
                    }
                    using (SqliteCommand command = new SqliteCommand(sql, connection))
                    using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
                    {
                        for (int i = 0; i + 1 < parameters.Length; i += 2)
                        {
                            command.Parameters.Add(new SqliteParameter((string)parameters[i], parameters[i + 1] ?? DBNull.Value));
                        }
                        DataTable table = new DataTable();
                        adapter.Fill(table);
                        return table;
                    }
                }
            }
        }
    }
}
