/*
 * Request data: fiscal number, company id and the desired active flag.
 */
namespace AltaLia.EReceipt.SharedModels.CheckOut;

public class ChangeCheckOutStatus
{
    public long FiscalNumber { get; set; }
    public bool IsActive { get; set; }
    public Guid CompanyId { get; set; }
}
