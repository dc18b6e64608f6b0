/*
 * Shape of the JSON in the "applicationexception" trailer, read when mapping gRPC errors to
 * application exceptions.
 */
namespace Weltetor.Wildcat.Notification.Communication.Client;

public class ExceptionModel
{
    public Guid ErrorCode { get; set; }
    public string Message { get; set; }
    public object AdditionalData { get; set; }
    public Guid ObjectId { get; set; }
    public Type ObjectType { get; set; }
    public TimeSpan? Timeout { get; set; }
}
