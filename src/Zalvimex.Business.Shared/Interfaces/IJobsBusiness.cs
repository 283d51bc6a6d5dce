/*
 * Declares an asynchronous job synchronization for one device, identified by its serial number.
 */
namespace Zalvimex.Business.Shared.Interfaces;

public interface IJobsBusiness
{
    Task SynchronizeJobsAsync(string serialNumber);
}
