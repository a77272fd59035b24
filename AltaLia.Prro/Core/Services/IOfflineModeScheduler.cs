namespace AltaLia.Prro.Core.Services;

/// <summary>
/// Timers of the offline mode: it is blocked when the offline time allowed runs out, and unblocked
/// at the start of each month; OnBlock and OnUnblock are raised when they fire.
/// </summary>
public interface IOfflineModeScheduler
{
    Action? OnBlock { get; set; }
    Action? OnUnblock { get; set; }
    Task ScheduleBlockOfflineMode(DateTime offlineBeganAt, long offlineMinutesThisMonth);
    Task ScheduleUnlockOfflineModePerMonth();
}
