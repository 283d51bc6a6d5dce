// Stand-in for the OpenID Connect server (the identity provider the desktop signs in with):
// discovery, authorize (code flow, PKCE S256 required), token (code exchange and refresh with
// rotation), revocation, end session and keys. The user is the one named by
// --user; tokens are HS256 JWTs signed with a key kept in <data>/oidc/signing-key.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server;

public sealed class Oidc
{
    public const string ClientId = "zalvimex-desktop";

    private readonly ServerState _state;
    private readonly byte[] _key;
    private readonly ConcurrentDictionary<string, CodeGrant> _codes = new();
    private readonly object _refreshLock = new();

    private sealed record CodeGrant(string RedirectUri, string CodeChallenge, string? Nonce, string Scope, string User, DateTime Expires);

    /// <summary>A refresh token as kept in oidc/refresh-tokens.json.</summary>
    public sealed class RefreshGrant
    {
        public string User { get; set; } = "";
        public string Scope { get; set; } = "";
        public string SessionId { get; set; } = "";
        public DateTime Issued { get; set; }
        public bool Used { get; set; }
        public bool Revoked { get; set; }
    }

    public Oidc(ServerState state)
    {
        _state = state;
        var keyFile = state.Store.PathOf("oidc", "signing-key");
        if (!File.Exists(keyFile))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(keyFile)!);
            File.WriteAllBytes(keyFile, RandomNumberGenerator.GetBytes(32));
        }
        _key = File.ReadAllBytes(keyFile);
    }

    public static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}/oidc";

    public void Map(WebApplication app)
    {
        app.MapGet("/oidc/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = issuer + "/authorize",
                ["token_endpoint"] = issuer + "/token",
                ["revocation_endpoint"] = issuer + "/revoke",
                ["end_session_endpoint"] = issuer + "/logout",
                ["jwks_uri"] = issuer + "/keys",
                ["response_types_supported"] = new[] { "code" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "HS256" },
                ["token_endpoint_auth_methods_supported"] = new[] { "none" },
                ["scopes_supported"] = new[] { "openid", "profile", "email", "offline_access" },
            });
        });

        app.MapGet("/oidc/keys", () => Results.Json(new { keys = Array.Empty<object>() }));

        app.MapGet("/oidc/authorize", Authorize);
        app.MapPost("/oidc/token", Token);

        app.MapPost("/oidc/revoke", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            RefreshGrant? grant;
            lock (_refreshLock)
            {
                var grants = ReadGrants();
                if (grants.TryGetValue(form["token"].ToString(), out grant))
                {
                    grant.Revoked = true;
                    WriteGrants(grants);
                }
            }
            _state.Store.Append("oidc.jsonl", new { Event = "revoke", grant?.User, Time = DateTime.UtcNow });
            return Results.Ok();
        });

        app.MapGet("/oidc/logout", (HttpRequest request) =>
        {
            var hint = request.Query["id_token_hint"].ToString();
            // The hint is parsed without checking its signature, issuer or expiry, and serves only
            // to name the user in the log and on the page; under OpenID Connect RP-Initiated
            // Logout, a provider must first confirm that it issued the hint.
            var user = hint.Length > 0 ? ReadPayload(hint)?["preferred_username"]?.GetValue<string>() : null;
            _state.Store.Append("oidc.jsonl", new { Event = "end_session", User = user, Time = DateTime.UtcNow });
            var redirect = request.Query["post_logout_redirect_uri"].ToString();
            // Any http loopback address is accepted here, whereas RP-Initiated Logout accepts only
            // a post_logout_redirect_uri registered for the client. The request's state parameter
            // is not added to the redirect, although that specification has the provider pass it
            // back.
            return redirect.Length > 0 && IsLoopback(redirect)
                ? Results.Redirect(redirect)
                : Pages.Html("Signed out", $"{user ?? "The user"} is signed out.");
        });
    }

    private IResult Authorize(HttpRequest request)
    {
        var q = request.Query;
        var redirectUri = q["redirect_uri"].ToString();
        if (q["client_id"] != ClientId || !IsLoopback(redirectUri))
            return Results.BadRequest(new { error = "invalid_request", error_description = "unknown client_id or redirect_uri" });

        var state = q["state"].ToString();
        string Redirect(string parameters) =>
            redirectUri + (redirectUri.Contains('?') ? "&" : "?") + parameters + "&state=" + Uri.EscapeDataString(state);

        if (q["response_type"] != "code")
            return Results.Redirect(Redirect("error=unsupported_response_type"));
        if (q["code_challenge_method"] != "S256" || string.IsNullOrEmpty(q["code_challenge"]))
            return Results.Redirect(Redirect("error=invalid_request&error_description=PKCE%20S256%20required"));

        // An OpenID Connect provider must authenticate the end user at this endpoint, through a
        // sign-in page or an existing session. This stub shows nothing and asks for nothing. Each
        // request that passes the checks above is signed in as the --user name, or is denied when
        // RefuseSignIn is set.
        _state.Store.Append("oidc.jsonl", new { Event = "authorize", User = _state.User, Refused = _state.RefuseSignIn, Time = DateTime.UtcNow });
        if (_state.RefuseSignIn)
            return Results.Redirect(Redirect("error=access_denied&error_description=The%20user%20refused%20the%20sign-in"));

        var code = NewSecret();
        _codes[code] = new CodeGrant(redirectUri, q["code_challenge"]!, q["nonce"], q["scope"].ToString(), _state.User, DateTime.UtcNow.AddMinutes(2));
        return Results.Redirect(Redirect("code=" + code));
    }

    private async Task<IResult> Token(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        if (form["client_id"] != ClientId)
            return Error("invalid_client");

        switch (form["grant_type"].ToString())
        {
            case "authorization_code":
                if (!_codes.TryRemove(form["code"].ToString(), out var grant) || grant.Expires < DateTime.UtcNow
                    || grant.RedirectUri != form["redirect_uri"])
                    return Error("invalid_grant");
                var challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())));
                if (challenge != grant.CodeChallenge)
                    return Error("invalid_grant", "code_verifier does not match the code_challenge");
                _state.Store.Append("oidc.jsonl", new { Event = "token", User = grant.User, Time = DateTime.UtcNow });
                return Issue(request, grant.User, grant.Scope, NewSecret(), grant.Nonce);

            case "refresh_token":
                RefreshGrant? old;
                lock (_refreshLock)
                {
                    var grants = ReadGrants();
                    if (!grants.TryGetValue(form["refresh_token"].ToString(), out old) || old.Used || old.Revoked)
                    {
                        _state.Store.Append("oidc.jsonl", new { Event = "refresh_refused", Time = DateTime.UtcNow });
                        return Error("invalid_grant", "refresh token unknown, used or revoked");
                    }
                    old.Used = true;
                    WriteGrants(grants);
                }
                _state.Store.Append("oidc.jsonl", new { Event = "refresh", old.User, Time = DateTime.UtcNow });
                return Issue(request, old.User, old.Scope, old.SessionId, null);

            default:
                return Error("unsupported_grant_type");
        }
    }

    private IResult Issue(HttpRequest request, string user, string scope, string sessionId, string? nonce)
    {
        var issuer = Issuer(request);
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var sub = SubjectOf(user);
        var accessToken = Sign(new JsonObject
        {
            ["iss"] = issuer, ["sub"] = sub, ["azp"] = ClientId, ["typ"] = "Bearer", ["iat"] = now,
            ["exp"] = now + _state.AccessTokenSeconds, ["jti"] = NewSecret(), ["sid"] = sessionId,
            ["preferred_username"] = user, ["name"] = user, ["scope"] = scope,
        });
        var idPayload = new JsonObject
        {
            ["iss"] = issuer, ["sub"] = sub, ["aud"] = ClientId, ["azp"] = ClientId, ["iat"] = now,
            ["exp"] = now + _state.AccessTokenSeconds, ["sid"] = sessionId, ["preferred_username"] = user,
        };
        if (nonce != null)
            idPayload["nonce"] = nonce;
        var idToken = Sign(idPayload);
        var refreshToken = NewSecret();
        lock (_refreshLock)
        {
            var grants = ReadGrants();
            grants[refreshToken] = new RefreshGrant { User = user, Scope = scope, SessionId = sessionId, Issued = DateTime.UtcNow };
            WriteGrants(grants);
        }
        return Results.Json(new Dictionary<string, object>
        {
            ["access_token"] = accessToken,
            ["token_type"] = "Bearer",
            ["expires_in"] = _state.AccessTokenSeconds,
            ["refresh_token"] = refreshToken,
            ["id_token"] = idToken,
            ["scope"] = scope,
        });
    }

    /// <summary>Revokes every refresh token of the user (the operator ending the sessions).</summary>
    public int RevokeSessions(string user)
    {
        lock (_refreshLock)
        {
            var grants = ReadGrants();
            var revoked = 0;
            foreach (var grant in grants.Values.Where(g => g.User == user && !g.Revoked && !g.Used))
            {
                grant.Revoked = true;
                revoked++;
            }
            WriteGrants(grants);
            return revoked;
        }
    }

    /// <summary>The user of a valid access token issued here for this issuer, else null.</summary>
    public ClaimsPrincipal? Validate(string token, string issuer)
    {
        var parts = token.Split('.');
        if (parts.Length != 3)
            return null;
        var expected = HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
        byte[] signature;
        try { signature = Base64Url.DecodeFromChars(parts[2]); } catch (FormatException) { return null; }
        if (!CryptographicOperations.FixedTimeEquals(expected, signature))
            return null;
        var payload = ReadPayload(token);
        if (payload?["iss"]?.GetValue<string>() != issuer || payload["azp"]?.GetValue<string>() != ClientId
            || payload["exp"]?.GetValue<long>() <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            return null;
        var user = payload["preferred_username"]!.GetValue<string>();
        return new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, user), new Claim("sub", payload["sub"]!.GetValue<string>())], "Bearer"));
    }

    private string Sign(JsonObject payload)
    {
        var header = Base64Url.EncodeToString("""{"alg":"HS256","typ":"JWT"}"""u8);
        var body = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        var signature = Base64Url.EncodeToString(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes(header + "." + body)));
        return header + "." + body + "." + signature;
    }

    private static JsonNode? ReadPayload(string token)
    {
        try { return JsonNode.Parse(Base64Url.DecodeFromChars(token.Split('.')[1])); }
        catch (Exception) { return null; }
    }

    private Dictionary<string, RefreshGrant> ReadGrants() =>
        _state.Store.Read<Dictionary<string, RefreshGrant>>("oidc/refresh-tokens.json") ?? new();

    private void WriteGrants(Dictionary<string, RefreshGrant> grants) => _state.Store.Write("oidc/refresh-tokens.json", grants);

    private static IResult Error(string error, string? description = null) =>
        Results.Json(new { error, error_description = description }, statusCode: 400);

    private static string NewSecret() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    /// <summary>A stable subject id per user name.</summary>
    private static string SubjectOf(string user) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(user))).ToString();

    private static bool IsLoopback(string uri) =>
        Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && parsed.Scheme == "http" && parsed.IsLoopback;
}
