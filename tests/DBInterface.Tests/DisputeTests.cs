/*
 * Checks DbInterface's dispute calls, where each insert returns a count and the serial numbers of
 * the rows it wrote. Files are then bulk-added from tables built by Files and linked to a dispute
 * by those serial numbers, and display and file-data calls read them back. Unknown GUIDs store
 * nothing, and insurance and payment disputes flagged Y add one row per account in the packet.
 * Checks go through DbInterface on SQL Server and through Db.Query on MariaDB.
 */
using System.Data;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J8 to J12: disputes, with their bulk-copied files.</summary>
    public class DisputeTests
    {
        /// <summary>
        /// Builds the table the bulk file-insert methods take. sourceKey names the byte column, and
        /// the link column is BankruptcySno for FileDatebytes and InsuSno for any other key. Rows
        /// are added by position, so the tuple order must follow the column order.
        /// </summary>
        private static DataTable Files(string sourceKey, params (long Debtor, string Name, byte[] Data, int Sno)[] rows)
        {
            DataTable files = new DataTable();
            files.Columns.Add("Userguid");
            files.Columns.Add("RefGuid");
            files.Columns.Add("DebtorNumber", typeof(long));
            files.Columns.Add("FileName");
            files.Columns.Add(sourceKey, typeof(byte[]));
            files.Columns.Add(sourceKey == "FileDatebytes" ? "BankruptcySno" : "InsuSno", typeof(int));
            foreach ((long debtor, string name, byte[] data, int sno) in rows)
            {
                // Userguid and RefGuid both take the account's GUID, and sno is the dispute serial
                // that the file belongs to.
                files.Rows.Add(Db.Guid(debtor), Db.Guid(debtor), debtor, name, data, sno);
            }
            return files;
        }

        [Fact]
        public void Bankruptcy_IsStoredUpdatedAndReadBackWithItsFiles()
        {
            long debtor = Db.Account();
            string guid = Db.Guid(debtor);
            // 20000 bytes cycling through 0-255, so the read-back compares a multi-kilobyte file
            // byte for byte.
            byte[] notice = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();

            // Serial 0 means insert, and the new serial comes back through sno.
            Assert.Equal(1, DbInterface.Insert_Dispute_Bankuptcy_Data(guid, "trk", new DateTime(2026, 5, 1), "BK-1", "Chapter 7", "J Law", "5551112222", notice, "notice.pdf", 0, out int sno, Db.SqlServer));
            Assert.True(sno > 0);
            // Passing the existing serial updates that row in place, so the same serial returns
            // and only BK-2 remains on display.
            Assert.Equal(1, DbInterface.Insert_Dispute_Bankuptcy_Data(guid, "trk", new DateTime(2026, 6, 1), "BK-2", "Chapter 13", "J Law", "5551112222", notice, "notice.pdf", sno, out int updated, Db.SqlServer));
            Assert.Equal(sno, updated);
            // Both files are linked to the bankruptcy through its serial.
            DbInterface.InsertImagesToDatabase(Files("FileDatebytes", (debtor, "a.pdf", notice, sno), (debtor, "b.png", new byte[] { 9, 8, 7 }, sno)), Db.SqlServer);

            DataSet shown = DbInterface.GET_DisplayBankuptcy(guid, debtor.ToString(), Db.SqlServer);
            Assert.Equal("BK-2", Assert.Single(shown.Tables[0].Rows.Cast<DataRow>())["CaseNumber"]);
            Assert.Equal(new[] { "a.pdf", "b.png" }, shown.Tables[1].Rows.Cast<DataRow>().Select(r => (string)r["FileName"]));
            // A file has its own Sno, distinct from the bankruptcy's, and fetching file data needs
            // both.
            int fileSno = (int)shown.Tables[1].Rows[0]["Sno"];
            Assert.Equal(notice, DbInterface.Get_BankruptcyFileData(fileSno, sno, Db.SqlServer).Rows[0]["UploadedFileData"]);
            // refGUID is taken from the RefGuid column of the bulk-added table.
            Assert.Equal(guid, Db.Query("SELECT refGUID FROM tbl_HC_Bankruptcy_MultFileUpld WHERE Sno = @p0", fileSno).Rows[0][0]);
        }

        [Fact]
        public void Disputes_ForAnUnknownAccountStoreNothing()
        {
            // With no matching account each insert returns 0, leaves the out serial at 0 and the
            // id list empty.
            Assert.Equal(0, DbInterface.Insert_Dispute_Bankuptcy_Data("no-such-guid", "trk", new DateTime(2026, 5, 1), "BK", "Chapter 7", "J Law", "555", new byte[] { 1 }, "n.pdf", 0, out int sno, Db.SqlServer));
            Assert.Equal(0, sno);
            Assert.Equal(0, DbInterface.InsertUpdate_Attorney_Data("no-such-guid", "trk", "J Law", "555", "1 Main St", "r", "NY", "NYC", "10001", 0, out int attorney, Db.SqlServer));
            Assert.Equal(0, DbInterface.Insert_Dispute_PmtNotReflectedData("no-such-guid", "trk", DateTime.MinValue, 1m, "r", "Y", out List<int> ids, Db.SqlServer));
            Assert.Empty(ids);
        }

        [Fact]
        public void Insurance_CoversThePacketWhenAskedAndKeepsItsFiles()
        {
            string packet = "P" + Db.Unique();
            long first = Db.Account(packet: packet);
            long second = Db.Account(packet: packet);

            // Flag Y covers the packet, so two rows are added and ids holds one serial per
            // account; the MinValue date is stored as NULL.
            Assert.Equal(2, DbInterface.Insert_Dispute_Insurence_Data(Db.Guid(first), "trk", DateTime.MinValue, "Acme Health", "Ann Lee", "POL-1", "G-1", new byte[] { 1 }, "card.png", "Group", 1, "8005550100", "Primary", "Employer", "5550101", "PPO", "Y", 0, out List<int> ids, Db.SqlServer));
            // Flag N adds a row for this account only, and a null file with a null name is
            // accepted.
            Assert.Equal(1, DbInterface.Insert_Dispute_Insurence_Data(Db.Guid(first), "trk", new DateTime(2026, 1, 2), "Beta Care", "Ann Lee", "POL-2", "G-2", null, null, "Group", 1, "8005550100", "Secondary", "Employer", "5550101", "HMO", "N", 0, out List<int> alone, Db.SqlServer));
            // Both files are attached to the first insurance row through ids[0].
            DbInterface.InsertImagesToInsurance(Files("UploadedFileData", (first, "front.jpg", new byte[] { 1, 1 }, ids[0]), (first, "back.jpg", new byte[] { 2, 2, 2 }, ids[0])), Db.SqlServer);

            DataSet shown = DbInterface.GET_DisplayInsurence(Db.Guid(first), Db.SqlServer);
            Assert.Equal(new[] { "Acme Health", "Beta Care" }, shown.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["InsuranceCompanyName"]));
            Assert.Equal(DBNull.Value, shown.Tables[0].Rows[0]["InjuryDate"]);
            Assert.Equal(new DateTime(2026, 1, 2), shown.Tables[0].Rows[1]["InjuryDate"]);
            Assert.Equal(2, shown.Tables[1].Rows.Count);
            // The second account sees the insurance that was filed for the whole packet.
            Assert.Equal("Acme Health", DbInterface.GET_DisplayInsurence(Db.Guid(second), Db.SqlServer).Tables[0].Rows[0]["InsuranceCompanyName"]);
            int fileSno = (int)shown.Tables[1].Rows[1]["Sno"];
            Assert.Equal(new byte[] { 2, 2, 2 }, DbInterface.Get_InsurenceFileData(fileSno, ids[0], Db.SqlServer).Rows[0]["UploadedFileData"]);
            // The file's Sno paired with another insurance serial returns no rows, so both numbers
            // must match.
            Assert.Empty(DbInterface.Get_InsurenceFileData(fileSno, alone[0], Db.SqlServer).Rows);
        }

        [Fact]
        public void Attorney_IsInsertedThenUpdated()
        {
            long debtor = Db.Account();
            string guid = Db.Guid(debtor);

            // The same insert-then-update rule as for bankruptcy applies: 0 inserts, and an
            // existing serial updates that row.
            Assert.Equal(1, DbInterface.InsertUpdate_Attorney_Data(guid, "trk", "J Law", "5550100", "1 Main St", "represented", "NY", "New York", "10001", 0, out int sno, Db.SqlServer));
            Assert.Equal(1, DbInterface.InsertUpdate_Attorney_Data(guid, "trk", "K Law", "5550199", "2 Side St", "changed firm", "NJ", "Newark", "07102", sno, out int updated, Db.SqlServer));

            Assert.Equal(sno, updated);
            DataRow attorney = Assert.Single(DbInterface.GET_DisplayAttorney(guid, debtor.ToString(), Db.SqlServer).Rows.Cast<DataRow>());
            Assert.Equal("K Law", attorney["AttorneyName"]);
            // The ZIP stays a string, which keeps its leading zero.
            Assert.Equal("07102", attorney["ZIPCode"]);
        }

        [Fact]
        public void AmountDisputes_AreStoredPerAccountOrPacketWithTheirFiles()
        {
            string packet = "P" + Db.Unique();
            long first = Db.Account(packet: packet);
            long second = Db.Account(packet: packet);
            string guid = Db.Guid(first);

            // Both packet accounts are listed, in the order they were created.
            Assert.Equal(new[] { first, second }, DbInterface.Get_AccountsInPacket(guid, Db.SqlServer).Rows.Cast<DataRow>().Select(r => (long)r["DebtorNumber"]));
            // Flag Y adds one payment dispute per packet account, hence 2.
            Assert.Equal(2, DbInterface.Insert_Dispute_PmtNotReflectedData(guid, "trk", new DateTime(2026, 3, 3), 125.50m, "paid by check", "Y", out List<int> payments, Db.SqlServer));
            // A null flag adds one row for this account only, since the second account ends with
            // just the payment dispute.
            Assert.Equal(1, DbInterface.Insert_Dispute_AdjustmentNotReflectedData(guid, "trk", DateTime.MinValue, 10m, "adjustment", null, out List<int> adjustments, Db.SqlServer));
            Assert.Equal(1, DbInterface.Insert_Dispute_Service_billed_was_not_providedData(guid, "trk", new DateTime(2026, 2, 2), 99.99m, "never seen", "N", out List<int> services, Db.SqlServer));
            DbInterface.InsertImagesToPmtnotReflected(Files("UploadedFileData", (first, "check.png", new byte[] { 5 }, payments[0]), (first, "statement.pdf", new byte[] { 6, 6 }, payments[0])), Db.SqlServer);
            DbInterface.InsertImagesToAdjustmentnotReflected(Files("UploadedFileData", (first, "letter.pdf", new byte[] { 7 }, adjustments[0]), (first, "bill.pdf", new byte[] { 8 }, adjustments[0])), Db.SqlServer);

            DataTable disputes = DbInterface.Get_DisputeAccountData(guid, Db.SqlServer);
            // All three dispute kinds come back for the first account in this order, each with its
            // amount and date.
            Assert.Equal(new[] { "PaymentNotReflected", "AdjustmentNotReflected", "ServiceNotProvided" }, disputes.Rows.Cast<DataRow>().Select(r => (string)r["DisputeType"]));
            Assert.Equal(125.50m, disputes.Rows[0]["Amount"]);
            Assert.Equal(DBNull.Value, disputes.Rows[1]["DisputeDate"]);
            // The second account has only the payment dispute that the Y flag copied to it.
            Assert.Equal(1, DbInterface.Get_DisputeAccountData(Db.Guid(second), Db.SqlServer).Rows.Count);
            // Each file row keeps the dispute serial it was linked to and the account's GUID.
            Assert.Equal(2, Db.Query("SELECT * FROM tbl_HC_PaymentNotRefed_MultFileUpld WHERE PaymentNotRefltSno = @p0 AND refGUID = @p1", payments[0], guid).Rows.Count);
            Assert.Equal(2, Db.Query("SELECT * FROM tbl_HC_AdjustmentNotReflected_MultFileUpld WHERE AdjustmentNotRefltSno = @p0", adjustments[0]).Rows.Count);
        }

        [Fact]
        public void OtherFeedback_IsStoredWithOrWithoutAFile()
        {
            long debtor = Db.Account();

            // With null data and name the row stores NULL FileData; the out value is that row's
            // Sno.
            Assert.Equal(1, DbInterface.Insert_Dispute_OtherFeedbackData(Db.Guid(debtor), "trk", "no file", null, null, out int plain, Db.SqlServer));
            Assert.Equal(1, DbInterface.Insert_Dispute_OtherFeedbackData(Db.Guid(debtor), "trk", "see file", new byte[] { 1, 2 }, "f.txt", out int withFile, Db.SqlServer));

            Assert.Equal(DBNull.Value, Db.Query("SELECT FileData FROM tbl_DisputeOtherFeedback WHERE Sno = @p0", plain).Rows[0][0]);
            Assert.Equal("f.txt", Db.Query("SELECT FileName FROM tbl_DisputeOtherFeedback WHERE Sno = @p0", withFile).Rows[0][0]);
        }
    }
}
