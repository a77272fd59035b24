using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.Prro.Dto.PrroInfo;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Receipt;

namespace AltaLia.Prro.Core.Interfaces.Db;

/// <summary>
/// Storage of the registers' keys, business units, states and documents, one company at a time.
/// </summary>
public interface IPrroStorage
{
    void SetCompanyId(string companyId);
    ValueTask<PrivateKeyEntity> GetPrivateKey(string serialNumber);
    ValueTask<IEnumerable<BusinessUnitEntity>> GetBusinessUnitByPrivateKeySerialNumber(string serialNumber);
    ValueTask<bool> SaveOrUpdatePrroInfo(PrroInfoEntity prroInfo);
    ValueTask<bool> SaveOrUpdatePrroState(PrroStateEntity state);
    ValueTask<bool> SaveReceipt(ReceiptEntity receipt);
    ValueTask<ReceiptEntity> GetReceiptByFiscalNumber(long prroFiscalNumber, string fiscalNumber);
    ValueTask<IEnumerable<ReceiptEntity>> GetReceiptsByFilter(FilterReceiptsModel filter);
}
