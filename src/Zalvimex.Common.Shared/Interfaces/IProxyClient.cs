/*
 * Takes a login and password and creates HTTP handlers, clients, web proxies and per-URI proxy
 * addresses.
 */
using System.Net;

namespace Zalvimex.Common.Shared.Interfaces;

public interface IProxyClient
{
    void SetLogin(string user);

    void SetPassword(string password);

    HttpMessageHandler CreateHttpClientHandler();

    HttpClient CreateHttpClientArgs();

    IWebProxy CreateWebProxy();

    Uri GetProxyUri(Uri uri);
}
