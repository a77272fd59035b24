/*
 * Company creation data: name, EDRPOU, a client id and contact text.
 */
namespace AltaLia.License.SharedModels
{
    public class CreateCompanyModel
    {
        public string CompanyName { get; set; }

        public string EDRPOU { get; set; }
        public int ClientId { get; set; }
        public string ContactInfo { get; set; }
    }
}
