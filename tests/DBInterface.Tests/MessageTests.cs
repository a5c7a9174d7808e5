/*
 * Covers message bookkeeping: queued emails and texts are marked sent, send failures and provider
 * statuses are logged, patient notes are appended, a short payment URL is kept per account, and
 * acknowledgements are queued from the account's contact data. The queue calls return the new
 * row's Sno as a string, and later calls use that number as the message id. The acknowledgement
 * tests show that the account's email, mobile and mobile opt-out flag decide what gets queued.
 */
using System.Data;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J4 Record message delivery, J5 Add patient notes, J6 Keep an account's short URL, J7 Send acknowledgements.</summary>
    public class MessageTests
    {
        [Fact]
        public void Delivery_MarksQueuedMessagesSentAndLogsFailures()
        {
            long debtor = Db.Account();
            // The email queue call returns the new row number as text. It is parsed here so the
            // sent and exception updates can address that row.
            int email = int.Parse(DbInterface.SendAcknowledgment_Email_GenerateOTP(Db.Guid(debtor), "", "body", "", "", "OTP", "SSP", "rp@example.com", "Ann", "from@hosp.org", "Hosp", Db.SqlServer));
            int text = int.Parse(DbInterface.SendOTPPreSendSMSQueue(debtor.ToString(), "trk", "OTP", "55501", "2125550100", "body", "SSP", Db.SqlServer));

            // Only the email update reports success. The text update returns nothing, so its
            // effect is checked by reading the row.
            Assert.True(DbInterface.UpdateEmailAsSent(email, "TRX-" + email, "final email", Db.SqlServer));
            DbInterface.UpdateSMSAsSent(text, "final text", "delivered", Db.SqlServer);
            DbInterface.InsertMailIntoExceptionLog(email, "Send", "smtp refused", Db.SqlServer);
            DbInterface.InsertSMSIntoExceptionLog(text, "Send", "api refused", Db.SqlServer);
            // The error code is passed as an int but read back as the string 30003, so that column
            // holds text.
            DbInterface.Insert_SMS_MessageResource_Log(debtor.ToString(), "OTP", "AC1", "2010-04-01", "body", "d1", "d2", "d3", 30003, "Unreachable", "+15550100", "MG1", "0", "SM" + text, "failed", "+12125550100", Db.SqlServer);
            // Marking the mobile opted out sets OptOutMobile to true for this debtor, as the last
            // assertion checks.
            DbInterface.Update_As_MobileOptedout(debtor.ToString(), Db.SqlServer);

            DataRow sentEmail = Db.Query("SELECT * FROM tbl_PreSendEmailQueue WHERE Sno = @p0", email).Rows[0];
            Assert.Equal(true, sentEmail["IsSent"]);
            Assert.Equal("TRX-" + email, sentEmail["TransmissionID"]);
            DataRow sentText = Db.Query("SELECT * FROM tbl_PreSendSMSQueue WHERE Sno = @p0", text).Rows[0];
            Assert.Equal("final text", sentText["FinalMessageBody"]);
            Assert.Equal("delivered", sentText["APIStatus"]);
            Assert.Equal("smtp refused", Db.Query("SELECT Exception FROM tbl_PreSendEmail_Exception WHERE MessageID = @p0", email).Rows[0][0]);
            Assert.Equal("api refused", Db.Query("SELECT Exception FROM tbl_PreSendSMS_Exception WHERE MessageID = @p0", text).Rows[0][0]);
            Assert.Equal("30003", Db.Query("SELECT ErrorCode FROM tbl_SMS_MessageResource_Log WHERE MessageSid = @p0", "SM" + text).Rows[0][0]);
            Assert.Equal(true, Db.Query("SELECT OptOutMobile FROM tbl_Accounts WHERE DebtorNumber = @p0", debtor).Rows[0][0]);
        }

        [Fact]
        public void UpdateEmailAsSent_IsFalseForAnUnknownMessage()
        {
            // An id of -1 matches no queued row, and the call returns false instead of throwing.
            Assert.False(DbInterface.UpdateEmailAsSent(-1, "TRX", "body", Db.SqlServer));
        }

        [Fact]
        public void PatientNotes_AreStoredOnTheAccount()
        {
            long debtor = Db.Account();
            DbInterface.Insert_EmailPatientNotes(debtor.ToString(), "email sent", "EM", "FC1", "FC1", "system", Db.SqlServer);
            DbInterface.Insert_SMSPatientNotes(debtor.ToString(), "text sent", "SM", "FC1", "FC1", "system", Db.SqlServer);
            // Both agent-note calls take the same arguments, but the payment-doing variant stores
            // PmtDoing_Agent in AddedThrough, as checked on the fourth row.
            DbInterface.Insert_PatientNotes(debtor.ToString(), "promised to pay", "PP", "FC1", "FC2", "agent1", 0, Db.SqlServer);
            DbInterface.Insert_PatientNotesPmtDoing(debtor.ToString(), "paying now", "PD", "FC2", "FC3", "agent2", 0, Db.SqlServer);

            DataTable notes = Db.Query("SELECT * FROM tbl_PatientNotes WHERE DebtorNumber = @p0 ORDER BY Sno", debtor);
            // Notes come back in Sno order, which matches call order.
            Assert.Equal(new[] { "email sent", "text sent", "promised to pay", "paying now" }, notes.Rows.Cast<DataRow>().Select(r => (string)r["Comment"]));
            // Row index 2 is the third note, whose update code FC2 differs from its previous code
            // FC1.
            Assert.Equal("FC2", notes.Rows[2]["UpdateFC"]);
            Assert.Equal("agent2", notes.Rows[3]["AddedBy"]);
            Assert.Equal("PmtDoing_Agent", notes.Rows[3]["AddedThrough"]);
        }

        [Fact]
        public void ShortenUrl_IsStoredAndReadBackForItsAccountOnly()
        {
            long debtor = Db.Account("HOSP", 1);
            // An account without a short URL yields an empty string, not null.
            Assert.Equal("", DbInterface.GetShortenURL(debtor.ToString(), "HOSP", 1, Db.SqlServer));

            DbInterface.Update_ShortenURL(debtor.ToString(), "https://pay.example/" + debtor, Db.SqlServer);

            Assert.Equal("https://pay.example/" + debtor, DbInterface.GetShortenURL(debtor.ToString(), "HOSP", 1, Db.SqlServer));
            // The same debtor number under another client code finds nothing, so the read also
            // filters on client and source system even though the update takes only the debtor
            // number.
            Assert.Equal("", DbInterface.GetShortenURL(debtor.ToString(), "OTHER", 1, Db.SqlServer));
        }

        [Fact]
        public void Acknowledgment_QueuesEmailAndTextWithTheirAddresses()
        {
            // The mobile is stored with brackets, a space and a dash. The queued text must hold
            // only its digits with a leading 1.
            long debtor = Db.Account(mobile: "(212) 555-0100");
            string guid = Db.Guid(debtor);

            // The email and SMS template names are passed separately, and the trailing originator
            // value becomes the queued text's sender.
            DbInterface.SendSMSEmailAcknowledgment(debtor.ToString(), guid, "ACK_EMAIL", "ACK_SMS", "", "", 0, Db.SqlServer, "55501");

            DataRow email = Db.Query("SELECT * FROM tbl_PreSendEmailQueue WHERE cubs_ref_no = @p0", guid).Rows[0];
            Assert.Equal("rp@example.com", email["to_emailid"]);
            // The full name is filled in from the account, since no name is passed to this call.
            Assert.Equal("Ann B Lee", email["RPFullName"]);
            Assert.Equal("ACK_EMAIL", email["template_name"]);
            DataRow text = Db.Query("SELECT * FROM tbl_PreSendSMSQueue WHERE cubs_ref_no = @p0", guid).Rows[0];
            Assert.Equal("12125550100", text["To_MobileNo"]);
            Assert.Equal("55501", text["Originator"]);
        }

        [Fact]
        public void Acknowledgment_SkipsWhatTheAccountLacks()
        {
            // Each account lacks one thing: an email address, both email and mobile, or an email
            // address plus a usable mobile once it is opted out.
            long textOnly = Db.Account(email: "");
            long neither = Db.Account(email: null, mobile: "");
            long optedOut = Db.Account(email: "");
            DbInterface.Update_As_MobileOptedout(optedOut.ToString(), Db.SqlServer);

            foreach (long debtor in new[] { textOnly, neither, optedOut })
            {
                DbInterface.SendSMSEmailAcknowledgment(debtor.ToString(), Db.Guid(debtor), "ACK_EMAIL", "ACK_SMS", "", "", 0, Db.SqlServer);
            }

            string queued = "SELECT cubs_ref_no FROM tbl_PreSendEmailQueue WHERE cubs_ref_no IN (@p0, @p1, @p2) UNION ALL SELECT cubs_ref_no FROM tbl_PreSendSMSQueue WHERE cubs_ref_no IN (@p0, @p1, @p2)";
            // Only the text for the first account is queued. An empty or null email queues no
            // email, an empty mobile queues no text, and an opted-out mobile queues no text.
            Assert.Equal(new[] { Db.Guid(textOnly) }, Db.Query(queued, Db.Guid(textOnly), Db.Guid(neither), Db.Guid(optedOut)).Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void AcknowledgmentCalls_ReturnTheQueuedNumbers()
        {
            long debtor = Db.Account();
            string guid = Db.Guid(debtor);

            // Both calls return the new queue row number as a string. The text call reduces the
            // dashed ten-digit number to digits with a leading 1.
            string email = DbInterface.SendAcknowledgment("from@hosp.org", "Hosp", guid, "", "HTML", "", "", "ACK", "src", "", "Ann Lee", 0, Db.SqlServer);
            string text = DbInterface.SendSMSAcknowledgment(guid, "ACK", "55501", "212-555-0199", "Text", "src", 0, Db.SqlServer);

            Assert.Equal(guid, Db.Query("SELECT cubs_ref_no FROM tbl_PreSendEmailQueue WHERE Sno = @p0", long.Parse(email)).Rows[0][0]);
            Assert.Equal("12125550199", Db.Query("SELECT To_MobileNo FROM tbl_PreSendSMSQueue WHERE Sno = @p0", long.Parse(text)).Rows[0][0]);
        }

        [Fact]
        public void CommunicationTemplate_IsTheAccountClientsRowForTheFunction()
        {
            string client = "T" + Db.Unique();
            long debtor = Db.Account(client);
            // Two template rows exist for the account's client, and the function name picks one of
            // them.
            Db.Query("INSERT INTO tbl_CommunicationTemplates VALUES (@p0, 'PaymentAck', 'E10', 'S10'), (@p0, 'Callback', 'E11', 'S11')", client);

            // The lookup goes from the account GUID to its client, then to that client's template
            // for the named function.
            DataTable template = DbInterface.Get_communicationTemplateid(Db.Guid(debtor), "Callback", Db.SqlServer);

            Assert.Equal("S11", Assert.Single(template.Rows.Cast<DataRow>())["SMSTemplateID"]);
            // An unknown function name gives an empty table.
            Assert.Empty(DbInterface.Get_communicationTemplateid(Db.Guid(debtor), "Unknown", Db.SqlServer).Rows);
        }
    }
}
