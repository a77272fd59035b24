namespace AltaLia.Prro.Dto.Enums;

/// <summary>
/// Kind of fiscal document a stored entry holds.
/// </summary>
public enum XmlEntityType
{
    Receipt,
    RefundReceipt,
    ServiceDeposit,
    ServiceIssue,
    CashWithdrawal,
    OpenShift,
    CloseShift,
    OfflineBegin,
    OfflineEnd,
    ZReport
}

public enum PrivateKeyType
{
    File,
    Hardware
}

/// <summary>
/// Shift state as the fiscal server reports it (0 closed, 1 opened).
/// </summary>
public enum ShiftState
{
    Closed,
    Opened
}
