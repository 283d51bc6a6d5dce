/*
 * Component of a serie, holding its serial number and versions, registration and activation dates,
 * its SerieId, and an optional blacklist given as a nullable id and an object.
 */
using System;

namespace Zalvimex.Services.Shared.Models.Requests.SeriesService;

public class Component
{
    public int Id { get; set; }
    public required string SerialNumber { get; set; }
    public required string CurrentVersion { get; set; }
    public string CurrentDBVersion { get; set; }
    public DateTime RegistrationDate { get; set; }
    public DateTime ActivationDate { get; set; }
    public int SerieId { get; set; }
    public int? BlacklistId { get; set; }
    public Blacklist Blacklist { get; set; }
}
