namespace BrowserLauncherHelper
{
    /// <summary>
    /// Carries identity provider cookies between the client and the browser; the library's caller
    /// hands it in through IBrowserMessageHandler.
    /// </summary>
    public interface IIDPCookieTransporter
    {
    }
}
