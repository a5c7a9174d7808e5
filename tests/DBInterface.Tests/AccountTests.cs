/*
 * Checks DbInterface's account look-up, financial assistance, FAQ, profile, status and survey
 * calls against the SQL Server connection. Rows that no call writes are seeded, and rows that
 * calls only write are read back, directly in MariaDB through the Db helper. Each test builds its
 * own accounts, client codes and text from Db.Unique, so its rows stay apart from rows left by
 * other tests. Read calls are checked on the tables or data sets they return. Write calls are
 * checked on their returned counts and then on the rows read back with Db.Query.
 */
using System.Data;
using Xunit;

namespace DBInterface.Tests
{
    /// <summary>J16 to J21: account look-ups, financial assistance, FAQs, profile, status and surveys.</summary>
    public class AccountTests
    {
        [Fact]
        public void LookUp_FindsTheAccountByEachOfItsKeys()
        {
            // A fresh client code with source system 2 gives the look-ups below a client row only
            // this test owns, unlike Db.Account's default of HOSP with source 1.
            string client = "L" + Db.Unique();
            Db.Query("INSERT INTO tbl_Clients (ClientCode, SourceSystem, ClientName) VALUES (@p0, 2, 'Hospital Two')", client);
            string packet = "P" + Db.Unique();
            // Both accounts share one packet number, so packet-wide look-ups should return the
            // pair while the other look-ups return only debtor.
            long debtor = Db.Account(client, 2, packet: packet);
            long sibling = Db.Account(client, 2, packet: packet);
            string guid = Db.Guid(debtor);
            // The charges total 80.25 + 20 = 100.25, yet the balance checked next is the 250.75
            // that Db.Account writes, so the balance comes from the account row and not from
            // summing the charges.
            Db.Query("INSERT INTO tbl_Charges (DebtorNumber, ServiceDate, ChargeDesc, Amount) VALUES (@p0, '2026-01-05', 'ER visit', 80.25), (@p0, '2026-01-06', 'Lab', 20)", debtor);

            Assert.Equal(250.75m, DbInterface.Get_Patient_MinimalDetailsFirststep(guid, Db.SqlServer).Tables[0].Rows[0]["CurrentBalance"]);
            // Both charges are listed; the expected order, ER visit then Lab, matches both
            // insertion order and alphabetical order.
            Assert.Equal(new[] { "ER visit", "Lab" }, DbInterface.Get_PatientSummerOfChargeDesc(guid, Db.SqlServer).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["ChargeDesc"]));
            // Lee is the last name Db.Account writes; the debtor number and last name together
            // must match exactly one account.
            Assert.Equal(guid, Assert.Single(DbInterface.GetPatientAccountLastName(debtor.ToString(), "Lee", Db.SqlServer).Rows.Cast<DataRow>())["RefGUID"]);
            Assert.Equal(debtor, DbInterface.GetCustomerDetailsByID(guid, 0, Db.SqlServer).Rows[0]["DebtorNumber"]);
            Assert.Equal("Hospital Two", DbInterface.GetHospitalID(guid, 0, Db.SqlServer).Rows[0]["ClientName"]);
            // The debtor number, source system 2 and the new client code must all agree for the
            // account's RefGUID to come back.
            Assert.Equal(guid, DbInterface.GetGUID(debtor.ToString(), 2, client, 0, Db.SqlServer));
            // Given one debtor number, every account in its packet is returned, with the requested
            // one first here.
            Assert.Equal(new[] { debtor, sibling }, DbInterface.GetAllDebtorNumber(debtor.ToString(), 0, Db.SqlServer));
            Assert.Equal(packet, DbInterface.GetPacketNumber(debtor.ToString(), Db.SqlServer).Rows[0]["PacketNumber"]);
            // The client code comes back only when source system, debtor number and GUID all
            // agree.
            Assert.Equal(client, DbInterface.ValidateAndGetClientCode(Db.SqlServer, 2, debtor.ToString(), guid).Rows[0]["ClientCode"]);
        }

        [Fact]
        public void LookUp_KeysThatDoNotBelongTogetherFindNothing()
        {
            // Default client HOSP, source system 1 and no packet number.
            long debtor = Db.Account("HOSP", 1);
            string guid = Db.Guid(debtor);

            Assert.Empty(DbInterface.GetPatientAccountLastName(debtor.ToString(), "Roe", Db.SqlServer).Rows);
            // The account is source 1, so asking with source 2 finds nothing, and GetGUID returns
            // an empty string rather than null.
            Assert.Equal("", DbInterface.GetGUID(debtor.ToString(), 2, "HOSP", 0, Db.SqlServer));
            Assert.Empty(DbInterface.ValidateAndGetClientCode(Db.SqlServer, 1, debtor.ToString(), "other-guid").Rows);
            // Without a packet number the account still counts as a group of one.
            Assert.Equal(new[] { debtor }, DbInterface.GetAllDebtorNumber(debtor.ToString(), 0, Db.SqlServer));
            // An unknown debtor number gives null, not the one-element array returned above.
            Assert.Null(DbInterface.GetAllDebtorNumber("-1", 0, Db.SqlServer));
            Assert.Empty(DbInterface.Get_Patient_MinimalDetailsFirststep("no-such-guid", Db.SqlServer).Tables[0].Rows);
            Assert.Empty(DbInterface.GetCustomerDetailsByID("no-such-guid", 0, Db.SqlServer).Rows);
            Assert.Empty(DbInterface.GetPacketNumber("-1", Db.SqlServer).Rows);
        }

