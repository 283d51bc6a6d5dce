/*
 * Lists line versions. The list is created empty, so callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace UpdateAPI.Domain.Models.DTOs;

public class LineVersionsDTO
{
    public List<LineVersionDTO> Versions { get; set; } = new();
}
