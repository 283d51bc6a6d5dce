/*
 * Input for a serial-number change job: the protocol id, the current serial and the new one.
 */
namespace Zalvimex.Modbus.Shared.Models;

public class ChangeSerialNumberBgWorkerArgs
{
    public required string ProtocolId { get; set; }
    public required string SerialNumber { get; set; }
    public required string NewSerialNumber { get; set; }
}
