-- The database DbInterface talks to, in MariaDB 10.11's dialect: its tables and the stored
-- procedures its calls name. Loaded by stubs/start.sh with the mariadb client into an empty database.
-- Each procedure declares the parameters the code sends (names without '@'); an output parameter is
-- an OUT parameter of the same name, and a procedure whose caller reads its RETURN value declares a
-- last OUT RETURN_VALUE INT.

-- ---------------------------------------------------------------------------------------------
-- Accounts: one row per patient account, shared by every procedure that looks an account up.
-- ---------------------------------------------------------------------------------------------
CREATE TABLE tbl_Accounts (
    DebtorNumber BIGINT NOT NULL PRIMARY KEY,
    RefGUID VARCHAR(64) NOT NULL,
    ClientCode VARCHAR(20) NOT NULL,
    SourceSystem INT NOT NULL,
    RPNameFirst VARCHAR(100),
    RPNameMiddle VARCHAR(100),
    RPNameLast VARCHAR(100),
    EmailID VARCHAR(200),
    MobileNum VARCHAR(20),
    HomePhone VARCHAR(20),
    WorkPhone VARCHAR(20),
    Address1 VARCHAR(200),
    Address2 VARCHAR(200),
    City VARCHAR(100),
    State VARCHAR(10),
    ZIP VARCHAR(10),
    StatusCode VARCHAR(20),
    CurrentBalance DECIMAL(18,2) NOT NULL DEFAULT 0,
    FinClass VARCHAR(20),
    EmailStrategy VARCHAR(50),
    OptOutEmail TINYINT(1) NOT NULL DEFAULT 0,
    OptOutHome TINYINT(1) NOT NULL DEFAULT 0,
    OptOutWork TINYINT(1) NOT NULL DEFAULT 0,
    OptOutMobile TINYINT(1) NOT NULL DEFAULT 0,
    BTCustomerID VARCHAR(100),
    BTToken VARCHAR(200),
    CardLastFour VARCHAR(4),
    CardType VARCHAR(30),
    ACHCustomerID VARCHAR(100),
    ACHToken VARCHAR(200),
    ShortenURL VARCHAR(500),
    PacketNumber VARCHAR(20),
    KEY (RefGUID)
);

-- A client (hospital) and its sender settings for email and text messages.
CREATE TABLE tbl_Clients (
    ClientCode VARCHAR(20) NOT NULL,
    SourceSystem INT NOT NULL,
    ClientName VARCHAR(200),
    FromEmailID VARCHAR(200),
    FromName VARCHAR(200),
    SMSOriginator VARCHAR(20),
    SMSAccountSid VARCHAR(100),
    CallCenterPhone VARCHAR(20),
    CallCenterEmail VARCHAR(200),
    PRIMARY KEY (ClientCode, SourceSystem)
);

