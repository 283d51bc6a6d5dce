/*
 * Contract for opening a URL, given as a string, inside the app.
 */
namespace Zalvimex.Services;

public interface IInAppBrowser
{
    public void Open(string url);
}
