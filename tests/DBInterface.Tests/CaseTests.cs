/*
 * Drives service requests, callbacks and contact details through DbInterface on SQL Server, and
 * checks the results through DbInterface reads and direct MariaDB reads with Db.Query. Each test
 * works on its own account from Db.Account. A service request has to be raised first, because the
 * case number it returns keys the ticket, read, tag and close calls.
 */
using System.Data;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J13 Raise and work service requests, J14 Request a callback, J15 Show contact details.</summary>
    public class CaseTests
    {
        [Fact]
        public void ServiceRequest_IsRaisedTicketedWorkedAndClosed()
        {
            long debtor = Db.Account();
            // Raising the request returns the new case number that keys every case call below.
            int caseno = DbInterface.RaiseSR_for_Custom_Offer_Request(new CustomerRequest { CubsReferenceNo = Db.Guid(debtor), ClientFunction = "CustomOffer", Remark = "lower payment", RequestAmount = "50" }, Db.SqlServer);

            // Links the case to dispute serial 7, which is read back from tbl_HCTT at the end.
            Assert.Equal(1, DbInterface.Insert_HCTT(caseno, 7, "CustomOffer", "N", "tbl_Disputes", "system", Db.SqlServer));
            DbInterface.UpdateReadStatus(caseno, Db.SqlServer);
            DbInterface.UpdateTagStatus(caseno.ToString(), "needs review", Db.SqlServer);
            Assert.Equal(1, DbInterface.CloseCase(caseno, "offer accepted", "csa1", "Billing", "CustomOffer", "csa2", Db.SqlServer));

            // The account is new, so exactly one request exists, and the read, tag and close calls
            // all show on it.
            DataRow request = Assert.Single(DbInterface.Get_PatientSRDetails(debtor.ToString(), Db.SqlServer).Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(caseno, request["caseno"]);
            Assert.Equal("Closed", request["Status"]);
            Assert.Equal(true, request["IsRead"]);
            DataRow remarks = DbInterface.Get_Capture_AgentRemarksDetails(caseno.ToString(), Db.SqlServer).Tables[0].Rows[0];
            Assert.Equal("needs review", remarks["TagRemarks"]);
            Assert.Equal("offer accepted", remarks["AgentRemarks"]);
            Assert.Equal(7, Db.Query("SELECT disputeSno FROM tbl_HCTT WHERE caseno = @p0", caseno).Rows[0][0]);
        }

        [Fact]
        public void ServiceRequest_CallsOnWhatDoesNotExistChangeNothing()
        {
            // A call on an unknown GUID or on case number -1 changes nothing and returns 0.
            Assert.Equal(0, DbInterface.RaiseSR_for_Custom_Offer_Request(new CustomerRequest { CubsReferenceNo = "no-such-guid", ClientFunction = "CustomOffer" }, Db.SqlServer));
            Assert.Equal(0, DbInterface.Insert_HCTT(-1, 7, "CustomOffer", "N", "tbl_Disputes", "system", Db.SqlServer));
            Assert.Equal(0, DbInterface.CloseCase(-1, "r", "csa1", "Billing", "f", "csa2", Db.SqlServer));
        }

        [Fact]
        public void Callback_IsOfferedRequestedAndCancelled()
        {
            string client = "CB" + Db.Unique();
            long debtor = Db.Account(client);
            string guid = Db.Guid(debtor);
            Db.Query("INSERT INTO tbl_CallBackTimeSlots (ClientCode, SlotTime) VALUES (@p0, '9 AM - 12 PM'), (@p0, '1 PM - 5 PM')", client);

            Assert.Equal(new[] { "9 AM - 12 PM", "1 PM - 5 PM" }, DbInterface.GetScheduleTimeForCallBackRequest(guid, Db.SqlServer).Rows.Cast<DataRow>().Select(r => (string)r["SlotTime"]));
            // With no callback pending, the case number comes back as an empty string.
            Assert.Equal("", DbInterface.GetCallbackCaseNum(guid, Db.SqlServer));
            // DateTime.MinValue is stored as a NULL call date, as the read-back shows; the new
            // case number comes back through the out parameter.
            Assert.Equal(1, DbInterface.InsertCallBackDetails(guid, debtor.ToString(), "5550102", DateTime.MinValue, "Pending", out int caseno, Db.SqlServer));
            Assert.Equal(caseno.ToString(), DbInterface.GetCallbackCaseNum(guid, Db.SqlServer));
            Assert.Equal(DBNull.Value, Db.Query("SELECT CallDate FROM tbl_Cases WHERE caseno = @p0", caseno).Rows[0][0]);

            Assert.Equal(1, DbInterface.CancelCallBackDetails(guid, Db.SqlServer));
            // A second cancel finds no pending callback and returns 0.
            Assert.Equal(0, DbInterface.CancelCallBackDetails(guid, Db.SqlServer));
            Assert.Equal("", DbInterface.GetCallbackCaseNum(guid, Db.SqlServer));
        }

        [Fact]
        public void ContactUs_IsTheAccountClientsCallCentre()
        {
            string client = "CC" + Db.Unique();
            Db.Query("INSERT INTO tbl_Clients (ClientCode, SourceSystem, ClientName, CallCenterPhone, CallCenterEmail) VALUES (@p0, 1, 'Hospital', '8005550100', 'help@hosp.org')", client);
            long debtor = Db.Account(client);

            // The phone and email come from the client row that matches the account's client code.
            DataRow contact = DbInterface.Get_ContactUsData(Db.Guid(debtor), Db.SqlServer).Tables[0].Rows[0];

            Assert.Equal("8005550100", contact["CallCenterPhone"]);
            Assert.Equal("help@hosp.org", contact["CallCenterEmail"]);
        }
    }
}
