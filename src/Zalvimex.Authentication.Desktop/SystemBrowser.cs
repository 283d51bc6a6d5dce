using System.Diagnostics;
using Duende.IdentityModel.OidcClient.Browser;

namespace Zalvimex.Authentication;

/// <summary>
/// Opens the system default browser; used where no callback is awaited, such as logout.
/// </summary>
public class SystemBrowser : IBrowser
{
    public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        try
        {
            // UseShellExecute hands the URL to the OS default handler instead of running it as a
            // program.
            OpenBrowser(options.StartUrl);

            // The response is a fixed marker; no redirect is awaited, so success only means the
            // browser was launched.
            return Task.FromResult(new BrowserResult
            {
                Response = "LOGOUT", ResultType = BrowserResultType.Success
            });
        }
        catch (Exception e)
        {
            // A launch failure is reported as a user cancel carrying the exception message rather
            // than thrown.
            return Task.FromResult(new BrowserResult
            {
                Error = e.Message, ResultType = BrowserResultType.UserCancel
            });
        }
    }

    /// <summary>Opens the system default browser on <paramref name="url"/>.</summary>
    public static void OpenBrowser(string url)
    {
        Process.Start(new ProcessStartInfo(url)
        {
            UseShellExecute = true
        });
    }
}
