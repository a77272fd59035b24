/*
 * Adds a company hardware id and an EDRPOU to the checkout-status lookup fields.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class ChangeCheckOutStatusModel : GetCheckoutStatusModel
    {
        public string CompanyHardwareId { get; set; }

        public string Edrpou { get; set; }
    }
}
