/*
 * Records the outcome of a service call: a ServiceCallStatus holding the action, exception, HTTP
 * code and reason phrase, plus the response as JSON text or raw bytes. Success means no exception
 * and a 2xx code. The error helpers report any exception as code 500 with its message.
 */
using System;
using System.Net;

namespace Zalvimex.Services.Shared.Models.BaseService;

public class ServiceCallResult
{
    public ServiceCallStatus ResponseStatus { get; set; }
    public string JSONResult { get; set; }

    public byte[] RawData { get; set; }

    public ServiceCallResult()
    {
        ResponseStatus = new ServiceCallStatus();
    }

    /// <summary>
    /// Starting with a fresh status keeps ResponseStatus non-null even when other is null or this.
    /// Otherwise the status object and byte array are shared by reference, not cloned.
    /// </summary>
    public ServiceCallResult(ServiceCallResult other)
    {
        ResponseStatus = new ServiceCallStatus();

        if (other == null || other == this)
            return;

        ResponseStatus = other.ResponseStatus;
        JSONResult = other.JSONResult;
        RawData = other.RawData;
    }

    public virtual bool IsSuccess()
    {
        return ResponseStatus.IsSuccess();
    }

    public int GetErrorStatusCode()
    {
        // Example: an exception with code 200 reports 500, while no exception with code 404
        // reports 404.
        return ResponseStatus.Exception == null ? (int) ResponseStatus.ResponseCode : (int) HttpStatusCode.InternalServerError;
    }

    public string GetErrorStatusMessage()
    {
        // Falls back to an empty string when there is neither an exception nor a reason phrase.
        return ResponseStatus.Exception != null ? ResponseStatus.Exception.Message : ResponseStatus.ResponseReasonPhrase ?? "";
    }
}

public class ServiceCallStatus
{
    public string Action { get; set; } = "";
    public Exception Exception { get; set; }
    public HttpStatusCode ResponseCode { get; set; }
    public string ResponseReasonPhrase { get; set; }

    public bool IsSuccess()
    {
        // Example: 204 passes, while 199 and 300 fail.
        return Exception == null && ((int) ResponseCode >= 200 && (int) ResponseCode < 300);
    }
}
