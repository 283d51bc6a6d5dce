using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Zalvimex.Authentication;

/// <summary>
/// What happened to the browser callback, as rendered on the local follow-up page.
/// </summary>
internal enum LoginCallbackStatus
{
    Success,
    Error,
    Expired
}

/// <summary>
/// A tiny kestrel host bound to <c>http://127.0.0.1:0</c>. Resolves the ephemeral loopback port before returning
/// from <see cref="StartAsync"/>, so <see cref="RedirectUri"/> is usable before the browser is launched.
/// </summary>
public sealed class LoopbackHttpListener : IAsyncDisposable
{
    public const string CallbackPath = "/login_callback";
    public static readonly TimeSpan LoginTimeout = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan DefaultOutcomeTimeout = TimeSpan.FromSeconds(30);

    /// <summary>How long the follow-up page stays answerable after the login ended; the listener disposes then.</summary>
    public static readonly TimeSpan ExpiredGracePeriod = TimeSpan.FromMinutes(30);

    /// <summary>
    /// How long graceful kestrel shutdown may take before open connections get forcibly closed.
    /// </summary>
    private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(2);

    private readonly TimeSpan _outcomeTimeout;
    /// <summary>
    /// Continuations run asynchronously so completing from a request thread never runs the waiting
    /// login inline on it.
    /// </summary>
    private readonly TaskCompletionSource<string> _callback = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Completed once by CompleteLogin; null means success, any other string is shown as the error.
    /// </summary>
    private readonly TaskCompletionSource<string?> _outcome = new(TaskCreationOptions.RunContinuationsAsynchronously);

    private WebApplication? _app;
    private volatile string? _expectedState;
    /// <summary>
    /// Volatile because request threads read these while the login thread sets them.
    /// </summary>
    private volatile bool _expired;

    public LoopbackHttpListener() : this(DefaultOutcomeTimeout)
    {
    }

    internal LoopbackHttpListener(TimeSpan outcomeTimeout) => _outcomeTimeout = outcomeTimeout;

    public string RedirectUri { get; private set; } = string.Empty;

    /// <summary>
    /// The OIDC <c>state</c> of the login currently in flight. Requests carrying that state are the login
    /// callback; once expired, other requests are answered with <see cref="LoginCallbackStatus.Expired"/>.
    /// </summary>
    public string ExpectedState
    {
        get => _expectedState;
        set => _expectedState = value;
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore().ConfigureKestrel(options => options.Listen(IPAddress.Loopback, 0));

        _app = builder.Build();
        _app.Run(HandleRequestAsync);

        await _app.StartAsync(cancellationToken);

        // the first bound address carries the ephemeral port.
        var addresses = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses;
        var port = new Uri(addresses.First()).Port;
        RedirectUri = $"http://127.0.0.1:{port}{CallbackPath}";
    }

    public Task<string> WaitForCallbackAsync(CancellationToken cancellationToken = default)
    {
        return WaitForCallbackAsync(LoginTimeout, cancellationToken);
    }

