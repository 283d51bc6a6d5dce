/*
 * Holds a version string and a flag telling whether that version can be updated.
 */
namespace Zalvimex.Modbus.Shared.Models;

public class AtDbData
{
    public string Version { get; set; }
    public bool CanBeUpdated { get; set; }
}
