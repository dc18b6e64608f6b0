using System.Net;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog.Core;
using SmsStandIn;
using Weltetor.Wildcat.Notification.Communication.Client;
using Weltetor.Wildcat.Notification.Communication.Client.Sms;
using Weltetor.Wildcat.Notification.Communication.Common.V1.Sms.V0.Commands.Send;
using Weltetor.Wildcat.Shared.Enums;
using Weltetor.Wildcat.Shared.Exceptions;
using Weltetor.Wildcat.Shared.Services;
using Weltetor.Wildcat.Shared.ValueObjects;
using Xunit;

namespace Weltetor.Wildcat.Notification.Communication.Client.Tests;

public class SmsClientTests : IAsyncLifetime
{
    private WebApplication _standIn = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port, and after StartAsync the host's Urls gives the
        // address it bound, which CreateClient uses.
        _standIn = SmsStandIn.Program.Build(["--urls", "http://127.0.0.1:0"]);
        await _standIn.StartAsync();
    }

    public async Task DisposeAsync() => await _standIn.DisposeAsync();

    private SmsService StandInService => _standIn.Services.GetRequiredService<SmsService>();

    private SmsClient CreateClient(string? password = null) => new(Options.Create(new ClientOptions
    {
        Host = _standIn.Urls.Single(),
        UserName = _standIn.Configuration["Sms:UserName"]!,
        Password = password ?? _standIn.Configuration["Sms:Password"]!
    }), Logger.None);

    /// <summary>
    /// A null correlationId gives a provider with no id, so BaseClient sends no X-Correlation-Id
    /// header.
    /// </summary>
    private static Task<SendSmsCommandResponse> Send(SmsClient client, string text, Guid? correlationId, CancellationToken cancellationToken = default) =>
        client.SendSmsAsync(Guid.NewGuid(), NotificationAggregateTypes.Customer, null, Guid.NewGuid(), new TelephoneNumber("+491701234567"), text, "Shop", new CorrelationIdProvider(correlationId), cancellationToken);

    [Fact]
    public async Task SendSms_ReachesTheServiceWithItsCorrelationId()
    {
        using var client = CreateClient();
        var correlationId = Guid.NewGuid();

        var response = await Send(client, "Your table is ready", correlationId);
        // Sent is a queue, so index 0 is the first call; the second call shows that an absent
        // header is stored as null.
        await Send(client, "No correlation", null);

        var sent = StandInService.Sent.ToArray();
        Assert.Equal(response.SmsId, sent[0].Id);
        Assert.Equal(("+491701234567", "Your table is ready", "Shop", correlationId.ToString()),
            (sent[0].Command.TelephoneNumber!.Value, sent[0].Command.MessageBody, sent[0].Command.SenderName, sent[0].CorrelationId));
        Assert.Null(sent[1].CorrelationId);
    }

    [Fact]
    public async Task SendSms_WithWrongPassword_ThrowsUnauthorizedException()
    {
        using var client = CreateClient("wrong");

        await Assert.ThrowsAsync<UnauthorizedException>(() => Send(client, "text", null));
    }

    [Fact]
    public async Task SendSms_WithEmptyText_ThrowsBadRequestExceptionWithTheServiceErrorCode()
    {
        using var client = CreateClient();

        // Empty text passes the number check but fails the body check, so the trailer carries
        // EmptyMessageBody and arrives as the BadRequestException's ErrorCode.
        var exception = await Assert.ThrowsAsync<BadRequestException>(() => Send(client, "", null));

        Assert.Equal(SmsService.EmptyMessageBody, exception.ErrorCode);
    }

    [Fact]
    public async Task SendSms_WithCancelledToken_IsCancelled()
    {
        using var client = CreateClient();

        // protobuf-net.Grpc checks the call's token before it waits for the answer, so a token that
        // is cancelled already surfaces as OperationCanceledException, which BaseClient rethrows.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Send(client, "text", null, new CancellationToken(true)));

        // An empty queue shows that the cancelled call never reached the service.
        Assert.Empty(StandInService.Sent);
    }

    [Fact]
    public async Task SendSms_AfterDispose_ThrowsObjectDisposedException()
    {
        var client = CreateClient();
        // Dispose releases the channel, and the general catch in BaseClient rethrows the resulting
        // failure unchanged.
        client.Dispose();

        await Assert.ThrowsAsync<ObjectDisposedException>(() => Send(client, "text", null));
    }

    /// <summary>
    /// One shared random Guid, so equal values in a check prove that the trailer's content was
    /// carried through.
    /// </summary>
    private static readonly Guid Code = Guid.NewGuid();
    /// <summary>
    /// A single instance, so Assert.Same can prove that the non-gRPC exception is rethrown as is
    /// and not wrapped.
    /// </summary>
    private static readonly Exception NotRpc = new InvalidOperationException("not gRPC");

    /// <summary>
    /// A null model leaves the trailers empty, which takes the path where HandleRpcException only
    /// logs and the caller throws FailedDependency.
    /// </summary>
    private static RpcException Rpc(StatusCode statusCode, ExceptionModel? model) => new(new Status(statusCode, "failed"),
        model == null ? new Metadata() : new Metadata { { "applicationexception", JsonConvert.SerializeObject(model) } });

    private static void AssertFailedDependency(Exception exception) =>
        Assert.Equal(HttpStatusCode.FailedDependency, Assert.IsType<RequestException>(exception).StatusCode);

    /// <summary>
    /// The rows cover Cancelled to 499, NotFound to NotFoundException, Unavailable to
    /// LockedException, Internal with a trailer to the default branch, NotFound without a trailer
    /// to the FailedDependency fallback, and a non-gRPC exception passed through.
    /// </summary>
    public static TheoryData<Exception, Action<Exception>> Failures => new()
    {
        { Rpc(StatusCode.Cancelled, new ExceptionModel { Message = "gone" }), e => Assert.Equal((HttpStatusCode)499, Assert.IsType<RequestException>(e).StatusCode) },
        { Rpc(StatusCode.NotFound, new ExceptionModel { ErrorCode = Code }), e => Assert.Equal(Code, Assert.IsType<NotFoundException>(e).ErrorCode) },
        { Rpc(StatusCode.Unavailable, new ExceptionModel { ObjectId = Code, ObjectType = typeof(SendSmsCommand), Timeout = TimeSpan.FromSeconds(3) }), e =>
            {
                var locked = Assert.IsType<LockedException>(e);
                Assert.Equal((Code, typeof(SendSmsCommand), TimeSpan.FromSeconds(3)), (locked.ObjectId, locked.ObjectType, locked.Timeout));
            } },
        { Rpc(StatusCode.Internal, new ExceptionModel { Message = "boom" }), AssertFailedDependency },
        { Rpc(StatusCode.NotFound, null), AssertFailedDependency },
        { NotRpc, e => Assert.Same(NotRpc, e) }
    };

    [Theory]
    [MemberData(nameof(Failures))]
    public async Task FailedCall_IsMappedByBothOverloads(Exception thrown, Action<Exception> check)
    {
        // The channel's address is never contacted, because each delegate throws before any call
        // is made.
        using var client = new FailingClient(thrown);

        // Both overloads run the same check, so their catch blocks must map every row alike.
        check(await Assert.ThrowsAnyAsync<Exception>(client.CallWithResult));
        check(await Assert.ThrowsAnyAsync<Exception>(client.CallWithoutResult));
    }

    private record CorrelationIdProvider(Guid? CorrelationId) : IXCorrelationIdProvider;

    private class FailingClient(Exception thrown)
        : BaseClient(Options.Create(new ClientOptions { Host = "http://127.0.0.1:1" }), Logger.None)
    {
        // The delegate throws when it is invoked, and because that happens inside the try of
        // ExecuteWithErrorHandlingAsync, the catches still handle it.
        public Task<int> CallWithResult() => ExecuteWithErrorHandlingAsync<int>(() => throw thrown);
        public Task CallWithoutResult() => ExecuteWithErrorHandlingAsync(() => throw thrown);
    }
}
