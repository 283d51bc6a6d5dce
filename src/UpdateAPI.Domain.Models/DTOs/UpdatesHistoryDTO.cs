/*
 * Bundles update history entries with a total count.
 */
using System.Collections.Generic;

namespace UpdateAPI.Domain.Models.DTOs;

public class UpdatesHistoryDTO
{
    public int TotalCount { get; set; }
    public List<UpdateHistoryDTO> UpdateHistory { get; set; }
}
