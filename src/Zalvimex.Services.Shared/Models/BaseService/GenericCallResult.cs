/*
 * Adds a typed payload to a service call result and tightens the success rule. Unless TypeHelper
 * places T among the NoOutputService or RawByteArrayService types, a null data counts as failure
 * even with a 2xx status.
 */
using Zalvimex.Common.Shared.Helpers;

namespace Zalvimex.Services.Shared.Models.BaseService;

public class GenericCallResult<T> : ServiceCallResult
{
    public T data { get; set; }

    public GenericCallResult() : base()
    {
        data = default;
    }

    /// <summary>
    /// Copies the status, JSON text and raw bytes from other, but leaves data at its default.
    /// </summary>
    public GenericCallResult(ServiceCallResult other) : base(other)
    {
        data = default;
    }

    public bool IsRawByteArrayDataExpected()
    {
        return TypeHelper.IsSameOrSubclass<RawByteArrayService, T>();
    }

    public bool HasDeserializationExpected()
    {
        return !TypeHelper.IsSameOrSubclass<NoOutputService, T>() && !IsRawByteArrayDataExpected();
    }

    public override bool IsSuccess()
    {
        return (!HasDeserializationExpected() || data is not null) && base.IsSuccess();
    }
}
