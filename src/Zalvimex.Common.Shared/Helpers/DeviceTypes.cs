/*
 * Lists seven device types, valued by declaration order starting at zero.
 */
namespace Zalvimex.Common.Shared.Helpers;

public enum DeviceTypes
{
    DSONE,
    DCBS_REMOTE,
    DCBS_TROLLEY,
    DMOB_TROLLEY,
    BC512,
    DSTWO,
    BC1012,
}
