/*
 * Update request body: version lists keyed by serial number, starting empty, plus a force-latest
 * flag that is off by default.
 */
using System.Collections.Generic;

namespace Zalvimex.Services.Shared.Models.Requests.UpdatesService;

public class UpdateQuery
{
    /* Versions per serialnumber */
    public Dictionary<string, List<string>> VersionsPerSerialNumber { get; set; } = [];
    public bool ForceUpdateToLatest { get; set; } = false;
}
