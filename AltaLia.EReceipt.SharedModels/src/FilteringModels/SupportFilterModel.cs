/*
 * Base filter plus company id, a text fiscal number, an only-not-uploaded flag, selected text and
 * an offline session id.
 */
namespace AltaLia.EReceipt.SharedModels.FilteringModels;

public class SupportFilterModel : BaseFilterModel
{
    public string? FiscalNumberPRRO { get; set; }
    public bool OnlyNotUploaded { get; set; }
    public string? SelectedText { get; set; }
    public string? OfflineSessionId { get; set; }
    public Guid CompanyId{ get; set; }
}
