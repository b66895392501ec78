using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// The queues of the e-mails and SMS to send (AlertsEmail, AlertsSMS, ManualSMS), their
    /// delivery confirmations and the replies to the manual SMS (ManualSMSResponses).
    /// </summary>
    public partial class DbMethods
    {
        /// <summary>The queued e-mails not yet processed, oldest first.</summary>
        public DataTable getEmailsToSend()
        {
            return Query(@"SELECT idAlertsEmail, idAlerts, idAlertType, emailsToSend, subjecToSend, bodyToSend, attachPath, createdAt
                FROM AlertsEmail WHERE sendDate IS NULL ORDER BY createdAt");
        }

        /// <summary>Marks the queued e-mail processed at sendDate.</summary>
        public void UpdateAlertsEmail(string idAlertsEmail, DateTime sendDate)
        {
            Execute("UPDATE AlertsEmail SET sendDate = @sendDate WHERE idAlertsEmail = @idAlertsEmail", P("@sendDate", sendDate), P("@idAlertsEmail", idAlertsEmail));
        }

        /// <summary>The queued alert SMS not yet sent, oldest first.</summary>
        public DataTable GetSMSToSend()
        {
            return Query(@"SELECT idAlertsSMS, idAlerts, idAlertType, numberToSend, messageToSend, createdAt
                FROM AlertsSMS WHERE sendDate IS NULL ORDER BY createdAt");
        }

        /// <summary>The SMS sent so far, alert and manual, which the licence's quota counts.</summary>
        public int GetTotalOfSMSSended()
        {
            return Convert.ToInt32(Query("SELECT COUNT(*) FROM AlertsSMS WHERE sendDate IS NOT NULL").Rows[0][0])
                + Convert.ToInt32(Query("SELECT COUNT(*) FROM ManualSMS WHERE sendDate IS NOT NULL").Rows[0][0]);
        }

        public void DeleteAlertsSMS(string idAlertsSMS)
        {
            Execute("DELETE FROM AlertsSMS WHERE idAlertsSMS = @idAlertsSMS", P("@idAlertsSMS", idAlertsSMS));
        }

        public void UpdateAlertsSMS(string idAlertsSMS, DateTime sendDate, int id)
        {
            Execute("UPDATE AlertsSMS SET sendDate = @sendDate, id = @id WHERE idAlertsSMS = @idAlertsSMS", P("@sendDate", sendDate), P("@id", id), P("@idAlertsSMS", idAlertsSMS));
        }

        /// <summary>The alert SMS sent with a gateway id (id) whose delivery is not yet confirmed.</summary>
        public DataTable GetAlertsSMSPendingConfirmation()
        {
            return Query("SELECT id, idAlertsSMS FROM AlertsSMS WHERE sendDate IS NOT NULL AND confirmationDate IS NULL AND id IS NOT NULL");
        }

        public void UpdateAlertsSMSConfirmation(string idAlertsSMS, DateTime confirmationDate)
        {
            Execute("UPDATE AlertsSMS SET confirmationDate = @confirmationDate WHERE idAlertsSMS = @idAlertsSMS", P("@confirmationDate", confirmationDate), P("@idAlertsSMS", idAlertsSMS));
        }

        /// <summary>The manual SMS not yet sent, oldest first.</summary>
        public DataTable GetManualSMSToSend()
        {
            return Query("SELECT idManualSMS, number, message, createdAt FROM ManualSMS WHERE sendDate IS NULL ORDER BY createdAt");
        }

        public void DeleteManualSMS(string idManualSMS)
        {
            Execute("DELETE FROM ManualSMS WHERE idManualSMS = @idManualSMS", P("@idManualSMS", idManualSMS));
        }

        /// <summary>Marks the manual SMS sent at sendDate with the gateway's id of the message.</summary>
        public void UpdateManualSMS(string idManualSMS, DateTime sendDate, int responseCode)
        {
            Execute("UPDATE ManualSMS SET sendDate = @sendDate, id = @id WHERE idManualSMS = @idManualSMS", P("@sendDate", sendDate), P("@id", responseCode), P("@idManualSMS", idManualSMS));
        }

        /// <summary>The manual SMS sent with a gateway id (id) whose delivery is not yet confirmed.</summary>
        public DataTable GetManualSMSPendingConfirmation()
        {
            return Query("SELECT id, idManualSMS FROM ManualSMS WHERE sendDate IS NOT NULL AND confirmationDate IS NULL AND id IS NOT NULL");
        }

        public void UpdateManualSMSConfirmation(string idManualSMS, DateTime confirmationDate)
        {
            Execute("UPDATE ManualSMS SET confirmationDate = @confirmationDate WHERE idManualSMS = @idManualSMS", P("@confirmationDate", confirmationDate), P("@idManualSMS", idManualSMS));
        }

        /// <summary>The manual SMS sent to the number, the latest first.</summary>
        public DataTable GetManualSMSByNumber(string number)
        {
            return Query("SELECT idManualSMS, number, message, sendDate FROM ManualSMS WHERE number = @number AND sendDate IS NOT NULL ORDER BY sendDate DESC", P("@number", number));
        }

        /// <summary>Records a reply received from the number to the manual SMS.</summary>
        public void AddManualSMSResponses(string idManualSMS, string number, string message, DateTime createdAt)
        {
            Execute("INSERT INTO ManualSMSResponses (idManualSMSResponses, idManualSMS, number, message, createdAt) VALUES (@id, @idManualSMS, @number, @message, @createdAt)",
                P("@id", Guid.NewGuid().ToString()), P("@idManualSMS", idManualSMS), P("@number", number), P("@message", message), P("@createdAt", createdAt));
        }
    }
}
