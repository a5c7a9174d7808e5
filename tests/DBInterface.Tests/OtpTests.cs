/*
 * Follows the one-time-passcode flow. The code is stored as an attempt row, then an email and a
 * text carrying it are queued and read back through the queue readers by the returned row number.
 * It also checks phone-number normalisation, and that client settings and the account API lookup
 * match only when all their keys agree.
 */
using System.Data;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J1 Send an OTP.</summary>
    public class OtpTests
    {
        [Fact]
        public void SendOtp_StoresTheAttemptAndQueuesEmailAndText()
        {
            long debtor = Db.Account();
            string guid = Db.Guid(debtor);

            // The returned Pin keys the attempt row. The code, the GUID and the attempt count of 2
            // are stored as passed.
            long pin = DbInterface.InsertGenerateOTP("2125550100", "rp@example.com", "482913", "6789", debtor.ToString(), guid, "trk-" + debtor, 2, "Sent", Db.SqlServer);
            DataRow attempt = Db.Query("SELECT * FROM tbl_OTP WHERE Pin = @p0", pin).Rows[0];
            Assert.Equal("482913", attempt["OTP"]);
            Assert.Equal(guid, attempt["RefGUID"]);
            Assert.Equal(2, attempt["AttemptTimes"]);

            string emailSno = DbInterface.SendAcknowledgment_Email_GenerateOTP(guid, "", "Your code is 482913", "csa1", "SSP", "OTP_EMAIL", "SSP", "rp@example.com", "Ann Lee", "billing@hosp.org", "Hospital Billing", Db.SqlServer);
            // The email queue call returns its Sno as text, which is parsed to read the row back.
            DataTable email = DbInterface.GetPreSendEmailQueue(Db.SqlServer, long.Parse(emailSno));
            Assert.Equal("rp@example.com", email.Rows[0]["to_emailid"]);
            Assert.Equal("Ann Lee", email.Rows[0]["RPFullName"]);
            // No attachment is given, so the queued row's FileAttachmentFlag is N.
            Assert.Equal("N", email.Rows[0]["FileAttachmentFlag"]);

            string smsSno = DbInterface.SendOTPPreSendSMSQueue(debtor.ToString(), "trk", "OTP_SMS", "55501", "(212) 555-0100", "Your code is 482913", "SSP", Db.SqlServer);
            DataTable sms = DbInterface.GetPreSendSMSQueue(Db.SqlServer, long.Parse(smsSno));
            // The formatted ten-digit number is reduced to its digits with a leading 1 added.
            Assert.Equal("12125550100", sms.Rows[0]["To_MobileNo"]);
            Assert.Equal("Your code is 482913", sms.Rows[0]["Body_Format"]);
        }

        [Fact]
        public void SendOtp_TextNumberOfOtherLengthIsQueuedAsGiven()
        {
            // A number that is not ten digits is stored unchanged, spaces and plus sign included.
            string sno = DbInterface.SendOTPPreSendSMSQueue("1", "trk", "OTP_SMS", "55501", "+44 20 7946 0958", "code", "SSP", Db.SqlServer);
            Assert.Equal("+44 20 7946 0958", DbInterface.GetPreSendSMSQueue(Db.SqlServer, long.Parse(sno)).Rows[0]["To_MobileNo"]);
        }

        [Fact]
        public void ClientSettingsAndApiInformation_MatchOnlyTheirKeys()
        {
            string client = "C" + Db.Unique();
            Db.Query("INSERT INTO tbl_Clients (ClientCode, SourceSystem, ClientName, FromEmailID, FromName, SMSOriginator, SMSAccountSid) VALUES (@p0, 3, 'Hospital', 'billing@hosp.org', 'Billing', '55501', 'AC9')", client);
            long debtor = Db.Account(client, 3);

            Assert.Equal("billing@hosp.org", DbInterface.GetClientEmail_Details(client, 3, Db.SqlServer).Rows[0]["FromEmailID"]);
            Assert.Equal("55501", DbInterface.GetClientSMS_Details(client, 3, Db.SqlServer).Rows[0]["SMSOriginator"]);
            // The API lookup needs debtor number, source system and GUID to agree. The source
            // system is passed here as text, not as an int.
            DataTable api = DbInterface.GetCubsAPIInfo(debtor.ToString(), "3", Db.Guid(debtor), 0, Db.SqlServer);
            Assert.Equal(debtor, api.Rows[0]["DebtorNumber"]);
            Assert.Equal("Hospital", api.Rows[0]["ClientName"]);

            // Each lookup with one key changed, or an id of -1, returns an empty table, not null
            // or an exception.
            Assert.Empty(DbInterface.GetClientEmail_Details(client, 4, Db.SqlServer).Rows);
            Assert.Empty(DbInterface.GetClientSMS_Details("NONE", 3, Db.SqlServer).Rows);
            Assert.Empty(DbInterface.GetCubsAPIInfo(debtor.ToString(), "3", "other-guid", 0, Db.SqlServer).Rows);
            Assert.Empty(DbInterface.GetPreSendEmailQueue(Db.SqlServer, -1).Rows);
            Assert.Empty(DbInterface.GetPreSendSMSQueue(Db.SqlServer, -1).Rows);
        }
    }
}
