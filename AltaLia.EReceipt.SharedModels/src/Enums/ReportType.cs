/*
 * Report kinds: ZReport 0, XReport 1, PeriodicReport 2.
 */
namespace AltaLia.EReceipt.SharedModels.Enums;

public enum ReportType
{
    ZReport,
    XReport,
    PeriodicReport
}
