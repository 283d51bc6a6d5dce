/*
 * Declares an update-request event and compatibility error and warning events, plus methods that
 * receive an update request or a fetched CompatibilityResponse; error and warning share one
 * argument type.
 */
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;

namespace Zalvimex.Business.Shared.Interfaces;

public interface IZalvimexManager
{
    event EventHandler<ZalvimexUpdateRequestedEventArgs> OnZalvimexUpdateRequested;
    event EventHandler<ZalvimexCompatibilityCheckEventArgs> OnZalvimexCompatibilityError;
    event EventHandler<ZalvimexCompatibilityCheckEventArgs> OnZalvimexCompatibilityWarning;

    void ZalvimexUpdateRequested();

    void ZalvimexCompatibilityFetched(CompatibilityResponse response);
}
