/*
 * Wraps HTTP calls for derived services so that every outcome comes back as a GenericCallResult
 * rather than an exception. The verb helpers all funnel into the delegate-taking SendAsync. That
 * method creates a client from the proxy client, fetches a bearer token when the call must be
 * authenticated, builds the request and sends it. Each outcome, whether real or built from a
 * caught exception, then passes through HandleReceivedPayload, which records status and reason
 * phrase, keeps the body as bytes or text, and deserializes only a successful answer.
 * Deserialization defaults to case-insensitive System.Text.Json and can be replaced by overriding
 * InternalDeserializeObject or by passing a delegate.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Common.Shared.Exceptions;
using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Services.Shared.Constants;
using Zalvimex.Services.Shared.Models.BaseService;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace Zalvimex.Services.Services;

/// <summary>
/// The constructor is protected, so only subclasses can create instances; they share the proxy
/// client, logger and token manager given here.
/// </summary>
public class BaseService
{
    protected readonly IProxyClient _proxyClient;

    protected ILogger Logger { get; }
    protected ITokensManager TokensManager { get; }

    protected BaseService(IProxyClient proxyClient, ILogger logger, ITokensManager tokensManager)
    {
        _proxyClient = proxyClient;
        Logger = logger;
        TokensManager = tokensManager;
    }    

    protected Uri CreateUri(string baseAbsolute, string relativePath)
    {
        return new Uri(baseAbsolute + "/" + relativePath.TrimStart('/'));
    }

    /// <summary>
    /// Delete, patch and put always send a bearer token; only the get and post helpers let the
    /// caller turn authentication off.
    /// </summary>
    protected async Task<GenericCallResult<T>> DeleteAsync<T>(Uri uri) where T : new()
    {
        return await SendAsync<T>(HttpMethod.Delete, uri, null, true);
    }

    protected async Task<GenericCallResult<T>> GetAsync<T>(Uri uri, bool mustBeAuthenticated = true) where T : new()
    {
        return await SendAsync<T>(HttpMethod.Get, uri, null, mustBeAuthenticated);
    }

    protected async Task<GenericCallResult<T>> PatchAsync<T>(Uri uri, HttpContent? payload) where T : new()
    {
        return await SendAsync<T>(HttpMethod.Patch, uri, payload, true);
    }

    protected async Task<GenericCallResult<T>> PostAsync<T>(Uri uri, HttpContent? payload, bool mustBeAuthenticated = true) where T : new()
    {
        return await SendAsync<T>(HttpMethod.Post, uri, payload, mustBeAuthenticated);
    }

    protected async Task<GenericCallResult<T>> PutAsync<T>(Uri uri, HttpContent payload) where T : new()
    {
        return await SendAsync<T>(HttpMethod.Put, uri, payload, true);
    }

    /// <summary>
    /// Default implementation using System.Text.Json.
    /// Subclasses can override for custom behavior.
    /// </summary>
    protected virtual T? InternalDeserializeObject<T>(string jsonData)
    {
        // A new options object is built on each call, and property names match regardless of case,
        // so a JSON key "userName" fills a property UserName.
        return JsonSerializer.Deserialize<T>(jsonData, new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true,
        });
    }

    protected async Task<GenericCallResult<T>> SendAsync<T>(HttpMethod method, Uri uri, HttpContent? payload, bool mustBeAuthenticated = true) where T : new()
    {
        // Passing the virtual method as the delegate means a subclass override of
        // InternalDeserializeObject applies to every helper above.
        return await SendAsync<T>(method, uri, payload, InternalDeserializeObject<T>, mustBeAuthenticated);
    }

    /// <summary>
    /// Never throws for send failures. A network error becomes 503 and any other exception, such as
    /// a session that can no longer be refreshed, becomes 500, with the message as the body, so
    /// callers check the result rather than catch.
    /// </summary>
    protected virtual async Task<GenericCallResult<T>> SendAsync<T>(HttpMethod method, Uri uri, HttpContent? payload, DeserializeObject<T> deserializer, bool mustBeAuthenticated = true) where T : new()
    {
        GenericCallResult<T> result = new GenericCallResult<T>();

        using HttpClient client = _proxyClient.CreateHttpClientArgs();

        // Declared outside the try so the success path after the catch blocks can use it; both
        // catch blocks return, so it is set whenever that path runs.
        HttpResponseMessage? response = null;

        try
        {
            // The token is fetched inside the try, so failing to obtain one yields a 500 result
            // rather than an exception; an empty token leaves the request without an Authorization
            // header.
            string token = string.Empty;
            if (mustBeAuthenticated)
                token = await TokensManager.GetAccessTokenAsync();

            using HttpRequestMessage message = GenerateMessageToSend(method, uri, token, payload);

            response = await client.SendAsync(message);

            result.JSONResult = await response.Content.ReadAsStringAsync();
        }
        catch (HttpRequestException ex)
        {
            // DNS failure, connection refused, etc. — no response available.
            HttpResponseMessage errResponse = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
            {
                Content = new StringContent("Service unavailable: " + ex.Message),
            };
            result.ResponseStatus.Exception = ex;
            // The synthetic error response goes through the same path, so the exception text ends
            // up in JSONResult; only a successful answer is deserialized.
            HandleReceivedPayload(deserializer, errResponse, result);
            return result;
        }
        catch (Exception ex)
        {
            // Catch-all (e.g. unexpected runtime/serializer errors).
            HttpResponseMessage errResponse = new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                Content = new StringContent(ex.Message),
            };
            result.ResponseStatus.Exception = ex;
            HandleReceivedPayload(deserializer, errResponse, result);
            return result;
        }

        // Reached whenever the send completed at transport level, whatever the HTTP status, so a
        // server 404 or 500 is recorded here rather than in the catch blocks.
        HandleReceivedPayload(deserializer, response, result);
        response.Dispose();
        return result;
    }

    private void HandleReceivedPayload<T>(DeserializeObject<T> deserializer, HttpResponseMessage response, GenericCallResult<T> result) where T : new()
    {
        result.ResponseStatus.ResponseCode = response.StatusCode;
        result.ResponseStatus.ResponseReasonPhrase = response.ReasonPhrase;
        // Marking 407 with this exception lets callers such as the connection watcher tell a proxy
        // login demand apart from other failures.
        if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            result.ResponseStatus.Exception = new ProxyAuthenticationRequiredException();

        if (result.IsRawByteArrayDataExpected())
        {
            // The method is synchronous, so it blocks on the read through Result.
            result.RawData = response.Content.ReadAsByteArrayAsync().Result;
        }
        else
        {
            result.JSONResult = response.Content.ReadAsStringAsync().Result;
        }

        // 204 responses are skipped because an empty body would not deserialize; data keeps its
        // default, as it does for a failed call. A body that does not deserialize, such as an HTML
        // page, makes the call a failure.
        if (result.HasDeserializationExpected() && result.ResponseStatus.IsSuccess() && response.StatusCode != HttpStatusCode.NoContent)
        {
            try
            {
                // An exception thrown by the deserializer is stored on the status instead of
                // propagating, so data keeps its default value.
                result.data = deserializer(result.JSONResult);
            }
            catch (Exception ex)
            {
                result.ResponseStatus.Exception = ex;
            }
        }
    }

    private HttpRequestMessage GenerateMessageToSend(HttpMethod method, Uri uri, string token, HttpContent? payload)
    {
        HttpRequestMessage requestMessage = new HttpRequestMessage()
        {
            Method = method,
            RequestUri = uri,
            Content = payload,
        };

        // Only a non-empty token adds the header, sent under the scheme held in
        // HttpHeadersConstant.BearerHeaderConst.
        if (!string.IsNullOrEmpty(token))
        {
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(HttpHeadersConstant.BearerHeaderConst, token);
        }

        return requestMessage;
    }

    /// <summary>
    /// Covariant in T, so a deserializer returning a more derived type can be used where one for a
    /// base type is expected.
    /// </summary>
    public delegate T DeserializeObject<out T>(string jsonData);
}
