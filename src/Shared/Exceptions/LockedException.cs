/*
 * The object that the request needs is locked by another flow for the given time.
 */
namespace Weltetor.Wildcat.Shared.Exceptions;

public class LockedException : Exception
{
    public LockedException(Guid objectId, Type objectType, TimeSpan timeout)
        : base($"{objectType} {objectId} is locked for {timeout}")
    {
        ObjectId = objectId;
        ObjectType = objectType;
        Timeout = timeout;
    }

    public Guid ObjectId { get; }
    public Type ObjectType { get; }
    public TimeSpan Timeout { get; }
}
