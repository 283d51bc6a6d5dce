/*
 * Pairs a media link with the details of the update it points to.
 */
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.DTOs;

public class UpdateLinkDTO
{
    public string MediaLink { get; set; }
    public UpdateDetailsDTO UpdateInfos { get; set; }
}
