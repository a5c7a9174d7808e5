/*
 * Wraps SQL Server stored procedures, plus one text query, in static methods. Each method opens a
 * fresh SqlConnection from connstr, binds its parameters by name, and returns a DataTable,
 * DataSet, scalar, output value or row count. Most methods open the connection outside their try
 * block, so an unreachable server throws to the caller. Failures during execution are caught,
 * written by Log_Error and replaced by a default such as an empty table, 0 or "". Methods that
 * take a log serial also mark that API log row on failure; serial 0 is ignored. Acknowledgements
 * chain a contact lookup, a title-cased name lookup, then the email and SMS queue procedures, and
 * no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;


namespace DBInterface
{
    public static class DbInterface
    {
        public static void OpenConnection(string connstr)
        {
        }


        #region Send OTP : SSP OTP PIN Generate

        public static DataTable GetPreSendEmailQueue(string connstr, long ID)
        {

            DataTable dt = new DataTable();
            OpenConnection(connstr);
            // Disposing the connection at the end of the using block closes it even when the work
            // inside throws. Every database method below uses the same nesting of connection,
            // command and adapter or reader.
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Open sits outside the try below. A bad or empty connection string, or an
                // unreachable server, therefore raises to the caller instead of being logged and
                // turned into a default.
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_GETPreSendEmailQueueForOTP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Sno", ID);

                    // The adapter wraps the configured command. Because the connection is already
                    // open, Fill leaves it open afterwards, and the using block closes it.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            // Filling a DataTable keeps only the first result set the procedure
                            // returns; any later sets are not kept.
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            // Log_Error stores the message and stack trace with this machine's
                            // IPv4 address and an empty browser field. Its own connection also
                            // opens outside a try, so if the database is down, that exception
                            // escapes from this catch block.
                            Log_Error(ex.Message, ex.StackTrace, "Email OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the email configuration rows for one client code and source system. The two
        /// parameters are added in the opposite order to the signature. That order does not matter,
        /// because stored-procedure parameters are matched by name, not by position.
        /// </summary>
        public static DataTable GetClientEmail_Details(string ClientCode, int SourceSystem, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_Hospital_to_ClientEmail_Details", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@SourceSystem", SourceSystem);
                    cmd.Parameters.AddWithValue("@ClientCode", ClientCode);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        public static void InsertMailIntoExceptionLog(int iMessageID, string strMethodName, string strExceptionMsg, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_Insert_PreSendEmail_Exception", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Exception", strExceptionMsg);
                    cmd.Parameters.AddWithValue("@Method", strMethodName);
                    cmd.Parameters.AddWithValue("@MessageID", iMessageID);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Mail OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Marks queued email iMessageID as handed off, storing the provider transmission ID and
        /// the final rendered body. Returns true only when ExecuteNonQuery reports at least one
        /// affected row. Zero rows, a -1 from a procedure that suppresses row counts, or a caught
        /// exception all yield false.
        /// </summary>
        public static bool UpdateEmailAsSent(int iMessageID, string strTransmissionId, string strFinalMessageBody, string connstr)
        {
            int result = 0;
            bool msgstatus = false;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_UpdateEmailAsPushedToSparkPost", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Sno", iMessageID);
                    cmd.Parameters.AddWithValue("@TransmissionID", strTransmissionId);
                    cmd.Parameters.AddWithValue("@FinalMessageBody", strFinalMessageBody);
                    try
                    {
                        result = cmd.ExecuteNonQuery();
                        // A count such as 1 sets true; 0 or -1 leaves the initial false untouched.
                        if (result > 0)
                            msgstatus = true;
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "UpdateEmailAsSent", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        msgstatus = false;
                    }
                }
            }
            return msgstatus;
        }

        public static void Insert_EmailPatientNotes(string CustomerID, string Notes, string ststusCode, string CurrentFC, string updateFC, string Addedby, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_PatientNotes", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNum", CustomerID);
                    cmd.Parameters.AddWithValue("@comment", Notes);
                    cmd.Parameters.AddWithValue("@StatusCode", ststusCode);
                    cmd.Parameters.AddWithValue("@CurrentFC", CurrentFC);
                    cmd.Parameters.AddWithValue("@updateFC", updateFC);
                    cmd.Parameters.AddWithValue("@Addedby", Addedby);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Sparkpost OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }


        public static long InsertGenerateOTP(string strMobile, string strEmailID, string strOTP, string strSSN, string strCubRefNo
                                                , string strUserGUID, string strTrackingID, int intAttemptTimes, string strAttemptStatus, string connstr)
        {
            long Pin = 0;
            try
            {
                OpenConnection(connstr);
                using (SqlConnection conn = new SqlConnection(connstr))
                {
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SP_MA_InertOTP_RCMSPP", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@MobileNo", strMobile);
                        cmd.Parameters.AddWithValue("@EmailID", strEmailID);
                        cmd.Parameters.AddWithValue("@OTP", strOTP);
                        cmd.Parameters.AddWithValue("@SSN", strSSN);
                        cmd.Parameters.AddWithValue("@CubrefNum", strCubRefNo);
                        cmd.Parameters.AddWithValue("@RefGUID", strUserGUID);
                        cmd.Parameters.AddWithValue("@TrackingID", strTrackingID);
                        cmd.Parameters.AddWithValue("@AttemptTimes", intAttemptTimes);
                        cmd.Parameters.AddWithValue("@AttemptStatus", strAttemptStatus);
                        // @Pin is declared BigInt with Output direction, so its value is only
                        // meaningful after ExecuteNonQuery has completed.
                        SqlParameter objParam = new SqlParameter("@Pin", SqlDbType.BigInt);
                        objParam.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(objParam);
                        try
                        {
                            cmd.ExecuteNonQuery();
                            // Convert.ToInt64 throws InvalidCastException when the output comes
                            // back as SQL NULL (DBNull). The inner catch logs that and Pin stays
                            // 0, so 0 means no code was stored or read.
                            Pin = Convert.ToInt64(objParam.Value);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "InsertGenerateOTP", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log_Error(ex.Message, ex.StackTrace, "InertGenerateOTP : SP_MA_InertOTP_RCMSPP ", GetIPAddress(), "", GetBrowserDetails(), connstr);
                return Pin;
            }
            return Pin;
        }

        public static string SendAcknowledgment_Email_GenerateOTP(string UserGUID, string caseno, string Body_Format, string From_CsaID, string agent_dept
                                                                        , string template_name, string email_source, string strEmailID, string strRPFullName
                                                                        , string from_emailid, string from_name, string connstr)
        {
            string sSno = "";
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_Insert_AutoSendEmailQueue_ForPayAcknoledgement_SSPEmailOtp", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@cubs_ref_no", UserGUID);
                    cmd.Parameters.AddWithValue("@caseno", caseno);
                    cmd.Parameters.AddWithValue("@from_emailid", from_emailid);
                    cmd.Parameters.AddWithValue("@from_name", from_name);
                    cmd.Parameters.AddWithValue("@Body_Format", Body_Format);
                    cmd.Parameters.AddWithValue("@From_CsaID", From_CsaID);
                    cmd.Parameters.AddWithValue("@FileAttachmentFlag", "N");
                    cmd.Parameters.AddWithValue("@agent_dept", agent_dept);
                    cmd.Parameters.AddWithValue("@template_name", template_name);
                    cmd.Parameters.AddWithValue("@email_source", email_source);
                    cmd.Parameters.AddWithValue("@to_emailid", strEmailID);
                    cmd.Parameters.AddWithValue("@RPFullName", strRPFullName);
                    // BigInt output for the new queue serial, read back after execution and turned
                    // into a string for the caller.
                    SqlParameter objParam = new SqlParameter("@Sno", SqlDbType.BigInt);
                    objParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(objParam);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        // Convert.ToString maps a NULL output (DBNull) to "". An empty return can
                        // therefore mean either no serial was assigned or a caught failure.
                        sSno = Convert.ToString(objParam.Value);
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "SendOTPPreSendEmailQueue()", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return sSno;
        }

        public static string SendOTPPreSendSMSQueue(string cubs_ref_no, string strTrackingID, string strSMS_TemplateID, string strOriginator, string strTo_MobileNo
                                                            , string strBody_Format, string strSMS_source, string connstr)
        {
            // Keeps only the digits, so "(555) 010-1234" becomes "5550101234". A null
            // strTo_MobileNo throws NullReferenceException here, before the connection is created,
            // and nothing is logged.
            var numericCharacters = string.Join("", strTo_MobileNo.ToCharArray().Where(Char.IsDigit));

            string pattern = @"^\d{10}$";

            // Exactly ten digits get the prefix 1, so "5550101234" is sent as "15550101234". Any
            // other digit count leaves strTo_MobileNo as it was passed, punctuation included. For
            // example, "+1 555 010 1234" has eleven digits and goes out unchanged.
            if (Regex.IsMatch(numericCharacters, pattern))
            {
                strTo_MobileNo = "1" + numericCharacters;

            }

            string sSno = "";
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_Insert_PreSendSMSQueue", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@cubs_ref_no", cubs_ref_no);
                    cmd.Parameters.AddWithValue("@SMS_TemplateID", strSMS_TemplateID);
                    cmd.Parameters.AddWithValue("@Originator", strOriginator);
                    cmd.Parameters.AddWithValue("@To_MobileNo", strTo_MobileNo);
                    cmd.Parameters.AddWithValue("@Body_Format", strBody_Format);
                    cmd.Parameters.AddWithValue("@SMS_source", strSMS_source);
                    // The output is named @sno in lower case here, while the email queue uses
                    // @Sno. Parameter names are matched against the procedure's own declaration.
                    SqlParameter objParam = new SqlParameter("@sno", SqlDbType.BigInt);
                    objParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(objParam);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        sSno = Convert.ToString(objParam.Value);
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "SendOTPPreSendSMSQueue()", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return sSno;
        }

        public static DataTable GetCubsAPIInfo(string UserID, string strSourcesystem, string strRefguid, long logsno, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("GET_CALLING_CUBS_API_Information", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CUBSNO", UserID);
                    cmd.Parameters.AddWithValue("@SourceSystem", strSourcesystem);
                    cmd.Parameters.AddWithValue("@RefGuid", strRefguid);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            // ds is never null here, so the test reduces to whether the procedure
                            // returned any result set. With none, a new empty table is returned
                            // instead of failing on Tables[0].
                            dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            // The error text is prefixed "Exception: " and suffixed with the
                            // method name as context, so the API log row shows where the read
                            // failed.
                            if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: GetCubsAPIInfo", connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Records a failure for one queued SMS message in the SMS exception table. It takes the
        /// same three values as InsertMailIntoExceptionLog, in the same parameter names.
        /// </summary>
        public static void InsertSMSIntoExceptionLog(int iMessageID, string strMethodName, string strExceptionMsg, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_Insert_PreSendSMS_Exception", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Exception", strExceptionMsg);
                    cmd.Parameters.AddWithValue("@Method", strMethodName);
                    cmd.Parameters.AddWithValue("@MessageID", iMessageID);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the SMS configuration rows for a client code and source system, the counterpart
        /// of GetClientEmail_Details. On a caught failure the table is empty with no columns.
        /// </summary>
        public static DataTable GetClientSMS_Details(string ClientCode, int SourceSystem, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_Hospital_to_ClientSMS_Details", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@SourceSystem", SourceSystem);
                    cmd.Parameters.AddWithValue("@ClientCode", ClientCode);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Marks queued SMS iMessageID as pushed, storing the final body and the provider status
        /// text. connstr is optional and defaults to "". With an empty connection string, Open
        /// throws InvalidOperationException before the try, so callers must pass it. Nothing is
        /// returned, so a caught failure shows only in the error log.
        /// </summary>
        public static void UpdateSMSAsSent(int iMessageID, string strFinalMessageBody
                                                , string strAPIStatus = "", string connstr = "")
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_UpdateSMSAsPushedToMessageBird", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Sno", iMessageID);
                    cmd.Parameters.AddWithValue("@FinalMessageBody", strFinalMessageBody);
                    cmd.Parameters.AddWithValue("@APIStatus", strAPIStatus);

                    try
                    {

                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Writes an account note through sp_Insert_PatientNotes. Its parameters match
        /// Insert_EmailPatientNotes exactly; only the label used when logging a failure differs.
        /// </summary>
        public static void Insert_SMSPatientNotes(string CustomerID, string Notes, string ststusCode, string CurrentFC
                                                , string updateFC, string Addedby, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_PatientNotes", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNum", CustomerID);
                    cmd.Parameters.AddWithValue("@comment", Notes);
                    cmd.Parameters.AddWithValue("@StatusCode", ststusCode);
                    cmd.Parameters.AddWithValue("@CurrentFC", CurrentFC);
                    cmd.Parameters.AddWithValue("@updateFC", updateFC);
                    cmd.Parameters.AddWithValue("@Addedby", Addedby);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Stores one message resource returned by the SMS provider, field by field, against the
        /// account and template. Dates arrive as strings and are passed on as strings, so any
        /// conversion happens in the procedure. error_code and error_message are typed object so
        /// that callers can pass DBNull.Value or a number.
        /// </summary>
        public static void Insert_SMS_MessageResource_Log(string CubsRefNum, string SMSTemplateID, string account_sid, string api_version, string body
                                                            , string date_created, string date_sent, string date_updated, object error_code, object error_message
                                                            , string from, string messaging_service_sid, string num_media, string sid, string status, string to
                                                            , string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_SMS_MessageResource_Log", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNum", CubsRefNum);
                    cmd.Parameters.AddWithValue("@SMSTemplateID", SMSTemplateID);
                    cmd.Parameters.AddWithValue("@AccountSid", account_sid);
                    cmd.Parameters.AddWithValue("@ApiVersion", api_version);
                    cmd.Parameters.AddWithValue("@MessageBody", body);
                    cmd.Parameters.AddWithValue("@DateCreated", date_created);
                    cmd.Parameters.AddWithValue("@DateSent", date_sent);
                    cmd.Parameters.AddWithValue("@DateUpdated", date_updated);
                    // A plain null here leaves the parameter without a value. SQL Server then
                    // reports it as not supplied unless the procedure declares a default, whereas
                    // DBNull.Value sends an explicit NULL.
                    cmd.Parameters.AddWithValue("@ErrorCode", error_code);
                    cmd.Parameters.AddWithValue("@ErrorMessage", error_message);
                    cmd.Parameters.AddWithValue("@FromPhone", from);
                    cmd.Parameters.AddWithValue("@MessagingServiceSid", messaging_service_sid);
                    cmd.Parameters.AddWithValue("@NumMedia", num_media);
                    cmd.Parameters.AddWithValue("@MessageSid", sid);
                    cmd.Parameters.AddWithValue("@MessageStatus", status);
                    cmd.Parameters.AddWithValue("@MessageToNumber", to);

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        public static void Update_As_MobileOptedout(string CustomerID, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Update_As_MobileOptedout", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNum", CustomerID);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored short URL for an account, client and source system, or "" when there
        /// is no row or the read fails. Only the ShortenURL column of the first row is read; any
        /// further rows are ignored.
        /// </summary>
        public static string GetShortenURL(string strCubsReferenceNo, string ClientCode, int SourceSystem, string connstr)
        {
            string ShortenURL = "";
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetShortenURL", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNum", strCubsReferenceNo);
                    cmd.Parameters.AddWithValue("@SourceSystem", SourceSystem);
                    cmd.Parameters.AddWithValue("@ClientCode", ClientCode);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        try
                        {
                            da.Fill(dt);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // A NULL column yields DBNull, whose ToString is "", so the ??
                                // fallback only matters for a null reference. A result without a
                                // ShortenURL column makes the indexer throw ArgumentException,
                                // which is caught and leaves "".
                                ShortenURL = dt.Rows[0]["ShortenURL"]?.ToString() ?? "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ShortenURL;
        }

        /// <summary>
        /// Saves a short URL against an account, the write counterpart of GetShortenURL. Failures
        /// are logged only.
        /// </summary>
        public static void Update_ShortenURL(string CustomerID, string ShortenURL, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Update_ShortenURL", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNum", CustomerID);
                    cmd.Parameters.AddWithValue("@ShortenURL", ShortenURL);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the managed payment plan for a user ID, recording who cancelled and through
        /// which channel, and returns every result set the procedure emits. After a caught failure
        /// the DataSet has no tables, so callers should check Tables.Count before indexing.
        /// </summary>
        public static DataSet Update_ManagePlan_On_CancelPlan(string cancelledBy, string channelOfCancel, string strPUID, string connstr)
        {
            OpenConnection(connstr);
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Update_ManagePlan_On_CancelPlan", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CancelledBy", cancelledBy);
                    cmd.Parameters.AddWithValue("@ChannelofCancellation", channelOfCancel);
                    cmd.Parameters.AddWithValue("@pUserID", strPUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns the first column of the last row the procedure yields for the user GUID. The
        /// result is "" when there are no rows and null when that value is SQL NULL. There is no
        /// try here: any database error propagates to the caller, and nothing is logged.
        /// </summary>
        public static string CheckSameDayTransExists(string cubsRefNumber, string connstr)
        {
            OpenConnection(connstr);
            string strReferenceNo = "";
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_CheckSameDayTransExists", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@strUserGUID", cubsRefNumber);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Each Read overwrites strReferenceNo, so with rows R1 and R2 the result
                        // comes from R2.
                        while (reader.Read())
                        {
                            // IsDBNull is checked first because calling ToString on the value
                            // would otherwise turn a NULL into "" instead of null.
                            strReferenceNo = (reader.IsDBNull(0)) ? null : reader.GetValue(0).ToString();
                        }
                    }
                }
            }
            return strReferenceNo;
        }

        /// <summary>
        /// Records the payment-gateway outcome of cancelling one statement of a plan.
        /// isSuccessfullyCancelled is sent as a bit. totalcount and currentRow tell the procedure
        /// which row of how many this call covers, for example 2 of 3. This is the only method here
        /// that passes a customer ID into Log_Error.
        /// </summary>
        public static void Update_PaymentGatewayCancelStatement(string strPUserID, string strCustomerNum, bool isSuccessfullyCancelled, string PaymentMode, int totalcount, int currentRow, string cancelledby, string channel, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Update_ManagePlan_PaymentGatewayCancelStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@pUserID", strPUserID);
                    cmd.Parameters.AddWithValue("@CustNum", strCustomerNum);
                    cmd.Parameters.AddWithValue("@cancelStatus", isSuccessfullyCancelled);
                    cmd.Parameters.AddWithValue("@PaymentMode", PaymentMode);
                    cmd.Parameters.AddWithValue("@totalRowcount", totalcount);
                    cmd.Parameters.AddWithValue("@currentRowcount", currentRow);
                    cmd.Parameters.AddWithValue("@cancelledBy", cancelledby);
                    cmd.Parameters.AddWithValue("@ChannelofCancellation", channel);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "GetCustomerOfferTransaction", GetIPAddress(), strPUserID, GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Updates an account's status code for cancellation. FinClass is optional and is sent as
        /// "" rather than NULL when omitted. connstr is also optional, but an empty one makes Open
        /// throw before the try.
        /// </summary>
        public static void UpdateStatuscancelling(string CustomerID, string ststusCode, string addedby, string Usertype, string FinClass = "", string connstr = "")
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("update_StatusCodescancelling", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserGuid", CustomerID);
                    cmd.Parameters.AddWithValue("@StatusCode", ststusCode);
                    cmd.Parameters.AddWithValue("@MAFinClass", FinClass);
                    cmd.Parameters.AddWithValue("@addedby ", addedby);
                    cmd.Parameters.AddWithValue("@Usertype ", Usertype);

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "GetCustomerOfferTransaction", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        public static int Insert_Dispute_Bankuptcy_Data(string strGUID, string strTrackingID, DateTime Dateoffile, string Case, string Type, string AttoneyName, string strMobileNumber, byte[] FileData, string strFileName, int sno, out int retruvalue, string connstr)
        {
            int result = 0;
            retruvalue = 0;
            OpenConnection(connstr);

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_Insert_Dispute_Bankuptcy_Data_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    cmd.Parameters.AddWithValue("@TrackingID", strTrackingID);
                    cmd.Parameters.AddWithValue("@Dateoffile", Dateoffile);
                    cmd.Parameters.AddWithValue("@Case", Case);
                    cmd.Parameters.AddWithValue("@Type", Type);
                    cmd.Parameters.AddWithValue("@AttoneyName", AttoneyName);
                    cmd.Parameters.AddWithValue("@AttroneyMobNo", strMobileNumber);
                    // The byte array is sent as binary data. A null array leaves the parameter
                    // without a value, which SQL Server reports as not supplied unless the
                    // procedure has a default.
                    cmd.Parameters.AddWithValue("@CopyOfNotice", FileData);
                    cmd.Parameters.AddWithValue("@FileName", strFileName);
                    cmd.Parameters.AddWithValue("@Sno", sno);
                    SqlParameter newId = new SqlParameter("@newId", System.Data.SqlDbType.VarChar);
                    // A ReturnValue parameter receives the integer the procedure passes to RETURN,
                    // whatever name it is given.
                    newId.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add(newId);
                    try
                    {
                        result = cmd.ExecuteNonQuery();                       
                        // The cast is an unbox, so a value that is not a boxed int throws
                        // InvalidCastException. That is caught and leaves retruvalue at 0, while
                        // result keeps the row count already assigned.
                        retruvalue = (int)newId.Value;
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Insert_Dispute_Bankuptcy_Data", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Raises a service request for a custom offer from the CustomerRequest reference number,
        /// client function, remark and requested amount. It returns the int the procedure selects.
        /// </summary>
        public static int RaiseSR_for_Custom_Offer_Request(CustomerRequest obj, string connstr)
        {
            int retval = 0;
            OpenConnection(connstr);

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_RaiseSR_for_Custom_Offer_Request", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RefGuid", obj.CubsReferenceNo);
                    cmd.Parameters.AddWithValue("@Client_Function", obj.ClientFunction);
                    cmd.Parameters.AddWithValue("@Remark", obj.Remark);
                    cmd.Parameters.AddWithValue("@Request_Amount", obj.RequestAmount);

                    try
                    {
                        // ExecuteScalar reads the first column of the first row. With no row it
                        // returns null, and the unbox throws; a non-int type throws as well. Both
                        // cases end in a logged error and 0.
                        retval = (int)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "RaiseSR_for_Custom_Offer_Request", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the rows affected by the insert, or 0 on failure.
        /// </summary>
        public static int Insert_HCTT(int caseno, int disputeSno, string ClientFunction, string HasAttachment, string tablename, string addedBy, string connstr)
        {
            // ExecuteNonQuery adds up the rows affected by the procedure's statements, so the
            // count can exceed 1 when the procedure touches several rows.
            int result = 0;
            OpenConnection(connstr);

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_HCTT", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@caseno", caseno);
                    cmd.Parameters.AddWithValue("@disputeSno", disputeSno);
                    cmd.Parameters.AddWithValue("@ClientFunction", ClientFunction);
                    cmd.Parameters.AddWithValue("@HasAttachment", HasAttachment);
                    cmd.Parameters.AddWithValue("@tablename", tablename);
                    cmd.Parameters.AddWithValue("@addedBy", addedBy);

                    try
                    {
                        result = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Insert_HCTT", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Puts the account's email strategy on hold, recording who did it, from which source and
        /// why. It neither opens the connection nor catches errors. SqlDataAdapter.Fill opens and
        /// closes a closed connection itself, and any exception goes to the caller without being
        /// logged.
        /// </summary>
        public static void SwitchEmailStrategyToHold(string CustomerID, string createdBy, string EventSource, string Details, string connstr)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                using (SqlCommand cmd = new SqlCommand("udsp_SwitchEmailStrategyToHold", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNo", CustomerID);
                    cmd.Parameters.AddWithValue("@CreatedBy", createdBy);
                    cmd.Parameters.AddWithValue("@EventSource", EventSource);
                    cmd.Parameters.AddWithValue("@Details", Details);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        // Fill is what executes the procedure here; the table it fills is thrown
                        // away at the end of the block.
                        da.Fill(dt);
                    }
                }
            }
        }

        /// <summary>
        /// Sends acknowledgements to whichever contacts exist. A single lookup gets the email
        /// address and mobile number. An email is queued if an address exists, and an SMS is queued
        /// if a number exists; the two sends are independent, so either, both or neither may run.
        /// strOriginator defaults to "" and is passed through unchanged.
        /// </summary>
        public static void SendSMSEmailAcknowledgment(string CustomerID, string UserGUID, string strEmailTemplateID, string strSMSTemplateID
                                                        , string strNotes_Email, string strNotes_Text, long longsno, string connstr, string strOriginator = "")
        {
            string To_MobileNo = string.Empty;
            string To_Email = string.Empty;
            // CustomerID and UserGUID become the lookup's account number and reference GUID.
            // longsno is reused as the log serial for every step of this flow.
            DataSet getEmailMobile = Get_EmailIDMobileNo(CustomerID, UserGUID, longsno, connstr);

            // Expects Get_EmailIDMobileNo to return two result sets: email first, mobile second.
            // If that call failed and returned fewer, the missing ones count as no email or mobile.
            if (getEmailMobile.Tables.Count > 0 && getEmailMobile.Tables[0].Rows.Count > 0)
            {
                To_Email = getEmailMobile.Tables[0].Rows[0]["EmailID"].ToString();
            }

            if (getEmailMobile.Tables.Count > 1 && getEmailMobile.Tables[1].Rows.Count > 0)
            {
                To_MobileNo = getEmailMobile.Tables[1].Rows[0]["MobileNum"].ToString();
            }

            // The full name is looked up only when an email will be queued, because only the email
            // queue takes it.
            if (To_Email != "")
            {
                string strRPFullName = DisplayPatientFullName(UserGUID, longsno, connstr);
                // The arguments map by position. "HTML" goes to Body_Format, strEmailTemplateID to
                // template_name, the fixed source text to email_source and UserGUID to Refguid.
                // The result string returned by the queue is discarded.
                SendAcknowledgment(To_Email, "Fromname", UserGUID, "", "HTML", "", "", strEmailTemplateID, "Acknowledgement - System", To_Email, strRPFullName, longsno, connstr);
            }

            // The raw mobile number is passed on. SendSMSAcknowledgment applies the ten-digit
            // prefix rule, and "Text" is the body format.
            if (To_MobileNo != "")
            {
                SendSMSAcknowledgment(UserGUID, strSMSTemplateID, strOriginator, To_MobileNo, "Text", "Acknowledgement - System", longsno, connstr);

            }

        }

        /// <summary>
        /// Bulk-inserts uploaded bankruptcy files from imageTable into the multi-file upload table.
        /// The source table must contain the five mapped columns under these exact names; any other
        /// columns are ignored. A missing or mistyped column makes WriteToServer throw, which is
        /// logged, and the caller gets no failure signal. Open is unconditional and sits outside
        /// the try.
        /// </summary>
        public static void InsertImagesToDatabase(DataTable imageTable, string connectionString)
        {
            OpenConnection(connectionString);
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                {
                    bulkCopy.DestinationTableName = "tbl_HC_Bankruptcy_MultFileUpld";
                    // Each mapping is source column first, destination second. Userguid feeds
                    // refGUID, and FileDatebytes feeds UploadedFileData.
                    bulkCopy.ColumnMappings.Add("Userguid", "refGUID");
                    bulkCopy.ColumnMappings.Add("DebtorNumber", "DebtorNumber");
                    bulkCopy.ColumnMappings.Add("FileName", "FileName");
                    bulkCopy.ColumnMappings.Add("FileDatebytes", "UploadedFileData");
                    bulkCopy.ColumnMappings.Add("BankruptcySno", "BankruptcySno");
                    try
                    {
                        // WriteToServer sends every row of imageTable; an empty table completes
                        // without inserting anything.
                        bulkCopy.WriteToServer(imageTable);
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "InsertImagesToDatabase", GetIPAddress(), "", GetBrowserDetails(), connectionString);
                    }
                }
            }
        }

        /// <summary>
        /// Returns all result sets of the bankruptcy display procedure for the GUID and debtor
        /// number. After a caught failure the DataSet has no tables.
        /// </summary>
        public static DataSet GET_DisplayBankuptcy(string strGUID, string strCubsRefID, string connstr)
        {
            DataSet ds = new DataSet();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_GET_DisplayBankuptcy_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    cmd.Parameters.AddWithValue("@DEBTORNUMBER", strCubsRefID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GET_DisplayBankuptcy", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        public static DataTable Get_BankruptcyFileData(int Sno, int insuNo, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_get_BankruptcyFileData", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@sno", Sno);
                    cmd.Parameters.AddWithValue("@insuNo", insuNo);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_BankruptcyFileData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns all result sets of the insurance details procedure for a GUID, or a DataSet with
        /// no tables after a caught failure.
        /// </summary>
        public static DataSet GET_DisplayInsurence(string strGUID, string connstr)
        {
            DataSet ds = new DataSet();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_get_InsuranceDetailsByDebtorNumber_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GET_DisplayInsurence", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns insurance file data for a serial and second number, using the same two parameter
        /// names as Get_BankruptcyFileData.
        /// </summary>
        public static DataTable Get_InsurenceFileData(int Sno, int insuNo, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_get_UpdateInsuranceFileData", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@sno", Sno);
                    cmd.Parameters.AddWithValue("@insuNo", insuNo);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_InsurenceFileData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Saves an insurance dispute and returns how many ID rows the procedure selects back;
        /// insertedIDs holds those IDs. insertedIDs is created before anything else, so it is never
        /// null, even after a failure.
        /// </summary>
        public static int Insert_Dispute_Insurence_Data
        (
            string strGUID, string strTrackingID, DateTime dtInjurydate, string strInsCompName, string strinsuredName
            , string strpolicyNo, string strGrpNo, byte[] FileData, string strFileName, string strGrpName, int insertstatus
            , string strInuranceCompPhoneNo, string strInsuType, string strEmployer, string strEmpPhNo, string strGroupType, string InsureAll
            , int sno, out List<int> insertedIDs, string connstr
        )
        {
            int result = 0;
            insertedIDs = new List<int>();
            OpenConnection(connstr);

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_insuranceDetails_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@GuID", strGUID);
                    cmd.Parameters.AddWithValue("@TrackingID", strTrackingID);
                    // AddWithValue with a null value leaves the parameter unset, which SQL Server
                    // reports as not supplied unless the procedure declares a default. Coalescing
                    // to DBNull.Value sends an explicit NULL instead.
                    cmd.Parameters.AddWithValue("@InsuranceCompanyName", strInsCompName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@InsuredName", strinsuredName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MemberIDORPolicyNumber", strpolicyNo ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@GroupNumber", strGrpNo ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@GroupName", strGrpName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@status", insertstatus);
                    cmd.Parameters.AddWithValue("@InsuranceCompPhoneNumber", strInuranceCompPhoneNo ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@InsuranceType", strInsuType ?? (object)DBNull.Value);
                    // FileData is not coalesced, so a null array leaves @FileData without a value,
                    // unlike the text fields around it.
                    cmd.Parameters.AddWithValue("@FileData", FileData);
                    // DateTime.MinValue stands for no date. default(DateTime) is sent as NULL,
                    // while any real date is passed as is. With one branch a DateTime and the
                    // other DBNull, the conditional is typed by the object parameter it is passed
                    // to.
                    cmd.Parameters.AddWithValue("@injuryDate", dtInjurydate != DateTime.MinValue ? dtInjurydate : DBNull.Value);
                    cmd.Parameters.AddWithValue("@Employer", strEmployer ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@EmployerPhNo", strEmpPhNo ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@FileName", strFileName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@GroupType", strGroupType ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@insureAll", InsureAll ?? (object)DBNull.Value);

                    try
                    {
                        // Reading stops at the end of the first result set. Each row's first
                        // column must be an int, because GetInt32 throws on a bigint or a NULL.
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                insertedIDs.Add(reader.GetInt32(0));
                            }
                        }
                        // result is assigned only after the reader finishes. If a read throws,
                        // result stays 0, while insertedIDs may already hold the IDs read before
                        // the failure.
                        result = insertedIDs.Count;
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Insert_Dispute_Insurence_Data", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Bulk-inserts insurance upload files. The source table needs the columns DebtorNumber,
        /// FileName, UploadedFileData and InsuSno. Errors are logged and not reported back to the
        /// caller.
        /// </summary>
        public static void InsertImagesToInsurance(DataTable imageTable, string connectionString)
        {
            OpenConnection(connectionString);
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                {
                    bulkCopy.DestinationTableName = "tbl_InsuranceUploadedFile";
                    bulkCopy.ColumnMappings.Add("DebtorNumber", "DebtorNumber");
                    bulkCopy.ColumnMappings.Add("FileName", "FileName");
                    bulkCopy.ColumnMappings.Add("UploadedFileData", "UploadedFileData");
                    bulkCopy.ColumnMappings.Add("InsuSno", "InsuSno");

                    try
                    {
                        bulkCopy.WriteToServer(imageTable);
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "InsertImagesToDatabase", GetIPAddress(), "", GetBrowserDetails(), connectionString);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rows sp_Get_AccountsInPacket yields for the GUID, or an empty table without
        /// columns after a caught failure.
        /// </summary>
        public static DataTable Get_AccountsInPacket(string GUID, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_AccountsInPacket", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", GUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_AccountsInPacket", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the first result set of the dispute-attorney procedure for a GUID and debtor
        /// number. GET_DisplayBankuptcy, by contrast, keeps every result set in a DataSet.
        /// </summary>
        public static DataTable GET_DisplayAttorney(string strGUID, string strCubsRefID, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_GET_Bind_DisputeAttorney", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    cmd.Parameters.AddWithValue("@DEBTORNUMBER", strCubsRefID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GET_DisplayAttorney", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        public static int InsertUpdate_Attorney_Data(string strGUID, string strTrackingID, string AttorneyName, string AttorneyPhoneNum, string AttorneyAddress
                                                    , string Reason, string strState, string strCity, string strZIPCode, int sno, out int retruvalue, string connstr)
        {
            int result = 0;
            retruvalue = 0;
            OpenConnection(connstr);

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_Insert_DisputeAttorney", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    cmd.Parameters.AddWithValue("@TrackingID", strTrackingID);
                    cmd.Parameters.AddWithValue("@AttorneyName", AttorneyName);
                    cmd.Parameters.AddWithValue("@AttorneyPhoneNum", AttorneyPhoneNum);
                    cmd.Parameters.AddWithValue("@AttorneyAddress", AttorneyAddress);
                    cmd.Parameters.AddWithValue("@Reason", Reason);
                    cmd.Parameters.AddWithValue("@State", strState);
                    cmd.Parameters.AddWithValue("@City", strCity);
                    cmd.Parameters.AddWithValue("@ZIPCode", strZIPCode);
                    cmd.Parameters.AddWithValue("@sno", sno);

                    SqlParameter newId = new SqlParameter("@newId", System.Data.SqlDbType.VarChar);
                    newId.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add(newId);
                    try
                    {
                        result = cmd.ExecuteNonQuery();
                        // result is set before this unbox, so a failing cast still leaves the row
                        // count in result.
                        retruvalue = (int)newId.Value;
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Insert_Dispute_Bankuptcy_Data", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

       /// <summary>
       /// Returns all result sets of the first-step minimal patient details procedure for the GUID,
       /// or an empty DataSet after a caught failure.
       /// </summary>
       public static DataSet Get_Patient_MinimalDetailsFirststep(string GUID, string connstr)
        {
            DataSet ds = new DataSet();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_Patient_MinimalDetailsFirststep_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", GUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_Patient_MinimalDetailsFirststep", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns all result sets of the charge summary procedure for a reference GUID; failures
        /// yield a DataSet with no tables.
        /// </summary>
        public static DataSet Get_PatientSummerOfChargeDesc(string GUID, string connstr)
        {
            DataSet ds = new DataSet();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_PatientSummerOfChargeDesc", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Add parameters to the stored procedure
                    cmd.Parameters.AddWithValue("@Refguid", GUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_PatientSummerOfChargeDesc", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Saves a dispute that a billed service was not provided and returns how many IDs the
        /// procedure selects back, collecting them in insertedIDs. The date follows the
        /// DateTime.MinValue-to-NULL rule. The decimal amount is always sent as given, and a null
        /// remark or AllAccount becomes NULL. The payment and adjustment variants below share this
        /// body and differ only in procedure and parameter names.
        /// </summary>
        public static int Insert_Dispute_Service_billed_was_not_providedData(string strGUID, string strTrackingID, DateTime MissingDisputedate, decimal strDisputeMissingAmnt, string strRemark, string AllAccount, out List<int> insertedIDs, string connstr)
        {
            int result = 0;
            insertedIDs = new List<int>();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("Insert_Dispute_Service_billed_was_not_provided_Data_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    cmd.Parameters.AddWithValue("@TrackingID", strTrackingID);
                    cmd.Parameters.AddWithValue("@DisputedDate",
                                  MissingDisputedate != DateTime.MinValue ?
                                  MissingDisputedate : DBNull.Value);

                    cmd.Parameters.AddWithValue("@DisputedAmnt", strDisputeMissingAmnt);
                    cmd.Parameters.AddWithValue("@Remark", strRemark ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@AllAccount", AllAccount ?? (object)DBNull.Value);
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // IDs come from the first column of each row of the first result
                                // set. A non-int or NULL value throws and leaves the return value
                                // at 0.
                                insertedIDs.Add(reader.GetInt32(0));
                            }
                        }
                        result = insertedIDs.Count;
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Insert_Dispute_AdjustmentNotReflectedData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }
       /// <summary>
       /// Saves a payment-not-reflected dispute with the same flow as the service variant. A
       /// MinValue date is sent as NULL, as are a null remark and a null AllAccount. The return
       /// value counts the IDs read back into insertedIDs.
       /// </summary>
       public static int Insert_Dispute_PmtNotReflectedData(string strGUID, string strTrackingID, DateTime MissingPaymentdate, decimal strPaymentMissingAmnt, string strRemark, string AllAccount, out List<int> insertedIDs, string connstr)
        {
            int result = 0;
            insertedIDs = new List<int>();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("Insert_DisputePaymentNotReflectedData_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GuID", strGUID);
                    cmd.Parameters.AddWithValue("@TrackingID", strTrackingID);
                    cmd.Parameters.AddWithValue("@MissingPaymentdate",
                                  MissingPaymentdate != DateTime.MinValue ?
                                  MissingPaymentdate : DBNull.Value);

                    cmd.Parameters.AddWithValue("@PaymentMissingAmnt", strPaymentMissingAmnt);
                    cmd.Parameters.AddWithValue("@Remark", strRemark ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@AllAccount", AllAccount ?? (object)DBNull.Value);
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                insertedIDs.Add(reader.GetInt32(0));
                            }
                        }
                        result = insertedIDs.Count;
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Insert_Dispute_PmtNotReflectedData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Bulk-inserts files for payment-not-reflected disputes. The source table uses the
        /// insurance upload's column names plus RefGuid, so the same DataTable shape works for
        /// both. Failures are logged only.
        /// </summary>
        public static void InsertImagesToPmtnotReflected(DataTable imageTable, string connectionString)
        {
            OpenConnection(connectionString);
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                {
                    bulkCopy.DestinationTableName = "tbl_HC_PaymentNotRefed_MultFileUpld";
                    bulkCopy.ColumnMappings.Add("DebtorNumber", "DebtorNumber");
                    bulkCopy.ColumnMappings.Add("FileName", "FileName");
                    bulkCopy.ColumnMappings.Add("UploadedFileData", "UploadedFileData");
                    // InsuSno in the source lands in PaymentNotRefltSno, linking each file to the
                    // dispute serial created before it.
                    bulkCopy.ColumnMappings.Add("InsuSno", "PaymentNotRefltSno");
                    bulkCopy.ColumnMappings.Add("RefGuid", "refGUID");

                    try
                    {
                        bulkCopy.WriteToServer(imageTable);
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "InsertImagesToDatabase", GetIPAddress(), "", GetBrowserDetails(), connectionString);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the dispute account rows for a reference GUID; after a caught failure the table
        /// is empty with no columns.
        /// </summary>
        public static DataTable Get_DisputeAccountData(string GUID, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("Sp_GetDisputeAccountData", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RefGuid", GUID);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_DisputeAccountData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

       /// <summary>
       /// Saves an adjustment-not-reflected dispute; same pattern as the payment variant. The
       /// MinValue date and null text are sent as NULL, and the IDs are read from the first column.
       /// </summary>
       public static int Insert_Dispute_AdjustmentNotReflectedData(string strGUID, string strTrackingID, DateTime MissingAdjustmentdate, decimal strAdjustmentMissingAmnt, string strRemark, string AllAccount, out List<int> insertedIDs, string connstr)
        {
            int result = 0;
            insertedIDs = new List<int>();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("Insert_DisputeAdjustmentNotReflectedData_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    cmd.Parameters.AddWithValue("@TrackingID", strTrackingID);
                    cmd.Parameters.AddWithValue("@MissingAdjdate",
                                  MissingAdjustmentdate != DateTime.MinValue ?
                                  MissingAdjustmentdate : DBNull.Value);

                    cmd.Parameters.AddWithValue("@AdjMissingAmnt", strAdjustmentMissingAmnt);
                    cmd.Parameters.AddWithValue("@Remark", strRemark ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@AllAccount", AllAccount ?? (object)DBNull.Value);
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                insertedIDs.Add(reader.GetInt32(0));
                            }
                        }
                        result = insertedIDs.Count;
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Insert_Dispute_AdjustmentNotReflectedData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Bulk-inserts files for adjustment-not-reflected disputes. The source InsuSno maps to
        /// AdjustmentNotRefltSno and RefGuid maps to refGUID; errors are logged only.
        /// </summary>
        public static void InsertImagesToAdjustmentnotReflected(DataTable imageTable, string connectionString)
        {
            OpenConnection(connectionString);
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                {
                    bulkCopy.DestinationTableName = "tbl_HC_AdjustmentNotReflected_MultFileUpld";
                    bulkCopy.ColumnMappings.Add("DebtorNumber", "DebtorNumber");
                    bulkCopy.ColumnMappings.Add("FileName", "FileName");
                    bulkCopy.ColumnMappings.Add("UploadedFileData", "UploadedFileData");
                    bulkCopy.ColumnMappings.Add("InsuSno", "AdjustmentNotRefltSno");
                    bulkCopy.ColumnMappings.Add("RefGuid", "refGUID");

                    try
                    {
                        bulkCopy.WriteToServer(imageTable);
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "InsertImagesToAdjustmentnotReflected", GetIPAddress(), "", GetBrowserDetails(), connectionString);
                    }
                }
            }
        }
        
        /// <summary>
        /// Marks a case as read by its int case number; failures are only logged.
        /// </summary>
        public static void UpdateReadStatus(int caseno, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_UpdateReadStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Caseno", caseno);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "UpdateReadStatus", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a case's tag status with remarks. caseno is a string here, while UpdateReadStatus
        /// takes an int.
        /// </summary>
        public static void UpdateTagStatus(string caseno, string strRemarks, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_UpdateTagstatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Caseno", caseno);
                    cmd.Parameters.AddWithValue("@Remarks", strRemarks);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "UpdateTagStatus", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Saves an other-feedback dispute with an optional file and returns the rows affected.
        /// returnvalue receives the procedure's RETURN value and stays 0 on any caught failure.
        /// </summary>
        public static int Insert_Dispute_OtherFeedbackData(string strGUID, string strTrackingID, string Remark, byte[] FileData, string strFileName, out int returnvalue, string connstr)
        {
            int result = 0;
            returnvalue = 0;
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_Insert_DisputeOtherFeedbackData", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    cmd.Parameters.AddWithValue("@TrackingID", strTrackingID);
                    cmd.Parameters.AddWithValue("@Remark", Remark);
                    cmd.Parameters.AddWithValue("@FileData", FileData);
                    cmd.Parameters.AddWithValue("@FileName", strFileName);

                    SqlParameter newId = new SqlParameter("@newId", System.Data.SqlDbType.VarChar);
                    newId.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add(newId);
                    try
                    {
                        result = cmd.ExecuteNonQuery();
                        returnvalue = (int)newId.Value;
                    }
                    catch (Exception ex)
                    {

                        Log_Error(ex.Message, ex.StackTrace, "Insert_Dispute_OtherFeedbackData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns all service-request result sets for a debtor number, or an empty DataSet after a
        /// caught failure.
        /// </summary>
        public static DataSet Get_PatientSRDetails(string DebtorNumber, string connstr)
        {
            DataSet ds = new DataSet();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_PatientSRDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DebtorNumber", DebtorNumber);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_PatientSRDetails", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns all result sets of agent remarks for a case number passed as a string.
        /// </summary>
        public static DataSet Get_Capture_AgentRemarksDetails(string caseno, string connstr)
        {
            DataSet ds = new DataSet();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_Capture_AgentRemarksDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@caseno", caseno);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_Capture_AgentRemarksDetails", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns all result sets of the call-centre mobile and email contact procedure for the
        /// GUID.
        /// </summary>
        public static DataSet Get_ContactUsData(string strGUID, string connstr)
        {
            DataSet ds = new DataSet();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_CallCenterMobEmailID_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_ContactUsData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns the callback schedule times for a GUID; after a caught failure the table is
        /// empty without columns.
        /// </summary>
        public static DataTable GetScheduleTimeForCallBackRequest(string strGUID, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_GetScheduleTimeForCallBackRequest", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetScheduleTimeForCallBackRequest", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Saves a callback request and returns the rows affected, with the RETURN value in
        /// retruvalue. A null mobile number or status is sent as NULL, and strCallDate equal to
        /// DateTime.MinValue is sent as NULL.
        /// </summary>
        public static int InsertCallBackDetails(string strGUID, string strDebtorNumber, string  strRPMobilePhone, DateTime strCallDate, string strStatus, out int retruvalue, string connstr)
        {
            int result = 0;
            retruvalue = 0;
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_Insert_CallBackRequestDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    cmd.Parameters.AddWithValue("@DebtorNumber", strDebtorNumber);
                    cmd.Parameters.AddWithValue("@RPMobilePhone", strRPMobilePhone ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@CallDate",
                                  strCallDate != DateTime.MinValue ?
                                  strCallDate : DBNull.Value);
                    cmd.Parameters.AddWithValue("@Status", strStatus ?? (object)DBNull.Value);
                    SqlParameter newId = new SqlParameter("@newID", System.Data.SqlDbType.VarChar);
                    newId.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add(newId);
                    try
                    {
                        result = cmd.ExecuteNonQuery();
                        retruvalue = (int)newId.Value;
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "InsertCallBackDetails", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Updates the callback request for a GUID through the update procedure and returns the
        /// rows affected, or 0 on a caught failure.
        /// </summary>
        public static int CancelCallBackDetails(string strGUID, string connstr)
        {
            int result = 0;
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("udsp_Update_CallBackRequestDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", strGUID);
                    
                    try
                    {
                        result = cmd.ExecuteNonQuery();               
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "CancelCallBackDetails", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        public static string GetCallbackCaseNum(string cubsRefNum, string connstr)
        {            
            string caseno = string.Empty;            
            DataSet ds = new DataSet();           
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_GetCallbackCaseNum_SSP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", cubsRefNum);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {                                
                                caseno = ds.Tables[0].Rows[0]["caseno"]?.ToString() ?? "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetCallbackCaseNum", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return caseno;
        }
        /// <summary>
        /// Records an agent action that closes a callback case, with remarks, sender, department,
        /// function and target agent. It returns the rows affected, or 0 when execution fails.
        /// </summary>
        public static int CloseCase(int Caseno, string Remarks, string Fromcsaid, string Fromdept, string function, string tocsaid, string connstr)
        {
            int result = 0;
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_AgentActionOnDisputeReview_CallbackRequest", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Caseno", Caseno);
                    cmd.Parameters.AddWithValue("@Remarks", Remarks);
                    cmd.Parameters.AddWithValue("@Fromcsaid", Fromcsaid);
                    cmd.Parameters.AddWithValue("@Fromdept", Fromdept);
                    cmd.Parameters.AddWithValue("@function", function);
                    cmd.Parameters.AddWithValue("@tocsaid", tocsaid);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            result = cmd.ExecuteNonQuery();                           
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "CloseCase", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return result;
        }

        public static DataSet Get_ReceiptData(string strGUID, string connstr)
        {
            DataSet ds = new DataSet();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_ManagePlan_ALL_TransHistoryData", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@pUserID", strGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_ReceiptData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        public static DataTable Get_ReceiptDownloadData(int strSno, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("Sp_GetPaymentDetails_SSp", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@sno", strSno);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_ReceiptDownloadData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Queues a receipt acknowledgement email and returns the rows-affected count from
        /// SendAcknowledgmentReceipt. It returns 0 when no email address is found. TType and Sno
        /// identify the receipt and are passed through to the queue.
        /// </summary>
        public static int SendEmailAcknowledgment_Receipt(string CustomerID, string UserGUID, string strEmailTemplateID, string strSMSTemplateID
                                         , string strNotes_Email, string strNotes_Text, long longsno ,string TType,int Sno, string connstr, string strOriginator = "")
        {
            int result = 0;

            string To_MobileNo = string.Empty;
            string To_Email = string.Empty;
            DataSet getEmailMobile = Get_EmailIDMobileNo(CustomerID, UserGUID, longsno, connstr);

            // Relies on Get_EmailIDMobileNo returning two result sets; a missing one counts as no
            // email or mobile.
            if (getEmailMobile.Tables.Count > 0 && getEmailMobile.Tables[0].Rows.Count > 0)
            {
                To_Email = getEmailMobile.Tables[0].Rows[0]["EmailID"].ToString();
            }

            if (getEmailMobile.Tables.Count > 1 && getEmailMobile.Tables[1].Rows.Count > 0)
            {
                To_MobileNo = getEmailMobile.Tables[1].Rows[0]["MobileNum"].ToString();
            }

            // A return of 0 means either no email on file or that the queue insert affected no
            // rows or failed.
            if (To_Email != "")
            {
                string strRPFullName = DisplayPatientFullName(UserGUID, longsno, connstr);
                // The arguments map by position as in SendSMSEmailAcknowledgment, with Sno and
                // TType appended after connstr.
                result= SendAcknowledgmentReceipt(To_Email, "Fromname", UserGUID, "", "HTML", "", "", strEmailTemplateID, "Acknowledgement - System", To_Email, strRPFullName, longsno, connstr, Sno, TType);
            }
            return result;
        }

        /// <summary>
        /// Inserts a receipt acknowledgement into the email queue with the receipt serial and type,
        /// and returns ExecuteNonQuery's rows-affected count. The failure path always calls the
        /// API-log updater, which returns straight away when the serial is 0.
        /// </summary>
        public static int SendAcknowledgmentReceipt(string from_emailid, string from_name, string Refguid, string caseno, string Body_Format, string From_CsaID, string agent_dept
                                                                        , string template_name, string email_source, string strEmailID, string strRPFullName, long logsno
                                                                        , string connstr, int Sno , string TType)
        {
            OpenConnection(connstr);
            int result = 0;

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_Insert_AutoSendEmailQueue_ForPayAcknoledgement_Emailsent", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Refguid", Refguid);
                    cmd.Parameters.AddWithValue("@caseno", caseno);
                    cmd.Parameters.AddWithValue("@from_emailid", from_emailid);
                    cmd.Parameters.AddWithValue("@from_name", from_name);
                    cmd.Parameters.AddWithValue("@Body_Format", Body_Format);
                    cmd.Parameters.AddWithValue("@From_CsaID", From_CsaID);
                    cmd.Parameters.AddWithValue("@FileAttachmentFlag", "N");
                    cmd.Parameters.AddWithValue("@agent_dept", agent_dept);
                    cmd.Parameters.AddWithValue("@template_name", template_name);
                    cmd.Parameters.AddWithValue("@email_source", email_source);                    
                    cmd.Parameters.AddWithValue("@RPFullName", strRPFullName);
                    cmd.Parameters.AddWithValue("@sno", Sno);
                    cmd.Parameters.AddWithValue("@type", TType);
                    // Size -1 declares the output as varchar(max).
                    SqlParameter objParam = cmd.Parameters.Add("@result", SqlDbType.VarChar, -1);
                    objParam.Direction = ParameterDirection.Output;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            result = cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "SendAcknowledgmentReceipt", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: SendAcknowledgmentReceipt", connstr);
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Returns the communication template rows for a reference GUID and a function name.
        /// </summary>
        public static DataTable Get_communicationTemplateid(string strRefguid, string functionname, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetCommunicationTemplateId", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Refguid", strRefguid);
                    cmd.Parameters.AddWithValue("@FunctionName", functionname);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_communicationTemplateid", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the rows of the state check procedure for a debtor number; after a caught
        /// failure the table is empty with no columns.
        /// </summary>
        public static DataTable Get_CheckstateofPatient(string strDebtorNumber, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_CheckstateofPatient", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DebtorNumber", strDebtorNumber);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_CheckstateofPatient", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the annual income rows for a household size and state code, with the reference
        /// GUID also passed to the procedure.
        /// </summary>
        public static DataTable Get_PersonAnnualIncome(int intNoOfPerson, string strStateCode, string refGUID, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_PersonAnnualIncome", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@NoOfPerson", intNoOfPerson);
                    cmd.Parameters.AddWithValue("@PersonStateCode", strStateCode);
                    cmd.Parameters.AddWithValue("@REfguid", refGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_PersonAnnualIncome", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the rows affected by the insert, or 0 on failure.
        /// </summary>
        public static int InsertFinanceAssistance(string strCubRefNo, decimal decHouseholdgrossincome, int intpeopleinhouseholdincludedinyourtaxes, string strPacketno, string strPeopleyourhouseholdunderageof18
                                                    , string strStatus, string addedby, string usertype, string connstr)
        {
            // The gross income is sent as a decimal and the household count as an int. The
            // under-18 value and the packet number are strings, so their format is left to the
            // caller and the procedure.
            int result = 0;
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_FinanceAssistanceDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RefGuid", strCubRefNo);
                    cmd.Parameters.AddWithValue("@Householdgrossincome", decHouseholdgrossincome);
                    cmd.Parameters.AddWithValue("@ofpeopleinhouseholdincludedinyourtaxes", intpeopleinhouseholdincludedinyourtaxes);
                    cmd.Parameters.AddWithValue("@PacketNumber", strPacketno);
                    cmd.Parameters.AddWithValue("@Peopleyourhouseholdunderageof18", strPeopleyourhouseholdunderageof18);
                    cmd.Parameters.AddWithValue("@Status", strStatus);
                    cmd.Parameters.AddWithValue("@addedby", addedby);
                    cmd.Parameters.AddWithValue("@usertype", usertype);

                    try
                    {
                        result = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "InsertFinanceAssistance", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the financial assistance PDF link rows for a reference GUID.
        /// </summary>
        public static DataTable GetFinancialAssitencePDFLinks(string UserGUID, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetFinancialAssitencePDFLinks", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Add parameters to the stored procedure
                    cmd.Parameters.AddWithValue("@REFGUID", UserGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetFinancialAssitencePDFLinks", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns FAQ rows filtered by two ints, IsAuth and PP_Score, that are passed straight to
        /// the procedure.
        /// </summary>
        public static DataTable Get_FaqData(int IsAuth, int PP_Score, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_FAQ", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@IsAuth", IsAuth);
                    cmd.Parameters.AddWithValue("@PP_Score", PP_Score);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Get_FaqData", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the state list; the procedure takes no parameters.
        /// </summary>
        public static DataTable GetStateList(string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_GetStateList", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetStateList", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }


        public static int UpdateCommunicationPref(string strCubRefNo, int OptOutEmail, int OptOutHome, int OptOutWork, int OptOutMobile, string connstr)
        {
            int result = 0;
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Update_CommunicationPref", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefID", strCubRefNo);
                    cmd.Parameters.AddWithValue("@Email", OptOutEmail);
                    cmd.Parameters.AddWithValue("@Home", OptOutHome);
                    cmd.Parameters.AddWithValue("@Mobile", OptOutMobile);
                    cmd.Parameters.AddWithValue("@Work", OptOutWork);
                    try
                    {
                        result = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "UpdateCommunicationPref", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a scheduled payment plan and returns the int plan serial the procedure selects.
        /// </summary>
        public static int AddScheduleCustomerPayment(string CubsReferenceNo, string DateOfTransaction, string InstallmentType, int NoofInstallment, double PaymentAmount
                                                        , double CurrentBalance, string ModeOfPayment
                                                        , string isPartialPayment, string user, string CardLast4, string GUID, string connstr)
        {
            OpenConnection(connstr);
            int PlanSno = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_ManageCustomerSchedulePayment", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsReferenceNo", CubsReferenceNo);
                    // DMY2MDY runs while parameters are built, outside the try, so an unparseable
                    // date throws to the caller without being logged.
                    cmd.Parameters.AddWithValue("@DateOfTransaction", DMY2MDY(DateOfTransaction));
                    cmd.Parameters.AddWithValue("@InstallmentType", InstallmentType);
                    cmd.Parameters.AddWithValue("@NoofInstallment", NoofInstallment);
                    cmd.Parameters.AddWithValue("@PaymentAmount", PaymentAmount);
                    cmd.Parameters.AddWithValue("@mode_of_payment", ModeOfPayment);
                    cmd.Parameters.AddWithValue("@isPartialPayment", isPartialPayment);
                    cmd.Parameters.AddWithValue("@user", user);
                    cmd.Parameters.AddWithValue("@CARD_ACCOUNT_NUMBER", CardLast4);
                    cmd.Parameters.AddWithValue("@GUID", GUID);
                    cmd.Parameters.AddWithValue("@CurrentBalance", CurrentBalance);
                    try
                    {
                        // The unbox needs a boxed int. No row, a NULL or another numeric type
                        // throws, is logged, and leaves PlanSno at 0.
                        PlanSno = (int)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "AddScheduleCustomerPayment", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return PlanSno;
        }

        /// <summary>
        /// Runs the customer offer transaction procedure for an offer and template ID.
        /// ExecuteNonQuery discards any result set, so only the procedure's side effects count.
        /// </summary>
        public static void GetCustomerOfferTransaction(int CustomerOfferId, string TemplateId, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetCustomerOffer_Transaction", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CustomerOfferId", CustomerOfferId);
                    cmd.Parameters.AddWithValue("@TemplateID", TemplateId);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "GetCustomerOfferTransaction", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every result set of plan and account details for a debtor, client code and
        /// source system.
        /// </summary>
        public static DataSet Get_PlanAndAccountDetails(string DebtorNumber, string ClientCode, int SourceSystem, string connstr)
        {
            OpenConnection(connstr);
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_getPlanAndAccountDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Sets a 600-second limit, twenty times the 30-second default CommandTimeout.
                    cmd.CommandTimeout = 600;
                    cmd.Parameters.AddWithValue("@DebtorNumber", DebtorNumber);
                    cmd.Parameters.AddWithValue("@ClientCode", ClientCode);
                    cmd.Parameters.AddWithValue("@SourceSystem", SourceSystem);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns the rows matching an account number and a last name, both passed as given.
        /// </summary>
        public static DataTable GetPatientAccountLastName(string strAccNo, string strLastName, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_PatientAccountLatName", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AccountNumber", strAccNo);
                    cmd.Parameters.AddWithValue("@LastName", strLastName);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetPatientPaymentDetails", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the payment detail rows for a reference GUID; after a caught failure the table
        /// is empty.
        /// </summary>
        public static DataTable GetPatientPaymentDetails(string RefGUID, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_Patient_PaymentDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RefGUID", RefGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetPatientPaymentDetails", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the PCI request rows for a request ID. The connection string comes first in this
        /// signature.
        /// </summary>
        public static DataTable GetPCIRequestDetails(string connstr, string RequestID)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetPCIRequestDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RequestID", RequestID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetPCIRequestDetails", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Records a completed PCI payment with the gateway transaction ID, approval code and
        /// status text. It returns the plan serial the procedure selects, or 0 on a caught failure.
        /// The DMY2MDY and unboxing rules of AddScheduleCustomerPayment apply here too.
        /// </summary>
        public static int AddPCICustomerPayment(string CubsReferenceNo, string DateOfTransaction, string InstallmentType, int NoofInstallment, double PaymentAmount
                                                        , double CurrentBalance, string ModeOfPayment, string TransactionId, string ApprovalCode, string Status_Description
                                                        , string isPartialPayment, string user, string CardLast4, string GUID, string connstr)
        {
            OpenConnection(connstr);
            int PlanSno = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_ManageCustomerCompletePayment_PCI", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsReferenceNo", CubsReferenceNo);
                    cmd.Parameters.AddWithValue("@DateOfTransaction", DMY2MDY(DateOfTransaction));
                    cmd.Parameters.AddWithValue("@InstallmentType", InstallmentType);
                    cmd.Parameters.AddWithValue("@NoofInstallment", NoofInstallment);
                    cmd.Parameters.AddWithValue("@PaymentAmount", PaymentAmount);
                    cmd.Parameters.AddWithValue("@mode_of_payment", ModeOfPayment);
                    cmd.Parameters.AddWithValue("@TransactionId", TransactionId);
                    cmd.Parameters.AddWithValue("@ApprovalCode", ApprovalCode);
                    cmd.Parameters.AddWithValue("@Status_Description", Status_Description);
                    cmd.Parameters.AddWithValue("@isPartialPayment", isPartialPayment);
                    cmd.Parameters.AddWithValue("@user", user);
                    cmd.Parameters.AddWithValue("@CARD_ACCOUNT_NUMBER", CardLast4);
                    cmd.Parameters.AddWithValue("@GUID", GUID);
                    cmd.Parameters.AddWithValue("@CurrentBalance", CurrentBalance);
                    try
                    {
                        PlanSno = (int)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "PCI - Bad Debt Debtor API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return PlanSno;
        }

        /// <summary>
        /// Stores a PCI request's payment status and linked offer ID; nothing is returned, and
        /// failures are logged.
        /// </summary>
        public static void UpdatePCIStatus(string RequestID, string PaymentStatus, int CustomerOfferId, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_UpdatePCIStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RequestID", RequestID);
                    cmd.Parameters.AddWithValue("@PaymentStatus", PaymentStatus);
                    cmd.Parameters.AddWithValue("@CustomerOfferId", CustomerOfferId);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "sp_UpdatePCIStatus", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Stores whether the terms and payment authorisation were accepted, as an int, for a PCI
        /// request.
        /// </summary>
        public static void UpdateTnCAndPayAuth(string RequestID, int IsAccepted, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_UpdatePCITnCAndPayAuth", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RequestID", RequestID);
                    cmd.Parameters.AddWithValue("@IsAccepted", IsAccepted);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "UpdateTnCAndPayAuth", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the queued SMS row for one serial, the SMS twin of GetPreSendEmailQueue, with the
        /// same parameter order.
        /// </summary>
        public static DataTable GetPreSendSMSQueue(string connstr, long ID)
        {

            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_GETPreSendSMSQueueForOTP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Sno", ID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Twilio OTP API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the customer-detail check rows for a source system, debtor and reference GUID.
        /// After a caught failure the table is empty with no columns.
        /// </summary>
        public static DataTable ValidateAndGetClientCode(string connstr, int sourcesystem, string debtor, string RefGUID)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_CheckCustomerDetail", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@SourceSystem", sourcesystem);
                    cmd.Parameters.AddWithValue("@Debtor", debtor);
                    cmd.Parameters.AddWithValue("@RefGUID", RefGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "ValidateAndGetClientCode", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Stores a payment-vault customer ID, card token, last four card digits and card type
        /// against a debtor, client code and source system.
        /// </summary>
        public static void UpdateTokenAndCustomerID(string cubsReference, string Clientcode, int sourcesystem, string CustomerID, string Token, string lastFourDigits,string CardType, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_UpdateTokenDetail", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@BTCustomerID", CustomerID);
                    cmd.Parameters.AddWithValue("@BTToken", Token);
                    cmd.Parameters.AddWithValue("@Debtor", cubsReference);
                    cmd.Parameters.AddWithValue("@Clientcode", Clientcode);
                    cmd.Parameters.AddWithValue("@CardLastFour", lastFourDigits);
                    cmd.Parameters.AddWithValue("@sourcesystem", sourcesystem);
                    cmd.Parameters.AddWithValue("@CardType", CardType);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "UpdateTokenAndCustomerID", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Stores a payment-vault customer ID and bank-debit token against a debtor, client code
        /// and source system, without any card fields.
        /// </summary>
        public static void UpdateACHTokenAndCustomerID(string cubsReference, string Clientcode, int sourcesystem, string CustomerID, string Token, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_UpdateACHTokenDetail", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@BTCustomerID", CustomerID);
                    cmd.Parameters.AddWithValue("@BTToken", Token);
                    cmd.Parameters.AddWithValue("@Debtor", cubsReference);
                    cmd.Parameters.AddWithValue("@Clientcode", Clientcode);
                    cmd.Parameters.AddWithValue("@sourcesystem", sourcesystem);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "UpdateACHTokenAndCustomerID", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        public static long GetDuplicate_LiveVox_Payment(string CardLast4, double Amount, string Client, int Debtor, string connstr)
        {
            OpenConnection(connstr);
            long sno = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetDuplicate_LiveVoxAPILog_Payment", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CardLast4", CardLast4);
                    cmd.Parameters.AddWithValue("@Amount", Amount);
                    cmd.Parameters.AddWithValue("@Client", Client);
                    cmd.Parameters.AddWithValue("@Debtor", Debtor);

                    SqlParameter objParam = new SqlParameter("@sno", System.Data.SqlDbType.BigInt);
                    objParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(objParam);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        sno = Convert.ToInt64(objParam.Value);
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return sno;
        }

        public static long Insert_LiveVoxAPILog_Payment(string CardLast4, double Amount, string ZipCode, string Client, int System, int Debtor, string PaymentType = "", string connstr = "")
        {
            OpenConnection(connstr);
            long sno = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State !=  ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_LiveVoxAPILog_Payment", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CardLast4", CardLast4);
                    cmd.Parameters.AddWithValue("@Amount", Amount);
                    cmd.Parameters.AddWithValue("@ZipCode", ZipCode);
                    cmd.Parameters.AddWithValue("@Client", Client);
                    cmd.Parameters.AddWithValue("@System", System);
                    cmd.Parameters.AddWithValue("@Debtor", Debtor);
                    cmd.Parameters.AddWithValue("@PaymentType", PaymentType);

                    SqlParameter objParam = new SqlParameter("@sno", SqlDbType.BigInt);
                    objParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(objParam);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        // As in the duplicate lookup, a NULL output throws in Convert.ToInt64 and
                        // leaves sno at 0.
                        sno = Convert.ToInt64(objParam.Value);
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return sno;
        }

        /// <summary>
        /// Returns the reference GUID for a debtor, source system and client code from the first
        /// row. Returns "" when there is no row or the read fails.
        /// </summary>
        public static string GetGUID(string strcubRefNo, int sourcesystem, string clientcode, long logsno, string connstr)
        {
            OpenConnection(connstr);
            string RefGUID = "";
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_MC_GetGUID", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DebtorNumber", strcubRefNo);
                    cmd.Parameters.AddWithValue("@sourcesystem", sourcesystem);
                    cmd.Parameters.AddWithValue("@clientcode", clientcode);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                RefGUID = ds.Tables[0].Rows[0]["RefGUID"]?.ToString() ?? "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: GetGUID", connstr);
                        }
                    }
                }
            }
            return RefGUID;
        }

        public static DataTable GetCustomerDetailsByID(string RefGUID, long logsno, string connstr)
        {
            OpenConnection(connstr);
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_GetCustomerDetailsByID", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CustomerID", RefGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: GetCustomerDetailsByID", connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the hospital ID rows for a reference GUID. logsno is passed to the error updater
        /// without a &gt; 0 check, but that method returns immediately for 0.
        /// </summary>
        public static DataTable GetHospitalID(string RefGUID, long logsno, string connstr)
        {
            OpenConnection(connstr);
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("Get_hospitalid", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Refgud", RefGUID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: GetHospitalID", connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Parses dateTimeString with the current culture's rules and rebuilds it as year-month-day
        /// hour:minute without zero padding, dropping seconds. Month 3, day 5, 14:07:30 of any year
        /// Y becomes "Y-3-5 14:7". Whether day or month comes first in the input is decided by the
        /// server culture. A null or unparseable string throws.
        /// </summary>
        public static string DMY2MDY(string dateTimeString)
        {
            DateTime ParsedDateTime = DateTime.Parse(dateTimeString);
            return (ParsedDateTime.Year + "-" + ParsedDateTime.Month + "-" + ParsedDateTime.Day + " " + ParsedDateTime.Hour + ":" + ParsedDateTime.Minute);
        }

        /// <summary>
        /// Returns the packet number rows for a debtor number; after a caught failure the table is
        /// empty with no columns.
        /// </summary>
        public static DataTable GetPacketNumber(string strCubsRefID, string connstr)
        {
            OpenConnection(connstr);
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_PacketNumber", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DebtorNumber", strCubsRefID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetPacketNumber", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the rows affected by recording the failure, or 0 on failure.
        /// </summary>
        public static int UpdateFailedScheduleTransaction(int CustomerOfferID, string ErrorMessage, long logsno, string connstr)
        {
            // CustomerOfferID picks the schedule row, and ErrorMessage is stored as given.
            OpenConnection(connstr);
            int retval = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("UpdateFailedScheduleTransaction", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CustomerOfferID", CustomerOfferID);
                    cmd.Parameters.AddWithValue("@ErrorMessage", ErrorMessage);
                    try
                    {
                        retval = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: ManageCustomerCompletePaymentV1", connstr);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Records a completed payment for a custom offer from the CustomerCustomOffer fields plus
        /// the tracker ID and GUID. It returns the plan serial the procedure selects, or 0 on a
        /// caught failure.
        /// </summary>
        public static int ManageCustomerCompletePaymentV1(CustomerCustomOffer obj, string Trackerid, string GUID, long logsno, string connstr)
        {
            OpenConnection(connstr);
            int PlanSno = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_ManageCustomerCompletePayment_V1_Patient", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CustomerOfferId", obj.CustomerOfferId);
                    cmd.Parameters.AddWithValue("@CubsReferenceNo", obj.CubsReferenceNo);
                    // The transaction date passes through DMY2MDY before the try, so a bad date
                    // string propagates rather than returning 0.
                    cmd.Parameters.AddWithValue("@DateOfTransaction", DMY2MDY(obj.DateOfTransaction));
                    cmd.Parameters.AddWithValue("@PaymentAmount", obj.PaymentAmount);
                    cmd.Parameters.AddWithValue("@mode_of_payment", obj.ModeOfPayment);
                    cmd.Parameters.AddWithValue("@Status", obj.Status);
                    // StatusUpdatedDate is always sent as NULL, whatever the offer object holds.
                    cmd.Parameters.AddWithValue("@StatusUpdatedDate", DBNull.Value);
                    cmd.Parameters.AddWithValue("@TransactionId", obj.TransactionId);
                    cmd.Parameters.AddWithValue("@ApprovalCode", obj.ApprovalCode);
                    cmd.Parameters.AddWithValue("@CustomerID", obj.CustomerID);
                    cmd.Parameters.AddWithValue("@Status_Description", obj.Status_Description);
                    cmd.Parameters.AddWithValue("@isPartialPayment", obj.isPartialPayment);
                    cmd.Parameters.AddWithValue("@user", obj.user);
                    cmd.Parameters.AddWithValue("@CARD_ACCOUNT_NUMBER", obj.CARD_ACCOUNT_NUMBER);
                    cmd.Parameters.AddWithValue("@Trackerid", Trackerid);
                    cmd.Parameters.AddWithValue("@GUID", GUID);
                    cmd.Parameters.AddWithValue("@planType", obj.planType);
                    try
                    {
                        PlanSno = (int)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: ManageCustomerCompletePaymentV1", connstr);
                    }
                }
            }
            return PlanSno;
        }

        /// <summary>
        /// Updates the schedule status of an offer's payment with the amount, status, token,
        /// gateway IDs, batch number and card number. It returns the int the procedure selects, or
        /// 0 when execution or the unbox fails.
        /// </summary>
        public static int UpdatePaymentScheduleStatus(CustomerCustomOffer obj, long logsno, string connstr)
        {
            OpenConnection(connstr);
            int PlanSno = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_UpdatePaymentScheduleStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CustomerOfferId", obj.CustomerOfferId);
                    cmd.Parameters.AddWithValue("@PaymentAmount", obj.PaymentAmount);
                    cmd.Parameters.AddWithValue("@Status", obj.Status);
                    cmd.Parameters.AddWithValue("@BTToken", obj.BTTOken);
                    cmd.Parameters.AddWithValue("@statusDesc", obj.Status_Description);
                    cmd.Parameters.AddWithValue("@TransactionId", obj.TransactionId);
                    cmd.Parameters.AddWithValue("@CustomerID", obj.CustomerID);
                    cmd.Parameters.AddWithValue("@ApprovalCode", obj.ApprovalCode);
                    cmd.Parameters.AddWithValue("@BatchNo", obj.BatchNo);
                    cmd.Parameters.AddWithValue("@CARD_ACCOUNT_NUMBER", obj.CARD_ACCOUNT_NUMBER);
                    try
                    {
                        PlanSno = (int)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: ManageCustomerCompletePaymentV1", connstr);
                    }
                }
            }
            return PlanSno;
        }

        /// <summary>
        /// Takes the same inputs as ManageCustomerCompletePaymentV1 plus an int issettlement flag,
        /// and calls a separate settlement procedure. It returns the selected plan serial, or 0 on
        /// a caught failure.
        /// </summary>
        public static int ManageCustomerCompletePaymentSettlement(CustomerCustomOffer obj, string Trackerid, string GUID, long logsno, int issettlement, string connstr)
        {
            OpenConnection(connstr);
            int PlanSno = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_ManageCustomerCompletePayment_IVR_Settlement", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CustomerOfferId", obj.CustomerOfferId);
                    cmd.Parameters.AddWithValue("@CubsReferenceNo", obj.CubsReferenceNo);
                    cmd.Parameters.AddWithValue("@DateOfTransaction", DMY2MDY(obj.DateOfTransaction));
                    cmd.Parameters.AddWithValue("@PaymentAmount", obj.PaymentAmount);
                    cmd.Parameters.AddWithValue("@mode_of_payment", obj.ModeOfPayment);
                    cmd.Parameters.AddWithValue("@Status", obj.Status);
                    cmd.Parameters.AddWithValue("@StatusUpdatedDate", DBNull.Value);
                    cmd.Parameters.AddWithValue("@TransactionId", obj.TransactionId);
                    cmd.Parameters.AddWithValue("@ApprovalCode", obj.ApprovalCode);
                    cmd.Parameters.AddWithValue("@CustomerID", obj.CustomerID);
                    cmd.Parameters.AddWithValue("@Status_Description", obj.Status_Description);
                    cmd.Parameters.AddWithValue("@isPartialPayment", obj.isPartialPayment);
                    cmd.Parameters.AddWithValue("@user", obj.user);
                    cmd.Parameters.AddWithValue("@CARD_ACCOUNT_NUMBER", obj.CARD_ACCOUNT_NUMBER);
                    cmd.Parameters.AddWithValue("@Trackerid", Trackerid);
                    cmd.Parameters.AddWithValue("@GUID", GUID);
                    cmd.Parameters.AddWithValue("@issettlement", issettlement);
                    cmd.Parameters.AddWithValue("@planType", obj.planType);
                    try
                    {
                        PlanSno = (int)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: ManageCustomerCompletePaymentV1", connstr);
                    }
                }
            }
            return PlanSno;
        }

        /// <summary>
        /// Returns the recurring installment rows for an offer. On failure the API log row named by
        /// logsno is also marked.
        /// </summary>
        public static DataTable GetRecurringPaymentInstallments(int CustomerOfferID, long logsno, string connstr)
        {
            OpenConnection(connstr);
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_GetRecurringPaymentInstallments", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CustomerOfferID", CustomerOfferID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "Payment API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: GetRecurringPaymentInstallments", connstr);
                        }
                    }
                }
            }
            return dt;
        }

        public static long[] GetAllDebtorNumber(string CustomerID, long logsno, string connstr)
        {
            OpenConnection(connstr);
            long[] debtorNumbers = null;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_HC_GetAllDebtorNumber", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DebtorNumber", CustomerID);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // Field<Int64> needs a bigint column without NULLs. An int column
                                // or a NULL throws InvalidCastException, which is caught and
                                // leaves null.
                                debtorNumbers = ds.Tables[0].AsEnumerable().Select(p => p.Field<Int64>("DebtorNumber")).ToArray();
                            }
                        }
                        catch (Exception ex)
                        {
                            // WriteToLog sends the message to Trace, in addition to the database
                            // error log written next.
                            WriteToLog("Exception: {0}, Context: sp_HC_GetAllDebtorNumber", ex.Message);
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: GetAllDebtorNumber", connstr);
                        }
                    }
                }
            }
            return debtorNumbers;
        }

        /// <summary>
        /// Moves an account to the email strategy NextStrategyID, recording who made the change;
        /// failures also mark the API log row.
        /// </summary>
        public static void SwitchStrategy(string CubsReferenceNo, string NextStrategyID, string CreatedBy, long logsno, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_SwitchMailStrategy", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNo", CubsReferenceNo);
                    cmd.Parameters.AddWithValue("@EmailStrategy", NextStrategyID);
                    cmd.Parameters.AddWithValue("@CreatedBy", CreatedBy);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: SwitchStrategy", connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the email, address and phone fields of an account and returns the bigint the
        /// procedure selects. The parameters are added in a different order from the signature,
        /// which does not matter because they bind by name.
        /// </summary>
        public static long UpdateProfileinformationDetails(string strCubRefNo, string strEmailID, string strAddress1, string strAddress2, string strCity, string strState, string strZIP
                                                                , string strHomePhone, string strMobilePhone, string strWorkPhone, string connstr)
        {
            OpenConnection(connstr);
            long result = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_Update_ProfileinformationDetailsSPP", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefID", strCubRefNo);
                    cmd.Parameters.AddWithValue("@EmailAddress", strEmailID);
                    cmd.Parameters.AddWithValue("@Address1", strAddress1);
                    cmd.Parameters.AddWithValue("@Address2", strAddress2);
                    cmd.Parameters.AddWithValue("@City", strCity);
                    cmd.Parameters.AddWithValue("@State", strState);
                    cmd.Parameters.AddWithValue("@ZIP", strZIP);
                    cmd.Parameters.AddWithValue("@HomePhone", strHomePhone);
                    cmd.Parameters.AddWithValue("@WorkPhone", strWorkPhone);
                    cmd.Parameters.AddWithValue("@Mobile", strMobilePhone);
                    try
                    {
                        // The cast unboxes, so it succeeds only for a bigint scalar. An int, a
                        // NULL or no row throws, is traced and logged, and 0 is returned.
                        result = (long)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Exception: {0}, Context: UpdateProfileinformationDetails", ex.Message);
                        Log_Error(ex.Message, ex.StackTrace, "UpdateProfileinformationDetails", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes an account note like Insert_EmailPatientNotes. On failure it also traces the
        /// message and, when logsno is above 0, marks the API log row.
        /// </summary>
        public static void Insert_PatientNotes(string CustomerID, string Notes, string ststusCode, string CurrentFC, string updateFC, string Addedby, long logsno, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_PatientNotes", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNum", CustomerID);
                    cmd.Parameters.AddWithValue("@comment", Notes);
                    cmd.Parameters.AddWithValue("@StatusCode", ststusCode);
                    cmd.Parameters.AddWithValue("@CurrentFC", CurrentFC);
                    cmd.Parameters.AddWithValue("@updateFC", updateFC);
                    cmd.Parameters.AddWithValue("@Addedby", Addedby);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Exception: {0}, Context: sp_Insert_PatientNotes", ex.Message);
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: Insert_PatientNotes", connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Writes an account note through the agent payment-in-progress note procedure, with the
        /// same six values as Insert_PatientNotes. On failure the API log row is always passed to
        /// the updater.
        /// </summary>
        public static void Insert_PatientNotesPmtDoing(string CustomerID, string Notes, string ststusCode, string CurrentFC, string updateFC, string Addedby, long logsno, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_PatientNotesPmtDoing_Agent", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CubsRefNum", CustomerID);
                    cmd.Parameters.AddWithValue("@comment", Notes);
                    cmd.Parameters.AddWithValue("@StatusCode", ststusCode);
                    cmd.Parameters.AddWithValue("@CurrentFC", CurrentFC);
                    cmd.Parameters.AddWithValue("@updateFC", updateFC);
                    cmd.Parameters.AddWithValue("@Addedby", Addedby);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Exception: {0}, Context: sp_Insert_PatientNotes", ex.Message);
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: Insert_PatientNotes", connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Updates an account's status code with Usertype fixed to "IVR". FinClass defaults to ""
        /// and is sent as an empty string. An empty default connstr makes Open throw before the
        /// try.
        /// </summary>
        public static void UpdateStatusPmtDoing(long logsno, string CustomerID, string ststusCode, string addedby, string FinClass = "", string connstr = "")
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("update_StatusCodesPmtDoing", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserGuid", CustomerID);
                    cmd.Parameters.AddWithValue("@StatusCode", ststusCode);
                    cmd.Parameters.AddWithValue("@MAFinClass", FinClass);
                    cmd.Parameters.AddWithValue("@addedby", addedby);
                    // The literal "IVR" is the only difference in user type from UpdateStatus,
                    // which sends "Patient".
                    cmd.Parameters.AddWithValue("@Usertype", "IVR");
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: UpdateStatus", connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Updates an account's status through the agent status procedure with Usertype fixed to
        /// "Patient". The optional parameters follow the same rules as UpdateStatusPmtDoing.
        /// </summary>
        public static void UpdateStatus(long logsno, string CustomerID, string ststusCode, string addedby, string FinClass = "", string connstr = "")
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_HC_Updatestatus_Agent", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserGuid", CustomerID);
                    cmd.Parameters.AddWithValue("@StatusCode", ststusCode);
                    cmd.Parameters.AddWithValue("@MAFinClass", FinClass);
                    cmd.Parameters.AddWithValue("@addedby", addedby);
                    cmd.Parameters.AddWithValue("@Usertype", "Patient");
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: UpdateStatus", connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Records why an unauthenticated visitor left, keyed by GUID, tracking ID and account
        /// number.
        /// </summary>
        public static void Insert_ExitReason(string RefGUID, string TrckId, string CubsRefNum, string ExitReason, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_ExitReason_Unauth", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GUID", RefGUID);
                    cmd.Parameters.AddWithValue("@TrackID", TrckId);
                    cmd.Parameters.AddWithValue("@CubsRefNum", CubsRefNum);
                    cmd.Parameters.AddWithValue("@ExitReason", ExitReason);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Insert_ExitReason", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Stores a page star rating and comments for a debtor. RatingValue is passed as given,
        /// with no range check here.
        /// </summary>
        public static void insert_PatientSurvey_StarRating(string Debtor, string PageName, int RatingValue, string comments,  string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_insert_PatientSurvey_StarRating", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;                
                    cmd.Parameters.AddWithValue("@DebtorNbr", Debtor);
                    cmd.Parameters.AddWithValue("@PageName", PageName);
                    cmd.Parameters.AddWithValue("@RatingValue", RatingValue);
                    cmd.Parameters.AddWithValue("@comments", comments);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "insert_PatientSurvey_StarRating", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }
        /// <summary>
        /// Runs the partial-payment flag update for an offer. sno is not sent to the procedure; it
        /// only identifies the API log row to mark on failure.
        /// </summary>
        public static void Update_PartialPaymentFlag(int CustomerOfferId, long sno, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Update_PartialPaymentFlag", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CustomerOfferId", CustomerOfferId);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(sno, "Exception: " + ex.Message + ", Context: Update_PartialPaymentFlag", connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the status, response text and offer ID on API log row sno. If that write fails,
        /// the same serial is passed to the error updater, which issues a separate update on the
        /// same row.
        /// </summary>
        public static void Update_Response_LiveVoxAPILog(long sno, string Status, string Response, int CustomerOfferID, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Update_Response_LiveVoxAPILog", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@sno", sno);
                    cmd.Parameters.AddWithValue("@Status", Status);
                    cmd.Parameters.AddWithValue("@Response", Response);
                    cmd.Parameters.AddWithValue("@CustomerOfferID", CustomerOfferID);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Exception: {0}, Context: Update_Response_LiveVoxAPILog", ex.Message);
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        Update_Error_LiveVoxAPILog(sno, "Exception: " + ex.Message + ", Context: Update_Response_LiveVoxAPILog", connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the email result set first and the mobile result set second. On failure the
        /// DataSet has no tables.
        /// </summary>
        public static DataSet Get_EmailIDMobileNo(string strDebtorNumber, string strRefGuid, long logsno, string connstr)
        {
            OpenConnection(connstr);
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_EmailIDMobileNo", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Sets a 600-second limit instead of the 30-second default.
                    cmd.CommandTimeout = 600;
                    cmd.Parameters.AddWithValue("@CubRefNo", strDebtorNumber);
                    cmd.Parameters.AddWithValue("@refGuid", strRefGuid);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: Get_EmailIDMobileNo", connstr);
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Builds a display name from the first row's first, middle and last names, joined by
        /// single spaces, lowered, then title-cased with the current culture. FIRST, an empty
        /// middle and LAST give "First  Last" with two spaces, because the empty middle still adds
        /// its separators. Returns "" when no row is found; DBNull values convert to "".
        /// </summary>
        public static string DisplayPatientFullName(string strCubsRefNo, long logsno, string connstr)
        {
            string RPNameFirst = string.Empty;
            string RPNameLast = string.Empty;
            string RPNameMiddle = string.Empty;
            string DLEntityRPFullName = string.Empty;

            DataTable dt = getRPNameOfpatient(strCubsRefNo, logsno, connstr);

            if (dt.Rows.Count > 0)
            {
                RPNameFirst = dt.Rows[0]["RPNameFirst"].ToString();
                RPNameMiddle = dt.Rows[0]["RPNameMiddle"].ToString();
                RPNameLast = dt.Rows[0]["RPNameLast"].ToString();
                // ToTitleCase leaves words that are entirely upper case unchanged. Without the
                // ToLower step, "LAST" would stay "LAST" instead of becoming "Last".
                string combineName = RPNameFirst + " " + RPNameMiddle + " " + RPNameLast;
                string toLower = combineName.ToLower();
                DLEntityRPFullName = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(toLower);
            }
            return DLEntityRPFullName;
        }

        public static DataTable getRPNameOfpatient(string strcubRefNo, long logsno, string connstr)
        {
            OpenConnection(connstr);
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_get_PatientRPNameDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RefGUID", strcubRefNo);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: getRPNameOfpatient", connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Queues an acknowledgement email and returns the procedure's @result. strEmailID is
        /// accepted but not sent.
        /// </summary>
        public static string SendAcknowledgment(string from_emailid, string from_name, string Refguid ,string caseno, string Body_Format, string From_CsaID, string agent_dept
                                                                        , string template_name, string email_source, string strEmailID, string strRPFullName, long logsno
                                                                        , string connstr)
        {
            // Fill is used although only the output value is needed. Output parameters are
            // populated once all results have been read, which Fill does before returning.
            OpenConnection(connstr);
            string result = "";

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_Insert_AutoSendEmailQueue_ForPayAcknoledgement", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Refguid", Refguid);
                    cmd.Parameters.AddWithValue("@caseno", caseno);
                    cmd.Parameters.AddWithValue("@from_emailid", from_emailid);
                    cmd.Parameters.AddWithValue("@from_name", from_name);
                    cmd.Parameters.AddWithValue("@Body_Format", Body_Format);
                    cmd.Parameters.AddWithValue("@From_CsaID", From_CsaID);
                    cmd.Parameters.AddWithValue("@FileAttachmentFlag", "N");
                    cmd.Parameters.AddWithValue("@agent_dept", agent_dept);
                    cmd.Parameters.AddWithValue("@template_name", template_name);
                    cmd.Parameters.AddWithValue("@email_source", email_source);
                    cmd.Parameters.AddWithValue("@RPFullName", strRPFullName);
                    // Size -1 declares varchar(max).
                    SqlParameter objParam = cmd.Parameters.Add("@result", SqlDbType.VarChar, -1);
                    objParam.Direction = ParameterDirection.Output;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            // Convert.ToString turns a NULL @result into "", the same value
                            // returned on a caught failure.
                            result = Convert.ToString(objParam.Value);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: SendAcknowledgment", connstr);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Queues an acknowledgement SMS and returns the procedure's @result.
        /// </summary>
        public static string SendSMSAcknowledgment(string cubs_ref_no, string strSMS_TemplateID, string strOriginator, string strTo_MobileNo
                                                            , string strBody_Format, string strSMS_source, long logsno, string connstr)
        {
            OpenConnection(connstr);
            string result = "";
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("SP_Insert_AutoSendSMSQueue", conn))
                {
                    // Same ten-digit rule as SendOTPPreSendSMSQueue: "5550101234" becomes
                    // "15550101234", and other digit counts keep the raw string. Here the
                    // connection is already open, so a null number throws NullReferenceException
                    // out through the using blocks without being logged.
                    var numericCharacters = string.Join("", strTo_MobileNo.ToCharArray().Where(Char.IsDigit));

                    string pattern = @"^\d{10}$";

                    if (Regex.IsMatch(numericCharacters, pattern))
                    {
                        strTo_MobileNo = "1" + numericCharacters;

                    }               
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@cubs_ref_no", cubs_ref_no);
                    cmd.Parameters.AddWithValue("@SMS_TemplateID", strSMS_TemplateID);
                    cmd.Parameters.AddWithValue("@Originator", strOriginator);                  
                    cmd.Parameters.AddWithValue("@To_MobileNo", strTo_MobileNo);
                    cmd.Parameters.AddWithValue("@Body_Format", strBody_Format);
                    cmd.Parameters.AddWithValue("@SMS_source", strSMS_source);

                    // Size -1 makes @result varchar(max), so the procedure's message is not cut
                    // short.
                    SqlParameter objParam = cmd.Parameters.Add("@result", SqlDbType.VarChar, -1);
                    objParam.Direction = ParameterDirection.Output;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            result = Convert.ToString(objParam.Value);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: SendSMSAcknowledgment", connstr);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads payment history rows for one transaction ID with a parameterised text query
        /// instead of a procedure. The connection string comes first in this signature.
        /// </summary>
        public static DataTable GetTwilioPaymentHistory(string connstr, string TransactionID)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("select * from TwilioPaymentHistory where TransactionID = @TransactionID", conn))
                {
                    cmd.CommandType = CommandType.Text;
                    // A null TransactionID is replaced with "", so the parameter always carries a
                    // value. It then matches rows whose ID is empty, not rows whose ID is NULL.
                    cmd.Parameters.AddWithValue("@TransactionID", TransactionID ?? string.Empty);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Appends a payment history row for a transaction, flagging whether it records a request
        /// or a response, together with the charge ID and error details.
        /// </summary>
        public static void InsertTwilioPaymentHistory(string connstr, bool IsResponse, string TransactionID, DateTime LastRequestOn, string ChargeID, string ErrorCode, string ErrorMessage)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Insert_TwilioPaymentHistory", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@IsResponse", IsResponse);
                    cmd.Parameters.AddWithValue("@TransactionID", TransactionID);
                    cmd.Parameters.AddWithValue("@LastRequestOn", LastRequestOn);
                    cmd.Parameters.AddWithValue("@ChargeID", ChargeID);
                    cmd.Parameters.AddWithValue("@ErrorCode", ErrorCode);
                    cmd.Parameters.AddWithValue("@ErrorMessage", ErrorMessage);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the payment, vault-token and wallet endpoint values for a mode and vendor from the
        /// first row of sp_ApiDetails. All three outputs are set to "" first, so they are defined
        /// even when the read fails.
        /// </summary>
        public static void GetClientPaymentApi(string Mode, string VendorName, string connstr, long sno, out string strApiPayment, out string strAPiVaultToken, out string strAPiWallet)
        {
            strApiPayment = "";
            strAPiVaultToken = "";
            strAPiWallet = "";
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_ApiDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Mode", Mode);
                    cmd.Parameters.AddWithValue("@VendorName", VendorName);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // Mode is compared case-sensitively. "live", or any value other
                                // than "LIVE" or "UAT", leaves all three outputs "". Both branches
                                // read the same columns of the first row.
                                if (Mode == "LIVE")
                                {
                                    strApiPayment = ds.Tables[0].Rows[0]["ApiPayment"]?.ToString() ?? "";
                                    strAPiVaultToken = ds.Tables[0].Rows[0]["ApiVaultToken"]?.ToString() ?? "";
                                    strAPiWallet = ds.Tables[0].Rows[0]["ApiWallet"]?.ToString() ?? "";

                                }
                                else if (Mode == "UAT")
                                {
                                    strApiPayment = ds.Tables[0].Rows[0]["ApiPayment"]?.ToString() ?? "";
                                    strAPiVaultToken = ds.Tables[0].Rows[0]["ApiVaultToken"]?.ToString() ?? "";
                                    strAPiWallet = ds.Tables[0].Rows[0]["ApiWallet"]?.ToString() ?? "";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(sno, "Exception: " + ex.Message + ", Context: sp_ApiDetails", connstr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the client code for an account number through the out parameter, or "" when
        /// there is no row or the read fails.
        /// </summary>
        public static void GetClientid(string sAccno, string connstr, long sno, out string sClientIdc)
        {
            sClientIdc = "";
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetClientCode", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@accno", sAccno);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                sClientIdc = ds.Tables[0].Rows[0]["ClientCode"]?.ToString() ?? "";                         
                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(sno, "Exception: " + ex.Message + ", Context: sp_GatwayDetails", connstr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the client ID and client type for a client code and mode through out parameters;
        /// both are "" when nothing is found.
        /// </summary>
        public static void GetClientPaymentCode(string mode, string clientcode,  string connstr, long sno, out string strClientIdc,out string sclitype)
        {
            strClientIdc = "";
            sclitype = "";
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetClientIdDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@clientcode", clientcode);
                    cmd.Parameters.AddWithValue("@mode", mode);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                strClientIdc = ds.Tables[0].Rows[0]["ClientId"]?.ToString() ?? "";
                                sclitype = ds.Tables[0].Rows[0]["ClientType"]?.ToString() ?? "";                               

                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(sno, "Exception: " + ex.Message + ", Context: sp_GatwayDetails", connstr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the ApiToken column of sp_ApiDetails for a mode and vendor into strApiPayment. It
        /// is set only for "LIVE" or "UAT", exact case, and is "" otherwise.
        /// </summary>
        public static void CreateDebitToken(string Mode, string VendorName, string connstr, long sno, out string strApiPayment)
        {
            strApiPayment = "";           
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_ApiDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Mode", Mode);
                    cmd.Parameters.AddWithValue("@VendorName", VendorName);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                if (Mode == "LIVE")
                                {
                                    strApiPayment = ds.Tables[0].Rows[0]["ApiToken"]?.ToString() ?? "";                           
                                }
                                else if (Mode == "UAT")
                                {
                                    strApiPayment = ds.Tables[0].Rows[0]["ApiToken"]?.ToString() ?? "";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(sno, "Exception: " + ex.Message + ", Context: sp_ApiDetails", connstr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the client ID and secret for "LIVE" or "UAT", or "" for both. Failures are logged.
        /// </summary>
        public static void GetMerchantCredentials(string Mode, string VendorName, string connstr, string UserGUID, long sno, out string sClientID, out string sClientSecret)
        {
            // Mode is also sent to the procedure as @Mode. sno is used only to mark the API log
            // row when the read fails.
            sClientID = "";
            sClientSecret = "";
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_ApiDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Mode", Mode);
                    cmd.Parameters.AddWithValue("@VendorName", VendorName);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            // Only the first row is read. A case mismatch such as "Live" passes
                            // this row check but matches neither branch, so both outputs stay "".
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                if (Mode == "LIVE")
                                {
                                    sClientID = ds.Tables[0].Rows[0]["sClientID"]?.ToString() ?? "";
                                    sClientSecret = ds.Tables[0].Rows[0]["sclientsecret"]?.ToString() ?? "";
                                }
                                else if (Mode == "UAT")
                                {
                                    sClientID = ds.Tables[0].Rows[0]["sClientID"]?.ToString() ?? "";
                                    sClientSecret = ds.Tables[0].Rows[0]["sclientsecret"]?.ToString() ?? "";
                                }
 
                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            Update_Error_LiveVoxAPILog(sno, "Exception: " + ex.Message + ", Context: sp_ApiDetails", connstr);
                        }
                    }
                }
            }
        }

        public static void Write2Log(string TrackingID, string UserGuid, string LandingPage, string ActionTaken, string Remark, string connstr, string LinkClicked, string CustomerOfferID = "-999")
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_Website_Tracking_Log", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@TrackingID", TrackingID);
                    cmd.Parameters.AddWithValue("@UserGuid", UserGuid);
                    cmd.Parameters.AddWithValue("@LandingPage", LandingPage);
                    cmd.Parameters.AddWithValue("@IpAddress", GetIPAddress());
                    cmd.Parameters.AddWithValue("@ActionTaken", ActionTaken);
                    cmd.Parameters.AddWithValue("@Remark", Remark);
                    cmd.Parameters.AddWithValue("@LinkClicked", LinkClicked);
                    cmd.Parameters.AddWithValue("@CustomerOfferID", CustomerOfferID);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "Write2Log", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Formats the message with its arguments and writes the line to System.Diagnostics.Trace.
        /// </summary>
        public static void WriteToLog(string message, params object[] args)
        {
            // string.Format throws FormatException when the message has a placeholder with no
            // matching argument, for example "{1}" with only one argument.
            System.Diagnostics.Trace.WriteLine(string.Format(message, args));
        }

        /// <summary>
        /// Stores an API request and response pair, the exception text and a reference number. The
        /// three large values are typed Text. A null argument becomes a parameter with no value,
        /// which SQL Server reports as not supplied unless the procedure has a default.
        /// </summary>
        public static void LogApiRequest(string RequestXml, string ResponseXml, string Exception, string ReferenceNumber, string connstr)
        {
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("uspLogApiRequest", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@RequestXml", SqlDbType.Text).Value = RequestXml;
                    cmd.Parameters.Add("@ResponseXml", SqlDbType.Text).Value = ResponseXml;
                    cmd.Parameters.Add("@exception", SqlDbType.Text).Value = Exception;
                    // Declared VarChar(100). An input longer than the declared size is truncated
                    // to 100 characters when it is sent.
                    cmd.Parameters.Add("@cubsrefencenumber", SqlDbType.VarChar, 100).Value = ReferenceNumber;
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first result set of the payment configuration procedure for a reference
        /// GUID, or an empty table when there is none or the read fails.
        /// </summary>
        public static DataTable GetEasyPayConfiguration(string Refguid, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_GetEasyPayConfiguration", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Refguid", Refguid);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "GetEasyPayConfiguration", GetIPAddress(), "", GetBrowserDetails(), connstr);
                        }
                    }
                }
            }
            return dt;
        }

        public static DataTable Get_PaymentGatewayCredentials(string clientCode, long logsno, string connstr)
        {
            DataTable dt = new DataTable();
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Get_PaymentGatewayCredentials", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Refguid", clientCode);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        try
                        {
                            da.Fill(ds);
                            dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
                        }
                        catch (Exception ex)
                        {
                            Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                            if (logsno > 0) Update_Error_LiveVoxAPILog(logsno, "Exception: " + ex.Message + ", Context: Get_PaymentGatewayCredentials", connstr);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Inserts the message, trace, page label, IP address, customer ID and browser text into
        /// the error table. Execution errors are swallowed, so a failed log write adds no second
        /// exception. Open sits outside the try, however, so a dead connection throws from here
        /// into the caller's catch block.
        /// </summary>
        public static void Log_Error(string Message, string Trace, string Page, string IPAddress, string CustomerID, string browserInfo, string connstr)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("CO_InsertErrorDetails", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ErrorMessage", Message);
                    cmd.Parameters.AddWithValue("@ErrorTrace", Trace);
                    cmd.Parameters.AddWithValue("@ErrorPage", Page);
                    cmd.Parameters.AddWithValue("@IPAddress", IPAddress);
                    cmd.Parameters.AddWithValue("@CustomerID", CustomerID);
                    cmd.Parameters.AddWithValue("@browserInfo", browserInfo);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Stores one external API request and response with the action, response message and queue
        /// ID. A failure is traced and then written through Log_Error.
        /// </summary>
        public static void Log_CUBS_API_Response(string Reference_No, string Request, string Response, string Action_Method, string Response_Message, int Response_Queue_ID, string connstr)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("Sp_Log_CUBS_API_Response", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Reference_No", Reference_No);
                    cmd.Parameters.AddWithValue("@Request", Request);
                    cmd.Parameters.AddWithValue("@Response", Response);
                    cmd.Parameters.AddWithValue("@Action_Method", Action_Method);
                    cmd.Parameters.AddWithValue("@Response_Message", Response_Message);
                    cmd.Parameters.AddWithValue("@Response_Queue_ID", Response_Queue_ID);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Exception: {0}, Context: Log_CUBS_API_Response", ex.Message);
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Stores one external API call that failed, with its request, method name and exception
        /// text; its own failures go to Log_Error.
        /// </summary>
        public static void Log_CUBS_API_Error(string Reference_No, string Request, string strMethod, string Exception, string connstr)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("Sp_CUBS_API_Error_Log", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Reference_No", Reference_No);
                    cmd.Parameters.AddWithValue("@Request", Request);
                    cmd.Parameters.AddWithValue("@Action_Method", strMethod);
                    cmd.Parameters.AddWithValue("@Exception", Exception);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        /// <summary>
        /// Writes an error message onto API log row sno. If that write fails, the error goes to
        /// Log_Error rather than back into this method, so the two never call each other in a loop.
        /// </summary>
        public static void Update_Error_LiveVoxAPILog(long sno, string ErrorMessage, string connstr)
        {
            // Serial 0 returns before any connection is made, which is why some callers pass
            // logsno without checking it first. Negative serials still reach the procedure.
            if (sno == 0) return;
            OpenConnection(connstr);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("sp_Update_Error_LiveVoxAPILog", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@sno", sno);
                    cmd.Parameters.AddWithValue("@ErrorMessage", ErrorMessage);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log_Error(ex.Message, ex.StackTrace, "LiveVox API", GetIPAddress(), "", GetBrowserDetails(), connstr);
                    }
                }
            }
        }

        public static string GetIPAddress()
        {
            try
            {
                string ipAddress = "";
                IPHostEntry host;
                host = Dns.GetHostEntry(Dns.GetHostName());
                // The loop keeps overwriting. With an IPv6 entry followed by IPv4 entries A and B,
                // the result is B, the last IPv4 address in the list.
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = ip.ToString();
                    }
                }
                return ipAddress;
            }
            catch (Exception)
            {
                return "0.0.0.0";
            }

        }

        /// <summary>
        /// Always returns string.Empty, so every browser field written to the error log is blank.
        /// </summary>
        public static string GetBrowserDetails()
        {
            string browserInfo = string.Empty;

            return browserInfo;

        }

        #endregion
    }

}
