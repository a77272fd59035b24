using System.Xml.Serialization;

namespace AltaLia.Prro.Documents.Enums;

/// <summary>
/// DOCTYPE of a check document.
/// </summary>
public enum DocumentType
{
    [XmlEnum("0")] SaleGoods = 0,
    [XmlEnum("3")] CashWithdrawal = 3,
    [XmlEnum("100")] OpenShift = 100,
    [XmlEnum("101")] CloseShift = 101,
    [XmlEnum("102")] OfflineBegin = 102,
    [XmlEnum("103")] OfflineEnd = 103
}

/// <summary>
/// DOCSUBTYPE of a check document.
/// </summary>
public enum CheckDocumentSubType
{
    [XmlEnum("0")] CheckGoods = 0,
    [XmlEnum("1")] ReturnGoods = 1,
    [XmlEnum("2")] ServiceDeposit = 2,
    [XmlEnum("4")] ServiceIssue = 4,
    [XmlEnum("5")] CheckStorno = 5
}

/// <summary>
/// Kind of a partial payment on a receipt.
/// </summary>
public enum PartPayType
{
    Advance,
    Subsequent,
    Advance2Settle
}

/// <summary>
/// Payment form codes of a receipt's payments.
/// </summary>
public static class PaymentType
{
    public const int Cash = 0;
    public const int Cashless = 1;
    public const int ElectronicMoneyTransfer = 2;
    public const int DirectDebit = 3;
}

public enum CreatePrroFormActionType
{
    FirstRegistration,
    ReRegistration,
    Changes,
    CancelRegistrationWork,
    ResumptionWork
}

public enum PrroType
{
    Station,
    Movable,
    SelfCheckout,
    IntherstSale
}

public enum PrroOfflineModeWorkType
{
    Working,
    WorkingWithReservePrro,
    NotWorking
}

/// <summary>
/// Who signs the PRRO registration form.
/// </summary>
public enum SignerType
{
    Entities,
    Individual
}

/// <summary>
/// Who signs the cashier registration form.
/// </summary>
public enum SubscriberType
{
    Entities,
    Individual
}

/// <summary>
/// C_DOC_STAN of a tax form: 1 report, 2 new report, 3 clarifying report.
/// </summary>
public enum DocumentStan
{
    Report = 1,
    NewReport,
    ClarifyingReport
}

/// <summary>
/// PERIOD_TYPE of a tax form.
/// </summary>
public enum PeriodType
{
    Month = 1,
    Quarter,
    HalfYear,
    NineMonths,
    Year
}

/// <summary>
/// Tax forms kept in the documents storage.
/// </summary>
public enum XmlDocumentSubType
{
    RegisterCashierForm = 1,
    RegisterPrroForm
}

/// <summary>
/// Error codes the fiscal server returns.
/// </summary>
public enum ErrorCode
{
    UnknownError = 0,
    CryptographyError,
    DocumentValidation,
    TransactionsRegistrarAbsent,
    OperatorAccessToTransactionsRegistrarNotGranted,
    ShiftAlreadyOpened,
    ShiftNotOpened
}
