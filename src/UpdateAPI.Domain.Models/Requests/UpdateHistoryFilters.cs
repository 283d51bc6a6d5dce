/*
 * Filters history by device serials. The HashSet starts empty and drops duplicate serials.
 */
using System.Collections.Generic;

namespace UpdateAPI.Domain.Models.Requests;


public class UpdateHistoryFilters
{
    public HashSet<string> devicesSns { get; set; } = new();
}