        [Fact]
        public void FinancialAssistance_UsesTheAccountsStateAndClient()
        {
            string client = "F" + Db.Unique();
            // The modulo keeps the state code to the letter plus at most eight digits, while it
            // still differs between tests.
            string state = "S" + Db.Unique() % 100000000;
            long debtor = Db.Account(client);
            string guid = Db.Guid(debtor);
            // Db.Account writes no state, so the state is set here before the state look-up.
            Db.Query("UPDATE tbl_Accounts SET State = @p1 WHERE DebtorNumber = @p0", debtor, state);
            Db.Query("INSERT INTO tbl_States VALUES (@p0, 'Test State')", state);
            // The two income rows share the client and state and differ only in the third value, 3
            // or 4, so the look-up below has to pick between them.
            Db.Query("INSERT INTO tbl_PersonAnnualIncome VALUES (@p0, @p1, 3, 75000), (@p0, @p1, 4, 90000)", client, state);
            Db.Query("INSERT INTO tbl_FinancialAssistanceForms (ClientCode, FormName, PDFLink) VALUES (@p0, 'Application', 'https://forms.example/fa.pdf')", client);

            Assert.Equal("Test State", DbInterface.Get_CheckstateofPatient(debtor.ToString(), Db.SqlServer).Rows[0]["StateName"]);
            // Passing 4 selects the 90000 row and not the 75000 one; the state and the GUID's
            // account narrow the rest.
            Assert.Equal(90000m, Assert.Single(DbInterface.Get_PersonAnnualIncome(4, state, guid, Db.SqlServer).Rows.Cast<DataRow>())["AnnualIncome"]);
            // A known GUID inserts one row, and the income argument is read back below from
            // Householdgrossincome.
            Assert.Equal(1, DbInterface.InsertFinanceAssistance(guid, 42000.50m, 4, "P1", "2", "Submitted", "web", "Patient", Db.SqlServer));
            Assert.Equal("https://forms.example/fa.pdf", DbInterface.GetFinancialAssitencePDFLinks(guid, Db.SqlServer).Rows[0]["PDFLink"]);
            Assert.Equal(42000.50m, Db.Query("SELECT Householdgrossincome FROM tbl_FinanceAssistance WHERE RefGUID = @p0", guid).Rows[0][0]);
            // An unknown GUID inserts nothing and returns 0.
            Assert.Equal(0, DbInterface.InsertFinanceAssistance("no-such-guid", 1m, 1, "", "0", "Submitted", "web", "Patient", Db.SqlServer));
        }

        [Fact]
        public void FaqAndStates_AreSelectedByFlagScoreAndName()
        {
            long unique = Db.Unique();
            // Each question ends in the unique number so that the filter below ignores FAQ rows
            // from other tests. The two authenticated rows split the score range at 50 and 51.
            Db.Query("INSERT INTO tbl_FAQ (IsAuth, MinScore, MaxScore, Question, Answer) VALUES (1, 0, 50, @p0, 'a'), (1, 51, 100, @p1, 'a'), (0, 0, 100, @p2, 'a')", "low " + unique, "high " + unique, "anonymous " + unique);
            // The B code holding Zz is inserted first, yet the check below expects Zy first, so
            // the list comes back sorted, by code or by name, and not in insertion order.
            Db.Query("INSERT INTO tbl_States VALUES (@p0, @p1), (@p2, @p3)", "B" + unique % 100000000, "Zz " + unique, "A" + unique % 100000000, "Zy " + unique);

            Func<int, int, string[]> faq = (auth, score) => DbInterface.Get_FaqData(auth, score, Db.SqlServer).Rows.Cast<DataRow>().Select(r => (string)r["Question"]).Where(q => q.EndsWith(" " + unique)).ToArray();
            // Score 30 falls in 0-50 and 80 falls in 51-100. With flag 0 only the anonymous row
            // matches, even though the high row's range also covers 80.
            Assert.Equal(new[] { "low " + unique }, faq(1, 30));
            Assert.Equal(new[] { "high " + unique }, faq(1, 80));
            Assert.Equal(new[] { "anonymous " + unique }, faq(0, 80));
            Assert.Equal(new[] { "Zy " + unique, "Zz " + unique }, DbInterface.GetStateList(Db.SqlServer).Rows.Cast<DataRow>().Select(r => (string)r["StateName"]).Where(n => n.EndsWith(" " + unique)));
        }

