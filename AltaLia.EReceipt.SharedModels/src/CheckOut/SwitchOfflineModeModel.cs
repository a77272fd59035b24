/*
 * Request data: fiscal number, company id and whether offline mode is enabled.
 */
namespace AltaLia.EReceipt.SharedModels.CheckOut;

public class SwitchOfflineModeModel
{
    public long FiscalNumber { get; set; }
    public bool Enabled { get; set; }
    public Guid CompanyId { get; set; }
}
