/*
 * Records one update attempt on a subject: from and to versions, outcome, details and user, with
 * optional extra subject data and posting data.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace UpdateAPI.Domain.Models.DTOs;

public class UpdateHistoryDTO
{
    /// <summary>
    /// The id is nullable, so an entry can exist before an id is set.
    /// </summary>
    public int? Id { get; set; }

    [Required]
    public string Subject { get; set; }

    public string? SubjectAdditionalData { get; set; }

    [Required]
    public DateTime UpdateDate { get; set; }

    [Required]
    public string FromVersion { get; set; }

    [Required]
    public string ToVersion { get; set; }

    /// <summary>
    /// Required only rejects null values, and a non-nullable bool is never null.
    /// </summary>
    [Required]
    public bool Success { get; set; }

    [Required]
    public string Details { get; set; }

    [Required]
    public string Username { get; set; }

    public string? PostedByUID { get; set; }
    public DateTime? PostedDate { get; set; }
}
