/*
 * Contract that returns operating system details as an OperatingDetails value.
 */
using Zalvimex.Common.Shared.Models;

namespace Zalvimex.Common.Shared.Platform;

public interface ISystemInformation
{
    OperatingDetails GetSystemDetails();
}
