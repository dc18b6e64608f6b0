/*
 * A failed request, with the HTTP status that describes it and optional extra data.
 */
using System.Net;

namespace Weltetor.Wildcat.Shared.Exceptions;

public class RequestException : Exception
{
    public RequestException(HttpStatusCode statusCode, string message) : this(statusCode, message, null)
    {
    }

    public RequestException(HttpStatusCode statusCode, string message, object? additionalData) : base(message)
    {
        StatusCode = statusCode;
        AdditionalData = additionalData;
    }

    public HttpStatusCode StatusCode { get; }
    public object? AdditionalData { get; }
}
