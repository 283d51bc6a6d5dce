/*
 * Device file store for graphs, kept under Graphs/serial and archived with the label
 * GraphsExtract.
 */
namespace Zalvimex.Modbus.Shared.Models.Files;

public class GraphFile : DeviceFileStore
{
    private const string GraphDirectory = "Graphs";
    private const string ArchiveLabel = "GraphsExtract";

    public GraphFile(string deviceSN) : base(deviceSN, GraphDirectory, ArchiveLabel)
    {
    }
}
