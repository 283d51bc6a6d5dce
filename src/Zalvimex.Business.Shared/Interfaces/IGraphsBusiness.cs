/*
 * Declares an asynchronous graph synchronization for the device identified by a serial number.
 */
namespace Zalvimex.Business.Shared.Interfaces;

public interface IGraphsBusiness
{
    Task SynchronizeGraphsAsync(string serialNumber);
}
