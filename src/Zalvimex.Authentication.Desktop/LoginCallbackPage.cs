using System.Globalization;
using System.Net;
using System.Reflection;
using Zalvimex.Common.Shared.Cultures;

namespace Zalvimex.Authentication;

/// <summary>
/// The branded page shown in the browser tab after the Keycloak redirect, following the desktop's current
/// localization.
/// </summary>
internal static class LoginCallbackPage
{
    /// <summary>
    /// The resource name is the default namespace plus folder and file name; renaming or moving the
    /// file breaks the lookup at first render.
    /// </summary>
    private const string TemplateResourceName = "Zalvimex.Authentication.Resources.LoginCallback.html";
    private const string LogoResourceName = "Zalvimex.Authentication.Resources.zalvimex_logo.png";

    /// <summary>
    /// The embedded logo as a <c>data:</c> URI inlined into the template, since the page must stay a single string.
    /// </summary>
    private static readonly Lazy<string> Logo = new(() => ReadResource(LogoResourceName, stream =>
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return "data:image/png;base64," + Convert.ToBase64String(memory.ToArray());
    }));

    /// <summary>The template has the same lifetime as the app; read the embedded resource once.</summary>
    private static readonly Lazy<string> Template = new(() => ReadResource(
        TemplateResourceName, stream =>
        {
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }));

    public static string Render(LoginCallbackStatus status, string? error = null)
    {
        // An unknown status falls through to the expired page, so a new enum value shows "expired"
        // until handled here.
        var (title, message) = status switch
        {
            LoginCallbackStatus.Success => (Resources.Login_callback_success, Resources.Login_callback_close_tab),
            LoginCallbackStatus.Error => (string.Format(Resources.Login_callback_error, error),
                Resources.Login_callback_close_tab),
            _ => (Resources.Login_callback_expired, Resources.Login_callback_expired_retry)
        };

        // The html attribute echoes the desktop's culture; Resources.Culture falls back to the UI culture.
        return Template.Value
            .Replace("{{lang}}", (Resources.Culture ?? CultureInfo.CurrentUICulture).TwoLetterISOLanguageName)
            .Replace("{{status}}", status.ToString().ToLowerInvariant())
            .Replace("{{logo}}", Logo.Value)
            .Replace("{{message}}", WebUtility.HtmlEncode(message))
            .Replace("{{title}}", WebUtility.HtmlEncode(title));
    }

    /// <summary>
    /// Throws if the resource is missing, and the Lazy caches that exception, so every later render
    /// throws too.
    /// </summary>
    private static T ReadResource<T>(string name, Func<Stream, T> read)
    {
        using var stream = typeof(LoginCallbackPage).Assembly.GetManifestResourceStream(name)
                           ?? throw new InvalidOperationException($"Embedded resource '{name}' not found");
        return read(stream);
    }
}
