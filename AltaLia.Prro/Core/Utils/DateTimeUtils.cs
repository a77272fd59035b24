/*
 * Computes day and month bounds; each end is the next start less one tick, so both bounds of a
 * range fall inside it.
 */
namespace AltaLia.Prro.Core.Utils;

public static class DateTimeUtils
{
    public static DateTime StartOfDay(DateTime date) => date.Date;

    /// <summary>
    /// The last tick of the day.
    /// </summary>
    public static DateTime EndOfDay(DateTime date) => date.Date.AddDays(1).AddTicks(-1);

    public static DateTime StartOfMonth(this DateTime date) => new(date.Year, date.Month, 1, 0, 0, 0, date.Kind);

    public static DateTime EndOfMonth(this DateTime date) => date.StartOfMonth().AddMonths(1).AddTicks(-1);
}