        [Fact]
        public void ProfileAndPreferences_AreStoredOnTheAccount()
        {
            long debtor = Db.Account();

            // The four flags map in order to OptOutEmail, OptOutHome, OptOutWork and OptOutMobile,
            // as the read-back shows; 1 is the count of updated rows.
            Assert.Equal(1, DbInterface.UpdateCommunicationPref(debtor.ToString(), 1, 0, 1, 0, Db.SqlServer));
            // The three phone arguments land in HomePhone, MobileNum and WorkPhone in that order;
            // this method returns its count as a long.
            Assert.Equal(1L, DbInterface.UpdateProfileinformationDetails(debtor.ToString(), "new@example.com", "1 Main St", "Apt 2", "Newark", "NJ", "07102", "5550001", "5550002", "5550003", Db.SqlServer));

            DataRow account = Db.Query("SELECT * FROM tbl_Accounts WHERE DebtorNumber = @p0", debtor).Rows[0];
            Assert.Equal(new object[] { true, false, true, false }, new[] { account["OptOutEmail"], account["OptOutHome"], account["OptOutWork"], account["OptOutMobile"] });
            Assert.Equal("new@example.com", account["EmailID"]);
            Assert.Equal(new object[] { "5550001", "5550002", "5550003" }, new[] { account["HomePhone"], account["MobileNum"], account["WorkPhone"] });
            // An unknown debtor updates nothing, so both methods return zero.
            Assert.Equal(0, DbInterface.UpdateCommunicationPref("-1", 1, 1, 1, 1, Db.SqlServer));
            Assert.Equal(0L, DbInterface.UpdateProfileinformationDetails("-1", "x@example.com", "", "", "", "", "", "", "", "", Db.SqlServer));
        }

        [Fact]
        public void StatusAndStrategy_AreChangedAndRecorded()
        {
            long patient = Db.Account();
            long ivr = Db.Account();

            // The user type recorded in history depends on the call: Patient here, IVR for
            // UpdateStatusPmtDoing, and the passed type for the cancelling call.
            DbInterface.UpdateStatus(0, Db.Guid(patient), "PP", "agent1", "FC2", Db.SqlServer);
            DbInterface.UpdateStatusPmtDoing(0, Db.Guid(ivr), "PD", "ivr", connstr: Db.SqlServer);
            DbInterface.UpdateStatuscancelling(Db.Guid(patient), "CX", "agent2", "Agent", "FC9", Db.SqlServer);
            DbInterface.SwitchStrategy(patient.ToString(), "STRATEGY2", "agent1", 0, Db.SqlServer);
            DbInterface.SwitchEmailStrategyToHold(ivr.ToString(), "agent2", "Dispute", "balance disputed", Db.SqlServer);

            // Ordering by Sno lists the history rows in the order of the three status calls.
            DataTable history = Db.Query("SELECT StatusCode, FinClass, AddedBy, UserType FROM tbl_StatusHistory WHERE DebtorNumber IN (@p0, @p1) ORDER BY Sno", patient, ivr);
            // An empty or null FinClass joins as nothing, which gives the double bar in the IVR
            // entry.
            Assert.Equal(new[] { "PP|FC2|agent1|Patient", "PD||ivr|IVR", "CX|FC9|agent2|Agent" }, history.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
            // On the account row the last status call wins, and SwitchStrategy sets the email
            // strategy.
            Assert.Equal("CX|FC9|STRATEGY2", string.Join("|", Db.Query("SELECT StatusCode, FinClass, EmailStrategy FROM tbl_Accounts WHERE DebtorNumber = @p0", patient).Rows[0].ItemArray));
            // The hold call sets HOLD on the account and logs the event source and details passed
            // to it.
            Assert.Equal("PD||HOLD", string.Join("|", Db.Query("SELECT StatusCode, FinClass, EmailStrategy FROM tbl_Accounts WHERE DebtorNumber = @p0", ivr).Rows[0].ItemArray));
            Assert.Equal("Dispute|balance disputed", string.Join("|", Db.Query("SELECT EventSource, Details FROM tbl_EmailStrategyLog WHERE DebtorNumber = @p0", ivr).Rows[0].ItemArray));
        }

        [Fact]
        public void ExitReasonAndRating_AreStored()
        {
            long debtor = Db.Account();

            DbInterface.Insert_ExitReason(Db.Guid(debtor), "trk", debtor.ToString(), "will call instead", Db.SqlServer);
            DbInterface.insert_PatientSurvey_StarRating(debtor.ToString(), "Payment", 4, "easy to pay", Db.SqlServer);

            // The exit reason is found by RefGUID, while the survey row below is matched on the
            // debtor number as text.
            Assert.Equal("will call instead", Db.Query("SELECT ExitReason FROM tbl_ExitReason WHERE RefGUID = @p0", Db.Guid(debtor)).Rows[0][0]);
            Assert.Equal("4|easy to pay", string.Join("|", Db.Query("SELECT RatingValue, Comments FROM tbl_PatientSurvey WHERE DebtorNumber = @p0", debtor.ToString()).Rows[0].ItemArray));
        }
    }
}
