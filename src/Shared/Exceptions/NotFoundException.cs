/*
 * What the request names does not exist; the error code tells what was missing.
 */
namespace Weltetor.Wildcat.Shared.Exceptions;

public class NotFoundException : Exception
{
    public NotFoundException(Guid errorCode, string message) : base(message)
    {
        ErrorCode = errorCode;
    }

    public Guid ErrorCode { get; }
}
