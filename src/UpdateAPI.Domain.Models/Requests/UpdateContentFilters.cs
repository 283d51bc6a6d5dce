/*
 * Declares no members, so an instance holds no content filter values.
 */
namespace UpdateAPI.Domain.Models.Requests;


public class UpdateContentFilters
{

}
