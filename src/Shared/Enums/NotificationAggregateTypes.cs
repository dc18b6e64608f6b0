/*
 * The kind of aggregate that a notification belongs to.
 */
namespace Weltetor.Wildcat.Shared.Enums;

public enum NotificationAggregateTypes
{
    Customer
}
