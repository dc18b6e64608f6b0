/*
 * The request's credentials were refused.
 */
namespace Weltetor.Wildcat.Shared.Exceptions;

public class UnauthorizedException : Exception
{
    public UnauthorizedException(string message) : base(message)
    {
    }
}
