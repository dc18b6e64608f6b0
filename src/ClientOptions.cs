/*
 * Settings for the channel address and Basic authentication credentials.
 */
namespace Weltetor.Wildcat.Notification.Communication.Client;

public class ClientOptions
{
    public string Host { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
}
