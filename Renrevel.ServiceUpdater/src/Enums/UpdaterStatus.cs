/*
 * The two states GetStatus reports: Free when idle, Busy while an operation runs.
 */
namespace Renrevel.ServiceUpdater.Enums
{
    public enum UpdaterStatus
    {
        Free,
        Busy
    }
}