    /// <summary>
    /// Throws TimeoutException after the timeout; the callback task itself stays pending, so a
    /// later callback is still accepted.
    /// </summary>
    public Task<string> WaitForCallbackAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        // WaitAsync: a cancellation propagates OperationCanceledException to the waiting caller
        // instead of hanging until the timeout.
        return _callback.Task.WaitAsync(timeout, cancellationToken);
    }

    /// <summary>
    /// Notifies the login's outcome (null on success): the follow-up page shows success or the error.
    /// </summary>
    public void CompleteLogin(string error)
    {
        // TrySetResult: only the first outcome counts, later calls are ignored.
        _outcome.TrySetResult(error);
    }

    /// <summary>Stop answering with this login's page: later callbacks get the "expired" page until disposal.</summary>
    public void Expire()
    {
        _expired = true;
    }

    /// <summary>Expire the follow-up page, then release the port once the grace period lapsed.</summary>
    public void ExpireAndDisposeAfter(TimeSpan gracePeriod)
    {
        Expire();
        // Fire and forget: the caller is not held for the grace period, 30 minutes by default.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(gracePeriod);
                await DisposeAsync();
            }
            catch (Exception)
            {
                // Best effort: the host may already be gone on shutdown.
            }
        });
    }

    /// <summary>
    /// Answers the login callback with a small branded page. Other paths, methods or requests without a state
    /// get 404; once expired, requests that aren't the pending login's callback get the "expired" page.
    /// </summary>
    private async Task HandleRequestAsync(HttpContext context)
    {
        var query = context.Request.QueryString.Value;
        string? state = context.Request.Query["state"];

        // The query check rejects a bare callback path; state must be present to tell this login
        // from stray requests.
        if (!HttpMethods.IsGet(context.Request.Method) ||
            context.Request.Path != CallbackPath ||
            string.IsNullOrEmpty(query) ||
            string.IsNullOrEmpty(state))
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }

        var expectedState = _expectedState;
        var isThisLogin = expectedState is not null &&
                          string.Equals(state, expectedState, StringComparison.Ordinal);
        // After expiry the matching state still gets its own page if the callback already arrived,
        // e.g. a tab reload shows the real result instead of "expired".
        if (isThisLogin && (!_expired || _callback.Task.IsCompleted))
        {
            await AnswerThisLoginAsync(context, query);
            return;
        }

        // A non-matching state only gets the expired page after expiry; before that it is 404 so
        // it can't be confused with this login.
        if (_expired)
        {
            await WritePageAsync(context, LoginCallbackPage.Render(LoginCallbackStatus.Expired));
            return;
        }

        context.Response.StatusCode = StatusCodes.Status404NotFound;
    }

    private async Task AnswerThisLoginAsync(HttpContext context, string query)
    {
        // error_description is preferred for display; the bare error code is the fallback.
        string? keycloakError = context.Request.Query["error_description"];
        if (string.IsNullOrEmpty(keycloakError))
        {
            keycloakError = context.Request.Query["error"];
        }

        // hand the callback query to the waiting login before rendering the page.
        _callback.TrySetResult(query);

        // An identity server error needs no outcome wait; the page shows it at once.
        if (!string.IsNullOrEmpty(keycloakError))
        {
            await WritePageAsync(context, LoginCallbackPage.Render(LoginCallbackStatus.Error, keycloakError));
            return;
        }

        string? error;
        try
        {
            // Waits at most the outcome timeout, 30 seconds by default, for the login to report
            // success or failure.
            error = await _outcome.Task.WaitAsync(_outcomeTimeout, context.RequestAborted);
        }
        catch (TimeoutException)
        {
            // The literal "timeout" is shown as the error text on the page.
            error = "timeout";
        }
        catch (OperationCanceledException)
        {
            // the browser tab was closed before the outcome was known.
            return;
        }

        var page = error is null
            ? LoginCallbackPage.Render(LoginCallbackStatus.Success)
            : LoginCallbackPage.Render(LoginCallbackStatus.Error, error);
        await WritePageAsync(context, page);
    }

    private static async Task WritePageAsync(HttpContext context, string page)
    {
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.Headers.CacheControl = "no-store";
        // Closing the connection keeps no idle keep-alive socket from delaying shutdown.
        context.Response.Headers.Connection = "close";
        await context.Response.WriteAsync(page);
        await context.Response.CompleteAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // The exchange makes disposal idempotent and race-free: only the first caller stops the
        // host.
        var app = Interlocked.Exchange(ref _app, null);
        if (app is null)
        {
            return;
        }

        // Graceful stop gets 2 seconds before the token cancels and remaining connections are
        // aborted.
        using var graceful = new CancellationTokenSource(StopTimeout);
        try
        {
            await app.StopAsync(graceful.Token);
        }
        catch (OperationCanceledException)
        {
            // open connections: the host forcibly aborts them instead.
        }

        await app.DisposeAsync();
    }
}