-- ---------------------------------------------------------------------------------------------
-- Send OTP
-- ---------------------------------------------------------------------------------------------
CREATE TABLE tbl_OTP (
    Pin BIGINT AUTO_INCREMENT PRIMARY KEY,
    MobileNo VARCHAR(20),
    EmailID VARCHAR(200),
    OTP VARCHAR(20),
    SSN VARCHAR(20),
    CubrefNum VARCHAR(50),
    RefGUID VARCHAR(64),
    TrackingID VARCHAR(100),
    AttemptTimes INT,
    AttemptStatus VARCHAR(50),
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_PreSendEmailQueue (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    cubs_ref_no VARCHAR(64),
    caseno VARCHAR(50),
    from_emailid VARCHAR(200),
    from_name VARCHAR(200),
    to_emailid VARCHAR(200),
    RPFullName VARCHAR(300),
    Body_Format TEXT,
    From_CsaID VARCHAR(50),
    FileAttachmentFlag VARCHAR(1),
    agent_dept VARCHAR(50),
    template_name VARCHAR(100),
    email_source VARCHAR(50),
    QueuedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    IsSent TINYINT(1) NOT NULL DEFAULT 0,
    TransmissionID VARCHAR(100),
    FinalMessageBody LONGTEXT,
    SentOn DATETIME,
    ReceiptSno INT,
    ReceiptType VARCHAR(20)
);

CREATE TABLE tbl_PreSendSMSQueue (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    cubs_ref_no VARCHAR(64),
    SMS_TemplateID VARCHAR(50),
    Originator VARCHAR(20),
    To_MobileNo VARCHAR(30),
    Body_Format TEXT,
    SMS_source VARCHAR(50),
    QueuedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    IsSent TINYINT(1) NOT NULL DEFAULT 0,
    FinalMessageBody LONGTEXT,
    APIStatus VARCHAR(50),
    SentOn DATETIME
);

DELIMITER //

CREATE PROCEDURE SP_MA_InertOTP_RCMSPP(IN MobileNo VARCHAR(20), IN EmailID VARCHAR(200), IN OTP VARCHAR(20),
    IN SSN VARCHAR(20), IN CubrefNum VARCHAR(50), IN RefGUID VARCHAR(64), IN TrackingID VARCHAR(100),
    IN AttemptTimes INT, IN AttemptStatus VARCHAR(50), OUT Pin BIGINT)
BEGIN
    INSERT INTO tbl_OTP (MobileNo, EmailID, OTP, SSN, CubrefNum, RefGUID, TrackingID, AttemptTimes, AttemptStatus)
    VALUES (MobileNo, EmailID, OTP, SSN, CubrefNum, RefGUID, TrackingID, AttemptTimes, AttemptStatus);
    SET Pin = LAST_INSERT_ID();
END //

CREATE PROCEDURE SP_Insert_AutoSendEmailQueue_ForPayAcknoledgement_SSPEmailOtp(IN cubs_ref_no VARCHAR(64),
    IN caseno VARCHAR(50), IN from_emailid VARCHAR(200), IN from_name VARCHAR(200), IN Body_Format TEXT,
    IN From_CsaID VARCHAR(50), IN FileAttachmentFlag VARCHAR(1), IN agent_dept VARCHAR(50),
    IN template_name VARCHAR(100), IN email_source VARCHAR(50), IN to_emailid VARCHAR(200),
    IN RPFullName VARCHAR(300), OUT Sno BIGINT)
BEGIN
    INSERT INTO tbl_PreSendEmailQueue (cubs_ref_no, caseno, from_emailid, from_name, to_emailid, RPFullName,
        Body_Format, From_CsaID, FileAttachmentFlag, agent_dept, template_name, email_source)
    VALUES (cubs_ref_no, caseno, from_emailid, from_name, to_emailid, RPFullName,
        Body_Format, From_CsaID, FileAttachmentFlag, agent_dept, template_name, email_source);
    SET Sno = LAST_INSERT_ID();
END //

CREATE PROCEDURE SP_GETPreSendEmailQueueForOTP(IN Sno BIGINT)
BEGIN
    SELECT q.* FROM tbl_PreSendEmailQueue q WHERE q.Sno = Sno;
END //

CREATE PROCEDURE SP_Insert_PreSendSMSQueue(IN cubs_ref_no VARCHAR(64), IN SMS_TemplateID VARCHAR(50),
    IN Originator VARCHAR(20), IN To_MobileNo VARCHAR(30), IN Body_Format TEXT, IN SMS_source VARCHAR(50),
    OUT sno BIGINT)
BEGIN
    INSERT INTO tbl_PreSendSMSQueue (cubs_ref_no, SMS_TemplateID, Originator, To_MobileNo, Body_Format, SMS_source)
    VALUES (cubs_ref_no, SMS_TemplateID, Originator, To_MobileNo, Body_Format, SMS_source);
    SET sno = LAST_INSERT_ID();
END //

CREATE PROCEDURE SP_GETPreSendSMSQueueForOTP(IN Sno BIGINT)
BEGIN
    SELECT q.* FROM tbl_PreSendSMSQueue q WHERE q.Sno = Sno;
END //

CREATE PROCEDURE sp_Get_Hospital_to_ClientEmail_Details(IN SourceSystem INT, IN ClientCode VARCHAR(20))
BEGIN
    SELECT c.ClientCode, c.SourceSystem, c.ClientName, c.FromEmailID, c.FromName
    FROM tbl_Clients c WHERE c.ClientCode = ClientCode AND c.SourceSystem = SourceSystem;
END //

CREATE PROCEDURE sp_Get_Hospital_to_ClientSMS_Details(IN SourceSystem INT, IN ClientCode VARCHAR(20))
BEGIN
    SELECT c.ClientCode, c.SourceSystem, c.ClientName, c.SMSOriginator, c.SMSAccountSid
    FROM tbl_Clients c WHERE c.ClientCode = ClientCode AND c.SourceSystem = SourceSystem;
END //

CREATE PROCEDURE GET_CALLING_CUBS_API_Information(IN CUBSNO VARCHAR(50), IN SourceSystem VARCHAR(10), IN RefGuid VARCHAR(64))
BEGIN
    SELECT a.DebtorNumber, a.RefGUID, a.ClientCode, a.SourceSystem, c.ClientName,
        a.RPNameFirst, a.RPNameLast, a.EmailID, a.MobileNum, a.CurrentBalance
    FROM tbl_Accounts a
    LEFT JOIN tbl_Clients c ON c.ClientCode = a.ClientCode AND c.SourceSystem = a.SourceSystem
    WHERE a.DebtorNumber = CUBSNO AND a.SourceSystem = SourceSystem AND a.RefGUID = RefGuid;
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Payment-call history
-- ---------------------------------------------------------------------------------------------
CREATE TABLE TwilioPaymentHistory (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    IsResponse TINYINT(1) NOT NULL,
    TransactionID VARCHAR(100) NOT NULL,
    LastRequestOn DATETIME,
    ChargeID VARCHAR(100),
    ErrorCode VARCHAR(50),
    ErrorMessage TEXT,
    KEY (TransactionID)
);

DELIMITER //

CREATE PROCEDURE sp_Insert_TwilioPaymentHistory(IN IsResponse TINYINT(1), IN TransactionID VARCHAR(100),
    IN LastRequestOn DATETIME, IN ChargeID VARCHAR(100), IN ErrorCode VARCHAR(50), IN ErrorMessage TEXT)
BEGIN
    INSERT INTO TwilioPaymentHistory (IsResponse, TransactionID, LastRequestOn, ChargeID, ErrorCode, ErrorMessage)
    VALUES (IsResponse, TransactionID, LastRequestOn, ChargeID, ErrorCode, ErrorMessage);
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Logs
-- ---------------------------------------------------------------------------------------------
CREATE TABLE tbl_ErrorDetails (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    ErrorMessage TEXT,
    ErrorTrace TEXT,
    ErrorPage VARCHAR(200),
    IPAddress VARCHAR(50),
    CustomerID VARCHAR(50),
    browserInfo VARCHAR(500),
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_Website_Tracking_Log (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    TrackingID VARCHAR(100),
    UserGuid VARCHAR(64),
    LandingPage VARCHAR(200),
    IpAddress VARCHAR(50),
    ActionTaken VARCHAR(200),
    Remark TEXT,
    LinkClicked VARCHAR(500),
    CustomerOfferID VARCHAR(20),
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_ApiRequestLog (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    RequestXml LONGTEXT,
    ResponseXml LONGTEXT,
    Exception LONGTEXT,
    CubsReferenceNumber VARCHAR(100),
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_CUBS_API_Response_Log (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    Reference_No VARCHAR(50) NOT NULL,
    Request LONGTEXT,
    Response LONGTEXT,
    Action_Method VARCHAR(100),
    Response_Message TEXT,
    Response_Queue_ID INT,
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_CUBS_API_Error_Log (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    Reference_No VARCHAR(50) NOT NULL,
    Request LONGTEXT,
    Action_Method VARCHAR(100),
    Exception LONGTEXT,
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

CREATE PROCEDURE CO_InsertErrorDetails(IN ErrorMessage TEXT, IN ErrorTrace TEXT, IN ErrorPage VARCHAR(200),
    IN IPAddress VARCHAR(50), IN CustomerID VARCHAR(50), IN browserInfo VARCHAR(500))
BEGIN
    INSERT INTO tbl_ErrorDetails (ErrorMessage, ErrorTrace, ErrorPage, IPAddress, CustomerID, browserInfo)
    VALUES (ErrorMessage, ErrorTrace, ErrorPage, IPAddress, CustomerID, browserInfo);
END //

CREATE PROCEDURE CO_Website_Tracking_Log(IN TrackingID VARCHAR(100), IN UserGuid VARCHAR(64),
    IN LandingPage VARCHAR(200), IN IpAddress VARCHAR(50), IN ActionTaken VARCHAR(200), IN Remark TEXT,
    IN LinkClicked VARCHAR(500), IN CustomerOfferID VARCHAR(20))
BEGIN
    INSERT INTO tbl_Website_Tracking_Log (TrackingID, UserGuid, LandingPage, IpAddress, ActionTaken, Remark, LinkClicked, CustomerOfferID)
    VALUES (TrackingID, UserGuid, LandingPage, IpAddress, ActionTaken, Remark, LinkClicked, CustomerOfferID);
END //

CREATE PROCEDURE uspLogApiRequest(IN RequestXml LONGTEXT, IN ResponseXml LONGTEXT, IN exception LONGTEXT,
    IN cubsrefencenumber VARCHAR(100))
BEGIN
    INSERT INTO tbl_ApiRequestLog (RequestXml, ResponseXml, Exception, CubsReferenceNumber)
    VALUES (RequestXml, ResponseXml, exception, cubsrefencenumber);
END //

CREATE PROCEDURE Sp_Log_CUBS_API_Response(IN Reference_No VARCHAR(50), IN Request LONGTEXT, IN Response LONGTEXT,
    IN Action_Method VARCHAR(100), IN Response_Message TEXT, IN Response_Queue_ID INT)
BEGIN
    INSERT INTO tbl_CUBS_API_Response_Log (Reference_No, Request, Response, Action_Method, Response_Message, Response_Queue_ID)
    VALUES (Reference_No, Request, Response, Action_Method, Response_Message, Response_Queue_ID);
END //

CREATE PROCEDURE Sp_CUBS_API_Error_Log(IN Reference_No VARCHAR(50), IN Request LONGTEXT, IN Action_Method VARCHAR(100),
    IN Exception LONGTEXT)
BEGIN
    INSERT INTO tbl_CUBS_API_Error_Log (Reference_No, Request, Action_Method, Exception)
    VALUES (Reference_No, Request, Action_Method, Exception);
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Message delivery, patient notes, short URLs and acknowledgements
-- ---------------------------------------------------------------------------------------------
CREATE TABLE tbl_PreSendEmail_Exception (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    MessageID INT,
    Method VARCHAR(200),
    Exception LONGTEXT,
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_PreSendSMS_Exception (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    MessageID INT,
    Method VARCHAR(200),
    Exception LONGTEXT,
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_SMS_MessageResource_Log (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    CubsRefNum VARCHAR(50),
    SMSTemplateID VARCHAR(50),
    AccountSid VARCHAR(100),
    ApiVersion VARCHAR(20),
    MessageBody TEXT,
    DateCreated VARCHAR(50),
    DateSent VARCHAR(50),
    DateUpdated VARCHAR(50),
    ErrorCode VARCHAR(50),
    ErrorMessage TEXT,
    FromPhone VARCHAR(30),
    MessagingServiceSid VARCHAR(100),
    NumMedia VARCHAR(10),
    MessageSid VARCHAR(100),
    MessageStatus VARCHAR(50),
    MessageToNumber VARCHAR(30),
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_PatientNotes (
    Sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    Comment TEXT,
    StatusCode VARCHAR(20),
    CurrentFC VARCHAR(20),
    UpdateFC VARCHAR(20),
    AddedBy VARCHAR(100),
    AddedThrough VARCHAR(50) NOT NULL,
    AddedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (DebtorNumber)
);

-- The email and text templates a client uses for each function.
CREATE TABLE tbl_CommunicationTemplates (
    ClientCode VARCHAR(20) NOT NULL,
    FunctionName VARCHAR(100) NOT NULL,
    EmailTemplateID VARCHAR(50),
    SMSTemplateID VARCHAR(50),
    PRIMARY KEY (ClientCode, FunctionName)
);

DELIMITER //

CREATE PROCEDURE udsp_UpdateEmailAsPushedToSparkPost(IN Sno INT, IN TransmissionID VARCHAR(100), IN FinalMessageBody LONGTEXT)
BEGIN
    UPDATE tbl_PreSendEmailQueue q
    SET q.IsSent = 1, q.TransmissionID = TransmissionID, q.FinalMessageBody = FinalMessageBody, q.SentOn = NOW()
    WHERE q.Sno = Sno;
END //

CREATE PROCEDURE udsp_UpdateSMSAsPushedToMessageBird(IN Sno INT, IN FinalMessageBody LONGTEXT, IN APIStatus VARCHAR(50))
BEGIN
    UPDATE tbl_PreSendSMSQueue q
    SET q.IsSent = 1, q.FinalMessageBody = FinalMessageBody, q.APIStatus = APIStatus, q.SentOn = NOW()
    WHERE q.Sno = Sno;
END //

CREATE PROCEDURE udsp_Insert_PreSendEmail_Exception(IN Exception LONGTEXT, IN Method VARCHAR(200), IN MessageID INT)
BEGIN
    INSERT INTO tbl_PreSendEmail_Exception (MessageID, Method, Exception) VALUES (MessageID, Method, Exception);
END //

CREATE PROCEDURE udsp_Insert_PreSendSMS_Exception(IN Exception LONGTEXT, IN Method VARCHAR(200), IN MessageID INT)
BEGIN
    INSERT INTO tbl_PreSendSMS_Exception (MessageID, Method, Exception) VALUES (MessageID, Method, Exception);
END //

CREATE PROCEDURE sp_Insert_SMS_MessageResource_Log(IN CubsRefNum VARCHAR(50), IN SMSTemplateID VARCHAR(50),
    IN AccountSid VARCHAR(100), IN ApiVersion VARCHAR(20), IN MessageBody TEXT, IN DateCreated VARCHAR(50),
    IN DateSent VARCHAR(50), IN DateUpdated VARCHAR(50), IN ErrorCode VARCHAR(50), IN ErrorMessage TEXT,
    IN FromPhone VARCHAR(30), IN MessagingServiceSid VARCHAR(100), IN NumMedia VARCHAR(10), IN MessageSid VARCHAR(100),
    IN MessageStatus VARCHAR(50), IN MessageToNumber VARCHAR(30))
BEGIN
    INSERT INTO tbl_SMS_MessageResource_Log (CubsRefNum, SMSTemplateID, AccountSid, ApiVersion, MessageBody, DateCreated,
        DateSent, DateUpdated, ErrorCode, ErrorMessage, FromPhone, MessagingServiceSid, NumMedia, MessageSid, MessageStatus, MessageToNumber)
    VALUES (CubsRefNum, SMSTemplateID, AccountSid, ApiVersion, MessageBody, DateCreated,
        DateSent, DateUpdated, ErrorCode, ErrorMessage, FromPhone, MessagingServiceSid, NumMedia, MessageSid, MessageStatus, MessageToNumber);
END //

CREATE PROCEDURE sp_Update_As_MobileOptedout(IN CubsRefNum VARCHAR(50))
BEGIN
    UPDATE tbl_Accounts a SET a.OptOutMobile = 1 WHERE a.DebtorNumber = CubsRefNum;
END //

CREATE PROCEDURE sp_Insert_PatientNotes(IN CubsRefNum VARCHAR(50), IN comment TEXT, IN StatusCode VARCHAR(20),
    IN CurrentFC VARCHAR(20), IN updateFC VARCHAR(20), IN Addedby VARCHAR(100))
BEGIN
    INSERT INTO tbl_PatientNotes (DebtorNumber, Comment, StatusCode, CurrentFC, UpdateFC, AddedBy, AddedThrough)
    VALUES (CubsRefNum, comment, StatusCode, CurrentFC, updateFC, Addedby, 'PatientNotes');
END //

CREATE PROCEDURE sp_Insert_PatientNotesPmtDoing_Agent(IN CubsRefNum VARCHAR(50), IN comment TEXT, IN StatusCode VARCHAR(20),
    IN CurrentFC VARCHAR(20), IN updateFC VARCHAR(20), IN Addedby VARCHAR(100))
BEGIN
    INSERT INTO tbl_PatientNotes (DebtorNumber, Comment, StatusCode, CurrentFC, UpdateFC, AddedBy, AddedThrough)
    VALUES (CubsRefNum, comment, StatusCode, CurrentFC, updateFC, Addedby, 'PmtDoing_Agent');
END //

CREATE PROCEDURE sp_Update_ShortenURL(IN CubsRefNum VARCHAR(50), IN ShortenURL VARCHAR(500))
BEGIN
    UPDATE tbl_Accounts a SET a.ShortenURL = ShortenURL WHERE a.DebtorNumber = CubsRefNum;
END //

CREATE PROCEDURE sp_GetShortenURL(IN CubsRefNum VARCHAR(50), IN SourceSystem INT, IN ClientCode VARCHAR(20))
BEGIN
    SELECT a.ShortenURL FROM tbl_Accounts a
    WHERE a.DebtorNumber = CubsRefNum AND a.SourceSystem = SourceSystem AND a.ClientCode = ClientCode;
END //

-- Two result sets: the account's email address, then its mobile number, each unless opted out.
CREATE PROCEDURE sp_Get_EmailIDMobileNo(IN CubRefNo VARCHAR(50), IN refGuid VARCHAR(64))
BEGIN
    SELECT a.EmailID FROM tbl_Accounts a
    WHERE a.DebtorNumber = CubRefNo AND a.RefGUID = refGuid AND a.EmailID <> '' AND a.OptOutEmail = 0;
    SELECT a.MobileNum FROM tbl_Accounts a
    WHERE a.DebtorNumber = CubRefNo AND a.RefGUID = refGuid AND a.MobileNum <> '' AND a.OptOutMobile = 0;
END //

CREATE PROCEDURE sp_get_PatientRPNameDetails(IN RefGUID VARCHAR(64))
BEGIN
    SELECT a.RPNameFirst, a.RPNameMiddle, a.RPNameLast FROM tbl_Accounts a WHERE a.RefGUID = RefGUID;
END //

-- Queues an acknowledgement email to the account's address; @result is the queued row's number.
CREATE PROCEDURE SP_Insert_AutoSendEmailQueue_ForPayAcknoledgement(IN Refguid VARCHAR(64), IN caseno VARCHAR(50),
    IN from_emailid VARCHAR(200), IN from_name VARCHAR(200), IN Body_Format TEXT, IN From_CsaID VARCHAR(50),
    IN FileAttachmentFlag VARCHAR(1), IN agent_dept VARCHAR(50), IN template_name VARCHAR(100),
    IN email_source VARCHAR(50), IN RPFullName VARCHAR(300), OUT result VARCHAR(20))
BEGIN
    INSERT INTO tbl_PreSendEmailQueue (cubs_ref_no, caseno, from_emailid, from_name, to_emailid, RPFullName,
        Body_Format, From_CsaID, FileAttachmentFlag, agent_dept, template_name, email_source)
    SELECT Refguid, caseno, from_emailid, from_name, a.EmailID, RPFullName,
        Body_Format, From_CsaID, FileAttachmentFlag, agent_dept, template_name, email_source
    FROM tbl_Accounts a WHERE a.RefGUID = Refguid;
    SET result = IF(ROW_COUNT() > 0, LAST_INSERT_ID(), NULL);
END //

CREATE PROCEDURE SP_Insert_AutoSendSMSQueue(IN cubs_ref_no VARCHAR(64), IN SMS_TemplateID VARCHAR(50),
    IN Originator VARCHAR(20), IN To_MobileNo VARCHAR(30), IN Body_Format TEXT, IN SMS_source VARCHAR(50),
    OUT result VARCHAR(20))
BEGIN
    INSERT INTO tbl_PreSendSMSQueue (cubs_ref_no, SMS_TemplateID, Originator, To_MobileNo, Body_Format, SMS_source)
    VALUES (cubs_ref_no, SMS_TemplateID, Originator, To_MobileNo, Body_Format, SMS_source);
    SET result = LAST_INSERT_ID();
END //

CREATE PROCEDURE sp_GetCommunicationTemplateId(IN Refguid VARCHAR(64), IN FunctionName VARCHAR(100))
BEGIN
    SELECT t.ClientCode, t.FunctionName, t.EmailTemplateID, t.SMSTemplateID
    FROM tbl_Accounts a JOIN tbl_CommunicationTemplates t ON t.ClientCode = a.ClientCode
    WHERE a.RefGUID = Refguid AND t.FunctionName = FunctionName;
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Disputes, service requests, callbacks and contact details
-- ---------------------------------------------------------------------------------------------
CREATE TABLE tbl_HC_Bankruptcy (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    TrackingID VARCHAR(100),
    Dateoffile DATETIME,
    CaseNumber VARCHAR(100),
    Type VARCHAR(50),
    AttorneyName VARCHAR(200),
    AttorneyMobNo VARCHAR(20),
    CopyOfNotice LONGBLOB,
    FileName VARCHAR(260),
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdatedOn DATETIME
);

CREATE TABLE tbl_HC_Bankruptcy_MultFileUpld (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    refGUID VARCHAR(64),
    DebtorNumber BIGINT,
    FileName VARCHAR(260),
    UploadedFileData LONGBLOB,
    BankruptcySno INT,
    UploadedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_InsuranceDetails (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    TrackingID VARCHAR(100),
    InsuranceCompanyName VARCHAR(200),
    InsuredName VARCHAR(200),
    MemberIDORPolicyNumber VARCHAR(100),
    GroupNumber VARCHAR(100),
    GroupName VARCHAR(200),
    Status INT,
    InsuranceCompPhoneNumber VARCHAR(20),
    InsuranceType VARCHAR(50),
    FileData LONGBLOB,
    InjuryDate DATETIME,
    Employer VARCHAR(200),
    EmployerPhNo VARCHAR(20),
    FileName VARCHAR(260),
    GroupType VARCHAR(50),
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_InsuranceUploadedFile (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT,
    FileName VARCHAR(260),
    UploadedFileData LONGBLOB,
    InsuSno INT,
    UploadedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_DisputeAttorney (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    TrackingID VARCHAR(100),
    AttorneyName VARCHAR(200),
    AttorneyPhoneNum VARCHAR(20),
    AttorneyAddress VARCHAR(500),
    Reason TEXT,
    State VARCHAR(10),
    City VARCHAR(100),
    ZIPCode VARCHAR(10),
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdatedOn DATETIME
);

-- Amount disputes: a payment or an adjustment not reflected, or a service billed but not provided.
CREATE TABLE tbl_Disputes (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DisputeType VARCHAR(50) NOT NULL,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    TrackingID VARCHAR(100),
    DisputeDate DATETIME,
    Amount DECIMAL(18,2),
    Remark TEXT,
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_HC_PaymentNotRefed_MultFileUpld (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT,
    FileName VARCHAR(260),
    UploadedFileData LONGBLOB,
    PaymentNotRefltSno INT,
    refGUID VARCHAR(64),
    UploadedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_HC_AdjustmentNotReflected_MultFileUpld (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT,
    FileName VARCHAR(260),
    UploadedFileData LONGBLOB,
    AdjustmentNotRefltSno INT,
    refGUID VARCHAR(64),
    UploadedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_DisputeOtherFeedback (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    TrackingID VARCHAR(100),
    Remark TEXT,
    FileData LONGBLOB,
    FileName VARCHAR(260),
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Service requests (cases), callback requests among them, and the agent's action on each.
CREATE TABLE tbl_Cases (
    caseno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    ClientFunction VARCHAR(100),
    Remark TEXT,
    RequestAmount VARCHAR(20),
    RPMobilePhone VARCHAR(20),
    CallDate DATETIME,
    Status VARCHAR(20) DEFAULT 'Open',
    IsRead TINYINT(1) NOT NULL DEFAULT 0,
    TagStatus TINYINT(1) NOT NULL DEFAULT 0,
    TagRemarks TEXT,
    AgentRemarks TEXT,
    Fromcsaid VARCHAR(50),
    Fromdept VARCHAR(50),
    AgentFunction VARCHAR(100),
    tocsaid VARCHAR(50),
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ClosedOn DATETIME
) AUTO_INCREMENT = 100001;

CREATE TABLE tbl_HCTT (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    caseno INT NOT NULL,
    disputeSno INT,
    ClientFunction VARCHAR(100),
    HasAttachment VARCHAR(1),
    tablename VARCHAR(100),
    addedBy VARCHAR(100),
    AddedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The callback times a client offers.
CREATE TABLE tbl_CallBackTimeSlots (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    ClientCode VARCHAR(20) NOT NULL,
    SlotTime VARCHAR(50) NOT NULL
);

DELIMITER //

-- True when a caller's "all accounts" flag says so.
CREATE FUNCTION fn_IsYes(Flag VARCHAR(10)) RETURNS TINYINT(1) DETERMINISTIC
RETURN Flag IN ('Y', 'YES', 'TRUE', '1') //

-- Inserting when Sno is 0 and updating row Sno otherwise; RETURN_VALUE is the row's number.
CREATE PROCEDURE udsp_Insert_Dispute_Bankuptcy_Data_SSP(IN GUID VARCHAR(64), IN TrackingID VARCHAR(100),
    IN Dateoffile DATETIME, IN `Case` VARCHAR(100), IN Type VARCHAR(50), IN AttoneyName VARCHAR(200),
    IN AttroneyMobNo VARCHAR(20), IN CopyOfNotice LONGBLOB, IN FileName VARCHAR(260), IN Sno INT,
    OUT RETURN_VALUE INT)
BEGIN
    IF Sno = 0 THEN
        INSERT INTO tbl_HC_Bankruptcy (DebtorNumber, RefGUID, TrackingID, Dateoffile, CaseNumber, Type, AttorneyName, AttorneyMobNo, CopyOfNotice, FileName)
        SELECT a.DebtorNumber, a.RefGUID, TrackingID, Dateoffile, `Case`, Type, AttoneyName, AttroneyMobNo, CopyOfNotice, FileName
        FROM tbl_Accounts a WHERE a.RefGUID = GUID;
        SET RETURN_VALUE = IF(ROW_COUNT() > 0, LAST_INSERT_ID(), 0);
    ELSE
        UPDATE tbl_HC_Bankruptcy b
        SET b.TrackingID = TrackingID, b.Dateoffile = Dateoffile, b.CaseNumber = `Case`, b.Type = Type,
            b.AttorneyName = AttoneyName, b.AttorneyMobNo = AttroneyMobNo, b.CopyOfNotice = CopyOfNotice,
            b.FileName = FileName, b.UpdatedOn = NOW()
        WHERE b.Sno = Sno AND b.RefGUID = GUID;
        SET RETURN_VALUE = IF(ROW_COUNT() > 0, Sno, 0);
    END IF;
END //

-- The account's bankruptcy rows, then their uploaded files.
CREATE PROCEDURE SP_GET_DisplayBankuptcy_SSP(IN GUID VARCHAR(64), IN DEBTORNUMBER VARCHAR(50))
BEGIN
    SELECT b.Sno, b.DebtorNumber, b.TrackingID, b.Dateoffile, b.CaseNumber, b.Type, b.AttorneyName, b.AttorneyMobNo, b.FileName, b.CreatedOn
    FROM tbl_HC_Bankruptcy b WHERE b.RefGUID = GUID AND b.DebtorNumber = DEBTORNUMBER ORDER BY b.Sno;
    SELECT f.Sno, f.BankruptcySno, f.FileName, f.UploadedOn
    FROM tbl_HC_Bankruptcy_MultFileUpld f JOIN tbl_HC_Bankruptcy b ON b.Sno = f.BankruptcySno
    WHERE b.RefGUID = GUID AND b.DebtorNumber = DEBTORNUMBER ORDER BY f.Sno;
END //

CREATE PROCEDURE sp_get_BankruptcyFileData(IN sno INT, IN insuNo INT)
BEGIN
    SELECT f.Sno, f.BankruptcySno, f.FileName, f.UploadedFileData
    FROM tbl_HC_Bankruptcy_MultFileUpld f WHERE f.Sno = sno AND f.BankruptcySno = insuNo;
END //

-- Stores the insurance for the account, or for every account in its packet when insureAll says so;
-- selects one new Sno per row.
CREATE PROCEDURE sp_Insert_insuranceDetails_SSP(IN GuID VARCHAR(64), IN TrackingID VARCHAR(100),
    IN InsuranceCompanyName VARCHAR(200), IN InsuredName VARCHAR(200), IN MemberIDORPolicyNumber VARCHAR(100),
    IN GroupNumber VARCHAR(100), IN GroupName VARCHAR(200), IN status INT, IN InsuranceCompPhoneNumber VARCHAR(20),
    IN InsuranceType VARCHAR(50), IN FileData LONGBLOB, IN injuryDate DATETIME, IN Employer VARCHAR(200),
    IN EmployerPhNo VARCHAR(20), IN FileName VARCHAR(260), IN GroupType VARCHAR(50), IN insureAll VARCHAR(10))
BEGIN
    DECLARE firstSno, added INT;
    INSERT INTO tbl_InsuranceDetails (DebtorNumber, RefGUID, TrackingID, InsuranceCompanyName, InsuredName, MemberIDORPolicyNumber,
        GroupNumber, GroupName, Status, InsuranceCompPhoneNumber, InsuranceType, FileData, InjuryDate, Employer, EmployerPhNo, FileName, GroupType)
    SELECT a.DebtorNumber, a.RefGUID, TrackingID, InsuranceCompanyName, InsuredName, MemberIDORPolicyNumber,
        GroupNumber, GroupName, status, InsuranceCompPhoneNumber, InsuranceType, FileData, injuryDate, Employer, EmployerPhNo, FileName, GroupType
    FROM tbl_Accounts a
    WHERE a.RefGUID = GuID
       OR (fn_IsYes(insureAll) AND a.PacketNumber = (SELECT p.PacketNumber FROM tbl_Accounts p WHERE p.RefGUID = GuID))
    ORDER BY a.DebtorNumber;
    SET added = ROW_COUNT(), firstSno = LAST_INSERT_ID();
    SELECT i.Sno FROM tbl_InsuranceDetails i WHERE added > 0 AND i.Sno >= firstSno AND i.Sno < firstSno + added ORDER BY i.Sno;
END //

CREATE PROCEDURE sp_get_InsuranceDetailsByDebtorNumber_SSP(IN GUID VARCHAR(64))
BEGIN
    SELECT i.Sno, i.DebtorNumber, i.TrackingID, i.InsuranceCompanyName, i.InsuredName, i.MemberIDORPolicyNumber, i.GroupNumber,
        i.GroupName, i.Status, i.InsuranceCompPhoneNumber, i.InsuranceType, i.InjuryDate, i.Employer, i.EmployerPhNo, i.FileName, i.GroupType
    FROM tbl_InsuranceDetails i WHERE i.RefGUID = GUID ORDER BY i.Sno;
    SELECT f.Sno, f.InsuSno, f.FileName, f.UploadedOn
    FROM tbl_InsuranceUploadedFile f JOIN tbl_InsuranceDetails i ON i.Sno = f.InsuSno
    WHERE i.RefGUID = GUID ORDER BY f.Sno;
END //

CREATE PROCEDURE sp_get_UpdateInsuranceFileData(IN sno INT, IN insuNo INT)
BEGIN
    SELECT f.Sno, f.InsuSno, f.FileName, f.UploadedFileData
    FROM tbl_InsuranceUploadedFile f WHERE f.Sno = sno AND f.InsuSno = insuNo;
END //

-- The accounts that share the GUID's packet (the account itself at least).
CREATE PROCEDURE sp_Get_AccountsInPacket(IN GUID VARCHAR(64))
BEGIN
    SELECT a.DebtorNumber, a.RefGUID, a.ClientCode, a.PacketNumber, a.CurrentBalance
    FROM tbl_Accounts a
    WHERE a.RefGUID = GUID OR a.PacketNumber = (SELECT p.PacketNumber FROM tbl_Accounts p WHERE p.RefGUID = GUID)
    ORDER BY a.DebtorNumber;
END //

CREATE PROCEDURE udsp_Insert_DisputeAttorney(IN GUID VARCHAR(64), IN TrackingID VARCHAR(100), IN AttorneyName VARCHAR(200),
    IN AttorneyPhoneNum VARCHAR(20), IN AttorneyAddress VARCHAR(500), IN Reason TEXT, IN State VARCHAR(10),
    IN City VARCHAR(100), IN ZIPCode VARCHAR(10), IN sno INT, OUT RETURN_VALUE INT)
BEGIN
    IF sno = 0 THEN
        INSERT INTO tbl_DisputeAttorney (DebtorNumber, RefGUID, TrackingID, AttorneyName, AttorneyPhoneNum, AttorneyAddress, Reason, State, City, ZIPCode)
        SELECT a.DebtorNumber, a.RefGUID, TrackingID, AttorneyName, AttorneyPhoneNum, AttorneyAddress, Reason, State, City, ZIPCode
        FROM tbl_Accounts a WHERE a.RefGUID = GUID;
        SET RETURN_VALUE = IF(ROW_COUNT() > 0, LAST_INSERT_ID(), 0);
    ELSE
        UPDATE tbl_DisputeAttorney d
        SET d.TrackingID = TrackingID, d.AttorneyName = AttorneyName, d.AttorneyPhoneNum = AttorneyPhoneNum,
            d.AttorneyAddress = AttorneyAddress, d.Reason = Reason, d.State = State, d.City = City, d.ZIPCode = ZIPCode, d.UpdatedOn = NOW()
        WHERE d.Sno = sno AND d.RefGUID = GUID;
        SET RETURN_VALUE = IF(ROW_COUNT() > 0, sno, 0);
    END IF;
END //

CREATE PROCEDURE SP_GET_Bind_DisputeAttorney(IN GUID VARCHAR(64), IN DEBTORNUMBER VARCHAR(50))
BEGIN
    SELECT d.Sno, d.DebtorNumber, d.TrackingID, d.AttorneyName, d.AttorneyPhoneNum, d.AttorneyAddress, d.Reason, d.State, d.City, d.ZIPCode
    FROM tbl_DisputeAttorney d WHERE d.RefGUID = GUID AND d.DebtorNumber = DEBTORNUMBER ORDER BY d.Sno;
END //

-- Stores an amount dispute for the account, or for every account in its packet when AllAccount
-- says so; selects one new Sno per row.
CREATE PROCEDURE usp_AddDispute(IN DisputeType VARCHAR(50), IN GUID VARCHAR(64), IN TrackingID VARCHAR(100),
    IN DisputeDate DATETIME, IN Amount DECIMAL(18,2), IN Remark TEXT, IN AllAccount VARCHAR(10))
BEGIN
    DECLARE firstSno, added INT;
    INSERT INTO tbl_Disputes (DisputeType, DebtorNumber, RefGUID, TrackingID, DisputeDate, Amount, Remark)
    SELECT DisputeType, a.DebtorNumber, a.RefGUID, TrackingID, DisputeDate, Amount, Remark
    FROM tbl_Accounts a
    WHERE a.RefGUID = GUID
       OR (fn_IsYes(AllAccount) AND a.PacketNumber = (SELECT p.PacketNumber FROM tbl_Accounts p WHERE p.RefGUID = GUID))
    ORDER BY a.DebtorNumber;
    SET added = ROW_COUNT(), firstSno = LAST_INSERT_ID();
    SELECT d.Sno FROM tbl_Disputes d WHERE added > 0 AND d.Sno >= firstSno AND d.Sno < firstSno + added ORDER BY d.Sno;
END //

CREATE PROCEDURE Insert_DisputePaymentNotReflectedData_SSP(IN GuID VARCHAR(64), IN TrackingID VARCHAR(100),
    IN MissingPaymentdate DATETIME, IN PaymentMissingAmnt DECIMAL(18,2), IN Remark TEXT, IN AllAccount VARCHAR(10))
BEGIN
    CALL usp_AddDispute('PaymentNotReflected', GuID, TrackingID, MissingPaymentdate, PaymentMissingAmnt, Remark, AllAccount);
END //

CREATE PROCEDURE Insert_DisputeAdjustmentNotReflectedData_SSP(IN GUID VARCHAR(64), IN TrackingID VARCHAR(100),
    IN MissingAdjdate DATETIME, IN AdjMissingAmnt DECIMAL(18,2), IN Remark TEXT, IN AllAccount VARCHAR(10))
BEGIN
    CALL usp_AddDispute('AdjustmentNotReflected', GUID, TrackingID, MissingAdjdate, AdjMissingAmnt, Remark, AllAccount);
END //

CREATE PROCEDURE Insert_Dispute_Service_billed_was_not_provided_Data_SSP(IN GUID VARCHAR(64), IN TrackingID VARCHAR(100),
    IN DisputedDate DATETIME, IN DisputedAmnt DECIMAL(18,2), IN Remark TEXT, IN AllAccount VARCHAR(10))
BEGIN
    CALL usp_AddDispute('ServiceNotProvided', GUID, TrackingID, DisputedDate, DisputedAmnt, Remark, AllAccount);
END //

CREATE PROCEDURE Sp_GetDisputeAccountData(IN RefGuid VARCHAR(64))
BEGIN
    SELECT d.Sno, d.DisputeType, d.DebtorNumber, d.TrackingID, d.DisputeDate, d.Amount, d.Remark, d.CreatedOn
    FROM tbl_Disputes d WHERE d.RefGUID = RefGuid ORDER BY d.Sno;
END //

CREATE PROCEDURE udsp_Insert_DisputeOtherFeedbackData(IN GUID VARCHAR(64), IN TrackingID VARCHAR(100), IN Remark TEXT,
    IN FileData LONGBLOB, IN FileName VARCHAR(260), OUT RETURN_VALUE INT)
BEGIN
    INSERT INTO tbl_DisputeOtherFeedback (DebtorNumber, RefGUID, TrackingID, Remark, FileData, FileName)
    SELECT a.DebtorNumber, a.RefGUID, TrackingID, Remark, FileData, FileName FROM tbl_Accounts a WHERE a.RefGUID = GUID;
    SET RETURN_VALUE = IF(ROW_COUNT() > 0, LAST_INSERT_ID(), 0);
END //

-- Opens a case for the account and selects its number.
CREATE PROCEDURE CO_RaiseSR_for_Custom_Offer_Request(IN RefGuid VARCHAR(64), IN Client_Function VARCHAR(100),
    IN Remark TEXT, IN Request_Amount VARCHAR(20))
BEGIN
    INSERT INTO tbl_Cases (DebtorNumber, RefGUID, ClientFunction, Remark, RequestAmount)
    SELECT a.DebtorNumber, a.RefGUID, Client_Function, Remark, Request_Amount FROM tbl_Accounts a WHERE a.RefGUID = RefGuid;
    SELECT c.caseno FROM tbl_Cases c WHERE ROW_COUNT() > 0 AND c.caseno = LAST_INSERT_ID();
END //

CREATE PROCEDURE sp_Insert_HCTT(IN caseno INT, IN disputeSno INT, IN ClientFunction VARCHAR(100), IN HasAttachment VARCHAR(1),
    IN tablename VARCHAR(100), IN addedBy VARCHAR(100))
BEGIN
    INSERT INTO tbl_HCTT (caseno, disputeSno, ClientFunction, HasAttachment, tablename, addedBy)
    SELECT c.caseno, disputeSno, ClientFunction, HasAttachment, tablename, addedBy FROM tbl_Cases c WHERE c.caseno = caseno;
END //

CREATE PROCEDURE sp_Get_PatientSRDetails(IN DebtorNumber VARCHAR(50))
BEGIN
    SELECT c.caseno, c.ClientFunction, c.Remark, c.RequestAmount, c.Status, c.IsRead, c.TagStatus, c.TagRemarks, c.CreatedOn, c.ClosedOn
    FROM tbl_Cases c WHERE c.DebtorNumber = DebtorNumber ORDER BY c.caseno;
END //

CREATE PROCEDURE SP_Capture_AgentRemarksDetails(IN caseno VARCHAR(20))
BEGIN
    SELECT c.caseno, c.TagRemarks, c.AgentRemarks, c.Fromcsaid, c.Fromdept, c.AgentFunction, c.tocsaid, c.Status, c.ClosedOn
    FROM tbl_Cases c WHERE c.caseno = caseno;
END //

CREATE PROCEDURE sp_UpdateReadStatus(IN Caseno INT)
BEGIN
    UPDATE tbl_Cases c SET c.IsRead = 1 WHERE c.caseno = Caseno;
END //

CREATE PROCEDURE sp_UpdateTagstatus(IN Caseno VARCHAR(20), IN Remarks TEXT)
BEGIN
    UPDATE tbl_Cases c SET c.TagStatus = 1, c.TagRemarks = Remarks WHERE c.caseno = Caseno;
END //

-- Closes a case that is not closed yet, with the agent's remark.
CREATE PROCEDURE sp_AgentActionOnDisputeReview_CallbackRequest(IN Caseno INT, IN Remarks TEXT, IN Fromcsaid VARCHAR(50),
    IN Fromdept VARCHAR(50), IN `function` VARCHAR(100), IN tocsaid VARCHAR(50))
BEGIN
    UPDATE tbl_Cases c
    SET c.Status = 'Closed', c.ClosedOn = NOW(), c.AgentRemarks = Remarks, c.Fromcsaid = Fromcsaid, c.Fromdept = Fromdept,
        c.AgentFunction = `function`, c.tocsaid = tocsaid
    WHERE c.caseno = Caseno AND NOT (c.Status <=> 'Closed');
END //

CREATE PROCEDURE udsp_GetScheduleTimeForCallBackRequest(IN GUID VARCHAR(64))
BEGIN
    SELECT s.Sno, s.SlotTime FROM tbl_CallBackTimeSlots s JOIN tbl_Accounts a ON a.ClientCode = s.ClientCode
    WHERE a.RefGUID = GUID ORDER BY s.Sno;
END //

-- A callback request is a case of the account; RETURN_VALUE is its case number.
CREATE PROCEDURE udsp_Insert_CallBackRequestDetails(IN GUID VARCHAR(64), IN DebtorNumber VARCHAR(50), IN RPMobilePhone VARCHAR(20),
    IN CallDate DATETIME, IN Status VARCHAR(20), OUT RETURN_VALUE INT)
BEGIN
    INSERT INTO tbl_Cases (DebtorNumber, RefGUID, ClientFunction, RPMobilePhone, CallDate, Status)
    SELECT a.DebtorNumber, a.RefGUID, 'CallBackRequest', RPMobilePhone, CallDate, Status
    FROM tbl_Accounts a WHERE a.RefGUID = GUID AND a.DebtorNumber = DebtorNumber;
    SET RETURN_VALUE = IF(ROW_COUNT() > 0, LAST_INSERT_ID(), 0);
END //

-- The account's latest callback request that is neither cancelled nor closed.
CREATE PROCEDURE SP_GetCallbackCaseNum_SSP(IN GUID VARCHAR(64))
BEGIN
    SELECT c.caseno FROM tbl_Cases c
    WHERE c.RefGUID = GUID AND c.ClientFunction = 'CallBackRequest' AND IFNULL(c.Status, '') NOT IN ('Cancelled', 'Closed')
    ORDER BY c.caseno DESC LIMIT 1;
END //

CREATE PROCEDURE udsp_Update_CallBackRequestDetails(IN GUID VARCHAR(64))
BEGIN
    UPDATE tbl_Cases c SET c.Status = 'Cancelled'
    WHERE c.RefGUID = GUID AND c.ClientFunction = 'CallBackRequest' AND IFNULL(c.Status, '') NOT IN ('Cancelled', 'Closed');
END //

CREATE PROCEDURE sp_Get_CallCenterMobEmailID_SSP(IN GUID VARCHAR(64))
BEGIN
    SELECT c.CallCenterPhone, c.CallCenterEmail, c.ClientName
    FROM tbl_Accounts a JOIN tbl_Clients c ON c.ClientCode = a.ClientCode AND c.SourceSystem = a.SourceSystem
    WHERE a.RefGUID = GUID;
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Account look-ups, financial assistance, FAQs, profile, status and surveys
-- ---------------------------------------------------------------------------------------------
-- An account's charges.
CREATE TABLE tbl_Charges (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    ServiceDate DATETIME,
    ChargeDesc VARCHAR(200),
    Amount DECIMAL(18,2),
    KEY (DebtorNumber)
);

CREATE TABLE tbl_States (
    StateCode VARCHAR(10) NOT NULL PRIMARY KEY,
    StateName VARCHAR(100) NOT NULL
);

-- The yearly income limit for financial assistance, by client, state and household size.
CREATE TABLE tbl_PersonAnnualIncome (
    ClientCode VARCHAR(20) NOT NULL,
    StateCode VARCHAR(10) NOT NULL,
    NoOfPerson INT NOT NULL,
    AnnualIncome DECIMAL(18,2) NOT NULL,
    PRIMARY KEY (ClientCode, StateCode, NoOfPerson)
);

CREATE TABLE tbl_FinanceAssistance (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    Householdgrossincome DECIMAL(18,2),
    PeopleInHousehold INT,
    PacketNumber VARCHAR(20),
    PeopleUnder18 VARCHAR(10),
    Status VARCHAR(20),
    AddedBy VARCHAR(100),
    UserType VARCHAR(20),
    AddedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The financial-assistance forms a client offers.
CREATE TABLE tbl_FinancialAssistanceForms (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    ClientCode VARCHAR(20) NOT NULL,
    FormName VARCHAR(200) NOT NULL,
    PDFLink VARCHAR(500) NOT NULL
);

-- FAQ rows, for signed-in visitors or not, each for a range of payment scores.
CREATE TABLE tbl_FAQ (
    FaqID INT AUTO_INCREMENT PRIMARY KEY,
    IsAuth INT NOT NULL,
    MinScore INT NOT NULL,
    MaxScore INT NOT NULL,
    Question TEXT NOT NULL,
    Answer TEXT NOT NULL,
    SortOrder INT NOT NULL DEFAULT 0
);

-- Who changed an account's status, and what to.
CREATE TABLE tbl_StatusHistory (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    StatusCode VARCHAR(20),
    FinClass VARCHAR(20),
    AddedBy VARCHAR(100),
    UserType VARCHAR(20),
    AddedThrough VARCHAR(50) NOT NULL,
    AddedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_EmailStrategyLog (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    EmailStrategy VARCHAR(50),
    CreatedBy VARCHAR(100),
    EventSource VARCHAR(100),
    Details TEXT,
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_ExitReason (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    RefGUID VARCHAR(64),
    TrackID VARCHAR(100),
    CubsRefNum VARCHAR(50),
    ExitReason TEXT,
    AddedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_PatientSurvey (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber VARCHAR(50),
    PageName VARCHAR(100),
    RatingValue INT,
    Comments TEXT,
    AddedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

CREATE PROCEDURE sp_Get_Patient_MinimalDetailsFirststep_SSP(IN GUID VARCHAR(64))
BEGIN
    SELECT a.DebtorNumber, a.RefGUID, a.ClientCode, c.ClientName, a.RPNameFirst, a.RPNameMiddle, a.RPNameLast,
        a.CurrentBalance, a.StatusCode, a.PacketNumber
    FROM tbl_Accounts a LEFT JOIN tbl_Clients c ON c.ClientCode = a.ClientCode AND c.SourceSystem = a.SourceSystem
    WHERE a.RefGUID = GUID;
END //

CREATE PROCEDURE sp_Get_PatientSummerOfChargeDesc(IN Refguid VARCHAR(64))
BEGIN
    SELECT ch.DebtorNumber, ch.ServiceDate, ch.ChargeDesc, ch.Amount
    FROM tbl_Charges ch JOIN tbl_Accounts a ON a.DebtorNumber = ch.DebtorNumber
    WHERE a.RefGUID = Refguid ORDER BY ch.ServiceDate, ch.Sno;
END //

CREATE PROCEDURE sp_Get_PatientAccountLatName(IN AccountNumber VARCHAR(50), IN LastName VARCHAR(100))
BEGIN
    SELECT a.DebtorNumber, a.RefGUID, a.ClientCode, a.SourceSystem, a.RPNameFirst, a.RPNameLast
    FROM tbl_Accounts a WHERE a.DebtorNumber = AccountNumber AND a.RPNameLast = LastName;
END //

CREATE PROCEDURE CO_GetCustomerDetailsByID(IN CustomerID VARCHAR(64))
BEGIN
    SELECT a.DebtorNumber, a.RefGUID, a.ClientCode, a.SourceSystem, a.RPNameFirst, a.RPNameMiddle, a.RPNameLast,
        a.EmailID, a.MobileNum, a.HomePhone, a.WorkPhone, a.Address1, a.Address2, a.City, a.State, a.ZIP, a.CurrentBalance
    FROM tbl_Accounts a WHERE a.RefGUID = CustomerID;
END //

CREATE PROCEDURE Get_hospitalid(IN Refgud VARCHAR(64))
BEGIN
    SELECT c.ClientCode, c.SourceSystem, c.ClientName
    FROM tbl_Accounts a JOIN tbl_Clients c ON c.ClientCode = a.ClientCode AND c.SourceSystem = a.SourceSystem
    WHERE a.RefGUID = Refgud;
END //

CREATE PROCEDURE sp_MC_GetGUID(IN DebtorNumber VARCHAR(50), IN sourcesystem INT, IN clientcode VARCHAR(20))
BEGIN
    SELECT a.RefGUID FROM tbl_Accounts a
    WHERE a.DebtorNumber = DebtorNumber AND a.SourceSystem = sourcesystem AND a.ClientCode = clientcode;
END //

-- The debtor numbers that share the account's packet (the account itself at least).
CREATE PROCEDURE sp_HC_GetAllDebtorNumber(IN DebtorNumber VARCHAR(50))
BEGIN
    SELECT a.DebtorNumber FROM tbl_Accounts a
    WHERE a.DebtorNumber = DebtorNumber
       OR a.PacketNumber = (SELECT p.PacketNumber FROM tbl_Accounts p WHERE p.DebtorNumber = DebtorNumber)
    ORDER BY a.DebtorNumber;
END //

CREATE PROCEDURE sp_Get_PacketNumber(IN DebtorNumber VARCHAR(50))
BEGIN
    SELECT a.DebtorNumber, a.PacketNumber FROM tbl_Accounts a WHERE a.DebtorNumber = DebtorNumber;
END //

CREATE PROCEDURE sp_CheckCustomerDetail(IN SourceSystem INT, IN Debtor VARCHAR(50), IN RefGUID VARCHAR(64))
BEGIN
    SELECT a.ClientCode FROM tbl_Accounts a
    WHERE a.SourceSystem = SourceSystem AND a.DebtorNumber = Debtor AND a.RefGUID = RefGUID;
END //

CREATE PROCEDURE sp_Get_CheckstateofPatient(IN DebtorNumber VARCHAR(50))
BEGIN
    SELECT a.DebtorNumber, s.StateCode, s.StateName
    FROM tbl_Accounts a JOIN tbl_States s ON s.StateCode = a.State
    WHERE a.DebtorNumber = DebtorNumber;
END //

CREATE PROCEDURE sp_Get_PersonAnnualIncome(IN NoOfPerson INT, IN PersonStateCode VARCHAR(10), IN REfguid VARCHAR(64))
BEGIN
    SELECT i.StateCode, i.NoOfPerson, i.AnnualIncome
    FROM tbl_PersonAnnualIncome i JOIN tbl_Accounts a ON a.ClientCode = i.ClientCode
    WHERE a.RefGUID = REfguid AND i.StateCode = PersonStateCode AND i.NoOfPerson = NoOfPerson;
END //

CREATE PROCEDURE sp_Insert_FinanceAssistanceDetails(IN RefGuid VARCHAR(64), IN Householdgrossincome DECIMAL(18,2),
    IN ofpeopleinhouseholdincludedinyourtaxes INT, IN PacketNumber VARCHAR(20), IN Peopleyourhouseholdunderageof18 VARCHAR(10),
    IN Status VARCHAR(20), IN addedby VARCHAR(100), IN usertype VARCHAR(20))
BEGIN
    INSERT INTO tbl_FinanceAssistance (DebtorNumber, RefGUID, Householdgrossincome, PeopleInHousehold, PacketNumber, PeopleUnder18, Status, AddedBy, UserType)
    SELECT a.DebtorNumber, a.RefGUID, Householdgrossincome, ofpeopleinhouseholdincludedinyourtaxes, PacketNumber,
        Peopleyourhouseholdunderageof18, Status, addedby, usertype
    FROM tbl_Accounts a WHERE a.RefGUID = RefGuid;
END //

CREATE PROCEDURE sp_GetFinancialAssitencePDFLinks(IN REFGUID VARCHAR(64))
BEGIN
    SELECT f.FormName, f.PDFLink
    FROM tbl_FinancialAssistanceForms f JOIN tbl_Accounts a ON a.ClientCode = f.ClientCode
    WHERE a.RefGUID = REFGUID ORDER BY f.Sno;
END //

CREATE PROCEDURE sp_Get_FAQ(IN IsAuth INT, IN PP_Score INT)
BEGIN
    SELECT f.FaqID, f.Question, f.Answer FROM tbl_FAQ f
    WHERE f.IsAuth = IsAuth AND PP_Score BETWEEN f.MinScore AND f.MaxScore
    ORDER BY f.SortOrder, f.FaqID;
END //

CREATE PROCEDURE SP_GetStateList()
BEGIN
    SELECT s.StateCode, s.StateName FROM tbl_States s ORDER BY s.StateName;
END //

CREATE PROCEDURE sp_Update_CommunicationPref(IN CubsRefID VARCHAR(50), IN Email INT, IN Home INT, IN Mobile INT, IN Work INT)
BEGIN
    UPDATE tbl_Accounts a SET a.OptOutEmail = Email, a.OptOutHome = Home, a.OptOutMobile = Mobile, a.OptOutWork = Work
    WHERE a.DebtorNumber = CubsRefID;
END //

-- Updates the account's contact details and selects the number of accounts updated.
CREATE PROCEDURE SP_Update_ProfileinformationDetailsSPP(IN CubsRefID VARCHAR(50), IN EmailAddress VARCHAR(200),
    IN Address1 VARCHAR(200), IN Address2 VARCHAR(200), IN City VARCHAR(100), IN State VARCHAR(10), IN ZIP VARCHAR(10),
    IN HomePhone VARCHAR(20), IN WorkPhone VARCHAR(20), IN Mobile VARCHAR(20))
BEGIN
    UPDATE tbl_Accounts a
    SET a.EmailID = EmailAddress, a.Address1 = Address1, a.Address2 = Address2, a.City = City, a.State = State, a.ZIP = ZIP,
        a.HomePhone = HomePhone, a.WorkPhone = WorkPhone, a.MobileNum = Mobile
    WHERE a.DebtorNumber = CubsRefID;
    SELECT ROW_COUNT() AS UpdatedAccounts;
END //

-- Sets the account's status and financial class and records who did it, through which call.
CREATE PROCEDURE usp_SetStatus(IN AddedThrough VARCHAR(50), IN UserGuid VARCHAR(64), IN StatusCode VARCHAR(20),
    IN MAFinClass VARCHAR(20), IN addedby VARCHAR(100), IN Usertype VARCHAR(20))
BEGIN
    UPDATE tbl_Accounts a SET a.StatusCode = StatusCode, a.FinClass = MAFinClass WHERE a.RefGUID = UserGuid;
    INSERT INTO tbl_StatusHistory (DebtorNumber, StatusCode, FinClass, AddedBy, UserType, AddedThrough)
    SELECT a.DebtorNumber, StatusCode, MAFinClass, addedby, Usertype, AddedThrough FROM tbl_Accounts a WHERE a.RefGUID = UserGuid;
END //

CREATE PROCEDURE sp_HC_Updatestatus_Agent(IN UserGuid VARCHAR(64), IN StatusCode VARCHAR(20), IN MAFinClass VARCHAR(20),
    IN addedby VARCHAR(100), IN Usertype VARCHAR(20))
BEGIN
    CALL usp_SetStatus('Updatestatus_Agent', UserGuid, StatusCode, MAFinClass, addedby, Usertype);
END //

CREATE PROCEDURE update_StatusCodesPmtDoing(IN UserGuid VARCHAR(64), IN StatusCode VARCHAR(20), IN MAFinClass VARCHAR(20),
    IN addedby VARCHAR(100), IN Usertype VARCHAR(20))
BEGIN
    CALL usp_SetStatus('StatusCodesPmtDoing', UserGuid, StatusCode, MAFinClass, addedby, Usertype);
END //

CREATE PROCEDURE update_StatusCodescancelling(IN UserGuid VARCHAR(64), IN StatusCode VARCHAR(20), IN MAFinClass VARCHAR(20),
    IN addedby VARCHAR(100), IN Usertype VARCHAR(20))
BEGIN
    CALL usp_SetStatus('StatusCodescancelling', UserGuid, StatusCode, MAFinClass, addedby, Usertype);
END //

CREATE PROCEDURE CO_SwitchMailStrategy(IN CubsRefNo VARCHAR(50), IN EmailStrategy VARCHAR(50), IN CreatedBy VARCHAR(100))
BEGIN
    UPDATE tbl_Accounts a SET a.EmailStrategy = EmailStrategy WHERE a.DebtorNumber = CubsRefNo;
    INSERT INTO tbl_EmailStrategyLog (DebtorNumber, EmailStrategy, CreatedBy, EventSource)
    SELECT a.DebtorNumber, EmailStrategy, CreatedBy, 'SwitchMailStrategy' FROM tbl_Accounts a WHERE a.DebtorNumber = CubsRefNo;
END //

CREATE PROCEDURE udsp_SwitchEmailStrategyToHold(IN CubsRefNo VARCHAR(50), IN CreatedBy VARCHAR(100), IN EventSource VARCHAR(100), IN Details TEXT)
BEGIN
    UPDATE tbl_Accounts a SET a.EmailStrategy = 'HOLD' WHERE a.DebtorNumber = CubsRefNo;
    INSERT INTO tbl_EmailStrategyLog (DebtorNumber, EmailStrategy, CreatedBy, EventSource, Details)
    SELECT a.DebtorNumber, 'HOLD', CreatedBy, EventSource, Details FROM tbl_Accounts a WHERE a.DebtorNumber = CubsRefNo;
END //

CREATE PROCEDURE sp_Insert_ExitReason_Unauth(IN GUID VARCHAR(64), IN TrackID VARCHAR(100), IN CubsRefNum VARCHAR(50), IN ExitReason TEXT)
BEGIN
    INSERT INTO tbl_ExitReason (RefGUID, TrackID, CubsRefNum, ExitReason) VALUES (GUID, TrackID, CubsRefNum, ExitReason);
END //

CREATE PROCEDURE sp_insert_PatientSurvey_StarRating(IN DebtorNbr VARCHAR(50), IN PageName VARCHAR(100), IN RatingValue INT, IN comments TEXT)
BEGIN
    INSERT INTO tbl_PatientSurvey (DebtorNumber, PageName, RatingValue, Comments) VALUES (DebtorNbr, PageName, RatingValue, comments);
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Payment plans, completed payments, card payments by request, cancellations and receipts
-- ---------------------------------------------------------------------------------------------
-- A plan (an offer, as the class CustomerOffer names its fields).
CREATE TABLE tbl_CustomerOffer (
    CustomerOfferId INT AUTO_INCREMENT PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    PaymentStartDate DATETIME,
    InstallmentType VARCHAR(20),
    NoofInstallment INT,
    PaymentAmount DOUBLE,
    CurrentBalance DOUBLE,
    ModeOfPayment VARCHAR(20),
    isPartialPayment VARCHAR(5),
    CARD_ACCOUNT_NUMBER VARCHAR(20),
    planType VARCHAR(20),
    IsSettlement INT NOT NULL DEFAULT 0,
    Status VARCHAR(20) NOT NULL DEFAULT 'Active',
    CreatedBy VARCHAR(100),
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    CancelledBy VARCHAR(100),
    ChannelofCancellation VARCHAR(50),
    CancelledOn DATETIME
);

-- A plan's instalments and payments (as the class CustomerCustomOffer names their fields).
CREATE TABLE tbl_CustomerCustomOffer (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    CustomerOfferId INT NOT NULL,
    CubsReferenceNo VARCHAR(50),
    DateOfTransaction DATETIME,
    PaymentAmount DOUBLE,
    ModeOfPayment VARCHAR(20),
    Status VARCHAR(20),
    StatusUpdatedDate DATETIME,
    TransactionId VARCHAR(100),
    user VARCHAR(100),
    CustomerID VARCHAR(100),
    BatchNo VARCHAR(50),
    Status_Description VARCHAR(500),
    isPartialPayment VARCHAR(5),
    CARD_ACCOUNT_NUMBER VARCHAR(20),
    ApprovalCode VARCHAR(50),
    BTTOken VARCHAR(200),
    Trackerid VARCHAR(100),
    ErrorMessage TEXT,
    KEY (CustomerOfferId)
);

-- A card payment requested of the patient, answered through its own page.
CREATE TABLE tbl_PCIRequest (
    RequestID VARCHAR(64) NOT NULL PRIMARY KEY,
    DebtorNumber BIGINT NOT NULL,
    RefGUID VARCHAR(64) NOT NULL,
    Amount DOUBLE,
    IsAccepted INT,
    PaymentStatus VARCHAR(20),
    CustomerOfferId INT,
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The payment gateway's answer for each plan a cancellation stopped there.
CREATE TABLE tbl_PlanGatewayCancelLog (
    Sno INT AUTO_INCREMENT PRIMARY KEY,
    RefGUID VARCHAR(64),
    CustNum VARCHAR(100),
    cancelStatus TINYINT(1),
    PaymentMode VARCHAR(20),
    totalRowcount INT,
    currentRowcount INT,
    cancelledBy VARCHAR(100),
    ChannelofCancellation VARCHAR(50),
    LoggedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

-- Stores a plan with one scheduled instalment per period from its start date; selects its number.
CREATE PROCEDURE sp_ManageCustomerSchedulePayment(IN CubsReferenceNo VARCHAR(50), IN DateOfTransaction VARCHAR(30),
    IN InstallmentType VARCHAR(20), IN NoofInstallment INT, IN PaymentAmount DOUBLE, IN mode_of_payment VARCHAR(20),
    IN isPartialPayment VARCHAR(5), IN user VARCHAR(100), IN CARD_ACCOUNT_NUMBER VARCHAR(20), IN GUID VARCHAR(64),
    IN CurrentBalance DOUBLE)
BEGIN
    DECLARE offer INT DEFAULT 0;
    INSERT INTO tbl_CustomerOffer (DebtorNumber, RefGUID, PaymentStartDate, InstallmentType, NoofInstallment, PaymentAmount,
        CurrentBalance, ModeOfPayment, isPartialPayment, CARD_ACCOUNT_NUMBER, CreatedBy)
    SELECT a.DebtorNumber, a.RefGUID, CAST(DateOfTransaction AS DATETIME), InstallmentType, NoofInstallment, PaymentAmount,
        CurrentBalance, mode_of_payment, isPartialPayment, CARD_ACCOUNT_NUMBER, user
    FROM tbl_Accounts a WHERE a.RefGUID = GUID AND a.DebtorNumber = CubsReferenceNo;
    IF ROW_COUNT() > 0 THEN
        SET offer = LAST_INSERT_ID();
        INSERT INTO tbl_CustomerCustomOffer (CustomerOfferId, CubsReferenceNo, DateOfTransaction, PaymentAmount, ModeOfPayment,
            Status, user, isPartialPayment, CARD_ACCOUNT_NUMBER)
        WITH RECURSIVE n (i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM n WHERE i + 1 < NoofInstallment)
        SELECT offer, CubsReferenceNo,
            CASE InstallmentType
                WHEN 'Weekly' THEN CAST(DateOfTransaction AS DATETIME) + INTERVAL 7 * i DAY
                WHEN 'BiWeekly' THEN CAST(DateOfTransaction AS DATETIME) + INTERVAL 14 * i DAY
                ELSE CAST(DateOfTransaction AS DATETIME) + INTERVAL i MONTH
            END,
            PaymentAmount, mode_of_payment, 'Scheduled', user, isPartialPayment, CARD_ACCOUNT_NUMBER
        FROM n;
    END IF;
    SELECT c.CustomerOfferId FROM tbl_CustomerOffer c WHERE c.CustomerOfferId = offer;
END //

CREATE PROCEDURE CO_GetRecurringPaymentInstallments(IN CustomerOfferID INT)
BEGIN
    SELECT p.Sno, p.CustomerOfferId, p.DateOfTransaction, p.PaymentAmount, p.Status, p.TransactionId, p.Status_Description, p.ErrorMessage
    FROM tbl_CustomerCustomOffer p WHERE p.CustomerOfferId = CustomerOfferID ORDER BY p.DateOfTransaction, p.Sno;
END //

-- Records the charge result on the plan's next scheduled instalment; selects its number (0 for none).
CREATE PROCEDURE CO_UpdatePaymentScheduleStatus(IN CustomerOfferId INT, IN PaymentAmount DOUBLE, IN Status VARCHAR(20),
    IN BTToken VARCHAR(200), IN statusDesc VARCHAR(500), IN TransactionId VARCHAR(100), IN CustomerID VARCHAR(100),
    IN ApprovalCode VARCHAR(50), IN BatchNo VARCHAR(50), IN CARD_ACCOUNT_NUMBER VARCHAR(20))
BEGIN
    DECLARE due INT DEFAULT 0;
    SELECT p.Sno INTO due FROM tbl_CustomerCustomOffer p
    WHERE p.CustomerOfferId = CustomerOfferId AND p.Status = 'Scheduled' ORDER BY p.DateOfTransaction, p.Sno LIMIT 1;
    UPDATE tbl_CustomerCustomOffer p
    SET p.PaymentAmount = PaymentAmount, p.Status = Status, p.StatusUpdatedDate = NOW(), p.BTTOken = BTToken,
        p.Status_Description = statusDesc, p.TransactionId = TransactionId, p.CustomerID = CustomerID,
        p.ApprovalCode = ApprovalCode, p.BatchNo = BatchNo, p.CARD_ACCOUNT_NUMBER = CARD_ACCOUNT_NUMBER
    WHERE p.Sno = due;
    SELECT due AS Sno;
END //

-- Marks the plan's next scheduled instalment as failed, with the error.
CREATE PROCEDURE UpdateFailedScheduleTransaction(IN CustomerOfferID INT, IN ErrorMessage TEXT)
BEGIN
    UPDATE tbl_CustomerCustomOffer p SET p.Status = 'Failed', p.StatusUpdatedDate = NOW(), p.ErrorMessage = ErrorMessage
    WHERE p.CustomerOfferId = CustomerOfferID AND p.Status = 'Scheduled'
    ORDER BY p.DateOfTransaction, p.Sno LIMIT 1;
END //

-- Clears the plan's partial-payment flag.
CREATE PROCEDURE sp_Update_PartialPaymentFlag(IN CustomerOfferId INT)
BEGIN
    UPDATE tbl_CustomerOffer c SET c.isPartialPayment = 'N' WHERE c.CustomerOfferId = CustomerOfferId;
END //

-- Queues an email about the plan's transaction to the account, with the given template.
CREATE PROCEDURE sp_GetCustomerOffer_Transaction(IN CustomerOfferId INT, IN TemplateID VARCHAR(100))
BEGIN
    INSERT INTO tbl_PreSendEmailQueue (cubs_ref_no, caseno, to_emailid, RPFullName, template_name, email_source, FileAttachmentFlag)
    SELECT a.RefGUID, c.CustomerOfferId, a.EmailID, CONCAT_WS(' ', a.RPNameFirst, a.RPNameLast), TemplateID, 'CustomerOfferTransaction', 'N'
    FROM tbl_CustomerOffer c JOIN tbl_Accounts a ON a.DebtorNumber = c.DebtorNumber
    WHERE c.CustomerOfferId = CustomerOfferId;
END //

-- The account's plans, then the account.
CREATE PROCEDURE sp_getPlanAndAccountDetails(IN DebtorNumber VARCHAR(50), IN ClientCode VARCHAR(20), IN SourceSystem INT)
BEGIN
    SELECT c.* FROM tbl_CustomerOffer c JOIN tbl_Accounts a ON a.DebtorNumber = c.DebtorNumber
    WHERE a.DebtorNumber = DebtorNumber AND a.ClientCode = ClientCode AND a.SourceSystem = SourceSystem
    ORDER BY c.CustomerOfferId;
    SELECT a.DebtorNumber, a.RefGUID, a.ClientCode, a.SourceSystem, a.CurrentBalance, a.RPNameFirst, a.RPNameLast
    FROM tbl_Accounts a WHERE a.DebtorNumber = DebtorNumber AND a.ClientCode = ClientCode AND a.SourceSystem = SourceSystem;
END //

CREATE PROCEDURE sp_Get_Patient_PaymentDetails(IN RefGUID VARCHAR(64))
BEGIN
    SELECT p.Sno, p.CustomerOfferId, c.planType, p.DateOfTransaction, p.PaymentAmount, p.ModeOfPayment, p.Status, p.TransactionId
    FROM tbl_CustomerCustomOffer p JOIN tbl_CustomerOffer c ON c.CustomerOfferId = p.CustomerOfferId
    WHERE c.RefGUID = RefGUID ORDER BY p.DateOfTransaction, p.Sno;
END //

-- Stores a completed payment on the plan it names, or on a new plan when that is 0 (completed by
-- this payment unless it has more instalments); selects the plan's number.
CREATE PROCEDURE usp_CompletePayment(IN CustomerOfferId INT, IN CubsReferenceNo VARCHAR(50), IN DateOfTransaction VARCHAR(30),
    IN PaymentAmount DOUBLE, IN mode_of_payment VARCHAR(20), IN Status VARCHAR(20), IN TransactionId VARCHAR(100),
    IN ApprovalCode VARCHAR(50), IN CustomerID VARCHAR(100), IN Status_Description VARCHAR(500), IN isPartialPayment VARCHAR(5),
    IN user VARCHAR(100), IN CARD_ACCOUNT_NUMBER VARCHAR(20), IN Trackerid VARCHAR(100), IN GUID VARCHAR(64),
    IN planType VARCHAR(20), IN issettlement INT, IN InstallmentType VARCHAR(20), IN NoofInstallment INT, IN CurrentBalance DOUBLE)
BEGIN
    DECLARE offer INT DEFAULT 0;
    SELECT c.CustomerOfferId INTO offer FROM tbl_CustomerOffer c
    WHERE c.CustomerOfferId = CustomerOfferId AND c.RefGUID = GUID AND c.DebtorNumber = CubsReferenceNo;
    IF offer = 0 THEN
        INSERT INTO tbl_CustomerOffer (DebtorNumber, RefGUID, PaymentStartDate, InstallmentType, NoofInstallment, PaymentAmount,
            CurrentBalance, ModeOfPayment, isPartialPayment, CARD_ACCOUNT_NUMBER, planType, IsSettlement, Status, CreatedBy)
        SELECT a.DebtorNumber, a.RefGUID, CAST(DateOfTransaction AS DATETIME), InstallmentType, IFNULL(NoofInstallment, 1), PaymentAmount,
            IFNULL(CurrentBalance, a.CurrentBalance), mode_of_payment, isPartialPayment, CARD_ACCOUNT_NUMBER, planType, IFNULL(issettlement, 0),
            IF(IFNULL(NoofInstallment, 1) > 1, 'Active', 'Completed'), user
        FROM tbl_Accounts a WHERE a.RefGUID = GUID AND a.DebtorNumber = CubsReferenceNo;
        SET offer = IF(ROW_COUNT() > 0, LAST_INSERT_ID(), 0);
    END IF;
    INSERT INTO tbl_CustomerCustomOffer (CustomerOfferId, CubsReferenceNo, DateOfTransaction, PaymentAmount, ModeOfPayment, Status,
        StatusUpdatedDate, TransactionId, user, CustomerID, Status_Description, isPartialPayment, CARD_ACCOUNT_NUMBER, ApprovalCode, Trackerid)
    SELECT offer, CubsReferenceNo, CAST(DateOfTransaction AS DATETIME), PaymentAmount, mode_of_payment, Status,
        NOW(), TransactionId, user, CustomerID, Status_Description, isPartialPayment, CARD_ACCOUNT_NUMBER, ApprovalCode, Trackerid
    FROM DUAL WHERE offer > 0;
    SELECT c.CustomerOfferId FROM tbl_CustomerOffer c WHERE c.CustomerOfferId = offer;
END //

CREATE PROCEDURE CO_ManageCustomerCompletePayment_V1_Patient(IN CustomerOfferId INT, IN CubsReferenceNo VARCHAR(50),
    IN DateOfTransaction VARCHAR(30), IN PaymentAmount DOUBLE, IN mode_of_payment VARCHAR(20), IN Status VARCHAR(20),
    IN StatusUpdatedDate DATETIME, IN TransactionId VARCHAR(100), IN ApprovalCode VARCHAR(50), IN CustomerID VARCHAR(100),
    IN Status_Description VARCHAR(500), IN isPartialPayment VARCHAR(5), IN user VARCHAR(100), IN CARD_ACCOUNT_NUMBER VARCHAR(20),
    IN Trackerid VARCHAR(100), IN GUID VARCHAR(64), IN planType VARCHAR(20))
BEGIN
    CALL usp_CompletePayment(CustomerOfferId, CubsReferenceNo, DateOfTransaction, PaymentAmount, mode_of_payment, Status,
        TransactionId, ApprovalCode, CustomerID, Status_Description, isPartialPayment, user, CARD_ACCOUNT_NUMBER, Trackerid, GUID,
        planType, 0, NULL, NULL, NULL);
END //

CREATE PROCEDURE CO_ManageCustomerCompletePayment_IVR_Settlement(IN CustomerOfferId INT, IN CubsReferenceNo VARCHAR(50),
    IN DateOfTransaction VARCHAR(30), IN PaymentAmount DOUBLE, IN mode_of_payment VARCHAR(20), IN Status VARCHAR(20),
    IN StatusUpdatedDate DATETIME, IN TransactionId VARCHAR(100), IN ApprovalCode VARCHAR(50), IN CustomerID VARCHAR(100),
    IN Status_Description VARCHAR(500), IN isPartialPayment VARCHAR(5), IN user VARCHAR(100), IN CARD_ACCOUNT_NUMBER VARCHAR(20),
    IN Trackerid VARCHAR(100), IN GUID VARCHAR(64), IN issettlement INT, IN planType VARCHAR(20))
BEGIN
    CALL usp_CompletePayment(CustomerOfferId, CubsReferenceNo, DateOfTransaction, PaymentAmount, mode_of_payment, Status,
        TransactionId, ApprovalCode, CustomerID, Status_Description, isPartialPayment, user, CARD_ACCOUNT_NUMBER, Trackerid, GUID,
        planType, issettlement, NULL, NULL, NULL);
END //

CREATE PROCEDURE sp_GetPCIRequestDetails(IN RequestID VARCHAR(64))
BEGIN
    SELECT r.* FROM tbl_PCIRequest r WHERE r.RequestID = RequestID;
END //

CREATE PROCEDURE sp_UpdatePCITnCAndPayAuth(IN RequestID VARCHAR(64), IN IsAccepted INT)
BEGIN
    UPDATE tbl_PCIRequest r SET r.IsAccepted = IsAccepted WHERE r.RequestID = RequestID;
END //

CREATE PROCEDURE CO_ManageCustomerCompletePayment_PCI(IN CubsReferenceNo VARCHAR(50), IN DateOfTransaction VARCHAR(30),
    IN InstallmentType VARCHAR(20), IN NoofInstallment INT, IN PaymentAmount DOUBLE, IN mode_of_payment VARCHAR(20),
    IN TransactionId VARCHAR(100), IN ApprovalCode VARCHAR(50), IN Status_Description VARCHAR(500), IN isPartialPayment VARCHAR(5),
    IN user VARCHAR(100), IN CARD_ACCOUNT_NUMBER VARCHAR(20), IN GUID VARCHAR(64), IN CurrentBalance DOUBLE)
BEGIN
    CALL usp_CompletePayment(0, CubsReferenceNo, DateOfTransaction, PaymentAmount, mode_of_payment, 'Completed',
        TransactionId, ApprovalCode, NULL, Status_Description, isPartialPayment, user, CARD_ACCOUNT_NUMBER, NULL, GUID,
        'PCI', 0, InstallmentType, NoofInstallment, CurrentBalance);
END //

CREATE PROCEDURE sp_UpdatePCIStatus(IN RequestID VARCHAR(64), IN PaymentStatus VARCHAR(20), IN CustomerOfferId INT)
BEGIN
    UPDATE tbl_PCIRequest r SET r.PaymentStatus = PaymentStatus, r.CustomerOfferId = CustomerOfferId WHERE r.RequestID = RequestID;
END //

-- Returns the account's active plans, then cancels them.
CREATE PROCEDURE sp_Update_ManagePlan_On_CancelPlan(IN CancelledBy VARCHAR(100), IN ChannelofCancellation VARCHAR(50), IN pUserID VARCHAR(64))
BEGIN
    SELECT c.CustomerOfferId, c.DebtorNumber, c.ModeOfPayment, c.PaymentAmount, c.NoofInstallment, c.CARD_ACCOUNT_NUMBER
    FROM tbl_CustomerOffer c WHERE c.RefGUID = pUserID AND c.Status = 'Active' ORDER BY c.CustomerOfferId;
    UPDATE tbl_CustomerOffer c
    SET c.Status = 'Cancelled', c.CancelledBy = CancelledBy, c.ChannelofCancellation = ChannelofCancellation, c.CancelledOn = NOW()
    WHERE c.RefGUID = pUserID AND c.Status = 'Active';
END //

CREATE PROCEDURE sp_Update_ManagePlan_PaymentGatewayCancelStatus(IN pUserID VARCHAR(64), IN CustNum VARCHAR(100),
    IN cancelStatus TINYINT(1), IN PaymentMode VARCHAR(20), IN totalRowcount INT, IN currentRowcount INT,
    IN cancelledBy VARCHAR(100), IN ChannelofCancellation VARCHAR(50))
BEGIN
    INSERT INTO tbl_PlanGatewayCancelLog (RefGUID, CustNum, cancelStatus, PaymentMode, totalRowcount, currentRowcount, cancelledBy, ChannelofCancellation)
    VALUES (pUserID, CustNum, cancelStatus, PaymentMode, totalRowcount, currentRowcount, cancelledBy, ChannelofCancellation);
END //

-- The reference of a payment the account made today.
CREATE PROCEDURE sp_CheckSameDayTransExists(IN strUserGUID VARCHAR(64))
BEGIN
    SELECT p.TransactionId FROM tbl_CustomerCustomOffer p JOIN tbl_CustomerOffer c ON c.CustomerOfferId = p.CustomerOfferId
    WHERE c.RefGUID = strUserGUID AND p.TransactionId IS NOT NULL AND DATE(p.DateOfTransaction) = CURDATE()
    ORDER BY p.Sno;
END //

-- The account's payment transactions.
CREATE PROCEDURE sp_Get_ManagePlan_ALL_TransHistoryData(IN pUserID VARCHAR(64))
BEGIN
    SELECT p.Sno, p.CustomerOfferId, p.DateOfTransaction, p.PaymentAmount, p.ModeOfPayment, p.Status, p.TransactionId,
        p.ApprovalCode, p.CARD_ACCOUNT_NUMBER
    FROM tbl_CustomerCustomOffer p JOIN tbl_CustomerOffer c ON c.CustomerOfferId = p.CustomerOfferId
    WHERE c.RefGUID = pUserID AND p.TransactionId IS NOT NULL ORDER BY p.DateOfTransaction, p.Sno;
END //

CREATE PROCEDURE Sp_GetPaymentDetails_SSp(IN sno INT)
BEGIN
    SELECT p.Sno, p.CustomerOfferId, c.DebtorNumber, a.RPNameFirst, a.RPNameLast, p.DateOfTransaction, p.PaymentAmount,
        p.ModeOfPayment, p.Status, p.TransactionId, p.ApprovalCode, p.CARD_ACCOUNT_NUMBER
    FROM tbl_CustomerCustomOffer p JOIN tbl_CustomerOffer c ON c.CustomerOfferId = p.CustomerOfferId
    JOIN tbl_Accounts a ON a.DebtorNumber = c.DebtorNumber
    WHERE p.Sno = sno;
END //

-- Queues a receipt email for payment sno to the account's address; @result is the queued row's number.
CREATE PROCEDURE SP_Insert_AutoSendEmailQueue_ForPayAcknoledgement_Emailsent(IN Refguid VARCHAR(64), IN caseno VARCHAR(50),
    IN from_emailid VARCHAR(200), IN from_name VARCHAR(200), IN Body_Format TEXT, IN From_CsaID VARCHAR(50),
    IN FileAttachmentFlag VARCHAR(1), IN agent_dept VARCHAR(50), IN template_name VARCHAR(100), IN email_source VARCHAR(50),
    IN RPFullName VARCHAR(300), IN sno INT, IN type VARCHAR(20), OUT result VARCHAR(20))
BEGIN
    INSERT INTO tbl_PreSendEmailQueue (cubs_ref_no, caseno, from_emailid, from_name, to_emailid, RPFullName, Body_Format,
        From_CsaID, FileAttachmentFlag, agent_dept, template_name, email_source, ReceiptSno, ReceiptType)
    SELECT Refguid, caseno, from_emailid, from_name, a.EmailID, RPFullName, Body_Format,
        From_CsaID, FileAttachmentFlag, agent_dept, template_name, email_source, sno, type
    FROM tbl_Accounts a WHERE a.RefGUID = Refguid;
    SET result = IF(ROW_COUNT() > 0, LAST_INSERT_ID(), NULL);
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Payment tokens, the IVR payment log and payment-gateway settings
-- ---------------------------------------------------------------------------------------------
-- Payment attempts taken through the IVR, with the final response or error.
CREATE TABLE tbl_LiveVoxAPILog (
    sno BIGINT AUTO_INCREMENT PRIMARY KEY,
    CardLast4 VARCHAR(4),
    Amount DOUBLE,
    ZipCode VARCHAR(10),
    Client VARCHAR(20),
    System INT,
    Debtor INT,
    PaymentType VARCHAR(20),
    Status VARCHAR(20),
    Response LONGTEXT,
    CustomerOfferID INT,
    ErrorMessage TEXT,
    CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- A payment gateway's endpoints and credentials for each mode (LIVE, UAT) and vendor.
CREATE TABLE tbl_ApiDetails (
    Mode VARCHAR(10) NOT NULL,
    VendorName VARCHAR(50) NOT NULL,
    ApiPayment VARCHAR(500),
    ApiVaultToken VARCHAR(500),
    ApiWallet VARCHAR(500),
    ApiToken VARCHAR(500),
    sClientID VARCHAR(200),
    sclientsecret VARCHAR(200),
    PRIMARY KEY (Mode, VendorName)
);

-- A client's gateway client ID and type for each mode.
CREATE TABLE tbl_ClientPaymentSettings (
    ClientCode VARCHAR(20) NOT NULL,
    Mode VARCHAR(10) NOT NULL,
    ClientId VARCHAR(100),
    ClientType VARCHAR(50),
    PRIMARY KEY (ClientCode, Mode)
);

CREATE TABLE tbl_EasyPayConfiguration (
    ClientCode VARCHAR(20) NOT NULL PRIMARY KEY,
    MerchantID VARCHAR(100),
    ApiUrl VARCHAR(500),
    IsEnabled TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE tbl_PaymentGatewayCredentials (
    ClientCode VARCHAR(20) NOT NULL PRIMARY KEY,
    GatewayName VARCHAR(50),
    MerchantKey VARCHAR(200),
    MerchantSecret VARCHAR(200)
);

DELIMITER //

CREATE PROCEDURE sp_UpdateTokenDetail(IN BTCustomerID VARCHAR(100), IN BTToken VARCHAR(200), IN Debtor VARCHAR(50),
    IN Clientcode VARCHAR(20), IN CardLastFour VARCHAR(4), IN sourcesystem INT, IN CardType VARCHAR(30))
BEGIN
    UPDATE tbl_Accounts a SET a.BTCustomerID = BTCustomerID, a.BTToken = BTToken, a.CardLastFour = CardLastFour, a.CardType = CardType
    WHERE a.DebtorNumber = Debtor AND a.ClientCode = Clientcode AND a.SourceSystem = sourcesystem;
END //

CREATE PROCEDURE sp_UpdateACHTokenDetail(IN BTCustomerID VARCHAR(100), IN BTToken VARCHAR(200), IN Debtor VARCHAR(50),
    IN Clientcode VARCHAR(20), IN sourcesystem INT)
BEGIN
    UPDATE tbl_Accounts a SET a.ACHCustomerID = BTCustomerID, a.ACHToken = BTToken
    WHERE a.DebtorNumber = Debtor AND a.ClientCode = Clientcode AND a.SourceSystem = sourcesystem;
END //

CREATE PROCEDURE sp_Insert_LiveVoxAPILog_Payment(IN CardLast4 VARCHAR(4), IN Amount DOUBLE, IN ZipCode VARCHAR(10), IN Client VARCHAR(20),
    IN System INT, IN Debtor INT, IN PaymentType VARCHAR(20), OUT sno BIGINT)
BEGIN
    INSERT INTO tbl_LiveVoxAPILog (CardLast4, Amount, ZipCode, Client, System, Debtor, PaymentType)
    VALUES (CardLast4, Amount, ZipCode, Client, System, Debtor, PaymentType);
    SET sno = LAST_INSERT_ID();
END //

-- The latest earlier attempt with the same card, amount, client and debtor, or 0.
CREATE PROCEDURE sp_GetDuplicate_LiveVoxAPILog_Payment(IN CardLast4 VARCHAR(4), IN Amount DOUBLE, IN Client VARCHAR(20), IN Debtor INT, OUT sno BIGINT)
BEGIN
    SET sno = IFNULL((SELECT MAX(l.sno) FROM tbl_LiveVoxAPILog l
        WHERE l.CardLast4 = CardLast4 AND l.Amount = Amount AND l.Client = Client AND l.Debtor = Debtor), 0);
END //

CREATE PROCEDURE sp_Update_Response_LiveVoxAPILog(IN sno BIGINT, IN Status VARCHAR(20), IN Response LONGTEXT, IN CustomerOfferID INT)
BEGIN
    UPDATE tbl_LiveVoxAPILog l SET l.Status = Status, l.Response = Response, l.CustomerOfferID = CustomerOfferID WHERE l.sno = sno;
END //

CREATE PROCEDURE sp_Update_Error_LiveVoxAPILog(IN sno BIGINT, IN ErrorMessage TEXT)
BEGIN
    UPDATE tbl_LiveVoxAPILog l SET l.ErrorMessage = ErrorMessage WHERE l.sno = sno;
END //

CREATE PROCEDURE sp_ApiDetails(IN Mode VARCHAR(10), IN VendorName VARCHAR(50))
BEGIN
    SELECT d.ApiPayment, d.ApiVaultToken, d.ApiWallet, d.ApiToken, d.sClientID, d.sclientsecret
    FROM tbl_ApiDetails d WHERE d.Mode = Mode AND d.VendorName = VendorName;
END //

CREATE PROCEDURE sp_GetClientCode(IN accno VARCHAR(50))
BEGIN
    SELECT a.ClientCode FROM tbl_Accounts a WHERE a.DebtorNumber = accno;
END //

CREATE PROCEDURE sp_GetClientIdDetails(IN clientcode VARCHAR(20), IN mode VARCHAR(10))
BEGIN
    SELECT s.ClientId, s.ClientType FROM tbl_ClientPaymentSettings s WHERE s.ClientCode = clientcode AND s.Mode = mode;
END //

CREATE PROCEDURE sp_GetEasyPayConfiguration(IN Refguid VARCHAR(64))
BEGIN
    SELECT e.ClientCode, e.MerchantID, e.ApiUrl, e.IsEnabled
    FROM tbl_EasyPayConfiguration e JOIN tbl_Accounts a ON a.ClientCode = e.ClientCode WHERE a.RefGUID = Refguid;
END //

-- A client's gateway credentials; the caller sends the client code as @Refguid.
CREATE PROCEDURE sp_Get_PaymentGatewayCredentials(IN Refguid VARCHAR(64))
BEGIN
    SELECT g.ClientCode, g.GatewayName, g.MerchantKey, g.MerchantSecret FROM tbl_PaymentGatewayCredentials g WHERE g.ClientCode = Refguid;
END //

DELIMITER ;
