/*
 * Storage contract the register uses for its key's business units, PRRO state, shifts and
 * documents. ProgramRegistrar calls SetCompanyId before every other call through its Storage
 * property, so each read or write goes to the chosen company. The save methods report success as a
 * bool, and the register throws when one returns false.
 */
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.Prro.Dto.PrroInfo;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;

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
    Task<PrroStateEntity> GetPrroStateByFiscalNumber(long prroFiscalNumber);
    Task<bool> SaveOrUpdateShift(ShiftEntity shift);
    Task<ShiftEntity> GetLastShiftForPrro(long prroFiscalNumber);
    Task<ShiftEntity> GetShiftByShiftServerId(int shiftServerId, long prroFiscalNumber);
    Task<ShiftEntity> GetShiftByReceiptFiscalNumber(string receiptFiscalNumber);
    Task<IEnumerable<ReceiptEntity>> GetReceiptsByShift(Guid shiftId);
    ValueTask<bool> SaveReceipt(ReceiptEntity receipt);
    ValueTask<ReceiptEntity> GetReceiptByFiscalNumber(long prroFiscalNumber, string fiscalNumber);
    /// <summary>
    /// ProgramRegistrar takes the last item as the previous document in the offline hash chain. It
    /// sends the whole list, in this order, as the offline package and pairs it with the returned
    /// tickets by position, so the order matters.
    /// </summary>
    Task<List<ReceiptEntity>> GetNotUploadedReceipts(long prroFiscalNumber);
    ValueTask<IEnumerable<ReceiptEntity>> GetReceiptsByFilter(FilterReceiptsModel filter);
}
