/*
 * The service's answer to SendSmsCommand: the id that it gave the SMS; a protobuf contract.
 */
using ProtoBuf;

namespace Weltetor.Wildcat.Notification.Communication.Common.V1.Sms.V0.Commands.Send;

[ProtoContract]
public class SendSmsCommandResponse
{
    [ProtoMember(1)]
    public Guid SmsId { get; set; }
}
