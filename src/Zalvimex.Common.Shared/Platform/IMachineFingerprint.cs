/*
 * Contract that returns a text description of the machine's hardware.
 */
namespace Zalvimex.Common.Shared.Platform;

public interface IMachineFingerprint
{
    string GetHardwareDescription();
}
