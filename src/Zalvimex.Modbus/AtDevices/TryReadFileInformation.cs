/*
 * Shape of a try-read that returns a file's name, size and original name.
 */
namespace Zalvimex.Modbus.AtDevices;

delegate bool TryReadFileInformation(out string fileName, out uint fileSize, out string originalFileName);
