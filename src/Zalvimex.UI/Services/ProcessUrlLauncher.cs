/*
 * Opens a URL through the operating system shell, which picks the default handler.
 */
namespace Zalvimex.Services;

public class ProcessUrlLauncher : IUrlLauncher
{
    public void Open(string url)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
    }
}
