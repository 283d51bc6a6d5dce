/*
 * Sets the zone name width that fixes the size of CLN_HEADER_ZONE_V101.
 */
namespace Zalvimex.Modbus.Shared.Models.Updates
{
    public static class ZoneConsts
    {
        public const int ZONE_MAX_NAME_LENGTH = 20;
    }
}
