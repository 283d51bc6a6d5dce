/*
 * Lists update details with a total count. The constructor starts the list empty rather than null.
 */
using System.Collections.Generic;

namespace UpdateAPI.Domain.Models.DTOs;

public class VersionsDTO
{
    public List<UpdateDetailsDTO> UpdateInfos {  get ; set; }
    public int TotalCount { get; set; }

    public VersionsDTO() =>  UpdateInfos = new List<UpdateDetailsDTO>();
}
