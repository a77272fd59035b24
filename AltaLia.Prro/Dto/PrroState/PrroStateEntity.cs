using AltaLia.Prro.Dto.Enums;

namespace AltaLia.Prro.Dto.PrroState;

/// <summary>
/// The last known state of a register: shift, next local numbers and offline session.
/// </summary>
public class PrroStateEntity
{
    public Guid Id { get; set; }
    public long PrroFiscalNumber { get; set; }
    public ShiftState CurrentShiftState { get; set; }
    public long NextLocalNumber { get; set; }
    public bool OfflineSupported { get; set; }
    public long OfflineNextLocalNumber { get; set; }
    public long OfflineSeed { get; set; }
    public long OfflineSessionId { get; set; }
    public long? OfflineSessionDuration { get; set; }
    public long? OfflineSessionsMonthlyDuration { get; set; }
}
