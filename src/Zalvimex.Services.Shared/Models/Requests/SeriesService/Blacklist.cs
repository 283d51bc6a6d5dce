/*
 * Blacklist record for a username. BlacklistDate defaults to the UTC time at construction.
 */
using System;

namespace Zalvimex.Services.Shared.Models.Requests.SeriesService;

public class Blacklist
{
    public int Id { get; set; }
    public required string Username { get; set; }
    public DateTime BlacklistDate { get; set; } = DateTime.UtcNow;
}
