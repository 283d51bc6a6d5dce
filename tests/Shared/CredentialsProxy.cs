// Test helper: an HTTP proxy on a free loopback port that answers 407 Proxy Authentication
// Required, or 200 to a request carrying the credentials it was given.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zalvimex.Tests.Shared;

public sealed class CredentialsProxy : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    /// <param name="credentials">"user:password" it accepts; none when null</param>
    public CredentialsProxy(string? credentials = null)
    {
        _listener.Start();
        var accepted = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(credentials ?? ""));
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await _listener.AcceptTcpClientAsync();
                using var stream = client.GetStream();
                var buffer = new byte[4096];
                var request = Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer));
                await stream.WriteAsync(Encoding.ASCII.GetBytes(credentials != null && request.Contains(accepted + "\r\n")
                    ? "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                    : "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            }
        });
    }

    public string Url => $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";

    public void Dispose() => _listener.Stop();
}
