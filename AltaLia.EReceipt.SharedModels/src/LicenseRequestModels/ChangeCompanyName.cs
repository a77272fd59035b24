/*
 * Pairs a company name with an EDRPOU.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class ChangeCompanyName
    {
        public string Name { get; set; }
        public string Edrpou { get; set; }
    }
}
