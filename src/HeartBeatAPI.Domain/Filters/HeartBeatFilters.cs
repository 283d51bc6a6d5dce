/*
 * Declares a filter class that has no members, so it holds no data and has no behavior.
 */
namespace HeartBeatAPI.Domain.Filters
{
    public class HeartBeatFilters
    {

    }
}
