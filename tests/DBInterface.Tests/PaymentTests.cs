/*
 * Covers the payment-plan lifecycle through DbInterface: scheduling instalment plans and charging
 * or failing instalments, storing completed payments on an existing or a new plan, paying against
 * a stored card-payment request, cancelling plans with a gateway log, and receipts. Plans are
 * identified by the CustomerOfferId these calls return, and a return of 0 means that the account,
 * GUID or plan did not match. Later calls in each test take that id, so the order of calls within
 * a test matters.
 */
using System.Data;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J22 to J26: payment plans, completed payments, card payments by request, cancellations and receipts.</summary>
    public class PaymentTests
    {
        /// <summary>
        /// Current time to the minute, used as the transaction date for completed payments.
        /// </summary>
        private static string Today()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// Builds a successful one-time card payment of 50. The storing calls treat plan 0 as a
        /// request for a new plan and a non-zero plan as the plan to add to, as the
        /// completed-payment test shows.
        /// </summary>
        private static CustomerCustomOffer Payment(long debtor, int plan, string transaction)
        {
            return new CustomerCustomOffer { CustomerOfferId = plan, CubsReferenceNo = debtor.ToString(), DateOfTransaction = Today(), PaymentAmount = 50, ModeOfPayment = "Card", Status = "Success", TransactionId = transaction, ApprovalCode = "A1", CustomerID = "C1", Status_Description = "Approved", isPartialPayment = "N", user = "web", CARD_ACCOUNT_NUMBER = "1111", planType = "OneTime" };
        }

        [Fact]
        public void SchedulePlan_CreatesInstalmentsThatAreChargedOneByOne()
        {
            long debtor = Db.Account();
            string guid = Db.Guid(debtor);

            // Three monthly instalments of 300, totalling 900, starting on the 31st day of a month
            // with the partial-payment flag Y.
            int plan = DbInterface.AddScheduleCustomerPayment(debtor.ToString(), "2026-01-31 10:00", "Monthly", 3, 300, 900, "Card", "Y", "web", "4242", guid, Db.SqlServer);
            Assert.True(plan > 0);
            // Each instalment date is counted from the start date, not from the previous
            // instalment. February is clamped to its last day and March returns to the 31st,
            // instead of staying on the 28th.
            Assert.Equal(new[] { new DateTime(2026, 1, 31, 10, 0, 0), new DateTime(2026, 2, 28, 10, 0, 0), new DateTime(2026, 3, 31, 10, 0, 0) },
                DbInterface.GetRecurringPaymentInstallments(plan, 0, Db.SqlServer).Rows.Cast<DataRow>().Select(r => (DateTime)r["DateOfTransaction"]));

            // The charge lands on the first instalment and returns its Sno. The failure call then
            // marks the next one, leaving the third Scheduled.
            int charged = DbInterface.UpdatePaymentScheduleStatus(new CustomerCustomOffer { CustomerOfferId = plan, PaymentAmount = 300, Status = "Success", BTTOken = "tok", Status_Description = "Approved", TransactionId = "T" + plan, CustomerID = "C1", ApprovalCode = "A1", BatchNo = "B1", CARD_ACCOUNT_NUMBER = "4242" }, 0, Db.SqlServer);
            Assert.Equal(1, DbInterface.UpdateFailedScheduleTransaction(plan, "card declined", 0, Db.SqlServer));
            // The plan was created with Y, and after this call the plan details show N.
            DbInterface.Update_PartialPaymentFlag(plan, 0, Db.SqlServer);
            // This call queues an email under the given template name for the plan. The last
            // assertion finds it by case number and GUID.
            DbInterface.GetCustomerOfferTransaction(plan, "PLAN_CREATED", Db.SqlServer);

            DataTable instalments = DbInterface.GetRecurringPaymentInstallments(plan, 0, Db.SqlServer);
            Assert.Equal(charged, instalments.Rows[0]["Sno"]);
            Assert.Equal(new[] { "Success", "Failed", "Scheduled" }, instalments.Rows.Cast<DataRow>().Select(r => (string)r["Status"]));
            Assert.Equal("card declined", instalments.Rows[1]["ErrorMessage"]);
            // The details come back as two tables, with plan rows first and the account row
            // second.
            DataSet details = DbInterface.Get_PlanAndAccountDetails(debtor.ToString(), "HOSP", 1, Db.SqlServer);
            Assert.Equal("N", details.Tables[0].Rows[0]["isPartialPayment"]);
            Assert.Equal(debtor, details.Tables[1].Rows[0]["DebtorNumber"]);
            // All three instalments are listed for the account GUID, whatever their status.
            Assert.Equal(3, DbInterface.GetPatientPaymentDetails(guid, Db.SqlServer).Rows.Count);
            Assert.Equal("PLAN_CREATED", Db.Query("SELECT template_name FROM tbl_PreSendEmailQueue WHERE caseno = @p0 AND cubs_ref_no = @p1", plan.ToString(), guid).Rows[0][0]);
        }

        [Fact]
        public void SchedulePlan_CallsOnWhatDoesNotExistChangeNothing()
        {
            long debtor = Db.Account();

            // The GUID does not belong to this debtor, so no plan is created and 0 comes back. The
            // next two calls show that unknown plan ids also change nothing and return 0.
            Assert.Equal(0, DbInterface.AddScheduleCustomerPayment(debtor.ToString(), "2026-02-01", "Weekly", 2, 150, 300, "ACH", "N", "ivr", "6789", "other-guid", Db.SqlServer));
            Assert.Equal(0, DbInterface.UpdatePaymentScheduleStatus(new CustomerCustomOffer { CustomerOfferId = -1, Status = "Success" }, 0, Db.SqlServer));
            Assert.Equal(0, DbInterface.UpdateFailedScheduleTransaction(-1, "card declined", 0, Db.SqlServer));
        }

        [Fact]
        public void CompletedPayment_IsStoredOnItsPlanOrANewOne()
        {
            long debtor = Db.Account();
            string guid = Db.Guid(debtor);

            int plan = DbInterface.ManageCustomerCompletePaymentV1(Payment(debtor, 0, "T1-" + debtor), "trk", guid, 0, Db.SqlServer);
            // Passing the existing plan id adds the payment to that plan and returns the same id.
            // Passing 0 creates a new plan flagged IsSettlement = 1.
            Assert.Equal(plan, DbInterface.ManageCustomerCompletePaymentSettlement(Payment(debtor, plan, "T2-" + debtor), "trk", guid, 0, 1, Db.SqlServer));
            int settlement = DbInterface.ManageCustomerCompletePaymentSettlement(Payment(debtor, 0, "T3-" + debtor), "trk", guid, 0, 1, Db.SqlServer);

            Assert.NotEqual(plan, settlement);
            Assert.Equal(new[] { "T1-" + debtor, "T2-" + debtor }, Db.Query("SELECT TransactionId FROM tbl_CustomerCustomOffer WHERE CustomerOfferId = @p0 ORDER BY Sno", plan).Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(1, Db.Query("SELECT IsSettlement FROM tbl_CustomerOffer WHERE CustomerOfferId = @p0", settlement).Rows[0][0]);
            // The same-day check returns the transaction id of the third and last stored payment.
            Assert.Equal("T3-" + debtor, DbInterface.CheckSameDayTransExists(guid, Db.SqlServer));
        }

        [Fact]
        public void CardPaymentByRequest_IsAcceptedPaidAndLinked()
        {
            long debtor = Db.Account();
            string request = "REQ" + debtor;
            Db.Query("INSERT INTO tbl_PCIRequest (RequestID, DebtorNumber, RefGUID, Amount) VALUES (@p0, @p1, @p2, 75.5)", request, debtor, Db.Guid(debtor));

            Assert.Equal(75.5, DbInterface.GetPCIRequestDetails(Db.SqlServer, request).Rows[0]["Amount"]);
            // Sets IsAccepted to 1 on the request, which is confirmed when the row is read again.
            DbInterface.UpdateTnCAndPayAuth(request, 1, Db.SqlServer);
            int plan = DbInterface.AddPCICustomerPayment(debtor.ToString(), Today(), "OneTime", 1, 75.5, 250.75, "Card", "T" + debtor, "A5", "Approved", "N", "pci", "4242", Db.Guid(debtor), Db.SqlServer);
            // Runs after the plan exists, linking the request to the new plan id and recording its
            // status.
            DbInterface.UpdatePCIStatus(request, "Paid", plan, Db.SqlServer);

            DataRow stored = DbInterface.GetPCIRequestDetails(Db.SqlServer, request).Rows[0];
            Assert.Equal(1, stored["IsAccepted"]);
            Assert.Equal("Paid", stored["PaymentStatus"]);
            Assert.Equal(plan, stored["CustomerOfferId"]);
            Assert.Equal("T" + debtor, Db.Query("SELECT TransactionId FROM tbl_CustomerCustomOffer WHERE CustomerOfferId = @p0", plan).Rows[0][0]);
            Assert.Empty(DbInterface.GetPCIRequestDetails(Db.SqlServer, "no-such-request").Rows);
        }

        [Fact]
        public void CancelPlan_CancelsOnlyActivePlansAndRecordsTheGateway()
        {
            long debtor = Db.Account();
            string guid = Db.Guid(debtor);
            int first = DbInterface.AddScheduleCustomerPayment(debtor.ToString(), "2026-02-01", "Weekly", 2, 150, 300, "ACH", "N", "ivr", "6789", guid, Db.SqlServer);
            int second = DbInterface.AddScheduleCustomerPayment(debtor.ToString(), "2026-02-01", "Monthly", 2, 150, 300, "Card", "N", "web", "4242", guid, Db.SqlServer);
            DbInterface.ManageCustomerCompletePaymentV1(Payment(debtor, 0, "T-" + debtor), "trk", guid, 0, Db.SqlServer);
            // An account with no payments gives an empty string.
            Assert.Equal("", DbInterface.CheckSameDayTransExists(Db.Guid(Db.Account()), Db.SqlServer));

            // The cancel call returns the plans it cancelled. Each is then logged with its 1-based
            // position and the total count, and the log query orders by that position.
            DataTable cancelled = DbInterface.Update_ManagePlan_On_CancelPlan("agent1", "Phone", guid, Db.SqlServer).Tables[0];
            foreach (DataRow row in cancelled.Rows)
            {
                DbInterface.Update_PaymentGatewayCancelStatement(guid, "CUST-" + row["CustomerOfferId"], true, (string)row["ModeOfPayment"], cancelled.Rows.Count, cancelled.Rows.IndexOf(row) + 1, "agent1", "Phone", Db.SqlServer);
            }

            // Only the two scheduled plans are cancelled. The plan holding the completed one-time
            // payment is not in the list.
            Assert.Equal(new[] { first, second }, cancelled.Rows.Cast<DataRow>().Select(r => (int)r["CustomerOfferId"]));
            // A second cancel finds no active plans and returns an empty table.
            Assert.Empty(DbInterface.Update_ManagePlan_On_CancelPlan("agent1", "Phone", guid, Db.SqlServer).Tables[0].Rows);
            Assert.Equal(new object[] { "CUST-" + first, "CUST-" + second }, Db.Query("SELECT CustNum FROM tbl_PlanGatewayCancelLog WHERE RefGUID = @p0 ORDER BY currentRowcount", guid).Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void Receipts_ListPaymentsAndAreEmailedOnlyWithAnAddress()
        {
            long debtor = Db.Account();
            long noEmail = Db.Account(email: "");
            string guid = Db.Guid(debtor);
            int plan = DbInterface.ManageCustomerCompletePaymentV1(Payment(debtor, 0, "T-" + debtor), "trk", guid, 0, Db.SqlServer);

            // One completed payment gives exactly one receipt row.
            DataRow payment = Assert.Single(DbInterface.Get_ReceiptData(guid, Db.SqlServer).Tables[0].Rows.Cast<DataRow>());
            int sno = (int)payment["Sno"];
            Assert.Equal("Lee", DbInterface.Get_ReceiptDownloadData(sno, Db.SqlServer).Rows[0]["RPNameLast"]);
            // The receipt email call returns 1 when it queues a message, and 0 when the account
            // has no email address.
            Assert.Equal(1, DbInterface.SendEmailAcknowledgment_Receipt(debtor.ToString(), guid, "RECEIPT", "", "", "", 0, "Payment", sno, Db.SqlServer));
            Assert.Equal(0, DbInterface.SendEmailAcknowledgment_Receipt(noEmail.ToString(), Db.Guid(noEmail), "RECEIPT", "", "", "", 0, "Payment", sno, Db.SqlServer));

            // The queued email is found by the receipt's Sno and carries the receipt type passed
            // in.
            DataRow queued = Db.Query("SELECT * FROM tbl_PreSendEmailQueue WHERE ReceiptSno = @p0", sno).Rows[0];
            Assert.Equal("rp@example.com", queued["to_emailid"]);
            Assert.Equal("Payment", queued["ReceiptType"]);
        }
    }
}
