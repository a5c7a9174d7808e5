/*
 * Checks that payment-call history is stored per transaction id and read back in insertion order,
 * request row before response row, with other transactions left out.
 */
using System.Data;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J2 Keep payment-call history.</summary>
    public class PaymentHistoryTests
    {
        [Fact]
        public void History_ReturnsTheRecordsOfOneTransactionOnly()
        {
            string transaction = "TX" + Db.Unique();
            DateTime requested = new DateTime(2026, 11, 30, 14, 5, 9);
            DbInterface.InsertTwilioPaymentHistory(Db.SqlServer, false, transaction, requested, "CH1", "", "");
            // The response row is four seconds later and carries an error code and message, where
            // the request row passes empty strings for both.
            DbInterface.InsertTwilioPaymentHistory(Db.SqlServer, true, transaction, requested.AddSeconds(4), "CH1", "E42", "Card declined");
            DbInterface.InsertTwilioPaymentHistory(Db.SqlServer, false, transaction + "-other", requested, "CH2", "", "");

            DataTable history = DbInterface.GetTwilioPaymentHistory(Db.SqlServer, transaction);

            // Exactly two rows come back. The row whose id only begins with this id is not
            // matched, so the read compares ids exactly.
            Assert.Equal(2, history.Rows.Count);
            Assert.Equal(false, history.Rows[0]["IsResponse"]);
            // The request time comes back as an equal DateTime, seconds included.
            Assert.Equal(requested, history.Rows[0]["LastRequestOn"]);
            Assert.Equal(true, history.Rows[1]["IsResponse"]);
            Assert.Equal("Card declined", history.Rows[1]["ErrorMessage"]);
        }
    }
}
