/*
 * Gives the 20-byte device name width that sizes CLN_HEADER_DEVICE_V101, plus a zone name width.
 */
namespace Zalvimex.Modbus.Shared.Models.Updates
{
    public static class ZonesDeviceConsts
    {
        public const int CLN_DEVICE_NAME_LENGTH = 20;
        public const int CLN_ZONE_NAME_LENGTH = 20;
    }
}
