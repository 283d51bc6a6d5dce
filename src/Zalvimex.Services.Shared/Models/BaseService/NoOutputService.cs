namespace Zalvimex.Services.Shared.Models.BaseService;

/// <summary>
/// Used as T in GenericCallResult when a call returns no body.
/// </summary>
public class NoOutputService
{
    // Use me to write an interface for a response service that does not expect any response object.
}

/// <summary>
/// Just a flag to specify that this web-request's result is raw JSON.
/// *NOT* to be used in an interface, tho.
/// </summary>
public class RawJsonService : NoOutputService
{
}

/// <summary>
/// Just a flag to specify that this web-request's result is a raw byte array.
/// *NOT* to be used in an interface, tho.
/// </summary>
public class RawByteArrayService : NoOutputService
{
}
