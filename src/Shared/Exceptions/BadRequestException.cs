/*
 * The request was refused as invalid; the error code tells which rule it broke.
 */
namespace Weltetor.Wildcat.Shared.Exceptions;

public class BadRequestException : Exception
{
    public BadRequestException(Guid errorCode, string message, object? additionalData) : base(message)
    {
        ErrorCode = errorCode;
        AdditionalData = additionalData;
    }

    public Guid ErrorCode { get; }
    public object? AdditionalData { get; }
}
