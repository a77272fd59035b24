/*
 * Plain data record for a company: id, name, Edrpou code and a company license path.
 */
namespace AltaLia.EReceipt.Models.Bakup
{
    public class Company
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Edrpou { get; set; }
        public string CompanyLicensePath { get; set; }
    }
}
