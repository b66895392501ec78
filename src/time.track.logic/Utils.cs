using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using time.track.utils;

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
            public int id { get; set; }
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

        /// <summary>
        /// Whether the host answers a ping within a second (false when it cannot be resolved).
        /// </summary>
        public static bool PingHost(string ip)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    return ping.Send(ip, 1000).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends an HTML e-mail through the SMTP server of the Parameters table (SmtpHost, SmtpPort,
        /// SmtpSsl, SmtpUser, SmtpPassword, SmtpFrom) to the ';'-separated addresses, with the file
        /// attachPath attached when given. Whether it was sent; a failure is logged.
        /// </summary>
        public static bool SendEmail(Logic logic, string subject, string body, string emailsTo, string attachPath)
        {
            try
            {
                Parameters parameters = logic.Parameters;
                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(parameters.SmtpFrom);
                    foreach (string address in emailsTo.Split(';'))
                    {
                        if (address.Trim() != "")
                        {
                            mail.To.Add(address.Trim());
                        }
                    }
                    if (mail.To.Count == 0)
                    {
                        Shared.Log.Error((logic.UseCloud ? logic.ClientId : "") + " SendEmail: no recipient for " + subject);
                        return false;
                    }
                    mail.Subject = subject;
                    mail.Body = body;
                    mail.IsBodyHtml = true;
                    if (!string.IsNullOrEmpty(attachPath))
                    {
                        mail.Attachments.Add(new Attachment(attachPath));
                    }
                    using (SmtpClient client = new SmtpClient(parameters.SmtpHost, parameters.SmtpPort))
                    {
                        client.EnableSsl = parameters.SmtpSsl;
                        if (parameters.SmtpUser != "")
                        {
                            client.Credentials = new NetworkCredential(parameters.SmtpUser, parameters.SmtpPassword);
                        }
                        client.Send(mail);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Shared.Log.Error((logic.UseCloud ? logic.ClientId : "") + " SendEmail: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Hands the SMS to the SMS gateway; responseCode is the gateway's id of the message.
        /// Whether the gateway accepted it; a refusal is logged.
        /// </summary>
        public static bool SendSMS(string number, string message, string client, ref int responseCode)
        {
            try
            {
                responseCode = SmsGateway.Gateway.Send(number, message, client);
                return true;
            }
            catch (Exception ex)
            {
                Shared.Log.Error(client + " SendSMS to " + number + ": " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>The gateway's SMS of that id (dateSend null until its delivery is reported).</summary>
        public static messageOut GetMessageOut(int id)
        {
            return SmsGateway.Gateway.GetMessageOut(id);
        }

        /// <summary>The SMS the gateway received that are not yet processed.</summary>
        public static List<messageIn> GetMessagesIn()
        {
            return SmsGateway.Gateway.GetMessagesIn();
        }

        /// <summary>Stores in the gateway the received SMS's dateProcessed and client.</summary>
        public static void UpdateMessageIn(messageIn message)
        {
            SmsGateway.Gateway.UpdateMessageIn(message);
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
