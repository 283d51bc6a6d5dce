/*
 * Holds a piece of update content with an id. Both the name and the content are required and
 * cannot be blank.
 */
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.DTOs;


public class UpdateContentDTO
{
    public int Id { get; set; }

    [Required]
    public string Name { get; set; }

    [Required]
    public string Content { get; set; }
}
