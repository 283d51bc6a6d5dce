/*
 * Filters update metadata by lock status text.
 */
namespace UpdateAPI.Domain.Models.Requests;


public class UpdateMetadataFilters
{
    public string Lock { get; set; }
}
