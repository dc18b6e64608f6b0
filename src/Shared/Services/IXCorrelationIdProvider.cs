/*
 * Gives the correlation id of the current flow, sent as the X-Correlation-Id header; null when
 * there is none. The library's caller implements it.
 */
namespace Weltetor.Wildcat.Shared.Services;

public interface IXCorrelationIdProvider
{
    Guid? CorrelationId { get; }
}
