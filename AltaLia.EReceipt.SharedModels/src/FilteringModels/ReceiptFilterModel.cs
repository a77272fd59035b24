/*
 * Base filter with a date range given by StartDate and EndDate.
 */
namespace AltaLia.EReceipt.SharedModels.FilteringModels;

public class ReceiptFilterModel : BaseFilterModel
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
