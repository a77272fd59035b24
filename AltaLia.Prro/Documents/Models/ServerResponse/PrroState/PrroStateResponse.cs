/*
 * Carries the register state the fiscal server reports: the shift state and id, the next local
 * numbers for online and offline documents, and the offline seed, session id and durations.
 */
using AltaLia.Prro.Dto.Enums;

namespace AltaLia.Prro.Documents.Models.ServerResponse.PrroState;

/// <summary>
/// The fiscal server's answer to a register state query.
/// </summary>
public class PrroStateResponse
{
    public ShiftState ShiftState { get; set; }
    public long ShiftId { get; set; }
    public long NextLocalNum { get; set; }
    public bool OfflineSupported { get; set; }
    public long OfflineNextLocalNum { get; set; }
    public long OfflineSeed { get; set; }
    public long OfflineSessionId { get; set; }
    public long OfflineSessionDuration { get; set; }
    public long OfflineSessionsMonthlyDuration { get; set; }
}
