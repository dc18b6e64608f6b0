/*
 * The library's example: sends one SMS through SmsClient and prints the id that the service gave
 * it, or the exception's type and message.
 * Usage: dotnet run --project example -- HOST USERNAME PASSWORD NUMBER TEXT
 */
using Microsoft.Extensions.Options;
using Serilog;
using Weltetor.Wildcat.Notification.Communication.Client;
using Weltetor.Wildcat.Notification.Communication.Client.Sms;
using Weltetor.Wildcat.Shared.Enums;
using Weltetor.Wildcat.Shared.Services;
using Weltetor.Wildcat.Shared.ValueObjects;

var options = Options.Create(new ClientOptions { Host = args[0], UserName = args[1], Password = args[2] });
var logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

using var client = new SmsClient(options, logger);
try
{
    var response = await client.SendSmsAsync(Guid.NewGuid(), NotificationAggregateTypes.Customer, null, Guid.NewGuid(), new TelephoneNumber(args[3]), args[4], "Example", new CorrelationIdProvider(), CancellationToken.None);
    Console.WriteLine($"Sent SMS {response.SmsId}");
}
catch (Exception exception)
{
    Console.WriteLine($"{exception.GetType().Name}: {exception.Message}");
}

class CorrelationIdProvider : IXCorrelationIdProvider
{
    public Guid? CorrelationId { get; } = Guid.NewGuid();
}
