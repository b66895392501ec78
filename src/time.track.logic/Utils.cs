using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace time.track.logic
{
    /// <summary>
    /// Helpers shared by the service: date text, network, e-mail, SMS gateway, zip and the
    /// alert message templates.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// An SMS sent through the gateway. dateSend stays null until the gateway confirms it.
        /// </summary>
        public class messageOut
        {
            public DateTime? dateSend { get; set; }
        }

        /// <summary>
        /// An SMS received by the gateway.
        /// </summary>
        public class messageIn
        {
            public string number { get; set; }
            public string message { get; set; }
            public DateTime? createdAt { get; set; }
            public DateTime? dateProcessed { get; set; }
            public string client { get; set; }
        }

        /// <summary>
        /// The text form in which dates are stored and compared: yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public static string DateTimeToString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string DateTimeNowToString()
        {
            return DateTimeToString(DateTime.Now);
        }

        /// <summary>
        /// The first IPv4 address of this host, or 127.0.0.1 when it has none.
        /// </summary>
        public static string LocalIPAddress()
        {
            try
            {
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress address in host.AddressList)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return "127.0.0.1";
        }

        public static bool PingHost(string ip)
        {
            throw new NotImplementedException();
        }

        public static void SendEmail(Logic logic, string subject, string body, string emailsTo, string attachPath)
        {
            throw new NotImplementedException();
        }

        public static bool SendSMS(string number, string message, string client, ref int responseCode)
        {
            throw new NotImplementedException();
        }

        public static messageOut GetMessageOut(int id)
        {
            throw new NotImplementedException();
        }

        public static List<messageIn> GetMessagesIn()
        {
            throw new NotImplementedException();
        }

        public static void UpdateMessageIn(messageIn message)
        {
            throw new NotImplementedException();
        }

        /// <summary>Writes zipFileName holding fileName (under its own name).</summary>
        public static void ZipPack(string fileName, string zipFileName)
        {
            using (ZipArchive zip = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(fileName, Path.GetFileName(fileName));
            }
        }

        public static string replaceStringTemplates(DataTable dtEmployee, string template, DateTime occurrenceDate, string movimentFailure,
                                                    string alertLimit, string hoursTotal, string daysTotal, string documentType,
                                                    DataRow drVisitor, string extraField1, string extraField2, string deviceName, string extraField3,
                                                    string portalUrl)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "occurrenceDate", occurrenceDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                { "occurrenceHour", occurrenceDate.ToString("HH:mm", CultureInfo.InvariantCulture) },
                { "movimentFailure", movimentFailure },
                { "alertLimit", alertLimit },
                { "hoursTotal", hoursTotal },
                { "daysTotal", daysTotal },
                { "documentType", documentType },
                { "deviceName", deviceName },
                { "extraField1", extraField1 },
                { "extraField2", extraField2 },
                { "extraField3", extraField3 },
                { "portalUrl", portalUrl }
            };
            DataRow dr = dtEmployee != null && dtEmployee.Rows.Count > 0 ? dtEmployee.Rows[0] : drVisitor;
            // {{name}}: one of the values above, else a column of the employee's (or visitor's) row;
            // an unknown name stays as written.
            return Regex.Replace(template ?? "", @"\{\{\s*(\w+)\s*\}\}", m =>
            {
                string name = m.Groups[1].Value;
                if (values.ContainsKey(name))
                {
                    return values[name] ?? "";
                }
                if (dr != null && dr.Table.Columns.Contains(name))
                {
                    object value = dr[name];
                    if (value is DateTime)
                    {
                        DateTime date = (DateTime)value;
                        return date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    }
                    return value.ToString();
                }
                return m.Value;
            });
        }
    }
}
