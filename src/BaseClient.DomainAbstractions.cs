/*
 * Provides a base for gRPC clients built on protobuf-net: it opens one channel to the configured
 * host, builds per-call contexts that carry Basic credentials, an optional correlation id and a
 * timeout, and wraps calls so server failures become domain exceptions. Derived clients use the
 * protected channel, pass a context from GetCallContext into calls run inside
 * ExecuteWithErrorHandlingAsync, and dispose the client to release the channel.
 */
using System.Net;
using System.Text;
using Weltetor.Wildcat.Domain.Abstractions.Exceptions;
using Weltetor.Wildcat.Domain.Abstractions.Services;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Client;
using Serilog;

namespace Weltetor.Wildcat.Notification.Communication.Client;

public abstract class BaseClient : IDisposable
{
    protected GrpcChannel _grpcChannel;
    private readonly ClientOptions _options;
    private readonly ILogger _logger;

    public BaseClient(
        IOptions<ClientOptions> options,
        ILogger logger)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        _options = options.Value;

        // This is a static flag, so it affects every protobuf-net gRPC client in the process, not
        // only this one, and it lets an http host be used.
        GrpcClientFactory.AllowUnencryptedHttp2 = true;
        _grpcChannel = GrpcChannel.ForAddress(_options.Host);
        _logger = logger;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected CallContext GetCallContext(
        IXCorrelationIdProvider correlationIdProvider,
        TimeSpan timeout,
        CancellationToken cancellationToken)
    {
        // Basic credentials are the ASCII bytes of "user:password" in Base64, so user "a" with
        // password "b" becomes "YTpi".
        var authorizationValue = Convert.ToBase64String(
            Encoding.ASCII.GetBytes($"{_options.UserName}:{_options.Password}"));
        var metadata = new Metadata
        {
            { "Authorization", $"Basic {authorizationValue}" }
        };

        if (correlationIdProvider.CorrelationId.HasValue)
        {
            metadata.Add("X-Correlation-Id", correlationIdProvider.CorrelationId.ToString()!);
        }

        // The timeout starts when the context is built, not when the call starts. The linked token
        // cancels when either the timeout or the caller's token fires.
        var timeoutTokenSource = new CancellationTokenSource();
        timeoutTokenSource.CancelAfter(timeout);
        var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutTokenSource.Token, cancellationToken);
        var options = new CallOptions(metadata, cancellationToken: cancellationTokenSource.Token);
        // Both sources are released once the timeout or the caller's token fires.
        cancellationTokenSource.Token.Register(() =>
        {
            cancellationTokenSource.Dispose();
            timeoutTokenSource.Dispose();
        });
        return new CallContext(options);
    }

    protected async Task<T> ExecuteWithErrorHandlingAsync<T>(Func<Task<T>> call)
    {
        try
        {
            return await call();
        }
        catch (RpcException rpcException)
        {
            // When a trailer is present, HandleRpcException throws a mapped exception. An
            // exception thrown inside a catch clause is not caught by the sibling catch below, so
            // mapped exceptions are not logged here. Without a trailer, the method only logs, and
            // the generic FailedDependency exception below is thrown.
            HandleRpcException(rpcException);
            
            throw new RequestException(HttpStatusCode.FailedDependency, rpcException.Message);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Error executing call");
            // Non-RPC failures are logged and rethrown with their original stack trace.
            throw;
        }
    }

    protected async Task ExecuteWithErrorHandlingAsync(Func<Task> call)
    {
        try
        {
            await call();
        }
        catch (RpcException rpcException)
        {
            // Same flow as the generic overload: a mapped exception if a trailer is present,
            // otherwise this FailedDependency exception.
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
        if (disposing)
        {
            _grpcChannel?.Dispose();
        }
    }

    /// <summary>
    /// Maps the gRPC status to a domain exception using the JSON model the server placed in the
    /// "applicationexception" trailer.
    /// </summary>
    private void HandleRpcException(RpcException rpcException)
    {
        var trailerMetadata = rpcException.Trailers.FirstOrDefault(m => m.Key == "applicationexception");
        if (trailerMetadata != null)
        {
            var exceptionObject = JsonConvert.DeserializeObject<ExceptionModel>(trailerMetadata.Value);
            switch (rpcException.StatusCode)
            {
                case StatusCode.Cancelled:
                    throw new RequestException((HttpStatusCode)499, exceptionObject!.Message);
                case StatusCode.InvalidArgument:
                    throw new BadRequestException(exceptionObject!.ErrorCode, exceptionObject.Message, exceptionObject.AdditionalData);
                case StatusCode.Unauthenticated:
                    throw new UnauthorizedException(exceptionObject!.Message);
                case StatusCode.NotFound:
                    throw new NotFoundException(exceptionObject!.ErrorCode, exceptionObject.Message);
                case StatusCode.Unavailable:
                    // For Unavailable, the trailer JSON must carry ObjectId, ObjectType and
                    // Timeout; a missing Timeout throws here instead.
                    throw new LockedException(exceptionObject!.ObjectId!, exceptionObject.ObjectType!, exceptionObject.Timeout!.Value);
                default:
                    throw new RequestException(HttpStatusCode.FailedDependency, exceptionObject!.Message, exceptionObject);
            }
        }
        
        // Reached only without the trailer; the caller then throws the generic exception.
        _logger.Error(rpcException, "Error executing call");
    }
}
