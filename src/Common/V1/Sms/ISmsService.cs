/*
 * The notification service's code-first gRPC contract for SMS.
 */
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using Weltetor.Wildcat.Notification.Communication.Common.V1.Sms.V0.Commands.Send;

namespace Weltetor.Wildcat.Notification.Communication.Common.V1.Sms;

[Service]
public interface ISmsService
{
    Task<SendSmsCommandResponse> SendSmsAsync(SendSmsCommand command, CallContext context = default);
}
