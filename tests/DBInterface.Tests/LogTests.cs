/*
 * Checks that each logging call in DbInterface writes one row to its own table. It also checks
 * that a failing log write does not throw but reports through Trace and through a row in the error
 * table. Values are read back with direct SQL, keyed on a string built per test.
 */
using System.Data;
using System.Diagnostics;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J3 Log.</summary>
    public class LogTests
    {
        [Fact]
        public void EachLogCall_StoresItsRow()
        {
            string key = "R" + Db.Unique();
            DbInterface.Log_Error("Boom " + key, "at Page.Load", "Checkout", "10.0.0.5", "cust1", "Firefox", Db.SqlServer);
            DbInterface.Write2Log(key, "guid-1", "Landing", "Clicked pay", "remark", Db.SqlServer, "pay-link");
            // A 9000-character response is passed and its stored length is checked, so the column
            // must keep all 9000 characters without truncating them.
            DbInterface.LogApiRequest("<request/>", new string('r', 9000), "", key, Db.SqlServer);
            DbInterface.Log_CUBS_API_Response(key, "req", "resp", "PostPayment", "OK", 7, Db.SqlServer);
            DbInterface.Log_CUBS_API_Error(key, "req", "PostPayment", "timeout", Db.SqlServer);

            Assert.Equal("Checkout", Db.Query("SELECT ErrorPage FROM tbl_ErrorDetails WHERE ErrorMessage = @p0", "Boom " + key).Rows[0][0]);
            DataRow visit = Db.Query("SELECT * FROM tbl_Website_Tracking_Log WHERE TrackingID = @p0", key).Rows[0];
            // Write2Log takes no offer-id argument, and the stored row carries -999 in
            // CustomerOfferID.
            Assert.Equal("-999", visit["CustomerOfferID"]);
            Assert.Equal("pay-link", visit["LinkClicked"]);
            Assert.Equal(9000L, Convert.ToInt64(Db.Query("SELECT LENGTH(ResponseXml) FROM tbl_ApiRequestLog WHERE CubsReferenceNumber = @p0", key).Rows[0][0]));
            // The queue id passed as 7 is read back as an int.
            Assert.Equal(7, Db.Query("SELECT Response_Queue_ID FROM tbl_CUBS_API_Response_Log WHERE Reference_No = @p0", key).Rows[0][0]);
            Assert.Equal("timeout", Db.Query("SELECT Exception FROM tbl_CUBS_API_Error_Log WHERE Reference_No = @p0", key).Rows[0][0]);
        }

        [Fact]
        public void RefusedCall_IsTracedAndLoggedThroughLogError()
        {
            string request = "req-" + Db.Unique();
            StringWriter traced = new StringWriter();
            // The listener is added only around the call and removed in finally, so later tests do
            // not write into this writer even if the call throws.
            TextWriterTraceListener listener = new TextWriterTraceListener(traced);
            Trace.Listeners.Add(listener);
            try
            {
                // A null reference number breaks the column's not-null rule. No exception reaches
                // the test, so the call must catch the database error itself.
                DbInterface.Log_CUBS_API_Response(null, request, "resp", "PostPayment", "OK", 1, Db.SqlServer);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // The trace line carries both the database error text and the method name as context.
            Assert.Contains("Exception: Column 'Reference_No' cannot be null, Context: Log_CUBS_API_Response", traced.ToString());
            // The failed insert leaves no row in the response log.
            Assert.Empty(Db.Query("SELECT * FROM tbl_CUBS_API_Response_Log WHERE Request = @p0", request).Rows);
            DataTable errors = Db.Query("SELECT ErrorPage, ErrorTrace FROM tbl_ErrorDetails WHERE ErrorMessage = 'Column ''Reference_No'' cannot be null' AND ErrorTrace LIKE '%Log_CUBS_API_Response%'");
            Assert.NotEmpty(errors.Rows);
            Assert.Equal("LiveVox API", errors.Rows[0]["ErrorPage"]);
        }
    }
}
