/*
 * Serie record holding a description, database version, registration and activation dates,
 * country, dealer code, an optional blacklist, and collections of its users and components.
 */
using System;
using System.Collections.Generic;

namespace Zalvimex.Services.Shared.Models.Requests.SeriesService;

public class Serie
{
    public int Id { get; set; }
    public string Description { get; set; }
    public string CurrentDBVersion { get; set; }

    public DateTime RegistrationDate { get; set; }
    public DateTime ActivationDate { get; set; }
    public string Country { get; set; }
    public string DealerCode { get; set; }
    public int? BlacklistId { get; set; }
    public Blacklist Blacklist { get; set; }
    public ICollection<SerieUser> SerieUsers { get; set; }
    public ICollection<Component> Components { get; set; }

    /// <summary>
    /// SerialNumber and CurrentVersion start as null and are not required, unlike on Component.
    /// </summary>
    public string SerialNumber { get; set; } = null;
    public string CurrentVersion { get; set; } = null;
}
