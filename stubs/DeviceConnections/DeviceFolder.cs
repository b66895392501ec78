// Part of the terminal stand-in (see DeviceConnection.cs): the memory of one terminal. The real
// terminals keep their punches, users, work codes and clock inside the device; this stand-in
// keeps them in the folder devices/<idDevices>/ beside the exe:
//   log.csv       punches, one a line: enroll;yyyy-MM-dd HH:mm:ss;verifyMode;inOutMode;workCode;
//                 doorID;tnaEvent;eventType (a run drops them in; lines that are not punches,
//                 such as a header, are kept and ignored; missing trailing fields read as 0)
//   users.csv     enroll;name;password;privilege;enabled(1/0);card;extra1;extra2
//   workcodes.csv code;name
//   clock.txt     the time the terminal's clock was last set to (yyyy-MM-dd HH:mm:ss)
//   relay.log     one line per relay opening: yyyy-MM-dd HH:mm:ss;relay;seconds
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace SuportedDevices
{
    public class DeviceFolder
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly object fileLock = new object();

        public DeviceFolder(string idDevice)
        {
            FolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices", idDevice);
        }

        /// <summary>
        /// devices/&lt;idDevices&gt;/ beside the exe.
        /// </summary>
        public string FolderPath { get; }

        /// <summary>
        /// The terminal is reachable when its folder exists.
        /// </summary>
        public bool Exists
        {
            get
            {
                return Directory.Exists(FolderPath);
            }
        }

        /// <summary>
        /// The punches of log.csv, all of them or, with isRange, those from fromTime to toTime
        /// (both included). Columns dwEnrollNumber, dwVerifyMode, dwInOUTMode, dwWorkCode, doorID,
        /// tnaEvent, eventType (text) and dwDate (DateTime).
        /// </summary>
        public DataTable ReadLog(bool isRange, DateTime fromTime, DateTime toTime)
        {
            DataTable table = NewLogTable();
            foreach (string line in ReadLines("log.csv"))
            {
                string[] fields;
                DateTime date;
                if (!TryParsePunch(line, out fields, out date))
                {
                    continue;
                }
                if (isRange && (date < fromTime || date > toTime))
                {
                    continue;
                }

                DataRow row = table.NewRow();
                row["dwEnrollNumber"] = fields[0];
                row["dwDate"] = date;
                row["dwVerifyMode"] = Field(fields, 2);
                row["dwInOUTMode"] = Field(fields, 3);
                row["dwWorkCode"] = Field(fields, 4);
                row["doorID"] = Field(fields, 5);
                row["tnaEvent"] = Field(fields, 6);
                row["eventType"] = Field(fields, 7);
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// An empty table of punches, with the columns of ReadLog.
        /// </summary>
        public static DataTable NewLogTable()
        {
            DataTable table = new DataTable("GeneralLogData");
            table.Columns.Add("dwEnrollNumber", typeof(string));
            table.Columns.Add("dwVerifyMode", typeof(string));
            table.Columns.Add("dwInOUTMode", typeof(string));
            table.Columns.Add("dwWorkCode", typeof(string));
            table.Columns.Add("dwDate", typeof(DateTime));
            table.Columns.Add("doorID", typeof(string));
            table.Columns.Add("tnaEvent", typeof(string));
            table.Columns.Add("eventType", typeof(string));
            return table;
        }

        /// <summary>
        /// The number of punches in log.csv.
        /// </summary>
        public int CountLog()
        {
            int count = 0;
            foreach (string line in ReadLines("log.csv"))
            {
                string[] fields;
                DateTime date;
                if (TryParsePunch(line, out fields, out date))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Removes from log.csv all punches or, with isRange, those from fromTime to toTime.
        /// </summary>
        public void ClearLog(bool isRange, DateTime fromTime, DateTime toTime)
        {
            lock (fileLock)
            {
                List<string> kept = new List<string>();
                foreach (string line in ReadLines("log.csv"))
                {
                    string[] fields;
                    DateTime date;
                    if (!TryParsePunch(line, out fields, out date)
                        || (isRange && (date < fromTime || date > toTime)))
                    {
                        kept.Add(line);
                    }
                }
                File.WriteAllLines(Path.Combine(FolderPath, "log.csv"), kept);
            }
        }

        /// <summary>
        /// Adds the user, or replaces the one with the same enroll number, in users.csv.
        /// </summary>
        public void SaveUser(int enrollNumber, string name, string password, int privilege, bool enabled, string card, string extra1, string extra2)
        {
            string line = string.Join(";", new string[]
            {
                enrollNumber.ToString(CultureInfo.InvariantCulture), Clean(name), Clean(password),
                privilege.ToString(CultureInfo.InvariantCulture), enabled ? "1" : "0", Clean(card),
                Clean(extra1), Clean(extra2)
            });
            ReplaceRecord("users.csv", enrollNumber.ToString(CultureInfo.InvariantCulture), line);
        }

        /// <summary>
        /// Removes the user from users.csv; false when there was no such user.
        /// </summary>
        public bool DeleteUser(int enrollNumber)
        {
            return ReplaceRecord("users.csv", enrollNumber.ToString(CultureInfo.InvariantCulture), null);
        }

        /// <summary>
        /// Adds the work code, or renames the one with the same code, in workcodes.csv.
        /// </summary>
        public void SaveWorkCode(string code, string name)
        {
            ReplaceRecord("workcodes.csv", Clean(code), Clean(code) + ";" + Clean(name));
        }

        /// <summary>
        /// Removes the work code from workcodes.csv; "-1" removes them all.
        /// </summary>
        public void DeleteWorkCode(string code)
        {
            if (code == "-1")
            {
                lock (fileLock)
                {
                    File.WriteAllText(Path.Combine(FolderPath, "workcodes.csv"), "");
                }
            }
            else
            {
                ReplaceRecord("workcodes.csv", Clean(code), null);
            }
        }

        /// <summary>
        /// Sets the terminal's clock: clock.txt holds the time.
        /// </summary>
        public void SetClock(DateTime time)
        {
            lock (fileLock)
            {
                File.WriteAllText(Path.Combine(FolderPath, "clock.txt"), time.ToString(DateFormat, CultureInfo.InvariantCulture) + Environment.NewLine);
            }
        }

        /// <summary>
        /// Records in relay.log that the relay was opened for the given seconds.
        /// </summary>
        public void OpenRelay(int relay, int seconds)
        {
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(FolderPath, "relay.log"),
                    DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture) + ";" + relay + ";" + seconds + Environment.NewLine);
            }
        }

        private string[] ReadLines(string fileName)
        {
            string file = Path.Combine(FolderPath, fileName);
            lock (fileLock)
            {
                return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            }
        }

        /// <summary>
        /// Replaces the lines of fileName whose first field is key by line (removes them when line
        /// is null; appends line when there was none). True when a line with key was there.
        /// </summary>
        private bool ReplaceRecord(string fileName, string key, string line)
        {
            lock (fileLock)
            {
                string file = Path.Combine(FolderPath, fileName);
                List<string> lines = new List<string>();
                bool found = false;
                foreach (string existing in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                {
                    if (existing.Split(';')[0].Trim() == key)
                    {
                        if (!found && line != null)
                        {
                            lines.Add(line);
                        }
                        found = true;
                    }
                    else if (existing.Trim() != "")
                    {
                        lines.Add(existing);
                    }
                }
                if (!found && line != null)
                {
                    lines.Add(line);
                }
                File.WriteAllLines(file, lines);
                return found;
            }
        }

        private static bool TryParsePunch(string line, out string[] fields, out DateTime date)
        {
            fields = line.Split(';');
            date = DateTime.MinValue;
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = fields[i].Trim();
            }
            return fields.Length >= 2 && fields[0] != ""
                && DateTime.TryParseExact(fields[1], DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static string Field(string[] fields, int index)
        {
            return index < fields.Length && fields[index] != "" ? fields[index] : "0";
        }

        /// <summary>
        /// Keeps a value on its line and in its field.
        /// </summary>
        private static string Clean(string value)
        {
            return (value ?? "").Replace(";", ",").Replace("\r", " ").Replace("\n", " ");
        }
    }
}
