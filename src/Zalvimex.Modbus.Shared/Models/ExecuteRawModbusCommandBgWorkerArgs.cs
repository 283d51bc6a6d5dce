/*
 * Input for a background job that runs a raw Modbus command string.
 */
namespace Zalvimex.Modbus.Shared.Models;

public class ExecuteRawModbusCommandBgWorkerArgs
{
    public required string RawCommand { get; set; }
}
