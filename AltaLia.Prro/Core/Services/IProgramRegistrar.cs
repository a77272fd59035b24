/*
 * Contract of the software register as ProgramRegistrar implements it. Login reads the key, and
 * Initialize then sets the company, business unit and PRRO. Shift, check, cash and report calls
 * need that setup, because their document heads are built from it. Progress of the restore methods
 * is pushed through RestoreReceiptStatus.
 */
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.PeriodicReport;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.ServerResponse.AvailableBusinessUnits;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrroInfo;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Shift;

namespace AltaLia.Prro.Core.Services;

/// <summary>
/// A software register (PRRO) signed in with a private key and set to work for one PRRO of one
/// business unit: shifts, checks, cash, reports, work modes and restore from the fiscal server.
/// </summary>
public interface IProgramRegistrar : IDisposable
{
    string PrivateKeySerialNumber { get; }
    string UserId { get; }
    string CashierName { get; }
    BusinessUnitEntity CurrentBusinessUnit { get; }
    PrroInfoEntity CurrentRegistrarInfo { get; }
    ShiftEntity CurrentShift { get; }
    WorkMode CurrentWorkMode { get; }
    bool IsTestingMode { get; }

    event Action<ProgressStatusModel> RestoreReceiptStatus;

    /// <summary>
    /// Returns false instead of throwing when the key can't be read, and any earlier key is
    /// unloaded first.
    /// </summary>
    bool Login(string privateKeyPath, string password, int? certificateAuthorityId);
    void Logout();
    Task<AvailableBusinessUnitsResponse> GetBusinessUnitsFromServer();
    Task<List<BusinessUnitEntity>> GetBusinessUnits(string companyId);
    Task Initialize(ProgramRegistrarInitParameters parameters);

    PrroStateEntity GetCurrentState();
    Task<PrroStateEntity> GetStateFromServer();
    Task<decimal> GetCashCurrentValue();
    bool SetTestingMode(bool isTestingMode);
    Task SetManualOfflineMode(bool isOffline);

    /// <summary>
    /// Returns the server's shift number. A shift opened offline returns 0 and gets its number when
    /// the offline package is sent.
    /// </summary>
    Task<long> OpenShift();
    /// <summary>
    /// Builds the Z report through XReport first, so it throws ShiftStateException when no shift is
    /// open.
    /// </summary>
    Task<long> CloseShift();
    Task<string> CreateReceipt(CreateReceiptModel receipt);
    Task<string> RefundReceipt(RefundReceiptModel refund);
    Task<string> CancelReceiptByFiscalNumber(string fiscalNumber);
    Task<string> CashIn(decimal sum, string comment);
    Task<string> CashOut(decimal sum, string comment);
    Task<string> CashWithdrawal(CreateReceiptModel cashWithdrawal);
    Task<IRegistrarEntry> XReport();
    Task<PeriodicReport> GetPeriodicReport(FilterReceiptsModel filter);
    Task<IRegistrarEntry> GetReceiptByFiscalNumber(long prroFiscalNumber, string fiscalNumber);

    Task RestoreAllReceiptsFromServer(bool onlyMissing);
    Task RestoreReceiptByDateFromServer(DateTime from, DateTime to);
}
