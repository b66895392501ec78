using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;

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
            throw new NotImplementedException();
        }
    }
}
