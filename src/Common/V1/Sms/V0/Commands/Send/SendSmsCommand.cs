/*
 * Asks the service to send one SMS; a protobuf contract.
 */
using ProtoBuf;
using Weltetor.Wildcat.Shared.Enums;
using Weltetor.Wildcat.Shared.ValueObjects;

namespace Weltetor.Wildcat.Notification.Communication.Common.V1.Sms.V0.Commands.Send;

/// <summary>
/// SkipConstructor makes protobuf-net create the object without running the constructor when it
/// deserializes, then fill the properties through their private setters.
/// </summary>
[ProtoContract(SkipConstructor = true)]
public class SendSmsCommand
{
    public SendSmsCommand(Guid outletId, NotificationAggregateTypes aggregateType, Guid? aggregateId, Guid? customerId, TelephoneNumber telephoneNumber, string? messageBody, string? senderName)
    {
        OutletId = outletId;
        AggregateType = aggregateType;
        AggregateId = aggregateId;
        CustomerId = customerId;
        TelephoneNumber = telephoneNumber;
        MessageBody = messageBody;
        SenderName = senderName;
    }

    /// <summary>
    /// The ProtoMember numbers, not the property names, identify each field on the wire, so
    /// renumbering one breaks exchange with a peer built on the old numbers.
    /// </summary>
    [ProtoMember(1)] public Guid OutletId { get; private set; }
    [ProtoMember(2)] public NotificationAggregateTypes AggregateType { get; private set; }
    [ProtoMember(3)] public Guid? AggregateId { get; private set; }
    [ProtoMember(4)] public Guid? CustomerId { get; private set; }
    /// <summary>
    /// Nullable although the constructor takes a number, because a message that lacks field 5
    /// leaves it unset after deserialization.
    /// </summary>
    [ProtoMember(5)] public TelephoneNumber? TelephoneNumber { get; private set; }
    [ProtoMember(6)] public string? MessageBody { get; private set; }
    [ProtoMember(7)] public string? SenderName { get; private set; }
}
