/*
 * Links a required username to a serie by SerieId and by a navigation reference.
 */
namespace Zalvimex.Services.Shared.Models.Requests.SeriesService;

public class SerieUser
{
    public int Id { get; set; }
    public int SerieId { get; set; }
    public Serie Serie { get; set; }
    public required string Username { get; set; }
}
