using AltaLia.Prro.Documents.Models.KATOTTG;
using AltaLia.Prro.Documents.Models.XmlForms;
using AltaLia.Prro.Dto.Report;

namespace AltaLia.Prro.Core.Services;

/// <summary>
/// Fills, signs and sends the registration forms (PRRO, cashiers) to the tax service and reads
/// back its tickets; also gives the KATOTTG classifier for the forms.
/// </summary>
public interface IServiceDocumentBuilder
{
    bool Login(string privateKeyPath, string password, int? certificateAuthorityId);
    void Initialize(string companyId);
    CreateCashierForm GetDefaultRegisterCashierBody();
    CreatePrroForm GetDefaultRegisterPrroBody();
    Task<bool> RegisterCashier(CreateCashierForm form);
    Task<bool> RegisterPrro(CreatePrroForm form);
    Task<List<Ticket>> GetTicketsFromTax();
    Task<List<KATOTTGItem>> GetTopLevelKATOTTG();
    Task<List<KATOTTGItem>> GetKATOTTGByParentCode(string code);
}
