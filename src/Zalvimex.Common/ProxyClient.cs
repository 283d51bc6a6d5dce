/*
 * Builds HTTP handlers, clients and proxies that route through an enforced proxy when the local
 * overrides supply one. Credentials are attached once both a login and a password have been set.
 * The proxy address is read only once, in the constructor. SetLogin and SetPassword take effect
 * only for handlers or proxies created after both are called, because each factory method reads
 * the fields at the moment it runs.
 */
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Common.Shared.Platform;


namespace Zalvimex.Common;

public class ProxyClient : IProxyClient
{
    private readonly ILogger<ProxyClient> _logger;
    private string? _authUser;
    private string? _authPassword;
    private Uri? _proxyUrl;

    public ProxyClient(ILogger<ProxyClient> logger, ILocalOverrides localOverrides)
    {
        _logger = logger;
        // An invalid address makes the Uri constructor throw; the error is logged and the client
        // carries on with no enforced proxy.
        try
        {
            var proxyUrl = localOverrides.EnforcedProxyUrl;
            if (!string.IsNullOrEmpty(proxyUrl))
            {
                _proxyUrl = new Uri(proxyUrl);
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Failed to gather the proxy settings {e}");
        }
    }

    public HttpMessageHandler CreateHttpClientHandler()
    {
        var handler = new HttpClientHandler();

        if (_proxyUrl != null)
        {
            handler.UseProxy = true;
            handler.Proxy = new WebProxy(_proxyUrl);
        }

        if (_authUser != null && _authPassword != null)
        {
            handler.UseProxy = true;

            // With credentials but no enforced address, the system proxy is used so the
            // credentials still have a proxy to attach to.
            if (handler.Proxy == null)
            {
                handler.Proxy = WebRequest.GetSystemWebProxy();
            }

            handler.Proxy.Credentials = new NetworkCredential(_authUser, _authPassword);
            handler.DefaultProxyCredentials = new NetworkCredential(_authUser, _authPassword);
        }

        return handler;
    }

    public HttpClient CreateHttpClientArgs()
    {
        return new HttpClient(CreateHttpClientHandler());
    }

    public IWebProxy? CreateWebProxy()
    {
        IWebProxy? proxy = null;
        if (_proxyUrl != null)
        {
            proxy = new WebProxy(_proxyUrl);
        }

        if (_authUser != null && _authPassword != null)
        {
            if (proxy == null)
            {
                proxy = WebRequest.GetSystemWebProxy();
            }

            proxy.Credentials = new NetworkCredential(_authUser, _authPassword);
        }

        return proxy;
    }

    public Uri? GetProxyUri(Uri? uri)
    {
        if (_proxyUrl != null)
        {
            return _proxyUrl;
        }

        // Without an enforced address, the system proxy settings decide which proxy applies to the
        // given destination.
        return WebRequest.GetSystemWebProxy().GetProxy(uri);
    }

    public void SetLogin(string user)
    {
        _authUser = user;
    }

    public void SetPassword(string password)
    {
        _authPassword = password;
    }
}
