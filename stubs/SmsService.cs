/*
 * Stand-in for the notification service's SMS endpoint: checks the Basic credentials against the
 * "Sms" settings, refuses a command with no number or text the way the client expects (status and
 * "applicationexception" trailer), and otherwise keeps the SMS and prints one line for it.
 */
using System.Collections.Concurrent;
using System.Text;
using Grpc.Core;
using Newtonsoft.Json;
using ProtoBuf.Grpc;
using Weltetor.Wildcat.Notification.Communication.Client;
using Weltetor.Wildcat.Notification.Communication.Common.V1.Sms;
using Weltetor.Wildcat.Notification.Communication.Common.V1.Sms.V0.Commands.Send;

namespace SmsStandIn;

public record SentSms(Guid Id, SendSmsCommand Command, string? CorrelationId);

public class SmsService(IConfiguration configuration) : ISmsService
{
    public static readonly Guid MissingTelephoneNumber = new("5b1f0c53-0d6e-4a8e-9a51-2f1d6c0e7a01");
    public static readonly Guid EmptyMessageBody = new("5b1f0c53-0d6e-4a8e-9a51-2f1d6c0e7a02");

    public ConcurrentQueue<SentSms> Sent { get; } = new();

    public Task<SendSmsCommandResponse> SendSmsAsync(SendSmsCommand command, CallContext context = default)
    {
        var headers = context.RequestHeaders!;
        var credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{configuration["Sms:UserName"]}:{configuration["Sms:Password"]}"));
        if (headers.GetValue("authorization") != $"Basic {credentials}")
        {
            throw Refuse(StatusCode.Unauthenticated, Guid.Empty, "Wrong user name or password");
        }

        if (string.IsNullOrEmpty(command.TelephoneNumber?.Value))
        {
            throw Refuse(StatusCode.InvalidArgument, MissingTelephoneNumber, "The telephone number is missing");
        }

        if (string.IsNullOrEmpty(command.MessageBody))
        {
            throw Refuse(StatusCode.InvalidArgument, EmptyMessageBody, "The message text is empty");
        }

        var sms = new SentSms(Guid.NewGuid(), command, headers.GetValue("x-correlation-id"));
        Sent.Enqueue(sms);
        Console.WriteLine($"SMS {sms.Id} to {command.TelephoneNumber} from {command.SenderName}: \"{command.MessageBody}\" (outlet {command.OutletId}, correlation id {sms.CorrelationId ?? "none"})");

        return Task.FromResult(new SendSmsCommandResponse { SmsId = sms.Id });
    }

    private static RpcException Refuse(StatusCode statusCode, Guid errorCode, string message)
    {
        var model = new ExceptionModel { ErrorCode = errorCode, Message = message };
        return new RpcException(new Status(statusCode, message), new Metadata { { "applicationexception", JsonConvert.SerializeObject(model) } });
    }
}
