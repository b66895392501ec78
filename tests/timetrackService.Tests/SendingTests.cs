/*
 * Tests the service's outgoing mail and SMS and its handling of SMS replies. NewService builds a
 * fresh database with SMTP parameters and positional settings, removes the gateway's sms.db, and
 * returns a new service. Tests then queue rows in AlertsEmail, AlertsSMS or ManualSMS, run one
 * worker pass, and check what reached an SmtpSink or what was written back to those tables. The
 * SMS tests also use the gateway directly, through Utils.SendSMS, Utils.GetMessageOut and the
 * Gateway helper over sms.db, to set delivery times and to add incoming messages.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using time.track.logic;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class SendingTests
    {
        /// <summary>
        /// NewService deletes this file, so each test starts with a gateway database that Utils
        /// creates anew.
        /// </summary>
        static readonly string SmsDb = Path.Combine(ServiceFixture.Bin, "sms.db");

        /// <summary>A new database, the SMTP parameters pointing at port, the settings and the service; a new sms.db.</summary>
        static time.track.timetrackService NewService(int smtpPort = 25, bool sendAttachEmails = true, bool processReceivedSms = false)
        {
            // smtpPort defaults to 25 for tests that send no mail; tests that read mails back pass
            // an SmtpSink's port.
            ServiceFixture.NewDatabase();
            ServiceFixture.Execute(string.Format(@"INSERT INTO Parameters (name, value) VALUES ('SmtpHost', '127.0.0.1'), ('SmtpPort', '{0}'),
                ('SmtpFrom', 'timetrack@example.com')", smtpPort));
            // 65 empty slots, of which only the indexes below are filled; 13 and 21 get "30", as
            // in the other test classes.
            string[] slots = Enumerable.Repeat("", 65).ToArray();
            slots[0] = "PT"; slots[1] = "False"; slots[2] = ServiceFixture.ConnectionString(); slots[3] = "False";
            for (int i = 10; i <= 24; i++)
            {
                slots[i] = i == 13 || i == 21 ? "30" : "False";
            }
            // Slot 10 is overwritten after the loop has set it to "False".
            slots[10] = sendAttachEmails.ToString();
            slots[41] = slots[42] = slots[47] = "False";
            slots[63] = processReceivedSms.ToString();
            // The same "acme" is passed to Utils.SendSMS below and is expected in
            // MessagesIn.client once replies are processed.
            slots[64] = "acme";
            ServiceFixture.WriteSettings(slots);
            if (File.Exists(SmsDb))
            {
                File.Delete(SmsDb);
            }
            return new time.track.timetrackService("");
        }

        /// <summary>Runs SQL on the gateway's sms.db (made by the gateway first).</summary>
        static DataTable Gateway(string sql)
        {
            Utils.GetMessagesIn();
            using (var connection = new SqliteConnection("Data Source=" + SmsDb))
            using (var adapter = new SqliteDataAdapter(sql, connection))
            {
                var table = new DataTable();
                // Fill opens and closes the connection itself, and a new connection per call sees
                // what the service has written so far.
                adapter.Fill(table);
                return table;
            }
        }

        static string Now(double addHours = 0)
        {
            // Local time as text, shifted by addHours; Now(-1) is an hour ago.
            return DateTime.Now.AddHours(addHours).ToString("yyyy-MM-dd HH:mm:ss");
        }

        [Fact]
        public void QueuedEmailsReachTheSmtpServerAndAreMarked()
        {
            using (var smtp = new SmtpSink())
            {
                var service = NewService(smtp.Port);
                string attachment = Path.Combine(ServiceFixture.Bin, "report.txt");
                File.WriteAllText(attachment, "report body");
                // report has two addresses and a trailing ';', an HTML body and an attachment;
                // late is an immediate alert type and birthday is not.
                ServiceFixture.Execute(string.Format(@"INSERT INTO AlertsEmail (idAlertsEmail, idAlertType, emailsToSend, subjecToSend, bodyToSend, attachPath, createdAt) VALUES
                    ('report', 'alert-reports-available', 'ana@example.com;rui@example.com;', 'Report ready', '<b>Ready</b>', '{0}', '{1}'),
                    ('late', 'alert-immediate-late', 'ana@example.com', 'Late', 'Joe is late', '', '{1}'),
                    ('birthday', 'alert-birthday', 'rui@example.com', 'Birthday', 'Congratulations', '', '{1}')", attachment, Now()));

                ServiceFixture.RunWorker(service);

                var report = smtp.Messages.Single(m => m.Data.Contains("Subject: Report ready"));
                // The trailing ';' adds no third recipient.
                Assert.Equal(new[] { "<ana@example.com>", "<rui@example.com>" }, report.Recipients);
                Assert.Contains("text/html", report.Data);
                Assert.Contains("<b>Ready</b>", report.Data);
                Assert.Contains("filename=report.txt", report.Data);
                // The attachment travels base64-encoded, so its encoded text must appear in the
                // message data.
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("report body")), report.Data);
                var late = smtp.Messages.Single(m => m.Data.Contains("Subject: Late"));
                Assert.Equal(new[] { "<ana@example.com>" }, late.Recipients);
                Assert.Contains("Joe is late", late.Data);
                // Before 08:00 only the immediate alert types go; the others wait in the queue.
                bool daytime = DateTime.Now.Hour >= 8;
                Assert.Equal(daytime ? 3 : 2, smtp.Messages.Count);
                var sent = ServiceFixture.Query("SELECT idAlertsEmail FROM AlertsEmail WHERE sendDate IS NOT NULL").Rows.Cast<DataRow>().Select(r => r[0].ToString());
                Assert.Equal(daytime ? new[] { "birthday", "late", "report" } : new[] { "late", "report" }, sent.OrderBy(s => s));
            }
        }

        [Fact]
        public void WithoutSendAttachEmailsAnEmailWithAttachmentIsMarkedButNotSent()
        {
            using (var smtp = new SmtpSink())
            {
                var service = NewService(smtp.Port, sendAttachEmails: false);
                // The attachment path names a file this test never creates.
                ServiceFixture.Execute(string.Format(@"INSERT INTO AlertsEmail (idAlertsEmail, idAlertType, emailsToSend, subjecToSend, bodyToSend, attachPath, createdAt) VALUES
                    ('report', 'alert-reports-available', 'ana@example.com', 'Report ready', 'Ready', '/tmp/report.txt', '{0}')", Now()));

                ServiceFixture.RunWorker(service);

                Assert.Empty(smtp.Messages);
                // Nothing reached the sink, yet sendDate is set, so the row is no longer pending.
                Assert.NotEqual(DBNull.Value, ServiceFixture.Query("SELECT sendDate FROM AlertsEmail").Rows[0][0]);
            }
        }

        [Fact]
        public void BeyondTheLicenceQuotaQueuedSmsAreDeleted()
        {
            var service = NewService();
            // Each SMS queue holds one row created now; after one pass both tables must be empty,
            // and nothing is checked at the gateway.
            ServiceFixture.Execute(string.Format(@"INSERT INTO AlertsSMS (idAlertsSMS, idAlertType, numberToSend, messageToSend, createdAt) VALUES ('alert', 'alert-immediate-late', '+351910000001', 'Late', '{0}');
                INSERT INTO ManualSMS (idManualSMS, number, message, createdAt) VALUES ('manual', '+351910000002', 'Hello', '{0}')", Now()));

            ServiceFixture.RunWorker(service);

            Assert.Equal(0L, ServiceFixture.Query("SELECT COUNT(*) FROM AlertsSMS").Rows[0][0]);
            Assert.Equal(0L, ServiceFixture.Query("SELECT COUNT(*) FROM ManualSMS").Rows[0][0]);
        }

        [Fact]
        public void TheDeliveryReportedByTheGatewayConfirmsTheSentSms()
        {
            var service = NewService();
            int manual = 0, alert = 0, pending = 0;
            // Each call queues a message at the gateway and returns its id through the ref
            // argument.
            Assert.True(Utils.SendSMS("+351910000001", "Hello", "acme", ref manual));
            Assert.True(Utils.SendSMS("+351910000002", "Late", "acme", ref alert));
            Assert.True(Utils.SendSMS("+351910000003", "Hello", "acme", ref pending));
            // A message just queued has no dateSend until the gateway reports delivery.
            Assert.Null(Utils.GetMessageOut(manual).dateSend);
            // The service rows carry the gateway ids, which is how their delivery reports are
            // found.
            ServiceFixture.Execute(string.Format(@"INSERT INTO ManualSMS (idManualSMS, number, message, sendDate, id) VALUES ('manual', '+351910000001', 'Hello', '{0}', {1}), ('pending', '+351910000003', 'Hello', '{0}', {2});
                INSERT INTO AlertsSMS (idAlertsSMS, numberToSend, messageToSend, sendDate, id) VALUES ('alert', '+351910000002', 'Late', '{0}', {3})", Now(), manual, pending, alert));
            // Only manual and alert are marked delivered; pending keeps a null dateSend.
            Gateway(string.Format("UPDATE MessagesOut SET dateSend = '2026-01-02 10:00:05' WHERE id IN ({0}, {1})", manual, alert));

            ServiceFixture.RunWorker(service);

            // ORDER BY 1 sorts by id in alphabetical order: alert, manual, then pending.
            var confirmations = ServiceFixture.Query("SELECT idManualSMS, confirmationDate FROM ManualSMS UNION SELECT idAlertsSMS, confirmationDate FROM AlertsSMS ORDER BY 1").Rows;
            // The gateway's dateSend is copied into confirmationDate in both tables.
            Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 5), confirmations[0][1]);
            Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 5), confirmations[1][1]);
            Assert.Equal(DBNull.Value, confirmations[2][1]);
        }

        [Fact]
        public void AReplyIsAttachedToTheManualSmsSentToItsNumberAndOldUnmatchedRepliesAreDropped()
        {
            var service = NewService(processReceivedSms: true);
            ServiceFixture.Execute(string.Format("INSERT INTO ManualSMS (idManualSMS, number, message, sendDate, id) VALUES ('question', '+351910000001', 'Can you come?', '{0}', 1)", Now(-1)));
            // 001 replies now; 009 wrote one minute before today's midnight and 008 exactly at
            // midnight, and neither number received a sent message.
            Gateway(string.Format(@"INSERT INTO MessagesIn (number, message, createdAt) VALUES ('+351910000001', 'Yes', '{0}'),
                ('+351910000009', 'Who is it?', '{1}'), ('+351910000008', 'Hello?', '{2}')", Now(), DateTime.Now.Date.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.Date.ToString("yyyy-MM-dd HH:mm:ss")));

            ServiceFixture.RunWorker(service);

            // The reply from the question's number is stored against that manual SMS.
            DataRow response = ServiceFixture.Query("SELECT idManualSMS, number, message FROM ManualSMSResponses").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "question", "+351910000001", "Yes" }, response.ItemArray);
            var received = Gateway("SELECT number, dateProcessed IS NOT NULL, client FROM MessagesIn ORDER BY id").Rows;
            // Processed messages get dateProcessed and the client from slot 64; the unmatched one
            // from before today is marked processed as well, so it is dropped rather than kept.
            Assert.Equal(new object[] { "+351910000001", 1L, "acme" }, received[0].ItemArray);
            Assert.Equal(new object[] { "+351910000009", 1L, "acme" }, received[1].ItemArray);
            // The unmatched message from today is left as it was, with no dateProcessed and no
            // client.
            Assert.Equal(new object[] { "+351910000008", 0L, DBNull.Value }, received[2].ItemArray);
        }
    }
}
