/*
 * Stand-in for the remote notification service, which can't be had here: it hosts the SMS endpoint
 * (ISmsService, code-first gRPC) over plain HTTP/2 on the loopback address given with --urls.
 */
using Microsoft.AspNetCore.Server.Kestrel.Core;
using ProtoBuf.Grpc.Server;

namespace SmsStandIn;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureEndpointDefaults(endpoint => endpoint.Protocols = HttpProtocols.Http2));
        builder.Services.AddCodeFirstGrpc();
        builder.Services.AddSingleton<SmsService>();
        var app = builder.Build();
        app.MapGrpcService<SmsService>();
        return app;
    }
}
