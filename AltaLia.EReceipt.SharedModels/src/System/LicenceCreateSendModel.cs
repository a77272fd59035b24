/*
 * Carries raw license bytes and the company id as a string.
 */
namespace AltaLia.EReceipt.SharedModels.System
{
    public class LicenceCreateSendModel
    {
        public byte[] License { get; set; }

        public string CompanyId { get; set; }
    }
}
