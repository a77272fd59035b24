using AltaLia.Prro.Core.Enums;

namespace AltaLia.Prro.Core.Models;

/// <summary>
/// Progress of a long restore job, with the errors met on the way keyed by item.
/// </summary>
public class ProgressStatusModel
{
    public int StatusProgress { get; set; }
    public string StatusMessage { get; set; }
    public RestoreStatusType StatusType { get; set; }
    public Dictionary<string, string> Errors { get; set; } = new();
}
