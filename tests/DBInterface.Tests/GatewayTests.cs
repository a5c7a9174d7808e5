/*
 * Exercises the payment-gateway calls of DbInterface: storing card and bank tokens on an account,
 * logging IVR payment attempts and their outcomes, and reading environment-specific gateway and
 * client settings. Each test seeds the rows it needs and calls the interface. It then reads the
 * tables back with raw SQL, so stored values are checked directly and not through the same
 * interface. Rows are keyed on values that each test builds for itself.
 */
using System.Data;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J27 Store payment tokens, J28 Log IVR payments, J29 Read payment-gateway settings.</summary>
    public class GatewayTests
    {
        [Fact]
        public void Tokens_AreStoredOnTheMatchingAccountOnly()
        {
            long debtor = Db.Account("HOSP", 1);

            // These three calls target one debtor number. The third names a different client code,
            // and the final assertion expects the first call's card values to survive it, so the
            // update matches on debtor, client and source system together.
            DbInterface.UpdateTokenAndCustomerID(debtor.ToString(), "HOSP", 1, "cust1", "tok1", "4242", "Visa", Db.SqlServer);
            DbInterface.UpdateACHTokenAndCustomerID(debtor.ToString(), "HOSP", 1, "ach1", "achtok1", Db.SqlServer);
            DbInterface.UpdateTokenAndCustomerID(debtor.ToString(), "OTHER", 1, "cust2", "tok2", "0000", "Amex", Db.SqlServer);

            // The six columns are joined with pipes in the order selected, so the expected string
            // also fixes column order. It shows that the ACH update left the card fields intact
            // and the card update left the ACH fields intact.
            Assert.Equal("cust1|tok1|4242|Visa|ach1|achtok1", string.Join("|", Db.Query("SELECT BTCustomerID, BTToken, CardLastFour, CardType, ACHCustomerID, ACHToken FROM tbl_Accounts WHERE DebtorNumber = @p0", debtor).Rows[0].ItemArray));
        }

        [Fact]
        public void IvrPayments_AreLoggedFoundAgainAndAnswered()
        {
            // The debtor is narrowed into int range because the duplicate lookup and the log
            // insert take an int debtor number.
            int debtor = (int)(Db.Unique() % int.MaxValue);
            // Before any insert, the duplicate lookup returns 0, the value that means no matching
            // payment.
            Assert.Equal(0, DbInterface.GetDuplicate_LiveVox_Payment("4242", 100.5, "HOSP", debtor, Db.SqlServer));

            long first = DbInterface.Insert_LiveVoxAPILog_Payment("4242", 100.5, "10001", "HOSP", 1, debtor, "Card", Db.SqlServer);
            // This second insert leaves out the payment-type argument and passes the connection by
            // name, so it relies on that parameter's default.
            long second = DbInterface.Insert_LiveVoxAPILog_Payment("4242", 100.5, "10001", "HOSP", 1, debtor, connstr: Db.SqlServer);
            DbInterface.Update_Response_LiveVoxAPILog(first, "Success", "{\"id\":1}", 12, Db.SqlServer);
            DbInterface.Update_Error_LiveVoxAPILog(second, "gateway timeout", Db.SqlServer);

            Assert.True(second > first);
            // Two rows now match and the lookup returns the second, higher id. Changing only the
            // amount (100.25 against 100.5) finds nothing, so the amount is part of the match.
            Assert.Equal(second, DbInterface.GetDuplicate_LiveVox_Payment("4242", 100.5, "HOSP", debtor, Db.SqlServer));
            Assert.Equal(0, DbInterface.GetDuplicate_LiveVox_Payment("4242", 100.25, "HOSP", debtor, Db.SqlServer));
            // The response update stores the 12 in CustomerOfferID and leaves ErrorMessage null.
            // The null joins as an empty field after the last pipe.
            Assert.Equal("Success|{\"id\":1}|12|", string.Join("|", Db.Query("SELECT Status, Response, CustomerOfferID, ErrorMessage FROM tbl_LiveVoxAPILog WHERE sno = @p0", first).Rows[0].ItemArray));
            Assert.Equal("gateway timeout", Db.Query("SELECT ErrorMessage FROM tbl_LiveVoxAPILog WHERE sno = @p0", second).Rows[0][0]);
        }

        [Fact]
        public void GatewaySettings_AreReadForLiveAndUatOnly()
        {
            string vendor = "V" + Db.Unique();
            // Three environments are seeded for one vendor. DEMO is the control row that the reads
            // must not return.
            Db.Query("INSERT INTO tbl_ApiDetails VALUES ('LIVE', @p0, 'https://pay', 'https://vault', 'https://wallet', 'tokL', 'idL', 'secL'), ('UAT', @p0, 'https://uat/pay', 'https://uat/vault', 'https://uat/wallet', 'tokU', 'idU', 'secU'), ('DEMO', @p0, 'x', 'x', 'x', 'x', 'x', 'x')", vendor);

            DbInterface.GetClientPaymentApi("UAT", vendor, Db.SqlServer, 0, out string payment, out string vault, out string wallet);
            DbInterface.CreateDebitToken("LIVE", vendor, Db.SqlServer, 0, out string token);
            DbInterface.GetMerchantCredentials("LIVE", vendor, Db.SqlServer, "guid", 0, out string clientId, out string secret);
            // Only LIVE and UAT are read. For DEMO the out values come back as empty strings even
            // though a row exists.
            DbInterface.GetClientPaymentApi("DEMO", vendor, Db.SqlServer, 0, out string other, out _, out _);

            Assert.Equal(new[] { "https://uat/pay", "https://uat/vault", "https://uat/wallet" }, new[] { payment, vault, wallet });
            Assert.Equal("tokL", token);
            Assert.Equal(new[] { "idL", "secL" }, new[] { clientId, secret });
            Assert.Equal("", other);
        }

        [Fact]
        public void ClientSettings_AreReadForTheAccountsClient()
        {
            string client = "G" + Db.Unique();
            long debtor = Db.Account(client);
            Db.Query("INSERT INTO tbl_ClientPaymentSettings VALUES (@p0, 'LIVE', 'cid-live', 'Hospital'), (@p0, 'UAT', 'cid-uat', 'Test')", client);
            Db.Query("INSERT INTO tbl_EasyPayConfiguration (ClientCode, MerchantID, ApiUrl) VALUES (@p0, 'M1', 'https://easypay.example')", client);
            Db.Query("INSERT INTO tbl_PaymentGatewayCredentials VALUES (@p0, 'Gateway', 'key', 'secret')", client);

            // Resolves the client code from a debtor number given as text.
            DbInterface.GetClientid(debtor.ToString(), Db.SqlServer, 0, out string clientCode);
            // Two rows exist for this client, so getting the UAT values back shows that the
            // environment argument filters the row.
            DbInterface.GetClientPaymentCode("UAT", client, Db.SqlServer, 0, out string clientId, out string clientType);
            // An unknown debtor gives an empty client code, not an exception.
            DbInterface.GetClientid("-1", Db.SqlServer, 0, out string unknown);

            Assert.Equal(client, clientCode);
            Assert.Equal(new[] { "cid-uat", "Test" }, new[] { clientId, clientType });
            Assert.Equal("", unknown);
            // The merchant configuration is reached through the account's GUID, not through the
            // client code.
            Assert.Equal("M1", DbInterface.GetEasyPayConfiguration(Db.Guid(debtor), Db.SqlServer).Rows[0]["MerchantID"]);
            Assert.Equal("key", DbInterface.Get_PaymentGatewayCredentials(client, 0, Db.SqlServer).Rows[0]["MerchantKey"]);
            // An unknown GUID yields an empty table, not null.
            Assert.Empty(DbInterface.GetEasyPayConfiguration("no-such-guid", Db.SqlServer).Rows);
        }
    }
}
