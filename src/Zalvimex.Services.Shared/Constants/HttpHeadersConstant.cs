/*
 * Keeps the bearer scheme word as one shared string constant.
 */
namespace Zalvimex.Services.Shared.Constants;

public static class HttpHeadersConstant
{
    public const string BearerHeaderConst = "Bearer";
}
