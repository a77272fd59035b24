using AltaLia.Prro.Documents.Enums;

namespace AltaLia.Prro.Documents.Exceptions;

/// <summary>
/// The fiscal server refused a request, with its error code and message.
/// </summary>
public class PrroServerException : Exception
{
    public ErrorCode ErrorCode { get; }

    public PrroServerException(ErrorCode errorCode, string message) : base(message) => ErrorCode = errorCode;
}
