namespace AltaLia.Prro.Core.Exceptions;

/// <summary>
/// The operation needs the shift in another state (opened or closed).
/// </summary>
public class ShiftStateException : Exception
{
    public ShiftStateException(string message) : base(message) { }
}

public class PeriodicReportException : Exception
{
    public PeriodicReportException(string message) : base(message) { }
}
