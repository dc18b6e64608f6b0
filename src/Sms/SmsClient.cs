/*
 * Sends one SMS request to the remote service: SendSmsAsync packs its arguments into a
 * SendSmsCommand, creates a code-first ISmsService proxy over the inherited channel, and runs the
 * call through the base error handling with a five-second limit. Credentials, correlation id and
 * cancellation come from BaseClient.GetCallContext.
 */
using Weltetor.Wildcat.Notification.Communication.Common.V1.Sms;
using Weltetor.Wildcat.Notification.Communication.Common.V1.Sms.V0.Commands.Send;
using Weltetor.Wildcat.Shared.Enums;
using Weltetor.Wildcat.Shared.Services;
using Weltetor.Wildcat.Shared.ValueObjects;
using Microsoft.Extensions.Options;
using ProtoBuf.Grpc.Client;

namespace Weltetor.Wildcat.Notification.Communication.Client.Sms;

public interface ISmsClient
{
    Task<SendSmsCommandResponse> SendSmsAsync(Guid outletId, NotificationAggregateTypes aggregateType, Guid? aggregateId, Guid? customerId, TelephoneNumber telephoneNumber, string? messageBody, string? senderName, IXCorrelationIdProvider correlationIdProvider, CancellationToken cancellationToken);
}

public class SmsClient : BaseClient, ISmsClient
{
    private readonly TimeSpan _timeout;
        
    public SmsClient(IOptions<ClientOptions> options, Serilog.ILogger logger) : base(options, logger)
    {
        // Fixed per instance; combined in GetCallContext with the caller's token.
        _timeout = TimeSpan.FromSeconds(5);
    }
    
    public async Task<SendSmsCommandResponse> SendSmsAsync(Guid outletId, NotificationAggregateTypes aggregateType, Guid? aggregateId, Guid? customerId, TelephoneNumber telephoneNumber, string? messageBody, string? senderName, IXCorrelationIdProvider correlationIdProvider, CancellationToken cancellationToken)
    {
        var command = new SendSmsCommand(
            outletId,
            aggregateType,
            aggregateId,
            customerId,
            telephoneNumber,
            messageBody,
            senderName);

        // A new proxy is created for each send; all of them share the one channel owned by the
        // base class.
        var service = GrpcClientFactory.CreateGrpcService<ISmsService>(_grpcChannel);
            
        return await ExecuteWithErrorHandlingAsync(async () =>
        {
            // Failures surface as the application exceptions chosen by BaseClient, or as
            // RequestException with FailedDependency.
            return await service.SendSmsAsync(command, GetCallContext(correlationIdProvider, _timeout, cancellationToken));
        });
    }
}
