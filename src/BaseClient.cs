/*
 * Provides the shared plumbing for gRPC clients of the notification service: one channel built
 * from the configured host, per-call credentials and cancellation, and translation of failures.
 * Derived clients create a code-first service on _grpcChannel, build a CallContext with
 * GetCallContext, and run the call inside ExecuteWithErrorHandlingAsync, which turns RpcException
 * into application exceptions. Disposing the client disposes the channel.
 */
using System.Net;
using System.Text;
using Weltetor.Wildcat.Shared.Exceptions;
using Weltetor.Wildcat.Shared.Services;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Client;

namespace Weltetor.Wildcat.Notification.Communication.Client;

public abstract class BaseClient : IDisposable
{
    private readonly ClientOptions _options;
    protected GrpcChannel _grpcChannel;
    private readonly Serilog.ILogger _logger;

    public BaseClient(IOptions<ClientOptions> options, Serilog.ILogger logger)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        _options = options.Value;
        // Set before the channel is created; the flag is static, so it applies to every gRPC
        // client in the process, not only this one.
        GrpcClientFactory.AllowUnencryptedHttp2 = true;
        _grpcChannel = GrpcChannel.ForAddress(_options.Host);
        _logger = logger;
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected CallContext GetCallContext(IXCorrelationIdProvider correlationIdProvider, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Basic credentials are "UserName:Password" in ASCII, Base64-encoded; for example "a:b"
        // becomes "YTpi".
        var authorizationValue = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{_options.UserName}:{_options.Password}"));
        var metadata = new Metadata
        {
            { "Authorization", $"Basic {authorizationValue}" }
        };

        // The correlation header is sent only when the provider has an id.
        if (correlationIdProvider.CorrelationId != null)
        {
            metadata.Add("X-Correlation-Id", correlationIdProvider.CorrelationId.ToString());
        }

        var timeoutTokenSource = new CancellationTokenSource();
        timeoutTokenSource.CancelAfter(timeout);

        // The call is cancelled when either the timeout elapses or the caller's token fires,
        // whichever comes first.
        var composedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
            timeoutTokenSource.Token,
            cancellationToken);

        var callOptions = new CallOptions(metadata, cancellationToken: composedCancellationTokenSource.Token);

        // The timeout makes sure the composed token fires; both sources are released then, so the
        // caller's token keeps no registration for this call.
        composedCancellationTokenSource.Token.Register(() =>
        {
            composedCancellationTokenSource.Dispose();
            timeoutTokenSource.Dispose();
        });

        return new CallContext(callOptions);
    }
    
    /// <summary>
    /// RpcException has its own catch, so exceptions thrown from HandleRpcException leave this
    /// method directly and are not logged by the general catch below.
    /// </summary>
    protected async Task<T> ExecuteWithErrorHandlingAsync<T>(Func<Task<T>> call)
    {
        try
        {
            return await call.Invoke();
        }
        catch (RpcException rpcException)
        {
            HandleRpcException(rpcException);

            // Reached only when the error carried no application exception trailer, after
            // HandleRpcException has logged it.
            throw new RequestException(HttpStatusCode.FailedDependency, rpcException.Message);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Error executing call");

            throw;
        }
    }

    /// <summary>
    /// Same error handling as the generic overload, for calls with no result.
    /// </summary>
    protected async Task ExecuteWithErrorHandlingAsync(Func<Task> call)
    {
        try
        {
            await call.Invoke();
        }
        catch (RpcException rpcException)
        {
            HandleRpcException(rpcException);

            throw new RequestException(HttpStatusCode.FailedDependency, rpcException.Message);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Error executing call");

            throw;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing) _grpcChannel?.Dispose();
    }
    
    /// <summary>
    /// Always throws when the "applicationexception" trailer exists, picking the exception type
    /// from the gRPC status code; without that trailer it only logs and returns.
    /// </summary>
    private void HandleRpcException(RpcException rpcException)
    {
        var applicationExceptionTrailer = rpcException.Trailers.FirstOrDefault(m => m.Key == "applicationexception");

        if (applicationExceptionTrailer != null)
        {
            var applicationException = JsonConvert.DeserializeObject<ExceptionModel>(applicationExceptionTrailer.Value);

            switch (rpcException.StatusCode)
            {
                case StatusCode.Cancelled:
                    throw new RequestException((HttpStatusCode)499, applicationException.Message);
                case StatusCode.InvalidArgument:
                    throw new BadRequestException(applicationException.ErrorCode, applicationException.Message, applicationException.AdditionalData);
                case StatusCode.Unauthenticated:
                    throw new UnauthorizedException(applicationException.Message);
                case StatusCode.NotFound:
                    throw new NotFoundException(applicationException.ErrorCode, applicationException.Message);
                case StatusCode.Unavailable:
                    throw new LockedException(applicationException.ObjectId, applicationException.ObjectType, applicationException.Timeout.Value);
                default:
                    throw new RequestException(HttpStatusCode.FailedDependency, applicationException.Message, applicationException);
            }
        }
        
        _logger.Error(rpcException, "Error executing call");
    }
}
