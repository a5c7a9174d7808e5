namespace DBInterface
{
    /// <summary>
    /// This type has no fields, properties or methods, so an instance carries no state and exposes
    /// nothing beyond what object provides.
    /// </summary>
    public class DbInterfacePlaceholder
    {
        /// <summary>
        /// This constructor does no work. Removing it would not change behaviour, because the
        /// compiler supplies the same public parameterless constructor when no other constructor is
        /// declared.
        /// </summary>
        public DbInterfacePlaceholder()
        { }
    }

    /// <summary>
    /// This class is used to alter the customer offer details
    /// </summary>
    public class CustomerOffer
    {
        /// <summary>
        /// To initialize the properties of the class
        /// </summary>
        public CustomerOffer()
        { }

        /// <summary>
        /// get or set the CustomerOfferId
        /// </summary> 
        public int CustomerOfferId { get; set; }

        /// <summary>
        /// get or set the CubsReferenceNo
        /// </summary>
        public string CubsReferenceNo { get; set; }

        /// <summary>
        /// get or set the noOfInstallment
        /// </summary>
        public int NoofInstallment { get; set; }

        /// <summary>
        /// get or set the installmentType
        /// </summary>
        public string InstallmentType { get; set; }

        /// <summary>
        /// get or set the discountAmount
        /// </summary>
        public double DiscountAmount { get; set; }

        /// <summary>
        /// get or set the WodiscountTotalAmount
        /// </summary>
        public double WodiscountTotalAmount { get; set; }

        /// <summary>
        /// get or set the totalAmount
        /// </summary>
        public double TotalAmount { get; set; }

        /// <summary>
        /// get or set the status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// get or set the user
        /// </summary>
        public string user { get; set; }

        /// <summary>
        /// get or set the paymentAmount
        /// </summary>
        public double PaymentAmount { get; set; }

        /// <summary>
        /// get or set the discountPercent
        /// </summary>
        public decimal DiscountPercent { get; set; }

        /// <summary>
        /// get or set the modeOfPayment
        /// </summary>
        public string ModeOfPayment { get; set; }

        /// <summary>
        /// get or set the paymentStartDate
        /// </summary>
        public string PaymentStartDate { get; set; }

        /// <summary>
        /// get or set the OfferDetailId
        /// </summary>
        public int OfferDetailId { get; set; }

        /// <summary>
        /// get or set the isPartialPayment
        /// </summary>
        public string isPartialPayment { get; set; }

        /// <summary>
        /// get or set the settleAvailabale
        /// </summary>
        public string settleAvailabale { get; set; }

        /// <summary>
        /// get or set the planType
        /// </summary>
        public string planType { get; set; }
    }

    ///<summary>
    ///This class is used to get the Customer Payment Details
    ///</summary>
    public class CustomerCustomOffer
    {
        /// <summary>
        /// To initialise the properties of the class
        /// </summary>
        public CustomerCustomOffer()
        { }
        /// <summary>
        /// get or set the serial number
        /// </summary>
        public int Sno { get; set; }

        /// <summary>
        ///get or set the CustomerOfferId
        /// </summary>
        public int CustomerOfferId { get; set; }

        /// <summary>
        ///get or set the CubsReferenceNo
        /// </summary>
        public string CubsReferenceNo { get; set; }

        /// <summary>
        ///get or set the DateOfTransaction
        /// </summary>
        public string DateOfTransaction { get; set; }

        /// <summary>
        ///get or set the PaymentAmount
        /// </summary>
        public double PaymentAmount { get; set; }

        /// <summary>
        ///get or set the ModeOfPayment
        /// </summary>
        public string ModeOfPayment { get; set; }

        /// <summary>
        ///get or set the Status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        ///get or set the StatusUpdatedDate
        /// </summary>
        public string StatusUpdatedDate { get; set; }

        /// <summary>
        ///get or set the TransactionId
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        ///get or set the User
        /// </summary>
        public string user { get; set; }

        /// <summary>
        ///get or set the CustomerID
        /// </summary>
        public string CustomerID { get; set; }

        /// <summary>
        /// Gets or sets the Batch number.
        /// </summary>
        public string BatchNo { get; set; }

        /// <summary>
        /// Gets or sets the Description of transaction status.
        /// </summary>
        public string Status_Description { get; set; }

        /// <summary>
        /// Gets or sets the input whether arrangment was accepted.
        /// </summary>
        public string isArrangementAccepted { get; set; }

        /// <summary>
        /// Gets or sets the value of whether the payment is partial one.
        /// </summary>
        public string isPartialPayment { get; set; }

        /// <summary>
        /// Gets or sets the running card number
        /// </summary>
        public string CARD_ACCOUNT_NUMBER { get; set; }

        /// <summary>
        /// Gets or sets the approval code
        /// </summary>
        public string ApprovalCode { get; set; }

        /// <summary>
        /// Gets or sets the running Braintree CustomerID
        /// </summary>
        public string BTCustomerID { get; set; }

        /// <summary>
        /// Gets or sets the running Braintree Token
        /// </summary>
        public string BTTOken { get; set; }

        /// <summary>
        /// Gets or sets the partial payment amount
        /// </summary>
        public double PartialPaymentAmount { get; set; }

        /// <summary>
        /// Gets or sets the plan type
        /// </summary>
        public string planType { get; set; }
    }

    ///<summary>
    ///This class is used to add a request made by the customer
    ///</summary>
    public class CustomerRequest
    {
        /// <summary>
        /// get or set the CubsReferenceNo
        /// </summary>
        public string CubsReferenceNo { get; set; }

        /// <summary>
        /// get or set the ClientFunction
        /// </summary>
        public string ClientFunction { get; set; }

        /// <summary>
        /// get or set the Remark
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// get or set the RequestAmount
        /// </summary>
        public string RequestAmount { get; set; }
    }

    /// <summary>
    /// Holds one partial payment against a reference number. PaymentAmount and DateOfTransaction
    /// are strings here, while CustomerCustomOffer keeps PaymentAmount as a double. Callers must
    /// parse and format these values themselves, and nothing in this class checks that they are
    /// numeric or valid dates. PartialTransactionID is an int and reads as 0 until it is set, so 0
    /// cannot be told apart from an unassigned id.
    /// </summary>
    public class CustomerPartialPayment
    {
        /// <summary>
        /// get or set the CubsReferenceNo
        /// </summary>
        public string CubsReferenceNo { get; set; }

        /// <summary>
        /// get or set the DateOfTransaction
        /// </summary>
        public string DateOfTransaction { get; set; }

        /// <summary>
        /// get or set the PaymentAmount
        /// </summary>
        public string PaymentAmount { get; set; }

        /// <summary>
        /// get or set the Status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// get or set the CreatedBy
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// get or set the PartialTransactionID
        /// </summary>
        public int PartialTransactionID { get; set; }
    }

    /// <summary>
    /// Carries a debtor's balance. CurrentBalance is a decimal, while the offer classes hold
    /// amounts as double. Moving a value between them needs an explicit cast, and going from
    /// decimal to double can lose exact cents. ordrNo is 0 and the other fields are null until
    /// assigned, because no constructor or setter enforces values.
    /// </summary>
    public class AccountInfo
    {
        /// <summary>
        /// get or set the order number
        /// </summary>
        public int ordrNo { get; set; }

        /// <summary>
        /// get or set the debtor number
        /// </summary>
        public string DebtorNo { get; set; }

        /// <summary>
        /// get or set the current balance
        /// </summary>
        public decimal CurrentBalance { get; set; }
    }
}
