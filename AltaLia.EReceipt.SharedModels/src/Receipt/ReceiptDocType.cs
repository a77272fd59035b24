/*
 * Receipt document kinds numbered 0 to 5, with CashWithdrawal set to 30.
 */
namespace AltaLia.EReceipt.SharedModels.Receipt;

public enum ReceiptDocType
{
    CheckGoods = 0,
    CheckReturn = 1,
    ServiceDeposit = 2,
    AdditionalDeposit = 3,
    ServiceIssue = 4,
    CheckStorno = 5,
    CashWithdrawal = 30
}
